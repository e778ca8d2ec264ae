/*
 * Works as an image effect that also runs in edit mode, passing each rendered frame through the
 * assigned material's shader into the output.
 */
using UnityEngine;
using Discovery;


[ExecuteInEditMode]
public class BlitTest : MonoBehaviour {

    public Material mat;

    public RenderTexture scene_active;
    public RenderTexture halfSize_active;
    public RenderTexture quarterSize_active;
    public RenderTexture quarterSize2_active;
  

    void Awake () { 

    }


	
	void OnRenderImage (RenderTexture src, RenderTexture dest) {
        Graphics.Blit(src, dest, mat);
	}
}
