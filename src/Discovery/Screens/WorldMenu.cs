/*
 * Builds a world-selection screen with a fixed number of slot buttons, each with a
 * load-from-backup icon and a save-to-backup icon, plus Play/Edit, New World, Delete and Online
 * Browser buttons. Reset scans the world data folder and converts older ".dic" worlds first. It
 * then fills each slot's text, file name and cached Terrain from the "WorldN.dcdi" files it finds.
 * Selecting a slot runs SelectWorld, which loads that world's thumbnail into the preview.
 * Play/Edit, New and Delete hand off to the WorldDetails or ConfirmDeletionMenu screen through
 * InputSimplifier. Backups are zip files under BackupPath; restoring one goes through the file
 * manager and a message box before the slot files are rewritten and Reset reloads everything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Discovery;
using SollaRio;
using Ionic.Zip;
using System.Xml.Serialization;
using Discovery.SpecialBlocks;
using StreamHelpers = Discovery.SollaRio.StreamHelpers;

namespace Discovery.Screens
{
    public class WorldMenu : ScreenSystem.BaseScreen
    {
        #region Fiels/Properties
        private Object2D mBackground;
        private ScreenSystem.MenuButton2D mCloseButton;

        float mButtonSize = 0.04f;

        /// <summary>
        /// Screen width over height. Icon heights are divided by it so the icons come out square on
        /// screen; at 1920x1080 the ratio is about 1.78 and a 0.04 height gives a width of about
        /// 0.0225.
        /// </summary>
        private float mRatio;

        /// <summary>
        /// Set only when the selected world has a stored thumbnail. Draw skips the preview image
        /// while this is null, so SelectWorld clears it before looking for a new one.
        /// </summary>
        private UnityEngine.Texture2D mWorldPreviewTexture;
        private Object2D mWorldPreviewBackground;
        private Object2D mWorldPreview;

        /// <summary>
        /// Number of slot rows built. Reset and UnusedSlots size their work from the button list
        /// built from this count, and mCachedWorlds holds one entry per slot.
        /// </summary>
        private int mWorldCount = 3;

        /// <summary>
        /// The slot button currently chosen, or null for none. Update enables Play/Edit and Delete
        /// only while this is set, and those handlers find the slot index by locating this button
        /// in mWorldButtonList.
        /// </summary>
        private TextButton2D mWorldButtonSelected;
        /// <summary>
        /// Both icon fields are reassigned on every pass of the constructor's slot loop, so
        /// afterwards they refer to the last slot's icons; the click handlers work from the sender
        /// instead.
        /// </summary>
        private TextButton2D mWorldButton_Load;
        private TextButton2D mWorldButton_Save;

        private TextButton2D mPlayEdit;
        private TextButton2D mNewWorld;
        private TextButton2D mDelete;
        private TextButton2D mOnlineBrowser;

        private float mTextSize = 1.25f;

        /// <summary>
        /// Slot buttons from top to bottom. A button's position in this list equals its integer Tag
        /// and its index into mWorldFileNames and mCachedWorlds.
        /// </summary>
        private List<TextButton2D> mWorldButtonList;

        /// <summary>
        /// Save icons in the same order as mWorldButtonList, so Reset can enable the icon at index
        /// j only when slot j has a world file.
        /// </summary>
        private List<TextButton2D> mSaveButtonList;

        /// <summary>
        /// One entry per slot, null while the slot is empty. After Reset, a slot whose file opened
        /// holds its name without extension, such as "World2", and callers append ".dcdi" or
        /// ".dcda".
        /// </summary>
        internal string[] mWorldFileNames;
        /// <summary>
        /// Worlds loaded by Reset, indexed by slot; null for empty slots and for files whose
        /// project data failed to load. Reset disposes the previous array's terrains before
        /// replacing it.
        /// </summary>
        internal Terrain[] mCachedWorlds;
        internal bool mForceBrowser;

        private ConfirmDeletionMenu mConfirmScreen;
        private WorldDetails mWorldDetails;
        private WorldBrowser mWorldBrowser;
        private SlotSelectorMenu mSlotSelector;

        private Microsoft.Xna.Framework.SamplerState mSamplerState;

        private string file = string.Empty;


        public ConfirmDeletionMenu ConfirmScreen
        {
            get
            {
                return mConfirmScreen;
            }
        }

        public WorldDetails WorldDetails
        {
            get
            {
                return mWorldDetails;
            }
        }

        public WorldBrowser WorldBrowserScreen
        {
            get
            {
                return mWorldBrowser;
            }
        }

        public SlotSelectorMenu SlotSelector
        {
            get
            {
                return mSlotSelector;
            }
        }
        #endregion

        #region Init
        public WorldMenu(UnityEngine.Texture guiTex)
        {
            // The base text size is scaled by the screen's safe-area factor once, at construction.
            mTextSize *= mSafeRatioY;

            mRatio = UnityEngine.Screen.width / (float)UnityEngine.Screen.height;

            mWorldDetails = new WorldDetails(this, guiTex);
            mWorldBrowser = new WorldBrowser(this, guiTex);
            mSlotSelector = new SlotSelectorMenu(guiTex);
            mConfirmScreen = new ConfirmDeletionMenu(guiTex);

            mWorldButtonList = new List<TextButton2D>();
            mSaveButtonList = new List<TextButton2D>();

            mScreenObjects = new List<ScreenSystem.ScreenObject2D>();

            // Background
            mBackground = new Object2D(0.5f, 0.5f, 0.0f, guiTex);
            mBackground.Position = new UnityEngine.Vector3(0.5f, 0.5f, 0.0f);
            mBackground.DiffuseColor = UnityEngine.ColorExt.BurlyWood;
            // The GUI texture is treated as a 2x2 atlas and tile (1,0) is drawn; the preview frame
            // uses the same tile.
            mBackground.TilesX = 2;
            mBackground.TilesY = 2;
            mBackground.ActiveTileX = 1;
            mBackground.ActiveTileY = 0;
            mBackground.Alpha = 0.75f;

            // Preview
            mWorldPreviewBackground = new Object2D(0.22f, 0.21f, 0.0f, guiTex);
            mWorldPreviewBackground.Position = new UnityEngine.Vector3(0.275f, 0.27f, 0.0f);
            mWorldPreviewBackground.DiffuseColor = UnityEngine.ColorExt.BurlyWood;
            mWorldPreviewBackground.TilesX = 2;
            mWorldPreviewBackground.TilesY = 2;
            mWorldPreviewBackground.ActiveTileX = 1;
            mWorldPreviewBackground.ActiveTileY = 0;

            // The preview sits at the same centre as its frame but is slightly smaller (0.2 x 0.19
            // inside 0.22 x 0.21), so the frame shows as a border around it.
            mWorldPreview = new Object2D(0.2f, 0.19f, 0.0f, guiTex);
            mWorldPreview.Position = new UnityEngine.Vector3(0.275f, 0.27f, 0.0f);
            mWorldPreview.Width = 0.2f;
            mWorldPreview.Height = 0.19f;
            mWorldPreview.DiffuseColor = UnityEngine.ColorExt.BurlyWood;
            // Until a thumbnail is found, the preview shows tile (0,4) of a 16x16 atlas.
            // SelectWorld restores exactly these settings whenever the selection changes.
            mWorldPreview.TilesX = 16;
            mWorldPreview.TilesY = 16;
            mWorldPreview.ActiveTileX = 0;
            mWorldPreview.ActiveTileY = 4;

            // Position/Size
            float mWidth = 0.75f * mBackground.Width;
            float slotTextSize = 1.0f * mSafeRatioY;

            mScreenObjects.Clear();
            mWorldButtonList.Clear();

            // World Buttons
            UnityEngine.Vector3 temp = new UnityEngine.Vector3(mWidth + 0.07f, 0.75f, 0.0f);
            // Builds one row per slot, starting at y 0.75 and stepping down 0.1 each time; with
            // three slots the rows sit at 0.75, 0.65 and 0.55.
            for (int i = 0; i < mWorldCount; i++)
            {
                TextButton2D WorldButton = new TextButton2D(mWidth, 0.05f, 0.0f, guiTex);
                WorldButton.Size = slotTextSize;
                WorldButton.ActiveTileX = 0;
                WorldButton.ActiveTileY = 4;
                WorldButton.Position = temp;
                // The integer Tag is the slot index that Reset, LoadDelegate and the save handler
                // use to reach mWorldFileNames and mCachedWorlds.
                WorldButton.Tag = i;
                mScreenObjects.Add(WorldButton);
                mWorldButtonList.Add(WorldButton);
                WorldButton.Clicked += new EventHandler(mWorldButton_Clicked);


                // Load World
                mWorldButton_Load = new TextButton2D(0.04f, 0.04f, 0.0f, guiTex);
                mWorldButton_Load.Size = slotTextSize;
                // Width derived from height and screen aspect so the icon keeps equal on-screen
                // sides whatever the resolution.
                mWorldButton_Load.Width = mWorldButton_Load.Height / mRatio;
                mWorldButton_Load.TilesX = 8;
                mWorldButton_Load.TilesY = 8;
                mWorldButton_Load.ActiveTileX = 5;
                mWorldButton_Load.ActiveTileY = 7;
                // The load icon sits to the right of its slot button, offset by the button width
                // plus 0.035.
                mWorldButton_Load.Position = WorldButton.Position + new UnityEngine.Vector3(mWidth + 0.035f, 0.0f, 0.0f);
                // Here the Tag holds the slot button rather than an index; the load and save
                // handlers cast it back to reach the slot.
                mWorldButton_Load.Tag = WorldButton;
                mScreenObjects.Add(mWorldButton_Load);
                mWorldButton_Load.Clicked += new EventHandler(mWorldButton_Load_Clicked);

                mWorldButton_Save = new TextButton2D(0.04f, 0.04f, 0.0f, guiTex);
                mWorldButton_Save.Size = slotTextSize;
                mWorldButton_Save.Width = mWorldButton_Save.Height / mRatio;
                mWorldButton_Save.TilesX = 8;
                mWorldButton_Save.TilesY = 8;
                mWorldButton_Save.ActiveTileX = 4;
                mWorldButton_Save.ActiveTileY = 7;
                // The save icon is placed right of the load icon, offset by both icon widths plus
                // a 0.005 gap.
                mWorldButton_Save.Position = mWorldButton_Load.Position + new UnityEngine.Vector3(mWorldButton_Load.Width + mWorldButton_Save.Width + 0.005f, 0.0f, 0.0f);
                mWorldButton_Save.Tag = WorldButton;
                mScreenObjects.Add(mWorldButton_Save);
                mSaveButtonList.Add(mWorldButton_Save);
                mWorldButton_Save.Clicked += new EventHandler(mWorldButton_Save_Clicked);

                temp.y -= 0.1f;
            }


            // After three slot rows, temp.y is 0.45; the extra 0.025 gap puts the action buttons
            // at x 0.725 and y 0.425, 0.325, 0.225 and 0.125.
            temp.y -= 0.025f;
            temp.x = 0.725f;
            float mButtonFactor = 0.4f;

            // Play
            mPlayEdit = new TextButton2D(mButtonFactor * mBackground.Width, 0.05f, 0.0f, guiTex);
            mPlayEdit.Text = LocalizedResources.Instance.GetString("PlayEditWorld");
            mPlayEdit.Size = mTextSize;
            mPlayEdit.ActiveTileX = 0;
            mPlayEdit.ActiveTileY = 4;
            mPlayEdit.Position = temp;
            mScreenObjects.Add(mPlayEdit);
            temp.y -= 0.1f;

            // New
            mNewWorld = new TextButton2D(mButtonFactor * mBackground.Width, 0.05f, 0.0f, guiTex);
            mNewWorld.Text = LocalizedResources.Instance.GetString("NewWorld");
            mNewWorld.Size = mTextSize;
            mNewWorld.ActiveTileX = 0;
            mNewWorld.ActiveTileY = 4;
            mNewWorld.Position = temp;
            mScreenObjects.Add(mNewWorld);
            temp.y -= 0.1f;

            // Delete
            mDelete = new TextButton2D(mButtonFactor * mBackground.Width, 0.05f, 0.0f, guiTex);
            mDelete.Text = LocalizedResources.Instance.GetString("DeleteWorld");
            mDelete.Size = mTextSize;
            mDelete.ActiveTileX = 0;
            mDelete.ActiveTileY = 4;
            mDelete.Position = temp;
            mScreenObjects.Add(mDelete);
            temp.y -= 0.1f;

            // Online Browser
            mOnlineBrowser = new TextButton2D(mButtonFactor * mBackground.Width, 0.05f, 0.0f, guiTex);
            mOnlineBrowser.Text = LocalizedResources.Instance.GetString("OnlineBrowser");
            mOnlineBrowser.Size = mTextSize;
            mOnlineBrowser.ActiveTileX = 0;
            mOnlineBrowser.ActiveTileY = 4;
            mOnlineBrowser.Position = temp;
            mOnlineBrowser.Clicked += new EventHandler(mOpenWorldBrowser_Clicked);
            temp.y -= 0.1f;



            mPlayEdit.Clicked += new EventHandler(mPlayEdit_Clicked);
            mNewWorld.Clicked += new EventHandler(mNewWorld_Clicked);
            mDelete.Clicked += new EventHandler(mDelete_Clicked);

            // A null selection dims every slot and shows the placeholder preview without reading
            // any file, since null matches no button.
            SelectWorld(null);

            // Must come after the action buttons exist, because the navigation ring links them.
            ConnectButtons();

            RepositionScreenObjectsSafe(true);
        }

        /// <summary>
        /// Besides the base screen objects, the background, preview and preview frame are
        /// repositioned here, because they are not in mScreenObjects.
        /// </summary>
        internal override void RepositionScreenObjectsSafe(bool resize)
        {
            base.RepositionScreenObjectsSafe(resize);
            RepositionScreenObjectSafe(mBackground, true);
            RepositionScreenObjectSafe(mWorldPreview, true);
            RepositionScreenObjectSafe(mWorldPreviewBackground, true);
        }

        /// <summary>
        /// Links Top/Bottom neighbours into a closed ring for gamepad navigation: with three slots,
        /// slot0, slot1, slot2, Play/Edit, New, Delete and back to slot0. The list needs at least
        /// one button, and after the loop i is the last slot's index.
        /// </summary>
        private void ConnectButtons()
        {
            int i;
            for (i = 0; i < mWorldButtonList.Count - 1; i++)
            {
                TextButton2D b = mWorldButtonList[i];
                mWorldButtonList[i].Bottom = mWorldButtonList[i + 1];
                mWorldButtonList[i + 1].Top = mWorldButtonList[i];
            }

            mWorldButtonList[i].Bottom = mPlayEdit;
            mPlayEdit.Top = mWorldButtonList[i];

            mPlayEdit.Bottom = mNewWorld;
            mNewWorld.Top = mPlayEdit;

            mNewWorld.Bottom = mDelete;
            mDelete.Top = mNewWorld;

            mDelete.Bottom = mWorldButtonList[0];
            mWorldButtonList[0].Top = mDelete;

            // With gamepad support, initial focus goes to the last slot button.
            if (InputSimplifier.Instance.IsGamePadSupported)
            {
                mSelectedObject = mWorldButtonList[i];
            }
        }
        #endregion

        #region ButtonClick Events


        /// <summary>
        /// Walks the slot list to find the selected button's index, then gives WorldDetails that
        /// slot's cached world and index in EditPlay mode. It pushes the screen before calling
        /// EnterScreen. With no selection, nothing happens.
        /// </summary>
        private void mPlayEdit_Clicked(object sender, EventArgs e)
        {
            int i = 0;
            foreach (TextButton2D WorldButton in mWorldButtonList)
            {
                if (WorldButton == mWorldButtonSelected)
                {
                    mConfirmScreen.WorldToDelete = mWorldFileNames[i];
                    // This can be null when the slot's file failed to load in Reset.
                    mWorldDetails.World = mCachedWorlds[i];
                    mWorldDetails.SelectIndex = i;
                    mWorldDetails.CurrMode = Discovery.Screens.WorldDetails.WorldDetailsMode.EditPlay;
                    InputSimplifier.Instance.PushScreen(mWorldDetails);
                    mWorldDetails.EnterScreen();

                    return;

                }

                i++;
            }
        }

        /// <summary>
        /// Starts WorldDetails in NewWorld mode on a fresh Terrain. Update enables this button only
        /// while UnusedSlots is above zero.
        /// </summary>
        internal void mNewWorld_Clicked(object sender, EventArgs e)
        {
            Terrain tempTerrain = new Terrain();
            mWorldDetails.CurrMode = Discovery.Screens.WorldDetails.WorldDetailsMode.NewWorld;
            mWorldDetails.World = tempTerrain;
            InputSimplifier.Instance.PushScreen(mWorldDetails);
            mWorldDetails.EnterScreen();
        }

        /// <summary>
        /// Finds the selected slot's index and hands its file name to the confirmation screen; the
        /// deletion itself happens there. The name shown is the cached world's name, or the file
        /// name when no Terrain was cached.
        /// </summary>
        private void mDelete_Clicked(object sender, EventArgs e)
        {
            int i = 0;
            foreach (TextButton2D WorldButton in mWorldButtonList)
            {
                if (WorldButton == mWorldButtonSelected)
                {
                    mConfirmScreen.WorldToDelete = mWorldFileNames[i];
                    Terrain tempTerrain = mCachedWorlds[i];
                    if (tempTerrain != null)
                    {
                        mConfirmScreen.WorldName = tempTerrain.mWorldName;
                    }
                    else
                    {
                        mConfirmScreen.WorldName = mWorldFileNames[i];
                    }
                    
                    InputSimplifier.Instance.PushScreen(mConfirmScreen);
                    return;

                }

                i++;
            }
        }

        private void mOpenWorldBrowser_Clicked(object sender, EventArgs e)
        {
            
		    UnityEngine.Debug.LogError ("NotFinished");
        }

        private void mWorldButton_Clicked(object sender, EventArgs e)
        {
            TextButton2D mWorldButtonClicked = (TextButton2D)sender;
            // Slots with empty text have no world, so clicking them leaves the selection
            // unchanged.
            if (mWorldButtonClicked.Text != String.Empty)
            {

                SelectWorld(mWorldButtonClicked);
            }
        }

        /// <summary>
        /// Set by the load icon before the file manager opens; LoadDelegate later reads it as the
        /// slot to restore into.
        /// </summary>
        TextButton2D lastSelectedWorldButton;

        /// <summary>
        /// Callback from the file manager. The current screen is closed first in every case, and a
        /// false returnValue ends the restore there.
        /// </summary>
        private void LoadDelegate(bool returnValue, UnityEngine.GameObject slotButton)
        {
            InputSimplifier.Instance.CurrentScreen.Back(); // Close Savemenu

            if (returnValue == false)
            {
                return;
            }

            TextButton2D mWorldButtonClicked = lastSelectedWorldButton;
            int index = (int)mWorldButtonClicked.Tag;
            string fileName = mWorldFileNames[index];
            Terrain tempWorld = mCachedWorlds[index];

            // The restore is wrapped in the message box's OK action so it can run either right
            // away or after the user confirms. It clears the action when done.
            Game1.Instance.MessageBox.mOKAction = (tag) =>
                {
                    NWFileDialog fileDialog = Game1.Instance.fileManagerMenu.gameObject.GetComponent<NWFileDialog>();
                    string filePath = fileDialog.mDirectory;
                    // The chosen backup's file name is read from the "Label" child of the file
                    // manager's slot object and joined to that dialog's directory.
                    string fileName2 = slotButton.transform.FindChild("Label").GetComponent<UILabel>().text;

                    filePath = Path.Combine(filePath, fileName2);
                    
                    // Load World Data
                    MemoryStream worldMemoryStream = new MemoryStream();
                    MemoryStream worldDataMemoryStream = new MemoryStream();

                    MemoryStream worldBackupStream = new MemoryStream(File.ReadAllBytes(filePath));
                    // Target names follow the slot: index 2 gives "World2", with extensions chosen
                    // by what the archive holds.
                    string worldName = ApplicationStorage.WorldDataPath + "World" + index;
                    string worldDataName = ApplicationStorage.WorldDataPath + "World" + index;
                    using (ZipFile z = ZipFile.Read(worldBackupStream))
                    {
                        // Archives with "World0.dcdi" restore to ".dcdi"/".dcda"; archives with
                        // "World0.dic" restore to ".dic"/".data", which Reset's 1.6 to 1.7 step
                        // then converts. If neither entry exists, the streams stay empty and the
                        // names get no extension.
                        if (z.ContainsEntry("World0.dcdi"))
                        {
                            z["World0.dcdi"].Extract(worldMemoryStream);
                            z["World0.dcda"].Extract(worldDataMemoryStream);
                            worldName += ".dcdi";
                            worldDataName += ".dcda";
                        }

                        if (z.ContainsEntry("World0.dic"))
                        {
                            z["World0.dic"].Extract(worldMemoryStream);
                            z["World0.data"].Extract(worldDataMemoryStream);
                            worldName += ".dic";
                            worldDataName += ".data";
                        }
                    }
                        // Extraction leaves the streams at their end, so they are rewound before
                        // being copied out.
                        worldMemoryStream.Position = 0;
                    worldDataMemoryStream.Position = 0;

                    // Save World
                    Stream mOutFile = ApplicationStorage.GetFile(worldName, FileMode.Create,
                        FileAccess.Write);
                    Stream mOutFile2 = ApplicationStorage.GetFile(worldDataName, FileMode.Create,
                        FileAccess.Write);
                    Utilities.CopyStream(worldMemoryStream, mOutFile);
                    Utilities.CopyStream(worldDataMemoryStream, mOutFile2);
                    ApplicationStorage.Close(mOutFile);
                    ApplicationStorage.Close(mOutFile2);

                    // Rebuilds the slot table so the restored world appears, and converts it first
                    // if it was an old-format pair.
                    Reset();
                    
                    Game1.Instance.MessageBox.mOKAction = null;
                };
            // An occupied slot, meaning its text is not empty, asks for confirmation with its
            // world or file name. An empty slot runs the restore action directly with a null tag.
            if (mWorldButtonClicked.Text != String.Empty)
            {
                // Override
                    Game1.Instance.MessageBox.Caption = LocalizedResources.Instance.GetString("Confirmation");
                    Game1.Instance.MessageBox.Text = LocalizedResources.Instance.GetString("OverwriteWorld") + " " + (tempWorld != null ? tempWorld.mWorldName : fileName) + " ?";
                    Game1.Instance.MessageBox.Show(true); // Display Confirm Dialog
                
                
            }
            else
            {
                // Load New
                Game1.Instance.MessageBox.mOKAction(null);
            }
            
        }
        
        /// <summary>
        /// The app's persistent data path, replaced by a root-level "sdcard" directory when that
        /// directory exists.
        /// </summary>
        public string BackupPath
        {     
            get
            {
                string path = UnityEngine.Application.persistentDataPath;
                // Android Backup
                if (Directory.Exists(ApplicationStorage.sPathDelimiter + "sdcard")) 
                {
		            path = ApplicationStorage.sPathDelimiter + "sdcard";
		        }
                return path;
            }
            
        }

        /// <summary>
        /// Remembers the target slot, makes sure "&lt;BackupPath&gt;/Discovery" exists, and opens
        /// the file manager there with LoadDelegate as the callback.
        /// </summary>
        private void mWorldButton_Load_Clicked(object sender, EventArgs e)
        {
            TextButton2D mWorldButtonClicked2 = (TextButton2D)sender;


            lastSelectedWorldButton = (TextButton2D)mWorldButtonClicked2.Tag;

            string filePath = BackupPath;
            string appName = "Discovery";
            filePath = filePath + ApplicationStorage.sPathDelimiter + appName;
            
            if (Directory.Exists(filePath) == false)
            {
                Directory.CreateDirectory(filePath);
            }
            
            Game1.Instance.ShowFileManagerMenu(filePath, LoadDelegate);
            

        }

        /// <summary>
        /// Zips an occupied slot's two world files into a new archive in the backup folder and
        /// shows the archive name. Empty slots are ignored.
        /// </summary>
        private void mWorldButton_Save_Clicked(object sender, EventArgs e)
        {
            TextButton2D temp = (TextButton2D)sender;

            TextButton2D mWorldButtonClicked = (TextButton2D)temp.Tag;
            
            if (mWorldButtonClicked.Text == String.Empty)
            {
                return;
            }
            int index = (int)mWorldButtonClicked.Tag;
            string fileName = mWorldFileNames[index];
            Terrain tempWorld = mCachedWorlds[index];
            // A world that failed to load has no cached Terrain, so its file name names the zip.
            string worldName = tempWorld != null ? tempWorld.mWorldName : fileName;

            string filePath = String.Empty;

            string appName = "Discovery";

            string zipFileName = worldName+".zip";

            filePath = BackupPath;
            filePath = filePath + ApplicationStorage.sPathDelimiter + appName;

            if (Directory.Exists(filePath) == false)
            {
                Directory.CreateDirectory(filePath);
            }

            
            // Never overwrites an existing archive: if "MyWorld.zip" exists it tries
            // "MyWorld_1.zip", then "MyWorld_2.zip", until a free name is found.
            int number = 1;
            string testFilePath = Path.Combine(filePath, zipFileName);
            string showFileName = zipFileName;
            while (File.Exists(testFilePath))
            {
                showFileName = worldName + "_" + number.ToString() + ".zip";
                testFilePath = filePath + ApplicationStorage.sPathDelimiter + showFileName;
                
                number++;
            }
            filePath = testFilePath;

            // Relies on Reset having stored the slot's name without extension, so the paths become
            // for example "World2.dcdi" and "World2.dcda".
            Stream mOutFile = ApplicationStorage.GetFile(ApplicationStorage.WorldDataPath + 
                fileName + ".dcdi", System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite);
            Stream mOutFile2 = ApplicationStorage.GetFile(ApplicationStorage.WorldDataPath +
                fileName + ".dcda", System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite);

            // Entries are always stored as "World0.*" whatever the slot, so a backup can be
            // restored into any slot.
            // Both world files are closed even when reading them or saving the zip fails.
            using (mOutFile)
            using (mOutFile2)
            using (ZipFile z = new ZipFile())
            {
                // Each file is read whole into one array sized by its length, which is cast to int
                // for the read.
                byte[] tempBlock = new byte[mOutFile.Length];
                mOutFile.Read(tempBlock, 0, (int)mOutFile.Length);
                z.AddEntry("World0.dcdi", tempBlock);
                tempBlock = new byte[mOutFile2.Length];
                mOutFile2.Read(tempBlock, 0, (int)mOutFile2.Length);
                z.AddEntry("World0.dcda", tempBlock);
                z.Save(filePath);
            }
            // Only the archive's file name is shown, not its folder.
            Game1.Instance.MessageBox.Caption = LocalizedResources.Instance.GetString("SavedBackup");
            Game1.Instance.MessageBox.Text = showFileName;
            Game1.Instance.MessageBox.Show(false);
            


        }
        #endregion

        /// <summary>
        /// Sets the selection, restores the placeholder preview and dims every slot to half alpha.
        /// For the selected slot it raises alpha to 1 and tries to load its thumbnail. Errors are
        /// logged, and the world stream is closed in every case.
        /// </summary>
        private void SelectWorld(TextButton2D worldButtonToSelect)
        {
            mWorldButtonSelected = worldButtonToSelect;

            int i = 0;
            mWorldPreviewTexture = null;
            mWorldPreview.BillboardTexture = null;
            mWorldPreview.DiffuseColor = UnityEngine.ColorExt.BurlyWood;
            mWorldPreview.TilesX = 16;
            mWorldPreview.TilesY = 16;
            mWorldPreview.ActiveTileX = 0;
            mWorldPreview.ActiveTileY = 4;

            foreach (TextButton2D WorldButton in mWorldButtonList)
            {
                WorldButton.Alpha = 0.5f;


                if (WorldButton == mWorldButtonSelected)
                {
                    Stream mTempStream2 = null;
                    try
                    {
                        WorldButton.Alpha = 1.0f;
                        string fileName = mWorldFileNames[i];
                        mTempStream2 = ApplicationStorage.GetFile(ApplicationStorage.WorldDataPath + fileName + ".dcdi", FileMode.Open, FileAccess.ReadWrite);
                        // A missing file becomes an empty stream, so the length check below skips
                        // it and the placeholder stays.
                        if (mTempStream2 == null)
                        {
                            mTempStream2 = new MemoryStream();
                        }
                        // Only files longer than the terrain header are parsed for project data.
                        if (mTempStream2.Length > Terrain.mFileHeaderSize2)
                        {
                            Terrain temp = new Terrain();
                            temp.WorldDictionaryFileStream = mTempStream2;
                            temp.LoadProjectData();
                            // The thumbnail is the byte array stored under "MainScreen". Game1
                            // decodes it, and the preview takes whatever Game1.Instance.SaveTarget
                            // holds afterwards.
                            byte[] thumb = temp.DataContainer.GetValue<byte[]>("MainScreen", null);
                            if (thumb != null)
                            {
                                Stream str = new MemoryStream(thumb);
                                Game1.Instance.LoadScreenFromStream(str);
                                mWorldPreviewTexture = Game1.Instance.SaveTarget;

                                mWorldPreview.BillboardTexture = mWorldPreviewTexture;
                                mWorldPreview.DiffuseColor = UnityEngine.Color.white;
                                mWorldPreview.TilesX = 1;
                                mWorldPreview.TilesY = 1;
                                mWorldPreview.ActiveTileX = 0;
                                mWorldPreview.ActiveTileY = 0;

                            }

                            temp.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        Game1.Instance.DebugLog.LogError(ex.Message, ex);
                    }
                    finally
                    {
                        if (mTempStream2 != null)
                        {
                            mTempStream2.Close();
                        }
                    }
                }
                i++;
            }
        }

        /// <summary>
        /// Converts one old ".dic" world and its ".data" chunk file into the ".dcdi"/".dcda" pair
        /// by mirroring along z. It flips the player and entity z values, the chunk z indices, each
        /// block's value and the cube order, then deletes both old files.
        /// </summary>
        private void Convert1_6To1_7(string fileName)
        {

            string filePath = Path.GetDirectoryName(fileName) + ApplicationStorage.sPathDelimiter;
            string worldName = Path.GetFileNameWithoutExtension(fileName);

            Terrain tempWorld = new Terrain();
            tempWorld.InitWorldPre1_7(worldName, -1);

            // Convert Overworld Player Pos
            tempWorld.mPlayerPos.z = -tempWorld.mPlayerPos.z;

            // Convert Chunk
            foreach (MetaData metaData in tempWorld.MetadataIndexMap.Values)
            {
                // Chunk z index c becomes -c-1, so 0 maps to -1 and -1 maps to 0, keeping mirrored
                // chunks on whole-number slots.
                metaData.mChunkZ = -metaData.mChunkZ - 1;

                // Convert Entites
                string data = metaData.mEntityData;
                string convertedData = string.Empty;
                // Entity data is a ';'-separated list of "type,x,y,z,vx,vy,vz" records, parsed
                // with the invariant culture so '.' is the decimal mark.
                string[] entityList = data.Split(";".ToCharArray());



                System.Globalization.CultureInfo dot = System.Globalization.CultureInfo.InvariantCulture;

                foreach (string entityString in entityList)
                {
                    // Skips the empty piece that a trailing ';' leaves.
                    if (entityString == String.Empty)
                    {
                        continue;
                    }

                    string[] entityFields = entityString.Split(",".ToCharArray());
                    BaseEntity.EntityType type = (BaseEntity.EntityType)(int.Parse(entityFields[0], dot));
                    UnityEngine.Vector3 oldPos = new UnityEngine.Vector3(float.Parse(entityFields[1], dot),
                        float.Parse(entityFields[2], dot), float.Parse(entityFields[3], dot));
                    // Convert OldPos
                    oldPos.z = -oldPos.z;

                    // Velocity is carried over as read; only the position's z is negated.
                    UnityEngine.Vector3 velocity = new UnityEngine.Vector3(float.Parse(entityFields[4], dot),
                        float.Parse(entityFields[5], dot), float.Parse(entityFields[6], dot));


                    string convertOldPos = TypeUtilities.ValueStringConverter.ConvertToString(oldPos);
                    string convertVelocity = TypeUtilities.ValueStringConverter.ConvertToString(velocity);

                    string convertEntityString = ((int)type) + "," + convertOldPos + "," + convertVelocity;

                    convertedData += convertEntityString + ";";
                    
                }


                metaData.mEntityData = convertedData;
            }
            foreach (Portal portal in tempWorld.Portals)
            {
                portal.Convert1_6To1_7();
            }

            tempWorld.SaveSnapShot(true, false);


            tempWorld.Close(false);
            tempWorld.Dispose();

            // The ".dic.temp" file beside the world is renamed to the new ".dcdi" name.
            ApplicationStorage.MoveFile(filePath + worldName + ".dic.temp", filePath + worldName + ".dcdi");


            // Convert Chunks
            Stream decompressedMemoryStream = new MemoryStream();
            // The chunk file is decompressed whole into memory. Each record is then read as three
            // chunk indices, two sizes and an int array of block values.
            Stream mInFile = ApplicationStorage.GetFile(filePath + worldName + ".data", FileMode.Open, FileAccess.Read);
            Stream mOutFile = ApplicationStorage.GetFile(filePath + worldName + ".dcda", FileMode.Create,
                FileAccess.Write);

            ApplicationStorage.DecompressStream(mInFile, ref decompressedMemoryStream);
            ApplicationStorage.Close(mInFile);
            mInFile = decompressedMemoryStream;
            Chunk tempChunk = new Chunk();
            while (mInFile.Position < mInFile.Length)
            {
                int indexwx = StreamHelpers.ReadInt32(mInFile);
                int indexwy = StreamHelpers.ReadInt32(mInFile);
                int indexwz = StreamHelpers.ReadInt32(mInFile);
                int sizeX = StreamHelpers.ReadInt32(mInFile);
                int sizeY = StreamHelpers.ReadInt32(mInFile);

                int[] data = StreamHelpers.ReadInt32Array(mInFile);

                int index = 0;
                int cubeIndex = (Chunk.xoffset + Chunk.zoffset + 1);

                // Fills tempChunk at 1-based coordinates, and each value is replaced by its block
                // definition's MirrorZ result.
                for (int x = 1; x < sizeX + 1; x++)
                {
                    for (int z = 1; z < sizeY + 1; z++)
                    {
                        for (int y = 1; y < sizeX + 1; y++)
                        {
                            cubeIndex = Chunk.get1DIndex(x, z, y);
                            int temp = data[index];
                            // Mirror
                            BlockBase tempBlock = Game1.Instance.mBlockDefinitions.GetBlockInfo(temp);
                            temp = tempBlock.MirrorZ(temp);

                            tempChunk.mChunkCubeArray[cubeIndex] = temp;
                            index++;
                        }
                    }
                }

                // Write Chunk
                StreamHelpers.WriteInt32(mOutFile, indexwx);
                StreamHelpers.WriteInt32(mOutFile, indexwy);
                // The chunk's z index gets the same -z-1 mirroring as the metadata.
                StreamHelpers.WriteInt32(mOutFile, -indexwz - 1);
                StreamHelpers.WriteInt32(mOutFile, sizeX);
                StreamHelpers.WriteInt32(mOutFile, sizeY);

                index = 0;
                // Rewrites the same array in a new order; the third get1DIndex coordinate runs
                // backward, so with sizeX 16, z=1 reads position 16 and z=16 reads position 1.
                for (int y = 1; y < sizeX + 1; y++)
                {
                    for (int z = 1; z < sizeX + 1; z++)
                    {
                        for (int x = 1; x < sizeY + 1; x++)
                        {
                            data[index] = tempChunk.mChunkCubeArray[Chunk.get1DIndex(y, x, sizeX + 1 - z)];
                            index++;
                        }
                    }
                }

                StreamHelpers.WriteInt32Array(mOutFile, data);
            }

            tempChunk.Dispose();

            ApplicationStorage.Close(mOutFile);


            // The old ".dic" and ".data" files are deleted only after the new ".dcda" is closed.
            ApplicationStorage.DeleteFile(fileName);
            ApplicationStorage.DeleteFile(filePath + worldName + ".data");
        }

        /// <summary>
        /// Refreshes the screen from disk. It optionally checks the user ID, creates the world
        /// folder, and converts any ".dic" worlds. It then rebuilds slot names, cached worlds and
        /// button states, and clears the selection. Each of the first three steps logs its own
        /// failure and lets the rest continue.
        /// </summary>
        public void Reset()
        {
            try
            {
                // The ID check runs only for non-trial installs whose account ID is still -1.
                if (SingletonMonoBehaviour<AppSettings>.Instance.IsTrial == false && Game1.Instance.mConnectionManager.AccountID == -1)
                {
                    Game1.Instance.mConnectionManager.CheckUserID(AppSettings.GetDeviceAnonymousID());
                }
            }
            catch (Exception)
            {
                Game1.Instance.DebugLog.LogError("CheckUserID", null);
            }

            // Check for World Data Path
            try
            {
                if (Directory.Exists(ApplicationStorage.WorldDataPath) == false)
                {
                    Directory.CreateDirectory(ApplicationStorage.WorldDataPath);
                }
            }
            catch (Exception)
            {
                Game1.Instance.DebugLog.LogError("CreateWorldPath", null);
            }

            // Convert 1.6 -> 1.7 
            try
            {
                string[] files = Directory.GetFiles(ApplicationStorage.WorldDataPath, "*.dic");

                foreach (string file in files)
                {
                    Convert1_6To1_7(file);
                }
            }
            catch (Exception ex)
            {
                Game1.Instance.DebugLog.LogError("FileConversion 1.6 -> 1.7", ex);
            }




            int length = mWorldButtonList.Count;
            // A new array replaces the field, so slot names from an earlier Reset are dropped.
            String[] mWorldFileNames = new String[length];
            

            this.mWorldFileNames = mWorldFileNames;
            
            // Old cached worlds are disposed before their array is replaced.
            if(mCachedWorlds != null)
            {
                foreach(Terrain tempTerrain in mCachedWorlds)
                {
                    if (tempTerrain != null)
                    {
                        tempTerrain.Dispose();
                    }
                }
            }
            mCachedWorlds = new Terrain[mWorldCount];

            // Slot numbers come from file names: "World2.dcdi" yields the text between index 5 and
            // ".dcdi", "2", so it fills slot 2. Names under 9 characters or with non-numeric
            // middles are skipped.
            string[] files2 = Directory.GetFiles(ApplicationStorage.WorldDataPath, "*.dcdi");
            foreach (string file in files2)
            {
                string theFile = Path.GetFileName(file);
                if (theFile.Length < 9)
                {
                    continue;
                }
                string tempString = theFile.Substring(5, theFile.Length - 5 - ".dcdi".Length);
                int tempInt = -1;
                if (int.TryParse(tempString, out tempInt))
                {
                    mWorldFileNames[tempInt] = theFile;
                }
            }

            int j = 0;
            foreach (TextButton2D WorldButton in mWorldButtonList)
            {
                // Every button is cleared and unsubscribed first. The handler is re-added only
                // where the world file opened, so each slot keeps at most one subscription.
                WorldButton.Text = String.Empty;
                WorldButton.Clicked -= new EventHandler(mWorldButton_Clicked);
                TextButton2D tempSaveButton = mSaveButtonList[j];
                // Save stays disabled unless this slot has a world file.
                tempSaveButton.Enabled = false;
                if (mWorldFileNames[j] != null)
                {
                    tempSaveButton.Enabled = true;
                    string fileName = Path.GetFileNameWithoutExtension(mWorldFileNames[j]);

                    Stream mTempStream = new MemoryStream();
                    Stream mTempStream2 = ApplicationStorage.GetFile(ApplicationStorage.WorldDataPath + fileName + ".dcdi", FileMode.Open, FileAccess.ReadWrite);

                    if (mTempStream2 != null)
                    {

                        Terrain tempWorld = new Terrain();
                        tempWorld.WorldDictionaryFileStream = mTempStream2;
                        string buttonText = string.Empty;
                        try
                        {
                            tempWorld.LoadProjectData();
                            // Button text is the world name followed by the extra text the app
                            // storage returns for that file.
                            buttonText = tempWorld.mWorldName + Game1.Instance.mAppStorage.GetWorldInfo(fileName);
                            mCachedWorlds[j] = tempWorld;
                        }
                        catch (Exception tempEx)
                        {
                            Game1.Instance.DebugLog.Log(tempEx.Message);
                            // A world whose project data fails to load still gets a selectable
                            // button showing its file name, but with no cached Terrain.
                            buttonText = fileName + " is corrupt. Please delete it.";
                            mCachedWorlds[j] = null;
                        }
                        finally
                        {
                            ApplicationStorage.Close(mTempStream2);
                        }

                        // The stream is closed by now, so the cached Terrain keeps no file
                        // reference.
                        tempWorld.WorldDictionaryFileStream = null;
                        
                        WorldButton.Text = buttonText;
                        WorldButton.Clicked += new EventHandler(mWorldButton_Clicked);
                        // From here on the slot holds the name without extension.
                        mWorldFileNames[j] = fileName;
                    }
                }
                
                j++;
            }


            // The selection is cleared because the same button may now show a different world.
            SelectWorld(null);
        }

        /// <summary>
        /// Slot count minus occupied slots; with three buttons and two world files this gives 1.
        /// mWorldFileNames is assigned only by Reset, so Reset has to run before this is read.
        /// </summary>
        public int UnusedSlots
        {
            get
            {
                int mWorlds = 0;
                foreach (string fileName in mWorldFileNames)
                {
                    if (fileName != null)
                        mWorlds++;
                }

                return (mWorldButtonList.Count - mWorlds);
            }
        }
        
        #region Update/Draw
        /// <summary>
        /// Recomputes the action buttons every frame: all are disabled first, then Play/Edit and
        /// Delete are enabled by a selection, and New World by a free slot.
        /// </summary>
        public override void Update(float msec)
        {
            mPlayEdit.Enabled = false;
            mNewWorld.Enabled = false;
            mDelete.Enabled = false;

            if (mWorldButtonSelected != null)
            {
                mPlayEdit.Enabled = true;
                mDelete.Enabled = true;
            }
            if (UnusedSlots > 0)
            {
                mNewWorld.Enabled = true;
            }

        }

        /// <summary>
        /// Draws back to front: background, preview frame, thumbnail only when loaded, title,
        /// buttons, then the base screen's selection marker.
        /// </summary>
        public override void Draw()
        {

            mBackground.Draw();
            mWorldPreviewBackground.Draw();

            if (mWorldPreviewTexture != null)
                mWorldPreview.Draw();

            InputSimplifier.DrawStringInternal(LocalizedResources.Instance.GetString("WORLDMENU"), new UnityEngine.Vector3(0.5f, 0.125f * mSafeRatioY, 0.0f), 1,
                mTextSize * 2.0f * Game1.MainToLargeFontRatio, InputSimplifier.Instance.MainStyle, 
                UnityEngine.ColorExt.White);

            foreach (ScreenSystem.MenuButton2D obj in mScreenObjects)
            {
                obj.Draw();
            }

            ShowSelected();
        }
        #endregion


    }
}
