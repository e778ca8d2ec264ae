/*
 * Provides a general overlay screen whose only built-in content is a dimmed, translucent
 * background. Everything else is drawn by the caller through the mDrawFunc delegate, after that
 * background. Init builds the background, resets the screen object list and hooks the shared
 * mouse-click event, and it runs again when the close handler fires. The background is kept out of
 * mScreenObjects, so the repositioning override handles it separately.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using SollaRio;
using ScreenSystem;

namespace Discovery.Screens
{
    public class CustomScreen : BaseScreen
    {
        public delegate void CustomDrawDelegate();

        private Object2D mBackground;
        private MenuButton2D mCloseButton;

        private float mRatio;

        private Texture guiTexture;

        public CustomDrawDelegate mDrawFunc = null;

        float mTextSize = 1.75f;

        public CustomScreen(Texture guiTex)
        {
            guiTexture = guiTex;

            mRatio = (float)Screen.width / (float)Screen.height;
            Init();
        }


        private void Init()
        {
            mScreenObjects = new List<ScreenObject2D>();

            #region construction
            // Uses tile (1, 0) of a 2 x 2 texture atlas, tinted to quarter gray at 75% alpha.
            mBackground = new Object2D(0.5f, 0.5f, 0.0f, guiTexture);
            mBackground.Position = new Vector3(0.5f, 0.5f, 0.0f);
            mBackground.DiffuseColor = new Color(0.25f, 0.25f, 0.25f);

            mBackground.TilesX = 2;
            mBackground.TilesY = 2;

            mBackground.ActiveTileX = 1;
            mBackground.ActiveTileY = 0;
            mBackground.Alpha = 0.75f;

            #endregion

            // The handler is detached first, so running Init again keeps one subscription. The
            // handler returns early unless this screen is the current one.
            InputSimplifier.Instance.MouseButtonClicked -= new EventHandler<MouseClickedEventArgs>(InputPlayer0_MouseButtonClicked);
            InputSimplifier.Instance.MouseButtonClicked += new EventHandler<MouseClickedEventArgs>(InputPlayer0_MouseButtonClicked);



            RepositionScreenObjectsSafe(true);
        }

        internal override void RepositionScreenObjectsSafe(bool resize)
        {
            base.RepositionScreenObjectsSafe(resize);
            // mBackground is not in mScreenObjects, so the base pass would not move it. It is
            // repositioned here, after the listed objects.
            RepositionScreenObjectSafe(mBackground, true);
        }

        private void InputPlayer0_MouseButtonClicked(object sender, MouseClickedEventArgs e)
        {
            if (InputSimplifier.Instance.CurrentScreen != this)
                return;

        }


        private void mCloseButton_Clicked(object sender, EventArgs e)
        {
             Init();
        }



        /// <summary>
        /// Updates the specified msec.
        /// </summary>
        /// <param name="msec">The msec.</param>
        public override void Update(float msec)
        {
            mMSec += msec;

            // The cast to MenuButton2D requires every entry to be a button. The list that Init
            // creates starts empty.
            foreach (MenuButton2D but in mScreenObjects)
            {
                but.MSec = mMSec;
            }
        }


        private void mButClicked(object sender, EventArgs e)
        {
            MenuButton2D but = (MenuButton2D) sender;


        }

        /// <summary>
        /// Draw the Screen
        /// </summary>
        public override void Draw()
        {


            mBackground.Draw();

            // With no delegate set, the screen shows only the background.
            if (mDrawFunc != null)
                mDrawFunc();

        }

        internal override void Select()
        {

        }

        internal override  void Back()
        {
            base.Back();
        }

    }
}
