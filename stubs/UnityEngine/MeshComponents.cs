// Part of the stand-in for Unity 4's UnityEngine, used to run the game's scripts without Unity.

namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        Mesh mSharedMesh;
        bool mOwnsMesh;

        internal override void OnCloned()
        {
            mOwnsMesh = false;
        }

        public Mesh sharedMesh
        {
            get { return mSharedMesh; }
            set
            {
                mSharedMesh = value;
                mOwnsMesh = false;
            }
        }

        /// <summary>
        /// The filter's own mesh: on first use a copy of the shared mesh (or a new empty mesh) that
        /// then replaces it, as in Unity; later reads return that same copy.
        /// </summary>
        public Mesh mesh
        {
            get
            {
                if (mOwnsMesh && mSharedMesh != null)
                {
                    return mSharedMesh;
                }
                if (mSharedMesh == null)
                {
                    mSharedMesh = new Mesh();
                }
                else
                {
                    Mesh copy = (Mesh)mSharedMesh.CloneRaw();
                    copy.name = mSharedMesh.name + " Instance";
                    mSharedMesh = copy;
                }
                mOwnsMesh = true;
                return mSharedMesh;
            }
            set
            {
                mSharedMesh = value;
                mOwnsMesh = true;
            }
        }
    }

    public class Renderer : Component
    {
        Material[] mSharedMaterials = new Material[0];
        bool[] mOwned = new bool[0];

        public bool enabled { get; set; } = true;

        public bool castShadows { get; set; } = true;

        public bool receiveShadows { get; set; } = true;

        internal override void OnCloned()
        {
            mSharedMaterials = (Material[])mSharedMaterials.Clone();
            mOwned = new bool[mSharedMaterials.Length];
        }

        public Material sharedMaterial
        {
            get { return mSharedMaterials.Length > 0 ? mSharedMaterials[0] : null; }
            set
            {
                if (mSharedMaterials.Length == 0)
                {
                    mSharedMaterials = new Material[1];
                    mOwned = new bool[1];
                }
                mSharedMaterials[0] = value;
                mOwned[0] = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])mSharedMaterials.Clone(); }
            set
            {
                mSharedMaterials = value == null ? new Material[0] : (Material[])value.Clone();
                mOwned = new bool[mSharedMaterials.Length];
            }
        }

        /// <summary>The renderer's own copy of the first material, made on first use as in Unity.</summary>
        public Material material
        {
            get { return Instance(0); }
            set
            {
                sharedMaterial = value;
                mOwned[0] = true;
            }
        }

        public Material[] materials
        {
            get
            {
                Material[] result = new Material[mSharedMaterials.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = Instance(i);
                }
                return result;
            }
            set
            {
                sharedMaterials = value;
                for (int i = 0; i < mOwned.Length; i++)
                {
                    mOwned[i] = true;
                }
            }
        }

        Material Instance(int index)
        {
            if (index >= mSharedMaterials.Length)
            {
                return null;
            }
            Material m = mSharedMaterials[index];
            if (m == null || mOwned[index])
            {
                return m;
            }
            Material copy = new Material(m);
            copy.name = m.name + " (Instance)";
            mSharedMaterials[index] = copy;
            mOwned[index] = true;
            return copy;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }

    /// <summary>No physics: SimpleMove moves the transform straight away and never falls.</summary>
    public class CharacterController : Collider
    {
        /// <summary>Moves by speed * Time.deltaTime; as in Unity the y of speed is ignored.</summary>
        public bool SimpleMove(Vector3 speed)
        {
            Vector3 step = new Vector3(speed.x, 0f, speed.z) * Time.deltaTime;
            transform.position = transform.position + step;
            return true;
        }

        public bool isGrounded { get { return true; } }
    }

    /// <summary>A particle system that emits nothing visible; only its state is kept.</summary>
    public sealed class ParticleSystem : Component
    {
        public bool enableEmission { get; set; } = true;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public sealed class GUIText : Behaviour
    {
        public string text { get; set; } = "";
    }
}
