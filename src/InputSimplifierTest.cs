/*
 * Test harness that creates its own Game1 and drives it from Unity callbacks. Start gives the game
 * the inspector-assigned materials and textures, calls Reset(false), gives the style and skin to
 * the InputSimplifier singleton and attaches a new Player. Update passes the frame's deltaTime to
 * the game's Update, and OnGUI calls its Draw.
 */
using Discovery.Screens;
using Discovery;
using SollaRio;

using UnityEngine;

public class InputSimplifierTest : MonoBehaviour {

	public LocalizedResources mLocalizedResources;

	public UnityEngine.Material GuiMaterial;
	public UnityEngine.Texture2D titleTexture;
	public Texture2D gradientTexture;

	public UnityEngine.Material SolidMaterial;
	public UnityEngine.Material TransparentMaterial;
	public UnityEngine.Material ItemMaterial;
	public Texture2D GamePadTexture;

	protected Object2D transitionBlend;
	public GUIStyle MainStyle;
	public GUISkin MainSkin;
	public Game1 mGameInstance;
	Discovery.Screens.StartScreen startScreen;

	HUD hud;

	Discovery.Screens.MainMenu mainMenu;
	Discovery.Screens.OptionsMenu optionsMenu;
	Discovery.Screens.InfoScreen infoScreen;

	Discovery.Screens.NWFileDialog fileDiag;

	Discovery.Screens.MaterialSelectionScreen matScreen;



	// Use this for initialization
	void Start () {

		mLocalizedResources = new LocalizedResources();

		mGameInstance = new Game1();

		mGameInstance.SolidMaterial = SolidMaterial;
		mGameInstance.GUIMaterial = GuiMaterial;
		mGameInstance.ItemToolsMaterial = ItemMaterial;
		mGameInstance.GamePadTexture = GamePadTexture;
		mGameInstance.TitleTexture = titleTexture;

		mGameInstance.TransparentMaterial = TransparentMaterial;

		// Every material and texture is assigned before Reset(false) runs.
		mGameInstance.Reset(false);

		InputSimplifier.Instance.MainStyle = MainStyle;
		InputSimplifier.Instance.MainSkin = MainSkin;

		Player me = new Player();
		mGameInstance.Player = me;
	}
	
	// Update is called once per frame
	void Update () {
		mGameInstance.Update(Time.deltaTime);
	}

	void OnGUI ()
	{
		// Unity can call OnGUI several times per frame, once per GUI event, so Draw may run more
		// than once a frame.
		mGameInstance.Draw();
	}
}
