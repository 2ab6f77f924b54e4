/*
 * Measures frame rate in real time. Each evaluation adds the frames and seconds since the previous
 * one and tracks the lowest per-step rate. Once total elapsed time exceeds intervalDuration, the
 * check passes and reports the average and worst values through the CheckRunner. In batch mode it
 * passes at once without measuring.
 */
using System;
using App.Core;
using UnityEngine;
using VehiclePhysics;

namespace Networking
{
    /// <summary>
    /// measures the frames per second 
    /// </summary>
    public class FpsTrigger : TimedCheck
    {
        private float worstFps = 1000f; // worst fps
        private float intervalDuration = 5f; // interval of seconds
        private int lastFrame = -1;
        private int totalFrames;
        private string prefix;
        private float lastTime;

        private float elapsed;

        public FpsTrigger(Type targetType, float intervalDuration, string prefix, string label = "", float timeout = 30) : base(targetType, timeout, label)
        {
            this.intervalDuration = intervalDuration;
            this.prefix = prefix;
        }

        protected override void Evaluate(out bool validationResult, out bool doAbort, CheckRunner progress)
        {
            if (Global.IsBatchMode())
            {
                validationResult = true;
                doAbort = false;
                return;
            }

            validationResult = false;
            doAbort = false;

            // The first evaluation only sets the baselines and StartTime and measures nothing.
            if (lastFrame == -1)
            {
                // init
                StartTime = Global.RealtimeSeconds();
                lastFrame = Time.frameCount;
                lastTime = Global.RealtimeSeconds();
            }
            else
            {
                float timePassed = Global.RealtimeSeconds() - lastTime;
                int framesPassed = Time.frameCount - lastFrame;

                totalFrames += framesPassed; // count of total frames in measuerment interval
                elapsed += timePassed; // seconds passed in measureing interval

                // Per-step rate, e.g. 30 frames in 0.5 s gives 60; the lowest such value is kept
                // as the worst.
                float fps = framesPassed / timePassed;
                if (fps < worstFps)
                {
                    //save time span for worst measured frame
                    worstFps = fps;
                }

                // Advancing by the measured deltas moves the baselines to the current time and
                // frame, so the next step measures from here.
                lastTime += timePassed;
                lastFrame += framesPassed;
            }

            // test for end condition (and log)
            if (elapsed > intervalDuration)
            {
                validationResult = true;
                // Average over the whole interval, scaled by ten like the worst value below; e.g.
                // 300 frames over 5.5 s reports about 545.5.
                float fpsa = totalFrames / elapsed * 10;

                progress.Report(BuildStatisticMessage(prefix + "FPS", Convert.ToString(fpsa)));
                progress.Report(BuildStatisticMessage(prefix + "FPSWorst", Convert.ToString(worstFps*10)));
            }
        }

        public override string Describe()
        {
            string s = base.Describe();
            s += " (FPS, intervalDuration= " + intervalDuration + ")";
            return s;
        }
    }
}
