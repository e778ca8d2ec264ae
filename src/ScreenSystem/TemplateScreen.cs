/*
 * Gives a minimal screen skeleton: a background and a 0.1-sized menu button, both centred at (0.5,
 * 0.5), with Update left empty.
 */
using System.Collections.Generic;

using UnityEngine;

using SollaRio;

namespace ScreenSystem
{
    public class TemplateScreen : BaseScreen
    {
        private Object2D mBackground;
        private MenuButton2D mCloseButton;

        public TemplateScreen(Texture2D tex)
        {
            mScreenObjects = new List<ScreenObject2D>();


            #region construct
            mBackground = new Object2D(0.5f, 0.5f, 0.0f, tex);
            mBackground.Position = new Vector3(0.5f, 0.5f, 0.0f);
            #endregion

            #region construct
            mCloseButton = new MenuButton2D(0.1f, 0.1f, 0.0f, tex);
            mCloseButton.Position = new Vector3(0.5f, 0.5f, 0.0f);
            mScreenObjects.Add(mCloseButton);
            #endregion


        }
        public override void Update(float msec)
        {

        }





        public override void Draw()
        {
            // The background is drawn first and is not in mScreenObjects, so the listed buttons
            // draw over it. Each listed entry must be a MenuButton2D for the cast.
            mBackground.Draw();

            foreach (MenuButton2D obj in mScreenObjects)
            {
                obj.Draw();
            }




        }





    }
}
