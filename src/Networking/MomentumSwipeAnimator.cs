/*
 * Drives a scrolling canvas through its ScrollPosition and lets it coast after a fling. While a
 * drag is locked, the drag handlers set RootCanvas.ScrollPosition to ContentOrigin, captured in
 * OnPressed, plus the pointer offset. They also keep the last nonzero per-frame movement as
 * momentum. OnRelease then either reports a tap through PositionChanged, stops, or hands that
 * momentum to OnSnap, which adds a shrinking amount to the scroll position each frame until its
 * timer runs out.
 */
using System;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using App.Core;

namespace Networking
{
    public class MomentumSwipeAnimator : SwipeAnimatorBase
    {
        public Action<Vector2> PositionChanged;
        /// <summary>
        /// Set on every idle frame and cleared on every coasting frame, so a press that interrupts
        /// coasting is not a tap on release unless an idle frame came between.
        /// </summary>
        private bool tapPending;
        /// <summary>
        /// Last nonzero per-frame pointer movement along the axis; OnPressed zeroes it, so a press
        /// and release without movement stops instead of coasting.
        /// </summary>
        private float momentum;
        /// <summary>
        /// Remaining coasting fraction: OnRelease sets it to 0.8 and OnSnap lowers it by deltaTime
        /// / 0.8 per frame, so coasting lasts about 0.64 seconds at any frame rate.
        /// </summary>
        private float momentumTime;
        private float initialMomentum;
        private const float DampingFactor = 0.95f;
        private const float MinimumMomentum = 1f;
        private const float DragThreshold = 10f;
        private const float MomentumDuration = 0.8f;

        public MomentumSwipeAnimator(Canvas root, SwipeAnimatorBase.SwipeAxis axis = SwipeAnimatorBase.SwipeAxis.Horizontal) : base(root, axis)
        {
        }

        public override void Activate()
        {
            base.Activate();
            // Presses are tested against ViewportRect, so its cross-axis extent is replaced by the
            // one from ShouldDrawFrame when that is positive.
            this.ViewportRect = this.Viewport.GetBounds();
            if (this.Axis == SwipeAnimatorBase.SwipeAxis.Horizontal)
            {
                if (this.RootCanvas.ShouldDrawFrame().height > 0f)
                {
                    this.ViewportRect.height = this.RootCanvas.ShouldDrawFrame().height;
                }
            }
            else if (this.RootCanvas.ShouldDrawFrame().width > 0f)
            {
                this.ViewportRect.width = this.RootCanvas.ShouldDrawFrame().width;
            }
        }

        protected override void DragHorizontal(float deltaTime)
        {
            base.DragHorizontal(deltaTime);
            float delta = this.CurrentState.Moved.x - this.PreviousState.Moved.x;
            if (delta != 0f)
            {
                this.CurrentState.Direction = ((delta <= 0f) ? SwipeAnimatorBase.SwipeDirection.Positive : SwipeAnimatorBase.SwipeDirection.Negative);
            }
            float positionDelta = this.CurrentState.Position.x - this.PreviousState.Position.x;
            if (positionDelta != 0f)
            {
                this.momentum = positionDelta;
            }
            if (this.CurrentState.DirectionLocked || System.Math.Abs(this.CurrentState.Moved.x) > 10f)
            {
                // Takes the 10-unit threshold back out of the offset so the content does not jump
                // when the lock engages: Moved.x of -11 with a Positive (+1) direction becomes -1.
                this.CurrentState.Moved.x = this.CurrentState.Moved.x + 10f * (float)this.CurrentState.Direction;
                this.CurrentState.DirectionLocked = true;
                float newPosition = this.ContentOrigin.x + this.CurrentState.Moved.x;
                this.RootCanvas.ScrollPosition.x = newPosition;
            }
        }

        protected override void DragVertical(float deltaTime)
        {
            base.DragVertical(deltaTime);
            float delta = this.CurrentState.Moved.y - this.PreviousState.Moved.y;
            if (delta != 0f)
            {
                this.CurrentState.Direction = ((delta <= 0f) ? SwipeAnimatorBase.SwipeDirection.Increasing : SwipeAnimatorBase.SwipeDirection.Decreasing);
            }
            float positionDelta = this.CurrentState.Position.y - this.PreviousState.Position.y;
            if (positionDelta != 0f)
            {
                this.momentum = positionDelta;
            }
            if (this.CurrentState.DirectionLocked || System.Math.Abs(this.CurrentState.Moved.y) > 10f)
            {
                this.CurrentState.Moved.y = this.CurrentState.Moved.y + 10f * (float)this.CurrentState.Direction;
                this.CurrentState.DirectionLocked = true;
                float newPosition = this.ContentOrigin.y + this.CurrentState.Moved.y;
                this.RootCanvas.ScrollPosition.y = newPosition;
            }
        }

        protected override void OnIdle(float deltaTime)
        {
            base.OnIdle(deltaTime);
            this.tapPending = true;
        }

        protected override void OnRelease(float deltaTime)
        {
            base.OnRelease(deltaTime);
            this.momentumTime = 0.8f;
            this.CurrentState.Elapsed = this.CurrentState.Elapsed + deltaTime;
            // A release is a tap only if no axis lock happened; it reports the press point before
            // StartPosition is cleared below. Otherwise a last step of at most 1 unit stops at
            // once, and a larger one starts coasting.
            if (this.tapPending && !this.CurrentState.DirectionLocked)
            {
                this.RaisePositionChanged();
                this.CurrentState.Phase = SwipeAnimatorBase.SwipePhase.Idle;
            }
            else if (System.Math.Abs(this.momentum) <= 1f)
            {
                this.CurrentState.Phase = SwipeAnimatorBase.SwipePhase.Idle;
            }
            else
            {
                this.initialMomentum = this.momentum;
                this.CurrentState.Phase = SwipeAnimatorBase.SwipePhase.Snapping;
            }
            this.CurrentState.StartPosition = Vector2.zero;
            this.CurrentState.DirectionLocked = false;
        }

        protected override void OnSnap(float deltaTime)
        {
            base.OnSnap(deltaTime);
            this.tapPending = false;
            if (this.Axis == SwipeAnimatorBase.SwipeAxis.Horizontal)
            {
                // The first coasting frame applies the last drag step unscaled; later frames use
                // initialMomentum times the remaining fraction, e.g. 0.78 of it after one 16 ms
                // frame, falling linearly to zero.
                this.RootCanvas.ScrollPosition.x = this.RootCanvas.ScrollPosition.x + this.momentum;
            }
            else
            {
                this.RootCanvas.ScrollPosition.y = this.RootCanvas.ScrollPosition.y + this.momentum;
            }
            this.momentumTime -= deltaTime / 0.8f;
            if (this.momentumTime < 0f)
            {
                this.CurrentState.Phase = SwipeAnimatorBase.SwipePhase.Idle;
            }
            else
            {
                this.momentum = this.initialMomentum * this.momentumTime;
            }
        }

        protected override void OnPressed(float deltaTime)
        {
            base.OnPressed(deltaTime);
            this.momentum = 0f;
            this.ContentOrigin = this.RootCanvas.ScrollPosition;
        }

        public override void ProcessPhase(float deltaTime)
        {
            base.ProcessPhase(deltaTime);
        }

        private void RaisePositionChanged()
        {
            // Converts the press point to content coordinates: y is flipped against Screen.height
            // on touch platforms, as Unity touch positions count y from the screen bottom, then
            // the viewport's scroll offset is added.
            Vector2 position = this.CurrentState.StartPosition;
            if (this.IsTouchPlatform)
            {
                position.y = (float)Screen.height - position.y;
            }
            position += this.Viewport.ScrollPosition;
            if (this.PositionChanged != null)
            {
                this.PositionChanged(position);
            }
        }
    }
}
