/*
 * Runs the shared swipe state machine for one canvas. Once Activate has run, Update measures frame
 * time with Global.AppTimeSeconds and reads mouse or touch input into CurrentState. ProcessPhase
 * then dispatches on the phase to virtual handlers that subclasses override. Input moves the phase
 * to Pressed, Dragging and Released, while subclasses set Snapping and Idle. After each handled
 * frame CurrentState is copied into PreviousState, so overrides can diff the two for per-frame
 * movement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using App.Core;

namespace Networking
{
    public class SwipeAnimatorBase
    {
        public bool FadeEdges;
        /// <summary>
        /// Set by a subclass to make the next Update reset the press state instead of reading
        /// input.
        /// </summary>
        protected bool SnapRequested;
        protected Canvas Viewport;
        /// <summary>
        /// Position the content had when the press began; drag handlers add the pointer offset to
        /// it.
        /// </summary>
        protected Vector2 ContentOrigin;
        /// <summary>
        /// New presses must start inside this rectangle; it is taken when Activate runs.
        /// </summary>
        protected Rect ViewportRect;
        /// <summary>
        /// True on iPhone and Android players; selects touch input and the y flips in subclasses.
        /// </summary>
        protected bool IsTouchPlatform;
        protected bool IsActive;
        protected SwipeAnimatorBase.SwipeAxis Axis;
        protected Canvas RootCanvas;
        protected SwipeAnimatorBase.SwipeState CurrentState;
        protected SwipeAnimatorBase.SwipeState PreviousState;
        /// <summary>
        /// -1 until the first active Update, which makes that frame's deltaTime 0 so ProcessPhase
        /// does nothing.
        /// </summary>
        protected float LastTime;
        public bool AllowSwipe = true;

        public SwipeAnimatorBase(Canvas root, SwipeAnimatorBase.SwipeAxis axis = SwipeAnimatorBase.SwipeAxis.Horizontal)
        {
            this.Axis = axis;
            this.RootCanvas = root;
            this.Viewport = this.RootCanvas;
            this.LastTime = -1f;
            this.SnapRequested = false;
            this.CurrentState = new SwipeAnimatorBase.SwipeState();
            this.PreviousState = new SwipeAnimatorBase.SwipeState();
            this.FadeEdges = true;
            this.IsTouchPlatform = (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android);
        }

        public SwipeAnimatorBase.SwipePhase Phase
        {
            get
            {
                return (this.CurrentState == null) ? SwipeAnimatorBase.SwipePhase.Idle : this.CurrentState.Phase;
            }
        }

        protected float GetItemStart(Control control)
        {
            if (this.Axis == SwipeAnimatorBase.SwipeAxis.Horizontal)
            {
                return control.GetBounds().x;
            }
            return control.GetBounds().y;
        }

        protected float GetItemSize(Control control)
        {
            if (this.Axis == SwipeAnimatorBase.SwipeAxis.Horizontal)
            {
                return control.GetBounds().width;
            }
            return control.GetBounds().height;
        }

        protected float GetAxisValue(Vector2 value)
        {
            return (this.Axis != SwipeAnimatorBase.SwipeAxis.Horizontal) ? value.y : value.x;
        }

        public virtual void Activate()
        {
            // Update does nothing until this has run.
            this.IsActive = true;
            this.ViewportRect = this.Viewport.GetBounds();
        }

        protected virtual void DragHorizontal(float deltaTime)
        {
        }

        protected virtual void DragVertical(float deltaTime)
        {
        }

        protected virtual void OnDrag(float deltaTime)
        {
            // Elapsed accumulates over drag frames unless a subclass resets it; the axis picks the
            // drag handler.
            this.CurrentState.Elapsed += deltaTime;
            if (this.Axis == SwipeAnimatorBase.SwipeAxis.Horizontal)
            {
                this.DragHorizontal(deltaTime);
            }
            else
            {
                this.DragVertical(deltaTime);
            }
        }

        protected virtual void OnIdle(float deltaTime)
        {
        }

        protected virtual void OnRelease(float deltaTime)
        {
        }

        protected virtual void OnSnap(float deltaTime)
        {
        }

        protected virtual void OnPressed(float deltaTime)
        {
        }

        public virtual void Update()
        {
            if (!this.IsActive)
            {
                return;
            }
            if (this.LastTime < 0f)
            {
                this.LastTime = Global.AppTimeSeconds();
            }
            float deltaTime = Global.AppTimeSeconds() - this.LastTime;
            this.LastTime = Global.AppTimeSeconds();
            // A pending snap request wipes the press: Direction becomes 0, which matches neither
            // sign, and FingerId -1 frees touch tracking.
            if (this.SnapRequested)
            {
                this.SnapRequested = false;
                this.CurrentState.IsPressed = false;
                this.CurrentState.StartPosition = Vector2.zero;
                this.CurrentState.Moved = Vector2.zero;
                this.CurrentState.Elapsed = 0f;
                this.CurrentState.Direction = default(SwipeAnimatorBase.SwipeDirection);
                this.CurrentState.FingerId = -1;
            }
            else
            {
                if (this.IsTouchPlatform)
                {
                    this.UpdateTouchInput();
                }
                else
                {
                    this.UpdateMouseInput();
                }
                this.ProcessPhase(deltaTime);
            }
        }

        public virtual void ProcessPhase(float deltaTime)
        {
            // Zero deltaTime, as on the first frame or two updates at the same time reading, skips
            // every handler and the PreviousState copy.
            if (deltaTime == 0f)
            {
                return;
            }
            if (this.CurrentState.Phase == SwipeAnimatorBase.SwipePhase.Idle)
            {
                this.OnIdle(deltaTime);
            }
            else if (this.CurrentState.Phase == SwipeAnimatorBase.SwipePhase.Pressed)
            {
                this.OnPressed(deltaTime);
            }
            else if (this.CurrentState.Phase == SwipeAnimatorBase.SwipePhase.Dragging)
            {
                this.OnDrag(deltaTime);
            }
            else if (this.CurrentState.Phase == SwipeAnimatorBase.SwipePhase.Released)
            {
                this.OnRelease(deltaTime);
            }
            else if (this.CurrentState.Phase == SwipeAnimatorBase.SwipePhase.Snapping)
            {
                this.OnSnap(deltaTime);
            }
            // Copied after the handler, so next frame PreviousState holds this frame's end state.
            this.PreviousState.CopyFrom(this.CurrentState);
        }

        private void UpdateMouseInput()
        {
            // Release is checked first, so lifting the button ends a press even outside the
            // viewport; a new press needs ViewportRect and AllowSwipe; any other held frame is
            // Dragging, so Pressed lasts one frame.
            if (this.CurrentState.IsPressed && Input.GetMouseButtonUp(0))
            {
                this.CurrentState.Phase = SwipeAnimatorBase.SwipePhase.Released;
                this.CurrentState.Position = Control.GetMousePosition();
                this.CurrentState.IsPressed = false;
            }
            else if (Input.GetMouseButtonDown(0) && this.ViewportRect.Contains(Control.GetMousePosition()) && this.AllowSwipe)
            {
                this.CurrentState.Phase = SwipeAnimatorBase.SwipePhase.Pressed;
                this.CurrentState.Position = Control.GetMousePosition();
                this.CurrentState.StartPosition = this.CurrentState.Position;
                this.CurrentState.PreviousPosition = this.CurrentState.Position;
                this.CurrentState.IsPressed = true;
            }
            else if (this.CurrentState.IsPressed)
            {
                this.CurrentState.Phase = SwipeAnimatorBase.SwipePhase.Dragging;
                this.CurrentState.Position = Control.GetMousePosition();
                // Moved is the full offset from the press point, not a per-frame step.
                this.CurrentState.Moved = this.CurrentState.Position - this.CurrentState.StartPosition;
            }
        }

        private void UpdateTouchInput()
        {
            IEnumerable<Touch> touches = RootNode.TouchInputs;
            foreach (Touch touch in touches)
            {
                Vector2 position = touch.position;
                int fingerId = touch.fingerId;
                if (touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled)
                {
                    // A touch is followed when it has the tracked FingerId or begins while
                    // Control.GetMousePosition lies inside ViewportRect; a new one replaces the
                    // tracked finger.
                    if ((touch.phase == TouchPhase.Began && this.ViewportRect.Contains(Control.GetMousePosition())) || fingerId == this.CurrentState.FingerId)
                    {
                        this.CurrentState.FingerId = fingerId;
                        // Without AllowSwipe a beginning touch still claims FingerId but leaves
                        // the phase unchanged.
                        if (touch.phase == TouchPhase.Began && this.AllowSwipe)
                        {
                            this.CurrentState.Phase = SwipeAnimatorBase.SwipePhase.Pressed;
                            this.CurrentState.Position = position;
                            this.CurrentState.StartPosition = position;
                            this.CurrentState.PreviousPosition = position;
                        }
                        else if (this.CurrentState.Phase == SwipeAnimatorBase.SwipePhase.Pressed || this.CurrentState.Phase == SwipeAnimatorBase.SwipePhase.Dragging)
                        {
                            this.CurrentState.Phase = SwipeAnimatorBase.SwipePhase.Dragging;
                            this.CurrentState.Moved = position - this.CurrentState.StartPosition;
                            this.CurrentState.Position = position;
                        }
                    }
                }
                else if (fingerId == this.CurrentState.FingerId && (this.CurrentState.Phase == SwipeAnimatorBase.SwipePhase.Dragging || this.CurrentState.Phase == SwipeAnimatorBase.SwipePhase.Pressed))
                {
                    // Ending or cancelling the tracked finger releases only from Pressed or
                    // Dragging.
                    this.CurrentState.Phase = SwipeAnimatorBase.SwipePhase.Released;
                    this.CurrentState.Position = position;
                    this.CurrentState.FingerId = -1;
                }
            }
        }

        /// <summary>
        /// Per-frame pointer state: Moved is the offset from StartPosition, Speed and Elapsed are
        /// filled by subclasses, and DirectionLocked with LockedDirection records a drag's axis
        /// lock.
        /// </summary>
        protected class SwipeState
        {
            public bool IsPressed;
            public float Speed;
            public bool DirectionLocked;
            public SwipeDirection LockedDirection;
            public SwipeDirection Direction;
            public SwipePhase Phase;
            public float Elapsed;
            public Vector2 Position = Vector2.zero;
            public int FingerId = -1;
            public Vector2 Moved = Vector2.zero;
            public Vector2 StartPosition = Vector2.zero;
            public Vector2 PreviousPosition = Vector2.zero;

            /// <summary>
            /// Copies every field; the Vector2 fields are structs, so PreviousState shares no data
            /// with CurrentState.
            /// </summary>
            public void CopyFrom(SwipeAnimatorBase.SwipeState other)
            {
                this.Position = other.Position;
                this.Direction = other.Direction;
                this.FingerId = other.FingerId;
                this.IsPressed = other.IsPressed;
                this.Speed = other.Speed;
                this.Moved = other.Moved;
                this.StartPosition = other.StartPosition;
                this.Phase = other.Phase;
                this.PreviousPosition = other.PreviousPosition;
                this.Elapsed = other.Elapsed;
                this.DirectionLocked = other.DirectionLocked;
                this.LockedDirection = other.LockedDirection;
            }
        }

        public enum SwipeAxis
        {
            Horizontal,
            Vertical
        }

        /// <summary>
        /// Negative and Decreasing are -1, Positive and Increasing 1, so casting a direction gives
        /// the sign the threshold offsets use; default is 0.
        /// </summary>
        protected enum SwipeDirection
        {
            Negative = -1,
            Positive = 1,
            Decreasing = -1,
            Increasing = 1
        }

        public enum SwipePhase
        {
            Idle,
            Pressed,
            Dragging,
            Released,
            Snapping
        }
    }
}
