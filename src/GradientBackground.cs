/*
 * Draws a vertical sky gradient on a plane that hangs off the camera, and keeps its colours and
 * placement current. Start builds a mesh of three colour bands, a vertex-colour material and a
 * child GradientPlane object. Update takes the four colours from Game1.Instance.Sky when that
 * exists, otherwise it keeps the inspector values. It writes them into the mesh and places and
 * scales the plane from the camera's field of view, far clip plane and viewAngle, which
 * NWPlayerController sets from the view direction.
 */
using System.Collections;
using System.Collections.Generic;
using Discovery.Screens;
using SollaRio;

using UnityEngine;

public class GradientBackground : MonoBehaviour {

	public Mesh mesh;

	GameObject gradientPlane;

	public float viewAngle;

	public Color mColorUpperSky = Color.black;
	public Color mColorLowerSky = Color.blue;
    public Color mColorAtmosphere = Color.white;
    public Color mColorLight = Color.white;

	// Use this for initialization
	IEnumerator Start () {
		if(!enabled)
			yield return null;

		mesh = new Mesh();

		float xDim = 2.0f;
		// The vertex pairs sit at heights 2.5, 1, 0 and -2.5 and form three bands. Both vertices
		// in a pair share one colour, so the colours blend vertically between pairs.
		mesh.vertices = new Vector3[8] { new Vector3(-xDim,  2.5f, 1), 
												  new Vector3( xDim,  2.5f, 1), 
													
												  new Vector3(-xDim,  1, 1),
												  new Vector3( xDim,  1, 1),
												  
												  new Vector3(-xDim,  0, 1), 
												  new Vector3( xDim,  0, 1), 
												 
												  new Vector3(-xDim,  -2.5f, 1), 
												  new Vector3( xDim,  -2.5f, 1)};

		// Colour order from top to bottom: upper sky, lower sky, atmosphere, light.
		mesh.colors = new Color[8] { mColorUpperSky, mColorUpperSky, mColorLowerSky, mColorLowerSky, mColorAtmosphere, mColorAtmosphere, mColorLight, mColorLight };
		// Two triangles per band, six in all.
		mesh.triangles = new int[6 * 3] { 0, 1, 2, 1, 3, 2, 2, 3, 4, 3, 5, 4, 4, 5, 6, 5, 7, 6 };

		Material mat = new Material("Shader \"Vertex Color Only\"{Subshader{BindChannels{Bind \"vertex\", vertex Bind \"color\", color}Pass{ZTest Always Cull Off ZWrite Off Fog { Mode Off }}}}");
		// The low render queue draws the plane early. With ZWrite off, later geometry draws over
		// it.
		mat.renderQueue=1;

		gradientPlane = new GameObject("GradientPlane", typeof(MeshFilter), typeof(MeshRenderer));
		((MeshFilter)gradientPlane.GetComponent(typeof(MeshFilter))).mesh = mesh;
		gradientPlane.renderer.material = mat;

		gradientPlane.transform.parent = transform;
		// 90% of the far clip distance keeps the plane inside the view frustum.
		gradientPlane.transform.localPosition = new Vector3(0, 0, camera.farClipPlane*0.9f);
		gradientPlane.transform.localScale = new Vector3(100, 100, 100);

	}



	// Update is called once per frame
	void Update () {
		if (Game1.Instance != null && Game1.Instance.Sky != null)
		{
			mColorUpperSky = Game1.Instance.Sky.mColorUpperSky;
			mColorLowerSky = Game1.Instance.Sky.mColorLowerSky;
			mColorAtmosphere = Game1.Instance.Sky.mColorAtmosphere;
			mColorLight = Game1.Instance.Sky.mColorLight;
			RenderSettings.fogColor = Game1.Instance.Sky.mColorAtmosphere;
		}


		// update with scriot
		Color[] cols = mesh.colors;
		cols[0] = cols[1] = mColorUpperSky;
		cols[2] = cols[3] = mColorLowerSky;
		cols[4] = cols[5] = mColorAtmosphere;
		cols[6] = cols[7] = mColorLight;
		mesh.colors = cols;

		// find dimensions
		float viewSpaceWidth = Mathf.Tan((camera.fieldOfView) * Mathf.PI/ 180.0f) * camera.farClipPlane * 0.5f;

		// If the field is unset, the child made in Start is found by name.
		if (!gradientPlane)
		{
			gradientPlane = transform.FindChild("GradientPlane").gameObject;
		}

		// The plane moves down as viewAngle rises. For example, viewAngle 0.5 with far 1000 puts
		// it at y = -500.
		gradientPlane.transform.localPosition = new Vector3(0, -viewAngle * camera.farClipPlane, camera.farClipPlane * 0.9f);
		gradientPlane.transform.localScale = new Vector3(viewSpaceWidth, viewSpaceWidth, 1);
	

	}
}
