/*
 * Shows a modal box with a caption, a body split into lines, an OK button and an optional Cancel
 * button. Show arranges the buttons for the chosen mode and pushes the box onto InputSimplifier's
 * screen stack. OK and Cancel each pop it and raise Closed with true or false. OK then calls
 * mOKAction with Tag. Caption, Text, Tag and mOKAction are all set by the caller before Show.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using UnityEngine;
using SollaRio;
using ScreenSystem;
using Screen = UnityEngine.Screen;

namespace Discovery.Screens
{
    public class NWMessageBox : BaseScreen
    {
        #region Vars
        private Object2D mBackground;

        private float mRatio;

        private float mButtonSize = 0.04f;

        TextButton2D mOKButton;

        TextButton2D mCancelButton;

        private bool mShowCancel = false;

        object mTag = null;

        private string mCaption = String.Empty;

        /// <summary>
        /// Holds the lines of Text, which Draw stacks vertically around the box's middle.
        /// </summary>
        private List<string> mBody = new List<string>();
        private string mText = String.Empty;

        private float mTextSize = 1.25f;

        private Color mFontColor = ColorExt.White;

        private SamplerState mSamplerState;

        #endregion

        #region Event

        public delegate void ActionDelegate(object tag);
        /// <summary>
        /// Gets Tag when OK is pressed. Cancel sets it to null, but OK leaves it set, so a box
        /// shown again after OK still runs the same action.
        /// </summary>
        public ActionDelegate mOKAction = null;

        /// <summary>
        /// The argument is true for OK and false for Cancel. It is raised after the box has been
        /// popped.
        /// </summary>
        public event EventHandler<EventArgs<bool>> Closed;
        protected virtual void RaiseClosed(EventArgs<bool> e)
        {
            if (Closed != null)
                Closed(this, e);
        }
        #endregion

        #region Properties

        public string Caption
        {
            get { return mCaption; }
            set { mCaption = value; }
        }

        public bool ShowCancel
        {
            get { return mShowCancel; }
            set { mShowCancel = value; }
        }

        public string Text
        {
            get { return mText; }
            set
            {
                mText = value;
                // Splits on '\n' only. "A\nB" gives two lines, and a trailing '\n' adds an empty
                // last line that still takes up a row.
                string[] line = mText.Split("\n".ToCharArray());
                mBody.Clear();
                foreach (string l in line)
                {
                    mBody.Add(l);
                }
            }
        }

        public object Tag
        {
            get { return mTag; }
            set { mTag = value; }
        }
        #endregion

        #region Constructor
        public NWMessageBox(Texture tex)
        {
            mOKAction = null;
            mTextSize = 1.25f * mSafeRatioY;
            mRatio = (float)Screen.width / (float)Screen.height;
            // Only the two buttons go in this list. The background is drawn and repositioned on
            // its own.
            mScreenObjects = new List<ScreenObject2D>();


            mBackground = new Object2D(0.5f, 0.5f, 0, tex);
            mBackground.Position = new Vector3(0.5f, 0.5f, 0);
            mBackground.DiffuseColor = new Color(0.25f, 0.25f, 0.25f);
            mBackground.TilesX = 2;
            mBackground.TilesY = 2;
            mBackground.ActiveTileX = 1;
            mBackground.ActiveTileY = 0;
            mBackground.Alpha = 0.75f;

            // OK Button
            mOKButton = new TextButton2D(butWidth, butHeight, 0, tex);
            mOKButton.Position = new Vector3(0.5f, 0.2f, 0);
            mOKButton.Text = "OK";
            mOKButton.Size = mTextSize;
            mOKButton.Color = ColorExt.White;
            mOKButton.ActiveTileX = 0;
            mOKButton.ActiveTileY = 5;
            mOKButton.Clicked += mOKButton_Clicked;
            mScreenObjects.Add(mOKButton);

            // Cancel Button
            mCancelButton = new TextButton2D(butWidth, butHeight, 0, tex);
            mCancelButton.Position = new Vector3(0.5f, 0.2f, 0);
            mCancelButton.Text = "Cancel";
            mCancelButton.Size = mTextSize;
            mCancelButton.Color = ColorExt.White;
            mCancelButton.ActiveTileX = 0;
            mCancelButton.ActiveTileY = 5;
            // No Clicked handler is attached here; Show(true) attaches it.
            mScreenObjects.Add(mCancelButton);

            RepositionScreenObjectsSafe(true);
        }
        #endregion

        internal override void RepositionScreenObjectsSafe(bool resize)
        {
            base.RepositionScreenObjectsSafe(resize);
            RepositionScreenObjectSafe(mBackground, true);
        }

        void mOKButton_Clicked(object sender, System.EventArgs e)
        {
            // The box is popped first, then Closed is raised, and the OK action runs last with the
            // stored tag.
            InputSimplifier.Instance.PopCurrent();
            RaiseClosed(new EventArgs<bool>(true));

            if (mOKAction != null)
                mOKAction(mTag);
        }


        void mCancelButton_Clicked(object sender, System.EventArgs e)
        {
            // Detaching here makes Cancel do nothing until the next Show(true) attaches it again.
            mCancelButton.Clicked -= mCancelButton_Clicked;
            mOKAction = null;
            InputSimplifier.Instance.PopCurrent();
            RaiseClosed(new EventArgs<bool>(false));
        }


        public void Show()
        {
            Show(false);
        }

        public void Show(bool showCancel)
        {
            mShowCancel = showCancel;
            if (mShowCancel)
            {
                // With Cancel showing, the two buttons sit at 0.3 and 0.7. OK alone is centred at
                // 0.5.
                mOKButton.Position = new Vector3(0.3f, 0.2f, 0);
                mCancelButton.Position = new Vector3(0.7f, 0.2f, 0);
                // OK leaves the handler attached, so it is removed first to keep only one.
                mCancelButton.Clicked -= mCancelButton_Clicked;
                mCancelButton.Clicked += mCancelButton_Clicked;
            }
            else
            {
                mOKButton.Position = new Vector3(0.5f, 0.2f, 0);
                // The hidden Cancel button also loses its handler, so it cannot close the box.
                mCancelButton.Clicked -= mCancelButton_Clicked;
            }
            mCancelButton.Visible = mShowCancel;

            InputSimplifier.Instance.PushScreen(this);
        }
        #region UpdateDraw
        /// <summary>
        /// Unlike other screens, this Update does not advance mMSec.
        /// </summary>
        public override void Update(float msec)
        {

        }

        public override void Draw()
        {

            mBackground.Draw();
            foreach (MenuButton2D mb in mScreenObjects)
                mb.Draw();
            // The caption sits near the top. Its height and size scale with mSafeRatioY.
            InputSimplifier.DrawStringInternal(mCaption, new Vector3(0.5f, 0.175f*mSafeRatioY, 0), 1, mTextSize * 1.75f * Game1.MainToLargeFontRatio, InputSimplifier.Instance.MainStyle, mFontColor);



            float start = 0.5f;
            float fontOffset = 0.055f;

            // Centres the body on 0.5. For 3 lines, start = 0.5 - 0.0275*2 = 0.445, so the lines
            // fall at 0.445, 0.5 and 0.555 before the safe-area scaling.
            start -= fontOffset * 0.5f * (mBody.Count - 1);

            foreach (string s in mBody)
            {
                InputSimplifier.DrawStringInternal(s, new Vector3(0.5f, start*mSafeRatioY, 0), 1, mTextSize * 1.25f * Game1.MainToLargeFontRatio, InputSimplifier.Instance.MainStyle, mFontColor);
                start += fontOffset;
            }

        }
        #endregion
    }
}
