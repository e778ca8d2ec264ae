using System;
using System.Collections.Generic;
using System.IO;
using CloudService;
using Discovery;
using Discovery.AI;
using Discovery.DebugCode;
using Discovery.Objects;
using Discovery.Screens;
using Discovery.SpecialBlocks;
using SollaRio;
using TypeUtilities;
using UnityEngine;
using Ray = Microsoft.Xna.Framework.Ray;

/// <summary>
/// The hub of the game: owns the terrain, the player, the HUD, the sky, the screens and the
/// assets, and runs them once per frame for InputSimplifierTest. Created with new, which makes it
/// Instance; Reset(false) then builds everything.
/// </summary>
public class Game1
{
    public static Game1 Instance;
    public static Resolution NativeResolution;
    // The game draws every text with one font, so titles use the main font scaled up.
    public static float MainToLargeFontRatio = 1.0f;
    public static SearchConfig sDefaultSearchConfig;

    // How far a tap or click reaches into the world, in blocks.
    const float mReach = 8.0f;
    const string mOptionsFileName = "Options";

    public Material SolidMaterial;
    public Material TransparentMaterial;
    public Material WaterMaterial;
    public Material GUIMaterial;
    public Material ItemToolsMaterial;
    public Material ItemBlockMaterial;
    public Texture2D GamePadTexture;
    public Texture2D TitleTexture;
    public Texture2D ParticleTexture;
    public Texture2D SaveTarget;
    public Transform FirePrefab;
    public GameObject[] mModels;

    public Player Player;
    public GameObject mPlayer;
    public Terrain Terrain;
    public HUD MainHUD;
    public HUD hud;
    public Sky Sky;
    public BlockTypeDefinitions mBlockDefinitions;
    public ApplicationStorage mAppStorage;
    public ConnectionManager mConnectionManager;
    public DebugMan DebugLog;
    public CachedInstanceManager<CubeFragment> CubeFragments;
    public CameraPath mCameraPath;

    public VirtualKeyboard Keyboard;
    public NWMessageBox MessageBox;
    public CustomScreen customScreen;
    public WorldMenu worldMenu;
    public OptionsMenu options;
    public MonoBehaviour fileManagerMenu;

    public List<DebugBox> mDebugBBs = new List<DebugBox>();
    public List<DebugLine> mDebugLines = new List<DebugLine>();
    public string mDebugString = string.Empty;

    public int DrawRange = 4;
    public bool FlyMode;
    public bool Paused;
    public bool SkyEnabled = true;
    public bool CreateChunkCollision = false;
    public Vector3 GravityDir = new Vector3(0, -20.0f, 0);
    public float FPS;

    Camera mView;
    GradientBackground mGradient;

    OrientationCube mOrientationCube;
    StartScreen mStartScreen;
    MainMenu mMainMenu;
    InfoScreen mInfoScreen;
    HelpScreen mHelpScreen;
    ExitMenu mExitMenu;
    PauseMenu mPauseMenu;
    PortalMenu mPortalMenu;
    MaterialSelectionScreen mMaterialSelection;
    NGUIScreen mFileManagerScreen;

    public Game1()
    {
        Instance = this;
    }

    /// <summary>
    /// Builds the game in dependency order. With deviceReset, only the terrain's render buffers
    /// are rebuilt, as after a change of the display.
    /// </summary>
    public void Reset(bool deviceReset)
    {
        if (deviceReset)
        {
            if (Terrain != null)
                Terrain.ResetBuffers();
            return;
        }

        TypeCache.AddAssembly(typeof(int).Assembly);
        TypeCache.AddAssembly(typeof(Vector3).Assembly);
        TypeCache.AddAssembly(typeof(Game1).Assembly);

        DebugLog = new DebugMan();
        mAppStorage = new ApplicationStorage();

        Version version = new Version(AppSettings.Instance.AssemblyInfo);
        // The server's address (ending in "/") is the environment variable GAME_SERVER; without it the game stays offline.
        mConnectionManager = new ConnectionManager(Environment.GetEnvironmentVariable("GAME_SERVER") ?? string.Empty, AppSettings.GetDeviceAnonymousID(), AppSettings.GetDeviceAnonymousID(), AppSettings.Platform, AppSettings.OSVersion, version.Major, version.Minor, DebugLog.Log);

        NativeResolution = Screen.currentResolution;

        mBlockDefinitions = new BlockTypeDefinitions(LoadPrefab("SlopePrefab"), LoadPrefab("SlopeIcon"), LoadPrefab("StairPrefab"), LoadPrefab("StairIcon"), LoadPrefab("FencePrefab"), LoadPrefab("FenceIcon"), LoadPrefab("DoorPrefab"), LoadPrefab("DoorIcon"), LoadPrefab("CactusIcon"));

        sDefaultSearchConfig = new SearchConfig();
        sDefaultSearchConfig.mPathCost = new float[1024];
        for (int i = 0; i < sDefaultSearchConfig.mPathCost.Length; i++)
            sDefaultSearchConfig.mPathCost[i] = 1.0f;

        Terrain.PreCalcRadiusOffsets();

        WaterMaterial = Resources.Load("WaterMaterial") as Material;
        ItemBlockMaterial = Resources.Load("ItemBlockMaterial") as Material;
        ParticleTexture = Resources.Load("ParticleTexture") as Texture2D;
        FirePrefab = LoadPrefab("FirePrefab");
        mModels = new GameObject[] { Resources.Load("Sheep") as GameObject, Resources.Load("Goat") as GameObject, Resources.Load("Fox") as GameObject, Resources.Load("Rabbit") as GameObject };
        SaveTarget = new Texture2D(512, 256);

        mPlayer = UnityEngine.Object.FindObjectOfType<NWPlayerController>().gameObject;
        mView = mPlayer.GetComponentInChildren<Camera>();
        mGradient = mView.GetComponent<GradientBackground>();
        mOrientationCube = UnityEngine.Object.FindObjectOfType<OrientationCube>();
        fileManagerMenu = UnityEngine.Object.FindObjectOfType<NWFileDialog>();
        if (fileManagerMenu != null)
            NGUITools.SetActive(fileManagerMenu.gameObject, false);

        Texture guiTexture = GUIMaterial.mainTexture;

        // The fade covers the whole screen in black; it stays idle until MakeTransition.
        Object2D transition = new Object2D(0.5f, 0.5f, 0.0f, new Texture2D(1, 1));
        transition.Position = new Vector3(0.5f, 0.5f, 0.0f);
        transition.DiffuseColor = Color.black;
        transition.EnableFade = true;
        transition.Start = float.MaxValue;
        transition.End = float.MaxValue;
        new InputSimplifier(Screen.width, Screen.height, Screen.width, Screen.height, transition, guiTexture);

        Sky = new Sky();
        CubeFragments = new CachedInstanceManager<CubeFragment>(60, "fragments");

        // The intro world behind the menus lives in memory only.
        Terrain = new Terrain();
        Terrain.InitWorld(null, 0);
        Terrain.ChunkGenerationType = Terrain.TerrainGenerationType.TG_Extended;

        // The camera circles over the intro world behind the menus; the last point closes the loop.
        mCameraPath = new CameraPath();
        mCameraPath.AddEntry(new Vector3(0, 36, 0), new Vector3(1, -0.3f, 0), 0);
        mCameraPath.AddEntry(new Vector3(40, 40, 40), new Vector3(0, -0.3f, 1), 20);
        mCameraPath.AddEntry(new Vector3(0, 36, 80), new Vector3(-1, -0.3f, 0), 40);
        mCameraPath.AddEntry(new Vector3(-40, 40, 40), new Vector3(0, -0.3f, -1), 60);
        mCameraPath.AddEntry(new Vector3(0, 36, 0), new Vector3(1, -0.3f, 0), 80);
        mCameraPath.Compile();
        mPlayer.GetComponent<NWPlayerController>().mCameraPath = mCameraPath;
        Terrain.FlushTerrainLoad(true);

        MainHUD = new HUD(guiTexture, SolidMaterial.mainTexture, ItemToolsMaterial.mainTexture, GamePadTexture, mBlockDefinitions);
        hud = MainHUD;
        MainHUD.mMouseClickedDelegate = ModifyTerrain;

        options = new OptionsMenu(guiTexture, TitleTexture);
        LoadOptions();

        Keyboard = new VirtualKeyboard(guiTexture);
        MessageBox = new NWMessageBox(guiTexture);
        customScreen = new CustomScreen(guiTexture);
        mStartScreen = new StartScreen(TitleTexture, Resources.Load("GradientTexture") as Texture2D);
        mMainMenu = new MainMenu(options, guiTexture, TitleTexture);
        mInfoScreen = new InfoScreen(guiTexture, TitleTexture);
        mHelpScreen = new HelpScreen(guiTexture, Resources.Load("HelpTexture") as Texture);
        mExitMenu = new ExitMenu(guiTexture);
        mPauseMenu = new PauseMenu(guiTexture);
        mPortalMenu = new PortalMenu(guiTexture);
        mMaterialSelection = new MaterialSelectionScreen(guiTexture, SolidMaterial.mainTexture, ItemToolsMaterial.mainTexture);
        worldMenu = new WorldMenu(guiTexture);
        mFileManagerScreen = new NGUIScreen();

        InputSimplifier.Instance.PushScreen(mStartScreen);
    }

    static Transform LoadPrefab(string name)
    {
        GameObject prefab = Resources.Load(name) as GameObject;
        return prefab != null ? prefab.transform : null;
    }

    /// <summary>
    /// One frame: input and screens, then the terrain around the viewer, the sky, the block
    /// fragments.
    /// </summary>
    public void Update(float msec)
    {
        if (msec > 0)
            FPS = FPS * 0.9f + 0.1f / msec;

        mDebugLines.Clear();
        mDebugBBs.Clear();

        // The server's answers arrive on other threads; the menu takes the message here.
        mMainMenu.MOTD = mConnectionManager.ServerMOTD;
        InputSimplifier.Instance.Update(msec);

        Vector3 viewPos = mPlayer.transform.position;
        Vector3 viewDir = mView.transform.forward;
        // A pause holds the world's clock and the animals; the terrain still loads.
        Terrain.EntityManager.mPaused = Paused;
        Terrain.Update(viewPos, Paused ? 0 : msec);
        Terrain.Draw(viewPos, viewDir, DrawRange * Terrain.ChunkSize);

        Sky.mMSec = Terrain.MSec;
        Sky.UpdateSky(0, viewPos, viewDir);

        foreach (CubeFragment fragment in CubeFragments.ActiveList)
        {
            fragment.Update(msec);
            if (fragment.Destroy)
                CubeFragments.Free(fragment);
        }

        if (mGradient != null)
            mGradient.enabled = SkyEnabled;
    }

    public void Draw()
    {
        InputSimplifier.Instance.Draw();
    }

    #region Screens

    /// <summary>
    /// As at the start: not paused, the camera flying its path until a world is played.
    /// </summary>
    public void ShowMainMenu()
    {
        Paused = false;
        worldMenu.WorldDetails.LevelInitialized = false;
        InputSimplifier.Instance.Clear();
        mMainMenu.Reset();
        InputSimplifier.Instance.PushScreen(mMainMenu);
        InputSimplifier.Instance.InputStyle = InputSimplifier.InputMode.Gui;
    }

    public void ShowOptionsMenu(bool fromMainMenu)
    {
        options.mShowAnimation = fromMainMenu;
        options.Reset();
        InputSimplifier.Instance.PushScreen(options);
    }

    public void ShowWorldMenu()
    {
        worldMenu.Reset();
        InputSimplifier.Instance.PushScreen(worldMenu);
    }

    public void ShowInfoScreen()
    {
        InputSimplifier.Instance.PushScreen(mInfoScreen);
    }

    public void ShowExitMenu()
    {
        mExitMenu.Reset();
        InputSimplifier.Instance.PushScreen(mExitMenu);
    }

    /// <summary>
    /// The HUD becomes the only screen and input goes to the game.
    /// </summary>
    public void ShowGame()
    {
        Paused = false;
        // The player is created after the options load; it takes their look settings here.
        Player.mInvertedY = options.YInverted > 0;
        Player.mSensitivity = options.Sensitivity;
        InputSimplifier.Instance.Clear();
        InputSimplifier.Instance.PushScreen(MainHUD);
        InputSimplifier.Instance.InputStyle = InputSimplifier.InputMode.Game;
    }

    /// <summary>
    /// A new world starts with the help overlay over the HUD.
    /// </summary>
    public void ShowGame(bool showHelp)
    {
        ShowGame();
        if (showHelp)
            InputSimplifier.Instance.PushScreen(mHelpScreen);
    }

    public void ShowPauseMenu()
    {
        mPauseMenu.Reset();
        InputSimplifier.Instance.PushScreen(mPauseMenu);
        InputSimplifier.Instance.InputStyle = InputSimplifier.InputMode.Gui;
    }

    public void ShowPortalMenu()
    {
        Paused = true;
        mPortalMenu.Reset();
        InputSimplifier.Instance.PushScreen(mPortalMenu);
        InputSimplifier.Instance.InputStyle = InputSimplifier.InputMode.Gui;
    }

    public void ShowMaterialSelection()
    {
        Paused = true;
        mMaterialSelection.SyncMaterialsFromHUD();
        InputSimplifier.Instance.PushScreen(mMaterialSelection);
        InputSimplifier.Instance.InputStyle = InputSimplifier.InputMode.Gui;
    }

    /// <summary>
    /// Shows the scene's file dialog panel as the current screen, listing the files of path.
    /// </summary>
    public void ShowFileManagerMenu(string path, NWFileDialog.ConfirmDelegate onClose)
    {
        NWFileDialog dialog = fileManagerMenu.gameObject.GetComponent<NWFileDialog>();
        dialog.mDirectory = path;
        dialog.mConfirmDelegate = onClose;
        mFileManagerScreen.NGUIPanel = dialog.gameObject.GetComponent<UIPanel>();
        dialog.FillLocalSlots();
        InputSimplifier.Instance.PushScreen(mFileManagerScreen);
    }

    public void Exit()
    {
        Terrain.Close(true);
        Application.Quit();
    }

    #endregion

    #region World

    public void SyncFromTerrain()
    {
        Player.mPosition = Terrain.mPlayerPos;
        Player.mRotation = Terrain.mPlayerRot;
        mPlayer.transform.position = Terrain.mPlayerPos;

        List<MaterialButton2D> slots = MainHUD.MaterialButtons;
        for (int i = 0; i < slots.Count && i < Terrain.mMaterials.Length; i++)
            slots[i].MaterialType = Terrain.mMaterials[i];

        // The HUD's fly button shows the mode, so it switches along.
        if (FlyMode != Terrain.mFlyMode)
            MainHUD.SwitchFlyMode();
        Sky.mMSec = Terrain.MSec;
        Sky.UpdateSky(0, Terrain.mPlayerPos, Player.mDirection);
    }

    public void SyncToTerrain()
    {
        Terrain.mPlayerPos = Player.mPosition;
        Terrain.mPlayerRot = Player.mRotation;

        List<MaterialButton2D> slots = MainHUD.MaterialButtons;
        for (int i = 0; i < slots.Count && i < Terrain.mMaterials.Length; i++)
            Terrain.mMaterials[i] = slots[i].MaterialType;

        Terrain.mFlyMode = FlyMode;
    }

    /// <summary>
    /// A tap or click in the world: removes the block under the screen point, or places the
    /// HUD's selected material on the face that was hit.
    /// </summary>
    public void ModifyTerrain(Vector3 screenPos, bool remove)
    {
        Vector3 hitCell;
        Vector3 addCell;
        Ray ray;
        if (!PickCell(screenPos, out hitCell, out addCell, out ray))
            return;

        if (remove)
        {
            Terrain.DeleteCube(hitCell);
            return;
        }

        int type = MainHUD.MaterialSelected.MaterialType;
        BlockBase hitBlock = mBlockDefinitions.GetBlockInfo(Terrain.GetCubeAt(hitCell) & 1023);
        // A door toggles instead of taking a block.
        if (!hitBlock.PreAdd(addCell, type, hitCell))
            return;
        if (!mBlockDefinitions.GetBlockInfo(type).IsValidPlacement(addCell, type, hitCell))
            return;

        Terrain.AddCube(addCell, type, hitCell, ray);
    }

    /// <summary>
    /// Puts the orientation cube on the block under the screen point, showing the face a block
    /// would be built on (red while removing); without a hit the cube moves out of sight.
    /// </summary>
    public void SetOrientationCube(Vector3 screenPos)
    {
        if (mOrientationCube == null)
            return;

        Vector3 hitCell;
        Vector3 addCell;
        Ray ray;
        // The HUD hides the cube with a point far above the screen (y 10000), which must not pick.
        if (screenPos.y > 1.0f || !PickCell(screenPos, out hitCell, out addCell, out ray))
        {
            mOrientationCube.Position = new Vector3(0, 10000, 0);
            return;
        }

        Vector3 face = addCell - hitCell;
        int orientation = 4;
        if (face.y < 0) orientation = 0;
        else if (face.x < 0) orientation = 1;
        else if (face.x > 0) orientation = 2;
        else if (face.z > 0) orientation = 3;
        else if (face.y > 0) orientation = 5;

        mOrientationCube.Position = hitCell + new Vector3(0.5f, 0.5f, 0.5f);
        mOrientationCube.Orientation = orientation;
        mOrientationCube.DeleteBlock = Input.GetMouseButton(1);
    }

    /// <summary>
    /// Casts the camera ray through a screen point (0..1, origin bottom left) as far as the reach.
    /// hitCell is the block hit, addCell the free cell in front of the face that was hit.
    /// </summary>
    bool PickCell(Vector3 screenPos, out Vector3 hitCell, out Vector3 addCell, out Ray ray)
    {
        Transform view = mView.transform;
        float tanHalf = Mathf.Tan(mView.fieldOfView * 0.5f * Mathf.Deg2Rad);
        Vector3 dir = view.forward
            + view.right * ((screenPos.x - 0.5f) * 2.0f * tanHalf * mView.aspect)
            + view.up * ((screenPos.y - 0.5f) * 2.0f * tanHalf);
        dir.Normalize();

        ray = new Ray(view.position, dir * mReach);
        hitCell = Vector3.zero;
        addCell = Vector3.zero;

        Ray hit;
        if (Terrain == null || !Terrain.Pick(ray, out hit, false, false))
            return false;

        Vector3 point = hit.Position + hit.Direction + dir * 0.01f;
        hitCell = FloorCell(point);
        addCell = FloorCell(point - dir * 0.02f);
        // A ray running along a cell border (as at a new world's spawn) may have hit the block on
        // the border's negative side, where the floor gives the cell on its positive side.
        Vector3 border = Terrain.GetCubeAt(hitCell) != 0 ? Vector3.zero : new Vector3(point.x == hitCell.x ? 1 : 0, point.y == hitCell.y ? 1 : 0, point.z == hitCell.z ? 1 : 0);
        hitCell -= border;
        addCell -= border;
        return true;
    }

    static Vector3 FloorCell(Vector3 p)
    {
        return new Vector3(Mathf.Floor(p.x), Mathf.Floor(p.y), Mathf.Floor(p.z));
    }

    #endregion

    #region Rendering

    /// <summary>
    /// Renders the player's view into SaveTarget (512x256), for world thumbnails and portals.
    /// </summary>
    public void RenderToTexture()
    {
        RenderTexture target = RenderTexture.GetTemporary(SaveTarget.width, SaveTarget.height, 24);
        RenderTexture previous = mView.targetTexture;
        mView.targetTexture = target;
        mView.Render();

        RenderTexture.active = target;
        SaveTarget.ReadPixels(new Rect(0, 0, SaveTarget.width, SaveTarget.height), 0, 0);
        SaveTarget.Apply();
        RenderTexture.active = null;

        mView.targetTexture = previous;
        RenderTexture.ReleaseTemporary(target);
    }

    /// <summary>
    /// Writes SaveTarget as raw RGBA bytes, row by row, as Portal stores its screenshot.
    /// </summary>
    public void SaveScreenToStream(Stream s)
    {
        Color[] pixels = SaveTarget.GetPixels();
        byte[] data = new byte[pixels.Length * 4];
        for (int i = 0; i < pixels.Length; i++)
        {
            Color32 c = pixels[i];
            data[i * 4 + 0] = c.r;
            data[i * 4 + 1] = c.g;
            data[i * 4 + 2] = c.b;
            data[i * 4 + 3] = c.a;
        }
        s.Write(data, 0, data.Length);
    }

    /// <summary>
    /// Reads what SaveScreenToStream wrote into SaveTarget; a short stream leaves the rest black.
    /// </summary>
    public void LoadScreenFromStream(Stream s)
    {
        byte[] data = new byte[SaveTarget.width * SaveTarget.height * 4];
        int read = 0;
        int n;
        while (read < data.Length && (n = s.Read(data, read, data.Length - read)) > 0)
            read += n;

        Color[] pixels = new Color[data.Length / 4];
        for (int i = 0; i < pixels.Length; i++)
            pixels[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
        SaveTarget.SetPixels(pixels);
        SaveTarget.Apply();
    }

    /// <summary>
    /// Fog starts halfway to the edge of the loaded terrain and is full at its edge; the camera
    /// sees one chunk beyond.
    /// </summary>
    public void RecalcFogRegions(bool fogEnabled)
    {
        float range = DrawRange * Terrain.ChunkSize;
        RenderSettings.fog = fogEnabled;
        RenderSettings.fogStartDistance = range * 0.5f;
        RenderSettings.fogEndDistance = range;
        if (mView != null)
            mView.farClipPlane = range + Terrain.ChunkSize;
    }

    #endregion

    #region Options

    public void SaveOptions()
    {
        Stream s = ApplicationStorage.GetFile(ApplicationStorage.mSettingsPath + mOptionsFileName, FileMode.Create, FileAccess.Write);
        try
        {
            options.Save(s);
        }
        finally
        {
            ApplicationStorage.Close(s);
        }
    }

    /// <summary>
    /// Saved options are XML since version 4; older files are binary.
    /// </summary>
    void LoadOptions()
    {
        string file = ApplicationStorage.mSettingsPath + mOptionsFileName;
        if (!ApplicationStorage.ExistsFile(file))
            return;

        Stream s = ApplicationStorage.GetFile(file, FileMode.Open, FileAccess.Read);
        try
        {
            int first = s.ReadByte();
            s.Position = 0;
            if (first == 0xEF || first == '<')
                options.Load(s);
            else
                options.LoadBinary(s);
        }
        catch (Exception e)
        {
            DebugLog.LogError("Loading options failed", e);
        }
        finally
        {
            ApplicationStorage.Close(s);
        }
    }

    #endregion
}
