/*
 * Holds a float signal as keys in frame order and converts it to and from a packed form.
 * WriteTimes stores a first frame plus one byte per gap, Write stores each value as a byte, half
 * or float, and ReadFrom reverses both. Simplify flags keys that a straight line over key indices
 * can replace within a tolerance, while Sample interpolates by frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using App.Core;

namespace Achievements3 {
	public class FloatCurve:KeyframeCurve {
		public FloatCurve(){
			Dimensions= 1;
			Keys= new List<CurveKey>();
		}
		#region implemented abstract members of KeyframeCurve
		public override float GetError (int j, int k, int l)
		{
			if (l < j || l > k) { Global.Fail("position out of range"); return 0f; }
			if (k >= Keys.Count) { Global.Fail("end " + k + "> framecount " + Keys.Count); return 0f; }
			// Interpolates linearly by key index, not frame, between keys j and k and returns how
			// far key l is from that line: values 0 at index 0 and 4 at index 4 predict 1 at index
			// 1, so a stored 2 gives error 1.
			float m= ((FloatKey) (object) Keys[j]).Value + (((FloatKey) (object) Keys[k]).Value-((FloatKey) (object) Keys[j]).Value)*
					((float)(l-j)/(float)(k-j));
			float n= Math.Abs(((FloatKey) (object) Keys[l]).Value - m);
			return n;
		}
		#endregion
		#region implemented abstract members of KeyframeCurve
		public override void FindMaxError (int j, int k, out int l, out float m)
		{
			l= 0;
			m= 0f;
		}
		#endregion
		#region implemented abstract members of KeyframeCurve
		public override void ReadFrom (byte[] j, int k, int l, int m, KeyframeCurve.StreamType n)
		{
			// o is the byte width of one value for the stream type. Byte values are read one per
			// key and divided by 255 into 0..1, which undoes Write's scale and clamp.
			int o= KeyframeCurve.StreamTypeSizes [(int)n];
			int p= 0;
			float q= 0f;
			for (int r= 0; r < m; r++) {
				p += j [k + r];
				switch (n) {
				case StreamType.ST_BYTE:
					q= ((float) j [l + r])/255f;
					break;
				case StreamType.ST_HALF:
					q= HalfToFloat(j,l+r*o);
					break;
				case StreamType.ST_FLOAT:
					q= BitConverter.ToSingle (j, l + r * o);
					break;
				}

				FloatKey s= new FloatKey(p,q);
				Keys.Add (s);
			}
		}
		#endregion
		#region implemented abstract members of KeyframeCurve
		public override void Simplify (float j)
		{
			// Greedy fit: l is the anchor key, k the slope per key index and o the tolerance. The
			// line is extended while each next key stays within tolerance. At a miss, a new slope
			// straight to key m is tried against every key in between; if all fit it is kept,
			// otherwise the run's interior keys are flagged and m - 1 becomes the anchor. Keys[1]
			// is read first, so two keys are needed. Values 0, 1, 2, 3, 10 with tolerance 0.5 keep
			// keys 0, 3 and 4.
			float k= 0;
			int l= 0;
			int m= 1;
			float n= 0;
			float o= j;
			k = (((FloatKey) (object) Keys[m]).Value-((FloatKey) (object) Keys[l]).Value)/(m-l);
			while (m < Keys.Count) {
				m++;
				n = ((FloatKey) (object) Keys[l]).Value + k * (m - l);
				while (m < Keys.Count && Mathf.Abs (((FloatKey) (object) Keys[m]).Value - n) < o) {
					m++;
					n += k;
				}
				if (m >= Keys.Count) { break; }
				
				float r = (((FloatKey) (object) Keys[m]).Value - ((FloatKey) (object) Keys[l]).Value) / (m - l);
				bool s= true;
				for (int t= l + 1; t < m; t++) {
					float u= ((FloatKey) (object) Keys[l]).Value + r * (t - l);
					if (Mathf.Abs (((FloatKey) (object) Keys[t]).Value - u) >= o) {s= false;}
				}
				if (s) {
					k= r;
				} else {
					for(int v= l + 1; v < m - 1; v++){Keys[v].Removed=true;}
					l= m - 1;
					m= l + 1;
					if (m >= Keys.Count) { break; }
					k = (((FloatKey) (object) Keys[m]).Value-((FloatKey) (object) Keys[l]).Value)/(m - l);
				}
			}
			
			for(int w= l + 1; w < Keys.Count-1; w++){
				Keys[w].Removed=true;
			}
		}
		#endregion
		#region implemented abstract members of KeyframeCurve
		public override string ToString ()
		{
			string j= string.Empty;
			for (int k= 0; k < Keys.Count; k++) {
				j += FormatKey(k) + '\n';
			}
			return j;
		}
		#endregion
		#region implemented abstract members of KeyframeCurve
		public override void Write (ref byte[] j, ref int k, KeyframeCurve.StreamType l)
		{
			int m= KeyframeCurve.StreamTypeSizes [(int)l];
			byte[] n= new byte[m];
			for (int o= 0; o < Keys.Count; o++) {
				switch (l) {
				case StreamType.ST_BYTE:
					n[0]= (byte) Mathf.Clamp(((FloatKey) (object) Keys [o]).Value*255f, 0f, 255f);
					break;
				case StreamType.ST_HALF:
					n= base.FloatToHalf(((FloatKey) (object) Keys [o]).Value);
					break;
				case StreamType.ST_FLOAT:
					n= BitConverter.GetBytes (((FloatKey) (object) Keys [o]).Value);
					break;
				}
				for (int p= 0; p < m; p++) {
			    	j [k + o*m + p]= n [p];
				}
			}
			k += Keys.Count*m;
		}
		public override void WriteTimes (ref byte[] j, ref int k)
		{
			// The first frame is written as an absolute byte so ReadFrom's sum from zero restores
			// it; each later entry is the gap to the previous key, logged when over 255 but still
			// cast to a byte.
			j [k]= (byte) Keys [0].Frame;
			for (int l= 1; l < Keys.Count; l++) { 
				int m= Keys [l].Frame - Keys [l - 1].Frame;
				if(m > 255){Global.LogError("delta["+l+"] > 255 : "+m, null);}
				j [k + l]= (byte) m;
			}
			k += Keys.Count;
		}
		#endregion
		public void AddKey(int j, float k){
		FloatKey frame= new FloatKey (j, k);
			if ((Keys.Count > 0 && Keys [Keys.Count - 1].Frame < j) || Keys.Count == 0) {
				Keys.Add (frame);
			} else {
				int l= 0;
				for(;l < Keys.Count; l++){
					if(Keys[l].Frame > j){break;}
				}
				Keys.Insert(l, frame);
			}
		}
		public void ToDeltas(){
			// Walks backward so each subtraction still sees the previous original value: 2, 5, 4
			// become 0, 3, -1.
			for (int j= Keys.Count - 1; j > 0; j--) {
				((FloatKey) (object) Keys[j]).Value-= ((FloatKey) (object) Keys[j-1]).Value;
			}
			((FloatKey) (object) Keys[0]).Value= 0;
		}
	protected class FloatKey: CurveKey{
		public float Value;
			public FloatKey(int x, float y):base(x) {
				Value= y;
			}
	}
	public float GetKeyValue(int j){
		return ((FloatKey) (object) Keys [j]).Value;
	}
	public float Sample(int j){
		int k= 0;
		int l= Keys.Count - 1;
		int m = -1;
		// Linear scan: k ends at the last key before frame j and l at the first key after it. A
		// frame outside the keys leaves k equal to l and returns the nearest end key. Keys (10, 2)
		// and (20, 6) sampled at 15 give 4.
		for (int n= 0; n < Keys.Count; n++) {
			if (Keys [n].Frame == j) { m= n; break; }
			
			
			if (Keys [n].Frame < j){ 
				k= n;
			} else {
				l= n;
				break;
			}
		}
		if (m > -1) { return ((FloatKey) (object) Keys [m]).Value; }
		if (k == l) {
			return ((FloatKey) (object) Keys [k]).Value;
		}
		float o= ((FloatKey) (object) Keys [k]).Value + (((FloatKey) (object) Keys [l]).Value - ((FloatKey) (object) Keys [k]).Value)*
			(((float)(j - Keys[k].Frame)) / ((float)(Keys [l].Frame - Keys [k].Frame)));
		return o;
	}
	public void InvertValues(){
		foreach(FloatKey frame in Keys) {
                // Values within 0.1 of zero, negatives included, become 0.1 first, so 0.05 or
                // -0.05 yields 100 and 2 yields 5.
                if (Math.Abs(frame.Value) < 0.1f) { frame.Value = 0.1f; }
			frame.Value= 10f / frame.Value;
		}
	}

		public string FormatKey(int j){
		string str= Keys [j].Frame + " " + ((FloatKey) (object) Keys [j]).Value.ToString("F5");
			str= str.Replace ('.', ',');
			return str; 
		}
	}
}
