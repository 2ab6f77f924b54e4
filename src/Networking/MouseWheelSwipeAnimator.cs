/*
 * Adds mouse-wheel paging to SwipeAnimator on non-touch platforms: before the normal phase
 * processing, wheel up snaps WheelStep items back and wheel down WheelStep items forward.
 */
using Magic.Gui.Unity.Controls;
using UnityEngine;

namespace Networking
{
    public class MouseWheelSwipeAnimator : SwipeAnimator
    {
        public int WheelStep = 1;

        public MouseWheelSwipeAnimator(Canvas root, SwipeAnimatorBase.SwipeAxis axis = SwipeAnimatorBase.SwipeAxis.Horizontal, SwipeAnimator.SnapAlignment alignment = SwipeAnimator.SnapAlignment.Middle) : base(root, axis, alignment)
        {
        }

        protected override int ComputeItemDelta()
        {
            return base.ComputeItemDelta();
        }

        public override void ProcessPhase(float deltaTime)
        {
            if (!this.IsTouchPlatform)
            {
                if (Input.GetAxis("Mouse ScrollWheel") > 0f)
                {
                    // A Moved of 11 on both axes clears the 10-unit threshold that ApplySwipeDelta
                    // needs before it honours a nonzero item delta.
                    this.CurrentState.Moved = new Vector2(11f, 11f);
                    this.ApplySwipeDelta(-this.WheelStep);
                }
                if (Input.GetAxis("Mouse ScrollWheel") < 0f)
                {
                    this.CurrentState.Moved = new Vector2(11f, 11f);
                    this.ApplySwipeDelta(this.WheelStep);
                }
            }
            base.ProcessPhase(deltaTime);
        }
    }
}
