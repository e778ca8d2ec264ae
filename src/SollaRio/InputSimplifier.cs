/*
 * Keeps a stack of UI screens and turns Unity touch, mouse, keyboard and gamepad input into calls
 * on the screen at the top, and also runs a timed fade between screens. The constructor registers
 * the object in a static field and builds the key list and the built-in GUI pieces. Update takes
 * the elapsed time and does all of the per-frame work: it applies queued pushes, advances the
 * clock used for holds and fades, and tracks input locations in a shared list until they are
 * released. PushScreen is queued until the next Update, but PopCurrent and Clear change the stack
 * at once. Draw paints the top screen, the overlays and the fade.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Discovery;
using ScreenSystem;

namespace SollaRio
{
    public class InputSimplifier
    {
        /// <summary>
        /// Each touch in Update sets Touch, and mouse motion or a mouse button press sets Mouse.
        /// InputStyle can report Game only while the current method is Mouse.
        /// </summary>
        public enum InputMethod
        {
            Mouse = 0,
            Touch = 1,
            Gamepad = 2,
            KEYPAD = 3
        }
        /// <summary>
        /// Game locks the cursor and lets mouse motion through to MouseMoveNormalized. Gui unlocks
        /// the cursor and reports zero motion.
        /// </summary>
        public enum InputMode
        {
            Gui = 0,
            Game = 1
        }

        /// <summary>
        /// The constructor sets this field, so the most recently constructed object is the one
        /// Instance returns.
        /// </summary>
        public static InputSimplifier mInstance;

        public event EventHandler<TransitionStateChangedEventArgs> TransitionStateChanged;

        public event EventHandler<MouseChangedEventArgs> MouseButtonChanged;

        public event EventHandler<MouseClickedEventArgs> MouseButtonClicked;

        public event EventHandler<KeyboardEventArgs> KeyStateChange;

        public event EventHandler<EventArgs<int>> MouseWheelChanged;

        public event EventHandler BackClicked;

        /// <summary>
        /// Starts as Touch but is set to Mouse at the end of the constructor.
        /// </summary>
        private InputMethod mCurrentInputMethod = InputMethod.Touch;

        private InputMode mInputStyle;

        private int mScreenWidth;
        private int mScreenHeight;
        private int mRenderWidth;
        private int mRenderHeight;
        /// <summary>
        /// Screen size divided by render size on each axis. For example, a 1920x1200 screen
        /// rendering at 960x600 gives (2, 2). Only SetNewScreenSize recomputes it.
        /// </summary>
        private Vector2 mTouchRatio = Vector2.one;

        public static InputSimplifier Instance
        {
            get { return mInstance; }
        }

        public InputMode InputStyle
        {
            // With any method other than Mouse this reports Gui, whatever value is stored.
            get
            {
                // return the current input style. If the current input method is not mouse, return input mode gui
                if (CurrentInputMethod != InputMethod.Mouse)
                    return InputMode.Gui;
                else
                    return mInputStyle;
            }
            // The value is always stored, but the cursor lock changes only when Mouse is current.
            // Setting Game while on Touch therefore stores it without locking the cursor, and the
            // lock is not applied later unless the setter runs again.
            set
            {
                mInputStyle = value;

                // change the state of the cursor only, if the current input method is mouse
                if (CurrentInputMethod == InputMethod.Mouse)
                    switch (mInputStyle)
                    {
                        case InputMode.Game:
                            Screen.lockCursor = true;
                            break;
                        case InputMode.Gui:
                            Screen.lockCursor = false;
                            break;
                        default:
                            Screen.lockCursor = false;
                            break;
                    }
            }
        }

        public InputMethod CurrentInputMethod
        {
            get
            {
                // The ForceTouch setting overrides the stored method without replacing it, so the
                // stored method shows again once the setting is off.
                if (AppSettings.Instance.ForceTouch)
                    return InputMethod.Touch;
                else
                    return mCurrentInputMethod;
            }
            set { mCurrentInputMethod = value; }
        }

        /// <summary>
        /// The null check lets the event be raised with no subscribers. The same pattern is used by
        /// the other Raise methods.
        /// </summary>
        protected virtual void RaiseTransitionStateChanged(TransitionStateChangedEventArgs e)
        {
            if (TransitionStateChanged != null)
                TransitionStateChanged(this, e);
        }

        /// <summary>
        /// True when at least one live input location reports Attached. An empty list gives false.
        /// </summary>
        public bool InGUI
        {
            get {
                foreach (InputLocation loc in mInputLocations)
                {
                    if (loc.Attached)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Refreshed every Update from the list of joystick names Unity reports.
        /// </summary>
        public bool IsGamePadConnected
        {
            get;
            private set;
        }

        /// <summary>
        /// Set in the constructor, then set true by any Update that sees a pad. The shown code
        /// never clears it afterwards.
        /// </summary>
        public bool IsGamePadSupported
        {
            get;
            private set;
        }

        /// <summary>
        /// Stays false until Update sees the first touch, then stays true.
        /// </summary>
        public bool IsTouchSupported
        {
            get;
            private set;
        }

        /// <summary>
        /// Set false in the constructor. While it is false, the pause/back button takes presses and
        /// its symbol is drawn on the standard control screens.
        /// </summary>
        public bool IsHWBackSupported {get; private set; }

        /// <summary>
        /// This frame's mouse movement as a fraction of the screen, with y growing downward. It is
        /// zero unless InputStyle is Game.
        /// </summary>
        public Vector3 MouseMoveNormalized
        {
            get { return mMouseMoveNormalized; }
        }

        /// <summary>
        /// Mouse position divided by the screen size, using Unity's mouse coordinates with the
        /// origin at the bottom left.
        /// </summary>
        public Vector3 MousePosNormalized
        {
            get { return mMousePosNormalized; }
        }

        protected virtual void RaiseMouseButtonChanged(MouseChangedEventArgs e)
        {
            if (MouseButtonChanged != null)
                MouseButtonChanged(this, e);
        }

        /// <summary>
        /// Screen width over height, taken from the size given to the constructor. Icons use height
        /// = width * ratio so they come out square in pixels. For example, at 1600x960 the ratio is
        /// 1.667, so a 0.04 width gets a 0.0667 height, and both are 64 pixels.
        /// </summary>
        private float mRatio = 1.0f;

        /// <summary>
        /// The current screen gets the click before the event's subscribers do.
        /// </summary>
        protected virtual void RaiseMouseButtonClicked(MouseClickedEventArgs e)
        {
            if (CurrentScreen != null)
            {
                CurrentScreen.OnMouseButtonClicked(e.Button, e.MousePos);
            }

            if (MouseButtonClicked != null)
                MouseButtonClicked(this, e);
        }

        protected virtual void RaiseKeyStateChange(KeyboardEventArgs e)
        {
            if (KeyStateChange != null)
                KeyStateChange(this, e);
        }

        protected virtual void RaiseMouseWheelChanged(EventArgs<int> e)
        {
            if (MouseWheelChanged != null)
                MouseWheelChanged(this, e);
        }

        /// <summary>
        /// Update calls this with null arguments, so handlers receive a null e.
        /// </summary>
        protected virtual void RaiseBackClicked(System.EventArgs e)
        {
            if (BackClicked != null)
                BackClicked(this, e);
        }
	
        /// <summary>
        /// Each array is allocated with 256 entries in the constructor.
        /// </summary>
        public bool[] mKBState;
        public bool[] mLastKBState;

        public GUIStyle MainStyle;
        public GUISkin MainSkin;

        /// <summary>
        /// UpdateKeyboardHandling rewrites mUp and mDown every frame: mUp from Q or PageUp held,
        /// mDown from E or PageDown held.
        /// </summary>
        public bool mForward = false;
        public bool mBack = false;
        public bool mLeft = false;
        public bool mRight = false;
        public bool mUp = false;
        public bool mDown = false;

        /// <summary>
        /// Rebuilt every Update to scale a 1920x1200 layout onto the current screen. For example, a
        /// 960x600 screen gives a scale of (0.5, 0.5, 1).
        /// </summary>
        public Matrix4x4 guiMatrixScaled;

        /// <summary>
        /// Collects this frame's mouse axis motion. It is copied out and reset to zero in the same
        /// Update.
        /// </summary>
        private Vector3 mAccumulatedMouseMove;
        private Vector3 mMouseMoveNormalized;
        private Vector3 mMousePosNormalized;
        /// <summary>
        /// Running clock, the sum of every msec passed to Update. Location start times, the hold
        /// threshold and the fade window are all measured on this clock, in whatever unit the
        /// caller passes.
        /// </summary>
        private float mMSec = 0.0f;
        private MenuButton2D mPauseBackButton;
        private Object2D mPauseSymbol;

        /// <summary>
        /// The single mouse location for a left-button press in progress. It is null when no left
        /// press is being tracked, so a second press cannot create a second mouse location.
        /// </summary>
        private MouseInputLocation mMouseLeftInputLocation = null;
        /// <summary>
        /// Live touch and mouse locations. An entry is removed on the frame it is released.
        /// </summary>
        private List<InputLocation> mInputLocations;
        /// <summary>
        /// Only the keys in this list produce KeyStateChange events and OnKeyChanged calls.
        /// </summary>
        private List<KeyCode> mKeyCheckList;

        /// <summary>
        /// Screens pushed during a frame wait here and join the stack at the start of the next
        /// Update. A screen pushed from inside a callback therefore becomes current only on the
        /// following frame.
        /// </summary>
        private List<BaseScreen> mScreensToPush;
        /// <summary>
        /// The last element is the current screen.
        /// </summary>
        private List<BaseScreen> mScreenStack;
        /// <summary>
        /// On the screens in this list, the pause/back button takes presses and its symbol is drawn
        /// while IsHWBackSupported is false.
        /// </summary>
        private List<BaseScreen> mStdControlScreens;

        int mPopCount = 0;

        public List<BaseScreen> StdControlScreens
        {
            get { return mStdControlScreens; }
        }

        /// <summary>
        /// Start, End and FadeTime are set by MakeTransition, measured on the mMSec clock.
        /// </summary>
        private Object2D mTransitionBlend;

        private TransitionState mCurrentTransitionState = TransitionState.Transparent;

        public TextButton2D OverlayText
        {
            get { return mOverlayText; }
        }

        private TextButton2D mOverlayText;
        private Object2D mConnectedIcon;
        private Object2D mDisconnectedIcon;

        private bool mConnected = false;

        internal bool Connected
        {
            get { return mConnected; }
            set { mConnected = value; }
        }


        /// <summary>
        /// Returns null on an empty stack. Queued pushes do not count until Update applies them.
        /// </summary>
        public BaseScreen CurrentScreen
        {
            get
            {
                if (mScreenStack.Count == 0)
                    return null;
                else
                    return mScreenStack[mScreenStack.Count - 1];
            }
        }


        public BaseScreen LastActiveScreen
        {
            get { return mLastActiveScreen; }
        }

        private BaseScreen mLastActiveScreen = null;

        /// <summary>
        /// A location becomes Holding once it has stayed within 0.05 of its start (a fraction of
        /// the screen) for more than 0.5 clock units.
        /// </summary>
        private float mHoldTimeThreshold = 0.5f;
        private float mMoveTreshhold = 0.05f;

        /// <summary>
        /// Set to 0 when the first pad is seen. ActiveControllerIndex casts it to the XNA
        /// PlayerIndex, where 0 is the first player.
        /// </summary>
        private int mStartingIndex = 0;
        private bool mStartingControllerFound = false;
        /// <summary>
        /// The stick and digital-pad directions from the previous frame, which NavigatePad uses to
        /// detect a push past half way.
        /// </summary>
        private Vector2 mLastPadStick = Vector2.zero;
        private Vector2 mLastPadDigital = Vector2.zero;

        public Microsoft.Xna.Framework.PlayerIndex ActiveControllerIndex
        {
            get { return (Microsoft.Xna.Framework.PlayerIndex)mStartingIndex; }
        }

        public bool StartingControllerFound
        {
            get { return mStartingControllerFound; }
        }

        /// <summary>
        /// While true, PopCurrent leaves the stack alone and returns null.
        /// </summary>
        private bool mBlockScreenPop = false;
        public bool BlockScreenPop
        {
            get { return mBlockScreenPop; }
            set { mBlockScreenPop = value; }
        }

        private bool mBlockScreenInput = false;
        public bool BlockScreenInput
        {
            get { return mBlockScreenInput; }
            set { mBlockScreenInput = value; }
        }

        public float ScreenRatio
        {
            get { return mRatio; }
        }

        /// <summary>
        /// SetNewScreenSize must run before mRatio is computed, because mRatio reads the width and
        /// height it stores.
        /// </summary>
        public InputSimplifier(int screenwidth, int screenheight, int renderwidth, int renderheight, Object2D transitionObject, Texture guiTexture)
        {
            mInstance = this;

            // With mouse simulation off, a finger does not also show up as mouse input, which
            // would create a mouse location alongside the touch location.
            Input.multiTouchEnabled = true;
            Input.simulateMouseWithTouches = false;

            mLastActiveScreen = null;

            mMSec = 0.0f;

            mMousePosNormalized = Vector3.zero;
            mMouseMoveNormalized = Vector3.zero;
            mAccumulatedMouseMove = Vector3.zero;

            mTransitionBlend = transitionObject;

            mKBState = new bool[256];
            mLastKBState = new bool[256];
            mInputLocations = new List<InputLocation>();
            mKeyCheckList = new List<KeyCode>();
            mScreenStack = new List<BaseScreen>();
            mScreensToPush = new List<BaseScreen>();
            mStdControlScreens = new List<BaseScreen>();

            // Prepare Keychecklist!
            mKeyCheckList.Add(KeyCode.F1);
            mKeyCheckList.Add(KeyCode.F2);
            mKeyCheckList.Add(KeyCode.F3);
            mKeyCheckList.Add(KeyCode.F4);
            mKeyCheckList.Add(KeyCode.F5);
            mKeyCheckList.Add(KeyCode.F6);
            mKeyCheckList.Add(KeyCode.F7);
            mKeyCheckList.Add(KeyCode.F8);
            mKeyCheckList.Add(KeyCode.F9);
            mKeyCheckList.Add(KeyCode.F10);
            mKeyCheckList.Add(KeyCode.F11);
            mKeyCheckList.Add(KeyCode.F12);

            // also get specific characters
            mKeyCheckList.Add(KeyCode.C);
            mKeyCheckList.Add(KeyCode.R);
            mKeyCheckList.Add(KeyCode.Z);
            mKeyCheckList.Add(KeyCode.V);
            mKeyCheckList.Add(KeyCode.F);
            mKeyCheckList.Add(KeyCode.M);
            mKeyCheckList.Add(KeyCode.O);
            mKeyCheckList.Add(KeyCode.P);
            mKeyCheckList.Add(KeyCode.I);
            mKeyCheckList.Add(KeyCode.L);

            // key modifiers for easier character input
            mKeyCheckList.Add(KeyCode.LeftShift);
            mKeyCheckList.Add(KeyCode.RightShift);
            mKeyCheckList.Add(KeyCode.LeftControl);
            mKeyCheckList.Add(KeyCode.RightControl);
            mKeyCheckList.Add(KeyCode.LeftAlt);
            mKeyCheckList.Add(KeyCode.RightAlt);

            // Also get space 
            mKeyCheckList.Add(KeyCode.Space);

            // Keypad plus and minus
            mKeyCheckList.Add(KeyCode.KeypadPlus);
            mKeyCheckList.Add(KeyCode.KeypadMinus);

            // Also Get Numbers
            mKeyCheckList.Add(KeyCode.Alpha0);
            mKeyCheckList.Add(KeyCode.Alpha1);
            mKeyCheckList.Add(KeyCode.Alpha2);
            mKeyCheckList.Add(KeyCode.Alpha3);
            mKeyCheckList.Add(KeyCode.Alpha4);
            mKeyCheckList.Add(KeyCode.Alpha5);
            mKeyCheckList.Add(KeyCode.Alpha6);
            mKeyCheckList.Add(KeyCode.Alpha7);
            mKeyCheckList.Add(KeyCode.Alpha8);
            mKeyCheckList.Add(KeyCode.Alpha9);

            mMouseLeftInputLocation = null;

            // The ratio uses the size passed in here. Later calls to SetNewScreenSize or Update do
            // not change it, so the icon proportions keep the construction size.
            SetNewScreenSize(screenwidth, screenheight, renderwidth, renderheight);




            mRatio = (float)mScreenWidth / (float)mScreenHeight;
            // Pause/back button: 0.04 wide with a square height, using tile (1,0) of a 2x2 sheet
            // at half alpha. A click sends Back to the top screen.
            mPauseBackButton = new MenuButton2D(0.04f, 0.04f, 0.0f, guiTexture);
            mPauseBackButton.Height = mPauseBackButton.Width * mRatio;
            mPauseBackButton.Position = new Vector3(0.05f, 0.91f, 0.0f);
            mPauseBackButton.DiffuseColor = Color.white;
            mPauseBackButton.TilesX = 2;
            mPauseBackButton.TilesY = 2;
            mPauseBackButton.ActiveTileX = 1;
            mPauseBackButton.ActiveTileY = 0;
            mPauseBackButton.Alpha = 0.5f;
            mPauseBackButton.Clicked += mPauseButton_Clicked;

            // The pause symbol sits on the same spot as the button, using tile (2,0) of an 8x8
            // sheet, and Draw paints it on the standard control screens.
            mPauseSymbol = new Object2D(mPauseBackButton.Width, mPauseBackButton.Height, 0.0f, guiTexture);
            mPauseSymbol.Height = mPauseBackButton.Width * mRatio;
            mPauseSymbol.Position = mPauseBackButton.Position;
            mPauseSymbol.TilesX = 8;
            mPauseSymbol.TilesY = 8;
            mPauseSymbol.ActiveTileX = 2;
            mPauseSymbol.ActiveTileY = 0;
            mPauseSymbol.Alpha = 1.0f;

            // A pad that Unity lists at start makes the screens link their buttons for it.
            IsGamePadSupported = IsGamePadConnected = Input.GetJoystickNames().Length > 0;
            IsHWBackSupported = false;

            // Draw paints the overlay only while Text is not null, so it starts hidden.
            mOverlayText = new TextButton2D(1.0f, 0.05f, 0.0f, guiTexture);
            mOverlayText.Position = new Vector3(0.5f, 0.05f, 0.0f);
            mOverlayText.Text = null;
            mOverlayText.Color = Color.white;
            mOverlayText.ActiveTileX = 0;
            mOverlayText.ActiveTileY = 5;
            mOverlayText.Alpha = 0.75f;

            // The connected and disconnected icons share one position and differ only in their
            // tile: (4,6) for connected, (5,6) for disconnected.
            mConnectedIcon = new Object2D(0.025f, 0.025f, 0.0f, guiTexture);
            mConnectedIcon.Position = new Vector3(0.95f, 0.95f, 0.0f);
            mConnectedIcon.Height = mConnectedIcon.Width * mRatio;
            mConnectedIcon.DiffuseColor = Color.white;
            mConnectedIcon.TilesX = 8;
            mConnectedIcon.TilesY = 8;
            mConnectedIcon.ActiveTileX = 4;
            mConnectedIcon.ActiveTileY = 6;

            mDisconnectedIcon = new Object2D(0.025f, 0.025f, 0.0f, guiTexture);
            mDisconnectedIcon.Position = mConnectedIcon.Position;
            mDisconnectedIcon.Height = mDisconnectedIcon.Width * mRatio;
            mDisconnectedIcon.DiffuseColor = Color.white;
            mDisconnectedIcon.TilesX = 8;
            mDisconnectedIcon.TilesY = 8;
            mDisconnectedIcon.ActiveTileX = 5;
            mDisconnectedIcon.ActiveTileY = 6;

            

            // At this point the method is still the default Touch, so the setter stores Gui
            // without touching the cursor lock. The method then switches to Mouse.
            InputStyle = InputMode.Gui;
            CurrentInputMethod = InputMethod.Mouse;
        }

        /// <summary>
        /// Sends Back to whichever screen is on top when the button reports the click.
        /// </summary>
        private void mPauseButton_Clicked(object sender, System.EventArgs e)
        {
            CurrentScreen.Back();
        }

        /// <summary>
        /// Draws text with a black drop shadow in a 1600x960 GUI layout scaled by scale. pos is a
        /// fraction of the screen, and align 0, 1 and 2 mean left, center and right (any other
        /// value means left). The text is vertically centered on pos.y. GUI.matrix and the style's
        /// normal text colour are left changed after the call, with the colour ending as col.
        /// </summary>
        public static void DrawStringInternal(string text, Vector3 pos, int align, float scale, GUIStyle style, Color col)
        {
            float w = 1600.0f;
            float h = 960.0f;

            GUI.matrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(Screen.width / w * scale, Screen.height / h * scale, 1.0f));

            // Converts pos into scaled GUI units. For example, on an 800x480 screen at scale 1,
            // m00 is 0.5, so pos.x 0.5 becomes 0.5 * 800 / 0.5 = 800 units, which the matrix draws
            // at pixel 400.
            pos.x = pos.x * (Screen.width / GUI.matrix.m00);
            pos.y = pos.y * (Screen.height / GUI.matrix.m11);

            // The measured size includes the width of one extra period after the text.
            Vector2 tsize = style.CalcSize(new GUIContent(text + "."));

            float offset = 0;
            switch (align)
            {
                case 0: // left
                    offset = 0;
                    break;
                case 1: // center
                    offset = -0.5f;
                    break;
                case 2: // right
                    offset = -1.0f;
                    break;
                default:
                    offset = 0.0f;
                    break;
            }

            GUI.color = Color.white;
            // The shadow is shifted 0.1% of the screen width to the right and 0.5% of the screen
            // height down, converted to the same GUI units, and keeps the text's alpha.
            Vector2 shadow = new Vector2(0.001f * Screen.width / GUI.matrix.m00, 0.005f * Screen.height / GUI.matrix.m11);
            Rect tr = new Rect(pos.x+shadow.x + offset * tsize.x, pos.y+shadow.y - tsize.y * 0.5f, tsize.x, tsize.y);
            style.normal.textColor = new Color(0,0,0,col.a);
            
            GUI.Label(tr, text, style);

            tr = new Rect(pos.x + offset * tsize.x, pos.y - tsize.y * 0.5f, tsize.x, tsize.y);
            style.normal.textColor = col;

            GUI.Label(tr, text, style);
        }

        /// <summary>
        /// Removes the top screen at once, records it as LastActiveScreen, and calls OnFocus on the
        /// screen that is now on top with the popped one. Returns the popped screen, or null when
        /// the stack is empty or popping is blocked.
        /// </summary>
        public BaseScreen PopCurrent()
        {
            if (mScreenStack.Count > 0 && !mBlockScreenPop)
            {
                mLastActiveScreen = CurrentScreen;

                BaseScreen cs = CurrentScreen;
                mScreenStack.RemoveAt(mScreenStack.Count - 1);

                if (CurrentScreen != null)
                    CurrentScreen.OnFocus(mLastActiveScreen);

                return cs;
            }
            return null;
        }

        /// <summary>
        /// OnFocusLost goes to the current top immediately, but the new screen joins only at the
        /// next Update. With two pushes in one frame, both OnFocusLost calls go to the same old
        /// top, and the second screen pushed ends on top.
        /// </summary>
        public void PushScreen(BaseScreen screen)
        {
            if (CurrentScreen != null)
                CurrentScreen.OnFocusLost(screen);

            mScreensToPush.Add(screen);
        }

        /// <summary>
        /// Empties the stack at once without notifying any screen. Queued pushes survive and land
        /// on the empty stack at the next Update.
        /// </summary>
        public void Clear()
        {
            mLastActiveScreen = CurrentScreen;
            mScreenStack.Clear();
        }

        public int ScreenCount()
        {
            return mScreenStack.Count;
        }

        /// <summary>
        /// Update overwrites the stored screen width and height every frame from Screen.width and
        /// Screen.height. mTouchRatio keeps the values computed here.
        /// </summary>
        public void SetNewScreenSize(int screenwidth, int screenheight, int renderwidth, int renderheight)
        {
            mScreenWidth = screenwidth;
            mScreenHeight = screenheight;
            mRenderWidth = renderwidth;
            mRenderHeight = renderheight;
            mTouchRatio = new Vector2((float)mScreenWidth / (float)mRenderWidth, (float)mScreenHeight / (float)mRenderHeight);
        }

        /// <summary>
        /// For example, called at clock 10 with duration 2: Start is 10, End is 12.1 and FadeTime
        /// is 1. The state is reset to Transparent without raising an event, and the fade begins
        /// once the clock passes Start.
        /// </summary>
        public void MakeTransition(float duration)
        {
            mCurrentTransitionState = TransitionState.Transparent;
            mTransitionBlend.Start = mMSec;
            mTransitionBlend.End = mTransitionBlend.Start + duration + 0.1f;
            mTransitionBlend.FadeTime = duration * 0.5f;
        }

        /// <summary>
        /// Runs in this order: the GUI matrix, queued pushes, the clock, the fade, keys, touches,
        /// mouse, pad, back keys, the top screen's Update, and finally release cleanup. A press
        /// taken by the pause button returns early and skips everything after the mouse step.
        /// </summary>
        public void Update(float msec)
        {
            mScreenWidth = Screen.width;
            mScreenHeight = Screen.height;

            float gw = 1920.0f;
            float gh = 1200.0f;
            guiMatrixScaled = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(mScreenWidth / gw, mScreenHeight / gh, 1.0f));
            
            // Screens are appended in the order queued, so the last one queued ends up current.
            foreach (BaseScreen s in mScreensToPush)
                mScreenStack.Add(s);

            mScreensToPush.Clear();

            while (mPopCount > 0)
            {
                mLastActiveScreen = CurrentScreen;
                mScreenStack.RemoveAt(mScreenStack.Count - 1);
                mPopCount--;
            }

            mMSec += msec;

            // The top screen is captured once here. Pushes or pops made by callbacks later in this
            // Update do not change which screen receives the rest of this frame's input.
            BaseScreen cscreen = null;
            if (mScreenStack.Count > 0)
                cscreen = mScreenStack[mScreenStack.Count - 1];


            // Screnn transition handling
            this.UpdateScreenTransitionBlending();

            // Keyboard handling 
            this.UpdateKeyboardHandling();

            float tx = 0f;
            float ty = 0;

            // Touch handling : 
            Touch[] ts = Input.touches;
            // Rebuilt every frame as a readable dump of the touch count and each finger's id and
            // normalized position.
            touches = " TC : " + Input.touchCount + "  TCol : " + Input.touches.Length + " -> ";

            // Every active touch makes Touch the current method and Gui the style. Touch is set
            // first, so the style setter does not change the cursor lock.
            foreach (Touch t in ts)
            {
                IsTouchSupported = true;
                CurrentInputMethod = InputMethod.Touch;
                InputStyle = InputMode.Gui;

                // Normalized by screen size. For example, x 960 on a 1920-wide screen gives 0.5.
                tx = (t.position.x) / mScreenWidth;
                ty = (t.position.y) / mScreenHeight;


                Vector3 lcoord = new Vector3(tx, ty, 0);

                touches = touches + "(" + t.fingerId + ":" + tx + "/" + ty + ") ";

                // The new location joins the list before any screen sees it. If the pause button
                // takes the press, continue skips OnPressed, the Pressed state and the hold check
                // for this touch, but the location stays in the list until the finger lifts.
                if (t.phase == TouchPhase.Began)
                {
                    TouchInputLocation loc = new TouchInputLocation(lcoord, mMSec, t);

                    mInputLocations.Add(loc);

                    // check if pause & backbutton is pressed!
                    if (!IsHWBackSupported && mStdControlScreens.Contains(cscreen) && mPauseBackButton.OnPressed(loc))
                        continue;
                    
                    if (cscreen != null)
                    {
                        cscreen.OnPressed(loc);
                    }
                    // The state is set after OnPressed returns, so the screen sees the location in
                    // whatever state it was created with.
                    loc.InputState = InputState.Pressed;

                }
                // The first location with this finger id gets its final position and the Released
                // state, then is removed from the list in the same frame.
                if (t.phase == TouchPhase.Ended)
                {
                    TouchInputLocation tl = null;

                    foreach (InputLocation l in mInputLocations)
                    {
                        if (l is TouchInputLocation)
                        {
                            tl = (TouchInputLocation)l;
                            if (tl.mTouchID == t.fingerId)
                            {
                                tl.Location = lcoord;
                                tl.InputState = InputState.Released;
                                break;
                            }
                            // Reset so that a touch location with a different finger id is not the
                            // one removed below.
                            tl = null;
                        }
                    }

                    // The location is dropped from the list once released. If no location has a
                    // matching finger id, tl is null and nothing is removed.
                    mInputLocations.Remove(tl);
                }
                // Updates every location with this finger id, not just the first one.
                if (t.phase == TouchPhase.Moved)
                {
                    foreach (InputLocation l in mInputLocations)
                    {
                        if (l is TouchInputLocation)
                        {
                            TouchInputLocation tl = (TouchInputLocation)l;
                            if (tl.mTouchID == t.fingerId)
                            {
                                tl.Location = lcoord;
                                tl.InputState = InputState.Moved;
                            }
                        }
                    }
                }
                //  Still looking at HOLD
                foreach (InputLocation l in mInputLocations)
                {
                    if (l is TouchInputLocation)
                    {
                        TouchInputLocation tl = (TouchInputLocation)l;
                        // Runs after the phase handling for every touch. After an Ended phase the
                        // location is already gone, so nothing matches. For example, a start of
                        // (0.5,0.5) and a current position of (0.52,0.53) gives a distance of
                        // 0.036, which is under 0.05, so the location turns Holding once it is
                        // more than 0.5 clock units old.
                        if (tl.mTouchID == t.fingerId)
                        {
                            if ((tl.Location - tl.StartLocation).magnitude < mMoveTreshhold)
                            {
                                if (mMSec - tl.StartTime > mHoldTimeThreshold)
                                    tl.InputState = InputState.Holding;
                            }
                            break;
                        }
                    }
                }

            }


            // Mouse handling :
            mMousePosNormalized = new Vector3(Input.mousePosition.x / mScreenWidth, Input.mousePosition.y / mScreenHeight, 0);
            // Unity's mouse axes give a tenth of the pixels moved, also while the cursor is locked;
            // the move is kept in screen terms, y growing downward.
            mAccumulatedMouseMove += new Vector3(Input.GetAxis("Mouse X") * 10.0f / mScreenWidth, -Input.GetAxis("Mouse Y") * 10.0f / mScreenHeight, 0);
            // Any mouse motion or any button press this frame makes Mouse the current method, even
            // if a touch was seen earlier in the same frame.
            if (mAccumulatedMouseMove != Vector3.zero || Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2))
                CurrentInputMethod = InputMethod.Mouse;

            // Only game style turns mouse motion into looking.
            mMouseMoveNormalized = InputStyle == InputMode.Game ? mAccumulatedMouseMove : Vector3.zero;
            // Cleared so the next frame's value holds only that frame's motion.
            mAccumulatedMouseMove = Vector3.zero;

            // Buttons 0, 1 and 2 are reported as the KeyCodes in the left, right and middle map
            // fields. A release raises a changed event (up) followed by a click carrying the
            // normalized position.
            for (int button = 0; button < 3; button++)
            {
                KeyCode mapped = button == 0 ? mouseButtonLeftMap : (button == 1 ? mouseButtonRightMap : mouseButtonMiddleMap);
                if (Input.GetMouseButtonDown(button))
                    RaiseMouseButtonChanged(new MouseChangedEventArgs(mapped, true));
                if (Input.GetMouseButtonUp(button))
                {
                    RaiseMouseButtonChanged(new MouseChangedEventArgs(mapped, false));
                    RaiseMouseButtonClicked(new MouseClickedEventArgs(mapped, mMousePosNormalized));
                }
            }

            // Unity's wheel axis gives 0.1 a notch; listeners count 120 a notch.
            int wheel = Mathf.RoundToInt(Input.GetAxis("Mouse ScrollWheel") * 1200.0f);
            // One notch gives 0.1 * 1200 = 120. Movements under 1/2400 round to 0 and raise no
            // event.
            if (wheel != 0)
                RaiseMouseWheelChanged(new EventArgs<int>(wheel));

            // The left button makes the one mouse location, offered to the screen as a touch is;
            // the release code below ends it.
            if (Input.GetMouseButtonDown(0) && mMouseLeftInputLocation == null)
            {
                MouseInputLocation loc = new MouseInputLocation(mMousePosNormalized, mMSec);
                mMouseLeftInputLocation = loc;
                mInputLocations.Add(loc);

                // If the pause button takes the press, the return ends Update for this frame,
                // skipping the gamepad, the back keys, the screen's Update and the release
                // cleanup.
                if (!IsHWBackSupported && mStdControlScreens.Contains(cscreen) && mPauseBackButton.OnPressed(loc))
                    return;

                if (cscreen != null)
                {
                    cscreen.OnPressed(loc);
                }
                // Set after OnPressed, the same way as for touch.
                loc.InputState = InputState.Pressed;
            }
            else if (mMouseLeftInputLocation != null)
            {
                // The else branch makes the press frame itself skip the move and hold checks.
                MouseInputLocation loc = mMouseLeftInputLocation;
                if (loc.Location != mMousePosNormalized)
                {
                    loc.Location = mMousePosNormalized;
                    // The location becomes Moved only once it is 0.05 or more from its start.
                    // Smaller drifts update the position but keep the earlier state.
                    if ((loc.Location - loc.StartLocation).magnitude >= mMoveTreshhold)
                        loc.InputState = InputState.Moved;
                }
                // The hold test is measured from the start position, so a drag that comes back
                // near its start can turn Holding.
                if ((loc.Location - loc.StartLocation).magnitude < mMoveTreshhold && mMSec - loc.StartTime > mHoldTimeThreshold)
                    loc.InputState = InputState.Holding;
            }

            // Gamepad handling : the stick and the digital pad move the selection, the first
            // button selects and the second goes back.
            IsGamePadConnected = Input.GetJoystickNames().Length > 0;
            if (IsGamePadConnected)
            {
                IsGamePadSupported = true;
                // The first pad seen fixes the index at 0, and later frames do not change it.
                if (!mStartingControllerFound)
                {
                    mStartingIndex = 0;
                    mStartingControllerFound = true;
                }

                if (cscreen != null)
                {
                    // The stick and the digital pad each keep their own previous direction, so
                    // each one triggers navigation separately. The last argument tells the screen
                    // which source moved it.
                    NavigatePad(cscreen, new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical")), ref mLastPadStick, false);
                    NavigatePad(cscreen, new Vector2(Input.GetAxis("DPadHorizontal"), Input.GetAxis("DPadVertical")), ref mLastPadDigital, true);
                    // GetKeyDown fires on the press frame only, so holding a button selects or
                    // goes back once.
                    if (Input.GetKeyDown(KeyCode.JoystickButton0))
                        cscreen.Select();
                    if (Input.GetKeyDown(KeyCode.JoystickButton1))
                        cscreen.Back();
                }
            }

            // Backspace or Escape sends Back to the top screen when there is one, and then raises
            // BackClicked in either case.
            if (Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(KeyCode.Escape))
            {
                if (cscreen != null)
                {
                    cscreen.Back();
                }

                this.RaiseBackClicked(null);
            }


            if (cscreen != null)
            {
                // The screen updates after all of this frame's input has been delivered, and
                // receives the frame's own msec.
                cscreen.Update(msec);
            }

            // Released locations are collected first and removed after the loops, because removing
            // from a list while iterating it with foreach throws.
            List<InputLocation> mEraseLocations = new List<InputLocation>();

            // Mouse locations are released only when all three buttons are up, so a left press
            // stays tracked while the right button is held. Clearing the slot lets the next left
            // press create a new location.
            if (!Input.GetMouseButton(0) && !Input.GetMouseButton(1) && !Input.GetMouseButton(2))
            {
                foreach (InputLocation loc in mInputLocations)
                {
                    if (loc is MouseInputLocation)
                    {
                        loc.InputState = InputState.Released;
                        mEraseLocations.Add(loc);
                    }
                }

                if (mMouseLeftInputLocation != null)
                {
                    mMouseLeftInputLocation = null;
                }
            }

            // In Android one touch point doesn't get released in GUI!
            if (Input.touchCount == 0)
            {
                // With no finger down, every remaining touch location is released here, including
                // any that never received an Ended phase.
                foreach (InputLocation loc in mInputLocations)
                {
                    if (loc is TouchInputLocation)
                    {
                        loc.InputState = InputState.Released;
                        mEraseLocations.Add(loc);
                    }
                }
            }

            foreach (InputLocation loc in mEraseLocations)
            {
                mInputLocations.Remove(loc);
            }
        }


        /// <summary>
        /// A direction moves the selection once when it is pushed past half way.
        /// </summary>
        private void NavigatePad(BaseScreen screen, Vector2 direction, ref Vector2 last, bool digital)
        {
            // A move fires only on the frame the axis crosses past 0.5. For example, a stick at
            // 0.3 then 0.8 calls GoRight once, staying at 0.8 calls nothing, and going to 0.4 then
            // 0.9 fires again. A diagonal can fire both axes on the same frame.
            if (direction.x > 0.5f && last.x <= 0.5f) screen.GoRight(digital);
            if (direction.x < -0.5f && last.x >= -0.5f) screen.GoLeft(digital);
            if (direction.y > 0.5f && last.y <= 0.5f) screen.GoUp(digital);
            if (direction.y < -0.5f && last.y >= -0.5f) screen.GoDown(digital);
            last = direction;
        }

        /// <summary>
        /// Each listed key that went down or up this frame raises KeyStateChange, then goes to the
        /// current screen's OnKeyChanged, then is logged. When down and up both report in one
        /// frame, only the down is reported.
        /// </summary>
        private void UpdateKeyboardHandling()
        {
            // move Keyboard Event handling: 
            mUp = Input.GetKey(KeyCode.Q) || Input.GetKey(KeyCode.PageUp);
            mDown = Input.GetKey(KeyCode.E) || Input.GetKey(KeyCode.PageDown);

            foreach (KeyCode c in mKeyCheckList)
            {
                bool down = Input.GetKeyDown(c);

                if (down || Input.GetKeyUp(c))
                {
                    this.RaiseKeyStateChange(new KeyboardEventArgs(c, down));

                    if (this.CurrentScreen != null)
                    {
                        this.CurrentScreen.OnKeyChanged(c, down);
                    }

                    Debug.Log("Key pressed : " + c.ToString());
                }
            }

        }


        /// <summary>
        /// With Start 10, FadeTime 1 and End 12.1: the first Update after clock 10 raises
        /// FadeToBlack. The first after 11 raises BeforeBlack. The following Update raises Black,
        /// and in that same call FadeToTransparent if the clock is still at or under 12.1. Once
        /// past 12.1, any state goes straight to Transparent, and Start and End move to MaxValue so
        /// no window matches until the next MakeTransition.
        /// </summary>
        private void UpdateScreenTransitionBlending()
        {
            // The blend object receives the current clock for its own fading.
            mTransitionBlend.MSec = mMSec;

            if (mMSec > mTransitionBlend.Start && mMSec <= mTransitionBlend.Start + mTransitionBlend.FadeTime)
            {
                if (mCurrentTransitionState != TransitionState.FadeToBlack)
                {
                    this.RaiseTransitionStateChanged(new TransitionStateChangedEventArgs(TransitionState.FadeToBlack, mCurrentTransitionState));
                    mCurrentTransitionState = TransitionState.FadeToBlack;
                }
            }

            // This check comes before BeforeBlack is set below, so Black is reached only on the
            // next Update.
            if (mCurrentTransitionState == TransitionState.BeforeBlack)
            {
                this.RaiseTransitionStateChanged(new TransitionStateChangedEventArgs(TransitionState.Black, mCurrentTransitionState));
                mCurrentTransitionState = TransitionState.Black;
            }

            if (mMSec > mTransitionBlend.Start + mTransitionBlend.FadeTime && mMSec <= mTransitionBlend.End+mTransitionBlend.FadeTime)
            {
                if (mCurrentTransitionState == TransitionState.FadeToBlack)
                {
                    this.RaiseTransitionStateChanged(new TransitionStateChangedEventArgs(TransitionState.BeforeBlack, mCurrentTransitionState));
                    mCurrentTransitionState = TransitionState.BeforeBlack;
                }
            }

            if (mMSec > mTransitionBlend.Start + mTransitionBlend.FadeTime && mMSec <= mTransitionBlend.End)
            {
                if (mCurrentTransitionState == TransitionState.Black)
                {
                    this.RaiseTransitionStateChanged(new TransitionStateChangedEventArgs(TransitionState.FadeToTransparent, mCurrentTransitionState));
                    mCurrentTransitionState = TransitionState.FadeToTransparent;
                }
            }

            if (mMSec > mTransitionBlend.End)
            {
                if (mCurrentTransitionState != TransitionState.Transparent)
                {
                    this.RaiseTransitionStateChanged(new TransitionStateChangedEventArgs(TransitionState.Transparent, mCurrentTransitionState));
                    mCurrentTransitionState = TransitionState.Transparent;

                    mTransitionBlend.Start = Single.MaxValue;
                    mTransitionBlend.End = Single.MaxValue;
                }
            }
        }

        /// <summary>
        /// The top screen is drawn first, then the overlay text (exceptions from its Draw are
        /// swallowed), then the pause symbol on the standard control screens. The fade is drawn
        /// last so it covers everything, and it is drawn whenever the state is not Transparent,
        /// even with an empty stack.
        /// </summary>
        public void Draw()
        {
            GUI.skin = MainSkin;
            BaseScreen cscreen = null;
            if (mScreenStack.Count > 0)
                cscreen = mScreenStack[mScreenStack.Count - 1];

            if (cscreen != null)
            {
                cscreen.Draw();
                try
                {
                    if (mOverlayText.Text != null)
                        mOverlayText.Draw();
                }
                catch (Exception)
                {
                    
                }

                if (!IsHWBackSupported && mStdControlScreens.Contains(cscreen))
                {
                    mPauseSymbol.Draw();
                }
            }

            if (mCurrentTransitionState != TransitionState.Transparent)
                mTransitionBlend.Draw();
        }

        /// <summary>
        /// Debug text rebuilt by every Update.
        /// </summary>
        public string touches = String.Empty;
        /// <summary>
        /// KeyCodes reported in mouse events for the left, middle and right buttons.
        /// </summary>
        public KeyCode mouseButtonLeftMap = KeyCode.A;
        public KeyCode mouseButtonMiddleMap = KeyCode.LeftControl;
        public KeyCode mouseButtonRightMap = KeyCode.X;

        /// <summary>
        /// The six-argument form with white text.
        /// </summary>
        public static void DrawStringInternal(string text, Vector3 pos, int align, float scale, GUIStyle style)
        {
            DrawStringInternal(text, pos, align, scale, style, Color.white);
        }
    }
}
