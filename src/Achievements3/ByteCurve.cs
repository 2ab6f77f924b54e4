/*
 * Holds a byte-valued signal as keys kept in frame order. Keys come from AddKey, or from ReadFrom,
 * which reads a delta-time block and a block of one value byte per key. WriteTimes and Write
 * produce those same two layouts. GetValue treats the signal as steps, and Simplify only flags
 * keys that repeat the value before them.
 */
using UnityEngine;
using System.Collections.Generic;
using App.Core;

namespace Achievements3 {
    public class ByteCurve:KeyframeCurve {
        
        

	public ByteCurve() {
		Dimensions= 1;
		Keys= new List<CurveKey>();
	}
	#region implemented abstract members of KeyframeCurve
	public override float GetError (int j, int k, int l)
	{
		return 0f;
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
	public override void ReadFrom (byte[] j, int k, int l, int m, StreamType n)
	{
		int o= 0;
		// Frames are a running sum of the delta bytes at offset k, so deltas 5, 3, 2 yield frames
		// 5, 8, 10; each value is the single byte at l + p.
		for (int p= 0; p < m; p++){
			o += j [k + p];
			byte q= j [l + p];
			ByteKey r= new ByteKey (o, q);
			Keys.Add (r);
		}
	}
	#endregion
	#region implemented abstract members of KeyframeCurve
	public override void Simplify (float j)
	{
		for (int k= 1; k < Keys.Count-1; k++) {
			// A key equal to the one before it adds no step, so it is flagged Removed rather than
			// deleted; the loop bounds keep the first and last keys.
			if(((ByteCurve.ByteKey) (object) Keys[k-1]).Value==((ByteCurve.ByteKey) (object) Keys[k]).Value){
				Keys[k].Removed= true;
			}
		}
	}

        public override void Write(ref byte[] j, ref int k, StreamType l)
        {
            
            if(l!=StreamType.ST_BYTE){Global.LogError("error: byte signal can only be encoded as byte", null);}

            for (int m = 0; m < Keys.Count; m++)
            {
                j[k + m] = ((ByteKey)Keys[m]).Value;
            }

            k += Keys.Count;
        }
	#endregion
	#region implemented abstract members of KeyframeCurve
	public override void WriteTimes (ref byte[] j, ref int k)
	{
		j [k]=(byte)Keys [0].Frame;
		for (int l= 1; l < Keys.Count; l++) {
			int m= Keys[l].Frame-Keys[l-1].Frame;
			if(m>255){Global.LogError("delta["+l+"] > 255 : "+m, null);}
			j [k+l]= (byte)m;
		}
		k += Keys.Count;
	}
	#endregion
	public void AddKey(int j, byte k){
		ByteKey l= new ByteKey (j,k);
		if ((Keys.Count > 0 && Keys [Keys.Count - 1].Frame < j) || Keys.Count == 0) {
			Keys.Add(l);
		} else {
			int m= 0;
			for(;m< Keys.Count;m++){
				if(Keys[m].Frame>j){break;}
			}
			Keys.Insert(m,l);
		}
	}

	protected class ByteKey: CurveKey{
		public byte Value;
		public ByteKey(int x, byte y):base(x){ Value= y;}
	}

	public byte GetValue(int j){
		// Returns the value of the last key at or before frame j. With keys at frames 0 and 10,
		// frame 7 reads key 0, and any frame before key 1 also reads key 0; an empty curve yields
		// 0.
		for (int k= 1; k < Keys.Count; k++) {
			if(Keys[k].Frame==j){return ((ByteKey) (object) Keys[k]).Value;}
			if(Keys[k].Frame>j){return ((ByteKey) (object) Keys[k-1]).Value;}
		}
		if (Keys.Count > 0) {return ((ByteKey) (object) Keys[Keys.Count-1]).Value;}
		return 0;
	}
}

}
