/*
 * Implements an on-screen joystick whose output, VirtualJoyPad, has x and z each in [-1, 1] and y
 * at 0. Thumb ID 1 or 2 loads the matching pair of Unity input axes each Update, and other
 * positive IDs load zero. In touch mode, a press inside the pad claims that input location, and
 * while it is held the offset of the touch from the pad centre overrides the axes. After release,
 * a pad with thumb ID 0 or below eases back to the centre. The stick sprite follows the output and
 * is drawn only in touch mode.
 */
using System;
using System.Linq;

using UnityEngine;

using SollaRio;

namespace ScreenSystem
{
    public class VirtualGamePad : ScreenObject2D
    {
        internal Vector3 mVirtualJoyPad;

        private Object2D mStick;

        private int mThumbID;

        public VirtualGamePad(int thumbid, float width, float height, float ratio, float depth, Texture texture)
            : base(width, height, depth, texture)
        {
            mThumbID = thumbid;


            // The stick sprite uses tile (3, 0) of an 8 x 8 atlas, and its width is 0.05 divided
            // by ratio.
            mStick = new Object2D(0.05f / ratio, 0.05f, 0, texture);
            mStick.TilesX = 8;
            mStick.TilesY = 8;
            mStick.ActiveTileX = 3;
            mStick.ActiveTileY = 0;
            mStick.Alpha = 1.0f;
            mStick.Position = new Vector3(0, 0, 0);

        }



        /// <summary>
        /// Gets the virtual join pad.
        /// </summary>
        /// <value>The virtual join pad.</value>
        public Vector3 VirtualJoyPad
        {
            get
            {
                return mVirtualJoyPad;
            }
        }

        /// <summary>
        /// Releases resources
        /// </summary>
        public override void Dispose()
        {
            // Nothing Managed as of yet.
        }

        /// <summary>
        /// The a value indicating whether this instance is pressed.
        /// </summary>
        /// <value><c>true</c> if this instance is pressed; otherwise, <c>false</c>.</value>
        public bool IsPressed
        {
            get
            {
                return mAssignedInputLocation != null;
            }
        }

        /// <summary>
        /// Handles being pressed
        /// </summary>
        /// <param name="inputloc">The inputloc.</param>
        /// <returns>Boolean</returns>
        public override bool OnPressed(InputLocation inputloc)
        {
            // Presses are ignored outside touch input, and a second touch is refused while one is
            // held.
            if (!mEnabled || InputSimplifier.Instance.CurrentInputMethod != InputSimplifier.InputMethod.Touch)
                return false;

            bool hit = (ContainsPoint(inputloc.Location) == Microsoft.Xna.Framework.ContainmentType.Contains);
            if (hit && mAssignedInputLocation == null)
            {
                mAssignedInputLocation = inputloc;
                mAssignedInputLocation.InputLocationStateChanged += new EventHandler<InputLocationStateChangedEventArgs>(mAssignedInputLocation_InputLocationStateChanged);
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

            if (mThumbID > 0)
            {
                Vector2 thumbpos = Vector2.zero;

                if (mThumbID == 1)
                {
                    float hor = Input.GetAxis("Horizontal");
                    float ver = Input.GetAxis("Vertical");

                    thumbpos = new Vector2(hor, ver);
                }

                if (mThumbID == 2)
                {
                    float hor = Input.GetAxis("Horizontal2");
                    float ver = Input.GetAxis("Vertical2");

                    thumbpos = new Vector2(hor, ver);
                }

                // The vertical axis maps to z, leaving y at 0. This overwrites the previous
                // frame's value before the touch block below runs.
                mVirtualJoyPad = new Vector3(thumbpos.x, 0, thumbpos.y);

            }


            // When the pad is disabled or in keypad mode, the method stops here, so axis values
            // stand and the stick sprite is not moved.
            if (!mEnabled || InputSimplifier.Instance.CurrentInputMethod == InputSimplifier.InputMethod.KEYPAD)
                return;


            if (mAssignedInputLocation != null)
            {
                // The offset is scaled so that Width and Height map to full deflection. Example:
                // with Width 0.1, a touch 0.05 right of centre gives x = 0.5, and one 0.2 right
                // gives 2, which is clamped to 1.
                Vector3 moveDelta = mAssignedInputLocation.Location - Position;
                moveDelta.x /= Width;
                moveDelta.y /= Height;
                mVirtualJoyPad.x = Math.Max(-1.0f, Math.Min(moveDelta.x, 1.0f));
                mVirtualJoyPad.z = Math.Max(-1.0f, Math.Min(moveDelta.y, 1.0f));
            }
            else if (mThumbID <= 0)
            {
                float deadZone = 0.05f;

                Vector3 target = Vector3.zero;

                // The dead zone is compared with the squared length, so easing stops below a
                // length of about 0.224 and the value snaps to zero. Thumb IDs above 0 skip this
                // branch and keep their axis values.
                if ( mVirtualJoyPad.sqrMagnitude > deadZone)
                {
                    // 10 * msec is the Lerp factor. Unity clamps it at 1, so a frame with msec of
                    // 0.1 or more returns the output to zero at once.
                    mVirtualJoyPad = Vector3.Lerp(mVirtualJoyPad, target, 10 * msec);
                }
                else
                {
                    mVirtualJoyPad = Vector3.zero;
                }
            }

            // At full deflection the stick sits Width or Height away from the pad's Position.
            mStick.Position = new Vector3(mVirtualJoyPad.x * Width, mVirtualJoyPad.z * Height, 0.0f) + Position;
        }


        /// <summary>
        /// Draws this instance.
        /// </summary>
        public override void Draw()
        {
            if (!mEnabled || InputSimplifier.Instance.CurrentInputMethod != InputSimplifier.InputMethod.Touch)
                return;

            base.Draw();

            mStick.Draw();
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
                mAssignedInputLocation.InputLocationStateChanged -= new EventHandler<InputLocationStateChangedEventArgs>(mAssignedInputLocation_InputLocationStateChanged);
                // Clearing the assignment lets OnPressed accept a new touch and makes IsPressed
                // false.
                mAssignedInputLocation = null;
            }

        }
    }
}
