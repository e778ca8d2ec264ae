/*
 * Presents an on-screen keyboard that edits a string of at most MaxLength characters, shown above
 * a grid of 37 keys plus DEL, ENTER and SPACE. The constructor creates the special buttons before
 * CreateKeyButtons runs, because that method wires grid navigation links to DEL and ENTER. It also
 * sets the anchor from which those buttons are then placed. Show pushes the screen through
 * InputSimplifier; ENTER pops it and raises Closed, after which a caller can read Input. The key,
 * space and delete handlers all edit the single mInput string that Draw renders.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using ScreenSystem;
using SollaRio;

namespace Discovery.Screens
{
	public class VirtualKeyboard:BaseScreen
	{
		public VirtualKeyboard(Texture guiTex)
		{
			guiTexture=guiTex;
			// Field initializers run before this body, so mTextSize is 1.25 scaled once by
			// mSafeRatioY, and keyButtonsSize becomes 0.04 * 0.95 = 0.038.
			mTextSize*=mSafeRatioY;
			keyButtonsSize=mButtonSize*0.95f;
			mRatio=(float)Screen.width/(float)Screen.height;
			mButtons = new List<TextButton2D>();
			mScreenObjects=new List<ScreenObject2D>();
			mBackground=new Object2D(0.50f,0.50f, 0,guiTex); //幅
			mBackground.Position=new Vector3(0.5f,0.35f,0);
			mBackground.Height=0.4f;
			mBackground.Height=0.35f;
			mBackground.DiffuseColor=ColorExt.BurlyWood;
			mBackground.TilesX=2;
			mBackground.TilesY=2;
			mBackground.ActiveTileX=1;
			mBackground.ActiveTileY=0;

			mInputShowButton=new Object2D(0.5f, 0.125f, 0,guiTex);
			// The input panel is offset 0.475 in y from the background centre, giving y 0.825.
			mInputShowButton.Position=mBackground.Position+new Vector3(0,0.475f,0); 
			mInputShowButton.DiffuseColor=ColorExt.Bisque;
			mInputShowButton.TilesX=2;
			mInputShowButton.TilesY=2;
			mInputShowButton.ActiveTileX=1;
			mInputShowButton.ActiveTileY=0;
			
			mCloseButton=new MenuButton2D(0.05f, 0.05f, 0, guiTex);
			mCloseButton.Position=new Vector3(0.9f,0.05f,0);
			mCloseButton.DiffuseColor=Color.red;
			// Multiplying by the aspect ratio makes the close button square in pixels.
			mCloseButton.Height=mCloseButton.Width*mRatio;
			mCloseButton.TilesX=2;
			mCloseButton.TilesY=2;
			mCloseButton.ActiveTileX=1;
			mCloseButton.ActiveTileY=0;
			mCloseButton.Clicked+=new EventHandler(mCloseButton_Clicked);
			
			mDeleteButton=new TextButton2D(0.05f, 0.05f, 0, guiTex);
			mEnterButton=new TextButton2D(0.05f, 0.05f, 0, guiTex);
			mSpaceBar=new TextButton2D(0.05f, 0.05f, 0, guiTex);
			CreateKeyButtons();
			
			// The anchor lies at the first key row's y and the grid's centre x. Subtracting 0.398,
			// about three row pitches of 3.5 * 0.038 = 0.133, puts DEL level with the fourth row,
			// beside its first key; ENTER mirrors it at +0.360.
			mDeleteButton.Position=mKeyLayoutAnchor+new Vector3(-0.360f,-0.398f,0);
			// Special keys are 1.5 key widths wide, and their height uses the aspect ratio like
			// the letter keys.
			mDeleteButton.Width=keyButtonsSize*1.5f;
			mDeleteButton.Height=keyButtonsSize*mRatio;
			mDeleteButton.DiffuseColor=new Color(255/255.0f,184/255.0f,135/255.0f);
			mDeleteButton.Text="DEL";
			mDeleteButton.Color=Color.white;
			mDeleteButton.TilesX=2;
			mDeleteButton.TilesY=2;
			mDeleteButton.ActiveTileX=1;
			mDeleteButton.ActiveTileY=0;
			mDeleteButton.Clicked+=new EventHandler(mDeleteButton_Clicked);
			mScreenObjects.Add(mDeleteButton);
			
			mEnterButton.Position=mKeyLayoutAnchor+new Vector3(0.360f,-0.398f,0);
			mEnterButton.Width=keyButtonsSize*1.5f;
			mEnterButton.Height=keyButtonsSize*mRatio;
			mEnterButton.DiffuseColor=new Color(184/255.0f,222/255.0f,135/255.0f);
			mEnterButton.Text="ENTER";
			mEnterButton.Color=Color.white;
			
			mEnterButton.TilesX=2;
			mEnterButton.TilesY=2;
			mEnterButton.ActiveTileX=1;
			mEnterButton.ActiveTileY=0;
			mEnterButton.Clicked+=new EventHandler(mEnterButton_Clicked);
			mScreenObjects.Add(mEnterButton);
			
			// One key row below the last one, clear of the keys.
			mSpaceBar.Position=mKeyLayoutAnchor+new Vector3(0,-0.532f,0);
			// Eight key widths, 0.304 with the default key size.
			mSpaceBar.Width=keyButtonsSize*8;
			mSpaceBar.Height=keyButtonsSize*mRatio;
			mSpaceBar.DiffuseColor=ColorExt.BurlyWood;
			mSpaceBar.Text="SPACE";
			mSpaceBar.Color=Color.white;
			
			mSpaceBar.TilesX=2;
			mSpaceBar.TilesY=2;
			mSpaceBar.ActiveTileX=1;
			mSpaceBar.ActiveTileY=0;

			mSpaceBar.Clicked+=new EventHandler(mSpaceBar_Clicked);
			mScreenObjects.Add(mSpaceBar);
			ConnectButtons();
			
			// Runs last so the safe-area pass sees every object, including the background and
			// input panel handled by the override below.
			RepositionScreenObjectsSafe(true);
		}

		public event EventHandler Closed;
		protected virtual void RaiseClosed(System.EventArgs e) {
			if (Closed != null)
				Closed(this, e);
		}
		string mInput=string.Empty;
		public string Input
		{
			get{ return mInput;}
			set{ mInput=value;}
		}
		int mMaxLength=10;
		public int MaxLength
		{
			get{return mMaxLength;}
			set{mMaxLength=value;}
		}
		float mButtonSize=0.04f;
		
		Vector3 mKeyLayoutAnchor=Vector3.zero;
		
		float mTextSize=1.25f;
		
		bool mIsNumeric;
		/// <summary>
		/// CreateKeyButtons adds buttons in the order of its key string, so indices 0 to 9 are the
		/// digits. Numeric mode halves the alpha of, and disables, only the letters and underscore
		/// from index 10 on. SPACE, DEL and ENTER are not affected.
		/// </summary>
		public bool IsNumeric
		{
			get{ return mIsNumeric;}
			set{
				mIsNumeric=value;
				for(int i=10; i<mButtons.Count; i++)
				{
					TextButton2D tb=mButtons[i];
					tb.Alpha=mIsNumeric?0.5f:1;
					tb.Enabled=!mIsNumeric;
				}
			}
		}
		void ConnectButtons()
		{
			if(InputSimplifier.Instance.IsGamePadSupported)
				mSelectedObject=mEnterButton;
		}
		internal override void RepositionScreenObjectsSafe (bool resize)
		{
			// The background and input panel are never added to mScreenObjects, so they are
			// repositioned here in addition to the base pass.
			base.RepositionScreenObjectsSafe(resize);
			RepositionScreenObjectSafe(mBackground,true);
			RepositionScreenObjectSafe(mInputShowButton,true);
		}

		void mSpaceBar_Clicked(object sender, EventArgs e)
		{
			// Same limit as the letter keys: with MaxLength 10, a space is refused once 10
			// characters are typed.
			if(mInput.Length<mMaxLength)
			{
				mInput+=" ";
			}
		}
		
		void mEnterButton_Clicked (object sender, EventArgs e)
		{
			// Pops this screen before raising Closed, so listeners run after it has left
			// InputSimplifier; the event args are null.
			InputSimplifier.Instance.PopCurrent();
			RaiseClosed(null);
		}
		
		void mDeleteButton_Clicked (object sender, EventArgs e)
		{
			// Drops the last character, so "AB" becomes "A"; an empty string stays empty.
			if(mInput.Length>0)
			{
				mInput=mInput.Substring(0,mInput.Length-1);
			}
		}
		
		public void Show()
		{
			InputSimplifier.Instance.PushScreen(this);
		}
		
		void mCloseButton_Clicked (object sender, EventArgs e)
		{
			// Resets the background to height 0.4 with a grey tint, then rebuilds the keys, whose
			// positions derive from mBackground.Position.
			mBackground.Position=new Vector3(0.5f,0.35f,0);
			mBackground.Height=0.4f;
			mBackground.DiffuseColor=Color.grey;
			mBackground.TilesX=2;
			mBackground.TilesY=2;
			mBackground.ActiveTileX=1;
			mBackground.ActiveTileY=0;
			CreateKeyButtons();
		}
		private void CreateKeyButtons()
		{
			// Earlier keys are removed from mScreenObjects and disposed first, so repeated calls
			// leave no duplicates; on the first call the list is empty.
			foreach(var keyButton in mButtons)
			{
				mScreenObjects.Remove(keyButton);
				keyButton.Dispose();
			}
			// The 37 characters fill rows of 10, 10, 10 and 7 in order. The fifth size entry is
			// never read, because ySize is 4.
			string letterKeys="1234567890QWERTYUIOPASDFGHJKL_ZXCVBNM";

			char[] letters=letterKeys.ToCharArray();
			mButtons.Clear();

			// 3x10, 再下段は配置を変える
			int ySize=4;
			int[] xActualSizes=new int[]{10,10,10,7,0};

			float keyTextSize=2;
			
			Vector3 keyBase=mBackground.Position+new Vector3(0,-0.0f,0);

			// Row y sits at (y - 1.5) * -3.5 key widths from keyBase, so this anchor takes row 0's
			// y offset: 1.5 * 3.5 * 0.038 = 0.1995 with the default size.
			mKeyLayoutAnchor=keyBase+new Vector3(0,-(ySize-1)/2.0f*(-keyButtonsSize*3.5f),0);
			int counter=0;
			int keyCount=letterKeys.Length;
			
			
			TextButton2D[][] tBs =new TextButton2D[ySize][];
			for(int y=0; y<ySize; y++)
			{
				int xActualSize=xActualSizes[y];
				tBs[y]=new TextButton2D[xActualSize];
				for(int x=0; x<xActualSize; x++)
				{
			
					TextButton2D keyBut=new TextButton2D( keyButtonsSize,keyButtonsSize, 0, guiTexture);
					keyBut.DiffuseColor=ColorExt.SaddleBrown;
					keyBut.Alpha=1;
					keyBut.Text=letters[counter].ToString();
					keyBut.Color=ColorExt.White;
					keyBut.Size=keyTextSize;
					keyBut.TilesX=2;
					keyBut.TilesY=2;
					keyBut.ActiveTileX=1;
					keyBut.ActiveTileY=0;
					keyBut.Height=keyBut.Width*mRatio;
					// Keys are centred on keyBase, with columns 2.2 widths apart and rows 3.5
					// widths apart. In a 10-key row, x offsets run from -4.5 to +4.5 times 2.2 *
					// 0.038, about -0.376 to +0.376.
					Vector3 offset=new Vector3((x-(xActualSize-1)/2.0f)*keyBut.Width*2.2f,
					                           (y-(ySize-1)/2.0f)*(-keyBut.Width*3.5f),0);
					
					keyBut.Position=keyBase+offset;
					keyBut.Clicked+=new EventHandler(keyBut_Clicked);
					mButtons.Add(keyBut);
					mScreenObjects.Add(keyBut);
					counter++;
					tBs[y][x]=keyBut;
					
					// Neighbour indices wrap: the first column's left is the last column, and the
					// last row's down is row 0.
					int left = x == 0 ? xActualSize - 1 :x - 1;
					int right = x == xActualSize-1 ? 0:x + 1;
					int up = y == 0 ? ySize - 1: y - 1;
					int down = y == ySize - 1 ? 0:y + 1;
					
					// In the three full rows, each key links to the previous key, and the row's
					// last key closes the ring back to its first. Each key below row 0 links
					// upward to the same column.
					if(y>=0 && y<3)
					{
						if(x>0)
						{
							keyBut.Left=tBs[y][left];
							tBs[y][left].Right=keyBut;
						}
						if(x==xActualSize-1)
						{
							keyBut.Right=tBs[y][right];
							tBs[y][right].Left=keyBut;
						}
						if(y>0)
						{
							keyBut.Top=tBs[up][x];
							tBs[up][x].Bottom=keyBut;
						}
						if(y==ySize-1)
						{
							keyBut.Bottom=tBs[down][x];
							tBs[down][x].Top=keyBut;
						}
					}
					// True when the 37th key, the end of row 3, is placed. The row-3 links and the
					// DEL and ENTER links are built here, then the method returns.
					if(counter==keyCount)
					{
						// 次は別の並びをする
						for(x=0; x<xActualSize; x++)
						{
							left = x == 0 ? xActualSize - 1 :x - 1;
							right = x == xActualSize-1 ? 0:x + 1;
							up = y == 0 ? ySize - 1: y - 1;
							down = y == ySize - 1 ? 0:y + 1;
							tBs[3][x].Right=tBs[3][right];
							tBs[3][right].Left=tBs[3][x];
							tBs[3][x].Left=tBs[3][left];
							tBs[3][left].Right=tBs[3][x];
							tBs[3][x].Top=tBs[up][x+2];
							tBs[up][x+2].Bottom=tBs[3][x];
							tBs[3][x].Bottom=tBs[down][x+2];
							tBs[down][x+2].Top=tBs[3][x];

						}
						// ENTER replaces the ring link to the right of the last row-3 key and
						// takes column 9 of rows 2 and 0 as its vertical neighbours. DEL does the
						// same on the left with column 0, and also takes column 1 of rows 2 and 0.
						mEnterButton.Left=tBs[3][xActualSize-1];
						tBs[3][xActualSize-1].Right=mEnterButton;
						mEnterButton.Top=tBs[2][9];
						tBs[2][9].Bottom=mEnterButton;
						mEnterButton.Bottom=tBs[0][9];
						tBs[0][9].Top=mEnterButton;
						
						mDeleteButton.Right=tBs[3][0];
						tBs[3][0].Left=mDeleteButton;
						mDeleteButton.Top=tBs[2][0];
						tBs[2][0].Bottom=mDeleteButton;
						tBs[2][1].Bottom=mDeleteButton;
						mDeleteButton.Bottom=tBs[0][0];
						tBs[0][0].Top=mDeleteButton;
						tBs[0][1].Top=mDeleteButton;
						
						// Linking ENTER and DEL to each other closes the horizontal ring of row 3
						// through both special keys.
						mEnterButton.Right=mDeleteButton;
						mDeleteButton.Left=mEnterButton;
						return;
					} 
					
					
				}
			}
	
		}
		private void keyBut_Clicked (object sender, EventArgs e)
		{
			// Keys stop adding at MaxLength. Each key appends its own label, so the underscore key
			// types an underscore.
			if(mInput.Length==mMaxLength)
				return;
			TextButton2D tb=(TextButton2D)sender;
			mInput+=tb.Text;
		}
		
		public override void Update(float msec)
		{
			
		}
		public override void Draw()
		{
			mBackground.Draw();
			mInputShowButton.Draw();
			// Every object this class adds to mScreenObjects is a TextButton2D, which derives from
			// MenuButton2D.
			foreach( MenuButton2D mb in mScreenObjects)
				mb.Draw();
			
			// The selection highlight is drawn after the buttons so it sits on top, and the typed
			// text is drawn last, at y 0.1815 scaled by the safe ratio.
			ShowSelected();
			
			InputSimplifier.DrawStringInternal (mInput, new Vector3(0.5f,0.1815f*mSafeRatioY,0), 1,mTextSize*2*Game1.MainToLargeFontRatio, InputSimplifier.Instance.MainStyle, ColorExt.SaddleBrown);
		}
		Object2D mBackground;
		MenuButton2D mCloseButton;
		float mRatio;
		float keyButtonsSize;
		Object2D mInputShowButton;
		List<TextButton2D> mButtons;
		TextButton2D mDeleteButton, mSpaceBar, mEnterButton;
		
		Microsoft.Xna.Framework.SamplerState mSamplerState;

		UnityEngine.Texture guiTexture;
	}
}
