/*
 * Animates a curtain canvas between hidden and fully lowered, optionally rotating a control with
 * it, and holds state changes until the curtain has moved. The roll state runs from 0, placed at
 * screen height, to 1, placed at the curtain's top offset; a nullable direction flag is null while
 * idle, true while lowering and false while raising. Toggle calls, the curtain button and presses
 * outside the curtain set the direction, and Update advances the roll state by the time since its
 * previous call. Update(true) must run before animating, since only it captures the screen height
 * and top offset that positioning uses.
 */
namespace Networking
{
    using Magic.Gui.Unity.Controls;
    using App.Core;
    using System;

    public class FadeTransition
    {
        /// <summary>
        /// Time for a full move between 0 and 1, and also the delay before actions scheduled by the
        /// Fade methods run.
        /// </summary>
        private const float kDurationSlideCurtain = 0.25f;

        private float mCurtainHeight;
        private float mCurtainRollState;
        private float mCurtainTop;

        private Action<float> CurtainPositionCallback;
        private Action mOnCurtainDownAction;
        private Button mCurtainButton;
        /// <summary>
        /// Null while idle, true while moving toward 1, false while moving toward 0.
        /// </summary>
        private bool? mCurtainTransitionDown;
        private Canvas mCurtain;
        private Control mCurtainControlOptunalForRotation;
        /// <summary>
        /// Negative until the first Update, which then measures zero elapsed time.
        /// </summary>
        private float lastTime;

        public FadeTransition(Button curtainButton, Canvas curtain, Control curtainControlOptunalForRotation = null, Action onCurtainDownAction = null, Action<float> curtainPositionCallback = null)
        {
            this.mCurtain = curtain;
            this.mCurtainButton = curtainButton;
            this.mCurtainControlOptunalForRotation = curtainControlOptunalForRotation;

            mCurtainButton.OnClick = ClickCurtainButton;

            mOnCurtainDownAction = onCurtainDownAction;

            mCurtain.Visible = false;

            CurtainPositionCallback = curtainPositionCallback;

            lastTime = -1;
        }

        public bool IsFadedOut()
        {
            return (mCurtainRollState == 0.0f);
        }

        public bool IsTransitioning()
        {
            return (mCurtainRollState > 0.0f && mCurtainRollState < 1.0f);
        }

        public bool IsFadedIn()
        {
            return (mCurtainRollState == 1.0f);
        }

        /// <summary>
        /// Blocks the state's input and starts the curtain moving, then after one slide duration
        /// unblocks input and adds T as an init child state; FadeToStateDeferred does the same with
        /// GotoChildState.
        /// </summary>
        public void FadeToState<T>(State state) where T : State
        {
            state.SetBlockInput(true);
            ToggleTarget();
            state.Timer.Schedule(() => 
                { 
                    state.SetBlockInput(false);
                    state.AddInitChildState<T>();
                },
                kDurationSlideCurtain);
        }

        /// <summary>
        /// Only a fully lowered curtain starts raising; otherwise returns false and leaves the
        /// direction unchanged.
        /// </summary>
        public bool TryFinishFade()
        {
            if (mCurtainRollState == 1.0f)
            {
                mCurtainTransitionDown = false;
                mCurtain.Visible = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// While moving, reverses direction; when idle, lowers from 0 and raises from any other
        /// state. The optional down action runs on every toggle, in either direction.
        /// </summary>
        public void ToggleTarget()
        {
            // calculate mCurtainTransitionDown only if no transition was active previously
            mCurtainTransitionDown = mCurtainTransitionDown.HasValue ? !mCurtainTransitionDown : mCurtainRollState == 0.0f;
            mCurtain.Visible = true;

            if (mOnCurtainDownAction != null)
            {
                mOnCurtainDownAction();
            }
        }

        public void FadeToStateDeferred<T>(State state) where T : State
        {
            state.SetBlockInput(true);
            ToggleTarget();
            state.Timer.Schedule(() =>
                {
                    state.SetBlockInput(false);
                    state.GotoChildState<T>();
                },
                kDurationSlideCurtain);
        }

        /// <summary>
        /// If the curtain is fully lowered, starts raising it and runs the action after one slide
        /// duration; otherwise runs it at once.
        /// </summary>
        public void FadeAndInvoke(State state, Action run)
        {
            state.SetBlockInput(true);
            if (TryFinishFade())
            {
                state.Timer.Schedule(() =>
                  {
                      state.SetBlockInput(false);
                      run();
                  },
                  kDurationSlideCurtain);
            }
            else
            {
                state.SetBlockInput(false);
                run();
            }
        }

        public void Update(bool force)
        {
            float currentTime = 0f;
            if (lastTime < 0.0f)
                lastTime = Global.AppTimeSeconds();

            currentTime = (Global.AppTimeSeconds() - lastTime);

            lastTime = Global.AppTimeSeconds();
            
            if (mCurtain == null || mCurtainButton == null)
            {
                return;
            }
            
            // A press outside both curtain and button toggles a lowered or lowering curtain, which
            // sends it back up.
            if (mCurtainTransitionDown == true || mCurtainRollState == 1.0f)
            {
                if (ConnectionState2.WasPressed() && !mCurtain.IsMouseOver() && !mCurtainButton.IsMouseOver())
                {
                    ToggleTarget();
                }
            }
		
            // is there a transition ongoing?
            if (!mCurtainTransitionDown.HasValue && !force)
            {
                return;
            }

            // force update to set initial position of curtain
            if (!force)
            {
                // update position value
                mCurtainRollState = UnityEngine.Mathf.Clamp01(mCurtainRollState + (currentTime / kDurationSlideCurtain) * (mCurtainTransitionDown.Value ? 1 : -1));
            }
            else
            {
                // set screen height
                mCurtainHeight = UnityEngine.Screen.height;

                // set offset of screen to top
                mCurtainTop = mCurtain.GetBounds().y;
                
                // notify everyone about the new curtain height
                if (CurtainPositionCallback != null)
                {
                    CurtainPositionCallback(mCurtainTop);
                }
            }

            // if animation done, finish it
            if (currentTime > 0f && mCurtainTransitionDown.HasValue)
            {
                // Each Update moves the state by elapsed time / 0.25, so 0.05 s moves it 0.2; once
                // it clamps at 0 or 1 after real time has passed, the direction is cleared and the
                // transition ends.
                if (mCurtainRollState == 0.0f || mCurtainRollState == 1.0f)
                {
                    mCurtainTransitionDown = null;
                }
            }

            // set screen position
            mCurtain.SetY((mCurtainHeight * (1 - mCurtainRollState)) + (mCurtainTop * mCurtainRollState));
            // The Y just set runs from mCurtainHeight at 0 to mCurtainTop at 1, so height 1080,
            // top 100 and state 0.5 give 590; the curtain is hidden only at 0.
            mCurtain.Visible = mCurtainRollState != 0.0f;

            // The optional control turns from 0 to 180 degrees as the roll state goes from 0 to 1.
            if (mCurtainControlOptunalForRotation != null)
            {
                // set global scroll rotation
                mCurtainControlOptunalForRotation.SetRotationDegrees(mCurtainRollState * 180, true);
            }
        }

        void ClickCurtainButton(Button button)
        {
            ToggleTarget();
        }
    }
}

public static class FadeTransitionExtensions
{
    /// <summary>Closes the user sub menu if the screen has one, then runs the action (the race's screens have none): the menu bar screens' DialogService.CloseAndRun.</summary>
    public static void CloseAndRun(this Networking.FadeTransition subMenu, State state, System.Action run)
    {
        // A null transition runs the action directly; otherwise FadeAndInvoke decides whether to
        // wait for the curtain.
        if (subMenu != null) subMenu.FadeAndInvoke(state, run);
        else run();
    }
}
