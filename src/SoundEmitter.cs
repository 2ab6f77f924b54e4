/*
 * Plays randomly chosen ScriptSoundGroup children of this object at random intervals. It does so
 * only while StartEmitting is set, fewer than ParallelSounds groups are playing and the first
 * enabled AudioListener is within MaxTriggerDistance. Start collects the groups and the listener,
 * and Update prunes finished sounds, counts down the delay and starts the next one. With
 * AvoidRestart, each group plays once before the pool refills.
 */
using System.Collections.Generic;
using System.Linq;
using App.Core;
using UnityEngine;

[ObfuscatorSkipMonoBehaviour]
public class SoundEmitter : MonoBehaviour
{
	public bool StartEmitting;

	public bool AvoidRestart = true;

	public bool Enabled = true;

	public float MaxTriggerDistance = 150f;

	public float NewSoundTimeMax = 5f;

	public float NewSoundTimeMin = 3f;

	public int ParallelSounds = 1;

	public float Volume = 1f;

	private Transform _audioListenerTransform;

	private Transform _myTransform;

	private float _newSoundTimeLeft;

	private bool _pause;

	private List<ScriptSoundGroup> _playingSounds = new List<ScriptSoundGroup>();

	private List<ScriptSoundGroup> _possibleSounds = new List<ScriptSoundGroup>();

	private List<ScriptSoundGroup> _soundEmitters;

	public void SetPaused(bool value)
	{
		if (this._pause != value)
		{
			this._pause = value;
			// Pausing and resuming act directly on each playing group's AudioSource. Update also
			// returns while paused, so the delay timer freezes too.
			for (int i = 0; i < this._playingSounds.Count; i++)
			{
				if (this._pause)
				{
					this._playingSounds[i].AudioSource.Pause();
				}
				else
				{
					this._playingSounds[i].AudioSource.Play();
				}
			}
		}
	}

	public void Start()
	{
		this._myTransform = base.transform;
		this._soundEmitters = ((IEnumerable<ScriptSoundGroup>)base.transform.GetComponentsInChildren<ScriptSoundGroup>()).ToList<ScriptSoundGroup>();
		for (int i = 0; i < this._soundEmitters.Count; i++)
		{
			this._soundEmitters[i].Volume = this.Volume;
		}
		this._possibleSounds.AddRange(this._soundEmitters);
		AudioListener[] listeners = UnityEngine.Object.FindObjectsOfType(typeof(AudioListener)) as AudioListener[];
		if (listeners != null)
		{
			for (int j = 0; j < listeners.Length; j++)
			{
				AudioListener audioListener = listeners[j];
				if (audioListener.enabled)
				{
					this._audioListenerTransform = audioListener.transform;
					break;
				}
			}
		}
		if (this._audioListenerTransform == null)
		{
			Global.LogError("No AudioListener found.", null);
		}
	}

	public void Update()
	{
		if (!this.Enabled)
		{
			return;
		}
		if (this._pause)
		{
			return;
		}
		for (int i = 0; i < this._playingSounds.Count; i++)
		{
			if (!this._playingSounds[i].IsPlaying)
			{
				this._playingSounds.RemoveAt(i);
				// Stepping back keeps the entry that shifted into this slot from being skipped.
				i--;
			}
		}
		if (this._newSoundTimeLeft > 0f)
		{
			this._newSoundTimeLeft -= Time.deltaTime;
		}
		if (this._newSoundTimeLeft > 0f)
		{
			return;
		}
		if (this._soundEmitters == null)
		{
			return;
		}
		if (this._soundEmitters.Count <= 0)
		{
			return;
		}
		if (!this.StartEmitting)
		{
			return;
		}
		if (this._playingSounds.Count >= this.ParallelSounds)
		{
			return;
		}
		// A zero or negative MaxTriggerDistance turns the range check off. Comparing squared
		// lengths avoids a square root.
		if (this.MaxTriggerDistance > 0f)
		{
			Vector3 offset = this._myTransform.position - this._audioListenerTransform.position;
			if (offset.sqrMagnitude > this.MaxTriggerDistance * this.MaxTriggerDistance)
			{
				return;
			}
		}
		if (this.NewSoundTimeMin > this.NewSoundTimeMax)
		{
			// Max is raised to Min so the delay formula below never drops under Min.
			this.NewSoundTimeMax = this.NewSoundTimeMin;
		}
		// The integer overload excludes its upper bound, so the draw is a valid pool index.
		int index = UnityEngine.Random.Range(0, this._possibleSounds.Count);
		this._playingSounds.Add(this._possibleSounds[index]);
		this._possibleSounds[index].Volume = this.Volume;
		this._possibleSounds[index].StartPlayback();
		// The next delay is uniform between Min and Max, so Min 3, Max 5 and a draw of 0.25 give
		// 3.5 seconds.
		this._newSoundTimeLeft = this.NewSoundTimeMin + UnityEngine.Random.Range(0f, 1f) * (this.NewSoundTimeMax - this.NewSoundTimeMin);
		if (this.AvoidRestart)
		{
			// The played group leaves the pool, and once the pool is empty it is refilled with
			// every group.
			this._possibleSounds.RemoveAt(index);
			if (this._possibleSounds.Count <= 0)
			{
				this._possibleSounds.AddRange(this._soundEmitters);
			}
		}
	}
}
