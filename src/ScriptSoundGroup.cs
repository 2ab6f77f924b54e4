/*
 * Controls one AudioSource whose heard volume is a per-sound relative volume times a group volume
 * pushed in by SoundGroupManager. Playback starts only when Priority is at most the manager's
 * GlobalPriority, and outside the editor only after SetManager has been called. Update drives a
 * timed stop and linear fades. During a fade, mFadeInDuration holds the fade length, mFadeTimer
 * counts it down, mFadeOutDuration holds the volume to restore, and mFadeOut is true for a rising
 * fade. On mobile a zero volume stops the source, and a return to sound can restart it.
 */
using App.Core;
using UnityEngine;

public class ScriptSoundGroup : MagicBehaviour {
    public bool PlayOnAwake;
    public SoundGroupManager.SoundGroup SoundGroup;
    private float mFadeInDuration;
    private float mFadeOutDuration;
    private float mFadeTimer;
    private bool mFadeOut;
    private bool mShouldPlay;
    private SoundGroupManager mSoundGroupManager;
    private float mStopTime;
    private bool mIsMobile;

    public int Priority = 1;
    private float mGroupVolume = 1f;
    private float mRelativeVolume = 1f;

    public AudioSource AudioSource {
        get { return GetComponent<AudioSource>(); }
    }

    public float GroupVolume {
        get { return mGroupVolume; }
        set {
            mGroupVolume = value;
            // Running the Volume setter again recomputes the source volume from the new group
            // value.
            Volume = mRelativeVolume;
        }
    }

    public bool IsPlaying {
        // mShouldPlay is set only for looping sources, so a looping sound counts as playing even
        // while it is stopped for zero volume on mobile.
        get { return mShouldPlay || AudioSource.isPlaying; }
    }

    public float Volume {
        get { return mRelativeVolume; }
        set {
            mRelativeVolume = value;
            // Example: a relative volume of 0.8 with a group volume of 0.5 gives a source volume
            // of 0.4.
            float volume = mRelativeVolume * mGroupVolume;
            if (mIsMobile && mSoundGroupManager != null) {
                if (volume == 0f) {
                    AudioSource.Stop();
                } else if (Priority <= mSoundGroupManager.GlobalPriority && AudioSource.volume == 0f && mShouldPlay) {
                    AudioSource.Play();
                }
            }
            AudioSource.volume = volume;
        }
    }

    public override void Awake() {
        base.Awake();
        mIsMobile = Global.CurrentMagicPlatform() == MagicPlatform.MOBILE;
        if (PlayOnAwake) {
            StartPlayback();
        }
    }

    public void PlayFadeIn(float fadeInDuration) {
        StartPlayback();
        FadeIn(fadeInDuration);
    }

    public void StartPlayback() {
        int globalPriority = 1;
        if (mSoundGroupManager == null) {
            // Without a manager nothing plays outside the editor; the editor plays with priority
            // 1.
            if (!Application.isEditor) {
                return;   
            }
        } else {
            globalPriority = mSoundGroupManager.GlobalPriority;
        }
        
        mStopTime = 0f;
        // A fade in progress is cancelled and the volume restored to the level saved when the fade
        // began.
        if (mFadeIsRunning) {
            mFadeIsRunning = false;
            Volume = mFadeOutDuration;
        }
        if (Priority <= globalPriority) {
            // On mobile a silent source is not started; the Volume setter starts it once it
            // becomes audible, because mShouldPlay is still set below for looping sources.
            if (!mIsMobile || AudioSource.volume > 0f) {
                AudioSource.Play();
            }
        }
        if (AudioSource.loop) {
            mShouldPlay = true;
        }
    }
    
    public void PlayAtPosition(Vector3 position) {
        int globalPriority = 1;
        if (mSoundGroupManager == null) {
            if (!Application.isEditor) {
                return;   
            }
        } else {
            globalPriority = mSoundGroupManager.GlobalPriority;
        }
        
        if (Priority <= globalPriority) {
            if (!mIsMobile || AudioSource.volume > 0f) {
                PlayClipAtPoint(AudioSource.clip, position);
            }
        }
    }
    
    public void PlayFromRandomPoint(float fadeInDuration = 0) {
        // Seeks to a random point only when nothing is playing, so a running sound keeps its
        // position.
        if (AudioSource.clip != null && !mShouldPlay && !AudioSource.isPlaying) {
            float duration = AudioSource.clip.length;
            float start = Random.Range(0f, 1f) * duration;
            AudioSource.time = start;
        }

        StartPlayback();
        FadeIn(fadeInDuration);
    }

    public void PlayForSeconds(float stopTime) {
        StartPlayback();
        // Set after StartPlayback, which clears it. Update compares it with the source's playback
        // time, not with elapsed time.
        mStopTime = stopTime;
    }

    public void SetManager(SoundGroupManager soundGroupManager) {
        mSoundGroupManager = soundGroupManager;
    }

    public void StopPlayback() {
        AudioSource.Stop();
        mShouldPlay = false;
    }

    public void FadeOut(float fadeOutDuration) {
        // With a non-positive duration, or when nothing is playing, the sound stops at once.
        if (fadeOutDuration > 0f && audio.isPlaying) {
            mFadeInDuration = fadeOutDuration;
            mFadeTimer = fadeOutDuration;
            // The current volume is saved as the fade's starting level and restored after the fade
            // ends.
            mFadeOutDuration = Volume;

            mFadeIsRunning = true;
            mFadeOut = false;
        } else {
            StopPlayback();
        }
    }

    public bool mFadeIsRunning { get; protected set; }

    public void Update() {
        if (mStopTime > 0f && audio.time >= mStopTime) {
            StopPlayback();
            mStopTime = 0f;
        }

        if (!mFadeIsRunning) {
            return;
        }

        mFadeTimer -= Time.deltaTime;
        // The timer over the length falls from 1 to 0, and a rising fade uses one minus that.
        // Example: fading in to 0.8 over 2 seconds, after 0.5 seconds the ratio is 0.75, flipped
        // to 0.25, which gives a volume of 0.2.
        float relativeVolume = mFadeTimer / mFadeInDuration;
        
        if (mFadeOut) {
            relativeVolume = 1f - relativeVolume;
        }

        Volume = Mathf.Clamp01(relativeVolume) * mFadeOutDuration;

        // A falling fade ends by stopping playback and restoring the saved volume, so the next
        // start is audible. A rising fade ends at the saved volume.
        if (relativeVolume <= 0f || relativeVolume >= 1f) {
            mFadeIsRunning = false;
            if (!mFadeOut) {
                StopPlayback();
                Volume = mFadeOutDuration;
            }
        }
    }
    
    /// <summary>
    /// Plays a one-shot on a temporary object at pos, using this source's clip, volume and distance
    /// settings. The object is destroyed after the given clip's length; the caller passes this
    /// source's own clip, so the two match.
    /// </summary>
    private void PlayClipAtPoint(AudioClip clip, Vector3 pos) {
        GameObject go = new GameObject("TempAudio");
        go.transform.position = pos;
        AudioSource source = go.AddComponent<AudioSource>();
        source.clip = AudioSource.clip;
        source.volume = AudioSource.volume;
        source.rolloffMode = AudioSource.rolloffMode;
        source.minDistance = AudioSource.minDistance;
        source.maxDistance = AudioSource.maxDistance;
        source.Play();
        Destroy(go, clip.length);
    }

    private void FadeIn(float fadeInDuration) {
        // A non-positive duration leaves the volume as it is, with no fade.
        if (fadeInDuration > 0f) {
            mFadeInDuration = fadeInDuration;
            mFadeTimer = fadeInDuration;
            mFadeOutDuration = Volume;
            Volume = 0f;
            mFadeIsRunning = true;
            mFadeOut = true;
        }
    }
}
