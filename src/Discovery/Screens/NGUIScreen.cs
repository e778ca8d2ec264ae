/*
 * Ties an NGUI panel to the screen stack, showing it while this screen has focus and hiding it
 * when focus moves away or the screen is closed. Nothing is shown until NGUIPanel is assigned, and
 * the focus and Back handlers use that panel.
 */
using ScreenSystem;
using UnityEngine;

namespace Discovery.Screens
{
    public class NGUIScreen : BaseScreen
    {

        private UIPanel mNGUIPanel;

        public NGUIScreen()
        {
            mNGUIPanel = null;
        }

        public UIPanel NGUIPanel
        {
            get { return mNGUIPanel; }
            set {
                // Assigning a panel also activates it at once, so a panel set while another screen
                // is on top stays visible until a focus change hides it.
                mNGUIPanel = value;
                NGUITools.SetActive(mNGUIPanel.gameObject, true);
            }
        }

        public override void Update(float msec)
        {
            mMSec += msec;

        }

        public override void Draw()
        {

        }

        internal override void OnFocusLost(BaseScreen newOnTop)
        {
            NGUITools.SetActive(mNGUIPanel.gameObject, false);
        }

        internal override void OnFocus(BaseScreen oldOnTop)
        {
            NGUITools.SetActive(mNGUIPanel.gameObject, true);
        }

        internal override void Back()
        {
            NGUITools.SetActive(mNGUIPanel.gameObject, false);
            // The panel is hidden before the base Back runs.
            base.Back();
        }




    }
}
