/*
 * Renders an icon button for a numbered material type: tile coordinates from a 16 by 16 texture
 * atlas feed either a shaded three-face cube shape or a flat quad, built into a Mesh, plus a
 * separate border quad. Setting MaterialType runs InitBillBoard, which asks the block definitions
 * for tile coordinates and rebuilds both meshes. Color and ShowBorder are only read later, so a
 * Color change appears after the next MaterialType assignment. Draw does not render anything
 * itself. It appends mesh, position and material triples to GUIRender's shared list, picking the
 * material by type range and adding a second copy at the input location while dragging. The two
 * static builders fill any given Mesh and need no button instance.
 */
using UnityEngine;
using Discovery.SpecialBlocks;
using SollaRio;
using SollaRio.Container;

namespace Discovery
{
    /// <summary>
    /// Both meshes stay empty until MaterialType is assigned, because only that setter calls
    /// InitBillBoard.
    /// </summary>
    public class MaterialButton2D : ScreenSystem.MenuButton2D
    {

		protected Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture[] mVPC2 = new Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture[40];
        protected Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture[] mBorderVPC = new Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture[4];

		/// <summary>
		/// Icon geometry, cleared and refilled by InitBillBoard, either through a block's
		/// CreateItem or through one of the static builders below.
		/// </summary>
		protected Mesh mesh = new Mesh();
		/// <summary>
		/// Frame quad covering the whole button rectangle, queued by Draw only while ShowBorder is
		/// true.
		/// </summary>
		protected Mesh bordermesh = new Mesh();

        Color mColor;
        Texture mMaterialTexture;
        Texture mItemTexture;
        Texture mGUITexture;
        BlockTypeDefinitions mBlockTypeDefinitions;
		int mMaterialType;
		bool mShowBorder;

        public MaterialButton2D(float width, float height, float depth, Texture materialTexture, Texture itemTexture, Texture guiTexture, BlockTypeDefinitions blockdefs)
            : base(width, height, depth, materialTexture)
        {
            mMaterialTexture = materialTexture;
            mItemTexture = itemTexture;
            mGUITexture = guiTexture;


            // A missing texture is logged, but construction continues and the null is stored.
            if ((mGUITexture == null) || (mItemTexture == null) || (mMaterialTexture == null))
            {
                UnityEngine.Debug.LogError("TEXTURE == NULL");
            }

            mBlockTypeDefinitions = blockdefs;
            mShowBorder = false;
            mColor = Color.white;
            mMaterialType = 1;
			// A 16 by 16 tile grid gives InitBillBoard a tile step of 1/16 = 0.0625 in texture
			// coordinates.
			this.TilesX = 16;
			this.TilesY = 16;
        }

        /// <summary>
        /// InitBillBoard reads this to derive the three face shades; setting it does not rebuild
        /// the mesh.
        /// </summary>
        public Color Color
        {
            get { return mColor; }
            set { mColor = value; }
        }

        public int MaterialType
        {
            get
            {
                return mMaterialType;
            }
            // Any assignment, even of the current value, rebuilds the icon and border meshes.
            set
            {
                mMaterialType = value;
                InitBillBoard();
            }
        }

		public bool ShowBorder
		{
			get
			{
				return mShowBorder;
			}
			set
			{
				mShowBorder = value;
			}
		}

        public override void Draw()
        {
			// Without a renderer, nothing is queued and the shared material tint is left as it
			// was.
			if (GUIRender.Instance == null) { return; }

            Color enabled = Color.white;
            Color disabled = Color.red;
            // Disabled buttons tint the shared block material red. The end of Draw restores it.
            Game1.Instance.ItemBlockMaterial.color = (mEnabled) ? enabled : disabled;

            // Types below 256 and from 512 upward use the block material, and 256 to 511 use the
            // tools material; the drag copy below repeats the same ranges.
            if (mMaterialType < 256)
			{
                BlockBase biw = mBlockTypeDefinitions.GetBlockInfo(mMaterialType);
				if (biw != null)
				{
					GUIRender.Instance.mGUIMeshes.Add(new Triple<Mesh, Vector3, Material>(mesh, Position, Game1.Instance.ItemBlockMaterial));
				}
				else
				{
					GUIRender.Instance.mGUIMeshes.Add(new Triple<Mesh, Vector3, Material>(mesh, Position, Game1.Instance.ItemBlockMaterial));
				}
			}
			else if (mMaterialType < 512)
			{
				GUIRender.Instance.mGUIMeshes.Add(new Triple<Mesh, Vector3, Material>(mesh, Position, Game1.Instance.ItemToolsMaterial));
			}
			else
			{
				GUIRender.Instance.mGUIMeshes.Add(new Triple<Mesh, Vector3, Material>(mesh, Position, Game1.Instance.ItemBlockMaterial));
			}

			if (mShowBorder)
			{
				GUIRender.Instance.mGUIMeshes.Add(new Triple<Mesh, Vector3, Material>(bordermesh, Position, Game1.Instance.ItemBlockMaterial));
            }


            // While dragged, a second copy follows the assigned input location with z reduced by
            // 0.1.
            if (mDragging)
            {
				Vector3 pos = mAssignedInputLocation.Location;
				pos.z -= 0.1f;
				if (mMaterialType < 256)
				{
					BlockBase biw = mBlockTypeDefinitions.GetBlockInfo(mMaterialType);
					if (biw != null)
					{
						GUIRender.Instance.mGUIMeshes.Add(new Triple<Mesh, Vector3, Material>(mesh, pos, Game1.Instance.ItemBlockMaterial));
					}
					else
					{
						GUIRender.Instance.mGUIMeshes.Add(new Triple<Mesh, Vector3, Material>(mesh, pos, Game1.Instance.ItemBlockMaterial));
					}
				}
				else if (mMaterialType < 512)
				{
					GUIRender.Instance.mGUIMeshes.Add(new Triple<Mesh, Vector3, Material>(mesh, pos, Game1.Instance.ItemToolsMaterial));
				}
				else
				{
					GUIRender.Instance.mGUIMeshes.Add(new Triple<Mesh, Vector3, Material>(mesh, pos, Game1.Instance.ItemBlockMaterial));
				}
            }
            Game1.Instance.ItemBlockMaterial.color = enabled;
        }

        /// <summary>
        /// Rebuilds the icon and border meshes from the current mMaterialType, mColor, Width and
        /// Height.
        /// </summary>
        public void InitBillBoard()
        {
            // Depth is forced to 1 before building, so the icon and the border both sit at z = 1.
            Depth = 1.0f;
            if ((mMaterialType >= 256) && (mMaterialType < 512))
            {
                mBillboardTexture = mMaterialTexture;
            }
            else
            {
                mBillboardTexture = mMaterialTexture;
            }

            // With the default white, col1 becomes (0.6, 0.6, 0.6), col2 becomes (0.8, 0.8, 0.8)
            // and col3 stays full white; alpha is never scaled.
            float colorFactor1 = 0.6f;
            float colorFactor2 = 0.8f;
            float colorFactor3 = 1.0f;

            Color col1 = mColor;
            Color col2 = mColor;
            Color col3 = mColor;

            col1.r = colorFactor1 * col1.r;
            col1.g = colorFactor1 * col1.g;
            col1.b = colorFactor1 * col1.b;

            col2.r = colorFactor2 * col2.r;
            col2.g = colorFactor2 * col2.g;
            col2.b = colorFactor2 * col2.b;

            col3.r = colorFactor3 * col3.r;
            col3.g = colorFactor3 * col3.g;
            col3.b = colorFactor3 * col3.b;

			// For Width = Height = 1 this gives iconWidth 0.9, iconHeight 0.9, a perspective part
			// of 0.36 and a remainder of 0.54.
			float Amount = 0.9f;

			float iconWidth = Amount * Width;
			float iconHeight = Amount * Height;
			float PerspectiveAmount = 0.4f;
			float iconHeightPerspectiveAmount = PerspectiveAmount * iconHeight;
			float iconHeightMinusPerspectiveAmount = iconHeight - (PerspectiveAmount * iconHeight);

			float dTX = 1.0f / TilesX;
			float dTY = 1.0f / TilesY;

			float frontX = 0;
            float frontY = 0;
            float topX = 0;
            float topY = 0;
            float leftX = 0;
            float leftY = 0;
            float backX = 0;
            float backY = 0;
            float rightX = 0;
            float rightY = 0;
            float bottomX = 0;
            float bottomY = 0;

            // Width and Height serve as half-extents, as the border vertices at plus and minus
            // Width show, so the box spans twice each.
            mBoundingBox = new Microsoft.Xna.Framework.BoundingBox(new Vector3(-Width,-Height,-1),new Vector3(Width,Height,1));

            // GetTexCoordsForBlockType returns the tiles through out values. The left, right,
            // front, back, top, bottom order is fixed by this signature.
            mBlockTypeDefinitions.GetTexCoordsForBlockType(mMaterialType,
            out leftX, out leftY,
            out rightX, out rightY,
            out frontX, out frontY,
            out backX, out backY,
            out topX, out topY,
            out bottomX, out bottomY);
            
            // Block-range types without block info fall back to the generic cube shape; every
            // other type gets a flat quad that uses only the front tile.
            if (mMaterialType < 256)
			{
                BlockBase biw = mBlockTypeDefinitions.GetBlockInfo(mMaterialType);
				if (biw != null)
				{
					biw.CreateItem(this.mesh, col1, col2, col3, frontX, frontY, topX, topY, dTX, dTY, this.Depth, iconWidth, iconHeight, iconHeightMinusPerspectiveAmount, iconHeightPerspectiveAmount);
				}
				else
				{
					CreateStandardBlockItem(this.mesh, col1, col2, col3, frontX, frontY, topX, topY, dTX, dTY, this.Depth, iconWidth, iconHeightMinusPerspectiveAmount, iconHeightPerspectiveAmount);
				}
			}
			else
			{
				CreateStandardFlatItem(this.mesh, col3, frontX, frontY, dTX, dTY, this.Depth, iconWidth, iconHeight);
			}

			// The border samples atlas column 14, row 0, so u runs from 0.875 to 0.9375 and v from
			// 0 to 0.0625.
			float cC = 14.0f;
			float cR = 0.0f;
			this.bordermesh.Clear();
			this.bordermesh.vertices = new Vector3[]
			{
				new Vector3(-Width, Height, Depth),
				new Vector3(Width, Height, Depth),
				new Vector3(-Width, -Height, Depth),
				new Vector3(Width, -Height, Depth),
			};

			// The Vector3 values convert implicitly to Vector2 and drop their zero z.
			this.bordermesh.uv = new Vector2[]
			{
				new Vector3((cC * dTX), (cR * dTY) + dTY),
				new Vector3((cC * dTX) + dTX, (cR * dTY) + dTY),
				new Vector3((cC * dTX), (cR * dTY)),
				new Vector3((cC * dTX) + dTX, (cR * dTY)),

			};

			this.bordermesh.colors = new Color[]
			{
				col3,
				col3,
				col3,
				col3
			};

			// Triangles 0-1-2 and 1-3-2 split the quad along the diagonal from top-right to
			// bottom-left.
			this.bordermesh.triangles = new int[]
			{
				0,
				1,
				2,
				1,
				3,
				2
			};
        }

		#region ToMove
        /// <summary>
        /// Builds one textured quad spanning plus and minus iconWidth and iconHeight at zDepth
        /// after clearing earlier data; a null mesh is ignored.
        /// </summary>
        internal static void CreateStandardFlatItem(Mesh mesh, Color col3, float frontX, float frontY, float dTX, float dTY, float zDepth, float iconWidth, float iconHeight)
        {
			if (mesh == null)
			{
				return;
			}
			mesh.Clear();

			Vector3[] verti = new Vector3[4];
			Color[] cols = new Color[4];
			Vector2[] uvs = new Vector2[4];

			// Top corners take the tile's higher v. For frontX 2, frontY 3 and a step of 0.0625, u
			// runs from 0.125 to 0.1875 and v from 0.1875 to 0.25.
			cols[0] = col3;
			uvs[0].x = frontX * dTX;
			uvs[0].y = (frontY * dTY) + dTY;;

			cols[1] = col3;
			uvs[1].x = (frontX * dTX) + dTX;
			uvs[1].y = (frontY * dTY) + dTY;;

			cols[2] = col3;
			uvs[2].x = frontX * dTX;
			uvs[2].y = frontY * dTY;;

			cols[3] = col3;
			uvs[3].x = (frontX * dTX) + dTX;
			uvs[3].y = frontY * dTY;;

			verti[0].x = -iconWidth;
			verti[0].y = iconHeight;
			verti[0].z = zDepth;

			verti[1].x = iconWidth;
			verti[1].y = iconHeight;
			verti[1].z = zDepth;

			verti[2].x = -iconWidth;
			verti[2].y = -iconHeight;
			verti[2].z = zDepth;

			verti[3].x = iconWidth;
			verti[3].y = -iconHeight;
			verti[3].z = zDepth;

			mesh.vertices = verti;
			mesh.uv = uvs;
			mesh.colors = cols;
			mesh.triangles = new int[]
			{
				0,
				1,
				2,
				1,
				3,
				2
			};

			// Normals are derived only after vertices, uvs, colors and triangles are all in place.
			mesh.RecalculateNormals();
		}

		/// <summary>
		/// Builds a cube-like icon from three quads of four vertices each. The left and right faces
		/// both sample the front tile and differ only in shade (col1 versus col2). The top face
		/// uses the top tile with col3. A null mesh is ignored.
		/// </summary>
		internal static void CreateStandardBlockItem(Mesh mesh, Color col1, Color col2, Color col3,
			float frontX, float frontY, float topX, float topY, float dTX, float dTY, float zDepth, float iconWidth, float iconHeightMinusPerspectiveAmount, float iconHeightPerspectiveAmount)
		{
			if (mesh == null)
			{
				return;
			}
			mesh.Clear();

			Vector3[] verti = new Vector3[4*3];
			Color[] cols = new Color[4*3];
			Vector2[] uvs = new Vector2[4*3];

			cols[0] = col1;
			uvs[0].x = frontX * dTX;
			uvs[0].y = (frontY * dTY) + dTY; ;

			cols[1] = col1;
			uvs[1].x = (frontX * dTX) + dTX;
			uvs[1].y = (frontY * dTY) + dTY;

			cols[2] = col1;
			uvs[2].x = frontX * dTX;
			uvs[2].y = frontY * dTY; ;

			cols[3] = col1;
			uvs[3].x = (frontX * dTX) + dTX;
			uvs[3].y = frontY * dTY; ;

			// With remainder m = 0.54 and perspective p = 0.36, the left face corners are (-0.9,
			// 0.54), (0, 0.18), (-0.9, -0.54) and (0, -0.9), so its inner edge drops by p toward
			// the centre.
			verti[0].x = -iconWidth;
			verti[0].y = iconHeightMinusPerspectiveAmount;
			verti[0].z = zDepth;

			verti[1].x = 0.0f;
			verti[1].y = iconHeightMinusPerspectiveAmount - iconHeightPerspectiveAmount;
			verti[1].z = zDepth;

			verti[2].x = -iconWidth;
			verti[2].y = -iconHeightMinusPerspectiveAmount;
			verti[2].z = zDepth;

			verti[3].x = 0.0f;
			verti[3].y = -iconHeightMinusPerspectiveAmount - iconHeightPerspectiveAmount;
			verti[3].z = zDepth;

			cols[4] = col2;
			// The right face reuses the front tile coordinates unchanged, so the same texture
			// appears on both side faces.
			uvs[4] = uvs[0];

			cols[5] = col2;
			uvs[5] = uvs[1];

			cols[6] = col2;
			uvs[6] = uvs[2];

			cols[7] = col2;
			uvs[7] = uvs[3];

			// The right face mirrors the left about x = 0 and shares the centre edge points.
			verti[4].x = 0.0f;
			verti[4].y = iconHeightMinusPerspectiveAmount - iconHeightPerspectiveAmount;
			verti[4].z = zDepth;

			verti[5].x = iconWidth;
			verti[5].y = iconHeightMinusPerspectiveAmount;
			verti[5].z = zDepth;

			verti[6].x = 0.0f;
			verti[6].y = -iconHeightMinusPerspectiveAmount - iconHeightPerspectiveAmount;
			verti[6].z = zDepth;

			verti[7].x = iconWidth;
			verti[7].y = -iconHeightMinusPerspectiveAmount;
			verti[7].z = zDepth;

			cols[8] = col3;
			uvs[8].x = topX * dTX;
			uvs[8].y = (topY * dTY) + dTY;

			cols[9] = col3;
			uvs[9].x = (topX * dTX) + dTX;
			uvs[9].y = (topY * dTY) + dTY;

			cols[10] = col3;
			uvs[10].x = topX * dTX;
			uvs[10].y = topY * dTY;

			cols[11] = col3;
			uvs[11].x = (topX * dTX) + dTX;
			uvs[11].y = topY * dTY;

			// The top face is a diamond with (0, 0.9) at the top, (±0.9, 0.54) at the sides and
			// (0, 0.18) where it meets the side faces. The whole icon therefore spans y from -0.9
			// to 0.9, the full iconHeight.
			verti[8].x = 0.0f;
			verti[8].y = iconHeightMinusPerspectiveAmount + iconHeightPerspectiveAmount;
			verti[8].z = zDepth;

			verti[9].x = iconWidth;
			verti[9].y = iconHeightMinusPerspectiveAmount;
			verti[9].z = zDepth;

			verti[10].x = -iconWidth;
			verti[10].y = iconHeightMinusPerspectiveAmount;
			verti[10].z = zDepth;

			verti[11].x = 0.0f;
			verti[11].y = iconHeightMinusPerspectiveAmount - iconHeightPerspectiveAmount;
			verti[11].z = zDepth;

			mesh.vertices = verti;
			mesh.uv = uvs;
			mesh.colors = cols;
			// Each group of six indices draws one face as two triangles, offset by 4 per face.
			mesh.triangles = new int[]
			{
				0,
				1,
				2,
				1,
				3,
				2,
				4,
				5,
				6,
				5,
				7,
				6,
				8,
				9,
				10,
				9,
				11,
				10
			};

			mesh.RecalculateNormals();
		}
		#endregion
    }
}
