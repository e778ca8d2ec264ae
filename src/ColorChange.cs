using UnityEngine;
 
/// <summary>
/// Rebuilds and assigns the vertex colours every frame.
/// </summary>
public class ColorChange : MonoBehaviour 
{
	void Update() 
	{
		// Color each vertex from red to green based on how high up it is
		// Create new colors array where the colors will be created.
		
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		Vector3[] vertices = mesh.vertices;

		Color[] colors = new Color[vertices.Length];

		for (int i=0;i<vertices.Length;i++)
			colors[i] = Color.Lerp(Color.red, Color.green, vertices[i].y);

		// assign the array of colors to the Mesh.
		mesh.colors = colors;

	}
}
