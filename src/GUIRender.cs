/*
 * Renders GUI meshes queued by other code in orthographic screen space after the camera renders,
 * and can also blit a bloom render target. Awake publishes this component through the static
 * Instance and builds a diamond-shaped mesh. Callers add (mesh, position, material) triples to
 * mGUIMeshes. OnPostRender draws every queued entry once, then clears the list, so entries have to
 * be queued again each frame.
 */
using System.Collections;
using System.Collections.Generic;
using SollaRio.Container;

using UnityEngine;

public class GUIRender : MonoBehaviour {
	
	public static GUIRender Instance;
	
	public bool showRT;
	public BloomComponentRT bloomRT;

	public Material mat;
	/// <summary>
	/// The material is built from inline shader source on first access and cached in mat. An
	/// inspector-assigned mat is used as it is.
	/// </summary>
	protected Material rtMaterial
	{
		get
		{
			if(mat == null)
			{
				mat = new Material("Shader \"Hidden/RTCopy\" {   Properties { _MainTex (\"Texture to blend\", 2D) = \"blue\" {} }   SubShader {\t        Pass {               ZTest Always Cull Off ZWrite Off Fog { Mode Off }               SetTexture [_MainTex] { combine texture } }}}");
			}
			
			return mat;
		}
	}
	
	public Mesh mesh;

	public bool renderGui = true;
	public bool mirrorZ = true;

	public List<Triple<Mesh, Vector3, Material>> mGUIMeshes = new List<Triple<Mesh, Vector3, Material>>();
	
	void	Awake()
	{
		Instance = this;
		float planeDepth = 1;

		mesh = new Mesh();
		// The four points are the edge midpoints of the unit square at depth planeDepth, so the
		// mesh is a diamond within 0..1.
		mesh.vertices = new Vector3[4] { new Vector3(0, 0.5f, planeDepth), new Vector3(0.5f, 1, planeDepth), new Vector3(1, 0.5f, planeDepth), new Vector3(0.5f, 0, planeDepth) };
		mesh.colors = new Color[4] { UnityEngine.Color.red, UnityEngine.Color.red, UnityEngine.Color.red, UnityEngine.Color.red };
		mesh.uv = new Vector2[4] { new Vector3(0, 0), new Vector3(1, 0), new Vector3(1, 1), new Vector3(0, 1) };
		mesh.triangles = new int[6] { 0, 2, 1, 1, 3, 2 };
		mesh.RecalculateNormals();

	}

	/// <summary>
	/// Runs as a coroutine. The blit happens straight away, and the mesh drawing only after
	/// WaitForEndOfFrame resumes.
	/// </summary>
	IEnumerator OnPostRender() {


		if (!renderGui)
		{
			yield break;
		}
		if (showRT)
		{
			Graphics.Blit(bloomRT.mGameRT, rtMaterial);
		}
		yield return new WaitForEndOfFrame();

		// Keep a backup of the current transformations
		Vector3 backupPos = gameObject.transform.position;
		Quaternion backupRot = gameObject.transform.rotation;

		// Reset world transformation cause the matrices don't look pretty anymore
		gameObject.transform.position = Vector3.zero;
		gameObject.transform.rotation = Quaternion.identity;

		// Render your mesh
		GL.PushMatrix();
		// LoadOrtho maps 0..1 to the screen, so each queued position and mesh is in normalised
		// screen coordinates.
		GL.LoadOrtho();

		Material curMaterial = null;
		foreach(var curmesh in mGUIMeshes)
		{
			if (curmesh.mC != curMaterial)
			{
				curmesh.mC.SetPass(0);
			}
			Graphics.DrawMeshNow(curmesh.mA, curmesh.mB, Quaternion.identity);
		}

		GL.PopMatrix();

		// Clearing here means each queued entry is drawn for one frame only.
		mGUIMeshes.Clear();

		// restore the backups
		gameObject.transform.position = backupPos;
		gameObject.transform.rotation = backupRot;
	}
}
