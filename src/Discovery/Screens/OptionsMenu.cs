/*
 * Builds and runs the options screen. Init creates every TextButton2D once, and SelectSubPage
 * decides which of them sit in mScreenObjects, the list that Update, Draw and gamepad navigation
 * work on. Clicks reach mButClicked, which dispatches by sender to Select methods. Each of these
 * dims its button group to alpha 0.5, stores the chosen mode, lights the chosen button at 1.0 and
 * pushes the setting into Game1, AudioController, the BloomComponent or the screen resolution.
 * Save writes the stored modes as XML through ValuesDictionary with a magic number. Load and the
 * binary loaders read them back and reapply them through the same Select methods, which need Init
 * to have run first.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

using Discovery;

using ScreenSystem;
using TemplatesDatabase;

using SollaRio;

namespace Discovery.Screens
{
	/// <summary>
	/// Other code reads the current settings through the getter-only properties below. The backing
	/// fields change only through the Select methods, SetSensitivity and the loaders.
	/// </summary>
	public class OptionsMenu : BaseScreen
	{
        /// <summary>
        /// Title sprite that Init sizes to 0.6 wide and 0.21 high (0.6 * 0.35) and places at (0.5,
        /// 0.5).
        /// </summary>
        private global::SollaRio.Object2D mBackground;
        private MenuButton2D mCloseButton;

        /// <summary>
        /// Main-page buttons. Each opens a sub-page through mButClicked, except mBack, which has
        /// its own handler leading to GoBack.
        /// </summary>
        private TextButton2D mGraphics;
        private TextButton2D mSound;
        private TextButton2D mAccount;
        private TextButton2D mControls;
        private TextButton2D mBack;
        /// <summary>
        /// Graphics-page buttons: three resolution choices, three draw ranges, three atmosphere
        /// choices and three bloom levels. The resolution labels come from the supported resolution
        /// list, not from these field names.
        /// </summary>
        private TextButton2D mRes400;
        private TextButton2D mRes600;
        private TextButton2D mRes800;
        private TextButton2D mDrawNear;
        private TextButton2D mDrawMed;
        private TextButton2D mDrawFar;
        private TextButton2D mSkyOff;
        private TextButton2D mFogOff;
        private TextButton2D mFogOn;
        private TextButton2D mBloomOff;
        private TextButton2D mBloomLow;
        private TextButton2D mBloomHigh;
        /// <summary>
        /// Sound-page buttons for music volume 0, 0.3 and 1.0.
        /// </summary>
        private TextButton2D mSoundOff;
        private TextButton2D mSoundMin;
        private TextButton2D mSoundMax;

        /// <summary>
        /// Account-page widgets. Only the name label and the name input are ever put on a page.
        /// </summary>
        private TextButton2D mUserNameLabel;
        private TextButton2D mUserNameInput;
        private TextButton2D mUserRegionLabel;
        private TextButton2D mUserRegionInput;
        /// <summary>
        /// Controls-page buttons. mControlKeyboard opens a key list instead of storing a mode.
        /// </summary>
        private TextButton2D mYInvertedOff;
        private TextButton2D mYInvertedOn;
        private TextButton2D mControlPad;
        private TextButton2D mControlStick;
        private TextButton2D mControlKeyboard;
        
        /// <summary>
        /// Sensitivity buttons for 0.5, 1.0 and 1.5. Their text is drawn at 0.75 of the normal
        /// size.
        /// </summary>
        private TextButton2D mSensLow;
        private TextButton2D mSensMed;
        private TextButton2D mSensHigh;

        /// <summary>
        /// Handedness buttons: right is mode 0 and left is mode 1.
        /// </summary>
        private TextButton2D mRightHand;
        private TextButton2D mLeftHand;

        /// <summary>
        /// Layout values that Init resets. xStart becomes 0.5 - butWidth * butMulti, so a
        /// single-width three-button row stepped by butWidth * butMulti has its middle button at x
        /// 0.5.
        /// </summary>
        private float xStart = 0.5f;
        private float yPos = 0.6f;
        private float butMulti = 2.25f;

        /// <summary>
        /// Replaced in Init by 1.25 * mSafeRatioY. The small buttons use 0.75 of it, and Draw
        /// scales it for the title and the FPS line.
        /// </summary>
        float mTextSize = 1.75f;

        public bool mShowAnimation = false;

        /// <summary>
        /// Defaults that stay in place when a loaded XML file lacks these keys. Save writes them as
        /// they are.
        /// </summary>
        private string mUserName = "PLAYER_DEFAULT";
        private string mUserRegion = "UNDEFINED";

        /// <summary>
        /// SelectControlMethod lights the stick button only for 1 and the pad button for any other
        /// value, yet it stores and forwards whatever value it is given.
        /// </summary>
        private int mControlMethod = 0; //0 = Double Stick, 1 = Single Stick
        private int mLeftRightMode = 0; // 0 = RightHanded, 1 = LeftHanded, instead of strafing when moving as if strafing makes you kind of turn once you turn back with original stick which can be disorientating
        /// <summary>
        /// Multiplier handed to the player. The buttons offer 0.5, 1.0 and 1.5, and SetSensitivity
        /// lights a button only on an exact match.
        /// </summary>
        private float mSensitivity;

        private int mYInverted = 0; // 0 = Normal, 1 = Inverted
        private int mSoundMode = 0; // 0 = Off, 1 = Minimal, 2 = Maximum
        /// <summary>
        /// SelectResolution accepts 0 to 2 as indexes into
        /// AppSettings.GetSupportedScreenResolutions. Any other value applies 800x480.
        /// </summary>
        private int mResolutionMode = 0; // 0 = Low, 1 = High
        /// <summary>
        /// Holds the mode last applied to the screen. It differs from mResolutionMode after a call
        /// with setNoStore true, which applies a mode without storing it.
        /// </summary>
        private int mCurrentlySetResolutionMode = -1; // need this to properly recalculate font size
        /// <summary>
        /// SelectDrawRange maps 0 to 4 onto Game1.DrawRange values 3, 4, 6, 7 and 10. This field
        /// keeps the requested mode even when the Is512MB clamp applies another.
        /// </summary>
        private int mDrawRangeMode = 0; // 0 = Near, 1 = Far, 2 = Extreme
        /// <summary>
        /// Holds the mode actually applied after the clamp. On a device where Is512MB is false, a
        /// requested 3 or 4 is applied as 1, so this field becomes 1 while mDrawRangeMode keeps 3
        /// or 4.
        /// </summary>
        private int mCurrentlySetDrawRangeMode = -1; // need this to properly recalculate font size
        private int mAtmosphereMode = 0; // 0 = No Sky, 1 = Sky, 2 = Sky + Fog
        private int mBloomMode = 0; // 0 = Off, 1 = Low, 2 = High
        private bool mGUIActive = false;
        /// <summary>
        /// Every laid-out button, handed once to RepositionObjectsSafe in Init. mScreenObjects
        /// holds only the visible subset for the current page.
        /// </summary>
        List<ScreenObject2D> mAllObjects = new List<ScreenObject2D>();
        /// <summary>
        /// Page numbers: 0 main, 1 graphics, 2 sound, 3 controls, 4 account. GoBack returns to 0
        /// from any other page and leaves the screen only from 0.
        /// </summary>
        private int mSubPage = 0;
        private Microsoft.Xna.Framework.SamplerState mSamplerState;
        private Texture mGuiTexture;
        private Texture mTitleTexture;

		/// <summary>
		/// Builds the widgets, then applies default settings so the buttons and the game state
		/// agree from the start. Load can replace these settings afterwards.
		/// </summary>
		public OptionsMenu(Texture guitex, Texture titleTex)
		{
            mGuiTexture = guitex;
            mTitleTexture = titleTex;
            mSoundMode = -1;
            mResolutionMode = -1;
            mDrawRangeMode = -1;
            mAtmosphereMode = -1;
            mBloomMode = -1;
			// Init must come before the Select calls, because they write Alpha on buttons that
			// Init creates and would hit null references otherwise. The -1 values set above are
			// all overwritten by those calls.
			Init();
            // Defaults: quiet music (0.3), no sky, low bloom, the second supported resolution,
            // draw range 4, pad control, normal Y axis, sensitivity 1.0 and right-handed.
            // Atmosphere is set before draw range so the fog recalculation in SelectDrawRange sees
            // a valid mode.
            SelectSound(1);
            SelectAtmosphere(0);
            SelectBloom(1);
            SelectResolution(1, false);
            SelectDrawRange(1, false);
            SelectControlMethod(0);
            SelectYInverted(0);
            SetSensitivity(1.0f);
            SelectLeftRight(0);

            // In debug mode the lowest settings are applied on top: music off, no sky, bloom off,
            // the first resolution, near draw range and single-stick control.
            bool force = false;
            if (AppSettings.Instance.DebugMode)
            {
                force = true;
            }
            if (force)
            {
                SelectSound(0);
                SelectAtmosphere(0);
                SelectBloom(0);
                SelectResolution(0, false);
                SelectDrawRange(0, false);
                SelectControlMethod(1);
            }
        }

        /// <summary>
        /// Getter only. The value changes through SelectControlMethod and the loaders.
        /// </summary>
        public int ControlMethod
        {
            get
            {
                return mControlMethod;
            }
        }

        public int LeftRightMode
        {
            get
            {
                return mLeftRightMode;
            }
        }

        public float Sensitivity
        {
            get
            {
                return mSensitivity;
            }
        }

        public int YInverted
        {
            get
            {
                return mYInverted;
            }
        }

        public int ResolutionMode
        {
            get
            {
                return mResolutionMode;
            }
        }

        /// <summary>
        /// Differs from ResolutionMode after SelectResolution was called with setNoStore true,
        /// which applies a mode without storing it.
        /// </summary>
        public int CurrentlySetResolutionMode
        {
            get
            {
                return mCurrentlySetResolutionMode;
            }
        }

        public int DrawRangeMode
        {
            get
            {
                return mDrawRangeMode;
            }
        }

        /// <summary>
        /// Can be lower than DrawRangeMode when the Is512MB clamp in SelectDrawRange replaced the
        /// requested mode.
        /// </summary>
        public int CurrentlySetDrawRangeMode
        {
            get
            {
                return mCurrentlySetDrawRangeMode;
            }
        }

        /// <summary>
        /// Creates all widgets and wires their clicks to mButClicked. It lays out each page
        /// starting from y 0.6 and stepping down in y value, sets the gamepad links, and ends on
        /// the main page.
        /// </summary>
        public void Init()
        {
            // A fresh list. Reset at the end of Init clears and refills it, so buttons added to it
            // during Init do not stay visible.
            mScreenObjects = new List<ScreenObject2D>();
            mBackground = new global::SollaRio.Object2D(0.4f, 0.1f, 0.0f, mTitleTexture);
            mBackground.Position = new Vector3(0.5f, 0.5f, 0);
            mTextSize = 1.25f *mSafeRatioY ;
            mBackground.Width = 0.6f;
            mBackground.Height = mBackground.Width * 0.35f;

            // Main-page and controls buttons are twice the base width. Most value-choice rows use
            // the base width.
            float butWidthDefault = butWidth * 2;
            yPos = 0.6f;
            butMulti = 2.25f;
            // With butMulti 2.25, xStart is 0.5 - 2.25 * butWidth. Adding the same step once, as
            // the next line does, puts the main column at x 0.5.
            xStart = (0.5f - ((butWidth) * butMulti)); // get most left position
            float xPos = xStart;
            xPos += butWidth * butMulti;
            mGraphics = new TextButton2D(butWidthDefault, butHeight, 0.0f, mGuiTexture);
            mGraphics.Text = LocalizedResources.Instance.GetString("Graphics");
            mGraphics.Color = Color.white;
            mGraphics.Size = mTextSize;
            mGraphics.ActiveTileX = 0;
            mGraphics.ActiveTileY = 5;
            mGraphics.Position = new Vector3(xPos, yPos, 0);
            mGraphics.Clicked += mButClicked;
            // Each main button sits butHeight * butMulti lower in y than the previous one, in the
            // order Graphics, Sound, Controls, Account.
            yPos -= butHeight * butMulti;
            mAllObjects.Add(mGraphics);


            mSound = new TextButton2D(butWidthDefault, butHeight, 0.0f, mGuiTexture);
            mSound.Text = LocalizedResources.Instance.GetString("Sound");
            mSound.Color = Color.white;
            mSound.Size = mTextSize;
            mSound.ActiveTileX = 0;
            mSound.ActiveTileY = 5;
            mSound.Position = new Vector3(xPos, yPos, 0);
            mSound.Clicked += mButClicked;
            yPos -= butHeight * butMulti;
            mAllObjects.Add(mSound);

            mControls = new TextButton2D(butWidthDefault, butHeight, 0.0f, mGuiTexture);
            mControls.Text = LocalizedResources.Instance.GetString("Controls");
            mControls.Color = Color.white;
            mControls.Size = mTextSize;
            mControls.ActiveTileX = 0;
            mControls.ActiveTileY = 5;
            mControls.Position = new Vector3(xPos, yPos, 0);
            mControls.Clicked += mButClicked;
            yPos -= butHeight * butMulti;
            mAllObjects.Add(mControls);

            mAccount = new TextButton2D(butWidthDefault, butHeight, 0.0f, mGuiTexture);
            mAccount.Text = LocalizedResources.Instance.GetString("Account");
            mAccount.Color = Color.white;
            mAccount.Size = mTextSize;
            mAccount.ActiveTileX = 0;
            mAccount.ActiveTileY = 5;
            mAccount.Position = new Vector3(xPos, yPos, 0);
            mAccount.Clicked += mButClicked;


            // Every page restarts at y 0.6 and x xStart, so pages overlap in space and only
            // SelectSubPage keeps one page visible at a time.
            yPos = 0.6f;
            xPos = xStart;
            mSoundOff = new TextButton2D(butWidth, butHeight, 0.0f, mGuiTexture);
            mSoundOff.Text = LocalizedResources.Instance.GetString("SoundOff");
            mSoundOff.Color = Color.white;
            mSoundOff.Size = mTextSize;
            mSoundOff.ActiveTileX = 0;
            mSoundOff.ActiveTileY = 5;
            mSoundOff.Position = new Vector3(xPos, yPos, 0);
            mSoundOff.Clicked += mButClicked;
            // Steps of butWidth * butMulti place the three sound buttons at xStart, 0.5 and 0.5 +
            // 2.25 * butWidth, centred on 0.5.
            xPos += butWidth * butMulti;
            mAllObjects.Add(mSoundOff);
            
            mSoundMin = new TextButton2D(butWidth, butHeight, 0.0f, mGuiTexture);
            mSoundMin.Text = LocalizedResources.Instance.GetString("SoundQuiet");
            mSoundMin.Color = Color.white;
            mSoundMin.Size = mTextSize;
            mSoundMin.ActiveTileX = 0;
            mSoundMin.ActiveTileY = 5;
            mSoundMin.Position = new Vector3(xPos, yPos, 0);
            mSoundMin.Clicked += mButClicked;
            xPos += butWidth * butMulti;
            mAllObjects.Add(mSoundMin);
            
            mSoundMax = new TextButton2D(butWidth, butHeight, 0.0f, mGuiTexture);
            mSoundMax.Text = LocalizedResources.Instance.GetString("SoundLoud");
            mSoundMax.Color = Color.white;
            mSoundMax.Size = mTextSize;
            mSoundMax.ActiveTileX = 0;
            mSoundMax.ActiveTileY = 5;
            mSoundMax.Position = new Vector3(xPos, yPos, 0);
            mSoundMax.Clicked += mButClicked;
            xPos += butWidth * butMulti;
            mAllObjects.Add(mSoundMax);



            // Account page: the label at xStart and the name input to its right share y 0.6.
            yPos = 0.6f;
            xPos = xStart;

            mUserNameLabel = new TextButton2D(butWidth, butHeight, 0.0f, mGuiTexture);
            mUserNameLabel.Text = LocalizedResources.Instance.GetString("Name") + ":";
            mUserNameLabel.Color = Color.white;
            mUserNameLabel.Size = mTextSize;
            mUserNameLabel.ActiveTileX = 0;
            mUserNameLabel.ActiveTileY = 5;
            mUserNameLabel.Position = new Vector3(xPos, yPos, 0);
            // A plain label with no feedback, no background and no click handler.
            mUserNameLabel.FeedBack = false;
            mUserNameLabel.ShowBackground = false;
            mAllObjects.Add(mUserNameLabel);

            // The name field is 1.5 times the double width and is placed at a fixed point right of
            // centre, not at xPos.
            mUserNameInput = new TextButton2D(butWidthDefault*1.5f, butHeight, 0.0f, mGuiTexture);
            mUserNameInput.Text = mUserName;
            mUserNameInput.Color = Color.white;
            mUserNameInput.Size = mTextSize;
            mUserNameInput.ActiveTileX = 0;
            mUserNameInput.ActiveTileY = 5;
            mUserNameInput.Position = new Vector3(0.5f + butWidth*1.5f, 0.6f, 0);
            xPos += butWidth * butMulti;
            yPos -= butHeight * butMulti;
            mAllObjects.Add(mUserNameInput);

            xPos = xStart;

            // Built without text or position and never put on a page. The binary loaders still
            // write mUserRegionInput.Text, so the instance has to exist.
            mUserRegionLabel = new TextButton2D(butWidth, butHeight, 0.0f, mGuiTexture);

            mUserRegionInput = new TextButton2D(butWidthDefault * 1.5f, butHeight, 0.0f, mGuiTexture);

            // Controls rows of double-width buttons step by butWidthDefault * butMulti, twice the
            // step used by the single-width rows.
            yPos = 0.6f;
            xPos = xStart;
            mControlPad = new TextButton2D(butWidthDefault, butHeight, 0.0f, mGuiTexture);
            mControlPad.Text = LocalizedResources.Instance.GetString("Controls_Pad");
            mControlPad.Color = Color.white;
            mControlPad.Size = mTextSize;
            mControlPad.ActiveTileX = 0;
            mControlPad.ActiveTileY = 5;
            mControlPad.Position = new Vector3(xPos, yPos, 0);
            mControlPad.Clicked += mButClicked;
            xPos += butWidthDefault * butMulti;

            mAllObjects.Add(mControlPad);
            mControlStick = new TextButton2D(butWidthDefault, butHeight, 0.0f, mGuiTexture);
            mControlStick.Text = LocalizedResources.Instance.GetString("Controls_Stick");
            mControlStick.Color = Color.white;
            mControlStick.Size = mTextSize;
            mControlStick.ActiveTileX = 0;
            mControlStick.ActiveTileY = 5;
            mControlStick.Position = new Vector3(xPos, yPos, 0);
            mControlStick.Clicked += mButClicked;
            xPos += butWidthDefault * butMulti;
            mAllObjects.Add(mControlStick);
            mControlKeyboard = new TextButton2D(butWidthDefault, butHeight, 0.0f, mGuiTexture);
            mControlKeyboard.Text = LocalizedResources.Instance.GetString("Controls_Keyboard");
            mControlKeyboard.Color = Color.white;
            mControlKeyboard.Size = mTextSize;
            mControlKeyboard.ActiveTileX = 0;
            mControlKeyboard.ActiveTileY = 5;
            mControlKeyboard.Position = new Vector3(xPos, yPos, 0);
            mControlKeyboard.Clicked += mButClicked;
            xPos += butWidthDefault * butMulti;
            mAllObjects.Add(mControlKeyboard);

            // The Y-axis row sits one step lower, and like every later row it restarts at xStart.
            yPos -= butHeight * butMulti;
            xPos = xStart;

            mYInvertedOff = new TextButton2D(butWidthDefault, butHeight, 0.0f, mGuiTexture);
            mYInvertedOff.Text = LocalizedResources.Instance.GetString("Controls_YNormal");
            mYInvertedOff.Color = Color.white;
            mYInvertedOff.Size = mTextSize;
            mYInvertedOff.ActiveTileX = 0;
            mYInvertedOff.ActiveTileY = 5;
            mYInvertedOff.Position = new Vector3(xPos, yPos, 0);
            mYInvertedOff.Clicked += mButClicked;
            xPos += butWidthDefault * butMulti;
            mAllObjects.Add(mYInvertedOff);
            mYInvertedOn = new TextButton2D(butWidthDefault, butHeight, 0.0f, mGuiTexture);
            mYInvertedOn.Text = LocalizedResources.Instance.GetString("Controls_YInverted");
            mYInvertedOn.Color = Color.white;
            mYInvertedOn.Size = mTextSize;
            mYInvertedOn.ActiveTileX = 0;
            mYInvertedOn.ActiveTileY = 5;
            mYInvertedOn.Position = new Vector3(xPos, yPos, 0);
            mYInvertedOn.Clicked += mButClicked;
            xPos += butWidthDefault * butMulti;
            mAllObjects.Add(mYInvertedOn);


            yPos -= butHeight * butMulti;
            xPos = xStart;

            mSensLow = new TextButton2D(butWidth, butHeight, 0.0f, mGuiTexture);
            mSensLow.Text = LocalizedResources.Instance.GetString("Controls_SensLow");
            mSensLow.Color = Color.white;
            mSensLow.Size = mTextSize * 0.75f;
            mSensLow.ActiveTileX = 0;
            mSensLow.ActiveTileY = 5;
            mSensLow.Position = new Vector3(xPos, yPos, 0);
            mSensLow.Clicked += mButClicked;
            xPos += butWidth * butMulti;
            mAllObjects.Add(mSensLow);
            mSensMed = new TextButton2D(butWidth, butHeight, 0.0f, mGuiTexture);
            mSensMed.Text = LocalizedResources.Instance.GetString("Controls_SensMed");
            mSensMed.Color = Color.white;
            mSensMed.Size = mTextSize * 0.75f;
            mSensMed.ActiveTileX = 0;
            mSensMed.ActiveTileY = 5;
            mSensMed.Position = new Vector3(xPos, yPos, 0);
            mSensMed.Clicked += mButClicked;
            xPos += butWidth * butMulti;
            mAllObjects.Add(mSensMed);
            mSensHigh = new TextButton2D(butWidth, butHeight, 0.0f, mGuiTexture);
            mSensHigh.Text = LocalizedResources.Instance.GetString("Controls_SensHigh");
            mSensHigh.Color = Color.white;
            mSensHigh.Size = mTextSize * 0.75f;
            mSensHigh.ActiveTileX = 0;
            mSensHigh.ActiveTileY = 5;
            mSensHigh.Position = new Vector3(xPos, yPos, 0);
            mSensHigh.Clicked += mButClicked;
            xPos += butWidth * butMulti;
            mAllObjects.Add(mSensHigh);

            yPos -= butHeight * butMulti;
            xPos = xStart;

            // Left hand comes first in the row but stands for mode 1. Right hand stands for mode
            // 0.
            mLeftHand = new TextButton2D(butWidthDefault, butHeight, 0.0f, mGuiTexture);
            mLeftHand.Text = LocalizedResources.Instance.GetString("Controls_LeftHand");
            mLeftHand.Color = Color.white;
            mLeftHand.Size = mTextSize;
            mLeftHand.ActiveTileX = 0;
            mLeftHand.ActiveTileY = 5;
            mLeftHand.Position = new Vector3(xPos, yPos, 0);
            mLeftHand.Clicked += mButClicked;
            xPos += butWidthDefault * butMulti;
            mAllObjects.Add(mLeftHand);

            mRightHand = new TextButton2D(butWidthDefault, butHeight, 0.0f, mGuiTexture);
            mRightHand.Text = LocalizedResources.Instance.GetString("Controls_RightHand");
            mRightHand.Color = Color.white;
            mRightHand.Size = mTextSize;
            mRightHand.ActiveTileX = 0;
            mRightHand.ActiveTileY = 5;
            mRightHand.Position = new Vector3(xPos, yPos, 0);
            mRightHand.Clicked += mButClicked;
            xPos += butWidthDefault * butMulti;
            mAllObjects.Add(mRightHand);

            yPos = 0.6f;
            xPos = xStart;

		    // Needs at least three entries, since list[0], list[1] and list[2] are read directly;
		    // a shorter list throws ArgumentOutOfRangeException. Each label is width x height, so
		    // an entry of 800 and 480 shows 800x480.
		    List<ResPair> list = AppSettings.GetSupportedScreenResolutions();
            mRes400 = new TextButton2D(butWidth, butHeight, 0.0f, mGuiTexture);
            mRes400.Text = list[0].x + "x" + list[0].y;
            mRes400.Color = Color.white;
            mRes400.Size = mTextSize * 0.75f;
            mRes400.ActiveTileX = 0;
            mRes400.ActiveTileY = 5;
            mRes400.Position = new Vector3(xPos, yPos, 0);
            mRes400.Clicked += mButClicked;
            xPos += butWidth * butMulti;
            mAllObjects.Add(mRes400);
            mRes600 = new TextButton2D(butWidth, butHeight, 0.0f, mGuiTexture);
            mRes600.Text = list[1].x + "x" + list[1].y;
            mRes600.Color = Color.white;
            mRes600.Size = mTextSize * 0.75f;
            mRes600.ActiveTileX = 0;
            mRes600.ActiveTileY = 5;
            mRes600.Position = new Vector3(xPos, yPos, 0);
            mRes600.Clicked += mButClicked;
            xPos += butWidth * butMulti;
            mAllObjects.Add(mRes600);
            mRes800 = new TextButton2D(butWidth, butHeight, 0.0f, mGuiTexture);
            mRes800.Text = list[2].x + "x" + list[2].y;
            mRes800.Color = Color.white;
            mRes800.Size = mTextSize * 0.75f;
            mRes800.ActiveTileX = 0;
            mRes800.ActiveTileY = 5;
            mRes800.Position = new Vector3(xPos, yPos, 0);
            mRes800.Clicked += mButClicked;
            xPos += butWidth * butMulti;
            mAllObjects.Add(mRes800);

            xPos = xStart;

            yPos -= butHeight * butMulti;
            xPos = xStart;
            // Draw-range row: Near, Med and Far call SelectDrawRange with 0, 1 and 2. Modes 3 and
            // 4 have no button and reach this class only through loaded settings.
            mDrawNear = new TextButton2D(butWidth, butHeight, 0.0f, mGuiTexture);
            mDrawNear.Text = LocalizedResources.Instance.GetString("VisibilityNear");
            mDrawNear.Color = Color.white;
            mDrawNear.Size = mTextSize * 0.75f;
            mDrawNear.ActiveTileX = 0;
            mDrawNear.ActiveTileY = 5;
            mDrawNear.Position = new Vector3(xPos, yPos, 0);
            mDrawNear.Clicked += mButClicked;
            xPos += butWidth * butMulti;
            mAllObjects.Add(mDrawNear);
            mDrawMed = new TextButton2D(butWidth, butHeight, 0.0f, mGuiTexture);
            mDrawMed.Text = LocalizedResources.Instance.GetString("VisibilityMed");
            mDrawMed.Color = Color.white;
            mDrawMed.Size = mTextSize * 0.75f;
            mDrawMed.ActiveTileX = 0;
            mDrawMed.ActiveTileY = 5;
            mDrawMed.Position = new Vector3(xPos, yPos, 0);
            mDrawMed.Clicked += mButClicked;
            xPos += butWidth * butMulti;
            mAllObjects.Add(mDrawMed);

            mDrawFar = new TextButton2D(butWidth, butHeight, 0.0f, mGuiTexture);
            mDrawFar.Text = LocalizedResources.Instance.GetString("VisibilityFar");
            mDrawFar.Color = Color.white;
            mDrawFar.Size = mTextSize * 0.75f;
            mDrawFar.ActiveTileX = 0;
            mDrawFar.ActiveTileY = 5;
            mDrawFar.Position = new Vector3(xPos, yPos, 0);
            mDrawFar.Clicked += mButClicked;
            xPos += butWidth * butMulti;
            mAllObjects.Add(mDrawFar);

            yPos -= butHeight * butMulti;
            xPos = xStart;

            mSkyOff = new TextButton2D(butWidth, butHeight, 0.0f, mGuiTexture);
            mSkyOff.Text = LocalizedResources.Instance.GetString("FogOff");
            mSkyOff.Color = Color.white;
            mSkyOff.Size = mTextSize * 0.75f;
            mSkyOff.ActiveTileX = 0;
            mSkyOff.ActiveTileY = 5;
            mSkyOff.Position = new Vector3(xPos, yPos, 0);
            mSkyOff.Clicked += mButClicked;
            xPos += butWidth * butMulti;
            mAllObjects.Add(mSkyOff);

            // The atmosphere row's three buttons call SelectAtmosphere with 0 (no sky), 1 (sky)
            // and 2 (sky with fog).
            mFogOff = new TextButton2D(butWidth, butHeight, 0.0f, mGuiTexture);
            mFogOff.Text = LocalizedResources.Instance.GetString("FogOff");
            mFogOff.Color = Color.white;
            mFogOff.Size = mTextSize * 0.75f;
            mFogOff.ActiveTileX = 0;
            mFogOff.ActiveTileY = 5;
            mFogOff.Position = new Vector3(xPos, yPos, 0);
            mFogOff.Clicked += mButClicked;
            xPos += butWidth * butMulti;
            mAllObjects.Add(mFogOff);

            mFogOn = new TextButton2D(butWidth, butHeight, 0.0f, mGuiTexture);
            mFogOn.Text = LocalizedResources.Instance.GetString("FogOn");
            mFogOn.Color = Color.white;
            mFogOn.Size = mTextSize * 0.75f;
            mFogOn.ActiveTileX = 0;
            mFogOn.ActiveTileY = 5;
            mFogOn.Position = new Vector3(xPos, yPos, 0);
            mFogOn.Clicked += mButClicked;
            xPos += butWidth * butMulti;
            mAllObjects.Add(mFogOn);

            yPos -= butHeight * butMulti;
            xPos = xStart;

            // Bloom row, one step below atmosphere. Its buttons call SelectBloom with 0, 1 and 2.
            mBloomOff = new TextButton2D(butWidth, butHeight, 0.0f, mGuiTexture);
            mBloomOff.Text = LocalizedResources.Instance.GetString("BloomOff");
            mBloomOff.Color = Color.white;
            mBloomOff.Size = mTextSize * 0.75f;
            mBloomOff.ActiveTileX = 0;
            mBloomOff.ActiveTileY = 5;
            mBloomOff.Position = new Vector3(xPos, yPos, 0);
            mBloomOff.Clicked += mButClicked;
            xPos += butWidth * butMulti;
            mAllObjects.Add(mBloomOff);
            mBloomLow = new TextButton2D(butWidth, butHeight, 0.0f, mGuiTexture);
            mBloomLow.Text = LocalizedResources.Instance.GetString("BloomLow");
            mBloomLow.Color = Color.white;
            mBloomLow.Size = mTextSize * 0.75f;
            mBloomLow.ActiveTileX = 0;
            mBloomLow.ActiveTileY = 5;
            mBloomLow.Position = new Vector3(xPos, yPos, 0);
            mBloomLow.Clicked += mButClicked;
            mScreenObjects.Add(mBloomLow);
            xPos += butWidth * butMulti;
            mAllObjects.Add(mBloomLow);
            mBloomHigh = new TextButton2D(butWidth, butHeight, 0.0f, mGuiTexture);
            mBloomHigh.Text = LocalizedResources.Instance.GetString("BloomHi");
            mBloomHigh.Color = Color.white;
            mBloomHigh.Size = mTextSize * 0.75f;
            mBloomHigh.ActiveTileX = 0;
            mBloomHigh.ActiveTileY = 5;
            mBloomHigh.Position = new Vector3(xPos, yPos, 0);
            mBloomHigh.Clicked += mButClicked;
            xPos += butWidth * butMulti;
            mAllObjects.Add(mBloomHigh);

            // Back sits one row below bloom at x 0.5, in the same column as the main buttons.
            // Every page shares it.
            xPos = xStart;
            yPos -= butHeight * butMulti;
            xPos += butWidth * butMulti;
            mBack = new TextButton2D(butWidthDefault, butHeight, 0.0f, mGuiTexture);
            mBack.Text = LocalizedResources.Instance.GetString("GoBack");
            mBack.Color = Color.white;
            mBack.Size = mTextSize;
            mBack.ActiveTileX = 0;
            mBack.ActiveTileY = 5;
            mBack.Position = new Vector3(xPos, yPos, 0);
            // Back has its own handler, so mButClicked never receives it.
            mBack.Clicked += mBack_Clicked;
            mAllObjects.Add(mBack);
            // Navigation links come first, then one repositioning pass over every laid-out button,
            // then Reset to show the main page with a zeroed timer.
            ConnectButtons();
            RepositionObjectsSafe(mAllObjects, true);
            Reset();
        }

        /// <summary>
        /// Sets the gamepad neighbours. The main column and Back wrap vertically, and the sound and
        /// Y-axis rows wrap horizontally with Down leading to Back. SelectSubPage later re-points
        /// Back's Top and Bottom for each page.
        /// </summary>
        private void ConnectButtons()
        {
            mGraphics.Top = mBack;
            mGraphics.Bottom = mSound;
            mSound.Top = mGraphics;
            mSound.Bottom = mControls;
            mControls.Top = mSound;
            mControls.Bottom = mBack;
            mBack.Top = mControls;
            mBack.Bottom = mGraphics;
            mSoundOff.Right = mSoundMin;
            mSoundMin.Left = mSoundOff;
            mSoundMin.Right = mSoundMax;
            mSoundMax.Left = mSoundMin;
            mSoundMax.Right = mSoundOff;
            mSoundOff.Left = mSoundMax;
            mSoundOff.Bottom = mBack;
            mSoundMin.Bottom = mBack;
            mSoundMax.Bottom = mBack;
            mYInvertedOff.Right = mYInvertedOn;
            mYInvertedOff.Left = mYInvertedOn;
            mYInvertedOn.Right = mYInvertedOff;
            mYInvertedOn.Left = mYInvertedOff;
            mYInvertedOff.Bottom = mBack;
            mYInvertedOn.Bottom = mBack;
            // The screen starts with Graphics selected only when a gamepad is supported.
            if (InputSimplifier.Instance.IsGamePadSupported)
            {
                mSelectedObject = mGraphics;
            }
        }

        internal void SyncWithOnline()
        {
            UnityEngine.Debug.LogError("NotFinished");
        }

        /// <summary>
        /// Draw callback for the custom screen that mControlKeyboard pushes. It draws seven fixed
        /// key bindings, each followed by a localized action name.
        /// </summary>
        public void DrawKeyboardAssignment()
        {
            int linesToDraw = 7;
            float ratio = 1;
            float lineheight = 0.06f * ratio;
            float xPos = 0.5f;
            // Centres the block vertically: 0.5 - 0.06 * 7 * 0.5 = 0.29, so the lines fall at y
            // 0.29, 0.35 and so on up to 0.65.
            float yPos = 0.5f - lineheight * linesToDraw * 0.5f;
            int leftalign = 1;
            
            int maxTextLength = 35; // im not sure about this hack but i just want it all moving together
            // Each line is padded with spaces to 35 characters, so all seven strings have the same
            // length. All of them are drawn with the same alignment value, size and style.
            InputSimplifier.DrawStringInternal(("W, A, S, D   - " + LocalizedResources.Instance.GetString("Controls_Move")).PadRight(maxTextLength, ' '), GetTitleSafePosition(new Vector3(xPos, yPos, 0.0f), false), leftalign, mTextSize * ratio, InputSimplifier.Instance.MainStyle, ColorExt.White);
            yPos += lineheight;
            InputSimplifier.DrawStringInternal(("Space        - " + LocalizedResources.Instance.GetString("Controls_Jump")).PadRight(maxTextLength, ' '), GetTitleSafePosition(new Vector3(xPos, yPos, 0.0f), false), leftalign, mTextSize * ratio, InputSimplifier.Instance.MainStyle, ColorExt.White);
            yPos += lineheight;
            InputSimplifier.DrawStringInternal(("M            - " + LocalizedResources.Instance.GetString("Controls_Materials")).PadRight(maxTextLength, ' '), GetTitleSafePosition(new Vector3(xPos, yPos, 0.0f), false), leftalign, mTextSize * ratio, InputSimplifier.Instance.MainStyle, ColorExt.White);
            yPos += lineheight;
            InputSimplifier.DrawStringInternal(("Left Control - " + LocalizedResources.Instance.GetString("Controls_Switch")).PadRight(maxTextLength, ' '), GetTitleSafePosition(new Vector3(xPos, yPos, 0.0f), false), leftalign, mTextSize * ratio, InputSimplifier.Instance.MainStyle, ColorExt.White);
            yPos += lineheight;
            InputSimplifier.DrawStringInternal(("F            - " + LocalizedResources.Instance.GetString("Controls_Fly_Walk")).PadRight(maxTextLength, ' '), GetTitleSafePosition(new Vector3(xPos, yPos, 0.0f), false), leftalign, mTextSize * ratio, InputSimplifier.Instance.MainStyle, ColorExt.White);
            yPos += lineheight;
            InputSimplifier.DrawStringInternal(("P            - " + LocalizedResources.Instance.GetString("Controls_Portal")).PadRight(maxTextLength, ' '), GetTitleSafePosition(new Vector3(xPos, yPos, 0.0f), false), leftalign, mTextSize * ratio, InputSimplifier.Instance.MainStyle, ColorExt.White);
            yPos += lineheight;
            InputSimplifier.DrawStringInternal(("ESC / Back   - " + LocalizedResources.Instance.GetString("Controls_Pause")).PadRight(maxTextLength, ' '), GetTitleSafePosition(new Vector3(xPos, yPos, 0.0f), false), leftalign, mTextSize * ratio, InputSimplifier.Instance.MainStyle, ColorExt.White);
            yPos += lineheight;

        }

        /// <summary>
        /// Click handler for every button except Back. It finds which field the sender is by
        /// reference and applies the matching choice. The sender must be a TextButton2D, or the
        /// cast throws InvalidCastException.
        /// </summary>
        private void mButClicked(object sender, EventArgs e)
        {
            TextButton2D obj = (TextButton2D)sender;
            // The main-page buttons switch to sub-pages 1 to 3.
            if (obj == mGraphics)
            {
                SelectSubPage(1);
                return;
            }
            if (obj == mSound)
            {
                SelectSubPage(2);
                return;
            }
            if (obj == mControls)
            {
                SelectSubPage(3);
                return;
            }
            // These two branches only log and do not return, so the checks below still run, though
            // none of them matches the same sender.
            if (obj == mAccount)
            {
                UnityEngine.Debug.LogError("NotFinished");
            }
            if (obj == mUserNameInput)
            {
                UnityEngine.Debug.LogError("NotFinished");
            }
            // The value buttons below map to fixed arguments, and each branch returns right after
            // applying its value.
            if (obj == mSoundOff)
            {
                SelectSound(0);
                return;
            }
            if (obj == mSoundMin)
            {
                SelectSound(1);
                return;
            }
            if (obj == mSoundMax)
            {
                SelectSound(2);
                return;
            }

            if (obj == mControlPad)
            {
                SelectControlMethod(0);
                return;
            }
            if (obj == mControlStick)
            {
                SelectControlMethod(1);
                return;
            }
            // Sets the custom screen's draw delegate before pushing it, so the pushed screen draws
            // the key list. No setting is stored.
            if (obj == mControlKeyboard)
            {
                Game1.Instance.customScreen.mDrawFunc = new CustomScreen.CustomDrawDelegate(DrawKeyboardAssignment);
                InputSimplifier.Instance.PushScreen(Game1.Instance.customScreen);
                return;
            }
            if (obj == mLeftHand)
            {
                SelectLeftRight(1);
                return;
            }
            if (obj == mRightHand)
            {
                SelectLeftRight(0);
                return;
            }
            if (obj == mYInvertedOff)
            {
                SelectYInverted(0);
                return;
            }
            if (obj == mYInvertedOn)
            {
                SelectYInverted(1);
                return;
            }
            if (obj == mSensLow)
            {
                SetSensitivity(0.5f);
                return;
            }
            if (obj == mSensMed)
            {
                SetSensitivity(1.0f);
                return;
            }
            if (obj == mSensHigh)
            {
                SetSensitivity(1.5f);
                return;
            }

            // Resolution and draw-range clicks pass setNoStore false, so the choice is both
            // applied and stored for Save.
            if (obj == mRes400)
            {
                SelectResolution(0, false);
                return;
            }
            if (obj == mRes600)
            {
                SelectResolution(1, false);
                return;
            }
            if (obj == mRes800)
            {
                SelectResolution(2, false);
                return;
            }
            if (obj == mDrawNear)
            {
                SelectDrawRange(0, false);
                return;
            }
            if (obj == mDrawMed)
            {
                SelectDrawRange(1, false);
                return;
            }
            if (obj == mDrawFar)
            {
                SelectDrawRange(2, false);
                return;
            }
            if (obj == mSkyOff)
            {
                SelectAtmosphere(0);
                return;
            }
            if (obj == mFogOff)
            {
                SelectAtmosphere(1);
                return;
            }
            if (obj == mFogOn)
            {
                SelectAtmosphere(2);
                return;
            }
            if (obj == mBloomOff)
            {
                SelectBloom(0);
                return;
            }
            if (obj == mBloomLow)
            {
                SelectBloom(1);
                return;
            }
            if (obj == mBloomHigh)
            {
                SelectBloom(2);
                return;
            }
        }

        void vk_Closed(object sender, EventArgs e)
        {
            UnityEngine.Debug.LogError("NotFinished");
        }

        /// <summary>
        /// Dims and lights only the pad and stick buttons and leaves the keyboard button untouched.
        /// Any value other than 1 lights Pad; for example, 2 lights Pad while 2 is stored and
        /// forwarded.
        /// </summary>
        public void SelectControlMethod(int mode)
        {
            mControlPad.Alpha = 0.5f;
            mControlStick.Alpha = 0.5f;

            mControlMethod = mode;
            switch (mControlMethod)
            {
                default:
                    mControlPad.Alpha = 1.0f;
                    break;
                case 1:
                    mControlStick.Alpha = 1.0f;
                    break;
            }
            // Runs on every call, including during construction, so Game1.Instance.MainHUD must
            // exist before the options menu is built.
            Game1.Instance.MainHUD.SwitchControl(mControlMethod);
        }

        /// <summary>
        /// Right-handed is 0 and left-handed is 1. Any value other than 1 lights the right-hand
        /// button, but the value is stored and sent to MainHUD.SwitchLeftRight unchanged.
        /// </summary>
        public void SelectLeftRight(int mode)
        {
            mLeftHand.Alpha = 0.5f;
            mRightHand.Alpha = 0.5f;

            mLeftRightMode = mode;
            switch (mLeftRightMode)
            {
                default:
                    mRightHand.Alpha = 1.0f;
                    break;
                case 1:
                    mLeftHand.Alpha = 1.0f;
                    break;
            }
            Game1.Instance.MainHUD.SwitchLeftRight(mLeftRightMode);
        }

        /// <summary>
        /// The player's flag is true for any positive value. When no player exists, only the stored
        /// value and the button highlight change.
        /// </summary>
        public void SelectYInverted(int mode)
        {
            mYInvertedOff.Alpha = 0.5f;
            mYInvertedOn.Alpha = 0.5f;

            mYInverted = mode;
            switch (mYInverted)
            {
                default:
                    mYInvertedOff.Alpha = 1.0f;
                    break;
                case 1:
                    mYInvertedOn.Alpha = 1.0f;
                    break;
            }
            if (Game1.Instance.Player != null)
            {
                Game1.Instance.Player.mInvertedY = mYInverted>0;
            }
        }

        /// <summary>
        /// Uses exact float comparisons. 0.5, 1.0 and 1.5 match the literals the buttons pass, but
        /// a value such as 0.75 read from a file is still applied to the player while all three
        /// buttons stay dim.
        /// </summary>
        public void SetSensitivity(float sens)
        {
            mSensLow.Alpha = 0.5f;
            mSensMed.Alpha = 0.5f;
            mSensHigh.Alpha = 0.5f;

            mSensitivity = sens;
            if (mSensitivity == 0.5f) mSensLow.Alpha = 1f;
            if (mSensitivity == 1.0f) mSensMed.Alpha = 1f;
            if (mSensitivity == 1.5f) mSensHigh.Alpha = 1f;
            if (Game1.Instance.Player != null)
            {
                Game1.Instance.Player.mSensitivity = mSensitivity;
            }
        }

        /// <summary>
        /// Sets only the Music category volume: 0 for mode 0, 0.3 for mode 1 and 1.0 for mode 2.
        /// Any other value, such as the -1 set in the constructor, falls back to mode 1 and is
        /// stored as 1.
        /// </summary>
        public void SelectSound(int mode)
        {
            mSoundOff.Alpha = 0.5f;
            mSoundMin.Alpha = 0.5f;
            mSoundMax.Alpha = 0.5f;

            mSoundMode = mode;
            switch (mSoundMode)
            {
                case 0:
                    AudioController.SetCategoryVolume("Music", 0.0f);
                    mSoundOff.Alpha = 1.0f;
                    break;
                case 1:
                    AudioController.SetCategoryVolume("Music", 0.3f);
                    mSoundMin.Alpha = 1.0f;
                    break;
                case 2:
                    AudioController.SetCategoryVolume("Music", 1.0f);
                    mSoundMax.Alpha = 1.0f;
                    break;
                default:
                    AudioController.SetCategoryVolume("Music", 0.3f);
                    mSoundMode = 1;
                    mSoundMin.Alpha = 1.0f;
                    break;
            }
        }

        /// <summary>
        /// Indexes the supported resolution list and switches to that size in full screen with a
        /// preferred refresh rate of 60. With setNoStore true the mode is applied without updating
        /// mResolutionMode. mCurrentlySetResolutionMode always records the mode passed in, even an
        /// unknown one.
        /// </summary>
        public void SelectResolution(int mode, bool setNoStore)
        {
            List<ResPair> list = AppSettings.GetSupportedScreenResolutions();

            mRes400.Alpha = 0.5f;
            mRes600.Alpha = 0.5f;
            mRes800.Alpha = 0.5f;

            if (!setNoStore)
            {
                mResolutionMode = mode;
            }

            int oldX = UnityEngine.Screen.width;
            int oldY = UnityEngine.Screen.height;
            // Starts from the current screen size; every branch below overwrites both values.
            int xRes = oldX;
            int yRes = oldY;
            switch (mode)
            {
                case 0:
                    xRes = list[0].x;
                    yRes = list[0].y;
                    mRes400.Alpha = 1.0f;
                    break;
                case 1:
                    xRes = list[1].x;
                    yRes = list[1].y;
                    mRes600.Alpha = 1.0f;
                    break;
                case 2:
                    // The 800x480 pair is replaced at once by list[2].
                    xRes = 800;
                    yRes = 480;
                    xRes = list[2].x;
                    yRes = list[2].y;
                    mRes800.Alpha = 1.0f;
                    break;
                default:
                    // Unknown modes apply 800x480 and light the first button. For example, mode 5
                    // applies 800x480 and mCurrentlySetResolutionMode becomes 5.
                    xRes = 800;
                    yRes = 480;
                    mRes400.Alpha = 1.0f;
                    break;
            }
            UnityEngine.Screen.SetResolution(xRes, yRes, true, 60);
            mCurrentlySetResolutionMode = mode;
        }

        /// <summary>
        /// Maps the mode to Game1.DrawRange, recalculates fog, refreshes the terrain and records
        /// the applied mode. Every call in this class passes setNoStore false; with true the method
        /// returns before doing anything.
        /// </summary>
        public void SelectDrawRange(int mode, bool setNoStore)
        {
            if (setNoStore)
                return;
            mDrawNear.Alpha = 0.5f;
            mDrawMed.Alpha = 0.5f;
            mDrawFar.Alpha = 0.5f;

            if (!setNoStore)
            {
                mDrawRangeMode = mode;
            }
            // Without Is512MB, modes 3 and 4 fall back to 1 after mDrawRangeMode has already
            // stored the request. For example, a requested 4 is saved as 4 but applies DrawRange
            // 4, not 10.
            if (AppSettings.Instance.Is512MB == false && mode > 2)
            {
                mode = 1;
            }

            switch (mode)
            {
                case 0:
                    Game1.Instance.DrawRange = 3;
                    mDrawNear.Alpha = 1.0f;
                    break;
                case 1:
                    Game1.Instance.DrawRange = 4;
                    mDrawMed.Alpha = 1.0f;
                    break;
                case 2:
                    Game1.Instance.DrawRange = 6;
                    mDrawFar.Alpha = 1.0f;
                    break;
                case 3:
                    Game1.Instance.DrawRange = 7;
                    mDrawFar.Alpha = 1.0f;
                    break;
                case 4:
                    Game1.Instance.DrawRange = 10;
                    mDrawFar.Alpha = 1.0f;
                    break;
                // Negative or unknown modes set DrawRange 3 but light the medium button.
                default:
                    Game1.Instance.DrawRange = 3;
                    mDrawMed.Alpha = 1.0f;
                    break;
            }
            // Fog regions are recalculated with the current atmosphere. Callers such as the
            // constructor, Load and the binary loaders set the atmosphere first, so
            // mAtmosphereMode is valid by this point.
            Game1.Instance.RecalcFogRegions(mAtmosphereMode > 1);
            // Skipped while no terrain exists.
            if (Game1.Instance.Terrain != null && !setNoStore)
            {
                Game1.Instance.Terrain.RefreshVisibleDrawRange();
            }
            mCurrentlySetDrawRangeMode = mode;
        }

        /// <summary>
        /// 0 disables the sky, 1 enables it and 2 enables it with fog; unknown values become 2. Fog
        /// is then recalculated, switched on only for mode 2.
        /// </summary>
        public void SelectAtmosphere(int mode)
        {
            mSkyOff.Alpha = 0.5f;
            mFogOff.Alpha = 0.5f;
            mFogOn.Alpha = 0.5f;

            mAtmosphereMode = mode;
            switch (mAtmosphereMode)
            {
                case 0:
                    Game1.Instance.SkyEnabled = false;
                    mSkyOff.Alpha = 1.0f;
                    break;
                case 1:
                    Game1.Instance.SkyEnabled = true;
                    mFogOff.Alpha = 1.0f;
                    break;
                case 2:
                    Game1.Instance.SkyEnabled = true;
                    mFogOn.Alpha = 1.0f;
                    break;
                default:
                    Game1.Instance.SkyEnabled = true;
                    mAtmosphereMode = 2;
                    mFogOn.Alpha = 1.0f;
                    break;
            }
            Game1.Instance.RecalcFogRegions(mAtmosphereMode > 1);
        }

        /// <summary>
        /// Looks up the scene's BloomComponent on every call. If none exists the lookup yields null
        /// and the GetComponent call throws, so a BloomComponent must be in the scene before the
        /// constructor runs.
        /// </summary>
        public void SelectBloom(int mode)
        {
			BloomComponent bc = null;
			bc = UnityEngine.Object.FindObjectOfType<BloomComponent>().GetComponent<BloomComponent>();

            mBloomOff.Alpha = 0.5f;
            mBloomLow.Alpha = 0.5f;
            mBloomHigh.Alpha = 0.5f;

            mBloomMode = mode;
            switch (mBloomMode)
            {
                case 0:
                    bc.enabled = false;
                    mBloomOff.Alpha = 1.0f;
                    break;
                // Low uses threshold 0.5, intensity 1.25 and one blur pass. High lowers the
                // threshold to 0.45, raises the intensity to 1.75 and uses two passes.
                case 1:
                    bc.enabled = true;
                    bc.BloomThreshold = 0.5f;
                    bc.BloomIntensity = 1.25f;
                    bc.BlurPasses = 1;
                    mBloomLow.Alpha = 1.0f;
                    break;
                case 2:
                    bc.enabled = true;
                    bc.BloomThreshold = 0.45f;
                    bc.BloomIntensity = 1.75f;
                    bc.BlurPasses = 2;
                    mBloomHigh.Alpha = 1.0f;
                    break;
                // Unknown values enable bloom and store mode 2, but leave threshold, intensity and
                // blur passes as the component already had them.
                default:
                    bc.enabled = true;
                    mBloomMode = 2;
                    mBloomHigh.Alpha = 1.0f;
                    break;
            }
        }

        private void mBack_Clicked(object sender, EventArgs e)
        {
            GoBack();
        }

        /// <summary>
        /// Back input from the screen system takes the same route as the Back button.
        /// </summary>
        internal override void Back()
        {
            GoBack();
        }

        /// <summary>
        /// On a sub-page this returns to the main page. On the main page it saves options through
        /// Game1 and pops this screen.
        /// </summary>
        public void GoBack()
        {
            if (mSubPage != 0)
            {
                SelectSubPage(0);
            }
            else
            {
				// Options are saved before the pop, so leaving the menu from its main page is
				// where the choices are persisted.
				Game1.Instance.SaveOptions();
                InputSimplifier.Instance.PopCurrent();
            }
        }

        /// <summary>
        /// Replaces the visible set with one page's buttons, and Back is added to every page so
        /// GoBack stays reachable. With a gamepad, the selection moves to Back on every page
        /// change.
        /// </summary>
        public void SelectSubPage(int page)
        {
            mSubPage = page;
            // Clearing first means the previous page's buttons stop updating and drawing at once.
            mScreenObjects.Clear();
            
            if(InputSimplifier.Instance.IsGamePadSupported)
            {
                mSelectedObject = mBack;
            }
            switch (mSubPage)
            {
                case 1:
                    mScreenObjects.Add(mRes400);
                    mScreenObjects.Add(mRes600);
                    mScreenObjects.Add(mRes800);
                    mScreenObjects.Add(mDrawNear);
                    mScreenObjects.Add(mDrawMed);
                    mScreenObjects.Add(mDrawFar);
                    // The far button is disabled when Is512MB is false, and no code here sets
                    // Enabled back to true.
                    if (!AppSettings.Instance.Is512MB) {
                        mDrawFar.Enabled = false;
                    }
                    mScreenObjects.Add(mSkyOff);
                    mScreenObjects.Add(mFogOn);
                    mScreenObjects.Add(mBack);
                    mScreenObjects.Add(mBloomOff);
                    mScreenObjects.Add(mBloomLow);
                    mScreenObjects.Add(mBloomHigh);
                    break;
                case 2:
                    mScreenObjects.Add(mSoundOff);
                    mScreenObjects.Add(mSoundMin);
                    mScreenObjects.Add(mSoundMax);
                    mScreenObjects.Add(mBack);
                    // Back links up and down to the first button of the page. Pages 1 and 4 set no
                    // links and keep whatever the previous page left.
                    mBack.Top = mSoundOff;
                    mBack.Bottom = mSoundOff;
                    break;
                case 3:
                    mScreenObjects.Add(mControlPad);
                    mScreenObjects.Add(mControlStick);
                    mScreenObjects.Add(mLeftHand);
                    mScreenObjects.Add(mRightHand);
                    mScreenObjects.Add(mYInvertedOff);
                    mScreenObjects.Add(mYInvertedOn);
                    mScreenObjects.Add(mSensLow);
                    mScreenObjects.Add(mSensMed);
                    mScreenObjects.Add(mSensHigh);
                    mScreenObjects.Add(mBack);
                    mBack.Top = mYInvertedOff;
                    mBack.Bottom = mYInvertedOff;
                    break;
                case 4:
                    mScreenObjects.Add(mUserNameLabel);
                    mScreenObjects.Add(mUserNameInput);
                    mScreenObjects.Add(mBack);
                    break;
                default:
                    mScreenObjects.Add(mGraphics);
                    mScreenObjects.Add(mSound);
                    mScreenObjects.Add(mControls);
                    mScreenObjects.Add(mBack);
                    // Restores the main-column wrap that ConnectButtons set up.
                    mBack.Top = mControls;
                    mBack.Bottom = mGraphics;
                    break;
            }
        }

        /// <summary>
        /// Zeroes the animation timer and shows the main page; Init ends with this call.
        /// </summary>
        public void Reset()
        {
            mMSec = 0.0f;
            SelectSubPage(0);
        }

        /// <summary>
        /// Accumulates the elapsed time and gives every visible button the same total. Each entry
        /// of mScreenObjects must be a MenuButton2D, or the foreach cast throws
        /// InvalidCastException.
        /// </summary>
        public override void Update(float msec)
        {
            mMSec += msec;
            foreach (MenuButton2D mb in mScreenObjects)
            {
                mb.MSec = mMSec;
            }
        }

        /// <summary>
        /// Draws the title, then the visible buttons, then the selection marker from ShowSelected,
        /// then the frame rate.
        /// </summary>
        public override void Draw()
        {
            // The title sits at (0.5, 0.2) in green, at three times the text size times
            // MainToLargeFontRatio.
            InputSimplifier.DrawStringInternal(LocalizedResources.Instance.GetString("Options"), GetTitleSafePosition(new Vector3(0.5f, 0.2f, 0.0f), false), 1, mTextSize * 3.0f* Game1.MainToLargeFontRatio, InputSimplifier.Instance.MainStyle, Color.green);

            foreach (MenuButton2D mb in mScreenObjects)
            {
                mb.Draw();
            }

   
            // Drawn after the buttons so the selection marker appears above them.
            ShowSelected();


            // F0 rounds to whole frames; for example, 59.6 shows as 60 FPS.
            String fps = Game1.Instance.FPS.ToString("F0") +" FPS";
            InputSimplifier.DrawStringInternal(fps, GetTitleSafePosition(new Vector3(0.5f, 0.9f, 0.0f), false), 1, mTextSize * 1.0f * Game1.MainToLargeFontRatio, InputSimplifier.Instance.MainStyle, Color.white);
            
        }

        /// <summary>
        /// Writes the stored modes, not the applied ones, so a draw range clamped by
        /// SelectDrawRange is saved as requested. The magic number and version are written along
        /// with them so Load can check the file.
        /// </summary>
        public void Save(System.IO.Stream s)
        {
            int magicnumber = 12345678;
            int version = 4; // current version

            ValuesDictionary vd = new ValuesDictionary();
            vd.SetValue("MagicNumber", magicnumber);
            vd.SetValue("Version", version);
            vd.SetValue("ResolutionMode", mResolutionMode);
            vd.SetValue("DrawRangeMode", mDrawRangeMode);
            vd.SetValue("AtmosphereMode", mAtmosphereMode);
            vd.SetValue("BloomMode", mBloomMode);
            vd.SetValue("SoundMode", mSoundMode);
            vd.SetValue("UserName", mUserName);
            vd.SetValue("UserRegion", mUserRegion);
            vd.SetValue("YInverted", mYInverted);
            vd.SetValue("ControlMethod", mControlMethod);
            vd.SetValue("Sensitivity", mSensitivity);
            vd.SetValue("LeftRightMode", mLeftRightMode);
            System.Xml.Linq.XElement valuesElement = new System.Xml.Linq.XElement("Root");
            // Writes indented XML. Disposing the writer at the end of the using block flushes it,
            // and the default XmlWriterSettings leave the caller's stream open.
            System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
            settings.Indent = true;
            using (System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(s,settings))
            {
                // vd.Save fills the Root element before it is written, so the output is one Root
                // element holding all thirteen values.
                vd.Save(valuesElement);
                valuesElement.WriteTo(xmlWriter);
            }
            return;
        }

        /// <summary>
        /// Reads XML written by Save. A missing or wrong magic number logs an error and returns
        /// with every setting unchanged. Otherwise each setting is read and then reapplied.
        /// </summary>
        public void Load(System.IO.Stream s)
        {
            ValuesDictionary vd = new ValuesDictionary();

            using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(s))
            {
                System.Xml.Linq.XElement root = System.Xml.Linq.XElement.Load(xmlReader);
                vd.Load(root);
                // A missing MagicNumber reads as -1 and fails the check below.
                int m = vd.GetValue<int>("MagicNumber", -1);
                int v = vd.GetValue<int>("Version", 4);

                if (m != 12345678)
                {
                    UnityEngine.Debug.LogError("Settings file not valid.");
                    return;
                }
                // Each default is the current field, so a key absent from the file keeps the value
                // already in effect.
                mResolutionMode = vd.GetValue("ResolutionMode", mResolutionMode);
                mDrawRangeMode = vd.GetValue("DrawRangeMode", mDrawRangeMode);
                mAtmosphereMode = vd.GetValue("AtmosphereMode", mAtmosphereMode);
                mBloomMode = vd.GetValue("BloomMode", mBloomMode);
                mSoundMode = vd.GetValue("SoundMode", mSoundMode);
                mUserName = vd.GetValue("UserName", mUserName);
                mUserRegion = vd.GetValue("UserRegion", mUserRegion);
                mYInverted = vd.GetValue("YInverted", mYInverted);
                mControlMethod = vd.GetValue("ControlMethod", mControlMethod);
                mSensitivity = vd.GetValue("Sensitivity", mSensitivity);
                mLeftRightMode = vd.GetValue("LeftRightMode", mLeftRightMode);
                // Atmosphere is applied before draw range because SelectDrawRange recalculates fog
                // from mAtmosphereMode. Each Select call stores its value again, so out-of-range
                // sound, atmosphere or bloom values are normalized; for example, SoundMode 7
                // becomes 1.
                SelectResolution(mResolutionMode, false);
                SelectAtmosphere(mAtmosphereMode);
                SelectDrawRange(mDrawRangeMode, false);
                SelectSound(mSoundMode);
                SelectBloom(mBloomMode);
                SelectYInverted(mYInverted);
                SelectControlMethod(mControlMethod);
                SetSensitivity(mSensitivity);
                SelectLeftRight(mLeftRightMode);
                
            }
        }

        /// <summary>
        /// Binary Loading Version, only used for loading the old file version
        /// </summary>
        /// <param name="s"></param>
        public void LoadBinary(System.IO.Stream s)
        {
            // Reads a 32-bit magic number and a version. If the magic does not match, the data is
            // read as version 0 from the very start of the stream, so the stream must be seekable.
            int magicnumber = SollaRio.StreamHelpers.ReadInt32(s);
            int version = SollaRio.StreamHelpers.ReadInt32(s);
            if (magicnumber != 12345678)
            {
                version = 0;
                s.Seek(0, System.IO.SeekOrigin.Begin);
            }
            // Versions 0 to 3 each read their own layout. Any other version reads nothing more and
            // changes no setting.
            if (version == 0)
            {
                Load_Version_0(s);
            }
            if (version == 1)
            {
                Load_Version_1(s);
            }
            if (version == 2)
            {
                Load_Version_2(s);
            }
            if (version == 3)
            {
                Load_Version_3(s);
            }



        }

        /// <summary>
        /// Version 0 layout: four Int32 values (resolution, draw range, atmosphere, sound), then
        /// the name and region strings. Bloom, Y axis, control method, sensitivity and handedness
        /// stay as they were.
        /// </summary>
        private void Load_Version_0(System.IO.Stream s)
        {
            mResolutionMode = SollaRio.StreamHelpers.ReadInt32(s);
            mDrawRangeMode = SollaRio.StreamHelpers.ReadInt32(s);
            mAtmosphereMode = SollaRio.StreamHelpers.ReadInt32(s);
            mSoundMode = SollaRio.StreamHelpers.ReadInt32(s);
            // Atmosphere is applied before draw range because of the fog recalculation.
            SelectAtmosphere(mAtmosphereMode);
            SelectResolution(mResolutionMode, false);
            SelectDrawRange(mDrawRangeMode, false);
            SelectSound(mSoundMode);
            mUserName = SollaRio.StreamHelpers.ReadString(s);
            mUserRegion = SollaRio.StreamHelpers.ReadString(s);
            // Unlike Load, the binary loaders also copy the name and region into the input
            // widgets.
            mUserNameInput.Text = mUserName;
            mUserRegionInput.Text = mUserRegion;
        }

        /// <summary>
        /// Version 1 adds a bloom Int32 between atmosphere and sound, and the strings follow as in
        /// version 0.
        /// </summary>
        private void Load_Version_1(System.IO.Stream s)
        {
            mResolutionMode = SollaRio.StreamHelpers.ReadInt32(s);
            mDrawRangeMode = SollaRio.StreamHelpers.ReadInt32(s);
            mAtmosphereMode = SollaRio.StreamHelpers.ReadInt32(s);
            mBloomMode = SollaRio.StreamHelpers.ReadInt32(s);
            mSoundMode = SollaRio.StreamHelpers.ReadInt32(s);
            SelectAtmosphere(mAtmosphereMode);
            SelectResolution(mResolutionMode, false);
            SelectDrawRange(mDrawRangeMode, false);
            SelectBloom(mBloomMode);
            SelectSound(mSoundMode);
            mUserName = SollaRio.StreamHelpers.ReadString(s);
            mUserRegion = SollaRio.StreamHelpers.ReadString(s);
            mUserNameInput.Text = mUserName;
            mUserRegionInput.Text = mUserRegion;
        }

        /// <summary>
        /// Version 2 is the version 1 layout followed by a Y-inverted Int32, so the order of reads
        /// must stay fixed.
        /// </summary>
        private void Load_Version_2(System.IO.Stream s)
        {
            Load_Version_1(s);
            mYInverted = SollaRio.StreamHelpers.ReadInt32(s);
            SelectYInverted(mYInverted);
        }

        /// <summary>
        /// Version 3 extends version 2 with control method (Int32), sensitivity (float) and
        /// handedness (Int32), each applied right after it is read.
        /// </summary>
        private void Load_Version_3(System.IO.Stream s)
        {
            Load_Version_2(s);
            mControlMethod = SollaRio.StreamHelpers.ReadInt32(s);
            SelectControlMethod(mControlMethod);
            mSensitivity = SollaRio.StreamHelpers.ReadFloat(s);
            SetSensitivity(mSensitivity);
            mLeftRightMode = SollaRio.StreamHelpers.ReadInt32(s);
            SelectLeftRight(mLeftRightMode);
        }
	}
}
