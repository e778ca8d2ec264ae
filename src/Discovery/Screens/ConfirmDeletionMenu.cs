/*
 * Shows a yes/no prompt before a saved world is removed: the caller fills WorldToDelete and
 * WorldName, then the screen draws the question with that name above two stacked text buttons. The
 * constructor builds both buttons, calls Reset so Go Back starts selected, repositions objects for
 * the safe area and then links the buttons for up/down navigation. Delete removes the world by its
 * ID through app storage, resets the world menu and pops this screen, while Go Back only pops.
 * Update feeds the running time to every button.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

using SollaRio;
using ScreenSystem;

namespace Discovery.Screens
{
    public class ConfirmDeletionMenu : BaseScreen
    {
        private MenuButton2D mCloseButton;
        private TextButton2D mGoBack;
        private TextButton2D mDeleteWorld;

        private bool mGUIActive;

        private string mWorldToDelete;
        private string mWorldName;


        private Microsoft.Xna.Framework.SamplerState mSamplerState;


        float mTextSize = 1.75f;
        // ca. 0.6 to fit world list
        float xStart = 0.5f;
        float yPos = 0.6f;
        float butMulti = 2.25f;


        public ConfirmDeletionMenu( Texture tex)
        {
            mScreenObjects = new List<ScreenObject2D>();

            // Replaces the field's initial 1.75, so the text size follows the base class's
            // safe-area ratio.
            mTextSize = 1.25f * mSafeRatioY;

                float tempWidth = 0.2f;



            yPos = 0.6f;
            butMulti = 2.25f;

            // Layout example: xStart is 0.5 minus butWidth * 2.25, and tempX adds the same amount
            // back below, so both buttons sit at x = 0.5 whatever butWidth is. Each button then
            // steps down by butHeight * 2.25 from 0.6. With a butHeight of 0.05 that gives 0.4875
            // for Go Back and 0.375 for Delete.
            xStart = 0.5f - (butWidth * butMulti);

            float tempX = xStart;


            
            // ----------------------------------------
            // Buttons

            yPos -= (butHeight * butMulti);
            tempX += (butWidth * butMulti);


            #region Options Menu Options


            mGoBack = new TextButton2D(tempWidth, butHeight, 0f, tex);
            this.mGoBack.Text = LocalizedResources.Instance.GetString("GoBack");
            this.mGoBack.Color = ColorExt.White;
            this.mGoBack.Size = mTextSize;
            this.mGoBack.ActiveTileX = 0;
            this.mGoBack.ActiveTileY = 5;
            this.mGoBack.Position = new Vector3(tempX, yPos, 0.0f);
            this.mGoBack.Clicked += this.mGoBack_Clicked;

            mScreenObjects.Add(mGoBack);




            yPos -= (butHeight * butMulti);




            mDeleteWorld = new TextButton2D(tempWidth, butHeight, 0f, tex);
            this.mDeleteWorld.Text = LocalizedResources.Instance.GetString("Delete");
            this.mDeleteWorld.Color = ColorExt.Red;
            this.mDeleteWorld.Size = mTextSize;
            this.mDeleteWorld.ActiveTileX = 0;
            this.mDeleteWorld.ActiveTileY = 5;
            this.mDeleteWorld.Position = new Vector3(tempX, yPos, 0.0f);
            this.mDeleteWorld.Clicked += this.mDeleteWorld_Clicked;

            mScreenObjects.Add(mDeleteWorld);
            #endregion





            Reset();

            RepositionScreenObjectsSafe(true);

            ConnectButtons();

        }


        /// <summary>
        /// World ID to delete.
        /// </summary>
        /// <value></value>
        public string WorldToDelete
        {
            get { return mWorldToDelete; }
            set { mWorldToDelete = value; }
        }

        /// <summary>
        /// Name of the world to delete.
        /// </summary>
        /// <value></value>
        public string WorldName
        {
            get { return mWorldName; }
            set { mWorldName = value; }
        }


        /// <summary>
        /// sets neighboring menu items, as those are assigned locally after we constructed the buttons.
        /// </summary>
        private void ConnectButtons()
        {


            // With only two buttons both directions wrap: down from Go Back reaches Delete, down
            // from Delete returns to Go Back, and up mirrors this.
            mGoBack.Bottom = mDeleteWorld;
            mDeleteWorld.Top = mGoBack;


           


            mDeleteWorld.Bottom = mGoBack;

            mGoBack.Top = mDeleteWorld;
           


            if (InputSimplifier.Instance.IsGamePadSupported)
            {
                mSelectedObject = mGoBack;
            }
        }

        #region event handlers

        private void mDeleteWorld_Clicked(object sender, EventArgs e)
        {

            // Uses the ID in WorldToDelete, not the displayed name. Deletion happens before the
            // world menu's Reset and before the pop, so that reset runs after storage has changed.
            Game1.Instance.mAppStorage.DeleteWorld(mWorldToDelete, false);
            Game1.Instance.worldMenu.Reset();

            InputSimplifier.Instance.PopCurrent();
        }

        private void mGoBack_Clicked(object sender, EventArgs e)
        {

            InputSimplifier.Instance.PopCurrent(); ;
        }
        #endregion

        public void Reset()
        {
            mMSec = 0;

            // Reset always puts the selection on Go Back, so the non-destructive choice is
            // preselected whether or not a gamepad is supported.
            mSelectedObject = mGoBack;
        }
        /// <summary>
        /// Update the Screen
        /// </summary>
        public override void Update(float msec)
        {
            mMSec += msec;

            // Each entry is cast to MenuButton2D, so an object of another type in mScreenObjects
            // would throw InvalidCastException here and in Draw.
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


            InputSimplifier.DrawStringInternal(LocalizedResources.Instance.GetString("RealyDelete"), GetTitleSafePosition(new Vector3(0.5f, 0.2f, 0), false), 1, mTextSize * 1.0f, InputSimplifier.Instance.MainStyle);
            // If WorldName is null, the concatenation yields just " ?". The name is drawn at twice
            // the text size, scaled by the large-font ratio, below the smaller question at y 0.2.
            InputSimplifier.DrawStringInternal(mWorldName +  " ?", GetTitleSafePosition(new Vector3(0.5f, 0.35f, 0), false), 1, mTextSize * 2.0f * Game1.MainToLargeFontRatio, InputSimplifier.Instance.MainStyle);




            #region render the screenobjects

                foreach (MenuButton2D obj in mScreenObjects)
                {
                    obj.Draw();
                }
            #endregion
            ShowSelected();

        }
    }
}
