/*
 * Runs the in-game pause screen, with a title and button handlers to continue, open options, save
 * a world snapshot and exit to the main menu. The constructor lays the buttons out in one column,
 * registers their click handlers and links them for gamepad navigation. Update feeds a shared
 * elapsed-time counter to each object in mScreenObjects, and Draw renders the title, those objects
 * and the selection highlight. Leaving the game happens in two steps: the click starts a fade, and
 * the terrain is torn down only once the fade reports black.
 */
using ScreenSystem;
using SollaRio;
using UnityEngine;
using System.Collections.Generic;
using System;
using Ionic.Zlib;
using Ionic.Zip;

namespace Discovery.Screens
{
    public class PauseMenu : BaseScreen
    {
        #region CTOR
        public PauseMenu(Texture guitex)
        {
            // Text scale follows the base screen's mSafeRatioY and replaces the 1.75 field
            // default.
            mTextSize = 1.25f * mSafeRatioY;

            float buttonWidth = 0.2f;
            yPos = 0.6f;
            butMulti = 2.25f;
            // The start is shifted left by butWidth * 2.25. Adding the same amount back for xPos
            // below puts every button at x = 0.5 whatever butWidth is.
            xStart = 0.5f - butWidth * butMulti;
            float xPos = xStart;

            mScreenObjects = new List<ScreenObject2D>();

            // The title art is resized to 0.6 wide and 0.6 * 0.35 = 0.21 high.
            mBackground = new Object2D(0.4f, 0.1f, 0.0f, Game1.Instance.TitleTexture);
            mBackground.Position = new Vector3(0.5f, 0.5f, 0.0f);
            mBackground.Width = 0.6f;
            mBackground.Height = mBackground.Width * 0.35f;

            // Each button sits butHeight * butMulti below the previous one, and this first step
            // already moves the top button below the starting yPos of 0.6.
            yPos -= butHeight * butMulti;
            xPos += butWidth * butMulti;

            mContinue = new TextButton2D(buttonWidth, butHeight, 0.0f, guitex);
            mContinue.Text = LocalizedResources.Instance.GetString("Continue");
            mContinue.Color = Color.white;
            mContinue.Size = mTextSize;
            mContinue.ActiveTileX = 0;
            mContinue.ActiveTileY = 5;
            mContinue.Position = new Vector3(xPos, yPos, 0.0f);
            mContinue.Clicked += mContinue_Clicked;
            mScreenObjects.Add(mContinue);

            yPos -= butHeight * butMulti;

            mOptions = new TextButton2D(buttonWidth, butHeight, 0.0f, guitex);
            mOptions.Text = LocalizedResources.Instance.GetString("Options");
            mOptions.Color = Color.white;
            mOptions.Size = mTextSize;
            mOptions.ActiveTileX = 0;
            mOptions.ActiveTileY = 5;
            mOptions.Position = new Vector3(xPos, yPos, 0.0f);
            mOptions.Clicked += mOptions_Clicked;
            mScreenObjects.Add(mOptions);

            yPos -= butHeight * butMulti;

            mSaveWorld = new TextButton2D(buttonWidth, butHeight, 0.0f, guitex);
            mSaveWorld.Text = LocalizedResources.Instance.GetString("SaveWorld");
            mSaveWorld.Color = Color.white;
            mSaveWorld.Size = mTextSize;
            mSaveWorld.ActiveTileX = 0;
            mSaveWorld.ActiveTileY = 5;
            mSaveWorld.Position = new Vector3(xPos, yPos, 0.0f);
            mSaveWorld.Clicked += mSaveGame_Clicked;

            yPos -= butHeight * butMulti;

            mExitGame = new TextButton2D(buttonWidth, butHeight, 0.0f, guitex);
            mExitGame.Text = LocalizedResources.Instance.GetString("ExitToMainMenu");
            mExitGame.Color = Color.white;
            mExitGame.Size = mTextSize;
            mExitGame.ActiveTileX = 0;
            mExitGame.ActiveTileY = 5;
            mExitGame.Position = new Vector3(xPos, yPos, 0.0f);
            mExitGame.Clicked += mExitGame_Clicked;
            mScreenObjects.Add(mExitGame);

            // Zeroes the shared timer before the first Update adds to it.
            Reset();

            // Runs after every button exists, so the base reposition pass sees the finished object
            // list.
            RepositionScreenObjectsSafe(true);

            ConnectButtons();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Links Continue, Options and Exit in a vertical ring: Down from Exit wraps to Continue,
        /// and Up from Continue wraps to Exit. Only with gamepad support is Continue preselected.
        /// </summary>
        private void ConnectButtons()
        {
            mContinue.Bottom = mOptions;
            mOptions.Top = mContinue;

            mOptions.Bottom = mExitGame;
            mExitGame.Top = mOptions;

            mExitGame.Bottom = mContinue;
            mContinue.Top = mExitGame;

            if (InputSimplifier.Instance.IsGamePadSupported)
            {
                mSelectedObject = this.mContinue;
            }
        }

        /// <summary>
        /// Does nothing when no terrain exists. Game state is synced into the terrain before the
        /// snapshot is taken.
        /// </summary>
        void mSaveGame_Clicked(object sender, EventArgs e)
        {
            if (Game1.Instance.Terrain != null)
            {
                Game1.Instance.SyncToTerrain();
                Game1.Instance.Terrain.SaveSnapShot();
            }
        }

        /// <summary>
        /// Only starts the fade. The teardown runs in TransitionToMainMenuHandler once the screen
        /// is black, so the world is closed behind a black screen.
        /// </summary>
        void mExitGame_Clicked(object sender, EventArgs e)
        {
            InputSimplifier.Instance.TransitionStateChanged += TransitionToMainMenuHandler;
            InputSimplifier.Instance.MakeTransition(1f);
        }

        /// <summary>
        /// Ignores every state but Black. On black it syncs and closes the terrain, resets it to an
        /// empty world with InitWorld(null, 0) and extended generation, and shows the main menu. It
        /// then unsubscribes, so later fades started elsewhere do not rerun this teardown.
        /// </summary>
        private void TransitionToMainMenuHandler(object sender, TransitionStateChangedEventArgs e)
        {
            if (e.NewState == TransitionState.Black)
            {
                Game1.Instance.SyncToTerrain();
                Game1.Instance.Terrain.Close(true);

                Game1.Instance.Terrain.InitWorld(null, 0);
                Game1.Instance.Terrain.ChunkGenerationType = Terrain.TerrainGenerationType.TG_Extended;

                Game1.Instance.ShowMainMenu();

                InputSimplifier.Instance.TransitionStateChanged -= TransitionToMainMenuHandler;
            }
        }

        internal override void OnMouseButtonClicked(KeyCode but, Vector3 pos)
        {
            Debug.LogError("NotFinished");
        }

        void mContinue_Clicked(object sender, EventArgs e)
        {
            this.Back();
        }

        void mOptions_Clicked(object sender, EventArgs e)
        {
            Game1.Instance.ShowOptionsMenu(false);
        }

        /// <summary>
        /// Restarts the elapsed-time counter that Update passes to the buttons.
        /// </summary>
        public void Reset()
        {
            mMSec = 0.0f;
        }

        /// <summary>
        /// Clears the pause flag before base.Back, then switches the visible screen back to the
        /// game.
        /// </summary>
        internal override void Back()
        {
            Game1.Instance.Paused = false;
            base.Back();
            Game1.Instance.ShowGame();
        }
        #endregion

        #region Update / Draw
        public override void Update(float msec)
        {
            // The running total, not the frame delta, is written to every button, so all of them
            // share one clock counted from the last Reset.
            mMSec += msec;
            foreach (MenuButton2D mb in mScreenObjects)
            {
                mb.MSec = mMSec;
            }
        }

        public override void Draw()
        {
            // The title is drawn in green at the title-safe position for (0.5, 0.25), at twice the
            // button text size scaled by the large-font ratio.
            InputSimplifier.DrawStringInternal(LocalizedResources.Instance.GetString("PAUSEMENU"), GetTitleSafePosition(new Vector3(0.5f, 0.25f, 0.0f), false), 1, mTextSize * 2.0f * Game1.MainToLargeFontRatio, InputSimplifier.Instance.MainStyle, Color.green);

            // draw the buttons
            foreach (MenuButton2D mb in mScreenObjects)
            {
                mb.Draw();
            }

            ShowSelected();
        }
        #endregion

        #region Data
        Object2D mBackground;

        TextButton2D mContinue;
        TextButton2D mOptions;
        TextButton2D mSaveWorld;
        TextButton2D mExitGame;

        /// <summary>
        /// The constructor overwrites mTextSize with 1.25 * mSafeRatioY and recomputes xStart from
        /// butWidth.
        /// </summary>
        float mTextSize = 1.75f;
        float xStart = 0.5f;
        float yPos = 0.6f;
        float butMulti = 2.25f;
        #endregion
    }
}
