/*
 * Asks the player to confirm leaving the game, showing a title and two stacked text buttons: one
 * pops this screen to continue and the other calls Game1.Instance.Exit. Construction sizes and
 * places the buttons, resets the timer, repositions them for the safe area and then links them for
 * up/down navigation. Update passes the accumulated time to every button, and Draw shows the
 * title, the buttons and the selection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using SollaRio;
using ScreenSystem;

namespace Discovery.Screens
{
    public class ExitMenu : BaseScreen
    {
        private Object2D mBackground;
        private MenuButton2D mCloseButton;
        private TextButton2D mContinue;
        private TextButton2D mExitGame;

        private bool mGUIActive;


        float mTextSize = 1.75f;
        // ca. 0.6 to fit world list
        float xStart = 0.5f;
        float yPos = 0.6f;
        float butMulti = 2.25f;


        public ExitMenu( Texture guitex )
        {
            mTextSize = 1.25f * mSafeRatioY;

            // Buttons here are twice butWidth wide, unlike the fixed 0.2 width on the deletion
            // prompt.
            float tempWidth = butWidth * 2.0f;



            yPos = 0.6f;
            butMulti = 2.25f;

            // xStart backs off by butWidth * 2.25 and tempX adds it back, so the buttons land at x
            // = 0.5. Their y values step down from 0.6 by butHeight * 2.25 each, so Continue sits
            // at 0.6 − 2.25 × butHeight and Exit Game at 0.6 − 4.5 × butHeight.
            xStart = 0.5f - (butWidth * butMulti);

            float tempX = xStart;


            mScreenObjects = new List<ScreenObject2D>();

                #region construction
            mBackground = new global::SollaRio.Object2D(0.4f, 0.1f, 0.0f, Game1.Instance.TitleTexture);
                mBackground.Position = new Vector3(0.5f, 0.5f, 0.0f);
                mBackground.Width  = 0.6f;
                // The height is 35% of the 0.6 width, so 0.21.
                mBackground.Height = mBackground.Width * 0.35f;
                #endregion
            
            // ----------------------------------------
            // Buttons

            yPos -= (butHeight * butMulti);
            tempX += (butWidth * butMulti);

            #region Options Menu Options


            mContinue = new TextButton2D(tempWidth, butHeight, 0f, guitex);
            this.mContinue.Text = "Go Back";
            this.mContinue.Color = ColorExt.White;
            this.mContinue.Size = mTextSize;
            this.mContinue.ActiveTileX = 0;
            this.mContinue.ActiveTileY = 5;
            this.mContinue.Position = new Vector3(tempX, yPos, 0.0f);
            this.mContinue.Clicked += this.mContinue_Clicked;

            mScreenObjects.Add(mContinue);


            yPos -= (butHeight * butMulti);

            mExitGame = new TextButton2D(tempWidth, butHeight, 0f, guitex);
            this.mExitGame.Text = "Exit Game";
            this.mExitGame.Color = ColorExt.White;
            this.mExitGame.Size = mTextSize;
            this.mExitGame.ActiveTileX = 0;
            this.mExitGame.ActiveTileY = 5;
            this.mExitGame.Position = new Vector3(tempX, yPos, 0.0f);
            this.mExitGame.Clicked += this.mExitGame_Clicked;

            mScreenObjects.Add(mExitGame);
            #endregion



          
            Reset();

            RepositionScreenObjectsSafe(true);

            ConnectButtons();

        }

     /// <summary>
     /// sets neighboring menu items, as those are assigned locally after we constructed the buttons.
     /// </summary>
        private void ConnectButtons()
        {
            
            // With only two buttons, navigation wraps in both directions between Continue and Exit
            // Game.
            mContinue.Bottom = mExitGame;
            mExitGame.Top = mContinue;

        
            mExitGame.Bottom = mContinue;
            mContinue.Top = mExitGame;

            // Reset here sets no selection, unlike Reset on the deletion prompt, so Continue is
            // preselected only when a gamepad is supported.
            if (InputSimplifier.Instance.IsGamePadSupported)
            {
                mSelectedObject = mContinue;
                }
        }

        #region event handlers

        private void mExitGame_Clicked(object sender, EventArgs e)
        {
               // Exits straight from the click; this screen is not popped first.
               Game1.Instance.Exit();
        }

        private void mContinue_Clicked(object sender, EventArgs e)
        {
            InputSimplifier.Instance.PopCurrent(); 
        }
        #endregion

        public void Reset()
        {
            mMSec = 0;
        }
        /// <summary>
        /// Update the Screen
        /// </summary>
       public override void Update(float msec)
        {
            mMSec += msec;

            foreach (MenuButton2D obj in mScreenObjects)
            {
                obj.MSec = mMSec;
            }
        }

        /// <summary>
        /// Draw the Screen
        /// </summary>
        public override void Draw()
        {


            InputSimplifier.DrawStringInternal("Exit Game?", GetTitleSafePosition(new Vector3(0.5f, 0.25f, 0), false), 1, mTextSize * 2.0f * Game1.MainToLargeFontRatio, InputSimplifier.Instance.MainStyle, ColorExt.LimeGreen );
           


        
            // Each object is cast to MenuButton2D, so any non-button entry would throw
            // InvalidCastException.
            foreach (MenuButton2D obj in mScreenObjects)
            {
                obj.Draw();
            }
            ShowSelected();

        }
    }
}
