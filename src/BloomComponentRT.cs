/*
 * Gives its camera a 1280×800 point-filtered render texture as its target and, after each render,
 * adds bloom to that texture in place. The bloom steps are those of BloomComponent: a half-size
 * copy, a threshold subtraction into a quarter-size texture, BlurPasses cone blurs, then a screen
 * blend. The result is written back into the camera's own texture rather than into a separate
 * destination. OnEnable and Start create the texture and OnDisable detaches and destroys it.
 * mApplyBloom switches the per-frame bloom off without touching the texture.
 */
using UnityEngine;
using System.Collections;
[ExecuteInEditMode()]
public class BloomComponentRT : MonoBehaviour {
	
	public Material m_BloomMaterial;
	/// <summary>
	/// Same three passes: subtract, add, and source + destination × (1 − source).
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

    /// <summary>
    /// Owned by this component: created in Start2, destroyed in OnDisable, and drawn into in place
    /// by ApplyBloom.
    /// </summary>
    internal RenderTexture mGameRT;

	public int renderWidth = 512;
	public int renderHeight = 512;

	public bool mApplyBloom = true;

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

	//Do bloom setup on the camera, mostly creating a RenderTexture for camera output
	void Start2 () {
		int width = 1280, height = 800;
		// The null check keeps Start, which runs after OnEnable, from making a second texture;
		// that call only reassigns the camera target.
		if (!mGameRT) {
            mGameRT = new RenderTexture(width, height, 24);
            mGameRT.filterMode = FilterMode.Point;
            mGameRT.hideFlags = HideFlags.DontSave; // don't save this to the scene
        }
        camera.targetTexture = mGameRT;
    }

    // Start runs only once, so a re-enable makes again what OnDisable released.
    void OnEnable() {
        Start2();
    }

    void OnDisable() {
        // The camera is detached first so it no longer renders into the texture destroyed on the
        // next line.
        camera.targetTexture = null;
        if (mGameRT) { DestroyImmediate(mGameRT); mGameRT = null; }
    }

	protected void Start() {
		if (!blurMaterial.shader.isSupported) {
			enabled = false;
		}
		Start2();
	}
	
	public void FourTapCone (RenderTexture source, Rect sourceRect, RenderTexture dest, Rect destRect, int iteration, Color tintColor)
	{
		RenderTexture.active = dest;
		
		blurMaterial.SetTexture ("__RenderTex", source);
		blurMaterial.SetColor ("__TintColor", tintColor);

		// The offsets widen by one texel per iteration: 0.5 and then 1.5 texels of the source.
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

	/// <summary>
	/// Reads source and writes the blended bloom back into it, so source must be a render texture
	/// that can be both sampled and rendered to. The intermediate sizes come from renderWidth and
	/// renderHeight, not from the size of source.
	/// </summary>
	public void ApplyBloom(RenderTexture source)
	{
		RenderTexture firstTexture = RenderTexture.GetTemporary(renderWidth/2, renderHeight/2, 0);
		RenderTexture curTexture = RenderTexture.GetTemporary(renderWidth/4, renderHeight/4, 0);
		RenderTexture newTexture = RenderTexture.GetTemporary(renderWidth/4, renderHeight/4, 0);
		
		// DiscardContents marks the old contents of a reused temporary as not needed before it is
		// overwritten.
		firstTexture.DiscardContents();
		Graphics.Blit (source, firstTexture);
		
		curTexture.DiscardContents();
		Graphics.SetRenderTarget(curTexture);
		GL.Clear (true,true,new Color(BloomThreshold, BloomThreshold, BloomThreshold));		
		// This overload has no destination and draws into the active target, which is curTexture
		// from the SetRenderTarget call above, so the two calls must stay in this order.
		Graphics.Blit (firstTexture, bloomMaterial, 0);
		
		for(int j=0; j<BlurPasses; j++) {

			Graphics.SetRenderTarget (newTexture);
			GL.Clear (true,true,Color.black);			

			int width = curTexture.width;
			int height = curTexture.height;
			float intensity = 0.25f;
			// Weights as in the blur: 0.25 per tap, divided by 1 − BloomThreshold on the first
			// pass (0.5 at the default) and multiplied by BloomIntensity on the last (0.3125 with
			// two passes).
			if(j == 0) { intensity /= 1 - BloomThreshold; }
			if(j == BlurPasses - 1) { intensity *= BloomIntensity; }
			Color tint = new Color(0, 0, 0, intensity);
			
			FourTapCone (curTexture,
			   new Rect(0.0f,0.0f,1.0f,1.0f), newTexture,
			   new Rect(0.0f,0.0f,1.0f,1.0f), j, new Color(0, 0, 0, intensity));
			
			Swap<RenderTexture>(ref curTexture, ref newTexture);
		}
		
		// The screen blend draws onto source itself, so the bloom stays in mGameRT for whatever
		// later reads that texture.
		Graphics.Blit (curTexture, source, bloomMaterial, 2);

		RenderTexture.ReleaseTemporary (firstTexture);
		RenderTexture.ReleaseTemporary (curTexture);
		RenderTexture.ReleaseTemporary (newTexture);
	}

	/// <summary>
	/// Runs after the camera has rendered into mGameRT, so the bloom works on the finished frame.
	/// </summary>
	private void OnPostRender() {
		if(mApplyBloom) {
			ApplyBloom(mGameRT);
		}
	}

	static void Swap<T>(ref T a, ref T b) { T i = a; a = b; b = i; }
}
