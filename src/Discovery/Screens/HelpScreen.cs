/*
 * Shows a help overlay on top of the in-game HUD. Each frame the HUD is drawn first, then the
 * screen's single close button, then localized hint labels when no gamepad is connected. The
 * constructor gives the close button one of two looks depending on whether a gamepad is connected
 * at that moment. Clicking the button pops the screen through InputSimplifier. Update only
 * forwards the accumulated time to the buttons.
 */
using System;
using System.Collections.Generic;
using SollaRio;
using ScreenSystem;
using UnityEngine;
using SamplerState = Microsoft.Xna.Framework.SamplerState;

namespace Discovery.Screens {
   public class HelpScreen : BaseScreen {
      private Object2D mFillArea;
      private MenuButton2D mCloseButton;
      float mRatio;
      SamplerState mSamplerState;

      public HelpScreen(Texture guiTex, Texture helpTex) {
         mRatio = (float)Screen.width / (float)Screen.height;
         mScreenObjects = new List<ScreenObject2D>();
         mFillArea = new Object2D(1.0f, 1.0f, 0.05f, helpTex);
         mFillArea.Position = new Vector3(0.5f, 0.5f, 0.0f);
         mFillArea.TilesX = 256;
         mFillArea.TilesY = 2;
         mFillArea.ActiveTileX = 0;
         mFillArea.ActiveTileY = 1;

         mCloseButton = new MenuButton2D(0.51f, 0.51f, 0.1f, helpTex);
         mCloseButton.Position = new Vector3(0.5f, 0.5f, 0.0f);
         mCloseButton.DiffuseColor = Color.white;
         mCloseButton.TilesX = 1;
         mCloseButton.TilesY = 2;
         mCloseButton.ActiveTileX = 0;

         // This is checked once, at construction. With a gamepad, the button shows tile (0,1) of
         // the help texture at 0.51 by 0.51. Without one, it switches to tile (1,0) of the 2x2 GUI
         // texture, grows to the same 1.0 by 1.0 extent as mFillArea around the centre, and is
         // tinted dark grey at half alpha.
         if (InputSimplifier.Instance.IsGamePadConnected) {
            mCloseButton.ActiveTileY = 1;
         } else {
            mCloseButton.BillboardTexture = guiTex;
            mCloseButton.Width = 1.0f;
            mCloseButton.Height = 1.0f;
            mCloseButton.DiffuseColor = new Color(0.25f, 0.25f, 0.25f);
            mCloseButton.TilesX = 2;
            mCloseButton.TilesY = 2;
            mCloseButton.ActiveTileX = 1;
            mCloseButton.ActiveTileY = 0;
            mCloseButton.Alpha = 0.5f;
         }
         mCloseButton.Clicked += new EventHandler(mCloseButton_Clicked);
         mScreenObjects.Add(mCloseButton);

         // Runs after the button is added to mScreenObjects, so the reposition pass includes it.
         RepositionScreenObjectsSafe(true);
      }

      void mCloseButton_Clicked(object sender, EventArgs e) {
         InputSimplifier.Instance.PopCurrent();
      }

      public override void Update(float msec) {
         mMSec += msec;
         // Each entry is cast to MenuButton2D, so any other object type added to mScreenObjects
         // would throw here.
         foreach (MenuButton2D obj in mScreenObjects) {
            obj.MSec = mMSec;
         }
      }

      public override void Draw() {
         // The HUD is drawn before the buttons and labels so that they appear over it.
         Game1.Instance.hud.Draw();

         foreach (MenuButton2D obj in mScreenObjects) {
            obj.Draw();
         }

         // Unlike the close-button look, this check runs every frame, so the labels appear or
         // vanish as a gamepad connects or disconnects.
         if (!InputSimplifier.Instance.IsGamePadConnected) {
            float deltaY = -0.04f;
            int align = 1;
            float posX = 0.375f;
            float posY = 0.125f;

            float scale = 1.2f;
            // deltaY becomes -0.048, so each posY -= deltaY adds 0.048 to posY for the next label.
            // The first group sits at y 0.125, 0.173 and 0.221.
            deltaY *= scale;

            Color color = Color.white;
            InputSimplifier.DrawStringInternal(LocalizedResources.Instance.GetString("HELP_Your_current_coordinates"), GetTitleSafePosition(new Vector3(posX, posY, 0.0f)), align, scale, InputSimplifier.Instance.MainStyle, color);
            posY -= deltaY;
            InputSimplifier.DrawStringInternal(LocalizedResources.Instance.GetString("HELP_and_level_time_CLICK_to"), GetTitleSafePosition(new Vector3(posX, posY, 0.0f)), align, scale, InputSimplifier.Instance.MainStyle, color);
            posY -= deltaY;
            InputSimplifier.DrawStringInternal(LocalizedResources.Instance.GetString("HELP_enter_portal_menu"), GetTitleSafePosition(new Vector3(posX, posY, 0.0f)), align, scale, InputSimplifier.Instance.MainStyle, color);
            posY -= deltaY;
            // Each group restarts at a fixed position. The second group starts at x 0.775, y 0.05.
            // The third starts at x 0.5, y 0.5, giving y values 0.5, 0.548, 0.596 and 0.644.
            posY = 0.05f;
            posX = 0.775f;
            InputSimplifier.DrawStringInternal(LocalizedResources.Instance.GetString("HELP_Fly_mode_CLICK_to"), GetTitleSafePosition(new Vector3(posX, posY, 0.0f)), align, scale, InputSimplifier.Instance.MainStyle, color);
            posY -= deltaY;
            InputSimplifier.DrawStringInternal(LocalizedResources.Instance.GetString("HELP_toggle_between"), GetTitleSafePosition(new Vector3(posX, posY, 0.0f)), align, scale, InputSimplifier.Instance.MainStyle, color);
            posY -= deltaY;
            InputSimplifier.DrawStringInternal(LocalizedResources.Instance.GetString("Controls_Fly_Walk"), GetTitleSafePosition(new Vector3(posX, posY, 0.0f)), align, scale, InputSimplifier.Instance.MainStyle, color);
            posY -= deltaY;
            posY = 0.5f;
            posX = 0.5f;
            InputSimplifier.DrawStringInternal(LocalizedResources.Instance.GetString("HELP_Material_Slots"), GetTitleSafePosition(new Vector3(posX, posY, 0.0f)), align, scale, InputSimplifier.Instance.MainStyle, color);
            posY -= deltaY;
            InputSimplifier.DrawStringInternal(LocalizedResources.Instance.GetString("HELP_CLICK_to_select_material"), GetTitleSafePosition(new Vector3(posX, posY, 0.0f)), align, scale, InputSimplifier.Instance.MainStyle, color);
            posY -= deltaY;
            InputSimplifier.DrawStringInternal(LocalizedResources.Instance.GetString("HELP_HOLD_to_open_material"), GetTitleSafePosition(new Vector3(posX, posY, 0.0f)), align, scale, InputSimplifier.Instance.MainStyle, color);
            posY -= deltaY;
            InputSimplifier.DrawStringInternal(LocalizedResources.Instance.GetString("HELP_selection_screen"), GetTitleSafePosition(new Vector3(posX, posY, 0.0f)), align, scale, InputSimplifier.Instance.MainStyle, color);
            posY -= deltaY;
            if (InputSimplifier.Instance.CurrentInputMethod == InputSimplifier.InputMethod.Touch) {
               // lrMode is 1 when LeftRightMode is 0 and -1 otherwise, which mirrors the pair.
               // With 1, Move sits at x 0.125 and Look at x 0.875; with -1 the two swap.
               float lrMode = Game1.Instance.options.LeftRightMode == 0 ? 1.0f : -1.0f;
               posY = 0.7f;
               posX = 0.5f - 0.375f * lrMode;
               InputSimplifier.DrawStringInternal(LocalizedResources.Instance.GetString("Controls_Move"), GetTitleSafePosition(new Vector3(posX, posY, 0.0f)), align, scale, InputSimplifier.Instance.MainStyle, color);
               posY += deltaY;
               posY = 0.7f;
               posX = 0.5f + 0.375f * lrMode;
               InputSimplifier.DrawStringInternal(LocalizedResources.Instance.GetString("Controls_Look"), GetTitleSafePosition(new Vector3(posX, posY, 0.0f)), align, scale, InputSimplifier.Instance.MainStyle, color);
               posY += deltaY;
            }
         }
      }

   }
}
