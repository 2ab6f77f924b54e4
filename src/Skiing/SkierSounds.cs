/*
 * Drives a skier's sound groups from its race status. The ground-movement loop is chosen by
 * weather, follows speed from STARTING through RACING, and stops or restarts as IsActive2 changes.
 * Crash and stop statuses are handled once, on the step the status changes.
 */
using UnityEngine;
using App.Core;

using RaceControls;

namespace Skiing
{
	public class SkierSounds : SkierComponentBase
	{
		private const string cFASTCARVINGWET   = "Sounds/Ski/ski_carve2a_loop.mp3";
		private const string cFASTCARVINGAFTERICE = "Sounds/Ski/ski_kurve_schnell3a_loop.mp3";
		private const string cSLOWCARVINGWET    = "Sounds/Ski/ski_weich_langsamb_loop.mp3";
		
		ScriptSoundGroup mSoundGroundMovement;
		private ScriptSoundGroup mSoundLanding;
	            
		private bool mMovementSoundActive = false;
		private ScriptSoundGroup mSoundCrashing;
        private ScriptSoundGroup mSoundFlagHit;
		
		/// <summary>
		/// Status from the previous Update, used to act only on status changes outside the racing
		/// range.
		/// </summary>
		private SkierBase.SkierStatus mkLastStatus = SkierBase.SkierStatus.BEFORE_START;
		
		public SkierSounds(SkierRun game, Magic.Game.Common.User.Weather iWeatherType) : base(game, iWeatherType)
		{
            // init
			mSoundLanding = skier.BaseSetup.SoundLanding.gameObject.GetComponent<ScriptSoundGroup>();
			mSoundGroundMovement = skier.BaseSetup.SoundSki.gameObject.GetComponent<ScriptSoundGroup>();
			mSoundCrashing = skier.BaseSetup.SoundCrashing.gameObject.GetComponent<ScriptSoundGroup>();
			mSoundFlagHit = skier.BaseSetup.SoundFlagHit.gameObject.GetComponent<ScriptSoundGroup>();
            // create cache dependant sounds
            string lFileName = cFASTCARVINGWET;
			// Normal weather uses the fast wet carving loop, SNOW the slow one and ICE the
			// after-ice one.
			if (iWeatherType == Magic.Game.Common.User.Weather.SNOW)
				lFileName = cSLOWCARVINGWET;
			else if (iWeatherType == Magic.Game.Common.User.Weather.ICE)
				lFileName = cFASTCARVINGAFTERICE;
			
			AudioClip lAudioClip = AssetBundleManager.LoadAssetForOwner((MagicBehaviour)null, lFileName) as AudioClip;
			if (lAudioClip == null) Global.LogError("SkierSounds: Ski Sound not found: " + lFileName, null);
			
			// The clip already on the ground-movement source is unloaded before the loaded clip
			// replaces it.
			if (mSoundGroundMovement.audio.clip != null)
				Resources.UnloadAsset ( mSoundGroundMovement.audio.clip );
			
			mSoundGroundMovement.audio.clip = lAudioClip;
			mSoundGroundMovement.audio.Stop();
		}

		public override void Initialize ()
		{
			base.Initialize ();
			// Unloads the ground-movement clip and clears it from the source.
			Resources.UnloadAsset ( mSoundGroundMovement.audio.clip );
			mSoundGroundMovement.audio.clip = null;
		}

		public override void Stop()
		{
			base.Stop();
			mSoundGroundMovement.StopPlayback();
		}

		//========= OVERRIDE ===============================================		
		public override void Update (bool triggerFlagSound)
		{
			base.Update(triggerFlagSound);
			
			SkierBase.SkierStatus lStatus = ((SkierBase)skier).GetStatus();
			// Relies on enum order: every status from STARTING to RACING counts as moving.
			if ((int)lStatus>=(int)SkierBase.SkierStatus.STARTING && (int)lStatus<=(int)SkierBase.SkierStatus.RACING)
			{
				// Volume rises with speed up to 1 at speed 30, e.g. speed 15 gives 0.5.
				float lMovementVolume = skier.GetSpeed() / 30.0f;
				lMovementVolume = Mathf.Min(lMovementVolume, 1.0f);

				mSoundGroundMovement.Volume = lMovementVolume;
				
				bool lMovementSoundActive = skier.IsActive2();
				// When IsActive2 turns true the loop stops; when it turns false the loop restarts
				// at a random point and the landing sound plays.
				if (mMovementSoundActive != lMovementSoundActive)
				{
					if (lMovementSoundActive)
					{
		                mSoundGroundMovement.StopPlayback();
					}
					else
					{
		                mSoundGroundMovement.PlayFromRandomPoint(0f);
		                mSoundLanding.StartPlayback();
					}
				}
				else
				{
					// With no change, a stopped loop is restarted as long as IsActive2 is false.
					bool lNoGroundSound = !lMovementSoundActive;
					if (lNoGroundSound && !mSoundGroundMovement.audio.isPlaying)
					{
		                mSoundGroundMovement.PlayFromRandomPoint(0f);
					}
				}
				
				mMovementSoundActive = lMovementSoundActive;
			}
			else if (mkLastStatus!=lStatus)
			{
				switch(lStatus)
				{
				case SkierBase.SkierStatus.CRASHING:
				case SkierBase.SkierStatus.FINISHEDCRASH:
					Stop();
					
					// The crash sound only plays for crashes that recorded an impact speed.
					if (skier.ImpactSpeed > 0f)
					{
						mSoundCrashing.StartPlayback();
					}
					break;
				case SkierBase.SkierStatus.STOPPED:
				case SkierBase.SkierStatus.FINISHED:
					Stop();
				   break;
				}
			}
			if (triggerFlagSound)
				mSoundFlagHit.StartPlayback();
			
			mkLastStatus = lStatus;
		}
		

	}
}
