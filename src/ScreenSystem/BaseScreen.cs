/*
 * Serves as the base for menu screens. It holds a list of screen objects, forwards presses to
 * them, keeps a gamepad selection that moves along each object's Top, Bottom, Left and Right
 * links, and maps normalized positions into a title-safe area. RecalcTileSafeFactors must run
 * before the reposition methods, because they read the ratios and offsets it stores. Until then
 * ratios are 1 and offsets 0, which leaves positions unchanged. Subclasses supply Update and Draw,
 * and mMSec drives the selection pulse in ShowSelected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SollaRio;


namespace ScreenSystem
{
    public abstract class BaseScreen
    {
        protected float mSafeRatioX = 1;
        protected float mSafeRatioY = 1;
        protected List<ScreenObject2D> mScreenObjects;

        protected float butWidth = 0.075f;
        protected float butHeight = 0.045f;
        protected float mMSec;

        protected ScreenObject2D mSelectedObject;

        protected float mSafeOffsetX;
        protected float mSafeOffsetY;
        public enum TextAllign { Left, Center, Right }
        public BaseScreen()
        {
            mScreenObjects = new List<ScreenObject2D>();
            mSelectedObject = null;
        }

        internal bool IsCurrentScreen
        {
            get
            { 
                // True when InputSimplifier's current screen is this instance.
                return InputSimplifier.Instance.CurrentScreen == this;
            }
        }

        /// <summary>
        /// Offers the press to every object without stopping at the first one that accepts it, and
        /// reports whether any did.
        /// </summary>
        public virtual bool OnPressed(InputLocation il)
        {
            bool processed = false;
            foreach (ScreenObject2D obj in mScreenObjects)
            {
                if (obj.OnPressed(il))
                {
                    processed = true;
                }
            }
            return processed;
            
        }

        /// <summary>
        /// With a gamepad connected, draws the selected object again with fading off and alpha
        /// pulsing between 0.5 and 1 (sin(3t)×0.25+0.75), then restores both settings.
        /// </summary>
        protected virtual void ShowSelected()
        {
            if (mSelectedObject == null || !InputSimplifier.Instance.IsGamePadConnected)
                return;

            float lastAlpha = mSelectedObject.Alpha;
            float alpha = (float)(Math.Sin(mMSec * 3) * 0.25f + 0.75f);
            mSelectedObject.Alpha = alpha;
            bool lastEnableFade = mSelectedObject.EnableFade;
            mSelectedObject.EnableFade = false;
            mSelectedObject.Draw();
            mSelectedObject.Alpha = lastAlpha;
            mSelectedObject.EnableFade = lastEnableFade;
        }

        /// <summary>
        /// Stores the safe area's size as a fraction of the full screen, and half the leftover
        /// margin as the offset; a 1152×648 area on a 1280×720 screen gives ratios of 0.9 and
        /// offsets of 0.05.
        /// </summary>
        internal virtual void RecalcTileSafeFactors(Microsoft.Xna.Framework.Rectangle targetRect, int origWidth, int origHeight)
        {
            mSafeRatioX = (float)targetRect.Width / (float)origWidth;
            mSafeRatioY = (float)targetRect.Height / (float)origHeight;
            mSafeOffsetX = ((origWidth - targetRect.Width) * 0.5f) / origWidth;
            mSafeOffsetY = ((origHeight - targetRect.Height) * 0.5f) / origHeight;
        }

        internal virtual void RepositionScreenObjectsSafe(bool resize)
        {
            RepositionObjectsSafe(mScreenObjects, true);
        }

        internal virtual void RepositionObjectsSafe(List<ScreenObject2D> objects, bool resize)
        {
            foreach (ScreenObject2D but in objects)
            {
                RepositionScreenObjectSafe(but, resize);
            }
        }

        /// <summary>
        /// With those factors, x = 0.5 becomes 0.5×0.9 + 0.05 = 0.5 and x = 0 becomes 0.05, while z
        /// passes through unchanged.
        /// </summary>
        protected Vector3 GetTitleSafePosition(Vector3 normPos, bool addOffset = true)
        {
            Vector3 res = new Vector3(normPos.x * mSafeRatioX, normPos.y * mSafeRatioY, normPos.z);
            if (addOffset)
                res += new Vector3(mSafeOffsetX, mSafeOffsetY, 0);
            return res;
        }

        /// <summary>
        /// Changes the object in place, so repositioning it twice scales and offsets it twice.
        /// </summary>
        protected void RepositionScreenObjectSafe(Object2D but, bool resize)
        {
            Vector3 normPos = but.Position;
            but.Position = GetTitleSafePosition(normPos, true);
            if (resize)
            {
                but.Width = but.Width * mSafeRatioX;
                but.Height = but.Height * mSafeRatioY;
            }
        }

        /// <summary>
        /// Moves the selection to the upper neighbour; the other three directions follow the same
        /// pattern.
        /// </summary>
        internal virtual void GoUp(bool digital)
        {
            if (mSelectedObject == null || mSelectedObject.Top == null)
                return;

            ScreenObject2D last = mSelectedObject;
            mSelectedObject = mSelectedObject.Top;
            // Disabled objects are skipped recursively; a cycle made only of disabled objects
            // would recurse without end. A disabled dead end keeps the selection where it was.
            if (!mSelectedObject.Enabled)
                GoUp(digital);
            if (!mSelectedObject.Enabled)
                mSelectedObject = last;
        }

        internal virtual void GoDown(bool digital)
        {
            if (mSelectedObject == null || mSelectedObject.Bottom == null)
                return;

            ScreenObject2D last = mSelectedObject;
            mSelectedObject = mSelectedObject.Bottom;
            if (!mSelectedObject.Enabled)
                GoDown(digital);
            if (!mSelectedObject.Enabled)
                mSelectedObject = last;
        }

        internal virtual void GoLeft(bool digital)
        {
            if (mSelectedObject == null || mSelectedObject.Left == null)
                return;

            ScreenObject2D last = mSelectedObject;
            mSelectedObject = mSelectedObject.Left;
            if (!mSelectedObject.Enabled)
                GoLeft(digital);
            if (!mSelectedObject.Enabled)
                mSelectedObject = last;
        }

        internal virtual void GoRight(bool digital)
        {
            if (mSelectedObject == null || mSelectedObject.Right == null)
                return;

            ScreenObject2D last = mSelectedObject;
            mSelectedObject = mSelectedObject.Right;
            if (!mSelectedObject.Enabled)
                GoRight(digital);
            if (!mSelectedObject.Enabled)
                mSelectedObject = last;
        }

        /// <summary>
        /// Simulates a tap at the centre of the selected object: the location is marked pressed,
        /// passed to OnPressed, then marked released, the same states a touch goes through.
        /// </summary>
        internal virtual void Select()
        {
            if (mSelectedObject == null)
                return;

            InputLocation loc = new InputLocation(mSelectedObject.Position + new Vector3(mSelectedObject.Width * 0.5f, mSelectedObject.Height * 0.5f, 0), 0);
            loc.InputState = InputState.Pressed;
            mSelectedObject.OnPressed(loc);
            loc.InputState = InputState.Released;
        }

        /// <summary>
        /// These empty hooks do nothing unless a subclass overrides them.
        /// </summary>
        internal virtual void OnKeyChanged(KeyCode key, bool pressed)
        {
        }

        internal virtual void OnMouseButtonClicked(KeyCode but, Vector3 pos)
        {
        }

        internal virtual void OnFocusLost(BaseScreen newOnTop)
        {
        }

        internal virtual void OnFocus(BaseScreen oldOnTop)
        {
        }

        /// <summary>
        /// The default back action removes the current screen through InputSimplifier's PopCurrent.
        /// </summary>
        internal virtual void Back()
        {
            InputSimplifier.Instance.PopCurrent();
        }

        public abstract void Update(float msec);

        public abstract void Draw();
    }
}
