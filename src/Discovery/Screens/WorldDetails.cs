/*
 * Shows the details of one world (name, seed, terrain type, environment mode and played time) and
 * starts, creates or renames it. The constructor builds a fixed layout of label and value buttons,
 * the World setter fills the values from a Terrain, and CurrMode decides which fields and buttons
 * can be used. Play stores a file name in `file` and hooks a one-shot transition handler; once the
 * fade reaches Black, that handler loads or creates the world and shows the game. In EditPlay mode
 * the caller must set SelectIndex, and World must be set before any click, because Play, Apply and
 * the cycling buttons read mWorld and the parent's file names.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.IO.IsolatedStorage;
using Ionic.Zip;
using SollaRio;
using ScreenSystem;
using Discovery;

namespace Discovery.Screens
{
    public class WorldDetails : BaseScreen
    {
        /// <summary>
        /// Used only for its mWorldFileNames list, indexed by mSelectIndex to find the selected
        /// world's file.
        /// </summary>
        private WorldMenu mParentMenu;

        /// <summary>
        /// Drawn and repositioned on its own, outside mScreenObjects.
        /// </summary>
        private Object2D mBackground;
        private MenuButton2D mCloseButton;

        private float mRatio;
        /// <summary>
        /// This and mWorldPreview are repositioned with the background but are not in
        /// mScreenObjects.
        /// </summary>
        private Object2D mWorldPreviewBackground;
        private Object2D mWorldPreview;

        private TextButton2D mWorldNameLabel;
        private TextButton2D mWorldSeedLabel;
        private TextButton2D mTerrainTypeLabel;
        private TextButton2D mAnimalsEnabledLabel;
        private TextButton2D mWorldTimeLabel;

        private TextButton2D mWorldName;
        private TextButton2D mWorldSeed;
        private TextButton2D mTerrainType;
        private TextButton2D mAnimalsEnabled;
        private TextButton2D mWorldTime;

        private TextButton2D mPlay;
        private TextButton2D mApply;
        private TextButton2D mUpload;
        private TextButton2D mDebugUpload;

        /// <summary>
        /// In EditPlay this holds the selected world. In NewWorld it holds the settings that are
        /// copied onto the new terrain: generation type and environment mode are cycled on this
        /// object.
        /// </summary>
        private Terrain mWorld;

        private SamplerState mSamplerState;

        private float mButtonSize = 0.04f;
        /// <summary>
        /// -1 means no world is selected; mApply_Clicked returns early on it.
        /// </summary>
        private int mSelectIndex = -1;
        private float mTextSize = 1.25f;
        /// <summary>
        /// Set by mPlay_Clicked and read by the transition handlers once the fade reaches Black. It
        /// holds either an entry of the parent's file names or a generated base name such as
        /// "World2".
        /// </summary>
        private string file = string.Empty;

        public enum WorldDetailsMode
        {
            EditPlay,
            NewWorld,
        }

        private WorldDetailsMode mCurrMode;

        /// <summary>
        /// Cleared by EnterScreen and set true by either transition handler when the fade reaches
        /// Black.
        /// </summary>
        public bool LevelInitialized = false;

        public WorldDetails(WorldMenu parentMenu, UnityEngine.Texture guiTex)
        {
            mParentMenu = parentMenu;
            // Text size follows the base screen's vertical safe-area ratio, so labels and buttons
            // scale with it.
            mTextSize = 1.25f * mSafeRatioY;

            mRatio = (float)UnityEngine.Screen.width / (float)UnityEngine.Screen.height;
            mScreenObjects = new List<ScreenObject2D>();
            mBackground = new Object2D(0.5f, 0.5f, 0.0f, guiTex);
            mBackground.Position = new UnityEngine.Vector3(0.5f, 0.5f, 0.0f);
            mBackground.DiffuseColor = UnityEngine.ColorExt.BurlyWood;

            mBackground.TilesX = 2;
            mBackground.TilesY = 2;
            mBackground.ActiveTileX = 1;
            mBackground.ActiveTileY = 0;
            mBackground.Alpha = 0.75f;

            // The preview frame sits at the same position as mWorldPreview but is slightly larger
            // (0.22 by 0.21 against 0.2 by 0.19), which leaves a border around the preview.
            mWorldPreviewBackground = new Object2D(0.22f, 0.21f, 0.0f, guiTex);
            mWorldPreviewBackground.Position = new UnityEngine.Vector3(0.275f, 0.27f, 0.0f);
            mWorldPreviewBackground.DiffuseColor = UnityEngine.ColorExt.BurlyWood;

            mWorldPreviewBackground.TilesX = 2;
            mWorldPreviewBackground.TilesY = 2;
            mWorldPreviewBackground.ActiveTileX = 1;
            mWorldPreviewBackground.ActiveTileY = 0;

            mWorldPreview = new Object2D(0.2f, 0.19f, 0.0f, guiTex);
            mWorldPreview.Position = new UnityEngine.Vector3(0.275f, 0.27f, 0.0f);

            mWorldPreview.Width = 0.2f;
            mWorldPreview.Height = 0.19f;
            mWorldPreview.DiffuseColor = UnityEngine.ColorExt.BurlyWood;

            mWorldPreview.TilesX = 16;
            mWorldPreview.TilesY = 16;
            mWorldPreview.ActiveTileX = 0;
            mWorldPreview.ActiveTileY = 4;

            float width = 0.4f;
            float height = 0.125f;

            mScreenObjects.Clear();

            // Rows go down from y 0.75 in steps of 0.1: name 0.75, seed 0.65, terrain 0.55,
            // environment 0.45, time 0.35. Each row has a right-aligned label at x 0.475 and a
            // value button at x 0.725.
            UnityEngine.Vector3 pos = new UnityEngine.Vector3(0.5f, 0.75f, 0.0f);
            pos.x = 0.475f;
            //-----Text Fields-----
            mWorldNameLabel = new TextButton2D(width * mBackground.Width, height * 0.4f, 0.0f, guiTex);
            mWorldNameLabel.Size = mTextSize;
            mWorldNameLabel.Text = LocalizedResources.Instance.GetString("WorldName");
            mWorldNameLabel.Allign = (int)BaseScreen.TextAllign.Right;
            mWorldNameLabel.ActiveTileX = 0;
            mWorldNameLabel.ActiveTileY = 4;
            mWorldNameLabel.Position = pos;
            mWorldNameLabel.FeedBack = false;
            mWorldNameLabel.ShowBackground = false;
            mScreenObjects.Add(mWorldNameLabel);

            //-----Text Fields-----
            pos.x = 0.725f;
            mWorldName = new TextButton2D(width * mBackground.Width, height * 0.4f, 0.0f, guiTex);
            mWorldName.Size = mTextSize;
            mWorldName.ActiveTileX = 0;
            mWorldName.ActiveTileY = 4;
            mWorldName.Position = pos;
            mScreenObjects.Add(mWorldName);
            //-----

            //-----Text Fields-----
            pos.y -= 0.1f;
            pos.x = 0.475f;
            mWorldSeedLabel = new TextButton2D(width * mBackground.Width, height * 0.4f, 0.0f, guiTex);
            mWorldSeedLabel.Size = mTextSize;
            mWorldSeedLabel.Text = LocalizedResources.Instance.GetString("Seed");
            mWorldSeedLabel.Allign = (int)BaseScreen.TextAllign.Right;
            mWorldSeedLabel.ActiveTileX = 0;
            mWorldSeedLabel.ActiveTileY = 4;
            mWorldSeedLabel.Position = pos;
            mWorldSeedLabel.FeedBack = false;
            mWorldSeedLabel.ShowBackground = false;
            mScreenObjects.Add(mWorldSeedLabel);

            //-----Text Fields-----
            pos.x = 0.725f;
            mWorldSeed = new TextButton2D(width * mBackground.Width, height * 0.4f, 0.0f, guiTex);
            mWorldSeed.Size = mTextSize;
            mWorldSeed.ActiveTileX = 0;
            mWorldSeed.ActiveTileY = 4;
            mWorldSeed.Position = pos;
            mScreenObjects.Add(mWorldSeed);
            //-----

            //-----Text Fields-----
            pos.y -= 0.1f;
            pos.x = 0.475f;
            mTerrainTypeLabel = new TextButton2D(width * mBackground.Width, height * 0.4f, 0.0f, guiTex);
            mTerrainTypeLabel.Size = mTextSize;
            mTerrainTypeLabel.Text = LocalizedResources.Instance.GetString("TerrainType");
            mTerrainTypeLabel.Allign = (int)BaseScreen.TextAllign.Right;
            mTerrainTypeLabel.ActiveTileX = 0;
            mTerrainTypeLabel.ActiveTileY = 4;
            mTerrainTypeLabel.Position = pos;
            mTerrainTypeLabel.FeedBack = false;
            mTerrainTypeLabel.ShowBackground = false;
            mScreenObjects.Add(mTerrainTypeLabel);

            pos.x = 0.725f;
            mTerrainType = new TextButton2D(width * mBackground.Width, height * 0.4f, 0.0f, guiTex);
            mTerrainType.Size = mTextSize;
            mTerrainType.ActiveTileX = 0;
            mTerrainType.ActiveTileY = 4;
            mTerrainType.Position = pos; ;
            mScreenObjects.Add(mTerrainType);
            //-----

            pos.y -= 0.1f;
            pos.x = 0.475f;
            mAnimalsEnabledLabel = new TextButton2D(width * mBackground.Width, height * 0.4f, 0.0f, guiTex);
            mAnimalsEnabledLabel.Size = mTextSize;
            mAnimalsEnabledLabel.Text = LocalizedResources.Instance.GetString("EnvironmentMode");
            mAnimalsEnabledLabel.Allign = (int)BaseScreen.TextAllign.Right;
            mAnimalsEnabledLabel.ActiveTileX = 0;
            mAnimalsEnabledLabel.ActiveTileY = 4;
            mAnimalsEnabledLabel.Position = pos;
            mAnimalsEnabledLabel.FeedBack = false;
            mAnimalsEnabledLabel.ShowBackground = false;
            mScreenObjects.Add(mAnimalsEnabledLabel);

            pos.x = 0.725f;
            mAnimalsEnabled = new TextButton2D(width * mBackground.Width, height * 0.4f, 0.0f, guiTex);
            mAnimalsEnabled.Size = mTextSize;
            mAnimalsEnabled.ActiveTileX = 0;
            mAnimalsEnabled.ActiveTileY = 4;
            mAnimalsEnabled.Position = pos; ;
            mScreenObjects.Add(mAnimalsEnabled);
            //-----

            //-----Text Fields-----
            pos.y -= 0.1f;
            pos.x = 0.475f;
            mWorldTimeLabel = new TextButton2D(width * mBackground.Width, height * 0.4f, 0.0f, guiTex);
            mWorldTimeLabel.Size = mTextSize;
            mWorldTimeLabel.Text = LocalizedResources.Instance.GetString("PlayedTime");
            mWorldTimeLabel.Allign = (int)BaseScreen.TextAllign.Right;
            mWorldTimeLabel.ActiveTileX = 0;
            mWorldTimeLabel.ActiveTileY = 4;
            mWorldTimeLabel.Position = pos;
            mWorldTimeLabel.FeedBack = false;
            mWorldTimeLabel.ShowBackground = false;
            mScreenObjects.Add(mWorldTimeLabel);

            //-----Text Fields-----
            pos.x = 0.725f;
            mWorldTime = new TextButton2D(width * mBackground.Width, height * 0.4f, 0.0f, guiTex);
            mWorldTime.Size = mTextSize;
            mWorldTime.ActiveTileX = 0;
            mWorldTime.ActiveTileY = 4;
            mWorldTime.Position = pos;
            mScreenObjects.Add(mWorldTime);

            // After the last row y drops by 0.125 to 0.225, which places Apply (right) and Upload
            // (left). Debug Upload and Play then share y 0.125.
            pos.y -= 0.125f;
            pos.x = 0.725f;
            //-----

            //-----Buttons-----
            pos.x = 0.725f;
            mApply = new TextButton2D(width * mBackground.Width, height * 0.4f, 0.0f, guiTex);
            mApply.Text = LocalizedResources.Instance.GetString("Apply");
            mApply.Size = mTextSize;
            mApply.ActiveTileX = 0;
            mApply.ActiveTileY = 4;
            mApply.Position = pos;
            mScreenObjects.Add(mApply);

            pos.x = 0.275f;
            // Upload gets no Clicked handler and is only added to mScreenObjects after Play.
            // Update hides it every frame.
            mUpload = new TextButton2D(width * mBackground.Width, height * 0.4f, 0.0f, guiTex);
            mUpload.Text = "Upload";
            mUpload.Size = mTextSize;
            mUpload.ActiveTileX = 0;
            mUpload.ActiveTileY = 4;
            mUpload.Position = pos;

            pos.y -= 0.1f;
            pos.x = 0.275f;
            mDebugUpload = new TextButton2D(width * mBackground.Width, height * 0.4f, 0.0f, guiTex);
            mDebugUpload.Text = "Debug Upload";
            mDebugUpload.Size = mTextSize;
            mDebugUpload.ActiveTileX = 0;
            mDebugUpload.ActiveTileY = 4;
            mDebugUpload.Position = pos;
            mDebugUpload.Clicked += new EventHandler(mDebugUpload_Clicked);
            mScreenObjects.Add(mDebugUpload);

            pos.x = 0.725f;
            mPlay = new TextButton2D(width * mBackground.Width, height * 0.4f, 0.0f, guiTex);
            mPlay.Text = LocalizedResources.Instance.GetString("PlayWorld"); ;
            mPlay.Size = mTextSize;
            mPlay.ActiveTileX = 0;
            mPlay.ActiveTileY = 4;
            mPlay.Position = pos;
            mScreenObjects.Add(mPlay);
            //-----

            mWorldName.Clicked += new EventHandler(mWorldDetail_Clicked);
            mTerrainType.Clicked += new EventHandler(mWorldDetail_Clicked);
            mWorldSeed.Clicked += new EventHandler(mWorldDetail_Clicked);
            mAnimalsEnabled.Clicked += new EventHandler(mWorldDetail_Clicked);

            mPlay.Clicked += new EventHandler(mPlay_Clicked);
            mApply.Clicked += new EventHandler(mApply_Clicked);
            // Objects are drawn in list order, so Upload is drawn after Play.
            mScreenObjects.Add(mUpload);

            // The layout must be built before CurrMode is set, because the setter changes Enabled
            // and Alpha on these buttons.
            ConnectButtons();
            RepositionScreenObjectsSafe(true);

            CurrMode = WorldDetailsMode.EditPlay;
        }

        /// <summary>
        /// The setter copies the world's values into the value buttons. Assigning null only clears
        /// mWorld and leaves the old text on screen.
        /// </summary>
        public Terrain World
        {
            get { return mWorld; }
            set
            {
                mWorld = value;
                if (mWorld != null)
                {
                    mWorldName.Text = mWorld.mWorldName;
                    mWorldSeed.Text = mWorld.PerlinSeed.ToString();
                    mTerrainType.Text = mWorld.ChunkGenerationType.ToString();
                    mAnimalsEnabled.Text = mWorld.EnvironmentMode.ToString();
                    // MSec is cast to long and split with divisors 86400, 3600 and 60, with hours,
                    // minutes and seconds padded to two digits. For example, 90061 shows as "1
                    // Days 01:01:01" (with the localized word for Days).
                    long current = (long)mWorld.MSec;
                    long days = current / 86400;
                    long hours = current / 3600 % 24;
                    long min = current / 60 % 60;
                    long sec = current % 60;
                    string time = days.ToString() + " " + LocalizedResources.Instance.GetString("Days") + " " + hours.ToString("D2") + ":" + min.ToString("D2") + ":" + sec.ToString("D2") + string.Empty;
                    mWorldTime.Text = time;
                }
            }
        }

        public int SelectIndex
        {
            set { mSelectIndex = value; }
        }

        /// <summary>
        /// The setter first disables every field and button and sets the buttons to half alpha,
        /// then re-enables only what the new mode allows. No state from the previous mode carries
        /// over.
        /// </summary>
        public WorldDetailsMode CurrMode
        {
            get { return mCurrMode; }
            set
            {
                float soft = 0.5f;
                mPlay.Alpha = soft;
                mApply.Alpha = soft;
                mUpload.Alpha = soft;

                mWorldName.Enabled = false;
                mTerrainType.Enabled = false;
                mAnimalsEnabled.Enabled = false;
                mWorldSeed.Enabled = false;
                mPlay.Enabled = false;
                mApply.Enabled = false;
                mUpload.Enabled = false;

                mCurrMode = value;

                switch (mCurrMode)
                {
                    // In EditPlay only the name can be edited. Upload is enabled but keeps alpha
                    // 0.5 here; Update sets its alpha each frame.
                    case WorldDetailsMode.EditPlay:
                        {
                            mPlay.Text = LocalizedResources.Instance.GetString("PlayWorld");
                            mPlay.Alpha = 1.0f;
                            mApply.Alpha = 1.0f;
                            mWorldName.Enabled = true;
                            mPlay.Enabled = true;
                            mApply.Enabled = true;
                            mUpload.Enabled = true;
                            break;
                        }
                    // NewWorld unlocks seed, terrain type and environment mode as well. Apply and
                    // Upload become fully transparent and stay disabled, and Play is relabelled to
                    // create the world.
                    case WorldDetailsMode.NewWorld:
                        {
                            mPlay.Text = LocalizedResources.Instance.GetString("CreateWorld");
                            mPlay.Alpha = 1.0f;
                            mApply.Alpha = 0.0f;
                            mUpload.Alpha = 0.0f;
                            mWorldName.Enabled = true;
                            mTerrainType.Enabled = true;
                            mAnimalsEnabled.Enabled = true;
                            mWorldSeed.Enabled = true;
                            mPlay.Enabled = true;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// The base call handles the shared objects. The background and preview objects are not in
        /// mScreenObjects, so each is repositioned on its own.
        /// </summary>
        internal override void RepositionScreenObjectsSafe(bool resize)
        {
            base.RepositionScreenObjectsSafe(resize);

            RepositionScreenObjectSafe(mBackground, true);
            RepositionScreenObjectSafe(mWorldPreview, true);
            RepositionScreenObjectSafe(mWorldPreviewBackground, true);
        }

        /// <summary>
        /// Links the buttons into a vertical navigation ring: name, terrain type, environment,
        /// Apply, Play, then back to name. Seed, time and the upload buttons are not part of the
        /// ring.
        /// </summary>
        private void ConnectButtons()
        {
            mWorldName.Bottom = mTerrainType;
            mTerrainType.Top = mWorldName;

            mTerrainType.Bottom = mAnimalsEnabled;
            mAnimalsEnabled.Top = mTerrainType;

            mAnimalsEnabled.Bottom = mApply;
            mApply.Top = mAnimalsEnabled;

            mApply.Bottom = mPlay;
            mPlay.Top = mApply;

            mPlay.Bottom = mWorldName;
            mWorldName.Top = mPlay;



            if (InputSimplifier.Instance.IsGamePadSupported)
            {
                mSelectedObject = mPlay;
            }
        }

        /// <summary>
        /// Called on each entry so that LevelInitialized starts false and selection starts on Play.
        /// </summary>
        internal void EnterScreen()
        {
            LevelInitialized = false;
            mSelectedObject = mPlay;
        }

        /// <summary>
        /// Returns false and shows a message box when the app is a trial or lite build and the
        /// world uses EM_Animals. In every other case it returns true, so creation goes ahead.
        /// Needs mWorld to be set.
        /// </summary>
        private bool CheckWorldSettings()
        {
            if (AppSettings.Instance.IsTrial || AppSettings.Instance.IsLite)
            {
                if (mWorld.EnvironmentMode == Terrain.EnvironmentBehaviorMode.EM_Animals)
                {
                    Game1.Instance.MessageBox.Caption = LocalizedResources.Instance.GetString("NotAvailable");
                    // Each localized sentence goes through InsertNewlines with width 32, so the
                    // long texts are wrapped inside the message box.
                    Game1.Instance.MessageBox.Text = LocalizedResources.Instance.GetString("EnvironmentMode") + " (" + mWorld.EnvironmentMode.ToString() + ") \n" + LocalizedResources.Instance.InsertNewlines(LocalizedResources.Instance.GetString("OnlyInFullVersion"), 32) + ".\n" + LocalizedResources.Instance.InsertNewlines(LocalizedResources.Instance.GetString("LiteInfo"), 32) + "!";
                    Game1.Instance.MessageBox.Show(false);
                    return false;
                }
            }
            return true;
        }

        void mPlay_Clicked(object sender, EventArgs e)
        {
            switch (mCurrMode)
            {
                case WorldDetailsMode.EditPlay:
                    {
                        // Requires mSelectIndex to be a valid index into the parent's file names;
                        // Play does not check for -1 here.
                        file = mParentMenu.mWorldFileNames[mSelectIndex];
                        // The handler is attached before MakeTransition and detaches itself once
                        // the screen reaches Black. It is removed first, so a second click before
                        // then does not attach it twice and initialise the world twice.
                        InputSimplifier.Instance.TransitionStateChanged -= TransitionToGameHandler_ExistingWorld;
                        InputSimplifier.Instance.TransitionStateChanged += new EventHandler<TransitionStateChangedEventArgs>(TransitionToGameHandler_ExistingWorld);
                        InputSimplifier.Instance.MakeTransition(1.0f);
                        break;
                    }
                case WorldDetailsMode.NewWorld:
                    {
                        if (!CheckWorldSettings())
                            return;

                        // Finds the first free name by counting up. For example, if World0.dcdi
                        // and World1.dcdi exist, file becomes "World2", stored without the
                        // extension.
                        int counter = 0;
                        while (File.Exists(ApplicationStorage.WorldDataPath + "World" + counter + ".dcdi"))
                        {
                            counter++;
                        }
                        file = "World" + counter;
                        // Detached before attaching, as in the EditPlay case, so repeated clicks
                        // leave exactly one handler.
                        InputSimplifier.Instance.TransitionStateChanged -= TransitionToGameHandler_NewWorld;
                        InputSimplifier.Instance.TransitionStateChanged += new EventHandler<TransitionStateChangedEventArgs>(TransitionToGameHandler_NewWorld);
                        InputSimplifier.Instance.MakeTransition(1.0f);
                        break;
                    }
            }
        }

        /// <summary>
        /// Acts only when the fade reaches Black, so the world switch happens while the screen is
        /// dark. It closes the current terrain, loads `file` with seed 0, syncs game state from the
        /// terrain and then detaches itself.
        /// </summary>
        private void TransitionToGameHandler_ExistingWorld(object sender, TransitionStateChangedEventArgs e)
        {
            if (e.NewState == TransitionState.Black)
            {
                LevelInitialized = true;
                Game1.Instance.Terrain.Close(false);
                Game1.Instance.Terrain.InitWorld(file, 0);
                Game1.Instance.SyncFromTerrain();

                Game1.Instance.ShowGame();
                InputSimplifier.Instance.TransitionStateChanged -= TransitionToGameHandler_ExistingWorld;
            }
        }

        /// <summary>
        /// The order matters. The current terrain is closed and the new one initialised with the
        /// parsed seed first, and only then are the name and the two generation settings from
        /// mWorld written onto it. After that, game state is synced from the terrain, the default
        /// material slots are reset, the result is synced back to the terrain, and a snapshot is
        /// saved before the game is shown.
        /// </summary>
        private void TransitionToGameHandler_NewWorld(object sender, TransitionStateChangedEventArgs e)
        {
            if (e.NewState == TransitionState.Black)
            {
                LevelInitialized = true;
                int seed = 0;

                // The player starts at the origin with no rotation, instead of keeping the pose it
                // had in the previous world.
                Game1.Instance.mPlayer.transform.position = UnityEngine.Vector3.zero;
                Game1.Instance.mPlayer.transform.rotation = UnityEngine.Quaternion.identity;

                // If parsing fails, seed stays 0. vk_ClosedWorldSeed only ever stores digits or
                // "0".
                int.TryParse(mWorldSeed.Text, out seed);

                Game1.Instance.Terrain.Close(false);
                Game1.Instance.Terrain.InitWorld(file, seed);
                Game1.Instance.Terrain.mWorldName = mWorldName.Text;
                Game1.Instance.Terrain.ChunkGenerationType = mWorld.ChunkGenerationType;
                Game1.Instance.Terrain.EnvironmentMode = mWorld.EnvironmentMode;
                Game1.Instance.SyncFromTerrain();
                Game1.Instance.MainHUD.ReInitDefaultMaterialSlots();
                Game1.Instance.SyncToTerrain();
                Game1.Instance.Terrain.SaveSnapShot();

                Game1.Instance.ShowGame(true);
                InputSimplifier.Instance.TransitionStateChanged -= TransitionToGameHandler_NewWorld;
            }
        }

        bool mUploading = false;
        /// <summary>
        /// Clears the overlay text, lifts the screen pop and input blocks, and pops the current
        /// screen. It ignores result and fileid.
        /// </summary>
        private void UploadFinishedHandler(int result, int fileid)
        {
            mUploading = false;
            InputSimplifier.Instance.OverlayText.Text = null;
            InputSimplifier.Instance.BlockScreenPop = false;
            InputSimplifier.Instance.BlockScreenInput = false;
            InputSimplifier.Instance.PopCurrent();
        }

        void mUpload_Clicked(object sender, EventArgs e)
        {
            UnityEngine.Debug.LogError("NotFinished");
        }

        private void UploadSelectedWorldToSlot(int slot)
        {
        }

        private void UploadSelectedWorldDebug()
        {
        }

        /// <summary>
        /// The screen is left only after a successful apply. The parent menu is reset first so that
        /// it shows the renamed world.
        /// </summary>
        void mApply_Clicked(object sender, EventArgs e)
        {
            if (mSelectIndex == -1)
                return;
            // On failure the message box stays open over this screen.
            if (!ApplyWorldDetails())
                return;
            Game1.Instance.worldMenu.Reset();
            InputSimplifier.Instance.PopCurrent();
        }

        /// <summary>
        /// Detaches itself so that the handler runs only for the one message box it was attached
        /// to.
        /// </summary>
        void mb_Closed(object sender, EventArgs<bool> e)
        {
            var msgBox = Game1.Instance.MessageBox;
            msgBox.Closed -= mb_Closed;
        }

        /// <summary>
        /// Returns true without touching any file when the name is unchanged. Otherwise it opens
        /// the world's .dcdi file by swapping the selected file's extension, then loads the project
        /// data, sets the new name and saves, and closes the stream and clears it from mWorld. If
        /// the file cannot be opened it returns false and asks, through the message box, whether to
        /// send a debug upload.
        /// </summary>
        private bool ApplyWorldDetails()
        {
            if (mWorld.mWorldName == mWorldName.Text)
                return true;

            string worldName = Path.GetFileNameWithoutExtension(mParentMenu.mWorldFileNames[mSelectIndex]);
            Stream worldDictionaryFileStream = ApplicationStorage.GetFile(ApplicationStorage.WorldDataPath + worldName + ".dcdi", FileMode.Open, FileAccess.ReadWrite);
            if(worldDictionaryFileStream != null)
            {
                mWorld.WorldDictionaryFileStream = worldDictionaryFileStream;
                mWorld.LoadProjectData();
                mWorld.mWorldName = mWorldName.Text;
                mWorld.SaveProjectData(false);
                worldDictionaryFileStream.Close();
                mWorld.WorldDictionaryFileStream = null;
            }

            if (worldDictionaryFileStream == null)
            {
                // mb_DebugUpload removes itself when the box closes, so this subscription lasts
                // for one closing only.
                Game1.Instance.MessageBox.Closed += new EventHandler<EventArgs<bool>>(mb_DebugUpload);
                Game1.Instance.MessageBox.Caption = "Failure!";
                Game1.Instance.MessageBox.Text = "Couldn't save world!\nWould you like to send\nthis world to developer\nfor debugging?\n";
                Game1.Instance.MessageBox.Show(true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// e.Value carries the user's answer; the debug upload runs only when it is true.
        /// </summary>
        void mb_DebugUpload(object sender, EventArgs<bool> e)
        {
            Game1.Instance.MessageBox.Closed -= mb_DebugUpload;
            if (e.Value)
            {
                UploadSelectedWorldDebug();
            }
        }

        void mDebugUpload_Clicked(object sender, EventArgs e)
        {
            UploadSelectedWorldDebug();
        }

        /// <summary>
        /// A world with no creator (-1) is first run through ApplyWorldDetails while the user has
        /// an account ID. Upload is allowed when the IDs match or any permission bit in mask 14 (2,
        /// 4 or 8) is set. For example, permission 1 gives 1 &amp; 14 = 0, so a non-creator is
        /// refused.
        /// </summary>
        private bool CheckPermission()
        {
            if (mWorld.CreatorAccountID == -1 && Game1.Instance.mConnectionManager.AccountID != -1)
                ApplyWorldDetails();

            bool DebugMode = ((int)Game1.Instance.mConnectionManager.UserPerm & 14) > 0;

            if (mWorld.CreatorAccountID != Game1.Instance.mConnectionManager.AccountID && !DebugMode)
            {
                // mb_Closed removes itself, so this subscription also lasts for one closing only.
                Game1.Instance.MessageBox.Closed += mb_Closed;
                Game1.Instance.MessageBox.Caption = "Sorry!";
                Game1.Instance.MessageBox.Text = "You( " + Game1.Instance.mConnectionManager.AccountID + " ) are not the creator( " + mWorld.CreatorAccountID + " )\nof this world.\nSo you cannot\nupload this world.\n";
                Game1.Instance.MessageBox.Show();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Name and seed open the shared virtual keyboard, and the result is read back in the
        /// matching Closed handler. The name keyboard is prefilled and allows 16 characters; the
        /// seed keyboard is numeric, starts empty and allows 6 digits. Terrain type and environment
        /// mode cycle through their enum values on mWorld.
        /// </summary>
        void mWorldDetail_Clicked(object sender, EventArgs e)
        {
            var obj = (TextButton2D)sender;
            if (obj == mWorldName)
            {
                VirtualKeyboard vk = Game1.Instance.Keyboard;
                vk.IsNumeric = false;
                vk.Input = mWorldName.Text;
                vk.MaxLength = 16;
                vk.Closed += new EventHandler(vk_ClosedWorldName);
                InputSimplifier.Instance.PushScreen(vk);
            }
            if (obj == mWorldSeed)
            {
                VirtualKeyboard vk = Game1.Instance.Keyboard;
                vk.IsNumeric = true;
                vk.Input = string.Empty;
                vk.MaxLength = 6;
                vk.Closed += new EventHandler(vk_ClosedWorldSeed);
                InputSimplifier.Instance.PushScreen(vk);
            }
            if (obj == mTerrainType)
            {
                // Moves the value up by one and wraps it to TG_Basic once it equals the member
                // count reported by Utilities.GetEnumCount. For example, with three members, the
                // third value moves to 3, which wraps.
                mWorld.ChunkGenerationType += 1;
                int enumCount = Utilities.GetEnumCount(typeof(Terrain.TerrainGenerationType));
                if (mWorld.ChunkGenerationType == (Terrain.TerrainGenerationType)enumCount)
                    mWorld.ChunkGenerationType = Terrain.TerrainGenerationType.TG_Basic;

                ((TextButton2D)sender).Text = mWorld.ChunkGenerationType.ToString();
            }
            if (obj == mAnimalsEnabled)
            {
                // Cycles the same way, wrapping to EM_Static when the value reaches the member
                // count.
                mWorld.EnvironmentMode += 1;
                int enumCount = Utilities.GetEnumCount(typeof(Terrain.EnvironmentBehaviorMode));
                if (mWorld.EnvironmentMode == (Terrain.EnvironmentBehaviorMode)enumCount)
                    mWorld.EnvironmentMode = Terrain.EnvironmentBehaviorMode.EM_Static;

                ((TextButton2D)sender).Text = mWorld.EnvironmentMode.ToString();
            }
        }

        /// <summary>
        /// Detaches first, because the keyboard is shared. An empty result is replaced with
        /// "Unnamed", so the name field is never blank.
        /// </summary>
        void vk_ClosedWorldName(object sender, EventArgs e)
        {
            VirtualKeyboard vk = Game1.Instance.Keyboard;
            vk.Closed -= vk_ClosedWorldName;
            mWorldName.Text = vk.Input;
            if (mWorldName.Text == string.Empty)
                mWorldName.Text = "Unnamed";
        }

        /// <summary>
        /// Parsing and calling ToString again normalises the input, so "007" becomes "7". Anything
        /// that does not parse, including empty input, becomes "0".
        /// </summary>
        void vk_ClosedWorldSeed(object sender, EventArgs e)
        {
            VirtualKeyboard vk = Game1.Instance.Keyboard;
            vk.Closed -= vk_ClosedWorldSeed;
            int result = 0;
            if (Int32.TryParse(vk.Input, out result))
            {
                mWorldSeed.Text = result.ToString();
            }
            else
                mWorldSeed.Text = "0";

        }

        /// <summary>
        /// msec is not used; the method only refreshes the visibility and alpha of the upload
        /// buttons.
        /// </summary>
        public override void Update(float msec)
        {
            float soft = 0.5f;
            mDebugUpload.Visible = false;
            mUpload.Visible = false;

            // Both upload buttons are hidden every frame, and only in EditPlay mode
            // mDebugUpload is made visible again, when permission bit 1 or 8 is set and no upload
            // is running.
            if (mCurrMode == WorldDetailsMode.EditPlay)
            {
                // Upload is half transparent while an upload is running and fully opaque
                // otherwise, though it stays hidden.
                mUpload.Alpha = soft;
                if (!mUploading)
                    mUpload.Alpha = 1.0f;
                if ((((int)Game1.Instance.mConnectionManager.UserPerm & 9) > 0) && !mUploading)
                    mDebugUpload.Visible = true;
            }
        }

        public override void Draw()
        {

            // The background is drawn first so that the title, the permission line and the buttons
            // appear on top of it.
            mBackground.Draw();

            // The title is drawn at twice the text size, scaled by the ratio between the main and
            // large fonts.
            InputSimplifier.DrawStringInternal(LocalizedResources.Instance.GetString("WORLDINFO"), new UnityEngine.Vector3(0.5f, 0.125f * mSafeRatioY, 0.0f), (int)TextAllign.Center, mTextSize * 2.0f * Game1.MainToLargeFontRatio, InputSimplifier.Instance.MainStyle, UnityEngine.ColorExt.White);

            // Any non-zero permission value adds a green status line that names each set bit. For
            // example, 9 gives "DebugUpload ;Admin ;".
            if ((int)Game1.Instance.mConnectionManager.UserPerm != 0)
            {
                int perm = (int)Game1.Instance.mConnectionManager.UserPerm;
                string permString = string.Empty;

                if ((perm & 1) == 1)
                    permString += "DebugUpload ;";

                if ((perm & 2) == 2)
                    permString += "UploadIgnore ;";

                if ((perm & 4) == 4)
                    permString += "UploadOverWriteCreator ;";

                if ((perm & 8) == 8)
                    permString += "Admin ;";

                InputSimplifier.DrawStringInternal("Advanced Mode ( " + (int)Game1.Instance.mConnectionManager.UserPerm + " ) = " + permString, new UnityEngine.Vector3(0.0f, 0.65f * mSafeRatioY, 0.0f), (int)TextAllign.Center, mTextSize * 0.5f, InputSimplifier.Instance.MainStyle, UnityEngine.ColorExt.GreenYellow);
            }

            // Every object in mScreenObjects is drawn as a MenuButton2D, in the order it was
            // added. The selection highlight is drawn afterwards, on top.
            foreach (MenuButton2D mo in mScreenObjects)
                mo.Draw();

            ShowSelected();


        }
    }
}
