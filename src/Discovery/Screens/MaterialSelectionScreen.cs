using System;
using Microsoft.Xna.Framework;
using SollaRio;
using ScreenSystem;
using System.Collections.Generic;
using UnityEngine;
using Object2D = SollaRio.Object2D;
using Screen = UnityEngine.Screen;

namespace Discovery.Screens
{
    public class MaterialSelectionScreen : BaseScreen
    {
        #region Vars
        private Object2D mBackground;

        private MenuButton2D mCloseButton;

        private float mRatio;

        private float mButtonSize = 0.04f;

        private Discovery.MaterialButton2D mMaterialSelected;

        private List<Discovery.MaterialButton2D> mButtons;
        private List<Discovery.MaterialButton2D> mDropPositions;

        private List<int> mMaterialsAvailInLite;


        private List<global::SollaRio.Object2D> mGamePadObjects;

        private List<Discovery.MaterialButton2D> mLiteRestrictObjects;

        private Vector3 mAnchor = Vector3.zero;

        private Discovery.MaterialButton2D mTargetSelected;

        private Discovery.TextButton2D mPrevButton;
        private Discovery.TextButton2D mNextButton;

        private bool mInChooseMaterialMode = false;
        private int mMaterialIDStart = 0;

        private Texture mGuiTexture;
        private Texture mMaterialTexture;
        private Texture mItemTexture;

        private global::SollaRio.Object2D mMaterialApply_GamePadHelp;

        private float mTextSize = 1.25f;

        #endregion

        #region GamePad helper
        private float GamePadHelpSize = 0.04f;

        #endregion
        #region Constructor

        public MaterialSelectionScreen(Texture guitex, Texture matTex, Texture itemTex)
        {
            mTextSize = 1.25f * mSafeRatioY;

            mGuiTexture = guitex;

            mMaterialTexture = matTex;
            mItemTexture = itemTex;

            mRatio = (float)Screen.width / (float)Screen.height;

            mButtons = new List<MaterialButton2D>();
            mDropPositions = new List<MaterialButton2D>();
            mScreenObjects = new List<ScreenObject2D>();

            mLiteRestrictObjects = new List<MaterialButton2D>();

            mBackground = new Object2D(0.5f, 0.5f, 0, mGuiTexture);
            mBackground.Position = new Vector3(0.5f, 0.65f, 0);
            mBackground.Height = 0.35f;
            mBackground.DiffuseColor = ColorExt.BurlyWood;
            mBackground.TilesX = 2;
            mBackground.TilesY = 2;
            mBackground.ActiveTileX = 1;
            mBackground.ActiveTileY = 0;

            // Close Button
            mCloseButton = new MenuButton2D(0.05f, 0.05f, 0, mGuiTexture);
            mCloseButton.Position = new Vector3(0.9f, 0.15f, 0);
            mCloseButton.DiffuseColor = Color.red;
            mCloseButton.Height = mCloseButton.Width * mRatio;
            mCloseButton.TilesX = 2;
            mCloseButton.TilesY = 2;
            mCloseButton.ActiveTileX = 1;
            mCloseButton.ActiveTileY = 0;
            mCloseButton.Clicked += mCloseButton_Clicked;

            float but = 0.075f;
            mPrevButton = new TextButton2D(but, but, 0, mGuiTexture);
            mPrevButton.Position = new Vector3(0.125f, 0.175f, 0);
            mPrevButton.Text = "<";
            mPrevButton.Size = but * 20.0f * mSafeRatioY;
            mPrevButton.DiffuseColor = ColorExt.BurlyWood;
            mPrevButton.Height = mPrevButton.Width * mRatio;
            mPrevButton.TilesX = 2;
            mPrevButton.TilesY = 2;
            mPrevButton.ActiveTileX = 1;
            mPrevButton.ActiveTileY = 0;
            mPrevButton.Alpha = 0.5f;
            mPrevButton.Clicked += mScrollButton_Clicked;
            mScreenObjects.Add(mPrevButton);

            mNextButton = new TextButton2D(but, but, 0, mGuiTexture);
            mNextButton.Position = new Vector3(0.875f, 0.175f, 0);
            mNextButton.Text = ">";
            mNextButton.Size = but * 20.0f * mSafeRatioY;
            mNextButton.DiffuseColor = ColorExt.BurlyWood;
            mNextButton.Height = mNextButton.Width * mRatio;
            mNextButton.TilesX = 2;
            mNextButton.TilesY = 2;
            mNextButton.ActiveTileX = 1;
            mNextButton.ActiveTileY = 0;
            mNextButton.Clicked += mScrollButton_Clicked;
            mScreenObjects.Add(mNextButton);

            mAnchor = mBackground.Position + new Vector3(0, -0.05f, 0);

            mMaterialsAvailInLite = new List<int>();
            mMaterialsAvailInLite.Add(1);       
            mMaterialsAvailInLite.Add(2);
            mMaterialsAvailInLite.Add(3);
            mMaterialsAvailInLite.Add(4);
            mMaterialsAvailInLite.Add(5);
            mMaterialsAvailInLite.Add(7);
            mMaterialsAvailInLite.Add(20);
            mMaterialsAvailInLite.Add(46);
            mMaterialsAvailInLite.Add(47);
            mMaterialsAvailInLite.Add(48);
            mMaterialsAvailInLite.Add(50);
            mMaterialsAvailInLite.Add(89);
            mMaterialsAvailInLite.Add(556);
            mMaterialsAvailInLite.Add(275);



            CreateMaterialButtons(6, 2, mButtonSize, mDropPositions, new Vector3(0.5f, 0.0f + mButtonSize * 3.5f, 0));
            foreach (Discovery.MaterialButton2D b in mDropPositions)
            {
                b.Clicked += mMaterialButton_Clicked;
            }
            Discovery.MaterialButton2D mLast = mDropPositions[mDropPositions.Count - 1];
            mLast.Left.Right = mLast.Right;
            mLast.Right.Left = mLast.Left;
            mLast.Top.Bottom = mLast.Bottom;
            mLast.Bottom.Top = mLast.Top;
            mDropPositions.Remove(mLast);
            mScreenObjects.Remove(mLast);
            SyncMaterialsFromHUD();

            InputSimplifier.Instance.MouseButtonClicked += InputPlayer0_MouseButtonClicked;

            if (InputSimplifier.Instance.IsGamePadSupported)
                mSelectedObject = mDropPositions[0];

            InitGamePadHelper();
            CreateMaterialButtons(8, 3, mButtonSize * 1.2f, mButtons, mAnchor);
            RepositionScreenObjectsSafe(true);
        }

        internal override void RepositionScreenObjectsSafe(bool resize)
        {
            base.RepositionScreenObjectsSafe(resize);
            RepositionScreenObjectSafe(mBackground, true);
            if (mGamePadObjects == null) return;
            foreach (global::SollaRio.Object2D ob in mGamePadObjects)
            {
                Vector3 t = ob.Position;
                ob.Position = new Vector3(t.x * mSafeRatioX + mSafeOffsetX, t.y * mSafeRatioY + mSafeOffsetY, t.z);
                ob.Width *= mSafeRatioX;
                ob.Height *= mSafeRatioY;
            }
        }
        #endregion



        #region GamePad Helper
        private void InitGamePadHelper()
        {
            #if !UNITY_WP8
            UnityEngine.Debug.LogError("NotFinished");
            #endif

        }

        #endregion

        int GetMatrialButtonIndex(int material)
        {
            int i = 0;
            foreach (MaterialButton2D mb in mButtons)
            {
                if (mb.MaterialType == material)
                {
                    return i;
                }
                i++;
            
            }
                return -1;
        }

        void InputPlayer0_MouseButtonClicked(object sender, MouseClickedEventArgs e)
        {
            if (InputSimplifier.Instance.CurrentScreen != this)
                return;
#if !UNITY_WP8
            UnityEngine.Debug.LogError("NotFinished");
            #endif
        }

        public void SelectSourceMaterialButton(MaterialButton2D sel)
        {
            foreach (MaterialButton2D mb in mButtons)
            {
                mb.ShowBorder = false;
            }

            if (sel == null) return;

            sel.ShowBorder = true;
        }

        public void SelectMaterialButton(MaterialButton2D sel)
        {
            foreach (MaterialButton2D mb in mDropPositions)
            {
                mb.ShowBorder = false;
            }

            mMaterialSelected = sel;
            mMaterialSelected.ShowBorder = true;
        }

        public void SyncMaterialsFromHUD()
        {
            int i = 0;
            int selected = 0;
            foreach (var b in mDropPositions)
            {
                b.MaterialType = Game1.Instance.MainHUD.MaterialButtons[i].MaterialType;
                if (Game1.Instance.MainHUD.MaterialButtons[i].ShowBorder)
                    selected = i;

                i++;

            }

            if(InputSimplifier.Instance.IsGamePadSupported)
            {
                mInChooseMaterialMode = false;
                mSelectedObject = mDropPositions[selected];

                MaterialButton2D sel = mSelectedObject as MaterialButton2D;
                if (mInChooseMaterialMode)
                {
                    SelectSourceMaterialButton(sel);
                    
                }
                else
                {
                    SelectMaterialButton(sel);
                
                }


            
        
            }
        
        
        
        }

        public void SyncMaterialsToHUD()
        {
            int i = 0;
            int selected = 0;
            foreach (MaterialButton2D b in mDropPositions)
            {
                Game1.Instance.MainHUD.MaterialButtons[i].MaterialType = b.MaterialType;
                if(b.ShowBorder)
                    selected = i;

                i++;
            }

            if(InputSimplifier.Instance.IsGamePadSupported)
            {
                Game1.Instance.MainHUD.SelectMaterialButton(Game1.Instance.MainHUD.MaterialButtons[selected]);
            }

            Game1.Instance.MainHUD.MaterialButtons[Game1.Instance.MainHUD.MaterialButtons.Count - 1].MaterialType = 274;
            mInChooseMaterialMode = false;
            
        }

        void CreateMaterialButtons(int xCount, int yCount, float materialButtonsSize, List<Discovery.MaterialButton2D> buttonList, Vector3 anchor)
        {

            foreach (Discovery.MaterialButton2D mb in buttonList)
            {
                mScreenObjects.Remove(mb);
                mb.Dispose();
            }
            buttonList.Clear();

            int count = 0;
            int j = mMaterialIDStart;
            BlockTypeDefinitions driver = Game1.Instance.mBlockDefinitions;
            int matLength = driver.mDefinedIDs.Length;
            Discovery.MaterialButton2D last = null;
            for (int y = 0; y < yCount; y++)
            {

                for (int i = 0; i < xCount; i++)
                {
                    last = new Discovery.MaterialButton2D(materialButtonsSize, materialButtonsSize, 0, mMaterialTexture, mItemTexture, mGuiTexture, driver);
                    last.Alpha = 1;
                    last.Height = last.Width * mRatio;
                    last.MaterialType = driver.mDefinedIDs[j];
                    Vector3 offsetVec = new Vector3((i - (xCount - 1) / 2.0f) * last.Width * 2.2f, (y - (yCount - 1) / 2.0f) * -last.Width * 3.5f, 0);
                    last.Position = anchor + offsetVec;
                    last.InitBillBoard();
                    last.SupportsDrag = true;
                    last.EndDragging += matBut_EndDragging;
                    buttonList.Add(last);
                    mScreenObjects.Add(last);
                    if (y > 0)
                    {
                        Discovery.MaterialButton2D tmp = buttonList[count - xCount];
                        last.Top = tmp;
                        tmp.Bottom = last;
                    }

                    if (i > 0)
                    {
                        Discovery.MaterialButton2D tmp = buttonList[count - 1];
                        last.Left = tmp;
                        tmp.Right = last;
                    }

                    if (i == xCount - 1)
                    {
                        Discovery.MaterialButton2D tmp = buttonList[count - i];
                        last.Right = tmp;
                        tmp.Left = last;
                    }

                    if (y == yCount - 1)
                    {
                        Discovery.MaterialButton2D tmp = buttonList[count - y * xCount];
                        last.Bottom = tmp;
                        tmp.Top = last;
                    }
                    count++;
                    j++;
                    if (count == matLength || j == Game1.Instance.mBlockDefinitions.mDefinedIDs.Length)
                        break;

                }
                if (count == matLength || j == Game1.Instance.mBlockDefinitions.mDefinedIDs.Length)
                    break;
            }

            mLiteRestrictObjects.Clear();
            if(AppSettings.Instance.IsLite)
            {
                foreach (var b in mButtons)
                {
                    b.Enabled = false;
                    b.SupportsDrag = false;

                    if (mMaterialsAvailInLite.Contains(b.MaterialType))
                    {
                        b.Enabled = true;
                        b.SupportsDrag = true;
                        continue;

                    }
                    // Lite restriction object
                    Discovery.MaterialButton2D lite = new Discovery.MaterialButton2D(materialButtonsSize * 0.75f, materialButtonsSize * 0.75f, 0, mMaterialTexture, mItemTexture, mGuiTexture, driver);
                    lite.Alpha = 0.5f;
                    lite.Height = lite.Width * mRatio;
                    lite.MaterialType = 511;
                    lite.Position = b.Position;
                    lite.InitBillBoard();
                    mLiteRestrictObjects.Add(lite);

        

                }
            }

        }





        void matBut_EndDragging(object sender, EventArgs<Vector3> e)
        {
            Discovery.MaterialButton2D mb = (Discovery.MaterialButton2D)sender;
            Vector3 p = e.Value;
            foreach (Discovery.MaterialButton2D mb2 in mDropPositions)
            {
                if (mb2.ContainsPoint(p) == ContainmentType.Contains)
                {
                    mb2.MaterialType = mb.MaterialType;

                }
            }
        }

        void mMaterialButton_Clicked(object sender, EventArgs e)
        {
            Discovery.MaterialButton2D mb = (Discovery.MaterialButton2D)sender;
            SyncMaterialsToHUD();
            Back();
            foreach (Discovery.MaterialButton2D b2 in Game1.Instance.MainHUD.MaterialButtons)
            {
                if (b2.ContainsPoint(mb.Position) == ContainmentType.Contains)
                {
                    Game1.Instance.MainHUD.SelectMaterialButton(b2);
                    break;
                }
            }
        }

        void mCloseButton_Clicked(object sender, EventArgs e)
        {
            Back();
        }

        void mScrollButton_Clicked(object sender, EventArgs e)
        {
            TextButton2D mb = (TextButton2D)sender;



            int inc = 24;

            if (mb == mPrevButton && mMaterialIDStart > 0)
                mMaterialIDStart -= inc;


            if (mb == mNextButton && mMaterialIDStart < Game1.Instance.mBlockDefinitions.mDefinedIDs.Length - inc)
                mMaterialIDStart += inc;


            mNextButton.Alpha = mPrevButton.Alpha = 1;


            if (mMaterialIDStart <= 0)
            {
                mMaterialIDStart = 0;
                mPrevButton.Alpha = 0.5f;
            }

            if (mMaterialIDStart >= Game1.Instance.mBlockDefinitions.mDefinedIDs.Length - inc)
            {
                mNextButton.Alpha = 0.5f;
            }



            int index = 0;
            if(mInChooseMaterialMode)
            {
                MaterialButton2D sel = mSelectedObject as MaterialButton2D;
                index = GetMatrialButtonIndex(sel.MaterialType);
            
            }

            


            CreateMaterialButtons(8, 3, mButtonSize * 1.2f, mButtons, mAnchor);
            foreach (Discovery.MaterialButton2D m in mButtons)
            {
                RepositionScreenObjectSafe(m, true);
            }


            if(index>mButtons.Count)
            {
                index = mButtons.Count-1;
            
            }
            if(mInChooseMaterialMode)
            {
                mSelectedObject = mButtons[index];
                SelectSourceMaterialButton(mSelectedObject as MaterialButton2D);
            
            }
        }

        #region UpdateDraw
        public override void Update(float msec)
        {
            mMSec += msec;
        }

        public override void Draw()
        {
            if (mSelectedObject != null && mMaterialApply_GamePadHelp != null)
            {
                mMaterialApply_GamePadHelp.Position = mSelectedObject.Position + new Vector3(GamePadHelpSize * mSafeRatioX / mRatio, -GamePadHelpSize * mSafeRatioY, 0);
            }
            mBackground.Draw();
            foreach (MenuButton2D mb in mScreenObjects)
                mb.Draw();

            if (InputSimplifier.Instance.IsGamePadSupported)
            {
                InputSimplifier.DrawStringInternal("Assign Materials To Slots", new Vector3(0.5f, 0.1f * mSafeRatioY, 0), 1, 2f * mSafeRatioY * Game1.MainToLargeFontRatio, InputSimplifier.Instance.MainStyle, Color.white);


            }
            else
            {
                InputSimplifier.DrawStringInternal(LocalizedResources.Instance.GetString("MATERIALSELECTION"), new Vector3(0.5f, 0.1f * mSafeRatioY, 0), 1, 2f * mSafeRatioY * Game1.MainToLargeFontRatio, InputSimplifier.Instance.MainStyle, Color.white);
            }
            if (AppSettings.Instance.IsLite && mMSec % 1.0f < 0.5f)
            {
                InputSimplifier.DrawStringInternal(LocalizedResources.Instance.GetString("LiteInfoMaterial"), new Vector3(0.5f, 0.7f * mSafeRatioY, 0), 1, 1 * mSafeRatioY, InputSimplifier.Instance.MainStyle, Color.white);
            }

            #if !UNITY_WP8
            if (InputSimplifier.Instance.IsGamePadConnected && mGamePadObjects != null)
            {

                foreach (Object2D o in mGamePadObjects)
                {
                    o.Draw();
                }
            }
            #endif

            foreach (MenuButton2D mb in mLiteRestrictObjects)
                mb.Draw();

        }
        #endregion

        #region Input
        internal override void GoUp(bool digital)
        {

            if (mSelectedObject == null || mSelectedObject.Top == null)
                return;

            mSelectedObject = mSelectedObject.Top;

            if (mSelectedObject is MaterialButton2D)
            {
                MaterialButton2D sel = (MaterialButton2D)mSelectedObject;
                if (mInChooseMaterialMode)
                {
                    SelectSourceMaterialButton(sel);
                }
                else
                {
                    SelectMaterialButton(sel);
                }
            }


        }

        internal override void GoDown(bool digital)
        {
            if (mSelectedObject == null || mSelectedObject.Bottom == null)
                return;

            mSelectedObject = mSelectedObject.Bottom;
            if (mSelectedObject is MaterialButton2D)
            {
                MaterialButton2D sel = (MaterialButton2D)mSelectedObject;
                if (mInChooseMaterialMode)
                {
                    SelectSourceMaterialButton(sel);
                }
                else
                {
                    SelectMaterialButton(sel);
                }
            }
        }

        internal override void GoLeft(bool digital)
        {
            if (mSelectedObject == null || mSelectedObject.Left == null)
                return;

            mSelectedObject = mSelectedObject.Left;
            if (mSelectedObject is MaterialButton2D)
            {
                MaterialButton2D sel = (MaterialButton2D)mSelectedObject;
                if (mInChooseMaterialMode)
                {
                    SelectSourceMaterialButton(sel);
                }
                else
                {
                    SelectMaterialButton(sel);
                }
            }
        }

        internal override void GoRight(bool digital)
        {
            if (mSelectedObject == null || mSelectedObject.Right == null)
                return;
            
            mSelectedObject = mSelectedObject.Right;
            if (mSelectedObject is MaterialButton2D)
            {
                MaterialButton2D sel = (MaterialButton2D)mSelectedObject;
                if (mInChooseMaterialMode)
                {
                    SelectSourceMaterialButton(sel);
                }
                else
                {
                    SelectMaterialButton(sel);
                }
            }
        }


        internal override void Select()
        {
        }
        #endregion

        #region Delegates
        internal override void OnKeyChanged(KeyCode key, bool pressed)
        {
            if (key == KeyCode.M && pressed)
                Back();
        }
        #endregion

        #region Menu Stack
        internal override void Back()
        {
            if (mInChooseMaterialMode)
                return;

            Game1.Instance.Paused = false;
            SyncMaterialsToHUD();
            base.Back();
            InputSimplifier.Instance.InputStyle = InputSimplifier.InputMode.Game;
        }
        #endregion
    }
}
