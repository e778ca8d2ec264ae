using System;
using System.Linq;

using UnityEngine;

using SollaRio;

namespace ScreenSystem
{
    /// <summary>
    /// Touch pad that tells a quick tap (Clicked on release) from press-and-hold (HoldIntervall,
    /// raised repeatedly while held). It only acts while the current input method is Touch.
    /// </summary>
    public class VirtualTouchPad : ScreenObject2D
    {
        private Object2D mStick;

        private int mThumbID;

        // move accumulated on press, reset after release
        private Vector3 mAccumulatedMove = Vector3.zero;

        // used for smooth lerp
        private Vector3 mLastPos = Vector3.zero;
        public Vector3 mCurrPos = Vector3.zero;

        public Vector3 mLastTouchPos = Vector3.zero;

        // threshold, not clicked, but rotated
        // also used for hold Intervall
        private float mHoldSwipeThreshold = 0.4f;
        private float mClickAndRotateThreshold = 0.08f;



        // time for keypad to hold to trigger hold intervall
        public float mHoldTimeThreshhold = 0.5f;

        // time to wait to trigger next hold intervall, should also be the maximum
        public float mHoldIntervallTime;
        public float mTimeHolding;
        public float mTimeHoldingThreshold = 0.2f;

        public bool mPreserveHolding;
        public bool mHoldTriggered;

        private float normalizedMove;
        private float preciseDiffLenght;

        private string lastevent = string.Empty;

        private float textsize = 0.8f;
        private float textheight = 0.08f;


        public VirtualTouchPad(int thumbid, float width, float height, float ratio, float depth, Texture guitexture)
            : base(width, height, depth, guitexture)
        {
            DiffuseColor = Color.red;
             mThumbID = thumbid;

            // Initialize Stick
            mStick = new Object2D(0.15f / ratio, 0.15f, 0, guitexture);
            mStick.TilesX = 8;
            mStick.TilesY = 8;
            mStick.ActiveTileX = 3;
            mStick.ActiveTileY = 0;
            mStick.Alpha = 1.0f;

            // Initialize Stick
            mStick.Position = Position;
        }



        /// <summary>
        /// Occurs when Keypad was pressed and released without trigger rotation threshold.
        /// </summary>
        public event EventHandler<EventArgs<Vector3>> Clicked;

        /// <summary>
        /// Raises the clicked event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs&lt;KeyPressedEventArgs&gt;"/> instance containing the event data.</param>
        protected virtual void RaiseClicked(EventArgs<Vector3> e)
        {
            if (Clicked != null && Enabled)
            {
                Clicked(this, e);
            }
        }


        /// <summary>
        /// Occurs when keypad is pressed longer than threshhold  and is not resetting betweens.
        /// </summary>
        public event EventHandler<EventArgs<Vector3>> HoldIntervall;

        /// <summary>
        /// Raises the hold intervall event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs&lt;KeyPressedEventArgs&gt;"/> instance containing the event data.</param>
        protected virtual void RaiseHoldIntervall(EventArgs<Vector3> e)
        {
            if (HoldIntervall != null && Enabled)
            {
                HoldIntervall(this, e);
            }
        }


        /// <summary>
        /// Gets a value indicating whether this instance is pressed.
        /// </summary>
        /// <value><c>true</c> if this instance is pressed; otherwise, <c>false</c>.</value>
        public bool IsPressed
        {
            get { return mAssignedInputLocation != null; }
        }

        /// <summary>
        /// Gets the assigned input loc.
        /// </summary>
        /// <value>The assigned input loc.</value>
        public InputLocation AssignedInputLoc
        {
            get { return mAssignedInputLocation; }
        }



        /// <summary>
        /// Gets a value indicating whether [click valid].
        /// </summary>
        /// <value><c>true</c> if [click valid]; otherwise, <c>false</c>.</value>
        public bool ClickValid
        {
            get
            {
                float tempMag = mAccumulatedMove.magnitude;
                if (tempMag < mClickAndRotateThreshold)
                    return true;
                return false;
            }
        }




        /// <summary>
        /// Gets the input of the virtual mouse.
        /// </summary>
        /// <value>The virtual mouse.</value>
        public Vector3 VirtualTouch
        {
            get
            {
                // Move x, Move y, Move z
                return mCurrPos - mLastPos;
            }
        }



        /// <summary>
        /// Releases resources
        /// </summary>
        public override void Dispose()
        {
            // Nothing Managed as of yet.
        }

        private float lastAccum;
        /// <summary>
        /// Handles being pressed
        /// </summary>
        /// <param name="inputloc">The inputloc.</param>
        /// <returns>Boolean</returns>
        public override bool OnPressed(InputLocation inputloc)
        {
            // Only one touch is tracked at a time; a second finger is refused until the first is
            // released.
            if (!Enabled || mAssignedInputLocation != null)
                return false;

            bool hit = (ContainsPoint(inputloc.Location) == Microsoft.Xna.Framework.ContainmentType.Contains);
            if (hit && mAssignedInputLocation == null)
            {
                mAssignedInputLocation = inputloc;
                mAssignedInputLocation.InputLocationStateChanged += new EventHandler<InputLocationStateChangedEventArgs>(mAssignedInputLocation_InputLocationStateChanged);
                mAccumulatedMove = Vector3.zero;
                // Smoothing starts from StartLocation while mLastTouchPos takes the current
                // location, so mCurrPos eases from the first contact toward the finger.
                mCurrPos = mAssignedInputLocation.StartLocation;
                mLastTouchPos = mAssignedInputLocation.Location;

                mLastPos = mCurrPos;
                // Every per-press value is reset here so a hold or a drag from the previous touch
                // cannot leak into this one.
                mHoldIntervallTime = 0;
                mTimeHolding = 0;
                mHoldTriggered = false;
                mPreserveHolding = false;

                return true;
            }

            return false;
        }



        /// <summary>
        /// Updates the specified msec.
        /// </summary>
        /// <param name="msec">The msec.</param>
        public void Update(float msec)
        {
            // the smaller, the stronger become thresholds
            mHoldSwipeThreshold = 0.2f;
            mClickAndRotateThreshold = 0.03f;
            mHoldTimeThreshhold = 0.5f;
            mTimeHoldingThreshold = 0.2f;

            // mCurrPos, mLastPos and the hold state only advance while touch is the active input
            // method.
            if (!mEnabled|| InputSimplifier.Instance.CurrentInputMethod!= InputSimplifier.InputMethod.Touch)
                return;


            // After a hold has fired the smoothing runs three times faster. Example: msec 0.02
            // gives lerp 0.2 normally and 0.6 once a hold is triggered; anything at or above 0.1
            // (0.033 when held) snaps straight to the target.
            float lerpfactor = mHoldTriggered ? 3 : 1;
                float lerpvalue = Math.Min(1f, (msec * 10 * lerpfactor));

            mLastPos = mCurrPos;
            mCurrPos = Vector3.Lerp(mLastPos, mLastTouchPos, lerpvalue);



            if (mAssignedInputLocation != null)
                {
                    mTimeHolding += msec;
                        mLastTouchPos = mAssignedInputLocation.Location;

                        Vector3 diff =  mAssignedInputLocation.Location - mAssignedInputLocation.LastLocation;


                        // Absolute values are summed, so a drag that returns to its start still
                        // counts as movement; wiggling in place eventually cancels a click.
                        mAccumulatedMove += new Vector3(Mathf.Abs(diff.x), Mathf.Abs(diff.y), Mathf.Abs(diff.z));
                preciseDiffLenght = diff.magnitude;
                normalizedMove = preciseDiffLenght / msec;

                        // Check to see count hold intervall time
                        if ((mAccumulatedMove.magnitude < mClickAndRotateThreshold && !mPreserveHolding) || mHoldTriggered)
                        {
                            mHoldIntervallTime += msec;

                        }
                        else
                        {
                            mHoldIntervallTime = 0;
                            if (!mHoldTriggered)
                                {
                                 mPreserveHolding = true;

                            }
                        }


                        // if enough time pressed on the same place, then it is considered to be a Hold Intervall event
                        if (mHoldIntervallTime > mHoldTimeThreshhold)
                        {
                                // Raise event
                                RaiseHoldIntervall(new EventArgs<Vector3>(mCurrPos));

                                // Reset
                                mHoldIntervallTime = 0;

                                mHoldTriggered = true;
                        }



                }
         

        }


        /// <summary>
        /// Draws this instance.
        /// </summary>
        public override void Draw()
        {
            if (!mEnabled|| InputSimplifier.Instance.CurrentInputMethod!= InputSimplifier.InputMethod.Touch)
                return;
        }

        /// <summary>
        /// Handles a change in input state.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SollaRio.InputLocationStateChangedEventArgs"/> instance containing the event data.</param>
        protected void mAssignedInputLocation_InputLocationStateChanged(object sender, InputLocationStateChangedEventArgs e)
        {
            if (e.NewState == InputState.Released)
            {
                // SAVE last LocationPosition, to prevert unnecessary jumping of virtual mouse
                mLastTouchPos = mAssignedInputLocation.Location;


                lastAccum = mAccumulatedMove.magnitude;

                // A click needs all three conditions: no hold fired, total movement below 0.03,
                // and the touch never having exceeded that threshold earlier.
                if (!mHoldTriggered && ClickValid && !mPreserveHolding)
                {
                    // parse Vector3 with mouse coordinates
                    RaiseClicked(new EventArgs<Vector3>(mAssignedInputLocation.Location));

                    // update for screen position, corresponding to click
                    // Catch Move in release event and update  position for gap overhang
                    mLastTouchPos = mCurrPos;  
                }

                // Reset
                mAccumulatedMove = Vector3.zero;
                mHoldIntervallTime = 0;
                mTimeHolding = 0;
                mHoldTriggered = false;
                mPreserveHolding = false;


                // Unsubscribe before clearing the reference, or this handler keeps receiving
                // events from an InputLocation that is no longer owned.
                mAssignedInputLocation.InputLocationStateChanged -= new EventHandler<InputLocationStateChangedEventArgs>(mAssignedInputLocation_InputLocationStateChanged);
                mAssignedInputLocation = null;
            }
        }
    }
}
