/*
 * Holds one terrain chunk as padded 3D arrays of block values and of sun and block-light levels,
 * and turns them into a three-submesh Unity mesh with per-vertex light colours. Init resets a
 * pooled instance, and CreateChunk then fills it from the world file or a terrain generator,
 * spawns entities and runs a first sunlight pass. A build goes from InitRebuild, which copies
 * neighbour border cells and propagates light, through RebuildIncremental slices to FinishRebuild;
 * Relight then writes the vertex colours. Many working buffers and the BlockBase cursors are
 * static, so one chunk's rebuild or relight must finish before another starts. Save and Load write
 * and read the block values at a per-chunk offset in the shared world stream.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;
using Microsoft.Xna.Framework;

using BoundingBox = Microsoft.Xna.Framework.BoundingBox;
using Ray = Microsoft.Xna.Framework.Ray;
using Vector3 = UnityEngine.Vector3;
using Vector2 = UnityEngine.Vector2;
using Color = UnityEngine.Color;
using NWRandom = global::SollaRio.NWRandom;

using Discovery.Objects;
using Discovery.TerrainGenerators;
using Discovery.SollaRio;
using Discovery.SpecialBlocks;

using System.Runtime.InteropServices;

namespace Discovery
{
  //--------------------------------------------------------------------------
  public class Chunk : IDisposable, ICachedInstance
  {
    /// <summary>
    /// Written as the first header value of each saved chunk record; Load reads it and the rest of
    /// the header and discards them.
    /// </summary>
    private const int MAGIC_CHUNK_NUMBER = 1234567890;

    /// <summary>
    /// Fixed dimensions of the padded cell grid. Interior cells are indexed 1..mChunkSize and
    /// 1..mChunkHeight with a one-cell border on each side, so these sizes fit a chunk of up to 16
    /// x 64 x 16 cells.
    /// </summary>
    internal const int xdim = 18;
    internal const int ydim = 66;  // We need one different lighting calculations below the chunk
    internal const int zdim = 18;

    // XL Values are used for lights area checks
    private const int xdimXL = 50;
    private const int ydimXL = 66;
    private const int zdimXL = 50;

    /// <summary>
    /// Block-light work queues indexed by brightness 0 to 15. Each list holds local cell positions
    /// waiting to spread that brightness, and PropagateBlockLights drains them from 15 downwards.
    /// </summary>
    List<Vector3>[] mLightToPropagate;
    /// <summary>
    /// Light sources placed in this chunk, in unpadded local coordinates. Neighbours read this list
    /// through InitLightsFromChunk, and entries are disposed when removed or when the containers
    /// are reset.
    /// </summary>
    List<LightCube> mLights;
    List<NWParticle> mLightDebug;

    /// <summary>
    /// Passed as the starting value of every LightCube. InitLightsFromChunk uses it as the reach
    /// beyond the chunk edge, and InformLightChangeToNeighbours uses it as the split point inside
    /// the chunk.
    /// </summary>
    static byte lightIntensity = 8; // max light intensity a block emits
    // debug stuff
    static bool[] mBrightnessCheck = new bool[165000];

    /// <summary>
    /// Hash codes of light positions already queued during one PropagateBlockLightsInitially call,
    /// so that a light seen through several neighbours is queued only once; cleared at the start of
    /// each call.
    /// </summary>
    HashSet<int> mLightHash;

    /// <summary>
    /// Scratch buffers shared by all chunks. Relight fills them with light levels scaled from 0..15
    /// to 0..1 and hands them to BlockBase.
    /// </summary>
    private static float[] LA_Sun_float = new float[21384]; // xdim * ydim * zdim
    private static float[] LA_Lights_float = new float[21384]; // xdim * ydim * zdim

    /// <summary>
    /// Strides of the padded grid used by get1DIndex: y is contiguous, x steps by ydim (66) and z
    /// by xdim * ydim (1188). Example: cell (x 2, y 5, z 3) is 3 * 1188 + 2 * 66 + 5 = 3701.
    /// </summary>
    internal static int zoffset = xdim * ydim;
    internal static int xoffset = ydim;
    /// <summary>
    /// Strides of the larger 50 x 66 x 50 grid behind the static mBrightnessCheck (50 * 66 * 50 =
    /// 165000 entries), which covers this chunk and the surrounding area that block light can
    /// reach.
    /// </summary>
    private static int zoffsetXL = xdimXL * ydimXL;
    private static int xoffsetXL = ydimXL;

    int mChunkSize;    //< dimension of the chunk, (0 -> 1 x mChunkSize); Avoid price "Terrain.ChunkSize" getter call
    int mChunkHeight;  //< dimension of the chunk, (0 -> 1 x mChunkHeight); Avoid price "Terrain.MapHeight" getter call

    /// <summary>  Offset by one in each dimension to get the borders for retaining full lightning from the neighbour chunks </summary>
    public int[] mChunkCubeArray;
    /// <summary>
    /// Per-cell sunlight level 0..15 in the same padded layout as mChunkCubeArray;
    /// BlendInNeighbourChunks copies the border cells from the neighbours.
    /// </summary>
    public byte[] mChunkLightArray_Sun;
    /// <summary>
    /// Per-cell block-light level 0..15 in the same layout; PropagateBlockLightsInitially zeroes it
    /// and then refills it.
    /// </summary>
    public byte[] mChunkLightArray_Lights;
    /// <summary>
    /// One value per column of the 18 x 18 padded footprint (324 entries). CreateChunk indexes it
    /// as z + x * 18 to limit where entities spawn.
    /// </summary>
    public float[] mChunkTemperature;

    public GameObject mGameObject;                      //< Reference in GameWorld

    // We use these for looping and don't store the actual verts / tri in the Chunk
    static Vector3[] mVertices = new Vector3[65000];
    /// <summary>
    /// These static build buffers are shared by every chunk. BlockBase appends into them between
    /// InitRebuild and FinishRebuild, and FinishRebuild copies out only the used prefix.
    /// </summary>
    static Vector2[] mTexCoords = new Vector2[65000];
    static Color[] mColors = new Color[65000];
    /// <summary>
    /// Three index streams, one per submesh: solid, transparent and water, in the order
    /// FinishRebuild assigns them.
    /// </summary>
    static int[] mChunkIndeces = new int[64000];
    static int[] mChunkIndecesTransparent = new int[64000];
    static int[] mChunkWaterIndecesTransparent = new int[64000];

    int mVertCount;                 //< number of verticies
    int mIndexCount;                //< solid index count
    int mIndexTransCount;           //< transparent index count
    int mIndexWaterTransCount;      //< water transparent index count
    int mChunkVBTriangleCount;      //< total triangle count solid
    int mChunkTransparentVBTriangleCount;  //< total triangle count transparent
    int mChunkWaterTransparentVBTriangleCount;  //< total triangle count water transparent

    /// <summary>
    /// Going by the accessors, [1] and [7] cover z beyond the high and low edges and [5] and [3]
    /// cover x beyond them. The corners are [2] (x high, z high), [8] (x high, z low), [0] (x low,
    /// z high) and [6] (x low, z low).
    /// </summary>
    public Chunk[] mConNeighb;        //< Chunkarray of 9 with ChunkReferences; [4] is mine (0 1 2 / 3 4 5 / 6 7 8)

    // Chunk positions in global space
    public BoundingBox mAABB;          //< Chunk bounding box min-max in global space (used for culling)
    public Vector3 mChunkCenter;        //< Position of the chunk in global space (center of the chunk)
    public int mX;                      //< Chunk position in the map X
    public int mZ;                      //< Chunk position in the map Z
    public int mIndex;                 //< Chunk index in the terrain

    /// <summary> Global chunk position offset; usually multiple of the chunkSize </summary>
    public Vector3 mChunkPositionOffset;
    /// <summary>
    /// Set in CreateChunk to the same box as mAABB; Pick tests rays against this one.
    /// </summary>
    public BoundingBox mBoundingBox;

    /// <summary> Meta data, attached to the chunk, like entities... </summary>
    public MetaData mChunkMetaData;

    bool mActive = false;               //< Chunk Only draw / update when Active

    float mFade = 0;                    //< From 0 to 1, 1 if fully faded in
    float mFadeSpeed = 0.5f;            //< Speed for fade-in

    bool mIsActiveChunk = false;        //< Active Chunks will be hold in Memory and even written to file if terrain released

    /// <summary> The Terrain that holds this chunk </summary>
    Terrain mParentTerrain;

    /// <summary>
    /// Counts voxel steps taken by Pick calls on any chunk; it is only incremented in this class.
    /// </summary>
    public static int mRayCount = 0;

    // global graphic variables
    bool mDirty = false;                //< This is set when sth changed (create / destroy block materials)

    /// <summary>
    /// Set by ResetBuffers and cleared by FinishRebuild. InitRebuild skips an unforced rebuild when
    /// geometry exists and this flag is false.
    /// </summary>
    public bool mNeedsRebuild = false;
    /// <summary>
    /// Set by FinishRebuild and by light changes in neighbouring chunks; Relight clears it when it
    /// finishes.
    /// </summary>
    public bool mNeedsRelight = false;
    /// <summary>
    /// The next padded z slice (1..mChunkSize) for RebuildIncremental; it equals mChunkSize + 1
    /// once every slice is built.
    /// </summary>
    internal int mLastRebuildZ = 1;

    List<ActiveCube> mActiveObjects;    //<Active Blocks inside the Chunk, e.g Torch

    /// <summary>
    /// Seeded with mIndex in Init; CreateChunk draws its spawn decisions from it.
    /// </summary>
    NWRandom mChunkRand = null;

    float mMSec;                        //< Chunk msec
    float mLastShadeTime;               //< mMSec, when shadows has been calculated

    /// <summary>
    /// Uses an x-fastest order with the strides set in the constructor: x + y * (size + 2) + z *
    /// (size + 2) * (height + 2). Its results are not interchangeable with get1DIndex, which is
    /// y-fastest and addresses the chunk arrays elsewhere in this class.
    /// </summary>
    public int GetArrayIndexFromXYZ(int x, int y, int z)
    {
      return x + (y * mYStride) + (z * mZStride);
    }

    /// <summary> With this instance count we know whether we have already instances that can be reused </summary>
    public static int instanceCount = 0;

    /// <summary> Was Rebuild finished? </summary>
    internal bool mRebuilding = true;

    /// <summary> Z Stride across edges </summary>
    private int mZStride;

    /// <summary> Y Stride across edges </summary>
    private int mYStride;

    /// <summary> Crating a chunk initialized the mesh and - if available - loads the chunk-data from filesystem </summary>
    public Chunk()
    {
      // Nine slots so the 3 x 3 neighbourhood can be addressed directly; Init sets slot 4 to this
      // chunk.
      mConNeighb = new Chunk[9];

      mLights = new List<LightCube>();
      mLightDebug = new List<NWParticle>();
      mLightHash = new HashSet<int>();

      mFade = 0.0f;
      mFadeSpeed = 0.5f;

      // The fixed xdim, ydim and zdim arrays must hold mChunkSize + 2 and mChunkHeight + 2 cells,
      // so these values must stay within 16 and 64.
      mChunkSize = Terrain.ChunkSize;
      mChunkHeight = Terrain.MapHeight;

      mActiveObjects = new List<ActiveCube>();

      mChunkCubeArray = new Int32[xdim * ydim * zdim];

      mChunkLightArray_Sun = new byte[xdim * ydim * zdim];
      mChunkLightArray_Lights = new byte[xdim * ydim * zdim];

      // These strides serve GetArrayIndexFromXYZ only; the chunk arrays themselves are addressed
      // through get1DIndex.
      mYStride = mChunkSize + 2;
      mZStride = (mYStride) * (mChunkHeight + 2);
      mChunkTemperature = new float[324];

      // instanceCount gives each pooled GameObject a distinct placeholder name until Init renames
      // it.
      mGameObject = new GameObject("Chunk_UNINITIALIZED_" + instanceCount);
      instanceCount++;

      // create Mesh components with appropriate materials
      MeshFilter filter = (MeshFilter)mGameObject.AddComponent("MeshFilter");
      MeshCollider collider = (MeshCollider)mGameObject.AddComponent("MeshCollider");
      MeshRenderer renderer = (MeshRenderer)mGameObject.AddComponent("MeshRenderer");
      // The material order must match the submesh indices set in FinishRebuild: 0 solid, 1
      // transparent, 2 water.
      renderer.sharedMaterials = new Material[] { Game1.Instance.SolidMaterial, Game1.Instance.TransparentMaterial, Game1.Instance.WaterMaterial };

      InitLightPropagationContainers();
      mChunkMetaData = new MetaData();
    }

    /// <summary>
    /// Replaces the sixteen brightness queues, clears the shared static brightness flags and
    /// disposes every light. A reused chunk therefore starts with no light sources before Load or a
    /// generator adds new ones.
    /// </summary>
    internal void InitLightPropagationContainers()
    {
      mLightToPropagate = new List<Vector3>[16];
      for (int i = 0; i < 16; i++)
      {
        mLightToPropagate[i] = new List<Vector3>();
      }

      ResetBrightnessCheck();

      foreach (LightCube light in mLights) { light.Dispose(); }
      mLights.Clear();
    }

    /// <summary>
    /// Clears the flags that all chunks share. This is needed before each propagation pass, because
    /// a flag left set would stop a cell from being queued.
    /// </summary>
    private void ResetBrightnessCheck()
    {
      MemSetBool(mBrightnessCheck, false);
    }

    /// <summary>
    /// Linear search by exact local position; side is not used. Returns null when no light sits at
    /// that cell.
    /// </summary>
    private LightCube GetLightCube(int side, Int32 x, Int32 y, Int32 z)
    {
      int l = mLights.Count;
      List<LightCube> lights = mLights;
      Vector3 pos = new Vector3(x, y, z);
      for (int i = 0; i < l; i++)
      {
        LightCube light = lights[i];
        if (light.mPos == pos)
        {
          return light;
        }
      }
      return null;
    }

    /// <summary>
    /// Flags for relight the neighbours whose cells the light could reach. A light at local z below
    /// lightIntensity (8) flags [7], and one at 8 or more flags [1]; x works the same way with [3]
    /// and [5], and the matching corner is flagged as well. Example: a light at x 2, z 12 flags
    /// [3], [1] and corner [0].
    /// </summary>
    private void InformLightChangeToNeighbours(int z, int x)
    {
      // Lets inform our neighbours to recalc, too
      if (z < lightIntensity) // +z
      {
        if (mConNeighb[7] != null) mConNeighb[7].mNeedsRelight = true;
      }
      if (z >= lightIntensity) // -z
      {
        if (mConNeighb[1] != null) mConNeighb[1].mNeedsRelight = true;
      }
      if (x < lightIntensity) // +x
      {
        if (mConNeighb[3] != null) mConNeighb[3].mNeedsRelight = true;
      }
      if (x >= lightIntensity) // -x
      {
        if (mConNeighb[5] != null) mConNeighb[5].mNeedsRelight = true;
      }
      if (z < lightIntensity && x < lightIntensity) // z+ x+
      {
        if (mConNeighb[6] != null) mConNeighb[6].mNeedsRelight = true;
      }
      if (z < lightIntensity && x >= lightIntensity) // z+ x-
      {
        if (mConNeighb[8] != null) mConNeighb[8].mNeedsRelight = true;
      }
      if (z >= lightIntensity && x < lightIntensity) // z- x+
      {
        if (mConNeighb[0] != null) mConNeighb[0].mNeedsRelight = true;
      }
      if (z >= lightIntensity && x >= lightIntensity) // z- x-
      {
        if (mConNeighb[2] != null) mConNeighb[2].mNeedsRelight = true;
      }
    }

    /// <summary>
    /// Coordinates are unpadded local ones, so the block is read at +1. A LightCube is added only
    /// when the stored value is 0, 50 or 89, and its last argument is false only for 89. The
    /// neighbours are flagged either way.
    /// </summary>
    public void AddLight(int x, int y, int z)
    {
      int cube = mChunkCubeArray[get1DIndex(x + 1, y + 1, z + 1)];
      if (cube == 0 || cube == 50 || cube == 89) // is LIGHT!?
      {
        List<LightCube> lights = mLights;
        LightCube lightCube = new LightCube(new Vector3(x, y, z), lightIntensity, new Vector3(mX * mChunkSize, 0, mZ * mChunkSize), cube != 89);
        lights.Add(lightCube);
      }
      InformLightChangeToNeighbours(z, x);
    }

    /// <summary>
    /// A light must exist at that cell. With none, GetLightCube returns null and the Dispose call
    /// throws. After removal, the neighbours it could reach are flagged.
    /// </summary>
    public void RemoveLight(int x, int y, int z)
    {
      Vector3 posi = new Vector3(x, y, z);
      LightCube light = GetLightCube(0, x, y, z);
      mLights.Remove(light);
      light.Dispose();
      InformLightChangeToNeighbours(z, x);
    }

    /// <summary>
    /// Queues the lights of chunk ch, translated into this chunk's local coordinates, and skips any
    /// more than lightIntensity cells outside this chunk. Example with a chunk size of 16: for the
    /// +x neighbour diff.x is 16, so a light at x 3 lands at 19 and is kept (19 &lt;= 24), while
    /// one at x 10 lands at 26 and is skipped. Returns false for a null chunk or one with no
    /// lights; callers ignore the result.
    /// </summary>
    private bool InitLightsFromChunk(Chunk ch)
    {
      int intensity = lightIntensity;
      if (ch == null) return false;
      List<LightCube> lights = ch.mLights;

      if (lights.Count == 0) return false;
      Vector3 diff = new Vector3(ch.mX * mChunkSize, 0, ch.mZ * mChunkSize) - new Vector3(mX * mChunkSize, 0, mZ * mChunkSize);
      foreach (LightCube lightCube in lights)
      {
        Vector3 point = lightCube.mPos + diff;
        if (point.x > mChunkSize + intensity || point.x < -intensity ||
           point.z > mChunkSize + intensity || point.z < -intensity)
        {
          continue;
        }

        // Each light is queued in the bucket of its own brightness, so brighter sources are spread
        // first.
        List<Vector3> positions = mLightToPropagate[lightCube.mBrightness];

        // Duplicates are detected by the hash code of the translated position.
        int hash = point.GetHashCode();
        if (mLightHash.Contains(hash))
        {
          continue;
        }
        mLightHash.Add(hash);

        positions.Add(point);
      }

      return true;
    }

    /// <summary>
    /// Rebuilds this chunk's block-light array from scratch: it gathers lights from itself and all
    /// eight neighbours, zeroes mChunkLightArray_Lights and floods light outwards. With recursive
    /// set, each neighbour then repeats the work non-recursively, so light crossing a border is
    /// recomputed on both sides.
    /// </summary>
    public void PropagateBlockLightsInitially(bool recursive)
    {
      mLightHash.Clear();
      InitLightsFromChunk(this);
      InitLightsFromChunk(mConNeighb[7]);
      InitLightsFromChunk(mConNeighb[5]);
      InitLightsFromChunk(mConNeighb[1]);
      InitLightsFromChunk(mConNeighb[3]);
      InitLightsFromChunk(mConNeighb[8]);
      InitLightsFromChunk(mConNeighb[6]);
      InitLightsFromChunk(mConNeighb[2]);
      InitLightsFromChunk(mConNeighb[0]);

      // clear old values
      MemSetByte(mChunkLightArray_Lights, 0);

      // The zeroing above must come first, because propagation overwrites a cell only when its
      // current level is at or below the new one.
      PropagateBlockLights();

      if (recursive)
      {
        // also recalc the neighbours
        if (mConNeighb[7] != null) mConNeighb[7].PropagateBlockLightsInitially(false);
        if (mConNeighb[5] != null) mConNeighb[5].PropagateBlockLightsInitially(false);
        if (mConNeighb[1] != null) mConNeighb[1].PropagateBlockLightsInitially(false);
        if (mConNeighb[3] != null) mConNeighb[3].PropagateBlockLightsInitially(false);
        if (mConNeighb[8] != null) mConNeighb[8].PropagateBlockLightsInitially(false);
        if (mConNeighb[6] != null) mConNeighb[6].PropagateBlockLightsInitially(false);
        if (mConNeighb[2] != null) mConNeighb[2].PropagateBlockLightsInitially(false);
        if (mConNeighb[0] != null) mConNeighb[0].PropagateBlockLightsInitially(false);
      }
    }

    /// <summary>
    /// Processes the queues in descending brightness. Each queued cell offers brightness - 1 to its
    /// six neighbours, and cells that accept it are appended to that lower queue, which a later
    /// iteration walks. This keeps the foreach valid, since it never adds to the list it is
    /// enumerating. Level 1 entries are never spread and are cleared after the loop.
    /// </summary>
    private void PropagateBlockLights()
    {
      ResetBrightnessCheck();

      for (byte light = 15; light > 1; light--) // we don't need to propagate 0 and 1 any further
      {
        List<Vector3> pos = mLightToPropagate[light];

        foreach (Vector3 p in pos)
        {
          int xx = (int)p.x;
          int yy = (int)p.y;
          int zz = (int)p.z;

          byte newLight = (byte)(light - 1);

          // x
          PropagateBrightnessToXYZ(xx - 1, yy, zz, newLight);
          PropagateBrightnessToXYZ(xx + 1, yy, zz, newLight);
          // y
          PropagateBrightnessToXYZ(xx, yy - 1, zz, newLight);
          PropagateBrightnessToXYZ(xx, yy + 1, zz, newLight);
          // z
          PropagateBrightnessToXYZ(xx, yy, zz - 1, newLight);
          PropagateBrightnessToXYZ(xx, yy, zz + 1, newLight);
        }

        pos.Clear();
      }
      mLightToPropagate[1].Clear();
    }

    /// <summary>
    /// Offers brightnesslevel to cell (x, y, z) in local unpadded coordinates, which may lie in a
    /// neighbour. Rows outside y 1..mChunkHeight are rejected, and only block types that report
    /// transparency accept light. A cell at or below the new level is written only when it lies
    /// inside this chunk, but it is queued in either case, once per pass, so light can travel
    /// through a neighbour and back in.
    /// </summary>
    private void PropagateBrightnessToXYZ(int x, int y, int z, byte brightnesslevel)
    {
      if (y < 1 || y >= mChunkHeight + 1)
      {
        return;
      }

      int type = GetCubeType(x, y, z);
      if (Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(type))
      {
        byte oldBrightness = (byte)GetCubeLight(x, y, z);
        if (oldBrightness <= brightnesslevel)
        {
          if (x >= 0 && x < mChunkSize && z >= 0 && z < mChunkSize)
          {
            SetCubeLight(x, y, z, brightnesslevel);
          }
          // Shifts x and z by one chunk size so that positions from -mChunkSize upwards get
          // non-negative indices. With a chunk size of 16, x from -16 to 31 maps to 0..47, inside
          // the 50-wide grid.
          int index = get1DIndexXL(x + mChunkSize, y, z + mChunkSize);

          // only add to propagate list if not already buffered
          if (!mBrightnessCheck[index])
          {
            Vector3 pos = new Vector3(x, y, z);
            mLightToPropagate[brightnesslevel].Add(pos);
            mBrightnessCheck[index] = true;
          }
        }
      }
    }

    /// <summary>
    /// Index into the padded 18 x 66 x 18 arrays. Callers pass padded coordinates, so local cell
    /// (0, 0, 0) is get1DIndex(1, 1, 1).
    /// </summary>
    public static int get1DIndex(int x, int y, int z)
    {
      return z * zoffset + x * xoffset + y;
    }

    /// <summary>
    /// Same layout as get1DIndex, for the 50 x 66 x 50 grid of mBrightnessCheck.
    /// </summary>
    public static int get1DIndexXL(int x, int y, int z)
    {
      return z * zoffsetXL + x * xoffsetXL + y;
    }

    /// <summary>
    /// Sets the top border row, y = mChunkHeight + 1, to full sunlight for every column including
    /// the borders, which gives PropagateSunLight a lit layer to pull from.
    /// </summary>
    private void InitSunLight()
    {
      int index = 0;
      for (int z = 0; z < mChunkSize + 2; z++)
      {
        index = z * zoffset + (mChunkHeight + 1);

        for (int x = 0; x < mChunkSize + 2; x++)
        {
          mChunkLightArray_Sun[index] = 15;
          index += xoffset;
        }
      }
    }

    /// <summary>
    /// Computes sunlight top-down in each interior column, from y = mChunkHeight to 0, so the cell
    /// above and the side cells one row higher are already final. A transparent cell gets alpha
    /// times the largest of two sources: the level directly above, or a side neighbour's level one
    /// row up minus 3. A side counts as 0 when the neighbour at the same height holds a nonzero
    /// value, and opaque cells get 0.
    /// </summary>
    private void PropagateSunLight()
    {
      int i = 0;
      Discovery.SpecialBlocks.BlockBase[] mBlockInfo = Game1.Instance.mBlockDefinitions.mBlockInfo;
      bool[] mHasTransparency = Game1.Instance.mBlockDefinitions.mHasTransparency;

      // Init values
      int index;
      int index_z;

      for (int z = 1; z < mChunkSize + 1; z++)
      {
        index_z = z * zoffset;
        for (int x = 1; x < mChunkSize + 1; x++)
        {
          index = index_z + x * xoffset;
          for (int y = mChunkHeight; y >= 0; y--)
          {
            int idx = index + y;
            // The low 10 bits are the block type. The solidity tests below use the raw value
            // instead, so any nonzero value blocks side light.
            int blockNumber = (mChunkCubeArray[idx] & 0x3FF);

            if (mHasTransparency[blockNumber])
            {
              Discovery.SpecialBlocks.BlockBase block = mBlockInfo[blockNumber];
              float alpha = block.mAlphaValue;

              mChunkLightArray_Sun[idx] = 15;

              // left is the cell straight above (idx + 1); front, back, top and bottom are the x -
              // 1, x + 1, z - 1 and z + 1 cells one row up.
              int left = mChunkLightArray_Sun[idx + 1];
              bool solidleft = mChunkCubeArray[idx + 1] > 0;
              int front = (mChunkCubeArray[idx - xoffset] > 0 ? 0 : mChunkLightArray_Sun[idx - xoffset + 1]);
              int back = (mChunkCubeArray[idx + xoffset] > 0 ? 0 : mChunkLightArray_Sun[idx + xoffset + 1]);
              int top = (mChunkCubeArray[idx - zoffset] > 0 ? 0 : mChunkLightArray_Sun[idx - zoffset + 1]);
              int bottom = (mChunkCubeArray[idx + zoffset] > 0 ? 0 : mChunkLightArray_Sun[idx + zoffset + 1]);

              i = 3;

              // Example with alpha 1: open sky gives 15. Under an overhang, with air at the side
              // and 15 above that side, the cell gets 15 - 3 = 12. The cast to byte truncates, so
              // alpha 0.5 on 15 gives 7.
              mChunkLightArray_Sun[idx] = (byte)(alpha * (float)Math.Max(left, Math.Max(top - i, Math.Max(front - i, Math.Max(back - i, bottom - i)))));
            }
            else // cant store light
            {
              mChunkLightArray_Sun[idx] = 0;
            }
          }
        }
      }
    }

    /// <summary>
    /// Runs before meshing. Border cells are copied in first so that sunlight and block-light
    /// propagation see the neighbours' blocks; block lights are then recomputed for this chunk and
    /// its neighbours.
    /// </summary>
    private void PreShade()
    {
      BlendInNeighbourChunks();
      PropagateSunLight();
      PropagateBlockLightsInitially(true);
    }

    private int GetBlockIntensity(int blockType)
    {
      return (blockType >> 10);
    }

    /// <summary>
    /// Reads block light at a local unpadded cell and follows the neighbour links when x or z fall
    /// outside. A corner neighbour is tried first, then the edge neighbours, and each recursive
    /// call checks again. Returns 0 when y is outside 0..mChunkHeight - 1 or when the needed
    /// neighbour is missing.
    /// </summary>
    private int GetCubeLight(int x, int y, int z)
    {
      if (y < 0 || y > mChunkHeight - 1) return 0;
      if (x >= 0 && y >= 0 && z >= 0 && x < mChunkSize && y < mChunkHeight && z < mChunkSize)
      {
        return mChunkLightArray_Lights[get1DIndex(x + 1, y + 1, z + 1)];
      }
      else if (mConNeighb[2] != null && x >= mChunkSize && z >= mChunkSize)
      {
        return mConNeighb[2].GetCubeLight(x - mChunkSize, y, z - mChunkSize);
      }
      else if (mConNeighb[8] != null && x >= mChunkSize && z < 0)
      {
        return mConNeighb[8].GetCubeLight(x - mChunkSize, y, z + mChunkSize);
      }
      else if (mConNeighb[0] != null && x < 0 && z >= mChunkSize)
      {
        return mConNeighb[0].GetCubeLight(x + mChunkSize, y, z - mChunkSize);
      }
      else if (mConNeighb[6] != null && x < 0 && z < 0)
      {
        return mConNeighb[6].GetCubeLight(x + mChunkSize, y, z + mChunkSize);
      }
      else if (x >= 0 && x < mChunkSize)
      {
        if (mConNeighb[1] != null && z >= mChunkSize)
        {
          return mConNeighb[1].GetCubeLight(x, y, z - mChunkSize);
        }
        else if (mConNeighb[7] != null && z < 0)
        {
          return mConNeighb[7].GetCubeLight(x, y, z + mChunkSize);
        }
      }
      else if (z >= 0 && z < mChunkSize)
      {
        if (mConNeighb[5] != null && x >= mChunkSize)
        {
          return mConNeighb[5].GetCubeLight(x - mChunkSize, y, z);
        }
        else if (mConNeighb[3] != null && x < 0)
        {
          return mConNeighb[3].GetCubeLight(x + mChunkSize, y, z);
        }
      }
      return 0;
    }

    /// <summary>
    /// Writes block light using the same neighbour routing as GetCubeLight. A missing neighbour
    /// drops the write, and a negative y returns at once.
    /// </summary>
    private void SetCubeLight(int x, int y, int z, byte brightness)
    {
      if (y < 0) return;
      if (x >= 0 && y >= 0 && z >= 0 && x < mChunkSize && y < mChunkHeight && z < mChunkSize)
      {
        mChunkLightArray_Lights[get1DIndex(x + 1, y + 1, z + 1)] = brightness;
        return;
      }
      else if (mConNeighb[2] != null && x >= mChunkSize && z >= mChunkSize)
      {
        mConNeighb[2].SetCubeLight(x - mChunkSize, y, z - mChunkSize, brightness);
        return;
      }
      else if (mConNeighb[8] != null && x >= mChunkSize && z < 0)
      {
        mConNeighb[8].SetCubeLight(x - mChunkSize, y, z + mChunkSize, brightness);
        return;
      }
      else if (mConNeighb[0] != null && x < 0 && z >= mChunkSize)
      {
        mConNeighb[0].SetCubeLight(x + mChunkSize, y, z - mChunkSize, brightness);
        return;
      }
      else if (mConNeighb[6] != null && x < 0 && z < 0)
      {
        mConNeighb[6].SetCubeLight(x + mChunkSize, y, z + mChunkSize, brightness);
        return;
      }
      else if (mConNeighb[1] != null && z >= mChunkSize)
      {
        mConNeighb[1].SetCubeLight(x, y, z - mChunkSize, brightness);
        return;
      }
      else if (mConNeighb[7] != null && z < 0)
      {
        mConNeighb[7].SetCubeLight(x, y, z + mChunkSize, brightness);
        return;
      }
      else if (mConNeighb[5] != null && x >= mChunkSize)
      {
        mConNeighb[5].SetCubeLight(x - mChunkSize, y, z, brightness);
        return;
      }
      else if (mConNeighb[3] != null && x < 0)
      {
        mConNeighb[3].SetCubeLight(x + mChunkSize, y, z, brightness);
        return;
      }
    }

    /// <summary>
    /// Recomputes vertex colours for the existing mesh without rebuilding geometry. It copies
    /// neighbour borders, converts both light arrays to 0..1 floats in the static buffers,
    /// publishes them on BlockBase with the cube array, and lets each non-air interior block write
    /// colours into mColors from vertex 0 upwards in the same z, x, y cell order as
    /// RebuildIncremental. An inactive chunk is left unchanged; one with no vertices only updates
    /// its time stamps.
    /// </summary>
    public void Relight()
    {
      if (!Active)
      {
        UnityEngine.Debug.LogError("Relight althoug hnot active!!!");
        return;
      }

      mMSec = (float)Game1.Instance.Sky.mMSec;
      mLastShadeTime = mMSec;

      if (this.mVertCount == 0)
      {
        // no geometry built yet
        return;
      }

      BlockTypeDefinitions blockTypes = Game1.Instance.mBlockDefinitions;

      // Allows Cross-over lighting calculations!
      BlendInNeighbourChunks();
      UnityEngine.Vector4 colLight = UnityEngine.Vector4.one;
      // Sky light colour, passed by reference to every block's LightCubeGeometry.
      colLight = Game1.Instance.Sky.mColorLight.ToVector4();

      BlockBase.currVertIndex = 0;
      BlockBase.vertArrayToLight = mColors;

      // Converts every padded cell, borders included, so edge blocks can read light from the
      // neighbour cells. Example: level 12 becomes 0.8.
      for (int z = 0; z < mChunkSize + 2; z++)
      {
        int i1 = z * zoffset;
        for (int x = 0; x < mChunkSize + 2; x++)
        {
          int i2 = i1 + x * xoffset;
          for (int y = 0; y < mChunkHeight + 2; y++)
          {
            int idx = i2 + y;

            LA_Sun_float[idx] = mChunkLightArray_Sun[idx] / 15f;
            LA_Lights_float[idx] = mChunkLightArray_Lights[idx] / 15f;
          }
        }
      }

      BlockBase.sChunkCubeArray = mChunkCubeArray;
      BlockBase.LA_Lights_float = LA_Lights_float;
      BlockBase.LA_Sun_float = LA_Sun_float;

      for (int z = 1; z < mChunkSize + 1; z++)
      {
        int i1 = z * zoffset;
        for (int x = 1; x < mChunkSize + 1; x++)
        {
          int i2 = i1 + x * xoffset;
          for (int y = 1; y < mChunkHeight + 1; y++)
          {
            int idx = i2 + y;

            int type = mChunkCubeArray[idx];

            if (type != 0)
            {
              BlockBase blockInfo = blockTypes.GetBlockInfo(type);
              if (blockInfo != null)
              {
                blockInfo.LightCubeGeometry(ref colLight, type, idx);
              }
            } // not air
          }
        }
      }
      MeshFilter mf = mGameObject.GetComponent<MeshFilter>();
      Mesh mesh = mf.sharedMesh;

      // Bug in unity? if the size of vertices aray is > count Unity16 throws IndexOutOfRange
      Color[] lightvertarray = new Color[mVertCount];

      System.Array.Copy(mColors, lightvertarray, mVertCount);

      // Exactly mVertCount colours are copied, matching the vertex count that FinishRebuild set.
      mesh.colors = lightvertarray;
      mNeedsRelight = false;
    }

    public GameObject GO
    { get { return mGameObject; } }

    /// <summary>
    /// Sum over all three submeshes, taken from the last FinishRebuild.
    /// </summary>
    public int ChunkTriangleCount
    {
      get { return mChunkVBTriangleCount + mChunkTransparentVBTriangleCount + mChunkWaterTransparentVBTriangleCount; }
    }

    /// <summary>
    /// True when all eight surrounding slots are linked; slot 4 is not checked. ResetBuffers uses
    /// it to decide whether a rebuild can run now.
    /// </summary>
    public bool IsFullConnected
    {
      get
      {
        return mConNeighb[7] != null && mConNeighb[8] != null && mConNeighb[6] != null && mConNeighb[5] != null &&
        mConNeighb[2] != null && mConNeighb[0] != null && mConNeighb[3] != null && mConNeighb[1] != null;
      }
    }

    /// <summary> </summary>
    public bool Visible
    {
      // Hiding resets the fade, so the chunk fades in again when shown; the GameObject's active
      // state follows the flag.
      set
      {
        mActive = value;
        if (!mActive) mFade = 0;
        mGameObject.SetActive(mActive);
      }
      get { return mActive; }
    }

    /// <summary> Clorar refs to neigbours, materials, marking neigbours for recreation </summary>
    public void ClearReferences()
    {
      // Unlinks each neighbour in both directions. The back-link index is always 8 minus this
      // slot: 7 and 1, 8 and 0, 5 and 3, 2 and 6.
      if (mConNeighb[7] != null) mConNeighb[7].mConNeighb[1] = null;
      mConNeighb[7] = null;
      if (mConNeighb[8] != null) mConNeighb[8].mConNeighb[0] = null;
      mConNeighb[8] = null;
      if (mConNeighb[5] != null) mConNeighb[5].mConNeighb[3] = null;
      mConNeighb[5] = null;
      if (mConNeighb[2] != null) mConNeighb[2].mConNeighb[6] = null;
      mConNeighb[2] = null;
      if (mConNeighb[1] != null) mConNeighb[1].mConNeighb[7] = null;
      mConNeighb[1] = null;
      if (mConNeighb[0] != null) mConNeighb[0].mConNeighb[8] = null;
      mConNeighb[0] = null;
      if (mConNeighb[3] != null) mConNeighb[3].mConNeighb[5] = null;
      mConNeighb[3] = null;
      if (mConNeighb[6] != null) mConNeighb[6].mConNeighb[2] = null;
      mConNeighb[6] = null;


      // unregister entities before destruction
      foreach (BaseEntity e in mChunkMetaData.mEntities)
      {
        // Entities attached to this chunk are removed from the terrain's entity manager before the
        // list is cleared.
        mParentTerrain.EntityManager.RemoveEntity(e);
      }

      mChunkMetaData.mEntities.Clear();

      MeshFilter filter = mGameObject.GetComponent<MeshFilter>();
      // Destroys the render mesh immediately; FinishRebuild may have given the collider the same
      // mesh instance.
      UnityEngine.Object.DestroyImmediate(filter.sharedMesh);
      filter.mesh = null;

      MeshCollider collider = mGameObject.GetComponent<MeshCollider>();
      if (collider.sharedMesh != null)
      {
        UnityEngine.Object.DestroyImmediate(collider.sharedMesh);
      }
    } // ClearReferences();

    /// <summary>
    /// Unlinks the neighbours, frees the meshes and then destroys the GameObject itself.
    /// </summary>
    public void Dispose()
    {
      ClearReferences();
      UnityEngine.Object.DestroyImmediate(mGameObject);
    }

    public void Reset()
    {
    }

    /// <summary>
    /// Turning a chunk inactive destroys its mesh but leaves it Visible; turning it active makes it
    /// visible. Relight refuses to run on an inactive chunk.
    /// </summary>
    public bool Active
    {
      set
      {
        mIsActiveChunk = value;
        if (!mIsActiveChunk)
        {
          MeshFilter filter = mGameObject.GetComponent<MeshFilter>();
          if (filter.sharedMesh != null)
          {
            // actually hide the chunk
            UnityEngine.Object.DestroyImmediate(filter.sharedMesh);
            UnityEngine.Debug.Log("Meshes for Chunk " + mX + " / " + mZ + " destroyed, because of inactive");
          }
        }
        else
        {
          Visible = true;
        }
      }
      get { return mIsActiveChunk; }
    } // Active

    public Terrain ParentTerrain
    {
      get { return mParentTerrain; }
    }

    public bool Dirty
    {
      set
      {
        mDirty = value;
        // Each chunk is queued in DirtyChunks at most once; Save removes it once written.
        if (mDirty && mParentTerrain != null && !mParentTerrain.DirtyChunks.Contains(this))
        {
          mParentTerrain.DirtyChunks.Add(this);
        }
      }
      get { return mDirty; }
    }

    // return the active Objects
    public List<ActiveCube> ActiveObjects
    {
      get { return mActiveObjects; }
    }

    public NWRandom ChunkRand
    {
      get { return mChunkRand; }
    }

    public float MSec
    {
      get { return mMSec; }
      set { mMSec = value; }
    }

    public float LastShadeTime
    {
      get { return mLastShadeTime; }
    }

    /// <summary>
    /// Fills a bool array by writing up to the first 4096 entries one at a time, then block-copying
    /// that prefix forward in 4096-byte steps. Bools take one byte, so byte and element offsets
    /// match. For the 165000-entry mBrightnessCheck this takes 40 copies, the last of 1160 bytes.
    /// </summary>
    public static void MemSetBool(bool[] array, bool value)
    {
      if (array == null)
      {
        throw new ArgumentNullException("array");
      }
      int i = 0;
      int len = Math.Min(4096, array.Length);
      // first copy the values in sequentially
      while (i < len)
      {
        array[i++] = value;
      }
      len = array.Length;
      for (; i < len; i += 4096)
      {
        Buffer.BlockCopy(array, 0, array, i, Math.Min(4096, len - i));
      }
    }

    /// <summary>
    /// Same scheme for byte arrays, where each element is also one byte.
    /// </summary>
    public static void MemSetByte(byte[] array, byte value)
    {
      if (array == null)
      {
        throw new ArgumentNullException("array");
      }
      int i = 0;
      int len = Math.Min(4096, array.Length);
      // first copy the values in sequentially
      while (i < len)
      {
        array[i++] = value;
      }
      len = array.Length;
      for (; i < len; i += 4096)
      {
        Buffer.BlockCopy(array, 0, array, i, Math.Min(4096, len - i));
      }
    }

    /// <summary>
    /// Same scheme for ints, but Buffer.BlockCopy counts bytes, so the length is Length * 4. The
    /// loop writes the first 4096 ints, then copies the first 4096 bytes (1024 ints) to byte
    /// offsets 4096, 8192 and so on, rewriting the same value. For the 21384-int cube array this
    /// spans 85536 bytes.
    /// </summary>
    public static void MemSetInt(int[] array, int value)
    {
      if (array == null)
      {
        throw new ArgumentNullException("array");
      }
      int i = 0;
      int bytevalue = array.Length * 4;
      int len = Math.Min(4096, bytevalue);
      // first copy the values in sequentially
      while (i < len)
      {
        array[i++] = value;
      }
      len = bytevalue;
      for (; i < len; i += 4096)
      {
        Buffer.BlockCopy(array, 0, array, i, Math.Min(4096, len - i));
      }
    }

    /// <summary>
    /// Prepares a pooled chunk for map position (xPos, zPos). It resets flags, counts and links,
    /// points slot 4 at itself, disposes old lights, and zeroes the cube array so border cells read
    /// 0 until neighbours are blended in. It then seeds the random source from the chunk index and
    /// loads or generates the blocks through CreateChunk.
    /// </summary>
    public void Init(Terrain parent, int xPos, int zPos)
    {
      mGameObject.name = "Chunk_" + xPos + "_" + zPos;
      mMSec = 0;
      mLastShadeTime = 0;
      mDirty = false;
      mNeedsRebuild = false;
      mNeedsRelight = false;

      mParentTerrain = parent;

      mX = xPos;
      mZ = zPos;
      // GetIndexByChunkCoord
      mIndex = parent.GetIndexByChunkCoord(mX, mZ);

      mConNeighb[7] = null;
      mConNeighb[8] = null;
      mConNeighb[5] = null;
      mConNeighb[2] = null;
      mConNeighb[1] = null;
      mConNeighb[0] = null;
      mConNeighb[3] = null;
      mConNeighb[6] = null;
      mConNeighb[4] = this;

      mActiveObjects.Clear();

      mChunkVBTriangleCount = 0;
      mChunkTransparentVBTriangleCount = 0;
      mChunkWaterTransparentVBTriangleCount = 0;

      mVertCount = 0;
      mIndexCount = 0;
      mIndexTransCount = 0;
      mIndexWaterTransCount = 0;

      // User blocks are inited in "CreateChunk()"
      InitLightPropagationContainers();
      MemSetInt(mChunkCubeArray, 0);

      mChunkRand = new NWRandom(mIndex);
      CreateChunk();
    }  // Init(...)

    /// <summary>
    /// Fills the blocks from the world file when this index has a saved record, and otherwise from
    /// the generator the terrain selects. It then restores or creates the chunk's metadata, sets
    /// the bounding boxes and runs the first sunlight pass; borders and block lights wait for
    /// PreShade.
    /// </summary>
    public void CreateChunk()
    {
      mChunkVBTriangleCount = 0;

      int xoff = mX * mChunkSize;
      int zoff = mZ * mChunkSize;

      mChunkPositionOffset = new Vector3(mX * mChunkSize, 0, mZ * mChunkSize);
      mBoundingBox = new BoundingBox(mChunkPositionOffset, mChunkPositionOffset + new Vector3(mChunkSize, mChunkHeight, mChunkSize));

      // Try to load from memory or file:
      bool loaded = this.Load();
      if (!loaded)
      {
        // Generators fill the chunk's arrays directly; any type other than extended or flat land
        // uses BasicTerrain.
        switch (mParentTerrain.ChunkGenerationType)
        {
          case Terrain.TerrainGenerationType.TG_Extended:
            ExtendedTerrain.GenerateChunk(this);
            break;

          case Terrain.TerrainGenerationType.TG_FlatLand:
            FlatLand.GenerateChunk(this);
            break;

          default:
            BasicTerrain.GenerateChunk(this);
            break;
        }
      } // chunkCubeArray.Load()

      // Metadata outlives the chunk in MetadataIndexMap. Entities saved as text are recreated
      // once, and the text is then cleared so they are not created twice.
      if (mParentTerrain.MetadataIndexMap.TryGetValue(mIndex, out mChunkMetaData))
      {
        mChunkMetaData.mChunkX = mX;
        mChunkMetaData.mChunkZ = mZ;
        // re-add entities
        if (mChunkMetaData.mEntityData != string.Empty)
        {
          List<BaseEntity> entities = mParentTerrain.EntityManager.CreateEntities(mChunkMetaData.mEntityData);
          mChunkMetaData.mEntityData = string.Empty;
          foreach (BaseEntity e in entities)
          {
            mChunkMetaData.mEntities.Add(e);
          }
        }
      }
      else
      {
        // On a first visit, new metadata is registered and entities may be spawned.
        mChunkMetaData = new MetaData();
        mParentTerrain.MetadataIndexMap[mIndex] = mChunkMetaData;
        mChunkMetaData.mChunkX = mX;
        mChunkMetaData.mChunkZ = mZ;

        // create entities for this chunk
        double spawnChance = mChunkRand.NextDouble();
        if (mParentTerrain != null &&
            spawnChance < 0.325 &&
            mParentTerrain.EnvironmentMode == Terrain.EnvironmentBehaviorMode.EM_Animals)
        {
          int e = (mChunkRand.Next(Int16.MaxValue) % (BaseEntity.EntityCount - 1)) + 1; // zero is player

          int eCount = (mChunkRand.Next(Int16.MaxValue) % 3) + 1;
          for (int i = 0; i < eCount; i++)
          {
            int x = mChunkRand.Next(mChunkSize - 1);
            int z = mChunkRand.Next(mChunkSize - 1);
            int height = GetXZHeight(x, z) + 1;

            // The temperature index z + x * 18 uses the 18-wide padded footprint. A spawn point is
            // kept only when its temperature lies strictly between the arctic and desert
            // thresholds, so the group may end up smaller or empty.
            if (mChunkTemperature[z + (x * 18)] > ExtendedTerrain.arcticTreshhold && mChunkTemperature[z + (x * 18)] < ExtendedTerrain.desertTreshhold)
            {

              BaseEntity newEntity = mParentTerrain.EntityManager.CreateEntity((BaseEntity.EntityType)e);
              newEntity.mPosition = new Vector3(mX * mChunkSize + x, height, mZ * mChunkSize + z);
              mParentTerrain.EntityManager.AddEntity(newEntity);
              mChunkMetaData.mEntities.Add(newEntity);
            }
          }
        }
      }


      Vector3 bottom = new Vector3(xoff, 0.0f, zoff);
      Vector3 top = bottom + new Vector3(mChunkSize, mChunkHeight, mChunkSize);

      mAABB = new BoundingBox(bottom, top);
      // The centre is the midpoint of the box; Update uses it in place of the player position when
      // there is no player.
      mChunkCenter = (top - bottom) / 2.0f + bottom;
      // InitSunLight must run first so the top row is lit before the downward pass reads it.
      InitSunLight();
      PropagateSunLight();
    }

    /// <summary>
    /// Scans upward from local y 0 in the column and returns the first local y that holds 0.
    /// Example: blocks at 0 to 4 and air at 5 give 5. Returns 0 when no such cell is found in the
    /// scanned range.
    /// </summary>
    public int GetXZHeight(int x, int z)
    {
      int index = get1DIndex(x + 1, 1, z + 1);
      for (int y = 0; y < Terrain.MapHeight - 1; y++)
      {
        if (mChunkCubeArray[index] == 0)
        {
          return y;
        }
        index++;
      }
      return 0; // (should never happen as y = 0 is always bedrock
    }

    /// <summary>
    /// Copies block values and both light levels from the neighbours' outermost interior cells into
    /// this chunk's border cells, so meshing and lighting can look one cell past the edge. Edges
    /// copy whole planes over y 1..mChunkHeight, and corners copy a single column. When a neighbour
    /// is missing, its border cells keep their old values.
    /// </summary>
    public void BlendInNeighbourChunks()
    {
      int myIdx, neighbourIdx;

      // Copy Material between my array and the neighbours array
      if (mConNeighb[1] != null)
      {
        // Neighbour [1]'s first row (z = 1) becomes this chunk's z = mChunkSize + 1 border.
        for (int x = 1; x < (mChunkSize + 1); x++)
        {
          myIdx = get1DIndex(x, 1, 1); //    (1 * zoffset) + (x * xoffset) + 1;
          neighbourIdx = get1DIndex(x, 1, mChunkSize + 1); //    (mChunkSize + 1) * zoffset + (x * xoffset) + 1;
          for (int y = 1; y < (mChunkHeight + 1); ++y)
          {
            mChunkCubeArray[neighbourIdx] = mConNeighb[1].mChunkCubeArray[myIdx];
            mChunkLightArray_Sun[neighbourIdx] = mConNeighb[1].mChunkLightArray_Sun[myIdx];
            mChunkLightArray_Lights[neighbourIdx] = mConNeighb[1].mChunkLightArray_Lights[myIdx];
            myIdx++;
            neighbourIdx++;
          }
        }
      }

      if (mConNeighb[7] != null)
      {
        // Neighbour [7]'s last row (z = mChunkSize) fills the z = 0 border.
        for (int x = 1; x < (mChunkSize + 1); x++)
        {
          myIdx = get1DIndex(x, 1, mChunkSize); //     (mChunkSize) * zoffset + x * xoffset + 1;
          neighbourIdx = get1DIndex(x, 1, 0); //   0 * zoffset + x * xoffset + 1;
          for (int y = 1; y < (mChunkHeight + 1); ++y)
          {
            mChunkCubeArray[neighbourIdx] = mConNeighb[7].mChunkCubeArray[myIdx];
            mChunkLightArray_Sun[neighbourIdx] = mConNeighb[7].mChunkLightArray_Sun[myIdx];
            mChunkLightArray_Lights[neighbourIdx] = mConNeighb[7].mChunkLightArray_Lights[myIdx];
            myIdx++;
            neighbourIdx++;
          }
        }
      }

      if (mConNeighb[5] != null)
      {
        // Here the loop variable x walks z. Neighbour [5]'s x = 1 plane fills the x = mChunkSize +
        // 1 border.
        for (int x = 1; x < (mChunkSize + 1); x++)
        {
          myIdx = get1DIndex(1, 1, x); // x * zoffset + 1 * xoffset + 1;
          neighbourIdx = get1DIndex(mChunkSize + 1, 1, x); // x * zoffset + (mChunkSize + 1) * xoffset + 1;
          for (int y = 1; y < (mChunkHeight + 1); ++y)
          {
            mChunkCubeArray[neighbourIdx] = mConNeighb[5].mChunkCubeArray[myIdx];
            mChunkLightArray_Sun[neighbourIdx] = mConNeighb[5].mChunkLightArray_Sun[myIdx];
            mChunkLightArray_Lights[neighbourIdx] = mConNeighb[5].mChunkLightArray_Lights[myIdx];
            myIdx++;
            neighbourIdx++;
          }
        }
      }

      if (mConNeighb[3] != null)
      {
        // Neighbour [3]'s x = mChunkSize plane fills the x = 0 border.
        for (int x = 1; x < (mChunkSize + 1); x++)
        {
          myIdx = get1DIndex(mChunkSize, 1, x); //  x * zoffset + mChunkSize * xoffset + 1;
          neighbourIdx = get1DIndex(0, 1, x); // x * zoffset + 0 * xoffset + 1;
          for (int y = 1; y < (mChunkHeight + 1); ++y)
          {
            mChunkCubeArray[neighbourIdx] = mConNeighb[3].mChunkCubeArray[myIdx];
            mChunkLightArray_Sun[neighbourIdx] = mConNeighb[3].mChunkLightArray_Sun[myIdx];
            mChunkLightArray_Lights[neighbourIdx] = mConNeighb[3].mChunkLightArray_Lights[myIdx];
            myIdx++;
            neighbourIdx++;
          }
        }
      }

      if (mConNeighb[6] != null)
      {
        // Corner [6]: its column at x = mChunkSize, z = mChunkSize fills this chunk's x = 0, z = 0
        // column, whose y = 1 cell is index 1.
        int i1 = mChunkSize * zoffset;
        int i2 = mChunkSize * xoffset;

        myIdx = i1 + i2 + 1;
        neighbourIdx = 1;
        for (int y = 1; y < (mChunkHeight + 1); ++y)
        {
          mChunkCubeArray[neighbourIdx] = mConNeighb[6].mChunkCubeArray[myIdx];
          mChunkLightArray_Sun[neighbourIdx] = mConNeighb[6].mChunkLightArray_Sun[myIdx];
          mChunkLightArray_Lights[neighbourIdx] = mConNeighb[6].mChunkLightArray_Lights[myIdx];
          myIdx++;
          neighbourIdx++;
        }
      }

      if (mConNeighb[8] != null)
      {
        // Corner [8]: its column at x = 1, z = mChunkSize fills x = mChunkSize + 1, z = 0.
        int i1 = mChunkSize * zoffset;
        int i2 = 1 * xoffset;

        myIdx = i1 + i2 + 1;
        int i3 = (mChunkSize + 1) * xoffset;

        neighbourIdx = 0 * zoffset + i3 + 1;
        for (int y = 1; y < (mChunkHeight + 1); ++y)
        {
          mChunkCubeArray[neighbourIdx] = mConNeighb[8].mChunkCubeArray[myIdx];
          mChunkLightArray_Sun[neighbourIdx] = mConNeighb[8].mChunkLightArray_Sun[myIdx];
          mChunkLightArray_Lights[neighbourIdx] = mConNeighb[8].mChunkLightArray_Lights[myIdx];
          myIdx++;
          neighbourIdx++;
        }
      }

      if (mConNeighb[0] != null)
      {
        // Corner [0]: its column at x = mChunkSize, z = 1 fills x = 0, z = mChunkSize + 1.
        for (int y = 1; y < (mChunkHeight + 1); ++y)
        {
          mChunkCubeArray[get1DIndex(0, y, mChunkSize + 1)] = mConNeighb[0].mChunkCubeArray[get1DIndex(mChunkSize, y, 1)];
          mChunkLightArray_Sun[get1DIndex(0, y, mChunkSize + 1)] = mConNeighb[0].mChunkLightArray_Sun[get1DIndex(mChunkSize, y, 1)];
          mChunkLightArray_Lights[get1DIndex(0, y, mChunkSize + 1)] = mConNeighb[0].mChunkLightArray_Lights[get1DIndex(mChunkSize, y, 1)];
        }
      }
      if (mConNeighb[2] != null)
      {
        // Corner [2]: its column at x = 1, z = 1 fills x = mChunkSize + 1, z = mChunkSize + 1.
        for (int y = 1; y < (mChunkHeight + 1); ++y)
        {
          mChunkCubeArray[get1DIndex(mChunkSize + 1, y, mChunkSize + 1)] = mConNeighb[2].mChunkCubeArray[get1DIndex(1, y, 1)];
          mChunkLightArray_Sun[get1DIndex(mChunkSize + 1, y, mChunkSize + 1)] = mConNeighb[2].mChunkLightArray_Sun[get1DIndex(1, y, 1)];
          mChunkLightArray_Lights[get1DIndex(mChunkSize + 1, y, mChunkSize + 1)] = mConNeighb[2].mChunkLightArray_Lights[get1DIndex(1, y, 1)];
        }
      }
    }

    /// <summary> Prepares the starting of a incremental rebuild </summary>
    /// <param name="forced"></param>
    internal bool InitRebuild(bool forced)
    {
      // An unforced call does nothing when geometry exists and no rebuild was requested; the first
      // build, with mVertCount 0, always proceeds.
      if (mVertCount > 0 && !forced && !mNeedsRebuild)
      {
        return false;
      }

      mRebuilding = true;

      // Lighting is recomputed before meshing. This also blends in the borders, which
      // CreateCubeGeometry reads for cells on the edge.
      PreShade();

      mMSec = (float)Game1.Instance.Sky.mMSec;
      mLastShadeTime = mMSec;

      mVertCount = 0;
      mIndexCount = 0;
      mIndexTransCount = 0;
      mIndexWaterTransCount = 0;

      // Points the static BlockBase cursors at this chunk's counts (all 0) and at the shared
      // static buffers. These statics carry the build across RebuildIncremental calls, so no other
      // chunk may start a build before FinishRebuild.
      BlockBase.sChunkCubeArray = mChunkCubeArray;

      BlockBase.currVertIndex = mVertCount;
      BlockBase.vertArrayToAdd = mVertices;

      BlockBase.texArrayToAdd = mTexCoords;

      BlockBase.currIndex = mIndexCount;
      BlockBase.indexArrayToAdd = mChunkIndeces;

      BlockBase.currTransIndex = mIndexTransCount;
      BlockBase.indexTransArrayToAdd = mChunkIndecesTransparent;

      BlockBase.currWaterIndex = mIndexWaterTransCount;
      BlockBase.indexWaterArrayToAdd = mChunkWaterIndecesTransparent;

      // Starts at the first interior z slice.
      mLastRebuildZ = 1;
      return true;
    }

    /// <summary>
    /// Runs a whole build in one call by passing mChunkSize + 1 as the end slice.
    /// </summary>
    internal void Rebuild(bool forced)
    {
      // Just start one "slot"
      if (!InitRebuild(forced)) { return; }

      // RunRebuild one ("slot")
      int nextRebuildZ = mChunkSize + 1;

      RebuildIncremental(nextRebuildZ);
    }

    // Only creates 1 Z-Cycle per call
    internal bool RebuildIncremental(int nextRebuildZ)
    {
      // Builds z slices from mLastRebuildZ up to but not including nextRebuildZ, capped at
      // mChunkSize + 1. Returns true once every slice is built, after FinishRebuild. Example with
      // a chunk size of 16: calls with 5, 9, 13 and 17 build slices 1-4, 5-8, 9-12 and 13-16, and
      // only the last returns true. Later calls return true at once.
      if (mLastRebuildZ == mChunkSize + 1)
      {
        return true;
      }
      if (nextRebuildZ > mChunkSize + 1)
      {
        nextRebuildZ = mChunkSize + 1;
      }

      int x = mX * mChunkSize;
      int z = mZ * mChunkSize;
      // x and z are the world coordinates of the current cell; z skips ahead past slices already
      // built.
      z += mLastRebuildZ - 1; // Fast forward starting rebuild z position for incremental build

      BlockBase[] mBlockInfo = Game1.Instance.mBlockDefinitions.mBlockInfo;

      for (int j = mLastRebuildZ; j < nextRebuildZ; j++)
      {
        x = mX * mChunkSize;
        int zi = j * zoffset;
        for (int k = 1; k < mChunkSize + 1; k++)
        {
          int xi = zi + (k * xoffset);
          for (int l = 1; l < mChunkHeight + 1; l++)
          {
            int index = xi + l;

            int type = mChunkCubeArray[index];
            if (type == 0) // Air always returns false
            {
              continue;
            }

            // The low 10 bits select the block definition; the full value goes to the block by
            // reference.
            BlockBase blockInfo = mBlockInfo[type & 0x3FF];

            int newtype = mChunkCubeArray[index];

            // Neighbour values are passed in the order x - 1, x + 1, y - 1, y + 1, z + 1, z - 1.
            // At the chunk edge, border cells supply them, which is why borders are blended first.
            blockInfo.CreateCubeGeometry
            (
              x,
              l,
              z,
              ref newtype,
              mChunkCubeArray[index - xoffset],
              mChunkCubeArray[index + xoffset],
              mChunkCubeArray[index - 1],
              mChunkCubeArray[index + 1],
              mChunkCubeArray[index + zoffset],
              mChunkCubeArray[index - zoffset]
            );

            // The block may change its stored value while creating geometry, so the value is
            // written back here.
            mChunkCubeArray[index] = newtype;
          } // ydim
          x++;
        } // xdim
        z++;
      } // zdim

      // Keeps mLastRebuildZ from moving backwards when nextRebuildZ is not larger.
      if (nextRebuildZ > mLastRebuildZ)
      {
        mLastRebuildZ = nextRebuildZ;
      }

      // Finalize building when we create the last chunk
      if (mLastRebuildZ == mChunkSize + 1)
      {
        FinishRebuild();
        return true;
      }
      return false;
    }

    /// <summary>
    /// Reads the final counts from the static BlockBase cursors, copies each used prefix into an
    /// exact-size array and builds a three-submesh mesh that replaces the old one. When collision
    /// is enabled, the collider gets the same mesh. The chunk is then marked for relight, because
    /// the new mesh has no colours yet.
    /// </summary>
    private void FinishRebuild()
    {
      Mesh mesh = new Mesh();
      MeshFilter mf = mGameObject.GetComponent<MeshFilter>();

      mesh.name = mGameObject.name;
      mesh.subMeshCount = 3;

      mVertCount = BlockBase.currVertIndex;
      mIndexCount = BlockBase.currIndex;

      mIndexTransCount = BlockBase.currTransIndex;
      mIndexWaterTransCount = BlockBase.currWaterIndex;

      // Every three indices form one triangle; example: 3000 solid indices give 1000 triangles.
      mChunkVBTriangleCount = mIndexCount / 3;
      mChunkTransparentVBTriangleCount = mIndexTransCount / 3;
      mChunkWaterTransparentVBTriangleCount = mIndexWaterTransCount / 3;

      // Bug in unity? if the size of vertices aray is > count Unity16 throws IndexOutOfRange
      Vector3[] vertarray = new Vector3[mVertCount];
      System.Array.Copy(mVertices, vertarray, mVertCount);
      mesh.vertices = vertarray;

      Vector2[] vector2 = new Vector2[mVertCount];
      System.Array.Copy(mTexCoords, vector2, mVertCount);
      mesh.uv = vector2;

      int[] temp = new int[mIndexCount];
      Array.Copy(mChunkIndeces, temp, mIndexCount);
      mesh.SetTriangles(temp, 0);

      int[] temp2 = new int[mIndexTransCount];
      Array.Copy(mChunkIndecesTransparent, temp2, mIndexTransCount);
      mesh.SetTriangles(temp2, 1);

      int[] temp3 = new int[mIndexWaterTransCount];
      Array.Copy(mChunkWaterIndecesTransparent, temp3, mIndexWaterTransCount);
      mesh.SetTriangles(temp3, 2);

      mesh.RecalculateNormals();

      if (mf.sharedMesh != null)
      {
        UnityEngine.Object.DestroyImmediate(mf.sharedMesh);
      }
      mf.sharedMesh = mesh;

      if (Game1.Instance.CreateChunkCollision)
      {
        MeshCollider meshCollider = mGameObject.GetComponent<MeshCollider>();
        if (meshCollider.sharedMesh != null)
        {
          UnityEngine.Object.DestroyImmediate(meshCollider.sharedMesh);
        }
        meshCollider.sharedMesh = mesh;
      }

      mNeedsRebuild = false;
      mNeedsRelight = true;
      mRebuilding = false;
    }

    /// <summary>
    /// Reads a stored block value using the same neighbour routing as GetCubeLight. Returns -1 when
    /// y is outside 0..mChunkHeight - 1, or when the cell lies outside the chunk and the needed
    /// neighbour is missing.
    /// </summary>
    private int GetCubeType(int x, int y, int z)
    {
      if (x >= 0 && y >= 0 && z >= 0 && x < mChunkSize && y < mChunkHeight && z < mChunkSize)
      {
        return mChunkCubeArray[get1DIndex(x + 1, y + 1, z + 1)];
      }
      else if (mConNeighb[2] != null && x >= mChunkSize && z >= mChunkSize)
      {
        return mConNeighb[2].GetCubeType(x - mChunkSize, y, z - mChunkSize);
      }
      else if (mConNeighb[8] != null && x >= mChunkSize && z < 0)
      {
        return mConNeighb[8].GetCubeType(x - mChunkSize, y, z + mChunkSize);
      }
      else if (mConNeighb[0] != null && x < 0 && z >= mChunkSize)
      {
        return mConNeighb[0].GetCubeType(x + mChunkSize, y, z - mChunkSize);
      }
      else if (mConNeighb[6] != null && x < 0 && z < 0)
      {
        return mConNeighb[6].GetCubeType(x + mChunkSize, y, z + mChunkSize);
      }
      else if (x >= 0 && x < mChunkSize)
      {
        if (mConNeighb[1] != null && z >= mChunkSize)
        {
          return mConNeighb[1].GetCubeType(x, y, z - mChunkSize);
        }
        else if (mConNeighb[7] != null && z < 0)
        {
          return mConNeighb[7].GetCubeType(x, y, z + mChunkSize);
        }
      }
      else if (z >= 0 && z < mChunkSize)
      {
        if (mConNeighb[5] != null && x >= mChunkSize)
        {
          return mConNeighb[5].GetCubeType(x - mChunkSize, y, z);
        }
        else if (mConNeighb[3] != null && x < 0)
        {
          return mConNeighb[3].GetCubeType(x + mChunkSize, y, z);
        }
      }
      return -1;
    }


    /// <summary>
    /// Writes a block value, routing to neighbours like SetCubeLight. It marks no chunk dirty or
    /// due for rebuild, and a missing neighbour drops the write.
    /// </summary>
    internal void SetCubeType(int x, int y, int z, int material)
    {
      if (x >= 0 && y >= 0 && z >= 0 && x < mChunkSize && y < mChunkHeight && z < mChunkSize)
      {
        mChunkCubeArray[get1DIndex(x, y, z)] = material;
        return;
      }
      else if (mConNeighb[2] != null && x >= mChunkSize && z >= mChunkSize)
      {
        mConNeighb[2].mChunkCubeArray[get1DIndex(x - mChunkSize, y, z - mChunkSize)] = material;
        return;
      }
      else if (mConNeighb[8] != null && x >= mChunkSize && z < 0)
      {
        mConNeighb[8].mChunkCubeArray[get1DIndex(x - mChunkSize, y, z + mChunkSize)] = material;
        return;
      }
      else if (mConNeighb[0] != null && x < 0 && z >= mChunkSize)
      {
        mConNeighb[0].mChunkCubeArray[get1DIndex(x + mChunkSize, y, z - mChunkSize)] = material;
        return;
      }
      else if (mConNeighb[6] != null && x < 0 && z < 0)
      {
        mConNeighb[6].mChunkCubeArray[get1DIndex(x + mChunkSize, y, z + mChunkSize)] = material;
        return;
      }
      else if (mConNeighb[1] != null && z >= mChunkSize)
      {
        mConNeighb[1].mChunkCubeArray[get1DIndex(x, y, z - mChunkSize)] = material;
        return;
      }
      else if (mConNeighb[7] != null && z < 0)
      {
        mConNeighb[7].mChunkCubeArray[get1DIndex(x, y, z + mChunkSize)] = material;
        return;
      }
      else if (mConNeighb[5] != null && x >= mChunkSize)
      {
        mConNeighb[5].mChunkCubeArray[get1DIndex(x - mChunkSize, y, z)] = material;
        return;
      }
      else if (mConNeighb[3] != null && x < 0)
      {
        mConNeighb[3].mChunkCubeArray[get1DIndex(x + mChunkSize, y, z)] = material;
        return;
      }
    }

    /// <summary>
    /// The direction's length becomes the maximum pick distance; a zero-length direction returns
    /// false with an empty result.
    /// </summary>
    public bool Pick(Ray ray, out Ray rs, bool ignoreNonWalkable, bool returnSubBlockPosition)
    {
      float oldLength = ray.Direction.magnitude;
      if (oldLength == 0)
      {
        rs = new Ray();
        return false;
      }
      ray.Direction.Normalize();
      return Pick(ray, out rs, oldLength, ignoreNonWalkable, returnSubBlockPosition);
    }

    /// <summary>
    /// Scratch rays reused for the per-block pick, so that calls do not allocate them.
    /// </summary>
    Ray tempPickRay = new Ray();
    Ray tempPickRayResult = new Ray();

    /// <summary>
    /// Walks the ray through the chunk's cells with the standard voxel-grid traversal. It finds
    /// where the ray enters the chunk box, starts at that cell and steps one cell at a time along
    /// the axis whose next boundary is nearest. The first cell that is neither air nor water, and
    /// is a collider unless non-walkable blocks count, is tested against its box and then against
    /// the block's own Pick. rs gets the ray origin and the vector to the hit. Exceptions are
    /// logged and give false.
    /// </summary>
    public bool Pick(Ray ray, out Ray rs, float maxDistance, bool ignoreNonWalkable, bool returnSubBlockPosition)
    {
      rs = new Ray();
      try
      {
        float? distance = ray.Intersects(mBoundingBox);
        // A miss, a hit beyond maxDistance or a box behind the origin ends the pick.
        if (!distance.HasValue || distance.Value > maxDistance || distance.Value < 0.0f)
        {
          return false;
        }

        // move the start point to the bounding box (optimization to skip empty areas in a chunk)
        Vector3 current = ray.Position;
        Vector3 dir = ray.Direction;
        // prevent floating point rounding errors
        current += dir * (distance.Value + 0.00001f);

        // Normalize the vector
        if (dir != Vector3.zero) dir.Normalize();

        // The cell in unpadded local coordinates. The clamps below pull a point lying exactly on
        // the far face, or just outside the near face, back into the grid.
        int x = (int)Math.Floor(current.x - mChunkPositionOffset.x);
        int y = (int)Math.Floor(current.y - mChunkPositionOffset.y);
        int z = (int)Math.Floor(current.z - mChunkPositionOffset.z);

        if (x == mChunkSize) x = mChunkSize - 1;
        if (y == mChunkHeight) y = mChunkHeight - 1;
        if (z == mChunkSize) z = mChunkSize - 1;
        if (x == -1) x = 0;
        if (y == -1) y = 0;
        if (z == -1) z = 0;

        int stepX = Math.Sign(dir.x);
        int stepY = Math.Sign(dir.y);
        int stepZ = Math.Sign(dir.z);

        if (stepX == 0 && stepY == 0 && stepZ == 0)
        {
          return false;
        }

        // The fractional position inside the cell, made positive for negative coordinates;
        // example: -2.25 % 1 is -0.25, which becomes 0.75. On a boundary with a negative step it
        // counts as 1, so the full cell is crossed.
        Vector3 voxelBorder = current;
        voxelBorder.x %= 1;
        voxelBorder.y %= 1;
        voxelBorder.z %= 1;

        if (voxelBorder.x < 0) { voxelBorder.x++; }
        if (voxelBorder.y < 0) { voxelBorder.y++; }
        if (voxelBorder.z < 0) { voxelBorder.z++; }
        if (voxelBorder.x == 0 && stepX == -1) voxelBorder.x = 1;
        if (voxelBorder.y == 0 && stepY == -1) voxelBorder.y = 1;
        if (voxelBorder.z == 0 && stepZ == -1) voxelBorder.z = 1;
        float tMaxX = Single.MaxValue;
        float tMaxY = Single.MaxValue;
        float tMaxZ = Single.MaxValue;

        // tMax is the ray distance to the next boundary on each axis. Example: fraction 0.25,
        // dir.x 0.5 and a positive step give (1 - 0.25) / 0.5 = 1.5, and tDelta then adds 2 for
        // each further cell.
        if (dir.x != 0)
        {
          tMaxX = (stepX == 1 ? (1 - voxelBorder.x) : (voxelBorder.x)) / Math.Abs(dir.x);
        }

        if (dir.y != 0)
        {
          tMaxY = (stepY == 1 ? (1 - voxelBorder.y) : (voxelBorder.y)) / Math.Abs(dir.y);
        }

        if (dir.z != 0)
        {
          tMaxZ = (stepZ == 1 ? (1 - voxelBorder.z) : (voxelBorder.z)) / Math.Abs(dir.z);
        }

        float tDeltaX = Single.MaxValue;
        float tDeltaY = Single.MaxValue;
        float tDeltaZ = Single.MaxValue;

        if (ray.Direction.x != 0)
        {
          tDeltaX = 1.0f / Math.Abs(dir.x);
        }

        if (ray.Direction.y != 0)
        {
          tDeltaY = 1.0f / Math.Abs(dir.y);
        }

        if (ray.Direction.z != 0)
        {
          tDeltaZ = 1.0f / Math.Abs(dir.z);
        }

        // The walk ends when an index reaches -1 on a negative step, or mChunkSize (mChunkHeight
        // for y) on a positive step. An axis with no step never changes, so its end value of -1 is
        // never reached.
        int endX = -1;
        int endY = -1;
        int endZ = -1;

        if (stepX == 1) endX += mChunkSize + 1;
        if (stepY == 1) endY += mChunkHeight + 1;
        if (stepZ == 1) endZ += mChunkSize + 1;

        while (true)
        {
          mRayCount++;

          Vector3 cubePos = new Vector3(x, y, z) + mChunkPositionOffset;
          BoundingBox cubeBB = new BoundingBox(cubePos, cubePos + Vector3.one);

          // check center voxel
          int matData = mChunkCubeArray[get1DIndex(x + 1, y + 1, z + 1)];
          int matType = matData & 0x3FF;

          var isCollider = Game1.Instance.mBlockDefinitions.IsBlockTypeCollider(matType);

          // Air and water are passed through; other blocks count only when they collide or
          // ignoreNonWalkable is false.
          if (matType != CubeType.AIR && matType != CubeType.Water)
          {
            if (isCollider || !ignoreNonWalkable)
            {
              float? hitDistance = ray.Intersects(cubeBB);
              // The first counted block ends the walk when its box is out of range.
              if (!hitDistance.HasValue || hitDistance.Value > maxDistance)
              {
                // out of range or not found
                return false;
              }

              Vector3 hit = ray.Position + ray.Direction * hitDistance.Value;
              rs.Position = ray.Position;
              rs.Direction = ray.Direction * hitDistance.Value;

              // check if the block has a collision bounding box in that voxel
              // in that case use a tricky approach, set the ray to the voxel
              // data and compute it based on the Pick function of the Base
              // block

              BlockBase blockinfo = Game1.Instance.mBlockDefinitions.GetBlockInfo(matType);  // GetBlockInfo
              if (blockinfo != null)
              {
                tempPickRay.Position = hit - cubePos;
                tempPickRay.Direction = ray.Direction;

                // The block refines the hit using the ray in cell-local space and the remaining
                // distance. When it reports no hit, the walk continues to the next cell.
                bool tempPick = blockinfo.Pick(tempPickRay, out tempPickRayResult, maxDistance - hitDistance.Value, matData, ignoreNonWalkable);
                blockinfo.DrawCollTriangles(cubePos);

                if (tempPick)
                {
                  if (returnSubBlockPosition)
                  {
                    // With returnSubBlockPosition, the refined offset is added so that rs points
                    // at the hit inside the block.
                    rs.Direction = rs.Direction + tempPickRayResult.Direction;
                  }
                  return true;
                }
              }
              else // no specialized BBox just return the complete block hit
              {
                return true;
              }
            }
          }
          // move in the direction of the least tMax value
          if (tMaxX < tMaxY)
          {
            // On equal tMax values the step goes to y before x, and to z before either.
            if (tMaxX < tMaxZ)
            {
              x += stepX;
              if (x == endX) { return false; }
              tMaxX = tMaxX + tDeltaX;
            }
            else
            {
              z += stepZ;
              if (z == endZ) { return false; }
              tMaxZ = tMaxZ + tDeltaZ;
            }
          }
          else
          {
            if (tMaxY < tMaxZ)
            {
              y += stepY;
              if (y == endY) { return false; }
              tMaxY = tMaxY + tDeltaY;
            }
            else
            {
              z += stepZ;
              if (z == endZ) { return false; }
              tMaxZ = tMaxZ + tDeltaZ;
            }
          }

        } //  while(true)
      }
      catch (Exception ex)
      {
        Game1.Instance.DebugLog.Log(ex.Message);
      }
      return false;
    }

    /// <summary>
    /// Advances the fade while active, advances the chunk's own clock and, unless the game is
    /// paused, updates every light of the chunk. The clock keeps advancing while paused.
    /// </summary>
    public void Update(float msec)
    {
      if (mActive && mFade < 1.0f)
      {
        mFade += mFadeSpeed * msec;
      }

      mMSec += msec;
      // Follow camera position / Current position of client

      Vector3 currentPos = mChunkCenter;
      // Falls back to the chunk centre when there is no player.
      if (Game1.Instance.Player != null) currentPos = Game1.Instance.Player.mPosition;

      if (!Game1.Instance.Paused)
      {
        // LightCube updates
        foreach (LightCube light in mLights)
        {
          // Lights update against the player position, or the chunk centre when there is no
          // player, within a squared distance of 512 (about 22.6 blocks).
          light.Update(msec, currentPos, 512.0f);
        }
      }
    }

    /// <summary>
    /// Reads this chunk's record when the terrain holds a file offset for its index. The five
    /// header values written by Save are read and discarded. The flat array is then spread over the
    /// interior cells in x, z, y order with y fastest, matching Save, and border cells keep their
    /// values. Returns false when there is no record or reading throws; CreateChunk then generates
    /// the chunk.
    /// </summary>
    public bool Load()
    {
      try
      {
        if (mParentTerrain.ChunkFileOffset.ContainsKey(mIndex))
        {
          long offset = mParentTerrain.ChunkFileOffset[mIndex];
          mParentTerrain.WorldDataFileStream.Position = offset;
          int magic = StreamHelpers.ReadInt32(mParentTerrain.WorldDataFileStream);
          magic = StreamHelpers.ReadInt32(mParentTerrain.WorldDataFileStream);
          magic = StreamHelpers.ReadInt32(mParentTerrain.WorldDataFileStream);
          magic = StreamHelpers.ReadInt32(mParentTerrain.WorldDataFileStream);
          magic = StreamHelpers.ReadInt32(mParentTerrain.WorldDataFileStream);
          int[] chunkData = StreamHelpers.ReadInt32Array(mParentTerrain.WorldDataFileStream);
          int dataIndex = 0;
          int idx = xoffset + zoffset + 1;
          for (int x = 1; x < mChunkSize + 1; x++)
          {
            for (int z = 1; z < mChunkSize + 1; z++)
            {
              for (int y = 1; y < mChunkHeight + 1; y++)
              {
                idx = get1DIndex(x, y, z);
                mChunkCubeArray[idx] = chunkData[dataIndex];
                int type = chunkData[dataIndex] & 0x3FF;
                if (type == 50 || type == 89) // generate torchlights!
                {
                  // Padded loop indices are shifted back by one to the unpadded local coordinates
                  // that lights use; the last argument is true only for type 50.
                  LightCube lightTorch = new LightCube(new Vector3(x - 1, y - 1, z - 1), lightIntensity, new Vector3(mX * mChunkSize, 0, mZ * mChunkSize), (type == 50));
                  mLights.Add(lightTorch);
                }
                dataIndex = dataIndex + 1;
                idx += zoffset;
              }
            }
          }
          return true;
        }
      }
      catch (Exception ex)
      {
        Game1.Instance.DebugLog.Log(ex.Message);
      }
      return false;
    }

    /// <summary>
    /// Always serializes the entities into the metadata as text separated by ';', even when the
    /// blocks are unchanged; block data is written only while the chunk is dirty. A chunk without a
    /// file offset is appended at the end of the stream and its offset recorded; otherwise its old
    /// record is overwritten in place. The record is five header values followed by mChunkSize *
    /// mChunkSize * mChunkHeight block values in x, z, y order.
    /// </summary>
    public void Save()
    {
      // save entities, ...
      mChunkMetaData.mInhabitedTime = mParentTerrain.MSec;
      // Rebuilt from the live entity list on every call, so any previous string is replaced.
      mChunkMetaData.mEntityData = string.Empty;
      foreach (BaseEntity e in mChunkMetaData.mEntities)
      {
        mChunkMetaData.mEntityData += e.ToString() + ";";
      }

      // check if the chunk is dirty and actually need to be written into the storage
      if (!mDirty) return;
      try
      {
        if (mParentTerrain.ChunkFileOffset.ContainsKey(mIndex))
        {
          long offset = mParentTerrain.ChunkFileOffset[mIndex];
          mParentTerrain.WorldDataFileStream.Position = offset;
        }
        else
        {
          // A new record goes at the current end of the stream, and its offset is stored for later
          // loads and saves.
          int offset = (int)mParentTerrain.WorldDataFileStream.Length;
          mParentTerrain.ChunkFileOffset[mIndex] = offset;
          mParentTerrain.WorldDataFileStream.Position = offset;
        }
        StreamHelpers.WriteInt32(mParentTerrain.WorldDataFileStream, MAGIC_CHUNK_NUMBER);
        StreamHelpers.WriteInt32(mParentTerrain.WorldDataFileStream, mX);
        StreamHelpers.WriteInt32(mParentTerrain.WorldDataFileStream, mZ);
        StreamHelpers.WriteInt32(mParentTerrain.WorldDataFileStream, mChunkSize);
        StreamHelpers.WriteInt32(mParentTerrain.WorldDataFileStream, mChunkHeight);

        int[] chunkData = new int[(mChunkSize * mChunkSize * mChunkHeight)];
        int dataIndex = 0;
        for (int x = 1; x < mChunkSize + 1; x++)
        {
          for (int z = 1; z < mChunkSize + 1; z++)
          {
            for (int y = 1; y < mChunkHeight + 1; y++)
            {
              chunkData[dataIndex] = mChunkCubeArray[get1DIndex(x, y, z)];
              dataIndex++;
            }
          }
        }
        StreamHelpers.WriteInt32Array(mParentTerrain.WorldDataFileStream, chunkData);
      }
      catch (Exception ex)
      {
        Game1.Instance.DebugLog.Log(ex.Message);
        // The chunk stays dirty and listed, so the next save writes it again.
        return;
      }
      // Cleared only after a successful write.
      mDirty = false;
      if (mParentTerrain.DirtyChunks.Contains(this))//if needs to be saved and is in dirty list!?, then remove, cause is not dirty anymore -> saved now
      {
        mParentTerrain.DirtyChunks.Remove(this);
      }
    }

    public static int uncompressedBytes = 0;

    public static int compressedBytes = 0;

    public static int compressedCount = 0;

    /// <summary>
    /// Rebuilds the mesh after a display reset. A chunk still missing neighbours is only flagged;
    /// it is built when its last neighbour arrives (Terrain.InformWaitingChunks).
    /// </summary>
    public void ResetBuffers()
    {
      mNeedsRebuild = true;
      if (IsFullConnected)
      {
        // Forced, so it runs even when the chunk already has vertices.
        Rebuild(true);
      }
    }
  }

}
