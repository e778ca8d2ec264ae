/*
 * Draws a MenuButton2D with a text label: first the inherited background, unless ShowBackground is
 * off, then the text at the button's position in its own colour and size. The text alpha comes
 * from the button alpha, halved when disabled. When fading is enabled it comes instead from the
 * Start, End and FadeTime window, driven by MSec.
 */
using UnityEngine;

using ScreenSystem;

using SollaRio;

namespace Discovery
{
	public class TextButton2D:MenuButton2D
	{
		public TextButton2D(float width, float height,float depth, Texture guiTexture):
			base(width,height,depth,guiTexture)
		{
			mShowBackground=true;
			mText=string.Empty;
			TilesX=1;
			TilesY=8;
			mSize=1;
			// Defaults are size 1, alignment 1 and a brown text colour; callers such as the
			// keyboard override tiles and colour after construction.
			mAllign=1;
			mColor=new Color(100.0f/255.0f,
				60.0f/255.0f,
				40.0f/255.0f);
		}
	
		
		string mText;
		float mSize;
		int mAllign;
		Color mColor;
		protected Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture[] mVPC2=new Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture[5];
		object textlock=new object();
		public string Text
		{
			get
			{
				lock(textlock)
				{
					return mText;
				}
			}
			set
			{
				lock(textlock)
				{
					mText=value;
				}
			}
		}
		public float Size
		{
			get 
			{
				return mSize;
			}
			set
			{
				mSize=value;

			}
		}
		public int Allign
		{
			get
			{
				return mAllign;
			}
			set
			{
				mAllign=value;
			}
		}
		public Color Color
		{
			get
			{
				return mColor;
			}
			set
			{
				mColor=value;
			}
		}

		bool mShowBackground;
		public bool ShowBackground
		{
			get{ return mShowBackground;}
			set{ mShowBackground=value;}
		}
		public override void Draw ()
		{
			if(!mVisible)
				return;
			if(mShowBackground)
				base.Draw ();
			// Alpha is saved here and restored at the end, so the halving for a disabled button
			// never compounds across frames.
			float alpha=Alpha;

			if(!mEnabled)
				Alpha=0.5f*alpha;
			else
				Alpha=alpha;
			float textAlpha=Alpha;
			// With fading on, the button alpha is ignored for the text. It is 0 outside (Start,
			// End), ramps up over the first FadeTime and down over the last, e.g. Start 1 and
			// FadeTime 2 give 0.5 at MSec 2.
			if(EnableFade)
			{
				textAlpha=0;
				if(MSec>Start && MSec<End)
				{
					textAlpha=1;
					if(MSec>End-FadeTime && MSec< End)
					{
						textAlpha=(End-MSec)/FadeTime;
					}
					if(MSec>Start && MSec<Start+FadeTime)
					{
						textAlpha=(MSec-Start)/FadeTime;
					}
				}
			}	
			Color mTextColor=mColor;
			mTextColor.a*=textAlpha;
			
			// The y position is flipped with 1 - y before the string is drawn.
			InputSimplifier.DrawStringInternal (mText, new Vector3(Position.x, 1-Position.y,0), mAllign, mSize, InputSimplifier.Instance.MainStyle, mTextColor);
			Alpha=alpha;
		}
	}
}
