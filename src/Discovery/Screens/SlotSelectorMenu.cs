/*
 * Shows a slot picker with three slot buttons plus OK and Cancel, and reports the outcome through
 * the public mConfirmDelegate instead of acting on it. Clicking a slot goes through SelectSlot,
 * which highlights it and enables OK only when its index is below
 * Game1.Instance.Terrain.Portals.Count. Update repeats that check every frame and keeps Cancel
 * enabled. OK reports true with the slot index, while Cancel and Back report false with -1. Reset
 * blanks the slot labels and clears the selection.
 */
using ScreenSystem;
using SollaRio;
using UnityEngine;
using System.Collections.Generic;
using System;
using Ionic.Zlib;
using Ionic.Zip;

using System.Linq;

namespace Discovery.Screens
{
    public class SlotSelectorMenu : BaseScreen
    {
        #region Ctor
        public SlotSelectorMenu(Texture guiTexture)
        {
            mGuiTexture = guiTexture;
            // Text scale follows mSafeRatioY and replaces the 1.25 field default.
            mTextSize = 1.25f * mSafeRatioY;
            mSlotButtonList = new List<TextButton2D>();
            mRatio = (float)Screen.width / (float)Screen.height;
            mScreenObjects = new List<ScreenObject2D>();

            mBackground = new Object2D(0.5f, 0.5f, 0.0f, mGuiTexture);
            mBackground.Position = new Vector3(0.5f, 0.5f, 0.0f);
            mBackground.DiffuseColor = ColorExt.BurlyWood;
            mBackground.TilesX = 2;
            mBackground.TilesY = 2;
            mBackground.ActiveTileX = 1;
            mBackground.ActiveTileY = 0;

            mScreenObjects.Clear();

            // Here y grows with each step: slots sit at 0.75, 0.85 and 0.95, then OK at 1.125 and
            // Cancel at 1.225, both at x 0.725. List order sets the index passed to
            // mConfirmDelegate, so the first slot is 0.
            Vector3 pos = new Vector3(0.5f, 0.75f, 0.0f);
            float width = 0.85f * mBackground.Width;
            float height = 0.05f;
            mSlotButton1 = new TextButton2D(width, height, 0.0f, mGuiTexture);
            mSlotButton1.Size = mTextSize;
            mSlotButton1.ActiveTileX = 0;
            mSlotButton1.ActiveTileY = 4;
            mSlotButton1.Position = pos;
            mScreenObjects.Add(mSlotButton1);
            mSlotButtonList.Add(mSlotButton1);
            mSlotButton1.Clicked += new EventHandler(mSlotButton_Clicked);

            pos.y += 0.1f;

            mSlotButton2 = new TextButton2D(width, height, 0.0f, mGuiTexture);
            mSlotButton2.Size = mTextSize;
            mSlotButton2.ActiveTileX = 0;
            mSlotButton2.ActiveTileY = 4;
            mSlotButton2.Position = pos;
            mScreenObjects.Add(mSlotButton2);
            mSlotButtonList.Add(mSlotButton2);
            mSlotButton2.Clicked += new EventHandler(mSlotButton_Clicked);

            pos.y += 0.1f;

            mSlotButton3 = new TextButton2D(width, height, 0.0f, mGuiTexture);
            mSlotButton3.Size = mTextSize;
            mSlotButton3.ActiveTileX = 0;
            mSlotButton3.ActiveTileY = 4;
            mSlotButton3.Position = pos;
            mScreenObjects.Add(mSlotButton3);
            mSlotButtonList.Add(mSlotButton3);
            mSlotButton3.Clicked += new EventHandler(mSlotButton_Clicked);

            pos.y += 0.175f;
            pos.x = 0.725f;
            width = 0.4f * mBackground.Width;

            // OK gets no handler here. SelectSlot and Update attach one only while a qualifying
            // slot is selected.
            mOk = new TextButton2D(width, height, 0.0f, mGuiTexture);
            mOk.Text = "OK";
            mOk.Size = mTextSize;
            mOk.ActiveTileX = 0;
            mOk.ActiveTileY = 4;
            mOk.Position = pos;
            mScreenObjects.Add(mOk);

            pos.y += 0.1f;

            mCancel = new TextButton2D(width, height, 0.0f, mGuiTexture);
            mCancel.Text = "Cancel";
            mCancel.Size = mTextSize;
            mCancel.ActiveTileX = 0;
            mCancel.ActiveTileY = 4;
            mCancel.Position = pos;
            mCancel.Clicked += new EventHandler(mCancel_Clicked);
            mScreenObjects.Add(mCancel);

            pos.y += 0.1f;

            // A null selection matches no slot, so this just detaches and dims OK. It needs mOk to
            // exist already.
            SelectSlot(null);

            ConnectButtons();

            RepositionScreenObjectsSafe(true);
        }

        /// <summary>
        /// The background is not in mScreenObjects, so it is repositioned here after the base pass.
        /// </summary>
        internal override void RepositionScreenObjectsSafe(bool resize)
        {
            base.RepositionScreenObjectsSafe(resize);
            RepositionScreenObjectSafe(mBackground, true);
        }

        /// <summary>
        /// Gamepad ring: slot 1, slot 2, slot 3, OK, Cancel, then back to slot 1.
        /// </summary>
        private void ConnectButtons()
        {
            mSlotButton1.Bottom = mSlotButton2;
            mSlotButton2.Top = mSlotButton1;
            mSlotButton2.Bottom = mSlotButton3;
            mSlotButton3.Top = mSlotButton2;
            mSlotButton3.Bottom = mOk;
            mOk.Top = mSlotButton3;
            mOk.Bottom = mCancel;
            mCancel.Top = mOk;
            mCancel.Bottom = mSlotButton1;
            mSlotButton1.Top = mCancel;

            if (InputSimplifier.Instance.IsGamePadSupported)
            {
                mSelectedObject = this.mSlotButton1;
            }
        }

        /// <summary>
        /// Walks the list to find the selected slot's index and reports it with true. Selecting the
        /// third button, for example, reports (true, 2). Without a delegate the click has no
        /// effect.
        /// </summary>
        void mOk_Clicked(object sender, EventArgs e)
        {
            int i = 0;
            foreach (TextButton2D button in mSlotButtonList)
            {
                if (button == mSlotButtonSelected)
                {
                    if (mConfirmDelegate != null)
                    {
                        mConfirmDelegate(true, i);
                    }
                    return;
                }

                i++;
            }
        }
        
        /// <summary>
        /// Reports a cancel as (false, -1), where -1 means no slot was chosen.
        /// </summary>
        void mCancel_Clicked(object sender, EventArgs e)
        {
            if (mConfirmDelegate != null)
            {
                mConfirmDelegate(false, -1);
            }
        }

        void mSlotButton_Clicked(object sender, EventArgs e)
        {
            TextButton2D button = (TextButton2D)sender;
            this.SelectSlot(button);
        }

        /// <summary>
        /// Detaches and dims OK, dims every slot, then raises the selected slot to full alpha. OK
        /// is reattached only if Portals has an entry at that index. Detaching first keeps OK at a
        /// single handler.
        /// </summary>
        void SelectSlot(TextButton2D slotButtonToSelect)
        {
            mSlotButtonSelected = slotButtonToSelect;
            int i = 0;

            mOk.Clicked -= mOk_Clicked;
            mOk.Alpha = mInactiveAlpha;

            foreach (TextButton2D button in mSlotButtonList)
            {
                button.Alpha = mInactiveAlpha;

                if (button == mSlotButtonSelected)
                {
                    button.Alpha = 1.0f; // selected button is active, all others are inactive
                    if (i < Game1.Instance.Terrain.Portals.Count)
                    {
                        mOk.Clicked += mOk_Clicked;
                        mOk.Alpha = 1.0f;
                    }
                }

                i++;
            }
        }

        /// <summary>
        /// Blanks every slot label, then clears the selection through SelectSlot(null).
        /// </summary>
        internal void Reset()
        {
            int i = 0;
            foreach (TextButton2D button in mSlotButtonList)
            {
                button.Text = string.Empty;

                i++;
            }

            SelectSlot(null);
        }

        void GetServerSlotsCallBack(IAsyncResult result)
        {
            Debug.LogError("NotFinished");
        }

        public void GetServerSlots(int account)
        {
            Debug.LogError("NotFinished");
        }

        internal void GetLocalSlots()
        {
            Debug.LogError("NotFinished");
        }

        /// <summary>
        /// When a delegate is set, backing out is reported as a cancel and base.Back is skipped.
        /// base.Back runs only when no delegate is set.
        /// </summary>
        internal override void Back()
        {
            if (mConfirmDelegate != null)
            {
                mConfirmDelegate(false, -1);
                return;
            }

            base.Back();
        }
        #endregion

        #region Update Draw

        /// <summary>
        /// OK and Cancel are detached and reattached every frame, so each holds one handler. OK
        /// keeps the portal-count check of SelectSlot.
        /// </summary>
        public override void Update(float msec)
        {
            float inactive = mInactiveAlpha;

            mOk.Alpha = inactive;
            mOk.Clicked -= mOk_Clicked;

            mCancel.Alpha = inactive;
            mCancel.Clicked -= mCancel_Clicked;

            // The bound is strict here. With two portals, slots 0 and 1 enable OK, while slot 2
            // stays dimmed.
            if (mSlotButtonSelected != null && mSlotButtonList.IndexOf(mSlotButtonSelected) < Game1.Instance.Terrain.Portals.Count)
            {
                mOk.Alpha = 1.0f;
                mOk.Clicked += mOk_Clicked;
            }

            // Cancel is enabled every frame regardless of the selection.
            mCancel.Alpha = 1.0f;
            mCancel.Clicked += mCancel_Clicked;
        }

        public override void Draw()
        {
            mBackground.Alpha = 1.0f;
            mBackground.Draw();

            // draw some custom text
            InputSimplifier.DrawStringInternal("Select A Slot", new Vector3(0.0f, 0.75f * mSafeRatioY, 0.0f), 1, mTextSize * 2.0f * Game1.MainToLargeFontRatio, InputSimplifier.Instance.MainStyle, Color.white);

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
        /// returnValue is true for OK and false for Cancel or Back. index is the slot index, or -1
        /// on cancel.
        /// </summary>
        public delegate void ConfirmDelegate(bool returnValue, int index);
        #endregion


        #region Data
        Object2D mBackground;
        float mRatio;

        TextButton2D mSlotButton1;
        TextButton2D mSlotButton2;
        TextButton2D mSlotButton3;
        TextButton2D mSlotButtonSelected;

        TextButton2D mOk;
        TextButton2D mCancel;

        List<TextButton2D> mSlotButtonList;
        Texture mGuiTexture;


        /// <summary>
        /// Set by the caller. While it is null, OK and Cancel have no effect and Back falls through
        /// to base.Back.
        /// </summary>
        public ConfirmDelegate mConfirmDelegate;

        float mButtonSize = 0.04f;
        float mTextSize = 1.25f;
        float mInactiveAlpha = 0.5f;

        Color reqColor = new Color(0.0f, 1.0f, 0.0f);
        Color ansColor = new Color(0.3f, 0.3f, 1.0f);
        Color abortColor = new Color(1.0f, 0.0f, 0.0f);
        #endregion
    }
}
