/*
 * Turns a root canvas into a paged carousel. The constructor finds a viewport canvas and a content
 * canvas inside it, collects the content canvas's item children, and wires optional dot indicators
 * and previous/next buttons. Dragging moves the content canvas with the pointer. On release
 * ComputeItemDelta turns fling speed into an item count, ApplySwipeDelta picks the target, and
 * SnapTo records it, updates buttons and dots, and raises IndexChanged or ItemSelected. OnSnap
 * then eases the content toward the target in whole-pixel steps, while UpdateItemVisibility hides
 * items outside the viewport and fades those near its edges every frame.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using App.Core;

namespace Networking
{
    public class SwipeAnimator : SwipeAnimatorBase
    {
        protected const int StepDistance = 10;
        private Button lessButton;
        private Button moreButton;
        public Action<Control, Vector2> ItemSelected;
        public Action<int, int> IndexChanged;
        public bool SnapToTouched;
        private Canvas contentCanvas;
        private bool allItemsVisible;
        protected float ContentSize;
        private Image dotsImage;
        private Image selectedDotImage;
        private List<Control> items;
        /// <summary>
        /// Item OnSnap pulls toward the viewport anchor; ApplySwipeDelta also compares taps against
        /// it to tell the current item from another.
        /// </summary>
        private Control snapTarget;
        /// <summary>
        /// Fraction of a pixel carried between OnSnap frames so the content only ever moves by
        /// whole pixels.
        /// </summary>
        private float snapRemainder;
        protected SwipeAnimator.SnapAlignment Alignment;
        public bool IsEnabled = true;
        /// <summary>
        /// -1 until the first snap, so MoveNext first goes to index 0 and the first IndexChanged
        /// reports -1 as the previous index.
        /// </summary>
        private int currentIndex = -1;
        /// <summary>
        /// Used both as the per-second easing rate in OnSnap and as the divisor turning fling speed
        /// into distance in ComputeItemDelta.
        /// </summary>
        private float snapSpeed = 4f;

        public SwipeAnimator(Canvas root, SwipeAnimatorBase.SwipeAxis axis = SwipeAnimatorBase.SwipeAxis.Horizontal, SwipeAnimator.SnapAlignment alignment = SwipeAnimator.SnapAlignment.Middle) : base(root, axis)
        {
            this.Alignment = alignment;
            this.ContentSize = 0f;
            this.SnapToTouched = true;
            // The first canvas listed is dropped and the next becomes the viewport; the same is
            // then done inside the viewport to find the content canvas.
            var canvases = root.GetAllControlsByType<Canvas>();
            canvases.RemoveFirst();
            this.Viewport = canvases.FirstOrDefault();
            canvases = this.Viewport.GetAllControlsByType<Canvas>();
            canvases.RemoveFirst();
            this.contentCanvas = canvases.FirstOrDefault();
            if (this.Viewport == null)
            {
                Global.LogError("SwipeAnimator: CanvasViewport not found.", null);
            }
            if (this.contentCanvas == null)
            {
                Global.LogError("SwipeAnimator: CanvasSwipeContent not found.", null);
            }
            this.selectedDotImage = root.GetControlById<Image>("ImageDotSelected");
            if (this.selectedDotImage != null)
            {
                this.selectedDotImage.Visible = false;
            }
            this.items = new List<Control>();
            // Only children whose id starts with Content or CanvasContent become items, in child
            // order; that order defines every index used below.
            foreach (Control child in this.contentCanvas.GetChildren())
            {
                if (child.GetId().StartsWith("Content") || child.GetId().StartsWith("CanvasContent"))
                {
                    this.items.Add(child);
                }
            }
            this.dotsImage = root.GetControlById<Image>("ImageDots");
            this.moreButton = root.GetControlById<Button>("ButtonSwipeMore");
            if (this.moreButton != null)
            {
                this.moreButton.OnClick = new Action<Button>(this.OnMoreClicked);
            }
            this.lessButton = root.GetControlById<Button>("ButtonSwipeLess");
            if (this.lessButton != null)
            {
                this.lessButton.OnClick = new Action<Button>(this.OnLessClicked);
            }
        }

        /// <summary>
        /// Reports allItemsVisible as UpdateItemVisibility last set it: false when any item lay
        /// wholly outside the viewport.
        /// </summary>
        public bool Phase
        {
            get
            {
                return this.allItemsVisible;
            }
        }

        public override void Activate()
        {
            base.Activate();
            float itemSize = 0f;
            if (this.items.Count > 0)
            {
                itemSize = base.GetItemSize(this.items[0]);
            }
            // Every item is taken to be the first item's size, e.g. 4 items of width 200 give 800;
            // with no items the size is 0.
            this.ContentSize = itemSize * (float)this.items.Count;
            Global.LogCategoryMessage(LogCat.GUI, "content size: " + this.ContentSize + " mObject count: " + this.items.Count);
            if (this.Axis == SwipeAnimatorBase.SwipeAxis.Horizontal)
            {
                // Shifts the content by 30% of ContentSize along the axis, e.g. 240 for a content
                // size of 800.
                this.contentCanvas.SetX(this.contentCanvas.GetBounds().x + this.ContentSize * 0.3f);
                return;
            }
            this.contentCanvas.SetY(this.contentCanvas.GetBounds().y + this.ContentSize * 0.3f);
        }

        protected override void DragHorizontal(float deltaTime)
        {
            base.DragHorizontal(deltaTime);
            float delta = this.CurrentState.Moved.x - this.PreviousState.Moved.x;
            if (delta != 0f)
            {
                this.CurrentState.Direction = ((delta <= 0f) ? SwipeAnimatorBase.SwipeDirection.Positive : SwipeAnimatorBase.SwipeDirection.Negative);
            }
            // Speed is the last per-frame drag velocity; Elapsed and PreviousPosition restart each
            // drag frame so ComputeItemDelta sees only the movement after the last drag frame.
            this.CurrentState.Speed = delta / deltaTime;
            this.CurrentState.Elapsed = 0f;
            this.CurrentState.PreviousPosition = this.CurrentState.Position;
            if (this.CurrentState.DirectionLocked || System.Math.Abs(this.CurrentState.Moved.x) > 10f)
            {
                // The lock direction is fixed on the first frame past the threshold and kept for
                // the rest of the drag, even if the pointer reverses.
                if (!this.CurrentState.DirectionLocked)
                {
                    this.CurrentState.LockedDirection = this.CurrentState.Direction;
                    this.CurrentState.DirectionLocked = true;
                }
                // Takes the threshold back out of the offset: Moved.x of -11 with LockedDirection
                // Positive (+1) puts the content 1 unit left of its press position.
                float offset = (float)(10 * (int)this.CurrentState.LockedDirection);
                float newPosition = this.ContentOrigin.x + this.CurrentState.Moved.x + offset;
                if (this.items.Count > 0)
                {
                    float viewportAnchor = this.GetItemStart(this.Viewport);
                    Control lastItem = this.items[this.items.Count - 1];
                    float firstStart = base.GetItemStart(this.items[0]);
                    float lastEnd = base.GetItemStart(lastItem) + base.GetItemSize(lastItem);
                    // The content follows only while the viewport anchor lies between the first
                    // item's start and the last item's end, measured before this frame's move.
                    if (firstStart <= viewportAnchor && lastEnd >= viewportAnchor)
                    {
                        Global.LogCategoryMessage(LogCat.GUI, string.Concat(new object[]
				        {
					        "newPos: ",
					        newPosition,
					        " contentPos: ",
					        this.ContentOrigin.x,
					        " mSwipe.Moved: ",
					        this.CurrentState.Moved.x
				        }));
                        this.contentCanvas.SetX(newPosition);
                    }
                }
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
            this.CurrentState.Speed = delta / deltaTime;
            this.CurrentState.Elapsed = 0f;
            this.CurrentState.PreviousPosition = this.CurrentState.Position;
            if (this.CurrentState.DirectionLocked || System.Math.Abs(this.CurrentState.Moved.y) > 10f)
            {
                if (!this.CurrentState.DirectionLocked)
                {
                    this.CurrentState.LockedDirection = this.CurrentState.Direction;
                    this.CurrentState.DirectionLocked = true;
                }
                float offset = (float)(10 * (int)this.CurrentState.LockedDirection);
                // On touch platforms the offset is negated: Moved.y of 30 moving down gives
                // Decreasing (-1), offset -10, and a move of (30 - 10) × -1 = -20.
                int sign = (!this.IsTouchPlatform) ? 1 : -1;
                float newPosition = this.ContentOrigin.y + (this.CurrentState.Moved.y + offset) * (float)sign;
                this.contentCanvas.SetY(newPosition);
            }
        }

        protected override void OnRelease(float deltaTime)
        {
            base.OnRelease(deltaTime);
            this.CurrentState.DirectionLocked = false;
            this.CurrentState.Elapsed = this.CurrentState.Elapsed + deltaTime;
            // StartPosition is cleared only after ApplySwipeDelta, which reads it to find a tapped
            // item.
            int delta = this.ComputeItemDelta();
            this.ApplySwipeDelta(delta);
            this.CurrentState.StartPosition = Vector2.zero;
        }

        protected override void OnSnap(float deltaTime)
        {
            base.OnSnap(deltaTime);
            float viewportAnchor = this.GetItemStart(this.Viewport);
            float targetAnchor = this.GetItemStart(this.snapTarget);
            // Each frame moves a share of the remaining gap between anchors, which eases in: a gap
            // of 100 at 16 ms and snapSpeed 4 gives 6.4, so 6 is applied and 0.4 carried.
            float distance = viewportAnchor - targetAnchor;
            // Within half a pixel the phase returns to Idle, but the rest of this frame still
            // runs.
            if (System.Math.Abs(distance) <= 0.5f)
            {
                this.CurrentState.Phase = SwipeAnimatorBase.SwipePhase.Idle;
            }
            float currentSnap = distance * deltaTime * this.snapSpeed;
            this.snapRemainder += currentSnap;
            Global.LogCategoryMessage(LogCat.GUI, string.Concat(new object[]
			{
				"distance: ",
				distance,
				" currentsnap: ",
				currentSnap,
				" mSnapAddition: ",
				this.snapRemainder
			}));
            int step = 0;
            if (Mathf.Abs(this.snapRemainder) > 1f)
            {
                // The cast truncates toward zero, so a remainder of -1.7 moves by -1 and keeps
                // -0.7.
                step = (int)this.snapRemainder;
                this.snapRemainder -= (float)step;
            }
            if (this.Axis == SwipeAnimatorBase.SwipeAxis.Horizontal)
            {
                this.contentCanvas.SetX(this.contentCanvas.GetBounds().x + (float)step);
                return;
            }
            this.contentCanvas.SetY(this.contentCanvas.GetBounds().y + (float)step);
        }

        protected override void OnPressed(float deltaTime)
        {
            base.OnPressed(deltaTime);
            // Leftover fractions from an interrupted snap are dropped; ContentOrigin is the point
            // drag offsets are added to.
            this.snapRemainder = 0f;
            this.ContentOrigin = new Vector2(this.contentCanvas.GetBounds().x, this.contentCanvas.GetBounds().y);
        }

        public override void ProcessPhase(float deltaTime)
        {
            base.ProcessPhase(deltaTime);
            // Runs even on frames where the base skips phase handling because deltaTime is zero.
            this.UpdateItemVisibility();
        }

        protected virtual int ComputeItemDelta()
        {
            Vector2 positionDelta = this.CurrentState.Position - this.CurrentState.PreviousPosition;
            float speed = base.GetAxisValue(positionDelta) / this.CurrentState.Elapsed;
            Global.LogCategoryMessage(LogCat.GUI, string.Concat(new object[]
			{
				"posdiff: ",
				positionDelta,
				" time: ",
				this.CurrentState.Elapsed,
				" speed: ",
				speed,
				" movedSpeed: ",
				this.CurrentState.Speed
			}));
            // The fling speed is whichever is faster, the release-frame speed or the last
            // drag-frame speed.
            speed = ((Mathf.Abs(speed) >= Mathf.Abs(this.CurrentState.Speed)) ? speed : this.CurrentState.Speed);
            bool positive = speed > 0f;
            // Speed is forced to be non-positive, its sign kept in positive, so distance is never
            // above zero.
            speed *= ((speed <= 0f) ? 1 : -1);
            float distance = speed / this.snapSpeed;
            // itemSize equals the first item's size; addition shifts the rounding point by
            // alignment: half an item for Middle, none for Start, a whole item for End.
            float itemSize = this.ContentSize / (float)this.items.Count;
            float addition = itemSize * 0.5f;
            if (this.Alignment == SwipeAnimator.SnapAlignment.Start)
            {
                addition = 0f;
            }
            else if (this.Alignment == SwipeAnimator.SnapAlignment.End)
            {
                addition = itemSize;
            }
            float itemCount = (distance + addition) / itemSize;
            // With item size 200, Middle and snapSpeed 4, speed 1200 gives distance -300 and (-300
            // + 100) / 200 = -1 item; speed 400 gives 0, so ApplySwipeDelta falls back to the
            // nearest item.
            int delta = Mathf.RoundToInt(itemCount);
            // The sign is restored from the fling direction, then flipped again for everything
            // except vertical swipes on touch platforms.
            delta *= ((!positive) ? 1 : -1);
            Global.LogCategoryMessage(LogCat.GUI, "distance: " + distance + " single content size: " + itemSize + " addition: " + addition + " objectDiff: " + delta);
            if (!this.IsTouchPlatform || this.Axis != SwipeAnimatorBase.SwipeAxis.Vertical)
            {
                delta *= -1;
            }
            return delta;
        }

        /// <summary>
        /// Hides the base method of the same name and returns the alignment anchor (start, end or
        /// midpoint); code here calls base.GetItemStart when it needs the raw leading edge.
        /// </summary>
        protected float GetItemStart(Control control)
        {
            float start = base.GetItemStart(control);
            float size = base.GetItemSize(control);
            if (this.Alignment == SwipeAnimator.SnapAlignment.Start)
            {
                return start;
            }
            if (this.Alignment == SwipeAnimator.SnapAlignment.End)
            {
                return start + size;
            }
            return start + size * 0.5f;
        }

        protected virtual Control FindNearestItem(bool forward, out int index)
        {
            // Compares item centres with the viewport centre shifted 30% of the first item's size
            // against the swipe: viewport 0–300 and item size 200 test 90 forward and 210
            // backward. Ties keep the lower index.
            float viewportCenter = base.GetItemStart(this.Viewport) + base.GetItemSize(this.Viewport) * 0.5f;
            float bias = base.GetItemSize(this.items[0]) * 0.3f;
            viewportCenter += bias * (float)((!forward) ? 1 : -1);
            float bestDistance = -1f;
            Control best = null;
            int bestIndex = -1;
            for (int i = 0; i < this.items.Count; i++)
            {
                Control item = this.items[i];
                float itemCenter = base.GetItemStart(item) + base.GetItemSize(item) * 0.5f;
                float itemDistance = Mathf.Abs(viewportCenter - itemCenter);
                if (bestDistance < 0f)
                {
                    bestDistance = itemDistance;
                    best = item;
                    bestIndex = i;
                }
                else if (itemDistance < bestDistance)
                {
                    bestDistance = itemDistance;
                    best = item;
                    bestIndex = i;
                }
            }
            index = bestIndex;
            return best;
        }

        protected virtual void ApplySwipeDelta(int delta)
        {
            // A nonzero delta counts only if the pointer moved over 10 units along the axis; the
            // target is clamped, so delta 3 from index 8 of 10 items snaps to 9.
            if (delta != 0)
            {
                if (System.Math.Abs(base.GetAxisValue(this.CurrentState.Moved)) <= 10f)
                {
                    delta = 0;
                }
                else
                {
                    int index = this.currentIndex + delta;
                    index = ((index >= 0) ? index : 0);
                    index = ((index < this.items.Count) ? index : (this.items.Count - 1));
                    this.SnapTo(this.items[index], index, true);
                }
            }
            if (delta == 0)
            {
                // Some movement but no item jump picks the nearest item; a tiny drag that lands
                // back on the current target takes SnapTo's tap path instead of raising
                // IndexChanged.
                if (base.GetAxisValue(this.CurrentState.Moved) != 0f)
                {
                    bool forward = base.GetAxisValue(this.CurrentState.Moved) > 0f;
                    int nearestIndex;
                    Control nearest = this.FindNearestItem(forward, out nearestIndex);
                    bool notify = true;
                    if (nearest == this.snapTarget && System.Math.Abs(base.GetAxisValue(this.CurrentState.Moved)) <= 10f)
                    {
                        notify = false;
                    }
                    this.SnapTo(nearest, nearestIndex, notify);
                }
                else
                {
                    // No movement is a tap: another item raises IndexChanged for it, the current
                    // item takes SnapTo's tap path, and a miss re-snaps to the current target, or
                    // the nearest item if none exists.
                    Vector2 touchPoint = this.CurrentState.StartPosition;
                    Control touched = this.FindItemAt(ref touchPoint);
                    int touchedIndex = 0;
                    bool notify;
                    if (touched != null)
                    {
                        notify = (this.snapTarget != touched);
                        for (int i = 0; i < this.items.Count; i++)
                        {
                            if (this.items[i] == touched)
                            {
                                touchedIndex = i;
                                break;
                            }
                        }
                    }
                    else
                    {
                        touchedIndex = this.currentIndex;
                        // touchedIndex stays currentIndex when snapTarget exists; FindNearestItem
                        // overwrites it only when snapTarget is null.
                        touched = this.snapTarget ?? this.FindNearestItem(true, out touchedIndex);
                        notify = true;
                    }
                    this.SnapTo(touched, touchedIndex, notify);
                }
            }
        }

        public void GetItemSize(Control target)
        {
            // Snaps, with notification, to the given control if it is in the item list; null or an
            // unknown control does nothing.
            if (target == null)
            {
                return;
            }
            for (int i = 0; i < this.items.Count; i++)
            {
                if (this.items[i] == target)
                {
                    this.SnapToIndex(i);
                }
            }
        }

        public bool SnapToIndex(int index)
        {
            // Out-of-range indices return false and change nothing, which stops MoveNext and
            // MovePrevious at the ends.
            if (index < 0 || index >= this.items.Count)
            {
                return false;
            }
            Control item = this.items[index];
            this.SnapTo(item, index, true);
            return true;
        }

        public void MoveNext()
        {
            if (this.SnapToIndex(this.currentIndex + 1))
            {
                // SnapRequested makes the next Update clear the press state and skip input for one
                // frame; the Snapping phase SnapTo set then resumes.
                this.SnapRequested = true;
            }
        }

        public void MovePrevious()
        {
            if (this.SnapToIndex(this.currentIndex - 1))
            {
                this.SnapRequested = true;
            }
        }

        public void RebuildItems()
        {
            // Rescans with the constructor's id rule and recomputes ContentSize from the first
            // item.
            this.items = new List<Control>();
            foreach (Control child in this.contentCanvas.GetChildren())
            {
                if (child.GetId().StartsWith("Content") || child.GetId().StartsWith("CanvasContent"))
                {
                    this.items.Add(child);
                }
            }
            float itemSize = 0f;
            if (this.items.Count > 0)
            {
                itemSize = base.GetItemSize(this.items[0]);
            }
            this.ContentSize = itemSize * (float)this.items.Count;
            Global.LogCategoryMessage(LogCat.GUI, "new content size: " + this.ContentSize);
        }

        public void RemoveItem(Control item)
        {
            int index = this.items.FindIndex((Control _) => _.Equals(item));
            if (index >= 0)
            {
                for (int i = index + 1; i < this.items.Count; i++)
                {
                    Control following = this.items[i];
                    // On the vertical axis each later item moves up by the removed item's height
                    // so the list stays contiguous; horizontal positions are left as they are.
                    if (this.Axis == SwipeAnimatorBase.SwipeAxis.Vertical)
                    {
                        following.SetY(following.GetBounds().y - item.GetBounds().height);
                    }
                }
                this.items.Remove(item);
                this.Viewport.GetChildren().Remove(item);
                item.Detach();
                float itemSize = 0f;
                if (this.items.Count > 0)
                {
                    itemSize = base.GetItemSize(this.items[0]);
                }
                this.ContentSize = itemSize * (float)this.items.Count;
                Global.LogCategoryMessage(LogCat.GUI, "new content size: " + this.ContentSize);
            }
        }

        private Control FindItemAt(ref Vector2 point)
        {
            if (this.IsTouchPlatform)
            {
                // The flip is written back through ref, so SnapTo passes the flipped point to
                // ItemSelected. The first item whose bounds contain the point wins.
                point.y = (float)Screen.height - point.y;
            }
            Vector2 hitPoint = point;
            return this.items.FirstOrDefault(_ => _.GetBounds().Contains(hitPoint));
        }

        private void SetAlpha(Control parent, float alpha)
        {
            // Recurses into nested canvases and also tints each canvas itself, so every descendant
            // ends with the same alpha.
            foreach (Control child in parent.GetChildren())
            {
                if (child is Canvas)
                {
                    this.SetAlpha(child, alpha);
                }
                child.Tint.a = alpha;
            }
        }

        private void UpdateItemVisibility()
        {
            float viewportStart = base.GetItemStart(this.Viewport);
            float viewportEnd = viewportStart + base.GetItemSize(this.Viewport);
            float viewportAnchor = this.GetItemStart(this.Viewport);
            this.allItemsVisible = true;
            foreach (Control item in this.items)
            {
                float itemStart = base.GetItemStart(item);
                float itemEnd = itemStart + base.GetItemSize(item);
                float itemAnchor = this.GetItemStart(item);
                // Only items wholly outside the viewport are hidden; partly visible items stay
                // shown.
                if (itemEnd < viewportStart || itemStart > viewportEnd)
                {
                    item.Visible = false;
                    this.allItemsVisible = false;
                }
                else
                {
                    item.Visible = true;
                    if (this.FadeEdges)
                    {
                        // Alpha falls linearly from 1 at the viewport anchor to 0 half an item
                        // width past the viewport edge: viewport 0–300, anchor 150, width 200 give
                        // range 250, so anchor 275 gets 0.5.
                        bool afterAnchor = itemAnchor - viewportAnchor > 0f;
                        if (afterAnchor)
                        {
                            float fadeEnd = viewportEnd + item.GetBounds().width * 0.5f;
                            float fadeRange = fadeEnd - viewportAnchor;
                            float fade = (itemAnchor - viewportAnchor) / fadeRange;
                            this.SetAlpha(item, 1f - fade);
                        }
                        else
                        {
                            float fadeStart = viewportStart - item.GetBounds().width * 0.5f;
                            float fadeRange = viewportAnchor - fadeStart;
                            float fade = (viewportAnchor - itemAnchor) / fadeRange;
                            this.SetAlpha(item, 1f - fade);
                        }
                    }
                }
            }
        }

        public bool IsSettled
        {
            get
            {
                // True when the drag offset is under 5 units on both axes.
                bool settled = Mathf.Abs(this.CurrentState.Moved.x) < 5f && Mathf.Abs(this.CurrentState.Moved.y) < 5f;
                return settled;
            }
        }

        private void SnapTo(Control target, int index, bool notifyIndex = true)
        {
            Global.LogCategoryMessage(LogCat.GUI, "Snap to: " + target.GetId());
            this.snapTarget = target;
            this.CurrentState.Phase = SwipeAnimatorBase.SwipePhase.Snapping;
            int previousIndex = this.currentIndex;
            this.currentIndex = index;
            if (this.lessButton != null)
            {
                // Less is enabled only above index 0 and more only below the last index.
                this.lessButton.SetEnabled(this.currentIndex > 0);
            }
            if (this.moreButton != null)
            {
                this.moreButton.SetEnabled(this.currentIndex < this.items.Count - 1);
            }
            if (this.selectedDotImage != null)
            {
                this.selectedDotImage.Visible = true;
                float dotWidth = this.selectedDotImage.GetBounds().width;
                // The selected dot sits one dot width per index to the right of the dots image.
                this.selectedDotImage.SetX(this.dotsImage.GetBounds().x + dotWidth * (float)this.currentIndex);
            }
            // The tap path: tapping an item other than the current one snaps to it when
            // SnapToTouched is set, re-entering SnapTo with notification; otherwise ItemSelected
            // gets the touched item, possibly null, and the point.
            if (!notifyIndex)
            {
                Vector2 touchPoint = this.CurrentState.StartPosition;
                Control touched = this.FindItemAt(ref touchPoint);
                if (touched != null && this.SnapToTouched && touched != this.items[this.currentIndex])
                {
                    this.GetItemSize(touched);
                }
                else if (this.ItemSelected != null)
                {
                    this.ItemSelected(touched, touchPoint);
                }
            }
            else if (this.IndexChanged != null)
            {
                this.IndexChanged(this.currentIndex, previousIndex);
            }
        }

        private void OnMoreClicked(Button button)
        {
            this.MoveNext();
        }

        private void OnLessClicked(Button button)
        {
            this.MovePrevious();
        }

        public enum SnapAlignment
        {
            Middle,
            Start,
            End
        }
    }
}
