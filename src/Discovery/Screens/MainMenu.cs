using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using SollaRio;

namespace Discovery.Screens
{
    public class MainMenu : ScreenSystem.BaseScreen
    {
        const int ECHO_PORT = 7;
        const int QOTD_PORT = 17;

        //Title
        Object2D mTitle;
        Vector3 mTitleStart;
        Vector3 mTitleTarget;

        //Buttons
        TextButton2D mSinglePlayer;
        TextButton2D mCoopPlay;
		TextButton2D mOptions;
        TextButton2D mInfo;
		TextButton2D mBuy;
#if !(WINDOWS_PHONE || WINR || (__ANDROID__ && AMAZON))
		TextButton2D mExit;
#endif

        bool mGUIActive;

		public string MOTD = string.Empty;
		float mMOTDModifier = 0f;

		private Discovery.Screens.OptionsMenu mOptionsMenu;
		float mCheckOnlineTime;
		float mTextSize = 1.5f;

		public MainMenu(Discovery.Screens.OptionsMenu optionsMenu, UnityEngine.Texture guitex, UnityEngine.Texture titletex)
		{
			this.mOptionsMenu = optionsMenu;
			this.mTextSize = 1.25f * this.mSafeRatioY;
            mScreenObjects = new List<ScreenSystem.ScreenObject2D>();

            mTitle = new global::SollaRio.Object2D(0.4f, 0.1f, 0, titletex);
            mTitle.Position = new Vector3(0.5f, 0.5f, 0.0f);
            mTitle.Start = 2.0f;
            mTitle.End = 50000000f;
            mTitle.FadeTime = 2.0f;
            if (AppSettings.Instance.DebugMode)
            {
                mTitle.Start = 0.0f;
                mTitle.FadeTime = 0.0f;
            }
            mTitle.EnableFade = true;
            mTitle.Width = 0.45f;
            mTitle.Height = mTitle.Width * 0.35f;
            mTitle.TilesX = 1;
            mTitle.TilesY = 4;
            mTitle.ActiveTileX = 0;
            mTitle.ActiveTileY = 0;

            float start = 0.525f;
            float step = 2.25f;
			butWidth *= 2f;
			//Single Player
			mSinglePlayer = new TextButton2D(butWidth, butHeight, 0, guitex);
			mSinglePlayer.Text = LocalizedResources.Instance.GetString("SinglePlayer");
            mSinglePlayer.Color = Color.white;
            mSinglePlayer.Size = mTextSize;
            mSinglePlayer.ActiveTileX = 0;
            mSinglePlayer.ActiveTileY = 5;
            mSinglePlayer.Position = new Vector3(0.5f, start, 0.0f);
            mScreenObjects.Add(mSinglePlayer);

            start -= (butHeight * step);
			//Coop Play
			mCoopPlay = new TextButton2D(butWidth, butHeight, 0, guitex);
			mCoopPlay.Text = LocalizedResources.Instance.GetString("PlayCoop");
            mCoopPlay.Color = Color.white;
            mCoopPlay.Size = mTextSize;
            mCoopPlay.ActiveTileX = 0;
            mCoopPlay.ActiveTileY = 5;
            mCoopPlay.Position = new Vector3(0.5f, start, 0.0f);

			mOptions = new TextButton2D(butWidth, butHeight, 0, guitex);
            mOptions.Text = LocalizedResources.Instance.GetString("Options");
            mOptions.Color = Color.white;
            mOptions.Size = mTextSize;
            mOptions.ActiveTileX = 0;
            mOptions.ActiveTileY = 5;
            mOptions.Position = new Vector3(0.5f, start, 0.0f);
            mScreenObjects.Add(mOptions);
			
            start -= (butHeight * step);

            mInfo = new TextButton2D(butWidth, butHeight, 0, guitex);
            mInfo.Text = LocalizedResources.Instance.GetString("Info");
            mInfo.Color = Color.white;
            mInfo.Size = mTextSize;
			mInfo.ActiveTileX = 0;
			mInfo.ActiveTileY = 5;
            mInfo.Position = new Vector3(0.5f, start, 0.0f);
            mScreenObjects.Add(mInfo);
 
            start -= (butHeight * step);

            //Buy
			mBuy = new TextButton2D(butWidth, butHeight, 0, guitex);
			mBuy.Text = LocalizedResources.Instance.GetString("BuyFull");
            mBuy.Color = Color.white;
            mBuy.Size = mTextSize;
            mBuy.ActiveTileX = 0;
            mBuy.ActiveTileY = 5;
            mBuy.Position = new Vector3(0.5f, start, 0.0f);
            mScreenObjects.Add(mBuy);
			
            start -= (butHeight * step);

#if !(WINDOWS_PHONE || WINR || (__ANDROID__ && AMAZON))
			//Exit
            mExit = new TextButton2D(butWidth, butHeight, 0, guitex);
            mExit.Text = LocalizedResources.Instance.GetString("ExitGame");
            mExit.Color = Color.white;
            mExit.Size = mTextSize;
			mExit.ActiveTileX = 0;
			mExit.ActiveTileY = 5;
            mExit.Position = new Vector3(0.5f, start, 0.0f);
            mScreenObjects.Add(mExit);

            start -= (butHeight * step);
#endif
            ConnectButtons();
            RepositionScreenObjectsSafe(true);
            Reset();
        }
	
		internal override void RepositionScreenObjectsSafe(bool resize)
		{
			base.RepositionScreenObjectsSafe(resize);
			RepositionScreenObjectSafe(mTitle, true);
		}

		public void Reset()
		{
			mMSec = 0.0f;

			if (AppSettings.Instance.DebugMode == true)
			{
				mMSec = 10.0f;
			}

			mTitle.Position = GetTitleSafePosition(new Vector3(0.5f, 0.5f, 0.0f), true);
			mTitleStart = GetTitleSafePosition(new Vector3(0.5f, 0.5f, 0.0f), true);
			mTitleTarget = GetTitleSafePosition(new Vector3(0.5f, 0.775f, 0.0f), true);

			mGUIActive = false;

			foreach (ScreenSystem.MenuButton2D screenObject in mScreenObjects)
			{
				screenObject.Start = 50000000f;
				screenObject.End = 50000000f;
				screenObject.FadeTime = 2.0f;
				screenObject.EnableFade = true;
				screenObject.Clicked -= mButClicked;
			}
		}

        protected override void ShowSelected()
        {
            if (mSinglePlayer.MSec < (mSinglePlayer.FadeTime + mSinglePlayer.Start))
            {
                return;
            }
            base.ShowSelected();
        }

        public override void Update(float msec)
        {
            mMSec += msec;

            mTitle.MSec = mMSec;
            if (mMSec > mTitle.Start + mTitle.FadeTime)
            {
                float amount = (mMSec - (mTitle.Start + mTitle.FadeTime)) * 0.75f;
                if (amount > 1.0f)
                {
                    amount = 1.0f;
                }
                mTitle.Position = Vector3.Lerp(mTitleStart, mTitleTarget, amount);

                if (mGUIActive == false)
                {
                    mGUIActive = true;
                    float start = 1.0f;
                    foreach (ScreenSystem.MenuButton2D screenObject in mScreenObjects)
                    {
                        screenObject.Start = mMSec + start;
                        if (AppSettings.Instance.DebugMode == true)
                        {
                            screenObject.Start = mMSec;
                        }
                        start += 0.5f;
                        screenObject.Clicked += mButClicked;
                    }
                }
            }

            foreach (ScreenSystem.MenuButton2D screenObject in mScreenObjects)
            {
                screenObject.MSec = mMSec;
            }

			if ((AppSettings.Instance.IsTrial == false) && (AppSettings.Instance.IsLite == false))
			{
				mBuy.Text = LocalizedResources.Instance.GetString("Thanks");
				mBuy.Alpha = 0f;
				mBuy.EnableFade = false;
				mBuy.Clicked -= mButClicked;
#if !(WINDOWS_PHONE || WINR || (__ANDROID__ && AMAZON))
				mExit.Top = mInfo;
				mInfo.Bottom = mExit;
#endif
			}
        }

        private void mButClicked(object sender, EventArgs e)
        {
            if (!AppSettings.Instance.DebugMode)
            {
                if (mSinglePlayer.MSec < (mSinglePlayer.FadeTime + mSinglePlayer.Start))
                {
                    return;
                }
            }
			TextButton2D button = (TextButton2D)sender;

			if (button == mCoopPlay)
			{
				return;
			}

			if (button == mOptions)
			{
                Game1.Instance.ShowOptionsMenu(true);
				return;
			}

            if (button == mSinglePlayer)
            {
                Game1.Instance.ShowWorldMenu();
                return;
            }

            if (button == mInfo)
            {
				Game1.Instance.ShowInfoScreen();
                return;
            }

			if (button == mBuy)
			{
				AppSettings.Buy();
				return;
			}

#if !(WINDOWS_PHONE || WINR || (__ANDROID__ && AMAZON))
			if (button == mExit)
			{
				Game1.Instance.ShowExitMenu();
				return;
			}
#endif
        }

        public override void Draw()
        {
            mTitle.Draw();
            mCoopPlay.Color = Color.white;
            mSinglePlayer.Color = Color.white;
            foreach (ScreenSystem.MenuButton2D screenObject in mScreenObjects)
            {
                screenObject.Draw();
            }

			float screenSize = ((MOTD.Length * 0.05f) + 2.0f);
			float modifier = -((mMSec * 0.2f) % screenSize) + (screenSize / 2f);
			
			InputSimplifier.DrawStringInternal(MOTD, new Vector3(modifier, 0.2f * mSafeRatioY, 0), 1, mTextSize * 0.5f, InputSimplifier.Instance.MainStyle, Color.white);

            ShowSelected();
        }

        private void ConnectButtons()
        {
            //Top
            mSinglePlayer.Bottom = mOptions;
			mOptions.Top = mSinglePlayer;

			mOptions.Bottom = mInfo;
			mInfo.Top = mOptions;;

			mInfo.Bottom = mBuy;
			mBuy.Top = mInfo;

#if !(WINDOWS_PHONE || WINR || (__ANDROID__ && AMAZON))
			mBuy.Bottom = mExit;
			mExit.Top = mBuy;

			mExit.Bottom = mSinglePlayer;
			mSinglePlayer.Top = mExit;
#else
			mBuy.Bottom = mSinglePlayer;
			mSinglePlayer.Top = mBuy;
#endif
			if (InputSimplifier.Instance.IsGamePadSupported)
			{
				mSelectedObject = mSinglePlayer;
			}
        }

        internal override void Back()
        {
            UnityEngine.Debug.LogError("NotFinished");
        }
    }
}
