/*
 * Builds the game's start-up scene from code: it registers the named placeholder assets, then
 * creates the settings object, the game component with its inspector fields filled, the player
 * rig, the orientation cube and the NGUI file dialog. Build is the only entry point, and the
 * private helpers each add one group of objects. PlaceholderAssets supplies every texture and
 * material, and HostResources holds the named assets and the prefabs. Everything here is created
 * and wired before any frame runs, so each component finds its fields already set when it starts.
 */
using Discovery;
using Discovery.Screens;
using UnityEngine;
using UnityEngine.Hosting;

namespace Host
{
    /// <summary>
    /// Builds the game's scene, as the Unity scene held it: the objects and components in the
    /// order Unity would start them, with placeholder art in the inspector fields.
    /// </summary>
    public static class HostScene
    {
        public static void Build()
        {
            // Runs first, so the assets that are looked up by name are registered before any
            // component below exists.
            PlaceholderAssets.Register();

            new GameObject("AppSettings").AddComponent<AppSettings>();

            InputSimplifierTest game = new GameObject("Game").AddComponent<InputSimplifierTest>();
            // Each art field is a fresh blank object made by PlaceholderAssets. None of these
            // objects is shared with another field.
            game.GuiMaterial = PlaceholderAssets.GuiMaterial();
            game.titleTexture = PlaceholderAssets.TitleTexture();
            game.gradientTexture = PlaceholderAssets.GradientTexture();
            game.SolidMaterial = PlaceholderAssets.SolidMaterial();
            game.TransparentMaterial = PlaceholderAssets.TransparentMaterial();
            game.ItemMaterial = PlaceholderAssets.ItemMaterial();
            game.GamePadTexture = PlaceholderAssets.GamePadTexture();
            game.MainStyle = new GUIStyle();
            // The style is new with default settings, and only its font size is set.
            game.MainStyle.fontSize = 32;
            game.MainSkin = new GUISkin();

            BuildPlayerRig();
            BuildOrientationCube();
            BuildFileDialog();
        }

        static void BuildPlayerRig()
        {
            GameObject rig = new GameObject("Player");
            rig.AddComponent<NWPlayerController>();

            GameObject view = new GameObject("Camera");
            // The camera is parented to the rig so it moves with the player. Its effect components
            // sit on the same object as the Camera.
            view.transform.parent = rig.transform;
            view.AddComponent<Camera>();
            view.AddComponent<GradientBackground>();
            view.AddComponent<GUIRender>();
            view.AddComponent<BloomComponent>();
        }

        static void BuildOrientationCube()
        {
            GameObject cubeObject = new GameObject("OrientationCube");
            OrientationCube cube = cubeObject.AddComponent<OrientationCube>();
            // Each face sits half a unit out along its axis and is turned so its quad, built in
            // the xy plane, lies on that side of the unit cube. For example, Back stays unrotated
            // at z = -0.5.
            cube.mBottom = AddFace(cubeObject, "Bottom", new Vector3(0, -0.5f, 0), Quaternion.AngleAxis(90, Vector3.right));
            cube.mLeft = AddFace(cubeObject, "Left", new Vector3(-0.5f, 0, 0), Quaternion.AngleAxis(90, Vector3.up));
            cube.mRight = AddFace(cubeObject, "Right", new Vector3(0.5f, 0, 0), Quaternion.AngleAxis(-90, Vector3.up));
            cube.mFront = AddFace(cubeObject, "Front", new Vector3(0, 0, 0.5f), Quaternion.AngleAxis(180, Vector3.up));
            cube.mBack = AddFace(cubeObject, "Back", new Vector3(0, 0, -0.5f), Quaternion.identity);
            cube.mTop = AddFace(cubeObject, "Top", new Vector3(0, 0.5f, 0), Quaternion.AngleAxis(-90, Vector3.right));
            cube.Position = new Vector3(0, 10000, 0);
        }

        /// <summary>
        /// One face of the cube: a unit quad, facing out of the cube.
        /// </summary>
        static QuadTextureUV AddFace(GameObject cube, string name, Vector3 position, Quaternion rotation)
        {
            GameObject face = new GameObject(name);
            face.transform.parent = cube.transform;
            face.transform.localPosition = position;
            face.transform.localRotation = rotation;

            Mesh quad = new Mesh();
            // The uv of each vertex is its position plus 0.5 in x and y. So (-0.5, -0.5) maps to
            // (0, 0) and (0.5, 0.5) maps to (1, 1).
            quad.vertices = new Vector3[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0) };
            quad.uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 1) };
            quad.colors = new Color[] { Color.white, Color.white, Color.white, Color.white };
            // The two triangles share the diagonal from vertex 0 to vertex 1 and together cover
            // the square.
            quad.triangles = new int[] { 0, 1, 2, 0, 3, 1 };
            face.AddComponent<MeshFilter>().sharedMesh = quad;
            // Each face gets its own 16x16 blank texture and material.
            face.AddComponent<MeshRenderer>().material = PlaceholderAssets.BlankMaterial("OrientationCube", PlaceholderAssets.BlankTexture("OrientationCube", 16, 16));
            // The face's QuadTextureUV is returned so the cube's field points at it.
            return face.AddComponent<QuadTextureUV>();
        }

        /// <summary>
        /// The NGUI file dialog: a panel with the Restore and Delete buttons, the path label and
        /// the grid the backups are listed in, one slot button (prefab) each.
        /// </summary>
        static void BuildFileDialog()
        {
            GameObject dialogObject = new GameObject("FileDialog");
            dialogObject.AddComponent<UIPanel>();

            GameObject panel = AddChild(dialogObject, "Panel");
            // The message of every dialog button targets the dialog root, where NWFileDialog is
            // added below.
            AddButton(panel, "Restore", dialogObject, "mOk_Clicked");
            AddButton(panel, "Delete", dialogObject, "mDelete_Clicked");
            AddButton(panel, "Cancel", dialogObject, "mCancel_Clicked");
            AddChild(panel, "Path").AddComponent<UILabel>();
            UIGrid grid = AddChild(dialogObject, "Grid").AddComponent<UIGrid>();

            GameObject slot = HostResources.CreatePrefab("SlotButton");
            // The slot's text label is a child named "Label". The screen printout lists such a
            // label under its parent's name.
            AddChild(slot, "Label").AddComponent<UILabel>();
            slot.AddComponent<UIButton>();
            slot.AddComponent<ButtonData>();
            // This button message gets no target here, unlike the ones that AddButton wires.
            slot.AddComponent<UIButtonMessage>().functionName = "OnClickTheButton";

            // The dialog component is added last, and its grid and slot prefab are assigned right
            // after it.
            NWFileDialog dialog = dialogObject.AddComponent<NWFileDialog>();
            dialog.Grid = grid;
            dialog.ButtonPrefab = slot.transform;
        }

        /// <summary>
        /// A button whose click sends the named message to the target, as the prefab wires it.
        /// </summary>
        static void AddButton(GameObject parent, string name, GameObject target, string functionName)
        {
            GameObject button = AddChild(parent, name);
            button.AddComponent<UIButton>();
            UIButtonMessage message = button.AddComponent<UIButtonMessage>();
            message.target = target;
            message.functionName = functionName;
        }

        /// <summary>
        /// Returns a bare child object, and callers add its components.
        /// </summary>
        static GameObject AddChild(GameObject parent, string name)
        {
            GameObject child = new GameObject(name);
            child.transform.parent = parent.transform;
            return child;
        }
    }
}
