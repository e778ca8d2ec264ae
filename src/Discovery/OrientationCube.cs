/*
 * Shows one face of a marker cube, chosen by an integer orientation, and tints every face red when
 * the block is marked for deletion and white otherwise. Update applies the tint and the face
 * visibility, and it also runs in the editor. When the flag changes, the DeleteBlock setter calls
 * Update and then Apply on each face at once.
 */
using UnityEngine;

namespace Discovery
{
    [ExecuteInEditMode]
    public class OrientationCube : MonoBehaviour
    {
        public Vector3 Position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        [SerializeField]
        private int mOrientation;
        /// <summary>
        /// 0 shows the bottom face, 1 left, 2 right, 3 front, 4 back and 5 top; any other value
        /// hides every face.
        /// </summary>
        public int Orientation
        {
            get { return mOrientation; }
            set { mOrientation = value; }
        }

        [SerializeField]
        private bool mDeleteBlock = false;

        public bool DeleteBlock
        {
            get { return mDeleteBlock; }
            set {
                if (mDeleteBlock != value)
                {
                    mDeleteBlock = value;
                    // Runs Update directly and then Apply on all six faces, so the new tint is
                    // pushed without waiting for the next frame.
                    Update();
                    mBack.Apply();
                    mBottom.Apply();
                    mFront.Apply();
                    mLeft.Apply();
                    mRight.Apply();
                    mTop.Apply();
                }
            }
        }

        public QuadTextureUV mBack;
        public QuadTextureUV mBottom;
        public QuadTextureUV mFront;
        public QuadTextureUV mLeft;
        public QuadTextureUV mRight;
        public QuadTextureUV mTop;

        void Start()
        {

        }

        void Update()
        {
            if (mDeleteBlock)
            {
                Color color = Color.red;
                color.a = 0.8f;
                mBack.col = mBottom.col = mFront.col = mLeft.col = mRight.col = mTop.col = color;
            }
            else
            {
                Color color = Color.white;
                color.a = 0.8f;
                mBack.col = mBottom.col = mFront.col = mLeft.col = mRight.col = mTop.col = color;
            }
            mBack.gameObject.SetActive(mOrientation == 4);
            mBottom.gameObject.SetActive(mOrientation == 0);
            mFront.gameObject.SetActive(mOrientation == 3);
            mLeft.gameObject.SetActive(mOrientation == 1);
            mRight.gameObject.SetActive(mOrientation == 2);
            mTop.gameObject.SetActive(mOrientation == 5);
        }
    }
}
