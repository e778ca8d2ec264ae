/*
 * Turns the life of an input location on a touchable button into click, hold and drag events.
 * OnPressed claims an input location that starts inside the button and subscribes to its state
 * changes. While the location is held, the handler raises Holding or StartDragging; on release it
 * raises Clicked or EndDragging and frees the button for the next press. Draw dims disabled
 * buttons and, during a drag, draws a translucent copy under the input location.
 */
using System;
using SollaRio;
using UnityEngine;

namespace ScreenSystem
{
    public class MenuButton2D : ScreenObject2D
    {
        /// <summary>
        /// Whether the latest OnPressed call landed inside the button and claimed it.
        /// </summary>
        bool mPressedInside = false;
        bool mFeedBack = false;
        bool mSupportsDrag;
        bool mSupportsHolding;

        public MenuButton2D(float width, float height, float depth, Texture texture)
            : base(width, height, depth, texture)
        {
        }

        private bool mOneTimeError = true;



        public event EventHandler Clicked;
        public event EventHandler Holding;
        public event EventHandler<EventArgs<Vector3>> StartDragging;
        public event EventHandler<EventArgs<Vector3>> EndDragging;

        /// <summary>
        /// Set when the drag or hold event is raised, and cleared on release.
        /// </summary>
        protected bool mDragging;
        protected bool mHolding;

        public bool FeedBack
        {
            get
            {
                return mFeedBack;
            }
            set
            {
                mFeedBack = value;
            }
        }

        public bool SupportsDrag
        {
            get
            {
                return mSupportsDrag;
            }
            set
            {
                mSupportsDrag = value;
            }
        }

        public bool SupportsHolding
        {
            get
            {
                return mSupportsHolding;
            }
            set
            {
                mSupportsHolding = value;
            }
        }

        public bool IsDragging
        {
            get
            {
                return mDragging;
            }
        }

        public bool IsHolding
        {
            get
            {
                return mHolding;
            }
        }

        public virtual void RaiseClicked(EventArgs e)
        {
            if (Clicked != null)
                Clicked(this, e);
        }

        protected virtual void RaiseHolding(EventArgs e)
        {
            mHolding = true;
            if (Holding != null)
                Holding(this, e);
        }

        protected virtual void RaiseStartDragging(EventArgs<Vector3> e)
        {
            mDragging = true;
            if (StartDragging != null)
                StartDragging(this, e);
        }

        protected virtual void RaiseEndDragging(EventArgs<Vector3> e)
        {
            mDragging = false;
            if (EndDragging != null)
                EndDragging(this, e);
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// Accepts a press only when the button is enabled, the press is inside its bounds and no
        /// other input is being tracked; a second inside press during an existing one returns
        /// false.
        /// </summary>
        public override bool OnPressed(InputLocation inputloc)
        {
            if (!mEnabled)
                return false;

            bool res = ContainsPoint(inputloc.Location) == Microsoft.Xna.Framework.ContainmentType.Contains;
            if (res && mAssignedInputLocation == null)
            {
                mAssignedInputLocation = inputloc;
                // This subscription is removed again on release, so each claimed location reports
                // to this button for one press only.
                mAssignedInputLocation.InputLocationStateChanged += new EventHandler<InputLocationStateChangedEventArgs>(mAssignedInputLocation_InputLocationStateChanged);
                mPressedInside = true;
                return true;
            }
            mPressedInside = false;
            return false;
        }

        protected void mAssignedInputLocation_InputLocationStateChanged(object sender, InputLocationStateChangedEventArgs e)
        {
            if (e.NewState == InputState.Released)
            {
                mAssignedInputLocation.InputLocationStateChanged -= mAssignedInputLocation_InputLocationStateChanged;
                // A release inside the button raises Clicked only if no hold was raised, so a long
                // press that fired Holding does not also click.
                if (ContainsPoint(mAssignedInputLocation.Location) == Microsoft.Xna.Framework.ContainmentType.Contains && !mHolding)
                    RaiseClicked(null);
                if (mDragging)
                {
                    RaiseEndDragging(new EventArgs<Vector3>(mAssignedInputLocation.Location));
                }
                // Clearing the location lets OnPressed accept the next press.
                mAssignedInputLocation = null;
                mHolding = false;
                mDragging = false;
            }

            // A drag starts once the location is more than 0.05 away from where it started, and
            // only once per press, because mDragging stays true until release.
            if (mSupportsDrag && !mDragging && e.NewState == InputState.Moved)
            {                
                float dragThreshold = 0.05f;
                if ((mAssignedInputLocation.Location - mAssignedInputLocation.StartLocation).magnitude > dragThreshold)
                {
                    RaiseStartDragging(new EventArgs<Vector3>(mAssignedInputLocation.Location));
                }
            }
            // When holding is supported, Holding fires once per press.
            if (mSupportsHolding && !mHolding && e.NewState == InputState.Holding)
            {
                RaiseHolding(null);
            }
        }

        public override void Draw()
        {
            if (!mVisible)
                return;

            // Disabled buttons draw at half their alpha; Alpha is restored at the end so the
            // halving does not build up from one frame to the next.
            float oldAlpha = Alpha;
            if (!mEnabled)
                Alpha = 0.5f * oldAlpha;
            else
                Alpha = oldAlpha;
            base.Draw();

            // During a drag a second copy is drawn at the input location with diffuse alpha 0.7,
            // then position and alpha are put back, so the button itself never moves.
            if (mDragging)
            {
                Vector3 newPosition = mAssignedInputLocation.Location;
                Vector3 oldPosition = Position;
                Position = newPosition;
                DiffuseColor.a = 0.7f;
                base.Draw();
                DiffuseColor.a = 1;
                Position = oldPosition;
            }

            Alpha = oldAlpha;
        }

        void InputSimplifier_Holding(object sender, EventArgs e)
        {
            if (mPressedInside && mEnabled)
            {
                RaiseHolding(e);
            }
        }
    }
}
