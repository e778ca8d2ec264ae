using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using UnityEngine;
using System.Xml.Serialization;
using SollaRio;


namespace Discovery.Screens
{
    /// <summary>
    /// Class for the dialog box that appears when saving or restoring a game. Only works with NGUI GUI's.
    /// This is a MonoBehavior so can be seen in the editor in the GUI element.
    /// </summary>
    public class NWFileDialog : MonoBehaviour
    {
        // PUBLIC Delegates
        public ConfirmDelegate mConfirmDelegate;

        // PUBLIC Editor Set Variables
        public Transform ButtonPrefab;
        public UIGrid Grid;

        // PUBLIC Variables
        public string mDirectory = string.Empty;

        // PRIVATE Variables
        private GameObject currSelectedButton = null;

        // DELEGATE HELPER
        public void mOk_Clicked()
        {
            // A null delegate is allowed; the selection is cleared either way so the next open
            // starts with nothing picked.
            if (mConfirmDelegate != null)
            {
                mConfirmDelegate(true, currSelectedButton);
            }
            // The button object is passed out before clearing; after FillLocalSlots it may already
            // be destroyed.
            currSelectedButton = null;
        }
	
        /// <summary>
        /// Relies on Delete being enabled only after OnClickButton has set currSelectedButton.
        /// </summary>
        public void mDelete_Clicked()
        {
            // pop MessageBox to verify they want to delete file
            string text = currSelectedButton.transform.FindChild("Label").GetComponent<UILabel>().text;

            NWMessageBox msgBox = Game1.Instance.MessageBox;
            msgBox.Closed += mb_Closed;
            msgBox.Caption = LocalizedResources.Instance.GetString("RealyDelete");
            msgBox.Text = text + " ?";
            msgBox.Show(true);
        }

        /// <summary>
        /// Unsubscribe first so this handler runs once per Show; mDelete_Clicked adds it again each
        /// time, and a lingering handler would react to unrelated message boxes.
        /// </summary>
        private void mb_Closed(object sender, EventArgs<bool> e)
        {
            NWMessageBox msgBox = Game1.Instance.MessageBox;
            msgBox.Closed -= mb_Closed;

            if (e.Value)
            {
                // The path is rebuilt from the visible label, which holds only the file name, so
                // it must match the name of a file directly inside mDirectory.
                string fileName = currSelectedButton.transform.FindChild("Label").GetComponent<UILabel>().text;
                ApplicationStorage.DeleteFile(mDirectory + "/" + fileName);
                // Refresh local slots so deleted file is removed
                FillLocalSlots();
            }
        }

        public void mCancel_Clicked()
        {
            if (mConfirmDelegate != null)
            {
                mConfirmDelegate(false, null);
            }
            currSelectedButton = null;
        }

        public void OnClickButton(object tag)
        {
            UIButton bInfo = null;

            // undo color on current button before setting new button
            if (currSelectedButton != null)
            {
                bInfo = currSelectedButton.GetComponent<UIButton>();
                // Half alpha marks unselected slots and full alpha the chosen one; only one slot
                // is highlighted at a time.
                bInfo.defaultColor = new Color(1f, 1f, 1f, 0.5f);
                bInfo.UpdateColor(true, false);	
            }
	
            // set color on current button after assigning new button
            GameObject newButton = (GameObject)tag;
            bInfo = newButton.GetComponent<UIButton>();
            bInfo.defaultColor = new Color(1f, 1f, 1f, 1f);
            bInfo.UpdateColor(true, false);
            currSelectedButton = newButton;

            // turn on Restore button
            UIButton bRestore = transform.FindChild("Panel").FindChild("Restore").GetComponent<UIButton>();
            bRestore.isEnabled = true;

            // turn on Delete button
            UIButton bDelete = transform.FindChild("Panel").FindChild("Delete").GetComponent<UIButton>();
            bDelete.isEnabled = true;
        }

        // Rebuilds the list of slots from the files in mDirectory
        // Mostly used for the dialog boxes of local save/load
        public void FillLocalSlots()
        {
            // disable button until something is selected
            UIButton bRestore = transform.FindChild("Panel").FindChild("Restore").GetComponent<UIButton>();
            // Restore and Delete stay off after every refresh, since the old selection's button is
            // destroyed with the grid.
            bRestore.isEnabled = false;

            // disable button until something is selected
            UIButton bDelete = transform.FindChild("Panel").FindChild("Delete").GetComponent<UIButton>();
            bDelete.isEnabled = false;

            // Write Path to the backup
            UILabel backupPathLabel = transform.FindChild("Panel").FindChild("Path").GetComponent<UILabel>();
            backupPathLabel.text = "Backup Location: " + mDirectory;

            // Always removes child 0 rather than indexing forward, so the loop ends once the grid
            // is empty whether the removal shows at once or later.
            while (Grid.transform.childCount > 0)
            {
                Transform child = Grid.transform.GetChild(0);
                NGUITools.Destroy(child.gameObject);
            }
            Grid.sorted = true;

            // When GetFiles throws, the error is logged and the dialog lists no files, so nothing
            // that does not exist can be restored or deleted. Each slot is named by its index.
            string[] list = new string[0];
            try
            {
                list = System.IO.Directory.GetFiles(mDirectory);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }

            UIPanel panel = this.gameObject.GetComponent<UIPanel>();
            // FillLocalSlots returns before any slot exists; the list appears over later frames.
            StartCoroutine(UpdateGrid(Grid, list));
        }

        IEnumerator UpdateGrid(UIGrid listGridRoot, string[] listofEntries)
        {
            // Waits a frame so the old slots are gone before new ones are added and Reposition
            // sorts them.
            yield return new WaitForEndOfFrame();

            for (int i = 0; i < listofEntries.Length; i++)
            {
                GameObject slot = NGUITools.AddChild(listGridRoot.gameObject, ButtonPrefab.gameObject);
                slot.name = "" + i;
                slot.transform.FindChild("Label").GetComponent<UILabel>().text = Path.GetFileName(listofEntries[i]);

                // Tag the onclick handlers
                ButtonData buttonData = slot.GetComponent<ButtonData>();
                // The slot is its own tag, so OnClickButton receives the clicked GameObject.
                buttonData.Tag = slot;
                buttonData.OnClickWithTagCallback = OnClickButton;
            }

            // Reposition runs a frame after the slots are added so the grid lays out the full set.
            yield return new WaitForEndOfFrame();
            listGridRoot.GetComponent<UIGrid>().Reposition();
            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Delegate for confirmation handling
        /// </summary>
        /// <param name="returnValue"> bool value if Okay or Cancel is pressed </param>
        /// <param name="slotButton"> selected slot button, or null on Cancel </param>
        public delegate void ConfirmDelegate(bool returnValue, GameObject slotButton);
    }
}
