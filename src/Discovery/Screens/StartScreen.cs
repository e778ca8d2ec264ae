/*
 * Shows a title screen in which three tiles cut from one title texture are placed over a
 * background gradient, with a blinking prompt asking for a button press. Update advances one
 * shared clock and copies it into every animated object, and Draw renders from those values.
 * Clicking the centred button, or Back, starts a fade to black through InputSimplifier. When that
 * transition reports black, the main menu is shown and the handler detaches itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using ScreenSystem;
using SollaRio;


namespace Discovery.Screens
{
	public class StartScreen:BaseScreen
	{
		public StartScreen(Texture2D titleTexture, Texture2D gradient)
		{
			mTitleTexture=titleTexture;
			mGradientTexture=gradient;
			// Aspect ratio. Multiplying a normalized width by it gives a height with the same
			// pixel length, which makes the third tile square on screen.
			mRatio=(float)Screen.width/(float)Screen.height;
			Init();
		}

		private void Init()
		{
			// The clock restarts at zero on every Init, and the Start values below are compared
			// with this same clock.
			mMSec=0;
			mHIFIStart=new Vector3(0.85f,0.2f,0);
			mHIFITarget=new Vector3(0.85f,0.225f,0);
	
			mScreenObjects=new List<ScreenObject2D>();
			mRentaza=new Object2D(0.4f,0.1f,0,mTitleTexture);
			mRentaza.Position=new Vector3(0.5f,0.5f,0);
			mRentaza.Width=0.4f;
			// Height is 35% of the width, so 0.14 for this 0.4 width. Both title tiles come from
			// the 2x8 grid of the same texture, rows 2 and 3.
			mRentaza.Height=mRentaza.Width*0.35f;
			mRentaza.TilesX=2;
			mRentaza.TilesY=8;
			mRentaza.ActiveTileX=0;
			mRentaza.ActiveTileY=2;
			
			mRentaza.Start=1;
			mRentaza.End=5000000;
			mRentaza.FadeTime=2;
			mRentaza.EnableFade=true;
			
			mPresents=new Object2D(0.4f,0.1f,0,mTitleTexture);
			mPresents.Position=new Vector3(0.5f,0.4f,0);
			mPresents.Width=0.45f;
			mPresents.Height=mPresents.Width*0.35f;
			mPresents.TilesX=2;
			mPresents.TilesY=8;
			mPresents.ActiveTileX=0;
			mPresents.ActiveTileY=3;
			
			// Start values chain one unit apart, so the three tiles start at 1, 2 and 3.
			mPresents.Start=mRentaza.Start+1;
			mPresents.End=5000000;
			mPresents.FadeTime=2;
			mPresents.EnableFade=true;
			
			mHIFI=new Object2D(0.4f,0.1f,0,mTitleTexture);
			mHIFI.Position=mHIFIStart;
			
			mHIFI.Width=0.1f;
			mHIFI.Height=mHIFI.Width*mRatio; 
			mHIFI.TilesX=4;
			mHIFI.TilesY=4;
			mHIFI.ActiveTileX=2;
			mHIFI.ActiveTileY=1;
			
			mHIFI.Start=mPresents.Start+1;
			mHIFI.End=5000000;
			mHIFI.FadeTime=4;
			mHIFI.EnableFade=true;
			mCloseButton=new MenuButton2D(0.5f,0.5f,0,mTitleTexture);
			mCloseButton.Position=new Vector3(0.5f,0.5f,0);
			mCloseButton.DiffuseColor=Color.white;
			mCloseButton.TilesX=1;
			mCloseButton.TilesY=1;
			mCloseButton.ActiveTileX=0;
			mCloseButton.ActiveTileY=0;
			mCloseButton.Clicked+=new EventHandler(mCloseButton_Clicked);
			mScreenObjects.Add(mCloseButton);
			ConnectButtons();
		}
		
		private void ConnectButtons()
		{
			// With a gamepad, the only interactive object holds the selection from the start.
			if(InputSimplifier.Instance.IsGamePadSupported)
				mSelectedObject=mCloseButton;
		}
		
		void mCloseButton_Clicked(object sender, EventArgs e)
		{
			// The handler is attached only when the button is clicked, so the screen reacts only
			// to the transition it started. It is removed first so a second press before the
			// fade ends does not attach it twice.
			InputSimplifier.Instance.TransitionStateChanged-=new EventHandler<TransitionStateChangedEventArgs>(TransitionToMainMenuHandler);
			InputSimplifier.Instance.TransitionStateChanged+=new EventHandler<TransitionStateChangedEventArgs>(TransitionToMainMenuHandler);
			InputSimplifier.Instance.MakeTransition(1);
		}
		//黒くなるアニメーション終わった時にMenuScreensの方に飛ばされるようにします。
		void TransitionToMainMenuHandler(object sender, TransitionStateChangedEventArgs e)
		{
			if(e.NewState==TransitionState.Black)
			{
				Game1.Instance.ShowMainMenu();
				InputSimplifier.Instance.TransitionStateChanged-=new EventHandler<TransitionStateChangedEventArgs>(TransitionToMainMenuHandler);
			}
		}

		private float mTextSize=1.75f;

		public override void Update (float msec)
		{
			mMSec+=msec;
			
			mRentaza.MSec=mMSec;
			mPresents.MSec=mMSec;
			mHIFI.MSec=mMSec;
			// The slide waits until the tile's FadeTime has passed. With Start 3 and FadeTime 4, f
			// is 0 at clock 7 and reaches 1 at about 8.33 (1/0.75 later), moving y from 0.2 to
			// 0.225.
			if(mMSec>mHIFI.Start)
			{
				// Lerp from mHIFIStart to mHIFITarget
				float f=(mMSec-(mHIFI.Start+mHIFI.FadeTime))*0.75f;
				// Capping at 1 holds the target once the slide ends. Negative f before clock 7 is
				// clamped to 0 by Vector3.Lerp, so the tile stays at its start position.
				if(f>1)
					f=1;
				mHIFI.Position=Vector3.Lerp(mHIFIStart,mHIFITarget,f);
			
			}
			
			// Every screen object gets the same clock value as the tiles.
			foreach(MenuButton2D so in mScreenObjects)
			{
				so.MSec=mMSec;
			}
		}
		
		public override void Draw ()
		{
			Rect r1 = new Rect (0, 0, Screen.width, Screen.height);
			// A texture-coordinate rect 72 units wide stretched over the whole screen; how the 72
			// horizontal spans of the gradient appear depends on the texture's wrap mode.
			Rect r1TexCoord = new Rect (0, 0, 72, 1);
			GUI.color=Color.white;
			
			// Draw the texture within a rectangle that is cropped using Texture Coordinates
			GUI.DrawTextureWithTexCoords (r1, mGradientTexture, r1TexCoord, true);
			
			
			mRentaza.Draw();
			mPresents.Draw();
			mHIFI.Draw();
			
			string s="PRESS BUTTON TO PLAY";
			// Blinks the prompt: it is drawn while the fractional part of the clock is below 0.5,
			// e.g. at 3.2 but not at 3.7.
			if(mMSec%1.0f<0.5f)
				InputSimplifier.DrawStringInternal(s,new Vector3(0.5f,0.9f,0),1,1,InputSimplifier.Instance.MainStyle,Color.white);
		}
		
		internal override void Back ()
		{
			// Back takes the same path as a click; the handler ignores its arguments, so nulls
			// work.
			mCloseButton_Clicked(null,null);
		}

		private Object2D mRentaza;
		private Object2D mPresents;
		private Object2D mHIFI;
		private MenuButton2D mCloseButton;
		private Vector3 mHIFIStart;
		private Vector3 mHIFITarget;
		
		private bool mGUIActive=false;
		private float mRatio;
		
		private Texture2D mTitleTexture;
		private Texture2D mGradientTexture;
		
		protected Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture[] mVPC=new Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture[4]; 
	}
}
