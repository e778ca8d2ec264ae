/*
 * Holds the game's user-facing strings in a key-to-text table and also wraps long text into lines.
 * Constructing an instance fills the table and stores that instance in the static mInstance, which
 * Instance returns. Screens then call LocalizedResources.Instance.GetString with a key. A missing
 * key or an empty value falls back to the key text itself. InsertNewlines does not use the table
 * and works on any string passed in.
 */
using System.Collections.Generic;
using System;

namespace Discovery {

   public class LocalizedResources {
      /// <summary>
      /// Each constructor call sets this, so the most recent instance wins. It stays null until an
      /// instance is constructed, and Instance returns null until then.
      /// </summary>
      public static LocalizedResources mInstance;

      /// <summary>
      /// Only InitFromDictionary fills this, during construction. Keys use the default string
      /// comparer, so lookups are case-sensitive: "PAUSEMENU" and "PauseMenu" would be different
      /// keys.
      /// </summary>
      private Dictionary<string, string> mDictionary = new Dictionary<string, string>();

      public LocalizedResources() {
          mInstance = this;
          InitFromDictionary();
      }

      public static LocalizedResources Instance {
         get {
            return mInstance;
         }
      }

      /// <summary>
      /// Greedy word wrap that fills each line while the next word plus its joining space keeps the
      /// length below maxLen. A line therefore holds at most maxLen - 1 characters unless a single
      /// word is longer. Example with maxLen 8 and "aaa bbb ccc": "aaa" gives 3, then 3+3+1=7&lt;8
      /// gives "aaa bbb", then 7+3+1=11 stops. The result is "aaa bbb", a newline, then "ccc".
      /// </summary>
      public string InsertNewlines(string oneLiner, int maxLen) {
          try {
              // Splitting on a single space keeps empty entries, so two adjacent spaces yield an
              // empty word that still receives a joining space.
              string[] split = oneLiner.Split(" ".ToCharArray());
              int idx = 0;
              string retStr = string.Empty;
              while (idx < split.Length) {
                  int len = 0;
                  string newLine = string.Empty;
                  // The len == 0 clause forces the first word onto every line even when that word
                  // alone reaches maxLen. An overlong word then gets a line of its own instead of
                  // stalling the outer loop.
                  for (; (idx < split.Length && (len + split[idx].Length + 1 < maxLen)) || (len == 0); idx++) {
                      if (len > 0)
                          newLine += " ";
                      newLine += split[idx];
                      // len is the length of the whole line so far, joining spaces included.
                      len = newLine.Length;
                  }
                  retStr += newLine;
                  // Newlines go only between lines, so the last line has no trailing newline.
                  if (idx < split.Length)
                      retStr += "\n";
              }
              return retStr;
          } catch (System.Exception) {
              // Any exception, for example from a null oneLiner at the Split call, returns the
              // input unchanged.
              return oneLiner;
          }
      }

      /// <summary>
      /// Returns the text stored for idName, or idName itself when the key is absent or maps to an
      /// empty string. With no "Foo" entry, GetString("Foo") gives "Foo".
      /// </summary>
      public string GetString(string idName) {
         string str = string.Empty;
         // On a miss, TryGetValue sets str to null, which the check below treats like an empty
         // value.
         mDictionary.TryGetValue(idName, out str);
         if (str != null && str != string.Empty) {
             return str;
         }
         return idName;
      }

      /// <summary>
      /// Uses the indexer rather than Add, so a repeated key overwrites the earlier value instead
      /// of throwing. Trailing spaces in some values, as in the HUD entries, are part of the stored
      /// text.
      /// </summary>
      private void InitFromDictionary() {
         mDictionary["Account"] = "Account";

         mDictionary["BloomHi"] = "Bloom Hi";
         mDictionary["BloomLow"] = "Bloom Low";
         mDictionary["BloomOff"] = "Bloom Off";
         mDictionary["BuyFull"] = "Buy Full";
         mDictionary["BuyFullForAll"] = "Buy full version to get all features";

         mDictionary["CheckOutOtherProducts"] = "Check also out our other products:";
         mDictionary["Continue"] = "Continue";
         mDictionary["Controls"] = "Controls";
         mDictionary["Controls_Fly_Walk"] = "Fly/Walk";
         mDictionary["Controls_Jump"] = "Jump";
         mDictionary["Controls_Materials"] = "Materials";
         mDictionary["Controls_Move"] = "Move";
         mDictionary["Controls_Look"] = "Look";
         mDictionary["Controls_Pause"] = "Pause Menu";
         mDictionary["Controls_Portal"] = "Portal Menu";
         mDictionary["Controls_Switch"] = "Switch GUI/Game mode";
         mDictionary["Controls_YInverted"] = "Y Inverted";
         mDictionary["Controls_YNormal"] = "Y Normal";
         mDictionary["Controls_Pad"] = "Pad Control";
         mDictionary["Controls_Stick"] = "Stick Control";
         mDictionary["Controls_Keyboard"] = "Keyboard";
         mDictionary["Controls_SensLow"] = "Low Sens";
         mDictionary["Controls_SensMed"] = "Med Sens";
         mDictionary["Controls_SensHigh"] = "High Sens";
         mDictionary["Controls_LeftHand"] = "Left Hand";
         mDictionary["Controls_RightHand"] = "Right Hand";

         mDictionary["CreateWorld"] = "Create World";

         mDictionary["Days"] = "days";
         mDictionary["Delete"] = "Delete";
         mDictionary["DeleteWorld"] = "Delete World";

         mDictionary["ExitToMainMenu"] = "Exit To Main Menu";
         mDictionary["ExitGame"] = "Exit Game";

         mDictionary["Farewell"] = "Goodbye";
         mDictionary["FogOff"] = "Fog Off";
         mDictionary["FogOn"] = "Fog On";

         mDictionary["GoBack"] = "Go Back";
         mDictionary["Graphics"] = "Graphics";
         mDictionary["Greeting"] = "Welcome to Discovery!";

         mDictionary["HELP_and_level_time_CLICK_to"] = "and level time. CLICK to";
         mDictionary["HELP_CLICK_to_select_material"] = "CLICK to select material.";
         mDictionary["HELP_enter_portal_menu"] = "enter portal menu";
         mDictionary["HELP_Fly_mode_CLICK_to"] = "Fly mode.CLICK to";
         mDictionary["HELP_HOLD_to_open_material"] = "HOLD to open material";
         mDictionary["HELP_Material_Slots"] = "Material Slots.";
         mDictionary["HELP_selection_screen"] = "selection screen";
         mDictionary["HELP_toggle_between"] = "toggle between";
         mDictionary["HELP_Your_current_coordinates"] = "Your current coordinates";

         mDictionary["Info"] = "Info";
         mDictionary["Info_BuyFull"] = "Buy Full Version";
         mDictionary["Info_InviteFriend"] = "Invite A Friend";
         mDictionary["Info_ReviewApp"] = "Review App";
         mDictionary["Info_SubmitBug"] = "Submit A Bug";
         mDictionary["Info_Thanks"] = "Thanks!";

         mDictionary["JumpToPortal"] = "Jump To Portal";

         mDictionary["LiteInfo"] = "Get the full version to enable all functions";
         mDictionary["LiteInfoMaterial"] = "The full version contains more materials!";

         mDictionary["MATERIALSELECTION"] = "Drag Materials To Slots";

         mDictionary["Name"] = "Name";
         mDictionary["NewWorld"] = "New World";
         mDictionary["NotAvailable"] = "Not Available";

         mDictionary["Options"] = "Options";
         mDictionary["OnlineBrowser"] = "Online Browser";
         mDictionary["OnlyInFullVersion"] = "only available in full version";

         mDictionary["PAUSEMENU"] = "Game Paused";
         mDictionary["PlayCoop"] = "Play Coop";
         mDictionary["PlayEditWorld"] = "Play/Edit World";
         mDictionary["PlayedTime"] = "Played Time";
         mDictionary["PORTALMENU"] = "Portal Menu";
         mDictionary["PressToPlay"] = "PRESS TO PLAY";

         mDictionary["RealyDelete"] = "Really Delete";

         mDictionary["Seed"] = "Seed";
         mDictionary["SetPortal"] = "Set Portal";
         mDictionary["SinglePlayer"] = "Single Player";
         mDictionary["Sound"] = "Sound";
         mDictionary["SoundLoud"] = "Loud";
         mDictionary["SoundOff"] = "Off";
         mDictionary["SoundQuiet"] = "Quiet";

         mDictionary["TerrainType"] = "Terrain Type";
         mDictionary["EnvironmentMode"] = "Environment Mode";
         mDictionary["Thanks"] = "Thanks!";

         mDictionary["VisibilityFar"] = "Far";
         mDictionary["VisibilityMed"] = "Med";
         mDictionary["VisibilityNear"] = "Near";

         mDictionary["WORLDINFO"] = "World Info";
         mDictionary["WORLDMENU"] = "World Menu";
         mDictionary["WorldName"] = "World Name";

         mDictionary["Apply"] = "Apply";
         mDictionary["PlayWorld"] = "Play World";

         mDictionary["HUD_Coordinate"] = "Coor: ";
         mDictionary["HUD_Altimeter"] = "Alt.: ";
         mDictionary["HUD_Time"] = "Time: ";

         mDictionary["SaveWorld"] = "Save World";
         mDictionary["OverwriteWorld"] = "Overwrite World";
         mDictionary["ChooseFile"] = "Choose File";
         mDictionary["Folder"] = "Folder :";

         mDictionary["Restore"] = "Restore";
         mDictionary["SavedBackup"] = "Saved Backup";
         mDictionary["Confirmation"] = "Confirmation";

      }
   }
}
