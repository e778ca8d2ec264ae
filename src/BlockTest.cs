/*
 * Runs in the editor as well as in play mode, and draws debug views of one block's geometry.
 * Update builds the BlockTypeDefinitions once. After that, every frame it makes a new Door block
 * in testBlock, initialises it and, in the editor, has it write an item into a mesh that is thrown
 * away. OnDrawGizmos reads testBlock as a MeshBlock and draws its collision triangles for
 * Orientation, then DrawVerticeNumbers for the SubMesh index, then the icon mesh if there is one.
 */
using System.Collections.Generic;
using SollaRio.Container;
using Discovery;
using Discovery.SpecialBlocks;
using SollaRio;


using UnityEngine;

[ExecuteInEditMode]
public class BlockTest : MonoBehaviour {
	
	private Discovery.Terrain tempTer;
	private Chunk test;

	private BlockTypeDefinitions btd;

	internal Discovery.SpecialBlocks.BlockBase testBlock;

	public int SubMesh;
	public string SubMeshName = string.Empty;

	public Transform prefabModel;
	public Transform prefabMeshIcon;

	public int Orientation;

	public bool drawOnlyLastLightProbes;
	public bool drawOnlyCurrentSubMesh;
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
		// The definitions object is built only the first time; later frames keep it.
		if(btd == null)
		{
			btd = new BlockTypeDefinitions(prefabModel, prefabMeshIcon, prefabModel, prefabMeshIcon, prefabModel, prefabMeshIcon, prefabModel, prefabMeshIcon, prefabMeshIcon);
		}
		// A fresh block replaces testBlock on every Update, so changes to the prefab fields show
		// on the next frame.
		testBlock = new Discovery.SpecialBlocks.Door(64, prefabModel, prefabMeshIcon);
		
		testBlock.Init();
		
		if(Application.isEditor)
		{
			Mesh mesh = new Mesh();
			// The mesh exists only to receive CreateItem's output and is destroyed right after the
			// call, so nothing from it is kept.
			testBlock.CreateItem(mesh,
								UnityEngine.Color.white, UnityEngine.Color.white, UnityEngine.Color.white,
			                     0, 0, 0, 0, 0,0,
			                     1, 0.4f, 0.7f, 0,0);
			DestroyImmediate(mesh);
		}
	}

	/// <summary>
	/// Walks the orientation's triangle data in dictionary order, one entry per submesh.
	/// globVertCounter counts vertices across all entries, so labels are global indices and also
	/// index mLightProbesSource. Example: entry 0 holds 4 vertices and entry 1 holds 6; asking for
	/// submesh 1 labels vertices 4 to 9.
	/// </summary>
	public void DrawVerticeNumbers(int submesh)
	{
		MeshBlock mBlock = (MeshBlock)testBlock;
		Matrix4x4 mWorld = Matrix4x4.TRS(transform.position, Quaternion.identity, Vector3.one);
		int globVertCounter = 0;
		int subMeshCounter = 0;
		int lightProbeCounter = 0;

		Dictionary<string, Triple<Vector3[], Vector2[], int[]>> tris = mBlock.TriangleData[Orientation];

		List<Triple<Vector3, Vector3, string>> lightDraws = new List<Triple<Vector3, Vector3, string>>();

		foreach (var d in tris)
		{
			Triple<Vector3[], Vector2[], int[]> triple = d.Value;
			Vector3[] verts = triple.mA;
			Vector2[] uv = triple.mB;
			int[] indices = triple.mC;

			for (int cur = 0; cur < verts.Length; cur++)
			{
				// draw mesh numbers
				var bla = mWorld.MultiplyPoint3x4(verts[cur]);
				if (submesh == subMeshCounter)
				{
					SubMeshName = d.Key;
					Vector3 start = mWorld.MultiplyPoint3x4(verts[cur]);
					TextGizmo.Draw(start, globVertCounter.ToString());

					var sourceLists = mBlock.mLightProbesSource[Orientation];

					// A vertex with no matching light-probe source list gets only its number.
					if (sourceLists.Count > globVertCounter)
					{
						Gizmos.color = UnityEngine.Color.white;
						// The list is emptied at each vertex that has sources, so after the loop
						// it holds only the last such vertex's probe lines.
						lightDraws.Clear();

						int counter = 0;
						foreach (Vector3 c in sourceLists[globVertCounter])
						{
							// The label reads probe index, then global vertex index, for example
							// "2/7".
							string toDraw = counter + "/" + (globVertCounter);
						
							if (drawOnlyLastLightProbes == false)
							{
								Gizmos.DrawLine(start, start + c);
								TextGizmo.Draw(start + c, toDraw);
							}
							lightProbeCounter++;
							counter++;

							lightDraws.Add(new Triple<Vector3, Vector3, string>(start, start + c, toDraw));
						}
					}
				}

				globVertCounter++;
			}

			subMeshCounter++;
		}

		// The last vertex's probe lines are drawn again in orange, whether or not
		// drawOnlyLastLightProbes hid the white ones.
		Gizmos.color = ColorExt.Orange;
		foreach (var c in lightDraws)
		{
			Gizmos.DrawLine(c.mA, c.mB);
			TextGizmo.Draw(c.mB, c.mC);
		}
	}

	/// <summary>
	/// Draws the three edges of each index triple as lines, using the mesh's own vertex positions
	/// with no transform applied.
	/// </summary>
	void DrawGizmoMesh(Mesh mesh, UnityEngine.Color col)
	{
		Gizmos.color = col;

		int[] indices = mesh.triangles;
		Vector3[] verts = mesh.vertices;

		for (int i = 0; i < indices.Length; i += 3)
		{
			Gizmos.DrawLine(verts[indices[i]], verts[indices[i + 1]]);
			Gizmos.DrawLine(verts[indices[i + 1]], verts[indices[i + 2]]);
			Gizmos.DrawLine(verts[indices[i + 2]], verts[indices[i]]);
		}
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.cyan;
		Gizmos.DrawSphere(transform.position, 0.1f);

		// testBlock stays null until the first Update has run.
		if (testBlock != null)
		{
			// The cast throws if testBlock is not a MeshBlock.
			MeshBlock mb = (MeshBlock)testBlock;

			mb.DrawCollTriangles(transform.position, Orientation);

			DrawVerticeNumbers(SubMesh);

			if (mb.mIconMesh != null)
			{
				DrawGizmoMesh(mb.mIconMesh, UnityEngine.Color.red);
			}
		}

		Gizmos.color = Color.white;

		if (Game1.Instance == null)
			return;
	}
}
