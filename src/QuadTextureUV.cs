/*
 * Runs in edit mode too, maps a rectangle of a texture onto a quad and tints it. On first use
 * Apply copies the MeshFilter's shared mesh into mQuadMesh, so the shared mesh itself is left
 * unchanged. It then writes UVs and colours into the copy and assigns it to the filter. Apply runs
 * in Start and on every Update when not playing.
 */
using UnityEngine;


[ExecuteInEditMode]
public class QuadTextureUV : MonoBehaviour {

    public Mesh mQuadMesh;

    private MeshFilter meshFilter;

    public Vector2 start = Vector2.zero;
    public Vector2 size = Vector2.one;

    public Color col = Color.white;

	// Use this for initialization
	void Start () {
        Apply();
      
	}

    internal void Apply()
    {
        if (meshFilter == null)
        {
            meshFilter = gameObject.GetComponent("MeshFilter") as MeshFilter;
        }

        if (mQuadMesh == null)
        {
            mQuadMesh = new Mesh();
            Mesh src = meshFilter.sharedMesh;
            mQuadMesh.vertices = src.vertices;
            mQuadMesh.colors = src.colors;
            mQuadMesh.uv = src.uv;
            mQuadMesh.triangles = src.triangles;
        }

        Vector2[] uv = mQuadMesh.uv;
        Color[] cols = mQuadMesh.colors;

        // Needs at least four UVs. Example: start (0.25, 0.5) and size (0.25, 0.25) give (0.25,
        // 0.5), (0.5, 0.75), (0.5, 0.5) and (0.25, 0.75).
        uv[0] = start;
        uv[1] = start + size;
        uv[2] = start + new Vector2(size.x, 0);
        uv[3] = start + new Vector2(0, size.y);

        for (int i = 0; i < cols.Length; i++) {
            cols[i] = col;
        }

        mQuadMesh.uv = uv;
        mQuadMesh.colors = cols;

        meshFilter.mesh = mQuadMesh;
    }
	
	// Update is called once per frame
	void Update () {
        if (!Application.isPlaying)
        {
            Apply();
        }

	}
}
