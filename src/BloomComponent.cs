/*
 * Adds a bloom glow to a camera image in OnRenderImage. The frame is first copied unchanged to the
 * destination. It is then downsampled to a half-size texture and thresholded into a quarter-size
 * texture by subtracting BloomThreshold. FourTapCone blurs it BlurPasses times while two
 * quarter-size textures swap roles, and the result is screen-blended over the destination. Both
 * materials are built on first use from inline shader text unless the public fields already hold
 * one. Start turns the component off when the blur shader is unsupported.
 */
using UnityEngine;
using System.Collections;
[ExecuteInEditMode()]
public class BloomComponent : MonoBehaviour {
	
	public Material m_BloomMaterial;
	public Material drawMaterial;
	/// <summary>
	/// Pass 0 subtracts the destination from the source, pass 1 adds them, and pass 2 computes
	/// source + destination × (1 − source); OnRenderImage uses passes 0 and 2.
	/// </summary>
	protected Material bloomMaterial  {
		get {
			if(!m_BloomMaterial) {
                m_BloomMaterial = new Material(
					"Shader \"Bloom/BloomComponent\" {   Properties { _MainTex (\"Texture to blend\", 2D) = \"black\" {} }   SubShader { Tags { \"Queue\" = \"Transparent\" }\t        Pass {               Blend One One\t\t        BlendOp Sub               ZTest Always Cull Off ZWrite Off Fog { Mode Off }               SetTexture [_MainTex] { combine texture } }           Pass {               Blend One One               ZTest Always Cull Off ZWrite Off Fog { Mode Off }               SetTexture [_MainTex] { combine texture } }           Pass {               Blend One OneMinusSrcColor, One OneMinusSrcColor               ZTest Always Cull Off ZWrite Off Fog { Mode Off }               SetTexture [_MainTex] { combine texture } }}}");
			}
			return m_BloomMaterial;
		}
	}
	
	public float BloomThreshold = 0.5f;

	public float BloomIntensity = 1.25f;

	public int BlurPasses = 2;
	
	public Material m_BlurMaterial;

	public int renderWidth = 512;
	public int renderHeight = 512;

	/// <summary>
	/// The single pass sums four samples of __RenderTex, each scaled by the alpha of __TintColor,
	/// so an alpha of 0.25 averages them.
	/// </summary>
	protected Material blurMaterial {
		get {
			if( !m_BlurMaterial ) {
                m_BlurMaterial = new Material(
					"Shader \"Bloom/AdditiveBluringConeTap\" {\n" +
					"   SubShader { Pass {\n" +
					"       ZTest Always Cull Off ZWrite Off\n" +
					"       SetTexture [__RenderTex] { constantColor [__TintColor] \n" +
					"                                   combine texture * constant alpha }\n" +
					"       SetTexture [__RenderTex] { constantColor [__TintColor] \n" +
					"                                   combine texture * constant + previous }\n" +
					"       SetTexture [__RenderTex] { constantColor [__TintColor] \n" +
					"                                   combine texture * constant + previous }\n" +
					"       SetTexture [__RenderTex] { constantColor [__TintColor] \n" +
					"                                   combine texture * constant + previous }\n" +
					"   }}\n" +
					"}");
			}
			return m_BlurMaterial;
		}
	}


	protected void Start() {
		if (!blurMaterial.shader.isSupported) {
			enabled = false;
		}
	}
	
	/// <summary>
	/// Draws one quad over destRect into dest, sampling source at four points offset diagonally by
	/// hAdd and vAdd around each corner of sourceRect; both rects are in the 0..1 space that
	/// GL.LoadOrtho sets up.
	/// </summary>
	public void FourTapCone (RenderTexture source, Rect sourceRect, RenderTexture dest, Rect destRect, int iteration, Color tintColor)
	{
		RenderTexture.active = dest;
		
		blurMaterial.SetTexture ("__RenderTex", source);
		blurMaterial.SetColor ("__TintColor", tintColor);

		// The offset grows with iteration, widening the blur each pass: on a 128-pixel source,
		// iteration 0 gives 0.5/128 and iteration 1 gives 1.5/128.
		float hAdd = (0.5f + iteration) / source.width;
		float vAdd = (0.5f + iteration) / source.height;
		
		GL.PushMatrix ();
		
		GL.LoadOrtho ();
		
		blurMaterial.SetPass (0);
		
		GL.Begin (GL.QUADS);
		
		GL.MultiTexCoord2 (0, sourceRect.xMin - hAdd, sourceRect.yMin - vAdd);
		GL.MultiTexCoord2 (1, sourceRect.xMin + hAdd, sourceRect.yMin - vAdd);
		GL.MultiTexCoord2 (2, sourceRect.xMin + hAdd, sourceRect.yMin + vAdd);
		GL.MultiTexCoord2 (3, sourceRect.xMin - hAdd, sourceRect.yMin + vAdd);

        GL.Vertex3(destRect.xMin, destRect.yMin, 0.1f);
		
		GL.MultiTexCoord2 (0, sourceRect.xMax - hAdd, sourceRect.yMin - vAdd);
		GL.MultiTexCoord2 (1, sourceRect.xMax + hAdd, sourceRect.yMin - vAdd);
		GL.MultiTexCoord2 (2, sourceRect.xMax + hAdd, sourceRect.yMin + vAdd);
		GL.MultiTexCoord2 (3, sourceRect.xMax - hAdd, sourceRect.yMin + vAdd);

        GL.Vertex3(destRect.xMax, destRect.yMin, 0.1f);
		
		GL.MultiTexCoord2 (0, sourceRect.xMax - hAdd, sourceRect.yMax - vAdd);
		GL.MultiTexCoord2 (1, sourceRect.xMax + hAdd, sourceRect.yMax - vAdd);
		GL.MultiTexCoord2 (2, sourceRect.xMax + hAdd, sourceRect.yMax + vAdd);
		GL.MultiTexCoord2 (3, sourceRect.xMax - hAdd, sourceRect.yMax + vAdd);

        GL.Vertex3(destRect.xMax, destRect.yMax, 0.1f);

		GL.MultiTexCoord2 (0, sourceRect.xMin - hAdd, sourceRect.yMax - vAdd);
		GL.MultiTexCoord2 (1, sourceRect.xMin + hAdd, sourceRect.yMax - vAdd);
		GL.MultiTexCoord2 (2, sourceRect.xMin + hAdd, sourceRect.yMax + vAdd);
		GL.MultiTexCoord2 (3, sourceRect.xMin - hAdd, sourceRect.yMax + vAdd);

        GL.Vertex3(destRect.xMin, destRect.yMax, 0.1f);
	
		GL.End ();
		GL.PopMatrix ();
	}
	

	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		for(int i=0; i<1; i++) {

			RenderTexture firstTexture = RenderTexture.GetTemporary(renderWidth/2,renderHeight/2, 0);
			RenderTexture curTexture = RenderTexture.GetTemporary(renderWidth/4,renderHeight/4, 0);
			RenderTexture newTexture = RenderTexture.GetTemporary(renderWidth/4,renderHeight/4, 0);

			// The destination gets the plain frame first so the last blit can blend the bloom on
			// top of it.
			Graphics.Blit (source, destination);
			Graphics.Blit (source, firstTexture);
			
			Graphics.SetRenderTarget(curTexture);
			// Clearing to the threshold gray and then drawing with pass 0 leaves source minus
			// threshold: a 0.8 pixel with threshold 0.5 becomes 0.3, and anything at or below 0.5
			// clamps to black.
			GL.Clear (true,true,new Color(BloomThreshold, BloomThreshold, BloomThreshold));		
			Graphics.Blit (firstTexture, curTexture, bloomMaterial, 0);
			

			for(int j=0; j<BlurPasses; j++) {

				Graphics.SetRenderTarget (newTexture);
				GL.Clear (true,true,Color.black);

				int width = curTexture.width;
				int height = curTexture.height;
				float intensity = 0.25f;
				// The first pass divides by 1 − BloomThreshold to restore the range lost to the
				// subtraction, and the last multiplies by BloomIntensity. With defaults and two
				// passes the weights are 0.5 and 0.3125, and a single pass gets both, 0.625. A
				// threshold of 1 makes the divisor zero.
				if(j == 0) { intensity /= 1 - BloomThreshold; }
				if(j == BlurPasses - 1) { intensity *= BloomIntensity; }
				Color tint = new Color(0, 0, 0, intensity);
			
				FourTapCone (curTexture,
				   new Rect(0.0f,0.0f,1.0f,1.0f), newTexture,
				   new Rect(0.0f,0.0f,1.0f,1.0f), j, new Color(0, 0, 0, intensity));
				
				// After the swap curTexture holds the latest result; with BlurPasses at 0 it still
				// holds the thresholded image.
				Swap<RenderTexture>(ref curTexture, ref newTexture);
			}
			
			// Pass 2 screen-blends the glow: a destination value of 0.6 under a bloom of 0.5
			// becomes 0.5 + 0.6 × 0.5 = 0.8.
			Graphics.Blit (curTexture, destination, bloomMaterial, 2);

			// The swaps only exchange the two names, so these calls still release each temporary
			// once.
			RenderTexture.ReleaseTemporary (firstTexture);
			RenderTexture.ReleaseTemporary (curTexture);
			RenderTexture.ReleaseTemporary (newTexture);
		}
	}

	static void Swap<T>(ref T a, ref T b) { T i = a; a = b; b = i; }
}
