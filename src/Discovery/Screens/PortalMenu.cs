/*
 * Shows the portal screen: three slot buttons mapped by position to
 * Game1.Instance.Terrain.Portals, a preview of the selected portal's screenshot, a Jump button and
 * a Set Portal button. Every selection goes through SelectPortal, which resets the preview and
 * Jump and enables them only when that slot already holds a portal. Set Portal writes a new portal
 * into the selected slot and refreshes the labels through Reset. Jump starts a fade and activates
 * the stored portal once the fade turns black. Update re-checks Set Portal every frame, and Back
 * unpauses the game and returns input to game mode.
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
    public class PortalMenu : BaseScreen
    {
        #region Ctor
        public PortalMenu(Texture guiTex)
        {
            // Text scale follows the base screen's mSafeRatioY and replaces the 1.25 field
            // default.
            mTextSize = 1.25f * mSafeRatioY;

            mPortalButtonList = new List<TextButton2D>();
            mRatio = (float)Screen.width / (float)Screen.height;
            mScreenObjects = new List<ScreenObject2D>();

            // The panel, the preview frame and the preview all cut tiles from the same GUI
            // texture. Tile (1, 0) of a 2×2 grid gives the panel look.
            mBackground = new Object2D(0.5f, 0.5f, 0.0f, guiTex);
            mBackground.Position = new Vector3(0.5f, 0.5f, 0.0f);
            mBackground.DiffuseColor = ColorExt.BurlyWood;
            mBackground.TilesX = 2;
            mBackground.TilesY = 2;
            mBackground.ActiveTileX = 1;
            mBackground.ActiveTileY = 0;

            mPortalPreviewBackground = new Object2D(0.22f, 0.21f, 0.0f, guiTex);
            mPortalPreviewBackground.Position = new Vector3(0.275f, 0.27f, 0.0f);
            mPortalPreviewBackground.DiffuseColor = ColorExt.BurlyWood;
            mPortalPreviewBackground.TilesX = 2;
            mPortalPreviewBackground.TilesY = 2;
            mPortalPreviewBackground.ActiveTileX = 1;
            mPortalPreviewBackground.ActiveTileY = 0;

            // The placeholder preview is tile (0, 4) of a 16×16 grid. SelectPortal swaps in the
            // full screenshot when a filled slot is chosen.
            mPortalPreview = new Object2D(0.2f, 0.19f, 0.0f, guiTex);
            mPortalPreview.Position = new Vector3(0.275f, 0.27f, 0.0f);
            mPortalPreview.Width = 0.2f;
            mPortalPreview.Height = 0.19f;
            mPortalPreview.DiffuseColor = ColorExt.BurlyWood;
            mPortalPreview.TilesX = 16;
            mPortalPreview.TilesY = 16;
            mPortalPreview.ActiveTileX = 0;
            mPortalPreview.ActiveTileY = 4;

            mScreenObjects.Clear();

            // Slot buttons start at y 0.75 and step down by 0.1, giving 0.75, 0.65 and 0.55, each
            // 85% of the panel width. The order in which they are added to mPortalButtonList fixes
            // their slot index, so button 1 is Portals[0].
            Vector3 pos = new Vector3(0.5f, 0.75f, 0.0f);
            float width = 0.85f * mBackground.Width;
            float height = 0.05f;
            mPortalButton1 = new TextButton2D(width, height, 0.0f, guiTex);
            mPortalButton1.Size = mTextSize;
            mPortalButton1.ActiveTileX = 0;
            mPortalButton1.ActiveTileY = 4;
            mPortalButton1.Position = pos;
            mScreenObjects.Add(mPortalButton1);
            mPortalButtonList.Add(mPortalButton1);
            mPortalButton1.Clicked += new EventHandler(mPortalButton_Clicked);

            pos.y -= 0.1f;

            mPortalButton2 = new TextButton2D(width, height, 0.0f, guiTex);
            mPortalButton2.Size = mTextSize;
            mPortalButton2.ActiveTileX = 0;
            mPortalButton2.ActiveTileY = 4;
            mPortalButton2.Position = pos;
            mScreenObjects.Add(mPortalButton2);
            mPortalButtonList.Add(mPortalButton2);
            mPortalButton2.Clicked += new EventHandler(mPortalButton_Clicked);

            pos.y -= 0.1f;

            mPortalButton3 = new TextButton2D(width, height, 0.0f, guiTex);
            mPortalButton3.Size = mTextSize;
            mPortalButton3.ActiveTileX = 0;
            mPortalButton3.ActiveTileY = 4;
            mPortalButton3.Position = pos;
            mScreenObjects.Add(mPortalButton3);
            mPortalButtonList.Add(mPortalButton3);
            mPortalButton3.Clicked += new EventHandler(mPortalButton_Clicked);

            // Jump and Set Portal move right to x 0.725 and down by a larger gap. They land at y
            // 0.375 and 0.275 and are 40% of the panel width.
            pos.y -= 0.175f;
            pos.x = 0.725f;
            width = 0.4f * mBackground.Width;

            // Jump gets no click handler here. SelectPortal attaches one only while a filled slot
            // is selected.
            mJump = new TextButton2D(width, height, 0.0f, guiTex);
            mJump.Text = LocalizedResources.Instance.GetString("JumpToPortal");
            mJump.Size = mTextSize;
            mJump.ActiveTileX = 0;
            mJump.ActiveTileY = 4;
            mJump.Position = pos;
            mScreenObjects.Add(mJump);

            pos.y -= 0.1f;

            mSetPortal = new TextButton2D(width, height, 0.0f, guiTex);
            mSetPortal.Text = LocalizedResources.Instance.GetString("SetPortal");
            mSetPortal.Size = mTextSize;
            mSetPortal.ActiveTileX = 0;
            mSetPortal.ActiveTileY = 4;
            mSetPortal.Position = pos;
            // Update also detaches and reattaches this handler every frame.
            mSetPortal.Clicked += new EventHandler(mSetPortal_Clicked);
            mScreenObjects.Add(mSetPortal);

            pos.y -= 0.1f;

            // A null selection matches no slot, so this only sets the placeholder preview and
            // disables Jump, without reading the terrain. It must come after mJump is created.
            SelectPortal(null);

            ConnectButtons();

            RepositionScreenObjectsSafe(true);
        }

        /// <summary>
        /// The panel and both preview objects are not in mScreenObjects, so they are repositioned
        /// here in addition to the base pass.
        /// </summary>
        internal override void RepositionScreenObjectsSafe(bool resize)
        {
            base.RepositionScreenObjectsSafe(resize);
            RepositionScreenObjectSafe(mBackground, true);
            RepositionScreenObjectSafe(mPortalPreview, true);
            RepositionScreenObjectSafe(mPortalPreviewBackground, true);
        }

        /// <summary>
        /// Gamepad ring in both directions: slot 1, slot 2, slot 3, Jump, Set Portal, then back to
        /// slot 1.
        /// </summary>
        private void ConnectButtons()
        {
            mPortalButton1.Bottom = mPortalButton2;
            mPortalButton2.Top = mPortalButton1;
            mPortalButton2.Bottom = mPortalButton3;
            mPortalButton3.Top = mPortalButton2;
            mPortalButton3.Bottom = mJump;
            mJump.Top = mPortalButton3;
            mJump.Bottom = mSetPortal;
            mSetPortal.Top = mJump;
            mSetPortal.Bottom = mPortalButton1;
            mPortalButton1.Top = mSetPortal;

            if (InputSimplifier.Instance.IsGamePadSupported)
            {
                mSelectedObject = this.mPortalButton1;
            }
        }

        /// <summary>
        /// Walks the list with index i to find the selected slot. Jump is attached only when i &lt;
        /// Portals.Count, so Portals[i] exists here.
        /// </summary>
        void mJump_Clicked(object sender, EventArgs e)
        {
            int i = 0;
            foreach (TextButton2D button in mPortalButtonList)
            {
                if (button == mPortalButtonSelected)
                {
                    Portal p = Game1.Instance.Terrain.Portals[i];
                    portalSelected = p;

                    AudioController.Play("teleport");
                    // Activation waits until the fade reaches black. The chosen portal is kept in
                    // portalSelected so the handler can use it. The handler is removed first so a
                    // second click before the fade ends does not attach it twice.
                    InputSimplifier.Instance.TransitionStateChanged -= this.TransitionToGameHandler;
                    InputSimplifier.Instance.TransitionStateChanged += this.TransitionToGameHandler;
                    InputSimplifier.Instance.MakeTransition(1f);
                }

                i++;
            }
        }

        /// <summary>
        /// Runs on every fade state change but acts only on Black. It activates the portal stored
        /// by the Jump click, returns to the game, and unsubscribes so later fades do not activate
        /// the portal again.
        /// </summary>
        private void TransitionToGameHandler(object sender, TransitionStateChangedEventArgs e)
        {
            if (e.NewState == TransitionState.Black)
            {
                portalSelected.Activate();
                Game1.Instance.ShowGame();
                InputSimplifier.Instance.TransitionStateChanged -= TransitionToGameHandler;
            }
        }

        /// <summary>
        /// Calls Set on a fresh Portal with "Portal" plus the slot index, so the second slot passes
        /// "Portal1". The portal then replaces Portals[i] or is appended.
        /// </summary>
        void mSetPortal_Clicked(object sender, EventArgs e)
        {
            TextButton2D button = mPortalButtonSelected;

            Portal p = new Portal();

            int i = 0;
            foreach (TextButton2D button2 in mPortalButtonList)
            {
                if (button2 == mPortalButtonSelected)
                {
                    p.Set("Portal" + i);
                    // Update offers Set Portal only up to the first empty slot, so Portals
                    // holds exactly i entries here when the portal is appended.
                    if (i < Game1.Instance.Terrain.Portals.Count)
                    {
                        Game1.Instance.Terrain.Portals[i] = p;
                    }
                    else
                    {
                        Game1.Instance.Terrain.Portals.Add(p);
                    }
                }

                i++;
            }

            // Reset rebuilds the labels and clears the selection. The button saved at the start is
            // then selected again, so the new portal's preview shows and Jump is enabled.
            Reset();

            SelectPortal(button);
        }

        /// <summary>
        /// All three slot buttons share this handler, and the sender identifies which one was
        /// clicked.
        /// </summary>
        void mPortalButton_Clicked(object sender, EventArgs e)
        {
            TextButton2D button = (TextButton2D)sender;
            this.SelectPortal(button);
        }

        /// <summary>
        /// Always starts from the empty state: no texture, the placeholder tile, and Jump detached
        /// and dimmed. Every slot is dimmed as well. The selected slot is then raised to full
        /// alpha, and if Portals has an entry at its index, that portal's mScreenShot becomes the
        /// whole preview (1×1 tiles, white tint) and Jump is reattached. Detaching before attaching
        /// keeps Jump at one handler however often this runs.
        /// </summary>
        void SelectPortal(TextButton2D portalButtonToSelect)
        {
            mPortalButtonSelected = portalButtonToSelect;
            int i = 0;

            mPortalPreviewTexture = null;
            mPortalPreview.BillboardTexture = null;
            mPortalPreview.DiffuseColor = ColorExt.BurlyWood;
            mPortalPreview.TilesX = 16;
            mPortalPreview.TilesY = 16;
            mPortalPreview.ActiveTileX = 0;
            mPortalPreview.ActiveTileY = 4;

            mJump.Clicked -= mJump_Clicked;
            mJump.Alpha = mInactiveAlpha;

            foreach (TextButton2D button in mPortalButtonList)
            {
                button.Alpha = mInactiveAlpha;

                if (button == mPortalButtonSelected)
                {
                    button.Alpha = 1.0f; // selected button is active, all others are inactive
                    if (i < Game1.Instance.Terrain.Portals.Count)
                    {
                        Portal portal = Game1.Instance.Terrain.Portals[i];
                        this.mPortalPreviewTexture = portal.mScreenShot;
                        mPortalPreview.BillboardTexture = mPortalPreviewTexture;
                        mPortalPreview.DiffuseColor = ColorExt.White;
                        mPortalPreview.TilesX = 1;
                        mPortalPreview.TilesY = 1;
                        mPortalPreview.ActiveTileX = 0;
                        mPortalPreview.ActiveTileY = 0;

                        mJump.Clicked += mJump_Clicked;
                        mJump.Alpha = 1.0f;
                    }
                }

                i++;
            }
        }

        /// <summary>
        /// Labels slot i with Portals[i].mName, or leaves it blank once i reaches Portals.Count.
        /// With two portals, for example, the third slot is blank. Ends by clearing the selection.
        /// </summary>
        public void Reset()
        {
            int i = 0;
            foreach (TextButton2D button in mPortalButtonList)
            {
                button.Text = string.Empty;
                if (i < Game1.Instance.Terrain.Portals.Count)
                {
                    Portal p = Game1.Instance.Terrain.Portals[i];
                    string portalName = Game1.Instance.Terrain.Portals[i].mName;
                    button.Text = portalName;
                }

                i++;
            }

            SelectPortal(null);
        }
        #endregion

        #region Update Draw

        /// <summary>
        /// Set Portal is detached and then reattached every frame, so it holds at most one handler
        /// and is clickable only while a slot is selected that is set or the first empty one, so
        /// that slot and portal indices stay equal.
        /// </summary>
        public override void Update(float msec)
        {
            float inactive = mInactiveAlpha;

            mSetPortal.Alpha = inactive;
            mSetPortal.Clicked -= mSetPortal_Clicked;

            // The bound is <= Portals.Count, so the first empty slot also qualifies. With one
            // portal, slot 0 (replace) and slot 1 (append) enable Set Portal, while slot 2 stays
            // dimmed.
            if (mPortalButtonSelected != null && mPortalButtonList.IndexOf(mPortalButtonSelected) <= Game1.Instance.Terrain.Portals.Count)
            {
                mSetPortal.Alpha = 1.0f;
                mSetPortal.Clicked += mSetPortal_Clicked;
            }
        }

        public override void Draw()
        {
            // The panel alpha is forced to full on every draw.
            mBackground.Alpha = 1.0f;
            mBackground.Draw();
            mPortalPreviewBackground.Draw();

            // Without a screenshot only the preview frame is drawn, so empty slots show an empty
            // frame.
            if (mPortalPreviewTexture != null)
            {
                mPortalPreview.Draw();
            }

            InputSimplifier.DrawStringInternal(LocalizedResources.Instance.GetString("PORTALMENU"), new Vector3(0.5f, 0.125f * mSafeRatioY, 0.0f), 1, mTextSize * 2.0f * Game1.MainToLargeFontRatio, InputSimplifier.Instance.MainStyle, ColorExt.White);

            // draw the buttons
            foreach (MenuButton2D mb in mScreenObjects)
            {
                mb.Draw();
            }

            ShowSelected();
        }

        #endregion

        #region Input
        /// <summary>
        /// A P key press leaves through Back, and key releases are ignored.
        /// </summary>
        internal override void OnKeyChanged(KeyCode key, bool pressed)
        {
            if ((key == KeyCode.P) && pressed)
            {
                this.Back();
            }
        }

        /// <summary>
        /// Unpauses the game before base.Back, then switches input handling back to game mode.
        /// </summary>
        internal override void Back()
        {
            Game1.Instance.Paused = false;
            base.Back();
            InputSimplifier.Instance.InputStyle = InputSimplifier.InputMode.Game;
        }
        #endregion


        #region Data
        Object2D mBackground;
        float mRatio;

        /// <summary>
        /// Screenshot of the selected portal. It is null whenever the selected slot is empty or
        /// nothing is selected, which hides the preview in Draw.
        /// </summary>
        Texture2D mPortalPreviewTexture;
        Object2D mPortalPreviewBackground;
        Object2D mPortalPreview;

        TextButton2D mPortalButton1;
        TextButton2D mPortalButton2;
        TextButton2D mPortalButton3;
        /// <summary>
        /// The selected slot button, or null. Its position in mPortalButtonList is the portal
        /// index.
        /// </summary>
        TextButton2D mPortalButtonSelected;

        TextButton2D mJump;
        TextButton2D mSetPortal;

        List<TextButton2D> mPortalButtonList;

        /// <summary>
        /// The portal chosen by the Jump click, kept until the fade handler activates it.
        /// </summary>
        Portal portalSelected = null;

        float mButtonSize = 0.04f;
        float mTextSize = 1.25f;
        /// <summary>
        /// Alpha for dimmed, non-clickable buttons. Active buttons use 1.0.
        /// </summary>
        float mInactiveAlpha = 0.5f;
        #endregion
    }
}
