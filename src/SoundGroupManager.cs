/*
 * Holds a current and a maximum volume for each SoundGroup, indexed by the enum's order. It pushes
 * a group's current volume into the GroupVolume of each matching ScriptSoundGroup collected under
 * it at Initialize. Muting sets those group volumes to 0 but keeps the stored levels, so unmuting
 * restores them. The sound groups read GlobalPriority to decide whether they may play.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SoundGroupManager : State {
    public enum SoundGroup {
        MUSIC,
        AMBIENCE,
        PLAYER
    }

    public const string VOLUME = "VOLUME";

    private bool mMute;
    private int mGlobalPriority = 1;
    private float[] mMaxVolumesPerGroup = new float[Enum.GetNames(typeof(SoundGroup)).Length];
    private float[] mCurrentVolumesPerGroup = new float[Enum.GetNames(typeof(SoundGroup)).Length];
    private List<ScriptSoundGroup> mSoundGroupsCache;

    public int GlobalPriority {
        get { return mGlobalPriority; }
        set { mGlobalPriority = value; }
    }

    public override void Initialize() {
        base.Initialize();
        mSoundGroupsCache = new List<ScriptSoundGroup>();
        // InitSoundGroup runs here, before the maximums are set, so each group first gets the
        // array's default of 0. The ApplyVolume calls below then raise each group to 1.
        CollectChildren(mSoundGroupsCache, InitSoundGroup, null);
        for (int i = 0; i < mMaxVolumesPerGroup.Length; i++) {
            mMaxVolumesPerGroup[i] = 1f;
        }
        ApplyVolume(SoundGroup.AMBIENCE, 1f);
        ApplyVolume(SoundGroup.MUSIC, 1f);
        ApplyVolume(SoundGroup.PLAYER, 1f);
    }

    public bool IsMuted() {
        return mMute;
    }

    public void SetMuted(bool mute) {
        mMute = mute;
        if (mSoundGroupsCache == null) {
            return;
        }
        if (mute) {
            foreach (ScriptSoundGroup current in mSoundGroupsCache) {
                current.GroupVolume = 0f;
            }
        } else {
            foreach (ScriptSoundGroup current in mSoundGroupsCache) {
                current.GroupVolume = mCurrentVolumesPerGroup[(int) current.SoundGroup];
            }
        }
    }

    public void StopGroup(SoundGroup soundGroup) {
        if (mSoundGroupsCache == null) {
            return;
        }
        foreach (ScriptSoundGroup current in mSoundGroupsCache.Where(a => a.SoundGroup == soundGroup)) {
            current.AudioSource.Stop();
        }
    }

    public void SetMaxVolume(SoundGroup group, float volume) {
        // Lowering the maximum caps the stored current volume too, and raising it later does not
        // bring the old level back. For example, with a current volume of 0.8, setting the maximum
        // to 0.5 stores 0.5, and setting the maximum back to 1 keeps 0.5.
        mMaxVolumesPerGroup[(int)group] = volume;
        ApplyVolume(group, mCurrentVolumesPerGroup[(int)group]);
    }

    public void ApplyVolume(SoundGroup group, float volume) {
        // Requests above the group's maximum are clamped to it. The capped value is stored even
        // while muted, so it takes effect on unmute.
        volume = Mathf.Min(volume, mMaxVolumesPerGroup[(int)group]);
        mCurrentVolumesPerGroup[(int)group] = volume;

        if (mMute) {
            return;
        }
        foreach (ScriptSoundGroup current in mSoundGroupsCache.Where(a => a.SoundGroup == group)) {
            current.GroupVolume = volume;
        }
    }

    public float GetVolume(SoundGroup group) {
        // Reads as 0 while muted, although the stored level is kept.
        if (mMute) {
            return 0f;
        }
        return mCurrentVolumesPerGroup[(int)group];
    }

    /// <summary>
    /// Gives the group a link back for priority checks, along with its starting volume.
    /// </summary>
    private void InitSoundGroup(ScriptSoundGroup group) {
        group.SetManager(this);
        group.GroupVolume = mMute ? 0f : mCurrentVolumesPerGroup[(int)group.SoundGroup];
    }
}
