/*
 * Builds and draws an info screen made of a dimmed background panel, a title image, four text
 * buttons in a two-by-two grid and a close button. Version and credit text is drawn directly each
 * frame on top of these. Every grid button routes its click to mButClicked, which tells the
 * buttons apart by reference and calls the matching AppSettings action. Init builds all the
 * objects and runs from the constructor and again on close, replacing every object. Update
 * advances button time and stops the buy button handling clicks once the app is neither trial nor
 * lite.
 */
using System;
using System.Collections.Generic;
using SollaRio;
using ScreenSystem;
using UnityEngine;

namespace Discovery.Screens {
   public class InfoScreen : BaseScreen {

      private Object2D mTitle;
      private Object2D mBackground;
      private MenuButton2D mCloseButton;
      private TextButton2D mBuy;
      private TextButton2D mInviteFriend;
      private TextButton2D mReviewApp;
      private TextButton2D mSubmitBug;
      private MenuButton2D mAuroraAd;
      private MenuButton2D mMadPixAd;
      /// <summary>
      /// Width over height, captured once in the constructor and not recomputed when Init runs
      /// again.
      /// </summary>
      float mRatio;
      /// <summary>
      /// Overwritten twice: Init sets it to 1.25 * mSafeRatioY for the button labels, and Draw sets
      /// it to 2.25 * mSafeRatioY every frame for the drawn text. Each button keeps the Size copied
      /// when Init ran.
      /// </summary>
      float mTextSize = 1.75f;
      Texture mGuiTexture;
      Texture mTitleTexture;

      public InfoScreen(Texture guitex, Texture titleTex) {
         mGuiTexture = guitex;
         mTitleTexture = titleTex;
         mRatio = (float)Screen.width / (float)Screen.height;
         Init();
      }

      private void Init() {
         mScreenObjects = new List<ScreenObject2D>();

         mBackground = new Object2D(0.5f, 0.5f, 0.0f, mGuiTexture);
         mBackground.Position = new Vector3(0.5f, 0.5f, 0.0f);
         mBackground.DiffuseColor = new Color(0.25f, 0.25f, 0.25f);
         mBackground.TilesX = 2;
         mBackground.TilesY = 2;
         mBackground.ActiveTileX = 1;
         mBackground.ActiveTileY = 0;
         mBackground.Alpha = 0.75f;

         mTitle = new Object2D(0.4f, 0.1f, 0.0f, mTitleTexture);
         mTitle.Position = new Vector3(0.5f, 0.86f, 0.0f);
         mTitle.Width = 0.25f;
         // Height follows Width at a 0.35 ratio, replacing the 0.1 passed to the constructor: 0.25
         // * 0.35 = 0.0875.
         mTitle.Height = mTitle.Width * 0.35f;
         mTitle.TilesX = 1;
         mTitle.TilesY = 4;
         mTitle.ActiveTileX = 0;
         mTitle.ActiveTileY = 0;

         mTextSize = 1.25f * mSafeRatioY;
         // Grid layout: the first row sits at y 0.475 and the second at 0.475 - butHeight * 2.25.
         // Left and right buttons sit 1.1 widths either side of x 0.5, which with Width 0.175
         // gives x 0.3075 and 0.6925.
         float conPosY = 0.475f;
         float deltaConPosY = 2.25f;
         float buttonWidth = 0.175f;

         mBuy = new TextButton2D(buttonWidth, butHeight, 0.0f, mGuiTexture);
         mBuy.Text = LocalizedResources.Instance.GetString("Info_BuyFull");
         mBuy.Color = Color.white;
         mBuy.Size = mTextSize;
         mBuy.ActiveTileX = 0;
         mBuy.ActiveTileY = 5;
         mBuy.Position = new Vector3(0.5f - mBuy.Width * 1.1f, conPosY, 0.0f);
         mBuy.Clicked += new EventHandler(mButClicked);
         mScreenObjects.Add(mBuy);

         mInviteFriend = new TextButton2D(buttonWidth, butHeight, 0.0f, mGuiTexture);
         mInviteFriend.Text = LocalizedResources.Instance.GetString("Info_InviteFriend");
         mInviteFriend.Color = Color.white;
         mInviteFriend.Size = mTextSize;
         mInviteFriend.ActiveTileX = 0;
         mInviteFriend.ActiveTileY = 5;
         mInviteFriend.Position = new Vector3(0.5f + mInviteFriend.Width * 1.1f, conPosY, 0.0f);
         mInviteFriend.Clicked += new EventHandler(mButClicked);
         mScreenObjects.Add(mInviteFriend);

         conPosY -= butHeight * deltaConPosY;
         mReviewApp = new TextButton2D(buttonWidth, butHeight, 0.0f, mGuiTexture);
         mReviewApp.Text = LocalizedResources.Instance.GetString("Info_ReviewApp");
         mReviewApp.Color = Color.white;
         mReviewApp.Size = mTextSize;
         mReviewApp.ActiveTileX = 0;
         mReviewApp.ActiveTileY = 5;
         mReviewApp.Position = new Vector3(0.5f - mReviewApp.Width * 1.1f, conPosY, 0.0f);
         mReviewApp.Clicked += new EventHandler(mButClicked);
         mScreenObjects.Add(mReviewApp);

         mSubmitBug = new TextButton2D(buttonWidth, butHeight, 0.0f, mGuiTexture);
         mSubmitBug.Text = LocalizedResources.Instance.GetString("Info_SubmitBug");
         mSubmitBug.Color = Color.white;
         mSubmitBug.Size = mTextSize;
         mSubmitBug.ActiveTileX = 0;
         mSubmitBug.ActiveTileY = 5;
         mSubmitBug.Position = new Vector3(0.5f + mSubmitBug.Width * 1.1f, conPosY, 0.0f);
         mSubmitBug.Clicked += new EventHandler(mButClicked);
         mScreenObjects.Add(mSubmitBug);

         conPosY = 0.15f;
         // Both app buttons are built but not added to mScreenObjects, so Draw and Update never
         // reach them here.
         mAuroraAd = new MenuButton2D(0.05f, 0.05f, 0.0f, mGuiTexture);
         mAuroraAd.Position = new Vector3(0.5f - mAuroraAd.Width * 1.1f, conPosY, 0.0f);
         mAuroraAd.DiffuseColor = Color.white;
         mAuroraAd.Height = mAuroraAd.Width * mRatio;
         mAuroraAd.TilesX = 4;
         mAuroraAd.TilesY = 4;
         mAuroraAd.ActiveTileX = 1;
         mAuroraAd.ActiveTileY = 3;
         mAuroraAd.Clicked += new EventHandler(mButClicked);

         mMadPixAd = new MenuButton2D(0.05f, 0.05f, 0.0f, mGuiTexture);
         mMadPixAd.Position = new Vector3(0.5f + mMadPixAd.Width * 1.1f, conPosY, 0.0f);
         mMadPixAd.DiffuseColor = Color.white;
         mMadPixAd.Height = mMadPixAd.Width * mRatio;
         mMadPixAd.TilesX = 4;
         mMadPixAd.TilesY = 4;
         mMadPixAd.ActiveTileX = 0;
         mMadPixAd.ActiveTileY = 3;
         mMadPixAd.Clicked += new EventHandler(mButClicked);

         conPosY -= butHeight * deltaConPosY;
         // Takes its texture from Game1's GUI material rather than the texture passed in. It is
         // placed at (0.9, 0.05) and tinted red.
         mCloseButton = new MenuButton2D(0.05f, 0.05f, 0.0f, Game1.Instance.GUIMaterial.mainTexture);
         mCloseButton.Position = new Vector3(0.9f, 0.05f, 0.0f);
         mCloseButton.DiffuseColor = Color.red;
         // Height is Width times the width/height ratio. On a 1920x1080 screen, 0.05 becomes about
         // 0.0889, and 0.05 of 1920 and 0.0889 of 1080 are both 96 pixels, so the icon is square
         // when sizes are screen fractions.
         mCloseButton.Height = mCloseButton.Width * mRatio;
         mCloseButton.TilesX = 2;
         mCloseButton.TilesY = 2;
         mCloseButton.ActiveTileX = 1;
         mCloseButton.ActiveTileY = 0;
         mCloseButton.Clicked += new EventHandler(mCloseButton_Clicked);
         mScreenObjects.Add(mCloseButton);

         // Detached first, so running Init again keeps one subscription.
         InputSimplifier.Instance.MouseButtonClicked -= new EventHandler<MouseClickedEventArgs>(InputPlayer0_MouseButtonClicked);
         InputSimplifier.Instance.MouseButtonClicked += new EventHandler<MouseClickedEventArgs>(InputPlayer0_MouseButtonClicked);

         RepositionScreenObjectsSafe(true);
      }

      /// <summary>
      /// mTitle and mBackground are not in mScreenObjects, so they are repositioned here after the
      /// base pass.
      /// </summary>
      internal override void RepositionScreenObjectsSafe(bool resize) {
         base.RepositionScreenObjectsSafe(resize);

         RepositionScreenObjectSafe(mTitle, true);
         RepositionScreenObjectSafe(mBackground, true);
      }

      void InputPlayer0_MouseButtonClicked(object sender, MouseClickedEventArgs e) {
         if (InputSimplifier.Instance.CurrentScreen != this)
            return;
      }

      void mCloseButton_Clicked(object sender, EventArgs e) {
         // Close rebuilds the screen through Init, then leaves it.
         Init();
         Back();
      }

      public override void Update(float msec) {
         mMSec += msec;
         foreach (MenuButton2D obj in mScreenObjects) {
            obj.MSec = mMSec;
         }

         // if full version don't allow buy anymore
         if (AppSettings.Instance.IsTrial == false && AppSettings.Instance.IsLite == false) {
            mBuy.Text = LocalizedResources.Instance.GetString("Info_Thanks");
            mBuy.Alpha = 0.5f;
            mBuy.Clicked -= new EventHandler(mButClicked);
         }
      }

      private void mButClicked(object sender, EventArgs e) {
         // The cast also covers the TextButton2D grid buttons, since Update already treats every
         // entry of mScreenObjects as a MenuButton2D.
         MenuButton2D but = (MenuButton2D)sender;
         // Any exception from an AppSettings call is logged by its message and swallowed, so a
         // failed store, review or mail request leaves the screen open.
         try {
            if (but == mAuroraAd) {
               AppSettings.GotoApp("00000000-0000-0000-0000-000000000001"); // Aurora
            } else if (but == mMadPixAd) {
               AppSettings.GotoApp("00000000-0000-0000-0000-000000000002"); // MadPix
            } else if (but == mBuy) {
               AppSettings.Buy();
            } else if (but == mReviewApp) {
               AppSettings.OpenMarketplaceReview();
            } else if (but == mSubmitBug) {
               AppSettings.SendBugReport("Discovery");
            } else if (but == mInviteFriend) {
               AppSettings.SendEmail("Discovery");
            }
         } catch (Exception ex) {
            Game1.Instance.DebugLog.Log(ex.Message);
         }
      }

      public override void Draw() {
         mBackground.Draw();
         mTitle.Draw();

         // Text sizes here scale from 2.25 * mSafeRatioY. The version line and the last two footer
         // lines use 0.4 of it; the credits and the first footer line use 0.5.
         mTextSize = 2.25f * mSafeRatioY;
         float conPosY = 0.05f;
         Color color = Color.white;
         string versionStr = AppSettings.Instance.AssemblyInfo;
         versionStr += " - ";

         // IsLite takes precedence, so a lite build reads LITE whether or not IsTrial is set.
         // Otherwise IsTrial picks TRIAL or FULL, giving AssemblyInfo + " - FULL" for a full
         // build.
         if (!AppSettings.Instance.IsLite) {
            if (AppSettings.Instance.IsTrial) {
               versionStr += "TRIAL";
            } else {
               versionStr += "FULL";
            }
         } else {
            versionStr += "LITE";
         }

         // Placed 5 * 0.05 = 0.25 below the background's current y, so this line follows the
         // background after repositioning.
         InputSimplifier.DrawStringInternal(versionStr, GetTitleSafePosition(new Vector3(0.5f, mBackground.Position.y - conPosY * 5.0f, 0.0f)), 1, mTextSize * 0.4f, InputSimplifier.Instance.MainStyle, color);
         // Both credit columns start at y 0.3. Alignment 0 goes with the left column at x 0.15, 2
         // with the right column at x 0.85, and 1 with lines at x 0.5. Right-hand entries step
         // 0.05 per line to 0.35 and 0.4, while the second left heading sits at 0.375.
         Vector3 vectorLeft = new Vector3(0.15f, conPosY * 6.0f, 0.0f);
         Vector3 vectorRight = new Vector3(0.85f, conPosY * 6.0f, 0.0f);

         InputSimplifier.DrawStringInternal("Code & GFX", GetTitleSafePosition(new Vector3(vectorLeft.x, vectorLeft.y, 0.0f)), 0, mTextSize * 0.5f, InputSimplifier.Instance.MainStyle, color);
         InputSimplifier.DrawStringInternal("Alex Example", GetTitleSafePosition(new Vector3(vectorRight.x, vectorRight.y, 0.0f)), 2, mTextSize * 0.5f, InputSimplifier.Instance.MainStyle, color);

         InputSimplifier.DrawStringInternal("Music", GetTitleSafePosition(new Vector3(vectorLeft.x, vectorLeft.y + conPosY * 1.5f, 0.0f)), 0, mTextSize * 0.5f, InputSimplifier.Instance.MainStyle, color);
         InputSimplifier.DrawStringInternal("Sam Sample", GetTitleSafePosition(new Vector3(vectorRight.x, vectorRight.y + conPosY, 0.0f)), 2, mTextSize * 0.5f, InputSimplifier.Instance.MainStyle, color);
         InputSimplifier.DrawStringInternal("Robin Example", GetTitleSafePosition(new Vector3(vectorRight.x, vectorRight.y + conPosY * 2.0f, 0.0f)), 2, mTextSize * 0.5f, InputSimplifier.Instance.MainStyle, color);

         // Buttons are drawn after the credits, so the footer lines drawn next, at y 0.7, 0.8 and
         // 0.85, overlay them wherever they overlap.
         foreach (MenuButton2D obj in mScreenObjects) {
            obj.Draw();
         }

         InputSimplifier.DrawStringInternal("Further infos - Please visit", GetTitleSafePosition(new Vector3(0.5f, vectorRight.y + conPosY * 8.0f, 0.0f)), 1, mTextSize * 0.5f, InputSimplifier.Instance.MainStyle, color);
         InputSimplifier.DrawStringInternal("http://www.studio-one.example", GetTitleSafePosition(new Vector3(0.5f, vectorRight.y + conPosY * 10.0f, 0.0f)), 1, mTextSize * 0.4f, InputSimplifier.Instance.MainStyle, color);
         InputSimplifier.DrawStringInternal("http://www.studio-two.example", GetTitleSafePosition(new Vector3(0.5f, vectorRight.y + conPosY * 11.0f, 0.0f)), 1, mTextSize * 0.4f, InputSimplifier.Instance.MainStyle, color);
      }

      internal override void Select() {
      }

      /// <summary>
      /// Only delegates to the base screen; the close button reaches it after Init has rebuilt the
      /// objects.
      /// </summary>
      internal override void Back() {
         base.Back();
      }
   }
}
