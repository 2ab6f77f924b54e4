/*
 * Stores a four-component signal of Quat values with the same frame-gap timing, key ordering and
 * greedy Simplify as the other curves, but four equal-width components per key. Simplify extends
 * its lines with component-wise Quat arithmetic, while GetError and Sample blend keys through
 * Quat.Lerp.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using App.Core;
using Achievements;

namespace Achievements3 {
	public class Vector4Curve:KeyframeCurve {

		public Vector4Curve(){
			Dimensions= 4;
			Keys= new List<CurveKey>();
		}
		#region implemented abstract members of KeyframeCurve

	public override float GetError (int j, int k, int l)
	{
			// Blends keys j and k with Quat.Lerp at the index fraction (l - j) / (k - j), e.g.
			// 0.25 for l one step into a four-step span, and returns key l's distance from the
			// blend.
			Quat m= Quat.Lerp(((Vector4Key) (object) Keys[j]).Value, ((Vector4Key) (object) Keys[k]).Value, ((float)(l-j))/((float)(k-j)));
			float n= (((Vector4Key) (object) Keys[l]).Value-m).Magnitude();
			return n;

	}
		#endregion
		#region implemented abstract members of KeyframeCurve
	public override void FindMaxError (int j, int k, out int l, out float m)
	{
			l=0;
			m=0f;
	}
		#endregion
		#region implemented abstract members of KeyframeCurve
		public override void ReadFrom (byte[] j, int k, int l, int m, KeyframeCurve.StreamType n)
		{
		int o= KeyframeCurve.StreamTypeSizes [ (int) n];
			int p= 0;
				// Each key takes o * 4 bytes holding X, Y, Z and W back to back: half components
				// sit 2 bytes apart, float components 4 apart.
				Quat q= new Quat (0f,0f,0f,0f);
				for (int r= 0; r < m; r++) {
					p += j [k + r];
					switch (n) {
				case StreamType.ST_HALF:
							q.X= HalfToFloat(j, l + r * o*4);
							q.Y= HalfToFloat(j, l + r * o*4+2);
							q.Z= HalfToFloat(j, l + r * o*4+4);
							q.W= HalfToFloat(j, l + r * o*4+6);
							break;
				case StreamType.ST_FLOAT:
					q.X= BitConverter.ToSingle(j, l + r * o*4);
							q.Y= BitConverter.ToSingle(j, l + r * o*4+4);
							q.Z= BitConverter.ToSingle(j, l + r * o*4+8);
							q.W= BitConverter.ToSingle(j, l + r * o*4+12);
							break;
					}

					Vector4Key s= new Vector4Key (p, q);
					Keys.Add (s);
				}
		}
		#endregion
		#region implemented abstract members of KeyframeCurve
		public override void Simplify (float j)
		{
			Quat k;
			int l= 0;
			int m= 1;
			Quat n;
			// The squared tolerance is compared with squared distances. k is the per-index step of
			// the current line from anchor l, and the first step comes from keys 0 and 1, so at
			// least two keys are needed.
			float o= j * j;
			k = Quat.Scale (((Vector4Key) (object) Keys[m]).Value-((Vector4Key) (object) Keys[l]).Value, 1f/(m-l));
			while (m < Keys.Count) {
				m++;
				n = ((Vector4Key) (object) Keys[l]).Value + Quat.Scale(k, m - l);
				while (m < Keys.Count && (((Vector4Key) (object) Keys[m]).Value - n).SqrMagnitude () < o) {
					m++;
					n += k;
				}
				if (m >= Keys.Count) { break; }
                

				Quat r = Quat.Scale(((Vector4Key)(object)Keys[m]).Value - ((Vector4Key)(object)Keys[l]).Value, 1f / (m - l));
				bool s= true;
				for (int t= l + 1; t < m; t++) {
					Quat u= ((Vector4Key) (object) Keys[l]).Value + Quat.Scale(r, t - l);
					if ((((Vector4Key) (object) Keys[t]).Value - u).SqrMagnitude () >= o) {s= false;}
				}
				if (s) {
					k= r;
				} else {
					// The run's interior keys are flagged Removed, and key m - 1, the last one the
					// previous line still fitted, becomes the new anchor.
					for(int v= l + 1; v < m - 1; v++){Keys[v].Removed=true; }
					l= m - 1;
					m= l + 1;
					if (m >= Keys.Count) { break; }
					k = Quat.Scale(((Vector4Key) (object) Keys[m]).Value-((Vector4Key) (object) Keys[l]).Value, 1f/(m - l));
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
			int m= KeyframeCurve.StreamTypeSizes[(int) l];
			byte[] n= new byte[m];
			byte[] o= new byte[m];
			byte[] p= new byte[m];
			byte[] q= new byte[m];
			for (int r = 0; r < Keys.Count; r++) {
					Vector4Key s= (Vector4Key) (object) Keys[r];
					Global.AssertWithMessage(!(s==null), "frame is null");
					switch (l) {
					case StreamType.ST_HALF:
							n= base.FloatToHalf(s.Value.X);
							o= base.FloatToHalf(s.Value.Y);
							p= base.FloatToHalf(s.Value.Z);
							q= base.FloatToHalf(s.Value.W);
							break;
					case StreamType.ST_FLOAT:
							n= System.BitConverter.GetBytes(s.Value.X);
							o= System.BitConverter.GetBytes(s.Value.Y);
							p= System.BitConverter.GetBytes(s.Value.Z);
							q= System.BitConverter.GetBytes(s.Value.W);
							break;
					default:
						Global.LogError("no streamtype set", null);
						break;
					}

					for (int t= 0; t < m; t++) {
						int u= k + r*m*4 + t + m*4;
						if(u >= j.Length){ Global.LogError("stream out of bounds, idx="+u+" length="+j.Length, null); }
			    	// Key r occupies 4 * m bytes starting at k + r * 4 * m, components in X, Y, Z,
			    	// W order as ReadFrom expects; k then advances past every key.
			    	j [k + r*m*4 + t + m*0]= n [t];
						j [k + r*m*4 + t + m*1]= o [t];
						j [k + r*m*4 + t + m*2]= p [t];
						j [k + r*m*4 + t + m*3]= q [t];
					}
				}
				k += Keys.Count*m*4;
		}
	public override void WriteTimes (ref byte[] j, ref int k)
	{
		// This is the same timing block as the other curves: one byte for the first frame, then
		// one byte per gap. A gap over 255 is logged and then cast to a byte.
		j [k]= (byte) Keys [0].Frame;
		for (int l= 1; l < Keys.Count; l++) { 
			int m= Keys [l].Frame - Keys [l - 1].Frame;
			if(m > 255){Global.LogError("delta > 255 : "+m, null);}
			j [k + l]= (byte) m;
		}
		k += Keys.Count;
	}
		#endregion
	public void AddKey(int j, Quat k){
		Vector4Key frame= new Vector4Key (j, k);
		// Appending is the common case. Otherwise the key goes before the first later frame, so a
		// repeated frame ends up after its equal: adding frame 10 to 0, 10, 20 inserts at index 2.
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
	protected class Vector4Key : CurveKey {
		public Quat Value;
			public Vector4Key(int x, Quat y) : base(x) {
				Value= y;
			}
	}
	public Quat GetKeyValue(int j){
		return ((Vector4Key) (object) Keys[j]).Value;
	}
	public Quat Sample(int j){
		int k= 0;
		int l= Keys.Count - 1;
		int m= -1;
		// An exact frame hit returns that key, and a frame outside the range returns the nearest
		// end key. Otherwise Quat.Lerp blends the two neighbours by frame fraction, e.g. 0.5 at
		// frame 15 between frames 10 and 20.
		for (int n= 0; n < Keys.Count; n++) {
			if (Keys [n].Frame == j) { m= n; break; }
			if (Keys [n].Frame < j){ 
				k= n;
			} else {
				l= n;
				break;
			}
		}
		if (m > -1) { return ((Vector4Key) (object) Keys [m]).Value; }
		if (k == l) {
			return ((Vector4Key) (object) Keys [k]).Value;
		}
		Quat o = Quat.Lerp (((Vector4Key) (object) Keys [k]).Value, ((Vector4Key) (object) Keys [l]).Value, ((float) (j - Keys [k].Frame)) / ((float) (Keys [l].Frame - Keys [k].Frame)));
		       return o;
	}
	public string FormatKey(int j){
		Vector4Key key= (Vector4Key) Keys [j];
		string str= Keys [j].Frame + " " + key.Value.X.ToString("F5") + " " + key.Value.Y.ToString("F5") + " " + key.Value.Z.ToString("F5") + " " + key.Value.W.ToString("F5");
		// Frame, then X, Y, Z and W to five decimals, space separated, with decimal points turned
		// into commas.
		str= str.Replace ('.', ',');
		return str;
	}
}
}
