/*
 * Base for control input sources that turn sampled control values into per-frame key events.
 * Subclasses fill CurrentValues in SampleInputs. Update sends all six values on the first call
 * after ResetSent, and afterwards only the values that changed since the previous call. While the
 * spectated skier is stopped, it reports zeros.
 */
namespace Skiing
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using UnityEngine;

    public abstract class ControlInputBase
    {
        protected bool KeysSent;
        protected ModeGameRace Race;
        protected int LastFrame;
        protected List<RaceControls.PedalInput> TimingListeners;
        /// <summary>
        /// Indexed by Controls, with six entries, one per control before QUANTITY.
        /// </summary>
        protected float[] CurrentValues = new float[6];
        protected float[] PreviousValues = new float[6];

        public ControlInputBase()
        {
            this.Race = State.Get<ModeGameRace>();
        }

        protected abstract void SampleInputs();
        public void ResetSent()
        {
            this.KeysSent = false;
        }

        public void Update(ref AdGeometry.KeyEventStream keyEvents, int frame)
        {
            // With a null stream nothing is sampled, and PreviousValues keeps its old contents.
            if (keyEvents != null)
            {
                if (((SkierBase) this.Race.RaceWorld.GetSpectatedSkier()).IsStopped())
                {
                    for (int control = 0; control < 6; control++)
                    {
                        this.CurrentValues[control] = 0f;
                    }
                }
                else
                {
                    this.SampleInputs();
                }
                if (!this.KeysSent)
                {
                    this.KeysSent = true;
                    for (int control = 0; control < 6; control++)
                    {
                        keyEvents.AddEvent(frame, control, this.CurrentValues[control]);
                    }
                }
                else
                {
                    for (int control = 0; control < 6; control++)
                    {
                        if (this.CurrentValues[control] != this.PreviousValues[control])
                        {
                            keyEvents.AddEvent(frame, control, this.CurrentValues[control]);
                        }
                    }
                }
                // Copying here makes the next call compare against what was just reported.
                this.CurrentValues.CopyTo(this.PreviousValues, 0);
            }
        }

        [ObfuscatorSkipType]
        public enum Controls
        {
            THROTTLE,
            STEERING_ANALOG,
            JUMP,
            QUICKCP,
            STEERING_DIGITAL,
            ACTION,
            QUANTITY
        }
    }
}
