/*
 * Drives a skier's Unity Animation component by blending numbered pose clips and jump clips, with
 * separate start, finish and missed-flag clips layered over them. Update advances the smoothed
 * blend parameters and keeps their previous values. UpdateAnimation clears every pose weight,
 * reacts to status changes, and rebuilds the weights from values lerped between previous and
 * current by an interpolation factor. ActiveWeight scales all pose and jump weights, so moving it
 * between 0 and 1 crossfades the start and finish clips against the pose grid. SkierAnimatorState
 * copies this state out and writes it back, including the finish clip's playback time.
 */
namespace Skiing
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using UnityEngine;

    public class SkierAnimator
    {
        protected const string BindPoseClip = "bind_pose";
        protected const string FinishLooseClip = "finish_loose";
        protected const string FinishLoose2Clip = "finish_loose2";
        protected const string FinishLoose3Clip = "finish_loose3";
        protected const string FinishWinClip = "finish_win";
        protected const string FinishWin2Clip = "finish_win2";
        /// <summary>
        /// The literal values of these timing and range constants reappear inline in the methods
        /// below: a one-second missed-flag fade-out, 0.25 s fade-ins, 3.3 s into the start clip
        /// before its crossfade, and the 0.1–0.85 pose range and 0.7 lean cap used once finished.
        /// </summary>
        private const float FadeOutDuration = 1f;
        private const float FinishFadeInDuration = 0.25f;
        protected const string MissedFlagLeftClip = "missed_flag_left";
        protected const string MissedFlagRightClip = "missed_flag_right";
        protected const string StartClip = "start";
        protected const float StartBlendTime = 3.3f;
        protected const float UnitSpeed = 1f;
        protected const string StartPrepareClip = "start_prepare";
        private const float FlagFadeInDuration = 0.25f;
        private const float MaxFinishedPoseBlend = 0.85f;
        private const float MaxFinishedLean = 0.7f;
        private const float MinFinishedPoseBlend = 0.1f;
        /// <summary>
        /// The constructor and ApplyPoseWeights use these values as literals: clip names 10 through
        /// 0x9c are probed, and 0x12 is the index offset between the two pose sets.
        /// </summary>
        protected const int MaxAnimIndex = 0x9c;
        protected const int SecondSetOffset = 0x12;
        protected const int FirstAnimIndex = 10;
        /// <summary>
        /// After finishing, this makes PoseBlend rise over time from its previous value instead of
        /// following TargetLean through FinishedPoseBlend.
        /// </summary>
        public bool UseBlendTiming;
        /// <summary>
        /// Target for PoseBlend: approached directly while racing, and mapped through
        /// FinishedPoseBlend once IsFinished is set.
        /// </summary>
        public float TargetLean;
        /// <summary>
        /// Chooses the finish clip set when FINISHANIMATION begins; the mapping also depends on
        /// IsFinished.
        /// </summary>
        public bool RandomFinish = true;
        /// <summary>
        /// Rate per second at which SmoothedLean closes in on its target while racing; the code
        /// doubles it when the lean is decreasing.
        /// </summary>
        private readonly float leanRate = 1f;
        private string finishClip;
        private string missedFlagClip;
        /// <summary>
        /// Seconds left in the current missed-flag fade; it counts down in FadeIn and FadeOut.
        /// </summary>
        private float flagTimer;
        private SkierAnimator.FlagPhase flagPhase;
        /// <summary>
        /// Lean blend between the two lean slots of the pose grid; whenever it moves it is clamped
        /// to 0.3–1 while racing and to 0–0.7 after finishing.
        /// </summary>
        protected float SmoothedLean;
        /// <summary>
        /// Signed rate used only after finishing: negative while the lean decays, positive while it
        /// grows, limited to ±1.
        /// </summary>
        private float leanVelocity;
        protected float PrevSmoothedLean;
        protected float TrailingLean;
        /// <summary>
        /// Seconds into the 0.25 s finish-clip fade-in.
        /// </summary>
        private float finishFadeTimer;
        /// <summary>
        /// Pose position in the 0–1 range, split into segments by ApplyPoseWeights; Reset sets it
        /// to 0.5.
        /// </summary>
        protected float PoseBlend;
        protected float PrevPoseBlend;
        /// <summary>
        /// Share from 0 to 1 given to the jump clips; the pose grid gets the rest, 1 −
        /// StrideProgress.
        /// </summary>
        protected float StrideProgress;
        protected AnimationState Jump0State;
        public bool IsPushing;
        protected AnimationState Jump1State;
        protected AnimationState Jump2State;
        /// <summary>
        /// Nine jump states in row-major order, index row*3+column, filled only when a jump0_0 clip
        /// exists.
        /// </summary>
        private AnimationState[] jumpStates;
        protected float PrevStrideProgress;
        protected float LateralTilt;
        protected float PrevLateralTilt;
        private float flagEndTime;
        /// <summary>
        /// Multiplier from 0 to 1 on every pose and jump weight; at 0 the character belongs to the
        /// start or finish clip, and ApplyPoseWeights is skipped entirely.
        /// </summary>
        protected float ActiveWeight;
        /// <summary>
        /// Status seen on the previous UpdateAnimation call, compared against the current one to
        /// detect transitions.
        /// </summary>
        protected SkierBase.SkierStatus Status;
        protected float PrevBalanceBlend;
        protected SkierBase Skier;
        /// <summary>
        /// Existing numbered clips in ascending order; indices are list positions, so a missing
        /// number shifts every later clip down by one.
        /// </summary>
        protected AnimationState[] PoseStates;
        protected GameObject AnimationRoot;
        /// <summary>
        /// Set once the start clip has handed control to the pose grid; after that the start
        /// crossfade code no longer runs.
        /// </summary>
        protected bool HasFinished;
        /// <summary>
        /// Follows TargetSteer at a fixed rate of steerRate per second, clamped to ±1.
        /// </summary>
        private float smoothedSteer;
        private bool hasJumpGrid;
        public float Steering;
        public float LateralSpeed;
        public UnityEngine.Vector3 Velocity;
        public float Lean;
        private readonly float poseBlendRate = 5f;
        private readonly float strideRate = 0.75f;
        public float TargetSteer;
        private readonly float steerRate = 4f;
        public float Balance;
        public bool FlagTriggered;
        /// <summary>
        /// Blend between the two pose sets when UseAdaptiveAnimation is on; UpdateBlendValues keeps
        /// it in 0.5–1.
        /// </summary>
        private float balanceBlend = 0.5f;
        public bool MissedFlagIsLeft;
        /// <summary>
        /// Switches the blending rules: two pose segments instead of three, pose clips sampled at
        /// time 0, a different lean and pose-blend model, and reactions to missed flags.
        /// </summary>
        public bool IsFinished;
        /// <summary>
        /// Adds the second pose set, weighted by balanceBlend; without it only the block at offset
        /// 0x12 is used.
        /// </summary>
        public bool UseAdaptiveAnimation;
        protected float TiltRate = 1.5f;

        /// <summary>
        /// Collects the pose states whose names are the decimal numbers 10 to 0x9c, skipping absent
        /// ones. It then picks a jump layout: a 3×3 grid named jump&lt;row&gt;_&lt;column&gt; when
        /// jump0_0 exists, otherwise the three clips jump0, jump1 and jump2. Reset runs last so the
        /// blend values and their previous values start equal and any special clips are stopped.
        /// </summary>
        public SkierAnimator(SkierBase skier)
        {
            this.Skier = skier;
            this.AnimationRoot = ((Component) this.Skier.Setup.SkierAnimationRoot).gameObject;
            List<AnimationState> poseList = new List<AnimationState>();
            for (int i = 10; i <= 0x9c; i++)
            {
                if (this.AnimationRoot.animation[i.ToString()] != null)
                {
                    poseList.Add(this.AnimationRoot.animation[i.ToString()]);
                }
            }
            this.PoseStates = poseList.ToArray();
            if (this.AnimationRoot.animation.GetClip("jump0_0") != null)
            {
                this.hasJumpGrid = true;
                List<AnimationState> jumpList = new List<AnimationState>();
                for (int row = 0; row < 3; row++)
                {
                    for (int column = 0; column < 3; column++)
                    {
                        jumpList.Add(this.AnimationRoot.animation["jump" + row + "_" + column]);
                    }
                }
                this.jumpStates = jumpList.ToArray();
            }
            else
            {
                this.Jump0State = this.AnimationRoot.animation["jump0"];
                this.Jump1State = this.AnimationRoot.animation["jump1"];
                this.Jump2State = this.AnimationRoot.animation["jump2"];
            }
            this.Reset();
        }

        /// <summary>
        /// Complement of PoseBlend; with PoseBlend 0.3 it returns 0.7.
        /// </summary>
        public float InvertedPoseBlend()
        {
            return (1f - this.PoseBlend);
        }

        /// <summary>
        /// Zeroes and disables every pose and jump state so ApplyPoseWeights can enable only the
        /// ones it weights this frame. In the three-clip jump layout it also sets their speed to 0,
        /// so their time stays wherever ApplyPoseWeights puts it.
        /// </summary>
        public void DisableAllAnimations()
        {
            foreach (AnimationState state in this.PoseStates)
            {
                state.enabled = false;
                state.weight = 0f;
            }
            if (this.hasJumpGrid)
            {
                for (int i = 0; i < this.jumpStates.Length; i++)
                {
                    this.jumpStates[i].enabled = false;
                    this.jumpStates[i].weight = 0f;
                }
            }
            else
            {
                this.Jump0State.weight = 0f;
                this.Jump0State.enabled = false;
                this.Jump0State.speed = 0f;
                this.Jump1State.weight = 0f;
                this.Jump1State.enabled = false;
                this.Jump1State.speed = 0f;
                this.Jump2State.weight = 0f;
                this.Jump2State.enabled = false;
                this.Jump2State.speed = 0f;
            }
        }

        public float ReadLateralTilt()
        {
            return this.LateralTilt;
        }

        /// <summary>
        /// Clears all pose weights, handles a status change, runs the start and finish crossfades
        /// and the missed-flag sequence, and finally rebuilds pose weights. Because every pose
        /// weight is cleared first, any path that skips ApplyPoseWeights leaves the grid at zero
        /// weight.
        /// </summary>
        public void UpdateAnimation(float deltaTime, float interpolation)
        {
            this.DisableAllAnimations();
            SkierBase.SkierStatus status = this.Skier.GetStatus();
            if ((status == SkierBase.SkierStatus.CRASHING) || (status == SkierBase.SkierStatus.FINISHEDCRASH))
            {
                // While crashing, the special clips are stopped, no pose weights are set and
                // Status is not updated, so the transition logic runs again once the crash status
                // ends.
                this.StopSpecialAnimations();
            }
            else
            {
                // Clip setup happens only when the status changes; the calls after that only
                // adjust weights.
                if (status != this.Status)
                {
                    if (status == SkierBase.SkierStatus.BEFORE_START)
                    {
                        this.ActiveWeight = 0f;
                        this.AnimationRoot.animation["start_prepare"].enabled = true;
                        this.AnimationRoot.animation["start_prepare"].weight = 1f;
                        this.AnimationRoot.animation.Play("start_prepare");
                    }
                    else if (status == SkierBase.SkierStatus.STARTANIMATION)
                    {
                        this.ActiveWeight = 0f;
                        this.AnimationRoot.animation.Stop("start_prepare");
                        this.AnimationRoot.animation["start_prepare"].enabled = false;
                        this.AnimationRoot.animation["start_prepare"].weight = 0f;
                        this.AnimationRoot.animation["start"].enabled = true;
                        this.AnimationRoot.animation["start"].weight = 1f;
                        this.AnimationRoot.animation.Play("start");
                    }
                    else if (status == SkierBase.SkierStatus.RACING)
                    {
                        // Going straight from BEFORE_START to RACING skips the start clip, so the
                        // pose grid takes full weight at once.
                        if (this.Status == SkierBase.SkierStatus.BEFORE_START)
                        {
                            this.ActiveWeight = 1f;
                            this.HasFinished = true;
                        }
                    }
                    else if (status == SkierBase.SkierStatus.FINISHANIMATION)
                    {
                        this.finishFadeTimer = 0f;
                        this.ActiveWeight = 0f;
                        // With IsFinished set, RandomFinish picks one of the two win clips, and
                        // otherwise one of the three lose clips, at random; Random.Range with int
                        // bounds excludes the upper bound. Without IsFinished the choice is fixed
                        // to finish_win or finish_loose. The finish clip starts at weight 1, and
                        // the fade block below immediately rewrites that weight from
                        // finishFadeTimer.
                        if (this.IsFinished)
                        {
                            if (this.RandomFinish)
                            {
                                int choice = UnityEngine.Random.Range(0, 2);
                                this.finishClip = (choice == 0) ? "finish_win" : "finish_win2";
                            }
                            else
                            {
                                int choice = UnityEngine.Random.Range(0, 3);
                                switch (choice)
                                {
                                    case 0:
                                        this.finishClip = "finish_loose";
                                        break;

                                    case 1:
                                        this.finishClip = "finish_loose2";
                                        break;

                                    case 2:
                                        this.finishClip = "finish_loose3";
                                        break;
                                }
                            }
                        }
                        else
                        {
                            this.finishClip = this.RandomFinish ? "finish_win" : "finish_loose";
                        }
                        this.AnimationRoot.animation[this.finishClip].enabled = true;
                        this.AnimationRoot.animation[this.finishClip].weight = 1f;
                        this.AnimationRoot.animation.Play(this.finishClip);
                    }
                }
                this.Status = status;
                // Relies on the enum order: every status from STARTANIMATION on counts as at or
                // past the start. Once the start clip is more than 3.3 s in, the pose grid fades
                // in over one second; at 3.8 s ActiveWeight is 0.5 and the start clip's weight is
                // 0.5. When the clip stops playing, the handoff completes at full weight.
                if ((this.Status >= SkierBase.SkierStatus.STARTANIMATION) && !this.HasFinished)
                {
                    if (this.AnimationRoot.animation.IsPlaying("start"))
                    {
                        float startTime = this.AnimationRoot.animation["start"].time;
                        if (startTime > 3.3f)
                        {
                            this.ActiveWeight = (startTime - 3.3f) / 1f;
                            this.ActiveWeight = Mathf.Min(this.ActiveWeight, 1f);
                            this.AnimationRoot.animation["start"].weight = 1f - this.ActiveWeight;
                        }
                    }
                    else
                    {
                        this.AnimationRoot.animation["start"].enabled = false;
                        this.AnimationRoot.animation["start"].weight = 0f;
                        this.ActiveWeight = 1f;
                        this.HasFinished = true;
                    }
                }
                // Finish fade-in over 0.25 s: the clamped timer times 4 runs from 0 to 1. After
                // 0.1 s the finish clip has weight 0.4 and the pose grid 0.6, and once the timer
                // reaches 0.25 this block no longer runs.
                if ((status == SkierBase.SkierStatus.FINISHANIMATION) && (this.finishFadeTimer < 0.25f))
                {
                    this.finishFadeTimer += deltaTime;
                    this.finishFadeTimer = Mathf.Min(0.25f, this.finishFadeTimer);
                    float finishWeight = 4f * this.finishFadeTimer;
                    this.AnimationRoot.animation[this.finishClip].weight = finishWeight;
                    this.ActiveWeight = 1f - finishWeight;
                }
                // Missed flags are acted on only after IsFinished is set; a trigger that arrives
                // while a sequence is running is consumed and dropped.
                if (this.IsFinished)
                {
                    if (this.FlagTriggered)
                    {
                        this.FlagTriggered = false;
                        if (this.flagPhase == SkierAnimator.FlagPhase.Idle)
                        {
                            this.flagPhase = SkierAnimator.FlagPhase.Start;
                            this.missedFlagClip = this.MissedFlagIsLeft ? "missed_flag_left" : "missed_flag_right";
                        }
                    }
                    this.UpdateMissedFlag(deltaTime);
                }
                if (this.ActiveWeight > 0f)
                {
                    this.ApplyPoseWeights(deltaTime, interpolation);
                }
            }
        }

        /// <summary>
        /// Steps the missed-flag clip through its phases, with at most one transition per call.
        /// Start begins playback, FadeIn raises the weight over 0.25 s, Hold waits for the clip to
        /// end, and FadeOut lowers the weight over one second before disabling the clip.
        /// </summary>
        private void UpdateMissedFlag(float deltaTime)
        {
            if (this.flagPhase != SkierAnimator.FlagPhase.Idle)
            {
                switch (this.flagPhase)
                {
                    case SkierAnimator.FlagPhase.Start:
                    {
                        this.flagPhase = SkierAnimator.FlagPhase.FadeIn;
                        this.flagTimer = 0.25f;
                        this.AnimationRoot.animation[this.missedFlagClip].weight = 0f;
                        // Playback begins two frames into the clip at the clip's own frame rate.
                        // flagEndTime is set one second before the clip's end so that the
                        // one-second fade-out can run before the clip ends.
                        this.AnimationRoot.animation[this.missedFlagClip].time = 1f / this.AnimationRoot.animation[this.missedFlagClip].clip.frameRate * 2f;
                        this.AnimationRoot.animation[this.missedFlagClip].enabled = true;
                        this.flagEndTime = this.AnimationRoot.animation[this.missedFlagClip].length - 1f;
                        this.AnimationRoot.animation.Play(this.missedFlagClip);
                        return;
                    }
                    case SkierAnimator.FlagPhase.FadeIn:
                    {
                        this.flagTimer -= deltaTime;
                        if (this.flagTimer <= 0f)
                        {
                            this.flagTimer = 0f;
                            this.flagPhase = SkierAnimator.FlagPhase.Hold;
                        }
                        // Linear ramp: 0.1 s into the fade the timer is 0.15 and the weight is 1 −
                        // 0.15/0.25 = 0.4.
                        float fadeInWeight = 1f - (this.flagTimer / 0.25f);
                        this.AnimationRoot.animation[this.missedFlagClip].weight = fadeInWeight;
                        return;
                    }
                    case SkierAnimator.FlagPhase.Hold:
                    {
                        bool playing = this.AnimationRoot.animation.IsPlaying(this.missedFlagClip);
                        // If the clip stopped on its own, the timer starts at 0 so the next
                        // FadeOut call disables it at once.
                        if (!playing || (this.AnimationRoot.animation[this.missedFlagClip].time >= this.flagEndTime))
                        {
                            this.flagPhase = SkierAnimator.FlagPhase.FadeOut;
                            this.flagTimer = playing ? 1f : 0f;
                        }
                        return;
                    }
                    case SkierAnimator.FlagPhase.FadeOut:
                    {
                        this.flagTimer -= deltaTime;
                        if (this.flagTimer <= 0f)
                        {
                            this.flagTimer = 0f;
                            this.flagPhase = SkierAnimator.FlagPhase.Idle;
                            this.AnimationRoot.animation[this.missedFlagClip].weight = 0f;
                            this.AnimationRoot.animation[this.missedFlagClip].enabled = false;
                        }
                        else
                        {
                            // ApplyPoseWeights also reads flagTimer during this phase to push the
                            // lean toward 1.
                            float fadeOutWeight = this.flagTimer / 1f;
                            this.AnimationRoot.animation[this.missedFlagClip].weight = fadeOutWeight;
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the pose grid weights from blend values lerped between the previous and current
        /// step. The grid has three dimensions, pose (three entries), tilt (three) and lean (two),
        /// plus an optional second set. The loops visit the two neighbouring entries in each
        /// dimension and flip each weight to its complement after every slot, so neighbours get w
        /// and 1 − w and the products together add up to ActiveWeight × (1 − stride). The stride
        /// share then goes to the jump clips.
        /// </summary>
        private void ApplyPoseWeights(float deltaTime, float interpolation)
        {
            float poseBlend = Mathf.Lerp(this.PrevPoseBlend, this.PoseBlend, interpolation);
            float tilt = Mathf.Lerp(this.PrevLateralTilt, this.LateralTilt, interpolation);
            float lean = Mathf.Lerp(this.PrevSmoothedLean, this.SmoothedLean, interpolation);
            float stride = Mathf.Lerp(this.PrevStrideProgress, this.StrideProgress, interpolation);
            float balance = Mathf.Lerp(this.balanceBlend, this.PrevBalanceBlend, interpolation);
            // Tilt runs from −1 to 1 and picks slots 0 and 1 when negative, 1 and 2 otherwise; the
            // weight computed here goes to the lower slot. At −0.25, slot 0 gets 0.25 and slot 1
            // gets 0.75; at 0.4, slot 1 gets 0.6 and slot 2 gets 0.4.
            float tiltWeight = (tilt >= 0f) ? (1f - tilt) : -tilt;
            int tiltStride = 3;
            int tiltIndex = (tilt < 0f) ? 0 : 1;
            float poseWeight = poseBlend;
            int poseIndex;
            int poseStride = 1;
            // After finishing, the 0–1 pose blend covers two equal segments: 0.3 scales to 0.6,
            // giving pose 0 weight 0.4 and pose 1 weight 0.6.
            if (this.IsFinished)
            {
                int segments = 2;
                float scaled = segments * poseWeight;
                poseIndex = (scaled <= 1f) ? 0 : 1;
                poseWeight = 1f - (scaled - poseIndex);
            }
            else
            {
                // While racing, the first third maps to poses 0–1 and the remaining two thirds to
                // poses 1–2: 0.5 scales to 1.5, so pose 1 gets 1 − 0.5/2 = 0.75 and pose 2 gets
                // 0.25.
                int segments = 3;
                float scaled = segments * poseWeight;
                poseIndex = (scaled <= 1f) ? 0 : 1;
                float range = (scaled <= 1f) ? 1f : 2f;
                poseWeight = 1f - ((scaled - poseIndex) / range);
            }
            float basePoseWeight = poseWeight;
            // During the missed-flag fade-out, the lean is pushed toward lean slot 1 by twice the
            // remaining fade time, capped at 1; with 0.3 s left, a lean of 0.2 becomes 0.8.
            if (this.flagPhase == SkierAnimator.FlagPhase.FadeOut)
            {
                lean += 2f * (this.flagTimer / 1f);
                lean = Mathf.Min(1f, lean);
            }
            float leanWeight = 1f - lean;
            int leanStride = 9;
            float balanceWeight = 1f - balance;
            int setOffset = 0x12;
            for (int leanSlot = 0; leanSlot <= 1; leanSlot++)
            {
                for (int pose = poseIndex; pose <= (poseIndex + 1); pose++)
                {
                    for (int tiltSlot = tiltIndex; tiltSlot <= (tiltIndex + 1); tiltSlot++)
                    {
                        for (int set = 0; set <= (this.UseAdaptiveAnimation ? 1 : 0); set++)
                        {
                            // The index is pose + 3·tilt + 9·lean, ranging from 0 to 17. Adaptive
                            // mode adds 0x12 for the second set, and fixed mode always uses the
                            // block at 0x12. For example, pose 1, tilt slot 2 and lean slot 1 give
                            // 16, plus the set offset.
                            int index = ((pose * poseStride) + (tiltSlot * tiltStride)) + (leanSlot * leanStride);
                            float weight = ((tiltWeight * poseWeight) * leanWeight) * (1f - stride) * this.ActiveWeight;
                            if (this.UseAdaptiveAnimation)
                            {
                                index += set * setOffset;
                                weight *= balanceWeight;
                            }
                            else
                            {
                                index += 0x12;
                            }
                            // Indices past the collected clips are logged and skipped rather than
                            // indexed.
                            if (index < this.PoseStates.Length)
                            {
                                AnimationState state = this.PoseStates[index];
                                if (weight > 0f)
                                {
                                    state.enabled = true;
                                    // Each pose clip is sampled at a fixed time: 0 after finishing
                                    // and 1 while racing.
                                    state.time = this.IsFinished ? 0f : 1f;
                                    state.weight = weight;
                                }
                            }
                            else
                            {
                                App.Core.Global.LogError("Animation not found: " + index, null);
                            }
                            // Flipping after each slot gives the other neighbour the complementary
                            // share; in adaptive mode the two sets get 1 − balance and balance.
                            balanceWeight = 1f - balanceWeight;
                        }
                        tiltWeight = 1f - tiltWeight;
                    }
                    poseWeight = 1f - poseWeight;
                }
                leanWeight = 1f - leanWeight;
            }
            if (stride > 0f)
            {
                // Three-clip layout: half the tilt is split between a centre clip and one side
                // clip, and the pose blend sets the sample time. With tilt −0.6, jump1 gets 0.7
                // and jump0 gets 0.3 of the stride share. A pose blend of 0.6 samples at 0.06
                // while racing and at 0.3 after finishing.
                if (!this.hasJumpGrid)
                {
                    float jumpBlend = poseBlend;
                    float time = this.IsFinished ? (jumpBlend * 0.5f) : (jumpBlend * 0.1f);
                    float halfTilt = tilt / 2f;
                    float centerWeight = 1f - Mathf.Abs(halfTilt);
                    float leftWeight = Mathf.Max(-halfTilt, 0f);
                    float rightWeight = Mathf.Max(halfTilt, 0f);
                    if (centerWeight > 0f)
                    {
                        this.Jump1State.time = time;
                        this.Jump1State.weight = (centerWeight * stride) * this.ActiveWeight;
                        this.Jump1State.enabled = true;
                    }
                    if (leftWeight > 0f)
                    {
                        this.Jump0State.time = time;
                        this.Jump0State.weight = (leftWeight * stride) * this.ActiveWeight;
                        this.Jump0State.enabled = true;
                    }
                    if (rightWeight > 0f)
                    {
                        this.Jump2State.time = time;
                        this.Jump2State.weight = (rightWeight * stride) * this.ActiveWeight;
                        this.Jump2State.enabled = true;
                    }
                }
                else
                {
                    // Grid layout: a bilinear blend with the same tilt slots as rows and the same
                    // pose indices as columns, starting again from the unflipped tilt and pose
                    // weights; each cell is sampled at time 0.
                    tiltWeight = (tilt < 0f) ? -tilt : (1f - tilt);
                    poseWeight = basePoseWeight;
                    for (int row = tiltIndex; row <= (tiltIndex + 1); row++)
                    {
                        for (int column = poseIndex; column <= (poseIndex + 1); column++)
                        {
                            float jumpWeight = ((tiltWeight * poseWeight) * stride) * this.ActiveWeight;
                            int jumpIndex = (row * 3) + column;
                            if (jumpIndex < this.jumpStates.Length)
                            {
                                AnimationState jumpState = this.jumpStates[jumpIndex];
                                if (jumpWeight > 0f)
                                {
                                    jumpState.enabled = true;
                                    jumpState.time = 0f;
                                    jumpState.weight = jumpWeight;
                                }
                            }
                            else
                            {
                                App.Core.Global.LogError("Jump Animation not found: jump" + row + "_" + column, null);
                            }
                            poseWeight = 1f - poseWeight;
                        }
                        tiltWeight = 1f - tiltWeight;
                    }
                }
            }
        }

        /// <summary>
        /// Stops the start, start_prepare and bind_pose clips and any missed-flag clip, and returns
        /// the flag sequence to Idle; the finish clip is left alone.
        /// </summary>
        private void StopSpecialAnimations()
        {
            this.AnimationRoot.animation.Stop("start_prepare");
            this.AnimationRoot.animation.Stop("start");
            this.AnimationRoot.animation.Stop("bind_pose");
            if (!string.IsNullOrEmpty(this.missedFlagClip))
            {
                this.AnimationRoot.animation.Stop(this.missedFlagClip);
                this.AnimationRoot.animation[this.missedFlagClip].weight = 0f;
                this.AnimationRoot.animation[this.missedFlagClip].enabled = false;
            }
            this.flagPhase = SkierAnimator.FlagPhase.Idle;
        }

        /// <summary>
        /// Returns the blend values to neutral and sets each previous value equal to its current
        /// one, so the next interpolated frame does not blend from stale values; stride, balance
        /// and status are left as they are.
        /// </summary>
        public void Reset()
        {
            this.SmoothedLean = 0f;
            this.PrevSmoothedLean = this.SmoothedLean;
            this.TrailingLean = 0f;
            this.LateralTilt = 0f;
            this.PrevLateralTilt = this.LateralTilt;
            this.PoseBlend = 0.5f;
            this.PrevPoseBlend = this.PoseBlend;
            this.smoothedSteer = 0f;
            this.StopSpecialAnimations();
        }

        /// <summary>
        /// One step of the blend values. The previous values are copied first, so ApplyPoseWeights
        /// can interpolate from this step's starting point to its result. Racing and finished
        /// skiers follow separate models, and stride and balance are updated for both.
        /// </summary>
        private void UpdateBlendValues(float deltaTime)
        {
            this.PrevPoseBlend = this.PoseBlend;
            this.PrevLateralTilt = this.LateralTilt;
            this.PrevSmoothedLean = this.SmoothedLean;
            this.PrevStrideProgress = this.StrideProgress;
            this.PrevBalanceBlend = this.balanceBlend;
            if (!this.IsFinished)
            {
                float target = this.TargetLean;
                if (target != this.PoseBlend)
                {
                    // Exponential approach at 5 per second of the remaining gap: a 0.02 s step
                    // closes 10% of the gap, so 0.5 heading to 1 becomes 0.55.
                    float rate = Mathf.Min((float) (this.poseBlendRate * deltaTime), (float) 1f);
                    this.PoseBlend = Mathf.Lerp(this.PoseBlend, target, rate);
                    this.PoseBlend = Mathf.Min(this.PoseBlend, 1f);
                    this.PoseBlend = Mathf.Max(this.PoseBlend, 0f);
                }
                if (this.smoothedSteer != this.TargetSteer)
                {
                    // Linear motion at 4 units per second; the last step is cut short so it lands
                    // on TargetSteer instead of overshooting. A 0.02 s step moves 0.08.
                    float step = this.steerRate * deltaTime;
                    step *= (this.smoothedSteer < this.TargetSteer) ? 1f : -1f;
                    float remaining = this.TargetSteer - this.smoothedSteer;
                    if (Mathf.Abs(remaining) < Mathf.Abs(step))
                    {
                        step = remaining;
                    }
                    this.smoothedSteer += step;
                    this.smoothedSteer = Mathf.Clamp(this.smoothedSteer, -1f, 1f);
                }
                // Whichever of Lean and the smoothed steer has the larger magnitude sets the lean
                // amount and, with its sign kept, the tilt target.
                float steer = this.Lean;
                float leanAmount = Mathf.Abs(this.Lean);
                float steerAmount = Mathf.Abs(this.smoothedSteer);
                if (leanAmount < steerAmount)
                {
                    leanAmount = steerAmount;
                    steer = this.smoothedSteer;
                }
                if (leanAmount != this.SmoothedLean)
                {
                    // The lean eases in at leanRate per second, twice as fast when falling, and
                    // never drops below 0.3 once it has moved.
                    float leanSpeed = (leanAmount < this.SmoothedLean) ? (this.leanRate * 2f) : this.leanRate;
                    float leanStep = Mathf.Min((float) (leanSpeed * deltaTime), (float) 1f);
                    this.SmoothedLean = Mathf.Lerp(this.SmoothedLean, leanAmount, leanStep);
                    this.SmoothedLean = Mathf.Min(this.SmoothedLean, 1f);
                    this.SmoothedLean = Mathf.Max(this.SmoothedLean, 0.3f);
                }
                // The tilt target is the chosen steer minus Steering: with Steering 0.2 and steer
                // 0.5 it is 0.3, approached at TiltRate per second and kept within ±1.
                float targetTilt = (this.Steering - steer) * -1f;
                if (targetTilt != this.LateralTilt)
                {
                    float tiltStep = Mathf.Min((float) (this.TiltRate * deltaTime), (float) 1f);
                    this.LateralTilt = Mathf.Lerp(this.LateralTilt, targetTilt, tiltStep);
                    this.LateralTilt = Mathf.Min(this.LateralTilt, 1f);
                    this.LateralTilt = Mathf.Max(this.LateralTilt, -1f);
                }
            }
            else
            {
                // Once finished, any steering input or a lean past ±0.3 makes the lean grow;
                // otherwise it decays.
                bool steerLeft = (this.TargetSteer < 0f) || (this.Lean < -0.3f);
                bool steerRight = (this.TargetSteer > 0f) || (this.Lean > 0.3f);
                if (!steerLeft && !steerRight)
                {
                    // Without input, a positive rate is first dropped to 0 and then falls by 0.5
                    // per second, shrinking the lean by that fraction each step; a rate of −0.1
                    // takes 10% off.
                    if (this.leanVelocity > 0f)
                    {
                        this.leanVelocity = 0f;
                    }
                    this.leanVelocity -= deltaTime * 0.5f;
                    this.SmoothedLean += this.SmoothedLean * this.leanVelocity;
                    this.leanVelocity = Mathf.Max(this.leanVelocity, -1f);
                }
                else
                {
                    // With input, a negative rate is first dropped to 0 and then rises by 0.2 per
                    // second, closing that fraction of the gap to 1 each step before the 0.7 cap
                    // applies.
                    if (this.leanVelocity < 0f)
                    {
                        this.leanVelocity = 0f;
                    }
                    this.leanVelocity += deltaTime * 0.2f;
                    this.SmoothedLean += (1f - this.SmoothedLean) * this.leanVelocity;
                    this.leanVelocity = Mathf.Min(this.leanVelocity, 1f);
                }
                this.SmoothedLean = Mathf.Min(this.SmoothedLean, 0.7f);
                this.SmoothedLean = Mathf.Max(this.SmoothedLean, 0f);
                // The tilt follows the negated Steering directly, without smoothing.
                float finishedTilt = this.Steering * -1f;
                if (finishedTilt != this.LateralTilt)
                {
                    this.LateralTilt = finishedTilt;
                    this.LateralTilt = Mathf.Min(this.LateralTilt, 1f);
                    this.LateralTilt = Mathf.Max(this.LateralTilt, -1f);
                }
                if (this.UseBlendTiming)
                {
                    // Timed mode: the pose blend grows from its previous value at 0.8 per second,
                    // four times faster below 0.5, and stays within 0.1–0.85.
                    float blendSpeed = 0.8f;
                    if (this.PrevPoseBlend < 0.5f)
                    {
                        blendSpeed *= 4f;
                    }
                    float nextBlend = this.PrevPoseBlend + (deltaTime * blendSpeed);
                    if (nextBlend != this.PoseBlend)
                    {
                        this.PoseBlend = nextBlend;
                        this.PoseBlend = Mathf.Min(this.PoseBlend, 0.85f);
                        this.PoseBlend = Mathf.Max(this.PoseBlend, 0.1f);
                    }
                }
                else
                {
                    float nextBlend = this.FinishedPoseBlend(this.TargetLean);
                    if (nextBlend != this.PoseBlend)
                    {
                        this.PoseBlend = nextBlend;
                        this.PoseBlend = Mathf.Min(this.PoseBlend, 0.85f);
                        this.PoseBlend = Mathf.Max(this.PoseBlend, 0.1f);
                    }
                }
            }
            // Stride climbs at 1.5 per second while pushing and falls at 3 per second otherwise,
            // so it fills in about 0.67 s and empties in about 0.33 s.
            this.StrideProgress += this.IsPushing ? (this.strideRate * deltaTime * 2f) : ((-this.strideRate * deltaTime) * 4f);
            this.StrideProgress = Mathf.Min(this.StrideProgress, 1f);
            this.StrideProgress = Mathf.Max(this.StrideProgress, 0f);
            if (this.UseAdaptiveAnimation)
            {
                // Moves 3% of the way toward |LateralSpeed| per call rather than per second, then
                // is held within 0.5–1.
                this.balanceBlend = (this.balanceBlend * 0.97f) + (0.03f * Mathf.Abs(this.LateralSpeed));
                this.balanceBlend = Mathf.Max(this.balanceBlend, 0.5f);
                this.balanceBlend = Mathf.Min(this.balanceBlend, 1f);
            }
        }

        /// <summary>
        /// Maps a 0–1 target to a finished pose blend. Below 0.5 it uses the ease-out curve 0.7·(1
        /// − (1 − 2v)²), so 0.25 gives 0.525 and 0.5 gives 0.7. Above 0.5 it follows a straight
        /// line from 0.7 up to 0.85 at 1. The caller then clamps the result to 0.1–0.85, so 0
        /// becomes 0.1.
        /// </summary>
        private float FinishedPoseBlend(float value)
        {
            float result;
            if (value < 0.5f)
            {
                float curve = 1f - (value * 2f);
                curve = 1f - (curve * curve);
                result = curve * 0.7f;
            }
            else
            {
                float t = (value - 0.5f) * 2f;
                result = (0.85f * t) + (0.7f * (1f - t));
            }
            return result;
        }

        /// <summary>
        /// Advances the blend values by one step; UpdateAnimation applies them to the clips.
        /// </summary>
        public void Update(float detlaTime)
        {
            this.UpdateBlendValues(detlaTime);
        }

        /// <summary>
        /// Snapshot of the animator's blend state, copied out by Capture and written back by
        /// Restore. Besides the private fields, it records the finish clip's playback time so
        /// Restore can resume that clip where it was. The missed-flag phase and timers are not
        /// stored.
        /// </summary>
        public struct SkierAnimatorState
        {
            private string finishClip;
            private float smoothedLean;
            private float leanVelocity;
            private float prevSmoothedLean;
            private float trailingLean;
            private float finishFadeTimer;
            private float poseBlend;
            private float prevPoseBlend;
            private float strideProgress;
            private float prevStrideProgress;
            private float lateralTilt;
            private float prevLateralTilt;
            private float activeWeight;
            private SkierBase.SkierStatus status;
            private float balanceBlend;
            private float prevBalanceBlend;
            private bool hasFinished;
            private float smoothedSteer;
            private float finishClipTime;
            public bool RandomFinish;
            public bool IsFinished;
            public bool UseAdaptiveAnimation;
            public void Restore(SkierAnimator animator)
            {
                animator.RandomFinish = this.RandomFinish;
                animator.IsFinished = this.IsFinished;
                animator.UseAdaptiveAnimation = this.UseAdaptiveAnimation;
                // If the animator is playing a finish clip but the snapshot has none, that clip is
                // stopped and cleared. A snapshot with a clip replays it from the captured time at
                // full weight, and the restored finishFadeTimer decides whether UpdateAnimation's
                // fade-in adjusts that weight again.
                if (!string.IsNullOrEmpty(animator.finishClip) && string.IsNullOrEmpty(this.finishClip))
                {
                    animator.AnimationRoot.animation[animator.finishClip].enabled = false;
                    animator.AnimationRoot.animation[animator.finishClip].weight = 0f;
                    animator.AnimationRoot.animation.Stop(animator.finishClip);
                }
                animator.finishClip = this.finishClip;
                if (!string.IsNullOrEmpty(this.finishClip))
                {
                    animator.AnimationRoot.animation[this.finishClip].time = this.finishClipTime;
                    animator.AnimationRoot.animation[this.finishClip].enabled = true;
                    animator.AnimationRoot.animation[this.finishClip].weight = 1f;
                    animator.AnimationRoot.animation.Play(this.finishClip);
                }
                animator.SmoothedLean = this.smoothedLean;
                animator.leanVelocity = this.leanVelocity;
                animator.PrevSmoothedLean = this.prevSmoothedLean;
                animator.TrailingLean = this.trailingLean;
                animator.finishFadeTimer = this.finishFadeTimer;
                animator.PoseBlend = this.poseBlend;
                animator.PrevPoseBlend = this.prevPoseBlend;
                animator.StrideProgress = this.strideProgress;
                animator.PrevStrideProgress = this.prevStrideProgress;
                animator.LateralTilt = this.lateralTilt;
                animator.PrevLateralTilt = this.prevLateralTilt;
                animator.ActiveWeight = this.activeWeight;
                animator.Status = this.status;
                animator.balanceBlend = this.balanceBlend;
                animator.PrevBalanceBlend = this.prevBalanceBlend;
                animator.HasFinished = this.hasFinished;
                animator.smoothedSteer = this.smoothedSteer;
            }

            public void Capture(SkierAnimator animator)
            {
                this.RandomFinish = animator.RandomFinish;
                this.IsFinished = animator.IsFinished;
                this.UseAdaptiveAnimation = animator.UseAdaptiveAnimation;
                this.finishClip = animator.finishClip;
                // The clip time is read only when a finish clip has been chosen; otherwise
                // finishClipTime keeps its earlier value.
                if (!string.IsNullOrEmpty(this.finishClip))
                {
                    this.finishClipTime = animator.AnimationRoot.animation[this.finishClip].time;
                }
                this.smoothedLean = animator.SmoothedLean;
                this.leanVelocity = animator.leanVelocity;
                this.prevSmoothedLean = animator.PrevSmoothedLean;
                this.trailingLean = animator.TrailingLean;
                this.finishFadeTimer = animator.finishFadeTimer;
                this.poseBlend = animator.PoseBlend;
                this.prevPoseBlend = animator.PrevPoseBlend;
                this.strideProgress = animator.StrideProgress;
                this.prevStrideProgress = animator.PrevStrideProgress;
                this.lateralTilt = animator.LateralTilt;
                this.prevLateralTilt = animator.PrevLateralTilt;
                this.activeWeight = animator.ActiveWeight;
                this.status = animator.Status;
                this.balanceBlend = animator.balanceBlend;
                this.prevBalanceBlend = animator.PrevBalanceBlend;
                this.hasFinished = animator.HasFinished;
                this.smoothedSteer = animator.smoothedSteer;
            }
        }

        /// <summary>
        /// Missed-flag sequence; Start lasts a single call before moving to FadeIn.
        /// </summary>
        private enum FlagPhase
        {
            Idle,
            Start,
            FadeIn,
            Hold,
            FadeOut
        }
    }
}
