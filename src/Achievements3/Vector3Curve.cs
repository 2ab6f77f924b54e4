/*
 * Stores a three-component vector signal with the same frame-gap timing and key ordering as the
 * scalar curves, writing each key as X, Y and Z values of equal width. Simplify and GetError
 * measure misfit as distance from a line drawn through key indices. FindMaxError turns frame
 * numbers into indices with FindKeyIndex, then scans the keys between them for the worst one.
 * Sample interpolates by frame instead.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using App.Core;
using Achievements;

namespace Achievements3 {
	public class Vector3Curve:KeyframeCurve {

		public Vector3Curve(){
			Dimensions= 3;
			Keys= new List<CurveKey>();
		}
		#region implemented abstract members of KeyframeCurve

	
	public override float GetError (int j, int k, int l)
	{
			// Point on the straight line from key j to key k at index l, by index fraction; the
			// result is key l's distance from it.
			Vec3 m= ((Vector3Key) (object) Keys[j]).Value + (((Vector3Key) (object) Keys[k]).Value - ((Vector3Key) (object) Keys[j]).Value) * 
					((float)(l-j)/(float)(k-j));
			float n= (((Vector3Key) (object) Keys[l]).Value - m).Magnitude();
			return n;
		}
		#endregion
		#region implemented abstract members of KeyframeCurve
		public override void FindMaxError (int j, int k, out int l, out float m)
		{
			// get indices for start, end
			int n= FindKeyIndex(j);
			int o= FindKeyIndex(k);
			// return empty if frames not found
			l= -1; m=-1f;
			if (n < 0 || o < 0) { return; }
			m= 0f;
			// Only keys strictly between the two endpoints are scored, and l reports the worst
			// key's frame, not its index. Missing endpoint frames leave -1 and -1; adjacent
			// endpoints or an exact fit leave l at -1 with error 0.
			for (int p= n+1; p < o; p++) {
				float q= GetError(n, o, p);
				if (q > m) { m= q; l= Keys [p].Frame; }
			}
		}
		#endregion
		#region implemented abstract members of KeyframeCurve
		public override void ReadFrom (byte[] j, int k, int l, int m, KeyframeCurve.StreamType n)
		{
			int o= KeyframeCurve.StreamTypeSizes [(int)n];
			int p= 0;
			Vec3 q= Vec3.Zero;
			for (int r= 0; r < m; r++) {
				p += j [k + r];
				switch (n) {
				case StreamType.ST_HALF:
					// Each key takes o * 3 bytes with its components back to back, so half values
					// sit 2 bytes apart and floats 4 apart.
					q.X= HalfToFloat(j,l+r*o*3);
					q.Y= HalfToFloat(j,l+r*o*3+2);
					q.Z= HalfToFloat(j,l+r*o*3+4);
					break;
				case StreamType.ST_FLOAT:
					q.X  = BitConverter.ToSingle(j, l + r * o*3);
					q.Y  = BitConverter.ToSingle(j, l + r * o*3+4);
					q.Z  = BitConverter.ToSingle(j, l + r * o*3+8);
					break;
				}
				Vector3Key s= new Vector3Key(p, q);
				Keys.Add (s);
			}
		}
		#endregion
		#region implemented abstract members of KeyframeCurve
		public override void Simplify (float j)
		{
			Vec3 k;
			int l= 0;
			int m= 1;
			Vec3 n;
			// Same greedy line fit as the scalar curve. Squared distance is compared with the
			// squared tolerance, which for a non-negative tolerance accepts and rejects the same
			// keys without a square root per key.
			float o= j * j;
			k = (((Vector3Key) (object) Keys[m]).Value-((Vector3Key) (object) Keys[l]).Value)*(1f/(m-l));
			while (m < Keys.Count) {
				m++;
				n = ((Vector3Key) (object) Keys [l]).Value + k * (m - l);
				while (m < Keys.Count && (((Vector3Key) (object) Keys [m]).Value - n).SqrMagnitude () < o) {
					m++;
					n += k;
				}
				if (m >= Keys.Count) {
					break;
				}
				Vec3 r = (((Vector3Key)(object)Keys[m]).Value - ((Vector3Key)(object)Keys[l]).Value) * (1f / (m - l));
				bool s= true;
				for (int t= l + 1; t < m; t++) {
					Vec3 u= ((Vector3Key) (object) Keys [l]).Value + r * (t - l);
					if ((((Vector3Key) (object) Keys [t]).Value - u).SqrMagnitude () >= o) {s= false;}
				}
				if (s) {
					k= r;
				} else {
					for(int v= l + 1; v < m - 1; v++){Keys[v].Removed=true; }
					l= m - 1;
					m= l + 1;
					if (m >= Keys.Count) {
						break; 
					}
					k = (((Vector3Key) (object) Keys [m]).Value - ((Vector3Key) (object) Keys [l]).Value) * (1f / (m - l));
				}
			}
			
			// Interior keys of the unfinished last segment are flagged; the bound always keeps the
			// final key.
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
			byte[] o= new byte[m];
			byte[] p= new byte[m];
			for (int s= 0; s < Keys.Count; s++) {
				Vector3Key t= (Vector3Key) (object) Keys [s];
				switch (l) {
				case StreamType.ST_HALF:
					n= base.FloatToHalf(t.Value.X);
					o= base.FloatToHalf(t.Value.Y);
					p= base.FloatToHalf(t.Value.Z);
					break;
				case StreamType.ST_FLOAT:
					n= System.BitConverter.GetBytes(t.Value.X);
					o= System.BitConverter.GetBytes(t.Value.Y);
					p= System.BitConverter.GetBytes(t.Value.Z);
					break;
				}
				for (int u = 0; u < m; u++) {
                        // Key s occupies 3 * m bytes from k + s * 3 * m, with X, Y and Z in that
                        // order, matching ReadFrom.
                        j[k + s * m * 3 + u + m * 0] = n[u];
                        j[k + s * m * 3 + u + m * 1] = o[u];
                        j[k + s * m * 3 + u + m * 2] = p[u];
                }
			}
			k += Keys.Count*m*3;
		}
	public override void WriteTimes (ref byte[] j, ref int k)
	{
		j [k]= (byte) Keys [0].Frame;
		for (int l= 1; l < Keys.Count; l++) { 
			int m= Keys [l].Frame - Keys [l - 1].Frame;
			if(m > 255){Global.LogError("delta > 255 : "+m, null);}
			j [k + l]= (byte) m;
		}
		k += Keys.Count;
	}
		#endregion
	public void AddKey(int j, Vec3 k){
		Vector3Key frame= new Vector3Key (j, k);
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
	protected float GetProjectionRatio(Vec3 j, Vec3 k, Vec3 l){
		// Divides the magnitude of Vec3.Project of l - j onto the segment k - j by that segment's
		// length.
		Vec3 m= k - j;
		float n= (Vec3.Project (l - j, m)).Magnitude ();
		float o= m.Magnitude ();
		return n / o;
	}
	protected class Vector3Key: CurveKey{
		public Vec3 Value;
		public Vector3Key(int x, Vec3 y):base(x){ Value = y;}
	}
	public Vec3 GetKeyValue(int j){
		return ((Vector3Key) (object) Keys [j]).Value;
	}
	public Vec3 Sample(int j){
		int k= 0;
		int l= Keys.Count - 1;
		int m= -1;
		for (int n= 0; n < Keys.Count; n++) {
			if (Keys [n].Frame == j) { m= n; break; }
			if (Keys [n].Frame < j){ 
				k= n;
			} else {
				l= n;
				break;
			}
		}
		if (m > -1) { return ((Vector3Key) (object) Keys [m]).Value; }
		if (k == l) {
			return ((Vector3Key) (object) Keys [k]).Value;
		}
		Vec3 o= ((Vector3Key) (object) Keys [k]).Value + (((Vector3Key) (object) Keys [l]).Value - ((Vector3Key) (object) Keys [k]).Value) * ((float) (j - Keys [k].Frame) / ((float) (Keys [l].Frame - Keys [k].Frame)));
		return o;
	}
	public int FindKeyIndex(int j){
		int k= 0;
        int l= Keys.Count;
        // Binary search for the first key whose frame is at least j, so keys must be in frame
        // order; the index is returned only on an exact match. With frames 0, 5, 9, searching 5
        // gives 1, while searching 6 stops at index 2 and gives -1.
        while(k < l) {
			int m= (k + l) / 2;
			if(Keys[m].Frame >= j) { l=m; }
			else { k= m + 1; }
		}
		if(k < Keys.Count && Keys[k].Frame == j) { return k; } 
		return -1;
	}
	
	public string FormatKey(int j){
		Vector3Key key= (Vector3Key) Keys [j];
		string str= Keys [j].Frame + " " + key.Value.X.ToString("F5") + " " + key.Value.Y.ToString("F5") + " " + key.Value.Z.ToString("F5");
		// Fields are space separated and decimal points become commas, e.g. "3 1,00000 0,50000
		// 0,00000".
		str= str.Replace ('.', ',');
		return str;
	}
}
}
