// The placeholder assets that stand in for the game's art. Missing art is a blank placeholder:
// white textures of the sizes the code tiles them by, plain materials, and box-like meshes that
// still have exactly the parts, names, vertex counts and animation clips the game's code reads.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Hosting;

namespace Host
{
    static class PlaceholderAssets
    {
        // One tile of the 16x16 block atlas, in uv.
        const float Tile = 1f / 16f;
        // Thickness of a door panel, in blocks.
        const float DoorThickness = 3f / 16f;
        // A block icon's largest side: two half-widths of a 0.04 material button, of which
        // MeshBlock.GenerateIcon takes 0.9 as the standard block icons do.
        const float IconSize = 0.08f;

        public static Texture2D BlankTexture(string name, int width, int height)
        {
            Texture2D texture = new Texture2D(width, height);
            texture.name = name;
            return texture;
        }

        public static Material BlankMaterial(string name, Texture texture)
        {
            Material material = new Material("Shader \"Placeholder\" { }");
            material.name = name;
            material.mainTexture = texture;
            return material;
        }

        // GUI atlas, read as 2x2 and 8x8 tiles and 1x8 button strips.
        public static Material GuiMaterial()
        {
            return BlankMaterial("GUIMaterial", BlankTexture("GUIAtlas", 512, 512));
        }

        // Block atlas of 16x16 tiles.
        public static Material SolidMaterial()
        {
            return BlankMaterial("SolidMaterial", BlankTexture("BlockAtlas", 256, 256));
        }

        public static Material TransparentMaterial()
        {
            return BlankMaterial("TransparentMaterial", BlankTexture("BlockAtlas", 256, 256));
        }

        // Item and tool atlas of 16x16 tiles.
        public static Material ItemMaterial()
        {
            return BlankMaterial("ItemToolsMaterial", BlankTexture("ItemAtlas", 256, 256));
        }

        // Logo sheet, read as 1x4, 2x8 and 4x4 tiles.
        public static Texture2D TitleTexture()
        {
            return BlankTexture("TitleTexture", 512, 512);
        }

        // 4x4 button glyphs.
        public static Texture2D GamePadTexture()
        {
            return BlankTexture("GamePadTexture", 128, 128);
        }

        // A vertical strip; StartScreen repeats it 72 times across the screen.
        public static Texture2D GradientTexture()
        {
            return BlankTexture("GradientTexture", 16, 256);
        }

        /// <summary>Registers every asset Game1 loads by name.</summary>
        public static void Register()
        {
            HostResources.Register("WaterMaterial", BlankMaterial("WaterMaterial", BlankTexture("Water", 16, 16)));
            // MaterialButton2D draws block icons with it: uvs into the block atlas.
            HostResources.Register("ItemBlockMaterial", BlankMaterial("ItemBlockMaterial", BlankTexture("BlockAtlas", 256, 256)));
            // NWParticle reads it as 8x8 tiles.
            HostResources.Register("ParticleTexture", BlankTexture("ParticleTexture", 64, 64));
            HostResources.Register("GradientTexture", GradientTexture());
            // HelpScreen reads it as 256x2 and 1x2 tiles.
            HostResources.Register("HelpTexture", BlankTexture("HelpTexture", 512, 512));

            // LightCube adds the prefab's position to the torch cell's corner: the flame sits
            // above the 0.625 high stick.
            GameObject fire = HostResources.CreatePrefab("FirePrefab");
            fire.transform.position = new Vector3(0.5f, 0.7f, 0.5f);
            fire.AddComponent<ParticleSystem>();
            HostResources.Register("FirePrefab", fire);

            // Entity types 1..4 (Sheep, Goat, Fox, Rabbit) index Game1.mModels from 0.
            HostResources.Register("Sheep", Animal("Sheep", new Vector3(0.8f, 0.9f, 1.2f), "walk", "idle"));
            HostResources.Register("Goat", Animal("Goat", new Vector3(0.8f, 1f, 1.2f), "walk", "idle"));
            HostResources.Register("Fox", Animal("Fox", new Vector3(0.4f, 0.5f, 0.9f), "Walk", "Idle"));
            HostResources.Register("Rabbit", Animal("Rabbit", new Vector3(0.3f, 0.35f, 0.5f), "walk", "idle"));

            HostResources.Register("SlopePrefab", BlockPrefab("SlopePrefab", "slope", Slope().ToMesh("slope")));
            HostResources.Register("SlopeIcon", IconPrefab("SlopeIcon", Slope().ToMesh("SlopeIcon")));
            HostResources.Register("StairPrefab", BlockPrefab("StairPrefab", "stair", Stair().ToMesh("stair")));
            HostResources.Register("StairIcon", IconPrefab("StairIcon", Stair().ToMesh("StairIcon")));
            HostResources.Register("FencePrefab", Fence());
            HostResources.Register("FenceIcon", IconPrefab("FenceIcon", FenceIcon().ToMesh("FenceIcon")));
            HostResources.Register("DoorPrefab", Door());
            HostResources.Register("DoorIcon", IconPrefab("DoorIcon", DoorIcon().ToMesh("DoorIcon")));
            HostResources.Register("CactusIcon", IconPrefab("CactusIcon", CactusIcon()));
        }

        static GameObject Animal(string name, Vector3 size, string walk, string idle)
        {
            GameObject root = HostResources.CreatePrefab(name);
            Shape body = new Shape();
            body.Box(new Vector3(-size.x / 2, 0, -size.z / 2), new Vector3(size.x / 2, size.y, size.z / 2));
            root.AddComponent<MeshFilter>().sharedMesh = body.ToMesh(name);
            root.AddComponent<MeshRenderer>().sharedMaterial = BlankMaterial(name, BlankTexture(name, 16, 16));
            Animation animation = root.AddComponent<Animation>();
            animation.AddClip(HostResources.CreateAnimationClip(walk, 1f), walk);
            animation.AddClip(HostResources.CreateAnimationClip(idle, 2f), idle);
            return root;
        }

        // Block models lie in the cell [0,1]^3: MeshBlock turns them about (0.5, 0.5, 0.5) and
        // places them where DefaultBlock puts a cube, and picks them in that cell.
        static GameObject BlockPrefab(string name, string partName, Mesh mesh)
        {
            GameObject root = HostResources.CreatePrefab(name);
            AddPart(root, partName, mesh);
            return root;
        }

        static void AddPart(GameObject root, string name, Mesh mesh)
        {
            GameObject part = new GameObject(name);
            part.transform.parent = root.transform;
            part.AddComponent<MeshFilter>().sharedMesh = mesh;
        }

        // MeshBlock.GenerateIcon reads only the root's own mesh, through the root's transform,
        // so the root is scaled and moved to centre the model at the button's size.
        static GameObject IconPrefab(string name, Mesh mesh)
        {
            Vector3 min = Vector3.one * float.MaxValue;
            Vector3 max = Vector3.one * float.MinValue;
            foreach (Vector3 v in mesh.vertices)
            {
                min = V(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                max = V(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
            }
            Vector3 size = max - min;
            float scale = IconSize / Mathf.Max(size.x, Mathf.Max(size.y, size.z));
            GameObject root = HostResources.CreatePrefab(name);
            root.transform.localScale = Vector3.one * scale;
            root.transform.localPosition = -(min + max) * 0.5f * scale;
            root.AddComponent<MeshFilter>().sharedMesh = mesh;
            return root;
        }

        // A wedge, high at -z, 18 vertices in the order of Slope's 18 light-probe groups (one
        // group per vertex): back wall, bottom, +x and -x sides, sloped top.
        static Shape Slope()
        {
            Shape s = new Shape();
            s.Quad(V(1, 0, 0), V(1, 1, 0), V(0, 1, 0), V(0, 0, 0));
            s.Quad(V(0, 0, 1), V(1, 0, 1), V(1, 0, 0), V(0, 0, 0));
            s.Face(new int[] { 0, 1, 2 }, V(1, 0, 0), V(1, 1, 0), V(1, 0, 1));
            s.Face(new int[] { 0, 1, 2 }, V(0, 1, 0), V(0, 0, 0), V(0, 0, 1));
            s.Quad(V(0, 1, 0), V(1, 1, 0), V(1, 0, 1), V(0, 0, 1));
            return s;
        }

        // Two steps, high at -z, 36 vertices in the order of Stair's 36 light-probe groups: back
        // wall, bottom, +x and -x sides (L-shaped, the inner corner without probes), upper tread,
        // upper riser, lower tread, lower riser.
        static Shape Stair()
        {
            Shape s = new Shape();
            s.Quad(V(1, 0, 0), V(1, 1, 0), V(0, 1, 0), V(0, 0, 0));
            s.Quad(V(0, 0, 1), V(1, 0, 1), V(1, 0, 0), V(0, 0, 0));
            s.Face(new int[] { 0, 1, 2, 0, 2, 3, 3, 2, 4, 3, 4, 5 },
                V(1, 1, 0), V(1, 1, 0.5f), V(1, 0.5f, 0.5f), V(1, 0, 0), V(1, 0.5f, 1), V(1, 0, 1));
            s.Face(new int[] { 1, 0, 3, 1, 3, 2, 2, 3, 5, 2, 5, 4 },
                V(0, 1, 0.5f), V(0, 1, 0), V(0, 0, 0), V(0, 0.5f, 0.5f), V(0, 0, 1), V(0, 0.5f, 1));
            s.Quad(V(0, 1, 0), V(1, 1, 0), V(1, 1, 0.5f), V(0, 1, 0.5f));
            s.Quad(V(0, 1, 0.5f), V(1, 1, 0.5f), V(1, 0.5f, 0.5f), V(0, 0.5f, 0.5f));
            s.Quad(V(0, 0.5f, 0.5f), V(1, 0.5f, 0.5f), V(1, 0.5f, 1), V(0, 0.5f, 1));
            s.Face(new int[] { 0, 1, 3, 0, 3, 2 }, V(1, 0, 1), V(1, 0.5f, 1), V(0, 0, 1), V(0, 0.5f, 1));
            return s;
        }

        // Fence uses MeshBlock.Init, which leaves uvs as they are: they are baked onto the fence
        // tile (id 85: column 4, row 0 from the top, row 15 in uv). Fence.CreateCubeGeometry shows
        // plank_front for the +z neighbour, plank_right for +x, plank_back for -z and plank_left
        // for -x, so each plank reaches that way.
        static GameObject Fence()
        {
            Vector2 tile = new Vector2(4, 15);
            GameObject root = HostResources.CreatePrefab("FencePrefab");
            AddPart(root, "center", BoxShape(V(0.375f, 0, 0.375f), V(0.625f, 1, 0.625f)).ToMesh("center", tile, tile));
            AddPart(root, "plank_front", BoxShape(V(0.4375f, 0.375f, 0.625f), V(0.5625f, 0.875f, 1)).ToMesh("plank_front", tile, tile));
            AddPart(root, "plank_right", BoxShape(V(0.625f, 0.375f, 0.4375f), V(1, 0.875f, 0.5625f)).ToMesh("plank_right", tile, tile));
            AddPart(root, "plank_back", BoxShape(V(0.4375f, 0.375f, 0), V(0.5625f, 0.875f, 0.375f)).ToMesh("plank_back", tile, tile));
            AddPart(root, "plank_left", BoxShape(V(0, 0.375f, 0.4375f), V(0.375f, 0.875f, 0.5625f)).ToMesh("plank_left", tile, tile));
            return root;
        }

        static Shape FenceIcon()
        {
            Shape s = new Shape();
            s.Box(V(0.375f, 0, 0.375f), V(0.625f, 1, 0.625f));
            s.Box(V(0, 0.375f, 0.4375f), V(1, 0.875f, 0.5625f));
            return s;
        }

        // Each half is drawn in its own cell, so both lie in [0,1]^3 (Door shifts the uvs of the
        // "upper" parts one tile up). Door.LightCubeGeometry writes 20 colours per cell from its
        // probe groups: bottom (top for the upper half), back, left, front, right, four corners
        // each, so every part is a panel of those five faces. The open parts are the closed
        // ones turned -90 degrees, as their probe groups are.
        static GameObject Door()
        {
            GameObject root = HostResources.CreatePrefab("DoorPrefab");
            string[] names = { "door_closed_lower", "door_closed_upper", "door_open_lower", "door_open_upper" };
            for (int i = 0; i < names.Length; i++)
            {
                bool upper = (i & 1) == 1;
                Shape s = new Shape();
                s.Box(V(0, 0, 0), V(1, 1, DoorThickness), !upper, upper);
                if (i >= 2)
                    s.Turn(-90);
                AddPart(root, names[i], s.ToMesh(names[i]));
            }
            return root;
        }

        // Two blocks high: its uvs cover the door's tile and the one above it.
        static Shape DoorIcon()
        {
            return BoxShape(V(0, 0, 0), V(1, 2, DoorThickness));
        }

        // Cactus draws its icon as it is, so the uvs are baked onto the cactus tiles (id 81:
        // sides column 6, top column 7, row 4 from the top, row 11 in uv).
        static Mesh CactusIcon()
        {
            return BoxShape(V(0.1f, 0, 0.1f), V(0.9f, 1, 0.9f)).ToMesh("CactusIcon", new Vector2(6, 11), new Vector2(7, 11));
        }

        static Shape BoxShape(Vector3 min, Vector3 max)
        {
            Shape s = new Shape();
            s.Box(min, max);
            return s;
        }

        static Vector3 V(float x, float y, float z)
        {
            return new Vector3(x, y, z);
        }

        /// <summary>A mesh built face by face; faces share no vertices.</summary>
        sealed class Shape
        {
            readonly List<Vector3> mVertices = new List<Vector3>();
            readonly List<int> mTriangles = new List<int>();

            public void Face(int[] triangles, params Vector3[] corners)
            {
                foreach (int t in triangles)
                    mTriangles.Add(mVertices.Count + t);
                mVertices.AddRange(corners);
            }

            // A quad given around its edge, stored as a, c, b, d: the corner order of the
            // probe groups of Slope, Stair and Door.
            public void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
            {
                Face(new int[] { 0, 2, 1, 0, 1, 3 }, a, c, b, d);
            }

            // Faces in the order bottom, top, back (+z), left (-x), front (-z), right (+x).
            public void Box(Vector3 min, Vector3 max, bool bottom = true, bool top = true)
            {
                float x0 = min.x, y0 = min.y, z0 = min.z, x1 = max.x, y1 = max.y, z1 = max.z;
                if (bottom)
                    Quad(V(x1, y0, z1), V(x1, y0, z0), V(x0, y0, z0), V(x0, y0, z1));
                if (top)
                    Quad(V(x1, y1, z1), V(x0, y1, z1), V(x0, y1, z0), V(x1, y1, z0));
                Quad(V(x1, y0, z1), V(x0, y0, z1), V(x0, y1, z1), V(x1, y1, z1));
                Quad(V(x0, y0, z1), V(x0, y0, z0), V(x0, y1, z0), V(x0, y1, z1));
                Quad(V(x0, y0, z0), V(x1, y0, z0), V(x1, y1, z0), V(x0, y1, z0));
                Quad(V(x1, y0, z0), V(x1, y0, z1), V(x1, y1, z1), V(x1, y1, z0));
            }

            // Turns the shape about the y axis through the cell's centre.
            public void Turn(float degrees)
            {
                Quaternion q = Quaternion.AngleAxis(degrees, Vector3.up);
                Vector3 centre = Vector3.one * 0.5f;
                for (int i = 0; i < mVertices.Count; i++)
                    mVertices[i] = q * (mVertices[i] - centre) + centre;
            }

            public Mesh ToMesh(string name)
            {
                return ToMesh(name, Vector2.zero, Vector2.zero);
            }

            // Each face is mapped flat along its main axis, a block's side to one tile: the
            // block classes move the uvs' smallest corner onto their own tile.
            public Mesh ToMesh(string name, Vector2 sideTile, Vector2 topTile)
            {
                Vector3[] vertices = mVertices.ToArray();
                Vector2[] uv = new Vector2[vertices.Length];
                Color[] colors = new Color[vertices.Length];
                for (int i = 0; i < mTriangles.Count; i += 3)
                {
                    Vector3 a = vertices[mTriangles[i]];
                    Vector3 n = Vector3.Cross(vertices[mTriangles[i + 1]] - a, vertices[mTriangles[i + 2]] - a);
                    float nx = Mathf.Abs(n.x), ny = Mathf.Abs(n.y), nz = Mathf.Abs(n.z);
                    for (int k = i; k < i + 3; k++)
                    {
                        Vector3 p = vertices[mTriangles[k]];
                        if (ny >= nx && ny >= nz)
                            uv[mTriangles[k]] = (topTile + new Vector2(p.x, p.z)) * Tile;
                        else if (nx >= nz)
                            uv[mTriangles[k]] = (sideTile + new Vector2(p.z, p.y)) * Tile;
                        else
                            uv[mTriangles[k]] = (sideTile + new Vector2(p.x, p.y)) * Tile;
                    }
                }
                for (int i = 0; i < colors.Length; i++)
                    colors[i] = Color.white;

                Mesh mesh = new Mesh();
                mesh.name = name;
                mesh.vertices = vertices;
                mesh.uv = uv;
                mesh.colors = colors;
                mesh.triangles = mTriangles.ToArray();
                mesh.RecalculateNormals();
                return mesh;
            }
        }
    }
}
