/*
 * Plays one sound per collision, chosen by impact speed: VelocityTriggerValue[i] is the threshold
 * for Sounds[i], and the highest threshold below the speed wins. While the current sound is still
 * playing, only a higher threshold can replace it. The same holds when OnlyTriggerOncePerCollision
 * is set and a stay event has followed an already triggered sound.
 */
using UnityEngine;
using System.Collections.Generic;

[ObfuscatorSkipMonoBehaviour]
public class CollisionSound : MonoBehaviour
{
	public List<ScriptSoundGroup> Sounds = new List<ScriptSoundGroup>();
	public bool OnlyTriggerOncePerCollision = false; // if true: only the sound with the highest volume of the set of collisions (separated by arbitrary delay) is triggered
	public bool PlayOneShotOnCollisionPosition = false;
	
	private bool mCollides2 = false;
	private int mCurrSoundIdx = -1;
	private float mExpiryTime = 0.0f;
	private bool mIsCurrSoundTriggered = false;
	public List<float> VelocityTriggerValue = new List<float>();
	
	/// <summary>
	/// In one-shot mode, a sound counts as playing until its clip length has passed since it
	/// started.
	/// </summary>
	private bool      PlaySoundCheck()
	{
		bool check = false;
		if (PlayOneShotOnCollisionPosition)
		{
			if (Time.time > mExpiryTime)
			{
				mExpiryTime = 0;
			}
			else
			{
				check = true;
			}
		}
		else if ( mCurrSoundIdx >= 0 )
		{
			check = Sounds[mCurrSoundIdx].IsPlaying;
		}
		return check;
	}

	private void  Proceed(int pIdx, Collision collision)
	{
		if (Sounds.Count <= pIdx || Sounds[pIdx] == null)
			return;
		
		if (PlayOneShotOnCollisionPosition)
		{
			mExpiryTime = Time.time + Sounds[pIdx].AudioSource.clip.length;
			Sounds[pIdx].PlayAtPosition(collision.contacts[0].point);
		}
		else
		{
			Sounds[pIdx].StartPlayback();
		}
	}
	
	public void     OnCollisionEnter(Collision collision)
	{
		if (Sounds.Count <= 0 || VelocityTriggerValue.Count != Sounds.Count)
			return;
		
		float colVel = collision.relativeVelocity.magnitude;
		
		if (!mCollides2)
		{
			mIsCurrSoundTriggered = false;	
		}
		
		bool lockPlay = PlaySoundCheck () || (OnlyTriggerOncePerCollision && mCollides2 && mIsCurrSoundTriggered);

		// With thresholds [1, 5, 10], speed 7 picks index 1; if index 1 is locked, speed 7 picks
		// nothing and speed 12 picks index 2.
		float lastVolume = lockPlay? VelocityTriggerValue[mCurrSoundIdx] : -1;
		

		int newIdx = -1;
		for( int i = 0; i < VelocityTriggerValue.Count; ++i )
		{
			if( VelocityTriggerValue[i] < colVel && VelocityTriggerValue[i] > lastVolume )
			{
				lastVolume = VelocityTriggerValue[i];
				newIdx = i;
			}
		}
		
		if( newIdx >= 0 )
		{
			if( mCurrSoundIdx >= 0 )
				Sounds[mCurrSoundIdx].StopPlayback();
			
			Proceed( newIdx, collision );
			mCurrSoundIdx = newIdx;
			mIsCurrSoundTriggered = true;
		}
		
		// Cleared after each enter, so the flag records only whether a stay event came since the
		// last enter.
		mCollides2 = false;
	}
	
	public void     OnCollisionStay()
	{
		mCollides2 = true;
	}
}
