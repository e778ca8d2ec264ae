using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

/// <summary>
/// The scene's small helper scripts, attached to objects and run by the frame loop as Unity would.
/// </summary>
public class HelperScriptTests
{
    [Fact]
    public void HelperScriptsFollowRotateColourAndSetUVs()
    {
        EngineLoop.Reset();

        // AttachCamera: at the target plus the default offset (0, 5, -5), looking at the target.
        GameObject target = new GameObject("Target");
        target.transform.position = new Vector3(3, 1, 2);
        GameObject follower = new GameObject("Follower");
        follower.AddComponent<AttachCamera>().target = target.transform;

        // RotateScript: tipped forward 90 degrees, so its local up is world +z.
        GameObject spinner = new GameObject("Spinner");
        spinner.transform.rotation = Quaternion.AngleAxis(90, Vector3.right);
        spinner.AddComponent<RotateScript>();

        // ColorChange: vertices at heights 0, 0.25, 1 and 2.
        GameObject coloured = new GameObject("Coloured");
        Mesh heights = new Mesh();
        heights.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0.25f, 0), new Vector3(0, 1, 0), new Vector3(1, 2, 0) };
        heights.triangles = new[] { 0, 1, 2, 1, 3, 2 };
        coloured.AddComponent<MeshFilter>().sharedMesh = heights;
        coloured.AddComponent<ColorChange>();

        // QuadTextureUV: a unit quad shown with the tile at (0.5, 0.25) of size 0.25, tinted red.
        GameObject face = new GameObject("Face");
        Mesh quad = new Mesh();
        quad.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0) };
        quad.uv = new[] { new Vector2(0, 0), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 1) };
        quad.colors = new[] { Color.white, Color.white, Color.white, Color.white };
        quad.triangles = new[] { 0, 1, 2, 0, 3, 1 };
        face.AddComponent<MeshFilter>().sharedMesh = quad;
        face.AddComponent<MeshRenderer>();
        QuadTextureUV uvScript = face.AddComponent<QuadTextureUV>();
        uvScript.start = new Vector2(0.5f, 0.25f);
        uvScript.size = new Vector2(0.25f, 0.25f);
        uvScript.col = Color.red;

        // One second: RotateScript turns one radian.
        for (int i = 0; i < 30; i++)
            EngineLoop.Step(1 / 30f);

        Near(new Vector3(3, 6, -3), follower.transform.position);
        Near(new Vector3(0, -1, 1).normalized, follower.transform.forward);
        target.transform.position = new Vector3(-2, 0, 4);
        EngineLoop.Step(1 / 30f);
        Near(new Vector3(-2, 5, -1), follower.transform.position);
        Near(new Vector3(0, -1, 1).normalized, follower.transform.forward);

        // 31 frames: turned 31/30 rad about its own up (world +z), which stays; forward (world -y)
        // swings toward +x.
        Near(new Vector3(0, 0, 1), spinner.transform.up);
        Near(new Vector3(Mathf.Sin(31 / 30f), -Mathf.Cos(31 / 30f), 0), spinner.transform.forward);

        Color[] colours = coloured.GetComponent<MeshFilter>().mesh.colors;
        Assert.Equal(4, colours.Length);
        Near(Color.red, colours[0]);
        Near(new Color(0.75f, 0.25f, 0, 1), colours[1]);
        Near(Color.green, colours[2]);
        Near(Color.green, colours[3]);

        Mesh shown = face.GetComponent<MeshFilter>().sharedMesh;
        Assert.NotSame(quad, shown);
        Vector2[] uv = shown.uv;
        Near(new Vector2(0.5f, 0.25f), uv[0]);
        Near(new Vector2(0.75f, 0.5f), uv[1]);
        Near(new Vector2(0.75f, 0.25f), uv[2]);
        Near(new Vector2(0.5f, 0.5f), uv[3]);
        Assert.All(shown.colors, c => Near(Color.red, c));
        Near(new Vector2(1, 1), quad.uv[1]);
    }

    [Fact]
    public void BloomRendersIntoItsTextureAgainAfterBeingSwitchedOffAndOn()
    {
        EngineLoop.Reset();
        GameObject view = new GameObject("View");
        Camera camera = view.AddComponent<Camera>();
        BloomComponentRT bloom = view.AddComponent<BloomComponentRT>();
        EngineLoop.Step(1 / 30f);
        bloom.enabled = false;
        EngineLoop.Step(1 / 30f);
        Assert.Null(camera.targetTexture);

        bloom.enabled = true;
        EngineLoop.Step(1 / 30f);
        Assert.NotNull(camera.targetTexture);
        Assert.Same(bloom.mGameRT, camera.targetTexture);
    }

    static void Near(Vector4 expected, Vector4 actual)
    {
        Assert.True((expected - actual).magnitude < 1e-4f, "expected " + expected + ", got " + actual);
    }
}
