/*
 * Builds and runs the in-game heads-up display: two virtual pads for moving and looking, a
 * full-screen touch pad, a grid of material slots, several round icon buttons and a text readout
 * of position, altitude and sky time. The constructor stores the textures and the screen aspect
 * ratio, registers the screen with InputSimplifier, then calls Init to build every object and
 * ConnectButtons to give gamepad focus to the first slot. Presses go through OnPressed, which
 * offers them to the screen objects, then to the touch pad, and otherwise keeps the input location
 * to move the orientation cube. Clicks, taps and holds that land outside the GUI reach the world
 * only through mMouseClickedDelegate. Keys, the mouse wheel and gamepad directions all change the
 * selected slot through SelectMaterialButton, which keeps exactly one bordered button in step with
 * mSelectedObject.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using UnityEngine;

using SollaRio;

using Stream = System.IO.Stream;

#endregion

namespace Discovery
{
	/// <summary>
	/// mScreenObjects, mSelectedObject and the mSafeRatio and mSafeOffset values are not declared
	/// here, so they come from ScreenSystem.BaseScreen. Objects in mScreenObjects are drawn,
	/// hit-tested and given presses as a group; anything kept outside that list has to be updated
	/// and drawn by hand below.
	/// </summary>
	public class HUD : ScreenSystem.BaseScreen
	{
		#region Declarations

		/// <summary>
		/// Non-touch press that missed the GUI, held from OnPressed until its release event; null
		/// while no such press is being tracked.
		/// </summary>
		protected InputLocation mAssignedInputLocation;

		private float mMoveAreaSize;

		private float mLookAreaSize;

		/// <summary>
		/// 1 enables the look gamepad and any other value enables the touch pad (see
		/// SwitchControl); the C key flips it between 0 and 1.
		/// </summary>
		private int controlscheme = 0;

		private List<Object2D> mDebugObjects;

		private ScreenSystem.VirtualGamePad mMoveArea;
		private ScreenSystem.VirtualGamePad mLookArea;
		/// <summary>
		/// Not added to mScreenObjects, so Update, Draw and OnPressed call it directly.
		/// </summary>
		private ScreenSystem.VirtualTouchPad mLookAreaTouch;
		/// <summary>
		/// The one button whose border is shown; set only through SelectMaterialButton.
		/// </summary>
		private MaterialButton2D mMaterialSelected;
		private List<MaterialButton2D> mMaterialButtons;
		private ScreenSystem.MenuButton2D mHelpButton;
		private Object2D mHelpSymbol;
		private ScreenSystem.MenuButton2D mInfoBack;
		private ScreenSystem.MenuButton2D mFlyBackButton;
		private Object2D mFlySymbol;
		private ScreenSystem.MenuButton2D mScreenShotBackButton;
		private Object2D mScreenShotSymbol;
		private ScreenSystem.MenuButton2D mDebugButton;
		private ScreenSystem.MenuButton2D mPauseBackButton;
		private Object2D mPauseSymbol;
		private ScreenSystem.MenuButton2D mMaterialBackButton;
		private Object2D mMaterialSymbol;
		private Object2D mDeleteInfo;
		private Object2D mDeleteInfoToolDisplay;

		/// <summary>
		/// Neither list is part of mScreenObjects, so RepositionScreenObjectsSafe moves and scales
		/// their items itself.
		/// </summary>
		private List<Object2D> mGamePadObjects;
		private List<Object2D> mOtherObjects;

		private Texture mGuiTexture;
		private Texture mMaterialTexture;
		private Texture mItemTexture;
		private Texture mGamePadTexture;

		private BlockTypeDefinitions mBlockDefinitions;

		private Object2D mMaterialApply_GamePadHelp;

		/// <summary>
		/// Overwritten on every Draw as 1.5 times mSafeRatioX.
		/// </summary>
		private float mTextSize = 1.75f;

		#endregion

		#region Initialization

		/// <summary>
		/// Unit square whose texture v runs opposite to y, so the vertex at y = 1 samples v = 0.
		/// </summary>
		private Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture[] mQuadVertices = new Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture[4];
		/// <summary>
		/// Two segments through the screen centre, vertices 0 and 1 vertical and 2 and 3
		/// horizontal, each reaching 0.005 to either side.
		/// </summary>
		private Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture[] mCrosshairVertices = new Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture[4];

		/// <summary>
		/// When true, pad widths are divided by mRatio so the pads come out square in pixels.
		/// </summary>
		bool mTabletMode = true;
		/// <summary>
		/// Screen width over height, e.g. 1920 x 1080 gives 1.777; every square control multiplies
		/// or divides by it.
		/// </summary>
		float mRatio = 1.0F;
		/// <summary>
		/// Material slot width as a fraction of screen width.
		/// </summary>
		float mButtonSize = 0.04F;

		/// <summary>
		/// Textures and mRatio must be set before Init, because every object built there reads
		/// them; ConnectButtons has to follow Init, since it indexes mMaterialButtons.
		/// </summary>
		public HUD(Texture guiTexture, Texture materialTexture, Texture itemTexture, Texture gamePadTexture, BlockTypeDefinitions blockdefs)
		{
			mGuiTexture = guiTexture;
			mMaterialTexture = materialTexture;
			mItemTexture = itemTexture;
			mGamePadTexture = gamePadTexture;
			mBlockDefinitions = blockdefs;
			// The float cast keeps the division from being done on integers, where 1920 / 1080
			// would give 1.
			mRatio = (float) Screen.width / Screen.height;
			mAssignedInputLocation = null;

			mQuadVertices[0].Position = new Vector3(0, 1f, 0);
			mQuadVertices[0].Color = Color.white;
			mQuadVertices[0].TextureCoordinate = new Vector2(0, 0);

			mQuadVertices[1].Position = new Vector3(1f, 1f, 0);
			mQuadVertices[1].Color = Color.white;
			mQuadVertices[1].TextureCoordinate = new Vector2(1f, 0);

			mQuadVertices[2].Position = new Vector3(0, 0, 0);
			mQuadVertices[2].Color = Color.white;
			mQuadVertices[2].TextureCoordinate = new Vector2(0, 1f);

			mQuadVertices[3].Position = new Vector3(1f, 0, 0);
			mQuadVertices[3].Color = Color.white;
			mQuadVertices[3].TextureCoordinate = new Vector2(1f, 1f);

			// Half-length of each crosshair segment in normalized screen units.
			float crosshairsize = 0.005f;

			mCrosshairVertices[0].Position = new Vector3(0.5f, 0.5f + crosshairsize, 0);
			mCrosshairVertices[0].Color = Color.white;
			mCrosshairVertices[0].TextureCoordinate = new Vector2(0, 0);

			mCrosshairVertices[1].Position = new Vector3(0.5f, 0.5f - crosshairsize, 0);
			mCrosshairVertices[1].Color = Color.white;
			mCrosshairVertices[1].TextureCoordinate = new Vector2(1f, 0);

			mCrosshairVertices[2].Position = new Vector3(0.5f - crosshairsize, 0.5f, 0);
			mCrosshairVertices[2].Color = Color.white;
			mCrosshairVertices[2].TextureCoordinate = new Vector2(0, 1f);

			mCrosshairVertices[3].Position = new Vector3(0.5f + crosshairsize, 0.5f, 0);
			mCrosshairVertices[3].Color = Color.white;
			mCrosshairVertices[3].TextureCoordinate = new Vector2(1f, 1f);



			// Get Inputs.......

			InputSimplifier.Instance.StdControlScreens.Add(this);
			Init();
			ConnectButtons();

		}
		#endregion


		#region Public Members

		protected virtual void RaiseClicked (EventArgs e)
		{
			if (Clicked != null)
				Clicked(this, e);
		}

		public event EventHandler Clicked;

		public float MoveAreaSize {
			get {
				return mMoveAreaSize;
			}
			// The old pad is taken out of mScreenObjects before a new one replaces it, so setting
			// the size repeatedly leaves only one pad. It needs mScreenObjects to exist already.
			// Worked example with value 0.35 and mRatio 1.777 in tablet mode: width 0.35 / 2 /
			// 1.777 = 0.098, height 0.175, which is square on a 1920 x 1080 screen.
			set {
				

				if (mMoveArea != null)
					mScreenObjects.Remove(mMoveArea);

				mMoveAreaSize = value;

				if (mTabletMode)
					mMoveArea = new ScreenSystem.VirtualGamePad(1, mMoveAreaSize / 2f / mRatio, mMoveAreaSize / 2f, mRatio, 0, mGuiTexture);
				else
					mMoveArea = new ScreenSystem.VirtualGamePad(1, mMoveAreaSize / 2f, mMoveAreaSize / 2f, mRatio, 0, mGuiTexture);
					
				mMoveArea.TilesX = 2;
				mMoveArea.TilesY = 2;
				mMoveArea.ActiveTileX = 1;
				mMoveArea.ActiveTileY = 0;
				mMoveArea.Alpha = 0.4f;
				// Offsets the pad from the origin corner by its own width and height, so a bigger
				// pad also sits further in.
				mMoveArea.Position = new Vector3(mMoveArea.Width, mMoveArea.Height, 0);

				mScreenObjects.Add(mMoveArea);
			}
		}

		public float LookAreaSize {
			get {
				return mLookAreaSize;
			}
			// Mirrors the move pad: same sizing, but placed at x = 1 - Width. It also rebuilds the
			// touch pad.
			set {
				
				if (mLookArea != null)
					mScreenObjects.Remove(mLookArea);

				mLookAreaSize = value;

				if (mTabletMode)
					mLookArea = new ScreenSystem.VirtualGamePad(2, mLookAreaSize / 2f / mRatio, mLookAreaSize / 2f, mRatio, 0, mGuiTexture);
				else
					mLookArea = new ScreenSystem.VirtualGamePad(2, mLookAreaSize / 2f, mLookAreaSize / 2f, mRatio, 0, mGuiTexture);

				mLookArea.TilesX = 2;
				mLookArea.TilesY = 2;
				mLookArea.ActiveTileX = 1;
				mLookArea.ActiveTileY = 0;
				mLookArea.Alpha = 0.4f;
				mLookArea.Position = new Vector3(1-mLookArea.Width, mLookArea.Height, 0);

				mScreenObjects.Add(mLookArea);

				// The old pad's handlers are removed first so that a replaced touch pad can no
				// longer call into this HUD.
				if (mLookAreaTouch != null)
				{
					mLookAreaTouch.HoldIntervall -= mLookAreaTouch_HoldIntervall;
					mLookAreaTouch.Clicked -= mLookAreaTouch_Clicked;
				}

				// Covers half the screen in each direction, centred at (0.5, 0.5).
				mLookAreaTouch = new ScreenSystem.VirtualTouchPad(2, 0.5f, 0.5f, mRatio, 0, mGuiTexture);
				mLookAreaTouch.TilesX = 2;
				mLookAreaTouch.TilesY = 2;
				mLookAreaTouch.ActiveTileX = 1;
				mLookAreaTouch.ActiveTileY = 0;
				mLookAreaTouch.Alpha = 0.4f;
				mLookAreaTouch.DiffuseColor = Color.red;
				mLookAreaTouch.Position = new Vector3(0.5f, 0.5f, 0);

				mLookAreaTouch.HoldIntervall += mLookAreaTouch_HoldIntervall;
				mLookAreaTouch.Clicked += mLookAreaTouch_Clicked;

			}
		}

		/// <summary>
		/// A tap on the touch pad is passed on with false, the same flag a left click uses.
		/// </summary>
		void mLookAreaTouch_Clicked (object sender, EventArgs<Vector3> e)
		{
			var pos = e.Value;
			if (mMouseClickedDelegate != null)
				mMouseClickedDelegate(pos, false);
		}

		/// <summary>
		/// A hold that reaches the pad's interval is passed on with true, the same flag a right
		/// click uses.
		/// </summary>
		void mLookAreaTouch_HoldIntervall (object sender, EventArgs<Vector3> e)
		{
			var pos = e.Value;
			if (mMouseClickedDelegate != null)
				mMouseClickedDelegate(pos, true);
		}


		/// <summary>
		/// Both look controls are disabled first, so exactly one is active afterwards: mode 1 turns
		/// on the look gamepad and any other mode turns on the touch pad.
		/// </summary>
		public void SwitchControl(int mode)
		{

			
			controlscheme = mode;
			mLookArea.Enabled = false;
			mLookAreaTouch.Enabled = false;
			if (mode == 1) mLookArea.Enabled = true;
			else mLookAreaTouch.Enabled = true;
		}

		/// <summary>
		/// Works out which of the two pad positions is on the left by comparing x, whatever the
		/// current layout. Mode 0 puts the move pad on the left and any other mode puts it on the
		/// right. Example: with move at x 0.098 and look at 0.902, mode 1 gives look 0.098 and move
		/// 0.902, and running mode 1 again keeps that layout.
		/// </summary>
		public void SwitchLeftRight(int mode)
		{
			Vector3 nonswitch = mMoveArea.Position;
			Vector3 switched = mLookArea.Position;
			
			if(switched.x < nonswitch.x) { nonswitch = mLookArea.Position; switched = mMoveArea.Position; };

			if(mode == 0)
			{
				mMoveArea.Position = nonswitch;
				mLookArea.Position = switched;
			}else{
				mLookArea.Position = nonswitch;
				mMoveArea.Position = switched;
			} 
		}

		public ScreenSystem.VirtualGamePad MoveArea {
			get {
				return mMoveArea;
			}
		}


		public ScreenSystem.VirtualGamePad LookArea {
			get {
				return mLookArea;
			}
		}

		public ScreenSystem.VirtualTouchPad LookAreaTouch {
			get {
				return mLookAreaTouch;
			}
		}

		public MaterialButton2D MaterialSelected {
			get {
				return mMaterialSelected;
			}
		}

		public List<MaterialButton2D> MaterialButtons {
			get {
				return mMaterialButtons;
			}
		}


		public BlockTypeDefinitions BlockDefinitions
		{
			get { return mBlockDefinitions ; }
			set { mBlockDefinitions = value; }
		}


		#endregion


		#region Private Methods
		/// <summary>
		/// Runs after Init, so mMaterialButtons already holds buttons. With a gamepad, focus starts
		/// on the first slot.
		/// </summary>
		private void ConnectButtons()
		{

			if (InputSimplifier.Instance.IsGamePadSupported) {
				mSelectedObject = mMaterialButtons [0];
			}
		}


		/// <summary>
		/// Order matters here. mScreenObjects has to exist before the pad size setters add to it,
		/// and mOtherObjects before the symbols are added. The info, fly and help buttons must be
		/// positioned and the material grid built before InitGamePadHelper anchors icons to them.
		/// RepositionScreenObjectsSafe comes last, because it walks mGamePadObjects.
		/// </summary>
		private void Init()
		{
			mScreenObjects = new List<ScreenSystem.ScreenObject2D>();

			MoveAreaSize = 0.35f;
			LookAreaSize = 0.35f;

			mDebugObjects = new List<Object2D>();
			mMaterialButtons = new List<MaterialButton2D>();
			mOtherObjects = new List<Object2D>();

			mHelpButton = new ScreenSystem.MenuButton2D(0.04f, 0.04f, 0f, mGuiTexture);
			// Makes the button square in pixels: 0.04 of the width is 76.8 px on 1920, and 0.04 x
			// 1.777 of the height is also 76.8 px on 1080.
			mHelpButton.Height = mHelpButton.Width * mRatio;
			mHelpButton.Position = new Vector3(0.95f, 0.76f, 0);
			mHelpButton.DiffuseColor = Color.white;

			mHelpButton.TilesX = 2;
			mHelpButton.TilesY = 2;
			mHelpButton.ActiveTileX = 1;
			mHelpButton.ActiveTileY = 0;
			mHelpButton.Alpha = 0.5f;

			mHelpButton.Clicked += mHelpButton_Clicked;

			mHelpSymbol = new Object2D(mHelpButton.Width, mHelpButton.Height, 0f, mGuiTexture);
			mHelpSymbol.Height = mHelpButton.Width * mRatio;
			mHelpSymbol.Position = mHelpButton.Position;
			mHelpSymbol.TilesX = 8;
			mHelpSymbol.TilesY = 8;
			mHelpSymbol.ActiveTileX = 3;
			mHelpSymbol.ActiveTileY = 2;
			mHelpSymbol.Alpha = 1f;

			mInfoBack = new ScreenSystem.MenuButton2D(0.15f, 0.075f, 0f, mGuiTexture);
			mInfoBack.Position = new Vector3(0.15f, 0.91f, 0);
			mInfoBack.DiffuseColor = ColorExt.BurlyWood;
			mInfoBack.TilesX = 2;
			mInfoBack.TilesY = 2;
			mInfoBack.ActiveTileX = 1;
			mInfoBack.ActiveTileY = 0;
			mInfoBack.Alpha = 0.3f;

			mInfoBack.Clicked += mInfoBack_Clicked;
			mScreenObjects.Add(mInfoBack);

			// Without a hardware back button, the info button moves to x = 0.1 + 0.15 = 0.25.
			if (!InputSimplifier.Instance.IsHWBackSupported) {
				mInfoBack.Position.x = 0.1f + mInfoBack.Width;
			}



			mFlyBackButton = new ScreenSystem.MenuButton2D(0.04f, 0.04f, 0f, mGuiTexture);
			mFlyBackButton.Height = mFlyBackButton.Width * mRatio;
			mFlyBackButton.Position = new Vector3(0.95f, 0.92f, 0);
			mFlyBackButton.DiffuseColor = Color.red;

			mFlyBackButton.TilesX = 2;
			mFlyBackButton.TilesY = 2;
			mFlyBackButton.ActiveTileX = 1;
			mFlyBackButton.ActiveTileY = 0;
			mFlyBackButton.Alpha = 0.5f;

			mFlyBackButton.Clicked += mFlyButton_Clicked;
			mScreenObjects.Add(mFlyBackButton);

			mFlySymbol = new Object2D(mFlyBackButton.Width, mFlyBackButton.Height, 0f, mGuiTexture);
			mFlySymbol.Height = mFlyBackButton.Width * mRatio;
			mFlySymbol.Position = mFlyBackButton.Position;
			mFlySymbol.TilesX = 8;
			mFlySymbol.TilesY = 8;
			mFlySymbol.ActiveTileX = 0;
			mFlySymbol.ActiveTileY = 2;
			mFlySymbol.Alpha = 1f;

			mOtherObjects.Add(mFlySymbol);


			mMaterialBackButton = new ScreenSystem.MenuButton2D(0.04f, 0.04f, 0f, mGuiTexture);
			mMaterialBackButton.Height = mMaterialBackButton.Width * mRatio;
			mMaterialBackButton.Position = new Vector3(0.05f, 0.76f, 0);
			mMaterialBackButton.DiffuseColor = Color.white;

			mMaterialBackButton.TilesX = 2;
			mMaterialBackButton.TilesY = 2;
			mMaterialBackButton.ActiveTileX = 1;
			mMaterialBackButton.ActiveTileY = 0;
			mMaterialBackButton.Alpha = 0.5f;

			// The material button's click opens the same material selection screen as holding a
			// slot.
			mMaterialBackButton.Clicked += mMaterialButton_Holding;
			mScreenObjects.Add(mMaterialBackButton);


			// The symbol is 70% of the button's width, and its height is recomputed from that
			// width to stay square.
			mMaterialSymbol = new Object2D(mMaterialBackButton.Width * 0.7f, mMaterialBackButton.Height * 0.7f, 0f, mGuiTexture);
			mMaterialSymbol.Height = mMaterialSymbol.Width * mRatio;
			mMaterialSymbol.Position = mMaterialBackButton.Position;
			mMaterialSymbol.TilesX = 8;
			mMaterialSymbol.TilesY = 8;
			mMaterialSymbol.ActiveTileX = 0;
			mMaterialSymbol.ActiveTileY = 0;
			mMaterialSymbol.Alpha = 1f;

			mOtherObjects.Add(mMaterialSymbol);


			mScreenShotBackButton = new ScreenSystem.MenuButton2D(0.04f, 0.04f, 0f, mGuiTexture);
			mScreenShotBackButton.Height = mScreenShotBackButton.Width * mRatio;
			mScreenShotBackButton.Position = new Vector3(0.95f, 0.6f, 0);
			mScreenShotBackButton.DiffuseColor = Color.white;

			mScreenShotBackButton.TilesX = 2;
			mScreenShotBackButton.TilesY = 2;
			mScreenShotBackButton.ActiveTileX = 1;
			mScreenShotBackButton.ActiveTileY = 0;
			mScreenShotBackButton.Alpha = 0.5f;

			mScreenShotBackButton.Clicked += mScreenShotBackButton_Clicked;

			mScreenShotSymbol = new Object2D(mScreenShotBackButton.Width, mScreenShotBackButton.Height, 0f, mGuiTexture);
			mScreenShotSymbol.Height = mScreenShotBackButton.Width * mRatio;
			mScreenShotSymbol.Position = mScreenShotBackButton.Position;
			mScreenShotSymbol.TilesX = 8;
			mScreenShotSymbol.TilesY = 8;
			mScreenShotSymbol.ActiveTileX = 2;
			mScreenShotSymbol.ActiveTileY = 2;
			mScreenShotSymbol.Alpha = 1f;


			mOtherObjects.Add(mScreenShotSymbol);

			mDebugButton = new ScreenSystem.MenuButton2D(0.05f, 0.05f, 0f, mGuiTexture);
			mDebugButton.Height = mDebugButton.Width * mRatio;
			mDebugButton.Position = new Vector3(0.8f, 0.91f, 0);
			mDebugButton.DiffuseColor = Color.blue;

			mDebugButton.TilesX = 2;
			mDebugButton.TilesY = 2;
			mDebugButton.ActiveTileX = 1;
			mDebugButton.ActiveTileY = 0;
			mDebugButton.Alpha = 0.5f;

			mDebugButton.Clicked += mDebugButton_Clicked;

			// Square in pixels and invisible at first; Draw sets its alpha, colour and position
			// from the touch pad on every frame.
			mDeleteInfo = new Object2D(0.2f / mRatio, 0.2f, 0f, mGuiTexture);
			mDeleteInfo.TilesX = 8;
			mDeleteInfo.TilesY = 8;
			mDeleteInfo.ActiveTileX = 6;
			mDeleteInfo.ActiveTileY = 6;
			mDeleteInfo.Alpha = 0.0f;
			mDeleteInfo.Position = Vector3.zero;

			// Uses the item texture's 16 x 16 tile grid and also starts invisible.
			mDeleteInfoToolDisplay = new Object2D(0.05f / mRatio, 0.05f, 0f, mItemTexture);
			mDeleteInfoToolDisplay.TilesX = 16;
			mDeleteInfoToolDisplay.TilesY = 16;
			mDeleteInfoToolDisplay.ActiveTileX = 1;
			mDeleteInfoToolDisplay.ActiveTileY = 6;
			mDeleteInfoToolDisplay.Alpha = 0.0f;
			mDeleteInfoToolDisplay.Position = Vector3.zero;

			// Builds up to a 6 x 2 grid centred on x 0.5, y 0.04 x 3.5 = 0.14.
			CreateMaterialButtons(6, 2, mButtonSize, mMaterialButtons, new Vector3(0.5f, 0 + mButtonSize * 3.5f, 0));

			InitGamePadHelper();

			ReInitDefaultMaterialSlots();

			SelectMaterialButton(mMaterialButtons[0]);

			InputSimplifier.Instance.MouseWheelChanged += InputPlayer0_MouseWheelChanged;

			RepositionScreenObjectsSafe(true);
		}

		/// <summary>
		/// Disposes and removes any earlier buttons, then fills the grid row by row, giving each
		/// slot the next defined block ID. It stops as soon as every defined ID is used, so the
		/// grid can end short. ReInitDefaultMaterialSlots indexes slots 0 to 11, so it needs at
		/// least 12 buttons.
		/// </summary>
		private void CreateMaterialButtons(int xCount, int yCount, float materialButtonsSize, List<MaterialButton2D> buttonList, Vector3 anchor)
		{
			foreach (MaterialButton2D m in buttonList)
			{
				mScreenObjects.Remove(m);
				m.Dispose();
			}
			buttonList.Clear();

			int cntr = 0;
			int definedCount = mBlockDefinitions.mDefinedIDs.Length;
			for (int j = 0; j < yCount; j++)
			{
				for (int i = 0; i < xCount; i++)
				{

					MaterialButton2D cur = new MaterialButton2D(materialButtonsSize, materialButtonsSize, 0f, mMaterialTexture, mItemTexture, mGuiTexture,mBlockDefinitions);
					cur.Alpha = 1f;
					cur.Height = cur.Width * mRatio;
					cur.InitBillBoard();
					cur.MaterialType = mBlockDefinitions.mDefinedIDs[cntr];
					// Centres the grid on the anchor. With a width of 0.04, column i = 0 lands at
					// (0 - 2.5) x 0.04 x 2.2 = -0.22 and i = 5 at +0.22; row j = 0 lands at +0.07
					// and j = 1 at -0.07.
					Vector3 relpos = new Vector3((i - (xCount - 1) / 2f) * cur.Width * 2.2f, (j - (yCount - 1) / 2f) * -cur.Width * 3.5f, 0); ;
					cur.Position = anchor + relpos;
					cur.Clicked += mMaterialButton_Clicked;
					cur.SupportsHolding = true;
					cur.Holding += mMaterialButton_Holding;
					buttonList.Add(cur);
					mScreenObjects.Add(cur);




					// Links to the slot one row up and to the slot on the left, setting both
					// directions of each link.
					if (j > 0)
					{
						MaterialButton2D b = buttonList[cntr - xCount];
						cur.Top = b;
						b.Bottom = cur;
					}

					if (i > 0)
					{
						MaterialButton2D l = buttonList[cntr - 1];
						cur.Left = l;
						l.Right = cur;
					}

					// Wrap-around: the last slot in a row links right to the first slot in that
					// row, and the last row links down to row 0. In a 6 x 2 grid, slot 11 gets
					// Right = 6 and Bottom = 5, so Top and Bottom both point to the other row.
					if (i == xCount - 1)
					{
						MaterialButton2D l = buttonList[cntr - i];
						cur.Right = l;
						l.Left = cur;
					}

					if (j == yCount - 1)
					{
						MaterialButton2D l = buttonList[cntr - j * xCount];
						cur.Bottom = l;
						l.Top = cur;
					}

					cntr++;

					if (cntr == definedCount)
						return;

				}
			}
		}
		bool mOneTimeError= true;
		private Vector3 lastHitCubePosInt = Vector3.zero;
		/// <summary>
		/// Maps each helper icon and symbol from its current position into the safe area as pos x
		/// ratio + offset. For example, a ratio of 0.9 and offset of 0.05 move x 0.95 to 0.905.
		/// Because it starts from the current values, every call applies the mapping again. When
		/// resize is set, sizes are scaled by the same ratios.
		/// </summary>
		internal override void RepositionScreenObjectsSafe(bool resize)
		{
			if (mOneTimeError) {
				Debug.LogError ("NotFinished");
				mOneTimeError = false;
			}
			base.RepositionScreenObjectsSafe(resize);

			foreach (var obj in mGamePadObjects)
			{
				var pos = obj.Position;
				obj.Position = new Vector3(pos.x * mSafeRatioX + mSafeOffsetX, pos.y * mSafeRatioY + mSafeOffsetY, pos.z);

				if(resize)
				{
					obj.Width = obj.Width * mSafeRatioX;
					obj.Height = obj.Height * mSafeRatioY;
				}
			}

			foreach (var obj in mOtherObjects)
			{
				var pos = obj.Position;
				obj.Position = new Vector3(pos.x * mSafeRatioX + mSafeOffsetX, pos.y * mSafeRatioY + mSafeOffsetY, pos.z);
				if(resize)
				{
					obj.Width = obj.Width * mSafeRatioX;
					obj.Height = obj.Height * mSafeRatioY;
				}
			}

		}

		float GamePadHelpSize = 0.04f;
		float GamePadHelpSize2 = 0.03f;
		/// <summary>
		/// Places the gamepad hint icons next to the first material slot, the fly button, the help
		/// button and the info button, so those must already be positioned. Draw later moves
		/// mMaterialApply_GamePadHelp to follow the selection.
		/// </summary>
		private void InitGamePadHelper()
		{
			mGamePadObjects = new List<Object2D>();

			{
				var slot1 = new Object2D(GamePadHelpSize, GamePadHelpSize, 0f, mGamePadTexture);
				slot1.Height = GamePadHelpSize * mRatio;
				slot1.Position = mMaterialButtons[0].Position + new Vector3(-GamePadHelpSize * 1.5f, GamePadHelpSize * 1.5f, 0f);
				slot1.TilesX = 4;
				slot1.TilesY = 4;
				slot1.ActiveTileX = 0;
				slot1.ActiveTileY = 0;
				slot1.Alpha = 1f;
				mGamePadObjects.Add(slot1);


				mMaterialApply_GamePadHelp = new Object2D(GamePadHelpSize, GamePadHelpSize, 0f, mGamePadTexture);
				mMaterialApply_GamePadHelp.Height = GamePadHelpSize * mRatio;
				mMaterialApply_GamePadHelp.Position = mMaterialButtons[0].Position + new Vector3(GamePadHelpSize * 1.0f / mRatio, -GamePadHelpSize * 1.0f , 0f);
				mMaterialApply_GamePadHelp.TilesX = 4;
				mMaterialApply_GamePadHelp.TilesY = 4;
				mMaterialApply_GamePadHelp.ActiveTileX = 0;
				mMaterialApply_GamePadHelp.ActiveTileY = 1;
				mMaterialApply_GamePadHelp.Alpha = 1f;
				mGamePadObjects.Add(mMaterialApply_GamePadHelp);


				var center = new Object2D(GamePadHelpSize2, GamePadHelpSize2, 0f, mGamePadTexture);
				center.Height = GamePadHelpSize2 * mRatio;
				center.Position = mFlyBackButton.Position + new Vector3(-GamePadHelpSize * 1.0f, GamePadHelpSize * 1.0f, 0f);
				center.TilesX = 4;
				center.TilesY = 4;
				center.ActiveTileX = 1;
				center.ActiveTileY = 3;
				center.Alpha = 1f;
				mGamePadObjects.Add(center);


				var slot0 = new Object2D(GamePadHelpSize, GamePadHelpSize, 0f, mGamePadTexture);
				slot0.Height = GamePadHelpSize * mRatio;
				slot0.Position = mHelpButton.Position + new Vector3(-GamePadHelpSize * 1.0f, GamePadHelpSize * 1.0f, 0f);
				slot0.TilesX = 4;
				slot0.TilesY = 4;
				slot0.ActiveTileX = 3;
				slot0.ActiveTileY = 1;
				slot0.Alpha = 1f;
				mGamePadObjects.Add(slot0);



				var xButton = new Object2D(GamePadHelpSize, GamePadHelpSize, 0f, mGamePadTexture);
				xButton.Height = GamePadHelpSize * mRatio;
				xButton.Position = mInfoBack.Position + new Vector3(mInfoBack.Width * 0.5f + GamePadHelpSize * 1.5F, GamePadHelpSize * 1.0f, 0f);
				xButton.TilesX = 4;
				xButton.TilesY = 4;
				xButton.ActiveTileX = 2;
				xButton.ActiveTileY = 1;
				xButton.Alpha = 1f;
				mGamePadObjects.Add(xButton);
				
			}
		}

		/// <summary>
		/// Counts a point as inside the GUI only when ContainsPoint returns Contains for some
		/// object in mScreenObjects. It returns on the first hit. The touch pad is not checked.
		/// </summary>
		internal bool CheckClickInGui(Vector3 pos)
		{
			foreach (var obj in mScreenObjects)
			{
				if (obj.ContainsPoint(pos) == Microsoft.Xna.Framework.ContainmentType.Contains)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Ignores clicks on the GUI and all clicks while ForceTouch is set. With a non-touch input
		/// in Game style, the target is the screen centre rather than the cursor. A right click is
		/// passed on with true. A left click is passed on only while the touch pad is disabled;
		/// otherwise taps reach the delegate through the touch pad's Clicked event.
		/// </summary>
		internal override void OnMouseButtonClicked(KeyCode but, Vector3 pos)
		{
			if(CheckClickInGui(pos) || AppSettings.Instance.ForceTouch)
				return;

			var resultPos = InputSimplifier.Instance.MousePosNormalized;
			if (InputSimplifier.Instance.CurrentInputMethod != InputSimplifier.InputMethod.Touch &&
				InputSimplifier.Instance.InputStyle == InputSimplifier.InputMode.Game) {
				resultPos = new Vector3 (0.5f, 0.5F, 0);
			}

			if (InputSimplifier.Instance.IsGamePadSupported) {
				Debug.LogError ("NotFinished");

			}
			
			if (but == InputSimplifier.Instance.mouseButtonRightMap && mMouseClickedDelegate != null)
				mMouseClickedDelegate(resultPos, true);//false = left, true = right

			if (but==InputSimplifier.Instance.mouseButtonLeftMap && !mLookAreaTouch.Enabled && mMouseClickedDelegate != null)
				mMouseClickedDelegate(resultPos, false);
		}

		/// <summary>
		/// Acts only while this HUD is the current screen. It steps the selection by e.Value / 120
		/// slots backwards, so values below 120 in magnitude change nothing. Example with 12 slots:
		/// slot 0 and a value of 120 give i = -1, and C#'s % keeps the sign, so -1 % 12 = -1, which
		/// the fix-up turns into 11.
		/// </summary>
		private void InputPlayer0_MouseWheelChanged(object sender, EventArgs<int> e)
		{
			if (InputSimplifier.Instance.CurrentScreen != this)
				return;

			for (int i = 0; i < mMaterialButtons.Count; i++)
			{
				MaterialButton2D m = mMaterialButtons[i];
				if (m == mMaterialSelected)
				{
					i -= e.Value / 120;

					i = i % mMaterialButtons.Count;
					if (i < 0)
						i += mMaterialButtons.Count;

					SelectMaterialButton(mMaterialButtons[i]);

					return;
				}
			}
		}
		/// <summary>
		/// Fixed slot contents for slots 0 to 11. The last line then overwrites slot Count - 1, so
		/// with 12 buttons slot 11 ends up as firegenerator instead of lava.
		/// </summary>
		public void ReInitDefaultMaterialSlots()
		{
			mMaterialButtons[0].MaterialType = (int)BlockType.fab_13;
			mMaterialButtons[1].MaterialType = (int)BlockType.grass;
			mMaterialButtons[2].MaterialType = (int)BlockType.bluerock;
			mMaterialButtons[3].MaterialType = (int)BlockType.stone;
			mMaterialButtons[4].MaterialType = (int)BlockType.water1;
			mMaterialButtons[5].MaterialType = (int)BlockType.fab_12;
			mMaterialButtons[6].MaterialType = (int)BlockType.leaf;
			mMaterialButtons[7].MaterialType = (int)BlockType.standardblocks;
			mMaterialButtons[8].MaterialType = (int)BlockType.fab_14;
			mMaterialButtons[9].MaterialType = (int)BlockType.sand;
			mMaterialButtons[10].MaterialType = (int)BlockType.wood;
			mMaterialButtons[11].MaterialType = (int)BlockType.lava;
			mMaterialButtons[mMaterialButtons.Count - 1].MaterialType = (int)BlockType.firegenerator;
		}

		private void mHelpButton_Clicked(object sender, EventArgs e)
		{
			UnityEngine.Debug.LogError("NotFinished");
		}

		#region functionality
		

		private void mDebugButton_Clicked(object sender, EventArgs e)
		{
		}

		private void mFlyButton_Clicked(object sender, EventArgs e)
        {
			SwitchFlyMode();
        }

		/// <summary>
		/// Toggles the game's FlyMode: blue button and symbol tile 1 while flying, red button and
		/// tile 0 otherwise.
		/// </summary>
		internal void SwitchFlyMode()
		{
			if (!Game1.Instance.FlyMode)
			{
				Game1.Instance.FlyMode = true;
				mFlyBackButton.DiffuseColor = Color.blue;
			}
			else
			{
				Game1.Instance.FlyMode = false;
				mFlyBackButton.DiffuseColor = Color.red;
			}
			mFlySymbol.ActiveTileX = Game1.Instance.FlyMode ? 1 : 0;
		}

		private void mPauseButton_Clicked(object sender, EventArgs e)
		{
			UnityEngine.Debug.LogError ("NotFinished");
		}

		private void mScreenShotBackButton_Clicked(object sender, EventArgs e)
		{
			UnityEngine.Debug.LogError ("NotFinished");
		}

		private void mInfoBack_Clicked(object sender, EventArgs e)
		{
			Game1.Instance.ShowPortalMenu();
		}

		/// <summary>
		/// Shared by the slots' Holding event and the material button's Clicked event.
		/// </summary>
		private void mMaterialButton_Holding(object sender, EventArgs e)
		{
			Game1.Instance.ShowMaterialSelection();
		}

		private void mMaterialButton_Clicked(object sender, EventArgs e)
		{
			MaterialButton2D mb = (MaterialButton2D)sender;
			SelectMaterialButton(mb);
		}

		/// <summary>
		/// Clears every border before marking sel, so only one slot is highlighted, and also moves
		/// gamepad focus to it. sel must not be null.
		/// </summary>
		public void SelectMaterialButton(MaterialButton2D sel)
		{
			foreach (MaterialButton2D b in mMaterialButtons)
				b.ShowBorder = false;
			mMaterialSelected = sel;
			mSelectedObject = mMaterialSelected;
			mMaterialSelected.ShowBorder = true;
		}

		#endregion

		#endregion


		#region Update and Draw

		/// <summary>
		/// In Gui style, every screen object receives the press, because the loop does not stop at
		/// the first hit; in Game style they are skipped. Next the touch pad may claim the press. A
		/// press that is still unclaimed from a non-touch input is kept as mAssignedInputLocation,
		/// but only if none is held already. The return value tells the caller whether the GUI used
		/// the press.
		/// </summary>
		public override bool OnPressed(InputLocation il)
		{
			var isInGui = false;
			if (InputSimplifier.Instance.InputStyle == InputSimplifier.InputMode.Gui) {

				foreach (var obj in mScreenObjects) {
					if(obj.OnPressed(il))
						isInGui = true;
				}
			}

			if(!isInGui)
			{
				if(mLookAreaTouch.OnPressed(il))
					isInGui = true;

				if(!isInGui)
				{
					if (InputSimplifier.Instance.CurrentInputMethod != InputSimplifier.InputMethod.Touch)
						if (mAssignedInputLocation == null)
						{
							mAssignedInputLocation = il;
							mAssignedInputLocation.InputLocationStateChanged += mAssignedInputLocation_InputLocationStateChanged;
						}
				}
			}

			return isInGui;
		}

		/// <summary>
		/// While the tracked press is held, each state change moves the orientation cube to the
		/// press location. On release the handler is detached first, then the field is cleared and
		/// the cube is parked at (0, 10000, 0).
		/// </summary>
		protected void mAssignedInputLocation_InputLocationStateChanged(object sender, InputLocationStateChangedEventArgs e)
		{
			if( e.NewState == InputState.Released)
			{
				mAssignedInputLocation.InputLocationStateChanged -= mAssignedInputLocation_InputLocationStateChanged;
				// The same click reaches OnMouseButtonClicked, which places the block; the release
				// only ends the preview.
				mAssignedInputLocation = null;
				Game1.Instance.SetOrientationCube(new Vector3(0, 10000, 0));
			}
			else
			{
				
				Game1.Instance.SetOrientationCube(mAssignedInputLocation.Location);
			}
		}
		
		/// <summary>
		/// Only the three pads are updated here; the buttons are not advanced by this method.
		/// </summary>
		public override void Update(float msec)
		{
			mMoveArea.Update(msec);
			mLookArea.Update(msec);
			mLookAreaTouch.Update(msec);

			if (mOneTimeError) {
				Debug.LogError ("NotFinished");
				mOneTimeError = false;
			}
		}

		

		public override void Draw()
		{
			// Keeps the apply hint just right of and below whichever object has focus, with the
			// offset scaled to the safe area.
			if(mSelectedObject!=null)
			mMaterialApply_GamePadHelp.Position = mSelectedObject.Position + new Vector3(GamePadHelpSize * mSafeRatioX/ mRatio, -GamePadHelpSize * mSafeRatioY, 0f); 
			
			// Text column starts 0.85 of the info button's width left of its x, and 0.05 of the
			// safe height up.
			float x = mInfoBack.Position.x - mInfoBack.Width * 0.85f;
			float y = 0.05f * mSafeRatioY;
			
			foreach (var obj in mScreenObjects)
			{
				obj.Draw();
			}

			if (InputSimplifier.Instance.CurrentInputMethod == InputSimplifier.InputMethod.Touch) {
				foreach (var obj in mDebugObjects) {
					obj.Draw ();
				}
			}

			mMaterialSymbol.Draw();
			mFlySymbol.Draw();
			
			mLookAreaTouch.Draw();


			// Fades the hold indicator in as the hold advances: held time over threshold, capped
			// at 1, and hidden below 0.2. For example, 0.3 s of a 1 s threshold gives alpha 0.3,
			// while 0.1 s gives 0. The indicator follows the current touch point.
			mDeleteInfo.Alpha = System.Math.Min(1f, mLookAreaTouch.mHoldIntervallTime / mLookAreaTouch.mHoldTimeThreshhold);
			if (mDeleteInfo.Alpha < 0.2f)
				mDeleteInfo.Alpha = 0f;
			mDeleteInfo.Position = mLookAreaTouch.mCurrPos;
			
			// Hidden whenever the touch pad is not pressed, whatever the hold time.
			if (!mLookAreaTouch.IsPressed)
            {
				mDeleteInfo.Alpha = 0f;
            }
			
			// Once the hold has fired, the indicator turns solid red and the tool icon is drawn
			// beside it, shifted by half the indicator's size plus the icon's own size on each
			// axis.
			if (mLookAreaTouch.mHoldTriggered)
			{
                mDeleteInfo.DiffuseColor = Color.red;
				mDeleteInfo.Alpha = 1f;
				mDeleteInfoToolDisplay.Alpha = 1f;
				mDeleteInfoToolDisplay.Position = mDeleteInfo.Position + new Vector3(- mDeleteInfo.Width * 0.5f - mDeleteInfoToolDisplay.Width, mDeleteInfo.Height * 0.5f + mDeleteInfoToolDisplay.Height, 0);
				
				mDeleteInfoToolDisplay.Draw();
			}
			else
			{
				mDeleteInfo.DiffuseColor = Color.white;
			}
			if (mOneTimeError) {
				Debug.LogError ("NotFinished");
				mOneTimeError = false;
			}
			mDeleteInfo.Draw();

			if (mOneTimeError) {
				Debug.LogError ("NotFinished");
				mOneTimeError = false;
			}

			Vector3 pos = Game1.Instance.Player.mPosition;

			// Text scales with the safe-area width, and the readout uses 65% of that size.
			mTextSize =  1.5f * mSafeRatioX;
			// The int casts truncate toward zero, so x = -0.7 shows as 0. Only x and z are shown
			// here; y appears as the altimeter.
			string xyz = (coord + (int)pos.x  + " , " + (int)pos.z) + String.Empty;
			InputSimplifier.DrawStringInternal(xyz, new Vector3(x, y, 0), 0, mTextSize * 0.65f, InputSimplifier.Instance.MainStyle, ColorExt.AntiqueWhite);
			xyz = (altimeter + (int)pos.y + " m");
			InputSimplifier.DrawStringInternal(xyz, new Vector3(x, y + 0.0375f, 0), 0, mTextSize * 0.65f, InputSimplifier.Instance.MainStyle, ColorExt.AntiqueWhite);

			long worldSeconds = (long)Game1.Instance.Terrain.MSec;
			long days = (worldSeconds / (60 * 60 * 24));
			long hours = (worldSeconds / (60 * 60)) % 24;
			long min = (worldSeconds / 60) % 60;
			long sec = worldSeconds % 60;

			xyz = (time + days + "d " + hours.ToString("D2") + ":" + min.ToString("D2") + ":" + sec.ToString("D2") + string.Empty);


			var sky = Game1.Instance.Sky;
			// D2 pads hours and minutes to two digits, so 7:5 shows as 07:05.
			string timexyz = (time + sky.Hour.ToString("D2")+ ":" + sky.Min.ToString("D2")+ string.Empty);
			InputSimplifier.DrawStringInternal(timexyz,
			                                   new Vector3(x, y + 0.075f, 0), 0, mTextSize * 0.65f, InputSimplifier.Instance.MainStyle, ColorExt.AntiqueWhite);


			// Shown only for touch input in Gui style; the text names Left Control, but
			// OnKeyChanged also toggles the style on Left Alt.
			if (InputSimplifier.Instance.CurrentInputMethod == InputSimplifier.InputMethod.Touch 
			    && InputSimplifier.Instance.InputStyle == InputSimplifier.InputMode.Gui)
			{
				x = 0.5f;
				y = 0.4f;
				const float dlt = 0.0475f;

				InputSimplifier.DrawStringInternal("GUI-Mode.",
				                                   new Vector3(x, y, 0), 1, mTextSize * 0.85f, InputSimplifier.Instance.MainStyle, ColorExt.AntiqueWhite);

				y += dlt;
				InputSimplifier.DrawStringInternal("Hit Left Control to get back to Game-Mode", new Vector3(x, y, 0), 1, mTextSize * 0.85f,
				                                   InputSimplifier.Instance.MainStyle, ColorExt.AntiqueWhite);
				y += dlt;
			}
			
			// The position uses x and y as left by the block above, so the debug line moves when
			// the Gui hint is shown.
			if(AppSettings.Instance.DebugMode)
			{
				string vt = mLookAreaTouch.VirtualTouch.ToString();

				InputSimplifier.DrawStringInternal(vt,
				                                   new Vector3(x, y + 0.225f, 0), 0, mTextSize * 0.8f, InputSimplifier.Instance.MainStyle, ColorExt.AntiqueWhite);
			}
		}

		public Object2D GetDebugObject2D()
		{
			if (mOneTimeError) {
				Debug.LogError ("NotFinished");
				mOneTimeError = false;
			}
			return null;
		}

		/// <summary>
		/// List.Remove does nothing when obj is not in the list.
		/// </summary>
		public void FreeDebugObject2D(Object2D obj)
		{
			mDebugObjects.Remove(obj);
		}

		#endregion
		
		/// <summary>
		/// Only digital input moves focus, along the neighbour links set in CreateMaterialButtons,
		/// which wrap at the edges; nothing happens at a missing link or with no focus. A slot
		/// reached this way also becomes the selected material.
		/// </summary>
		internal override void GoUp(bool digital)
		{
			if (mSelectedObject == null || mSelectedObject.Top == null || !digital)
				return;

			mSelectedObject = mSelectedObject.Top;
			if (mSelectedObject is MaterialButton2D)
			{
				MaterialButton2D mb = (MaterialButton2D)mSelectedObject;
				SelectMaterialButton(mb);
			}
		}
		/// <summary>
		/// Same as GoUp, following Bottom links.
		/// </summary>
		internal override void GoDown(bool digital)
		{
			if (mSelectedObject == null || mSelectedObject.Bottom == null || !digital)
				return;

			mSelectedObject = mSelectedObject.Bottom;
			if (mSelectedObject is MaterialButton2D)
			{
				MaterialButton2D mb = (MaterialButton2D)mSelectedObject;
				SelectMaterialButton(mb);
			}
		}
		/// <summary>
		/// Same as GoUp, following Left links.
		/// </summary>
		internal override void GoLeft(bool digital)
		{
			if (mSelectedObject == null || mSelectedObject.Left == null || !digital)
				return;

			mSelectedObject = mSelectedObject.Left;
			if (mSelectedObject is MaterialButton2D)
			{
				MaterialButton2D mb = (MaterialButton2D)mSelectedObject;
				SelectMaterialButton(mb);
			}
		}
		/// <summary>
		/// Same as GoUp, following Right links.
		/// </summary>
		internal override void GoRight(bool digital)
		{
			if (mSelectedObject == null || mSelectedObject.Right == null || !digital)
				return;

			mSelectedObject = mSelectedObject.Right;
			if (mSelectedObject is MaterialButton2D)
			{
				MaterialButton2D mb = (MaterialButton2D)mSelectedObject;
				SelectMaterialButton(mb);
			}
		}

		/// <summary>
		/// Only presses act; releases are ignored. Left Control or Left Alt switches the style to
		/// Game from any other style, and from Game to Gui.
		/// </summary>
		internal override void OnKeyChanged(KeyCode key, bool pressed)
		{
			if (key == KeyCode.LeftControl || key == KeyCode.LeftAlt)
			{
				if (pressed)
				{
					if (InputSimplifier.Instance.InputStyle != InputSimplifier.InputMode.Game)
						InputSimplifier.Instance.InputStyle = InputSimplifier.InputMode.Game;
					else
						InputSimplifier.Instance.InputStyle = InputSimplifier.InputMode.Gui;
				}
			}

			if (key == KeyCode.M && pressed)
				Game1.Instance.ShowMaterialSelection();

			if (key == KeyCode.P && pressed)
				Game1.Instance.ShowPortalMenu();

			if (key == KeyCode.F && pressed)
				SwitchFlyMode();

			// Flips between schemes 0 and 1 through SwitchControl.
			if (key == KeyCode.C && pressed)
			{
				int newcontrol;
				if (controlscheme == 0)
					newcontrol = 1;
				else
					newcontrol = 0;

				SwitchControl(newcontrol);
			}

			// Keys 1 to 9 pick slots 0 to 8, and key 0 picks slot 9, matching the keyboard's digit
			// row.
			if (key == KeyCode.Alpha1 && pressed)
				SelectMaterialButton(mMaterialButtons[0]);
			
			if (key == KeyCode.Alpha2 && pressed)
				SelectMaterialButton(mMaterialButtons[1]);
			
			if (key == KeyCode.Alpha3 && pressed)
				SelectMaterialButton(mMaterialButtons[2]);
			
			if (key == KeyCode.Alpha4 && pressed)
				SelectMaterialButton(mMaterialButtons[3]);
			
			if (key == KeyCode.Alpha5 && pressed)
				SelectMaterialButton(mMaterialButtons[4]);
			
			if (key == KeyCode.Alpha6 && pressed)
				SelectMaterialButton(mMaterialButtons[5]);
			
			if (key == KeyCode.Alpha7 && pressed)
				SelectMaterialButton(mMaterialButtons[6]);
			
			if (key == KeyCode.Alpha8 && pressed)
				SelectMaterialButton(mMaterialButtons[7]);
			
			if (key == KeyCode.Alpha9 && pressed)
				SelectMaterialButton(mMaterialButtons[8]);

			if (key == KeyCode.Alpha0 && pressed)
				SelectMaterialButton(mMaterialButtons[9]);
		}

		/// <summary>
		/// With gamepad support, Back does nothing here.
		/// </summary>
		internal override void Back()
		{
			if(!InputSimplifier.Instance.IsGamePadSupported)
				ForcedBack();
		}

		/// <summary>
		/// Marks the game as paused before showing the pause menu.
		/// </summary>
		void ForcedBack ()
		{
			Game1.Instance.Paused = true;
			Game1.Instance.ShowPauseMenu();
		}

		#region login

		/// <summary>
		/// Field initializers run before the constructor body, so LocalizedResources must be ready
		/// before a HUD is created.
		/// </summary>
		private string coord = LocalizedResources.Instance.GetString("HUD_Coordinate");
		private string altimeter = LocalizedResources.Instance.GetString("HUD_Altimeter");
		private string time = LocalizedResources.Instance.GetString("HUD_Time");
		#endregion 

		#region TO-Delete
		/// <summary>
		/// pos is the target point; leftright is false for a left click or tap and true for a right
		/// click or hold.
		/// </summary>
		public delegate void MouseButtonClicked(Vector3 pos, bool leftright);
		/// <summary>
		/// Public, and may be null: every caller checks it before invoking it.
		/// </summary>
		public MouseButtonClicked mMouseClickedDelegate;
		#endregion

	}
}
