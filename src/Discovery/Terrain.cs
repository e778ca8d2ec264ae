/*
 * Streams a square grid of voxel chunks around the player and stores the world in two streams: a
 * dictionary stream holding the settings, portals, chunk metadata and a screenshot, and a data
 * stream of fixed-size chunk records. Signed chunk coordinates become one int key through
 * GetIndexByChunkCoord, and every map and list here uses that key, so the per-axis chunk count
 * must be set by InitWorld or a load before any key is made. SetPlayerPos, called from Draw and
 * FlushTerrainLoad, picks the chunks within the draw range. Missing chunks are queued in an init
 * list that Update drains one per call, and a chunk is rebuilt and shown only once all eight
 * neighbours are loaded and linked; ChunkDependency records wake the chunks that were waiting for
 * a neighbour. Chunks that leave the range are parked inactive, then saved and returned to a pool
 * once they fall beyond the clear range, while block edits, picking and cube lookups translate
 * world coordinates into chunk-local ones.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using SollaRio;
using SollaRio.Container;
using Discovery;
using Discovery.SollaRio;
using Discovery.DebugCode;
using Discovery.TerrainGenerators;
using Discovery.Objects;
using Discovery.SpecialBlocks;

using Color = UnityEngine.Color;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Ray = Microsoft.Xna.Framework.Ray;

using SystemMath = System.Math;
using TemplatesDatabase;


namespace Discovery
{
	/// <summary>
	/// Owns the chunk pool, the key maps and lists that drive streaming, the world settings and the
	/// two world streams. Only one world can be open at a time: both openers throw while the
	/// dictionary stream is still set, and Close is what nulls it.
	/// </summary>
	public class Terrain : IDisposable
	{
		#region Definitions

		public enum TerrainGenerationType
		{
			TG_Basic,
			TG_Extended,
            TG_FlatLand,
		}

		/// <summary>
		/// Stored in the world settings; a fresh Terrain takes EM_Static on Lite builds and
		/// EM_Animals otherwise, and XML worlds without the value load as EM_Static.
		/// </summary>
		public enum EnvironmentBehaviorMode
		{
			EM_Static,
			EM_Animals,
		} 

		/// <summary>
		/// Shared by every Terrain: for each radius from 0 to 12, the chunk offsets built by
		/// PreCalcRadiusOffsets. SetPlayerPos indexes it with the draw range, so it must be filled
		/// first and the range must stay within 0..12.
		/// </summary>
		private static Dictionary<int, Vector2[]> mRadiusOffsets = new Dictionary<int, Vector2[]>();

		/// <summary>
		/// Chunk coordinates of the last centre SetPlayerPos accepted; int.MinValue until the first
		/// call, so no real player chunk matches it.
		/// </summary>
		private int mRootX;
		private int mRootZ;

		/// <summary>
		/// Loaded chunks keyed by GetIndexByChunkCoord; a key exists only from InitChunk until the
		/// purge or a cache clear, and every lookup here allows for a missing key.
		/// </summary>
		private Dictionary<int, Chunk> mChunkIndexMap;
		/// <summary>
		/// Per-chunk metadata under the same keys, filled from the "ChunkMeta" section on an XML
		/// load and written back by SaveProjectData under "x,z" string keys.
		/// </summary>
		private Dictionary<int, MetaData> mMetaDataIndexMap;

		/// <summary>
		/// Keys waiting to be created; each Update creates the first one, and
		/// AddChunkForCompleteDeferredLoading checks before adding, so no key is listed twice.
		/// </summary>
		private List<int> mInitList;
		/// <summary>
		/// Keys inside the current draw circle, whether or not a chunk is loaded for them yet;
		/// SetPlayerPos replaces the whole list.
		/// </summary>
		private List<int> mActiveList;
		/// <summary>
		/// Keys of loaded chunks that are outside the draw circle or were parked; only these are
		/// checked by the purge in SetPlayerPos.
		/// </summary>
		private List<int> mInActiveList;

        /// <summary>
        /// Hands out and takes back Chunk objects, which are reused, so a chunk is unlinked with
        /// ClearReferences before Free and set up with Init after Get.
        /// </summary>
        private CachedInstanceManager<Chunk> mChunkInstances;
        /// <summary>
        /// Counted by Loading and GetStatus; purged chunks are taken out of it.
        /// </summary>
        private List<Chunk> mChunksToRebuild;
        /// <summary>
        /// Chunks queued by MarkChunkForLighting; each Update relights them all and empties the
        /// list.
        /// </summary>
        private List<Chunk> mChunksToRelight;
        /// <summary>
        /// Exposed through DirtyChunks; SaveDirtyChunk(true) saves whatever it holds.
        /// </summary>
        private List<Chunk> mDirtyChunks;

		/// <summary>
		/// Time since the last timed reshade was queued, summed from Update's msec and reset when a
		/// chunk is queued.
		/// </summary>
		private float mLastShadeAdd;

		/// <summary>
		/// Chunks rebuilt in slices: each Update advances only the first entry and drops it once
		/// RebuildIncremental reports it is done.
		/// </summary>
		internal List<Chunk> mRebuildQueue = new List<Chunk>();

		/// <summary>
		/// Keyed by the key of a chunk not loaded yet; each value lists loaded chunks that need it
		/// as a neighbour. InformWaitingChunks uses the list and removes it when that chunk
		/// arrives.
		/// </summary>
		private Dictionary<int, List<ChunkDependency>> mDependencyMap = new Dictionary<int, List<ChunkDependency>>();

		/// <summary>
		/// Replaced by a fresh empty list on each Draw.
		/// </summary>
		private List<Chunk> inFOV = new List<Chunk>();

		/// <summary>
		/// Version string written into the dictionary; set to the application's file version on
		/// open and overwritten by whatever a loaded file holds.
		/// </summary>
		private string mCurrentFileVersion;
		private Guid mCurrentGUID;

		public static int mFileHeaderSize = 0x10000;
		/// <summary>
		/// In the binary dictionary layout, the byte offset where the screenshot starts; the portal
		/// records follow it.
		/// </summary>
		public static int mFileHeaderSize2 = 0x20000;

		/// <summary>
		/// -1 means no creator yet; SyncToDataContainer then fills in the current account.
		/// </summary>
		private int mCreatorAccountID = -1;

		/// <summary>
		/// Byte offset of each stored chunk record in the data stream, by chunk key;
		/// ReadFileDictionary builds it, and it is empty for a new world.
		/// </summary>
		private Dictionary<int, int> mChunkFileOffset;
        /// <summary>
        /// Nested settings tree written to and read from the dictionary stream as XML;
        /// SyncToDataContainer swaps in a new tree each time.
        /// </summary>
        private ValuesDictionary mDataContainer;

        /// <summary>
        /// Both streams stay open for the life of the world; Close closes and nulls them, and a
        /// null dictionary stream is what lets InitWorld run.
        /// </summary>
        private Stream mWorldDictionaryFileStream;
        private Stream mWorldDataFileStream;

		public string mWorldName = "Unnamed";
		private string mWorldFileName = string.Empty;

		public Vector3 mPlayerPos = Vector3.zero;
		public Vector3 mPlayerRot = Vector3.zero;

        public bool mFlyMode;

		/// <summary>
		/// Twelve material ids, saved as Material_0..Material_11; the XML loader has a default for
		/// each missing key.
		/// </summary>
		public int[] mMaterials = new int[12];

		// terrain generators
		TerrainGenerators.BasicTerrain mBasicTG = new TerrainGenerators.BasicTerrain();
		TerrainGenerators.ExtendedTerrain mExtendedTG = new TerrainGenerators.ExtendedTerrain();
        TerrainGenerators.FlatLand mFlatLandTG = new TerrainGenerators.FlatLand();

		private TerrainGenerationType mChunkGenerationType;
		private EnvironmentBehaviorMode mEnvironmentMode;
		
		public TerrainGenerationType ChunkGenerationType
		{
			get { return mChunkGenerationType; }
			set { mChunkGenerationType = value; }
		}

		public EnvironmentBehaviorMode EnvironmentMode
		{
			get { return mEnvironmentMode; }
			set { mEnvironmentMode = value; }
		}

		/// <summary>
		/// Init reseeds both noise sources from mPerlinSeed, the second with seed + 2, so the world
		/// seed must be set before Init runs.
		/// </summary>
		public Perlin mPerlin;
		public Perlin mPerlin2;

		/// <summary>
		/// Kept apart from the seeded noise and used for visual randomness such as the fragments of
		/// broken cubes.
		/// </summary>
		private NWRandom mNonDetermRand = new NWRandom();
		public NWRandom NonDetermRand
		{
			get { return mNonDetermRand; }
		}

        public static int MapHeight
        {
            get { return mMapHeight; }
        }

        public static int ChunkSize
        {
            get { return mChunkSize; }
        }

        internal float BaseHeight
        {
            get { return baseHeight; }
        }

        /// <summary>
        /// Blocks per column; GetChunkNormalizedPosition clamps y into 0..mMapHeight-1, and the
        /// chunk record size in ReadFileDictionary depends on it.
        /// </summary>
        private static int mMapHeight = 64;

        /// <summary>
        /// Blocks per chunk side on x and z: with 16, GetChunkByPosition puts world x 0..15 in
        /// chunk 0 and x -16..-1 in chunk -1.
        /// </summary>
        private static int mChunkSize = 16;

		// base height makes the default groundlevel higher
		private float baseHeight = 8.0f;

		private int mPerlinSeed;
		public int PerlinSeed
		{
			get { return mPerlinSeed; }
		}

		/// <summary>
		/// Chunk grid width per axis: 256 for new worlds, otherwise loaded. Valid chunk coordinates
		/// run from -Half to Half-1 on each axis.
		/// </summary>
		private int mMaxWorldChunkCountPerDimension;
		internal int MaxWorldChunkCountPerDimension
		{
			get { return mMaxWorldChunkCountPerDimension; }
		}

		/// <summary>
		/// Half of the per-axis count; Init and both loaders recompute it because every key depends
		/// on it.
		/// </summary>
		private int mMaxWorldChunkCountPerDimensionHalf;
		internal int MaxWorldChunkCountPerDimensionHalf
		{
			get { return mMaxWorldChunkCountPerDimensionHalf; }
		}

		// mMaxWorldChunkCountPerDimensionHalf + mMaxWorldChunkCountPerDimensionHalf * mMaxWorldChunkCountPerDimension
		// managing negative chunks to a linear list
		private int mMaxWorldChunkCountPerDimensionFixOffset;

		/// <summary>
		/// Builds the empty shell: pool, containers, entity manager, Extended generation and a mode
		/// taken from the Lite flag. Init runs here with seed 0 and a chunk count of 0, so keys
		/// cannot be used until InitWorld sets the real count and calls Init again.
		/// </summary>
		internal Terrain()
		{
			CreateTemplateCubes();

			mDataContainer = new ValuesDictionary();
			mPortals = new List<Portal>();
			mMetaDataIndexMap = new Dictionary<int, MetaData>();
			mEntityManager = new EntityManager( this );

			ChunkGenerationType = TerrainGenerationType.TG_Extended;

			if ( SingletonMonoBehaviour<AppSettings>.Instance.IsLite )
			{
				EnvironmentMode = EnvironmentBehaviorMode.EM_Static;
			}
			else
			{
				EnvironmentMode = EnvironmentBehaviorMode.EM_Animals;
			}

			Init();
		}

		/// <summary>
		/// Opens or creates the named world right after the shell is built; a null filename gives a
		/// world held only in memory.
		/// </summary>
		public Terrain(string filename, int preferredSeed )
			: this()
		{
			InitWorld( filename, preferredSeed );
		}

		public Dictionary<int, Chunk> ChunkIndexMap
		{
			get { return mChunkIndexMap; }
		}

		public Dictionary<int, MetaData> MetadataIndexMap
		{
			get { return mMetaDataIndexMap; }
		}

		public List<int> ActiveList
		{
			get { return mActiveList; }
		}

        public CachedInstanceManager<Chunk> ChunkInstances
        {
            get { return mChunkInstances; }
        }

		public List<Chunk> DirtyChunks
		{
			get { return mDirtyChunks; }
		}

		public List<Chunk> InFOV
		{
			get { return inFOV; }
		}

		private int mActiveTriangles;
		private int mVisibleTriangles;
		internal int ActiveTriangles
		{
			get { return mActiveTriangles; }
		}

		internal int VisibleTriangles
		{
			get { return mVisibleTriangles; }
		}

		private bool mDrawPresorted = true;

		internal bool DrawPresorted
		{
			get { return mDrawPresorted; }
			set { mDrawPresorted = value; }
		}

		#endregion

		/// <summary>
		/// Resets the per-world runtime state: the root marker, noise seeded from mPerlinSeed, Half
		/// and the fix offset from the current chunk count, and new maps and lists. It neither
		/// saves nor frees loaded chunks, so ClearChunkCaches must run first if any exist;
		/// mMetaDataIndexMap and mChunkFileOffset are kept.
		/// </summary>
		private void Init()
		{
			mRootX = int.MinValue;
			mRootZ = int.MinValue;

			mPerlin = new Perlin();
			mPerlin2 = new Perlin();

			mPerlin.Initialize( mPerlinSeed );
			mPerlin2.Initialize( mPerlinSeed + 2 );

            SimplexNoise.Init(mPerlinSeed);

            // With 256 chunks per side, Half is 128 and the fix offset is 128 + 128 * 256 = 32896,
            // which is the key of chunk (0, 0).
            mMaxWorldChunkCountPerDimensionHalf = mMaxWorldChunkCountPerDimension/2;
            mMaxWorldChunkCountPerDimensionFixOffset = mMaxWorldChunkCountPerDimensionHalf +
                                                       mMaxWorldChunkCountPerDimensionHalf*
                                                       mMaxWorldChunkCountPerDimension;

            mChunkIndexMap = new Dictionary<int, Chunk>();
            mActiveList = new List<int>();
            mInActiveList = new List<int>();
            mInitList = new List<int>();
            mChunksToRebuild = new List<Chunk>();
            mChunksToRelight = new List<Chunk>();
            mDirtyChunks = new List<Chunk>();
        }

        /// <summary>
        /// Turns signed chunk coordinates into a non-negative key by shifting both by Half and
        /// laying rows along y. With 256 per side, (0, 0) gives 32896 and (-1, -1) gives 127 + 127
        /// * 256 = 32639. Coordinates outside -Half..Half-1 share keys with other rows: (128, 0)
        /// and (-128, 1) both give 33024, which is why SetPlayerPos refuses centres whose circle
        /// would leave that range.
        /// </summary>
        public int GetIndexByChunkCoord(int chunkX, int chunkY )
        {
            return chunkX + mMaxWorldChunkCountPerDimensionHalf + ( chunkY + mMaxWorldChunkCountPerDimensionHalf ) * mMaxWorldChunkCountPerDimension;
        }

        /// <summary>
        /// Inverse of GetIndexByChunkCoord, using integer division for the row. Key 32639 with 256
        /// per side: 32639 / 256 = 127, so chunkY = -1, and chunkX = 32639 - 127 * 256 - 128 = -1.
        /// </summary>
        public void GetChunkCoordByIndex( int index, out int chunkX, out int chunkY )
        {
            chunkY = index/mMaxWorldChunkCountPerDimension - mMaxWorldChunkCountPerDimensionHalf;
            chunkX = index - ( chunkY + mMaxWorldChunkCountPerDimensionHalf ) * mMaxWorldChunkCountPerDimension - mMaxWorldChunkCountPerDimensionHalf;
        }


		/// <summary>
		/// For each radius from 0 to 12, collects the grid offsets strictly inside a circle of that
		/// radius, keys each by its distance from the centre, and stores the built value array.
		/// Radius 1 keeps only the centre; radius 2 keeps the centre, the four edge neighbours and
		/// the four diagonals (distance 1.414), nine offsets.
		/// </summary>
		public static void PreCalcRadiusOffsets()
		{
			for ( int radius = 0; radius < 13; radius++ )
			{
				BinaryArray<float, Vector2> radiusLookupTable = new BinaryArray<float, Vector2>();

				for ( int x = -radius; x <= radius; x++ )
				{
					for ( int y = -radius; y <= radius; y++ )
					{
						Vector2 targetPos = new Vector2( x, y );
						float distance = targetPos.magnitude;

                        if ( distance < radius )
                        {
                            radiusLookupTable.Add( distance, targetPos );
                        }
					}
				}

				// Without this, radius 0 would be empty because no distance is below 0; adding the
				// centre keeps the player's own chunk in the draw set.
				if ( radius == 0 )
				{
					radiusLookupTable.Add( 0, Vector2.zero );
				}

				radiusLookupTable.Build();
				mRadiusOffsets[radius] = radiusLookupTable.ValueArray.ToList().ToArray();
			}
		}

		private void CreateTemplateCubes()
		{
            mChunkInstances = new CachedInstanceManager<Chunk>(20, "chunks");
        }

		/// <summary>
		/// Drops every loaded chunk of the current world after saving each one through
		/// SaveDirtyChunk(false), then clears all key maps, queues and the entity manager and frees
		/// every pooled chunk. Saving must come first, because once the maps are cleared the chunks
		/// can no longer be found.
		/// </summary>
		internal void ClearChunkCaches()
		{
			SaveDirtyChunk( false );

			mActiveList.Clear();
			mInActiveList.Clear();
			mChunkIndexMap.Clear();
			mMetaDataIndexMap.Clear();
			mDependencyMap.Clear();
			mInitList.Clear();

			mEntityManager.Reset();

			mRebuildQueue.Clear();
			mChunksToRelight.Clear();

			mChunkInstances.FreeAll();
		}

		/// <summary>
		/// Leaves the active list empty, which defeats the early return in SetPlayerPos, so the
		/// next Draw rebuilds the draw set even if the player has not moved.
		/// </summary>
		internal void RefreshVisibleDrawRange()
		{
			// The active chunks are parked inactive, as SetPlayerPos does when they leave the
			// range, so the purge and the save still find them; queued indices have no chunk yet.
			foreach ( int c in mActiveList )
			{
				if ( !mInActiveList.Contains( c ) )
				{
					mInActiveList.Add( c );
				}
			}

			foreach ( int c in mInActiveList )
			{
				Chunk ch = null;
				if ( mChunkIndexMap.TryGetValue( c, out ch ) )
				{
					ch.Visible = false;
				}
			}

			mActiveList.Clear();
		}

        /// <summary>
        /// Converts a world position to chunk coordinates by dividing by the chunk size, stepping
        /// negative values down by one and truncating. x = -3 gives -0.1875 - 1 = -1.1875, so chunk
        /// -1; x = 20 gives 1.25, so chunk 1.
        /// </summary>
        public Vector2 GetChunkXZ( Vector3 pos )
        {
            float chunkCoordinateX = pos.x / mChunkSize;
            float chunkCoordinateZ = pos.z / mChunkSize;

            if ( pos.x < 0f )
            {
                chunkCoordinateX -= 1;
            }

            if ( pos.z < 0f )
            {
                chunkCoordinateZ -= 1;
            }

            return new Vector2( ( int )chunkCoordinateX, ( int )chunkCoordinateZ );
        }

		/// <summary>
		/// Calls ResetBuffers on each loaded chunk in the active and inactive lists; keys without a
		/// loaded chunk are skipped.
		/// </summary>
		public void ResetBuffers()
		{
			List<int> chunkIndices = new List<int>( ActiveList );
			chunkIndices.AddRange( mInActiveList );

			foreach ( int chunkIndex in chunkIndices )
			{
				Chunk ch = null;
				if ( mChunkIndexMap.TryGetValue( chunkIndex, out ch ) )
				{
					ch.ResetBuffers();
				}
			}
		}

        /// <summary>
        /// Takes a chunk from the pool, sets it up at the coordinates decoded from the key and
        /// registers it. An active key tries to link all eight neighbours and is rebuilt and shown
        /// only if they are all present; otherwise the missing ones are queued and the chunk waits
        /// in the active list. A key outside the draw circle is parked inactive. Either way, chunks
        /// that were waiting for this one are then informed.
        /// </summary>
        private void InitChunk( int index )
        {
            int x;
            int y;

            GetChunkCoordByIndex( index, out x, out y );

            Chunk ch = mChunkInstances.Get();
            ch.Init( this, x, y );

            mChunkIndexMap[index] = ch;

            // add it to the active chunk list
            if ( mActiveList.Contains( index ) )
            {
                // check if it's full connected
                if ( AddNeededDependencies( ch ) )
                {
                    ch.Rebuild( false );
                    ch.Visible = true;
                }
            }
            else
            {
                // No neighbours are requested for an inactive chunk here, so it stays hidden.
                mInActiveList.Add( index );
            }

            // Must run after the chunk is in mChunkIndexMap, since waiting chunks are linked to it
            // and may become complete now.
            InformWaitingChunks( ch );

            // Has no effect when the chunk came from LoadChunkInstantly rather than from the
            // queue.
            mInitList.Remove( index );
		}


        /// <summary>
        /// Completes the links recorded in mDependencyMap for a newly created chunk. Each record
        /// names a waiting chunk and the side of it where the new chunk lies, and each gets a
        /// pointer to the other in opposite slots; the slots are 0 SW, 1 S, 2 SE, 3 W, 5 E, 6 NW, 7
        /// N, 8 NE. A waiting chunk that becomes fully linked moves from inactive to active if it
        /// was inactive, and is rebuilt and shown.
        /// </summary>
        private void InformWaitingChunks( Chunk ch )
        {
            List<ChunkDependency> listOfDependentChunks = null;

            if ( mDependencyMap.TryGetValue( ch.mIndex, out listOfDependentChunks ) )
            {
                foreach ( ChunkDependency dependency in listOfDependentChunks )
                {
                    int targetDependentChunkIndex = dependency.DependantChunkIndex;

                    Chunk dependantChunk = null;
                    // Waiting chunks that are no longer loaded are skipped.
                    if ( mChunkIndexMap.TryGetValue( targetDependentChunkIndex, out dependantChunk ) )
                    {
                        // one more dependency satisfied
                        switch ( dependency.DependencyDirection )
                        {
                            // North means the new chunk is at z - 1 from the waiting chunk: it
                            // fills the waiting chunk's slot 7, and the waiting chunk fills the
                            // new chunk's slot 1.
                            case ChunkDependency.Direction.North:
                                dependantChunk.mConNeighb[7] = ch;
                                ch.mConNeighb[1] = dependantChunk;
                                break;
                            case ChunkDependency.Direction.South:
                                dependantChunk.mConNeighb[1] = ch;
                                ch.mConNeighb[7] = dependantChunk;
                                break;
                            case ChunkDependency.Direction.West:
                                dependantChunk.mConNeighb[3] = ch;
                                ch.mConNeighb[5] = dependantChunk;
                                break;
                            case ChunkDependency.Direction.East:
                                dependantChunk.mConNeighb[5] = ch;
                                ch.mConNeighb[3] = dependantChunk;
                                break;
                            case ChunkDependency.Direction.NorthWest:
                                dependantChunk.mConNeighb[6] = ch;
                                ch.mConNeighb[2] = dependantChunk;
                                break;
                            case ChunkDependency.Direction.NorthEast:
                                dependantChunk.mConNeighb[8] = ch;
                                ch.mConNeighb[0] = dependantChunk;
                                break;
                            case ChunkDependency.Direction.SouthWest:
                                dependantChunk.mConNeighb[0] = ch;
                                ch.mConNeighb[8] = dependantChunk;
                                break;
                            case ChunkDependency.Direction.SouthEast:
                                dependantChunk.mConNeighb[2] = ch;
                                ch.mConNeighb[6] = dependantChunk;
                                break;
                        }

                        if ( dependantChunk.IsFullConnected )
                        {
                            if ( mInActiveList.Contains( targetDependentChunkIndex ) )
                            {
                                mInActiveList.Remove( targetDependentChunkIndex );

                                if ( !mActiveList.Contains( targetDependentChunkIndex ) )
                                {
                                    mActiveList.Add( targetDependentChunkIndex );
                                }
                            }

                            dependantChunk.Rebuild( false );
                            dependantChunk.Visible = true;
                        }
                    }
                }


                // The whole list is used at once, so one call resolves every dependency on this
                // chunk.
                mDependencyMap.Remove( ch.mIndex );
            }
        }


		/// <summary>
		/// Per-frame step: advances world time, moves the first incremental rebuild forward,
		/// creates at most one queued chunk, relights every chunk queued for lighting, updates each
		/// loaded active chunk and, with timeReshade, queues the active chunk whose shading is
		/// oldest. Rationing the work spreads the streaming of a large area over many calls;
		/// FlushTerrainLoad calls this in a loop instead.
		/// </summary>
		public void Update( Vector3 playerPos, float msec, bool timeReshade)
		{
			mMSec += msec;
			mLastShadeAdd += msec;

			int xPlayerChunk = ( int )( playerPos.x / mChunkSize );
			int zPlayerChunk = ( int )( playerPos.z / mChunkSize );

			if ( playerPos.x < 0 )
			{
				xPlayerChunk--;
			}

			if ( playerPos.z < 0 )
			{
				zPlayerChunk--;
			}


			if ( mRebuildQueue.Count > 0 )
			{
				Chunk ch = mRebuildQueue[0];

				// Each call passes a target four beyond the z where the chunk last stopped; the
				// chunk is shown only when RebuildIncremental returns true.
				if ( ch.RebuildIncremental( ch.mLastRebuildZ + 4 ) )
				{
					mRebuildQueue.RemoveAt( 0 );
					ch.Visible = true;
				}
			}

			// The loop runs once, so each Update creates at most one chunk.
			for ( int m = 0; m < 1; m++ )
			{
				// init chunks one by one deferred
				if ( mInitList.Count > 0 )
				{
					int targetChunk = mInitList[0];
					InitChunk( targetChunk );
				}
			}

			// Iterates a copy because entries are removed from mChunksToRelight inside the loop.
			List<Chunk> copyRelightList = new List<Chunk>(mChunksToRelight);
			foreach ( Chunk ch in copyRelightList )
			{
				ch.Relight();
				mChunksToRelight.Remove( ch );
			}

			// Tracks the active chunk with the smallest LastShadeTime, the one considered for the
			// timed reshade below.
			float oldestShaded = float.MaxValue;
			Chunk oldestChunk = null;
			foreach ( int ch in mActiveList )
			{
				Chunk chObj = null;
				if ( mChunkIndexMap.TryGetValue( ch, out chObj ) )
				{
					chObj.Update( msec );

					if ( chObj.LastShadeTime < oldestShaded )
					{
						oldestShaded = chObj.LastShadeTime;
						oldestChunk = chObj;
					}

					if ( chObj.mNeedsRelight )
					{
						chObj.Relight();
					}
				}
			}

			// Example: with sky time 10 and the oldest chunk shaded at 6, the age is 4 > 3; if
			// timeReshade is set and over 0.05 has built up in mLastShadeAdd, that chunk is queued
			// and relit on the next Update.
			float oldest = ( float )Game1.Instance.Sky.mMSec;
			float age = 3f;
			float maxLightingAge = 0.05f;

			if ( timeReshade && oldestChunk != null && mLastShadeAdd > maxLightingAge && ( oldest - oldestShaded ) > age )
			{
				mLastShadeAdd = 0f;
                

                MarkChunkForLighting(oldestChunk);
			}
		}

        /// <summary>
        /// Fills one neighbour slot of a chunk if it can. A filled slot counts as satisfied, and an
        /// empty one is filled when the neighbour is loaded. Otherwise the neighbour is queued for
        /// creation, a ChunkDependency naming the waiting chunk and the direction is added under
        /// the neighbour's key, and false is returned.
        /// </summary>
        private bool SatisfyDependency( int dependantChunkIndex, ref Chunk chunkConnectionToBeFilled, int x, int y, ChunkDependency.Direction dir )
        {
            int waitedForIndex;
            if ( chunkConnectionToBeFilled == null )
            {
                // recursive false stops the neighbour from requesting its own neighbours, so
                // loading spreads at most one ring beyond the chunks that ask.
                Chunk neighbour = AddChunkForCompleteDeferredLoading( x, y, false, out waitedForIndex );

                if ( neighbour != null )
                {
                    chunkConnectionToBeFilled = neighbour;
                }
                else
                {
                    // Several chunks can wait for the same neighbour, so the list is made once and
                    // then appended to.
                    if ( !mDependencyMap.ContainsKey( waitedForIndex ) )
                    {
                        mDependencyMap[waitedForIndex] = new List<ChunkDependency>();
                    }

                    mDependencyMap[waitedForIndex].Add( new ChunkDependency( waitedForIndex, dir, dependantChunkIndex ) );
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Tries all eight slots without stopping at the first failure, so every missing neighbour
        /// is queued in one pass; returns true only if all eight are linked. The neighbour at z - 1
        /// goes in slot 7, z + 1 in slot 1, x - 1 in slot 3 and x + 1 in slot 5.
        /// </summary>
        private bool AddNeededDependencies( Chunk ch )
        {
            bool result = true;
            
            // 7 == north
            if ( !SatisfyDependency(ch.mIndex, ref ch.mConNeighb[7], ch.mX, ch.mZ-1, ChunkDependency.Direction.North ) )
            {
                result = false;
            }
            
            // 1 == south
            if ( !SatisfyDependency(ch.mIndex, ref ch.mConNeighb[1], ch.mX, ch.mZ+1, ChunkDependency.Direction.South ) )
            {
                result = false;
            }

            // 3 == west
            if ( !SatisfyDependency(ch.mIndex, ref ch.mConNeighb[3], ch.mX-1, ch.mZ, ChunkDependency.Direction.West ) )
            {
                result = false;
            }
            
            // 5 == east
            if ( !SatisfyDependency(ch.mIndex, ref ch.mConNeighb[5], ch.mX+1, ch.mZ, ChunkDependency.Direction.East ) )
            {
                result = false;
            }

            // 6 == north-west
            if ( !SatisfyDependency(ch.mIndex, ref ch.mConNeighb[6], ch.mX-1, ch.mZ-1, ChunkDependency.Direction.NorthWest ) )
            {
                result = false;
            }

            // 8 == north-east
            if ( !SatisfyDependency(ch.mIndex, ref ch.mConNeighb[8], ch.mX+1, ch.mZ-1, ChunkDependency.Direction.NorthEast ) )
            {
                result = false;
            }

            // 0 == south-west
            if ( !SatisfyDependency(ch.mIndex, ref ch.mConNeighb[0], ch.mX-1, ch.mZ+1, ChunkDependency.Direction.SouthWest ) )
            {
                result = false;
            }

            // 2 == south-east
            if ( !SatisfyDependency(ch.mIndex, ref ch.mConNeighb[2], ch.mX+1, ch.mZ+1, ChunkDependency.Direction.SouthEast ) )
            {
                result = false;
            }

            return result;
		}

		/// <summary>
		/// Returns the loaded chunk for the key, first asking it to link its neighbours when
		/// recursive is set. An unloaded key is added to mInitList once and null is returned, so
		/// the caller knows the chunk will come later through Update.
		/// </summary>
		private Chunk AddChunkForCompleteDeferredLoading( int chunkIndex, bool recursive )
		{
			if ( mChunkIndexMap.ContainsKey( chunkIndex ) )
			{
                Chunk ch = mChunkIndexMap[chunkIndex];
				
                // check if it's full connected
                if ( recursive )
                {
                    AddNeededDependencies( ch );
                }

                return ch;
			}
			else
			{
				if ( !mInitList.Contains( chunkIndex ) )
				{
					mInitList.Add( chunkIndex );
				}

				return null;
			}
		}

        /// <summary>
        /// Same as the key overload but from chunk coordinates, handing back the computed key so
        /// the caller can file a dependency under it.
        /// </summary>
        private Chunk AddChunkForCompleteDeferredLoading( int x, int z, bool recursive, out int chunkIndex )
        {
            int index = GetIndexByChunkCoord( x, z );
       	    chunkIndex = index;
            return AddChunkForCompleteDeferredLoading( index, recursive );
		}

		/// <summary>
		/// Recomputes the draw set when the player's chunk changes or the active list is empty.
		/// Each offset for the current draw range becomes an active key; loaded, fully linked
		/// chunks are rebuilt and shown, and the others are queued. Chunks leaving the circle are
		/// hidden and parked, the player chunk and its ring are loaded at once, and parked chunks
		/// beyond the clear range are saved, unlinked and freed.
		/// </summary>
		private void SetPlayerPos( int xPlayerChunk, int zPlayerChunk )
		{

			if ( mRootX == xPlayerChunk &&
			     mRootZ == zPlayerChunk &&
				 mActiveList.Count > 0 )
			{
				return;
			}
			int r = Game1.Instance.DrawRange;

			// The whole draw circle must lie inside -Half..Half-1, or the call changes nothing.
			// With Half 128 and range 8, the player chunk x must be between -120 and 119: -120 - 8
			// = -128 passes, and 119 + 8 = 127 < 128 passes.
			if ( xPlayerChunk - r < -mMaxWorldChunkCountPerDimensionHalf ||
			     xPlayerChunk + r >=  mMaxWorldChunkCountPerDimensionHalf ||
			     zPlayerChunk - r < -mMaxWorldChunkCountPerDimensionHalf ||
			     zPlayerChunk + r >=  mMaxWorldChunkCountPerDimensionHalf )
			{
				return;
			}

			List<int> newActive = new List<int>();

            // The dictionary indexer throws if PreCalcRadiusOffsets has not run or the draw range
            // is above 12.
            foreach ( Vector2 planeOffset in mRadiusOffsets[r] )
            {
                int index = GetIndexByChunkCoord( ( int )( xPlayerChunk + planeOffset.x ), ( int )( zPlayerChunk + planeOffset.y ) );

                int x, z;
                GetChunkCoordByIndex( index, out x, out z );

                Chunk ch = AddChunkForCompleteDeferredLoading( index, true );

                // Chunks still missing neighbours are not rebuilt here; InformWaitingChunks shows
                // them once the last neighbour arrives.
                if ( ch != null && ch.IsFullConnected )
                {
                    ch.Rebuild( false );
                    if ( ch.Active )
                    {
                        ch.Visible = true;
                    }
                }

                // Added whether loaded or not, so InitChunk later finds the key active and links
                // the chunk.
                newActive.Add( index );
            }

			mRootX = xPlayerChunk;
			mRootZ = zPlayerChunk;

			// The old active keys are compared with the new set before it replaces mActiveList.
			foreach ( int ch in mActiveList )
			{
				if ( !newActive.Contains( ch ) && !mInActiveList.Contains( ch ) )
				{
					Chunk ch2 = null;
					if ( mChunkIndexMap.TryGetValue( ch, out ch2 ) )
					{
						ch2.Visible = false;
					}

					mInActiveList.Add( ch );
				}
			}

			mActiveList = newActive;

            // Loads the player's chunk and its eight neighbours during this call instead of over
            // several Updates.
            LoadChunkInstantly( xPlayerChunk, zPlayerChunk, true );

			// purge chunks from memory, if their distance is too high now
			List<int> removeList = new List<int>();
			// The clear range is one chunk wider than the draw range only when the Is512MB setting
			// is on; otherwise it equals the draw range.
			int extendedClearRange = r + 1;
			
			if ( !SingletonMonoBehaviour<AppSettings>.Instance.Is512MB )
			{
				extendedClearRange = r;
			}

			foreach ( int ch in mInActiveList )
			{
				int chX = 0;
				int chZ = 0;

				GetChunkCoordByIndex( ch, out chX, out chZ );

				// Distance is measured per axis, a square rather than a circle: with a clear range
				// of 8, a parked chunk 9 chunks away on x is purged even if it is level on z.
				if ( SystemMath.Abs( xPlayerChunk - chX ) > extendedClearRange ||
				     SystemMath.Abs( zPlayerChunk - chZ ) > extendedClearRange )
				{
					removeList.Add( ch );
				}
			}

			foreach ( int ch in removeList )
			{
				Chunk chob = null;
				if ( mChunkIndexMap.TryGetValue( ch, out chob ) )
				{
					// A purged chunk must leave every list and map, including the queues and the
					// dependency records under its key, before the pool reuses its object.
					mChunksToRebuild.Remove( chob );
					mChunksToRelight.Remove( chob );

					// Saved before ClearReferences and Free prepare the object for reuse.
					chob.Save();
					chob.ClearReferences();

                    mChunkInstances.Free(chob);
				}

				mInitList.Remove( ch );
				mDependencyMap.Remove( ch );
				mChunkIndexMap.Remove( ch );
				mInActiveList.Remove( ch );
			}
		}

        /// <summary>
        /// Creates a chunk at once instead of through the queue and returns its key. With complete
        /// set, the eight neighbours are loaded first, without their own neighbours, so that
        /// linking the centre then succeeds; a centre already loaded only gets its missing links
        /// filled.
        /// </summary>
        public int LoadChunkInstantly( int x, int z, bool complete )
        {
            int chunkIndex = GetIndexByChunkCoord( x, z );

            if ( complete )
            {
                // get all neighbours
                LoadChunkInstantly( x, z - 1, false );
                LoadChunkInstantly( x, z + 1, false );
                LoadChunkInstantly( x - 1, z, false );
                LoadChunkInstantly( x + 1, z, false );
                LoadChunkInstantly( x - 1, z - 1, false );
                LoadChunkInstantly( x + 1, z - 1, false );
                LoadChunkInstantly( x - 1, z + 1, false );
                LoadChunkInstantly( x + 1, z + 1, false );
            }

            Chunk ch = null;
            if ( mChunkIndexMap.TryGetValue( chunkIndex, out ch ) )
            {
                // InitChunk links neighbours by itself for active keys, so this branch covers
                // centres that were loaded earlier but are not yet fully linked.
                if ( complete && !ch.IsFullConnected )
                {
                    AddNeededDependencies( ch );
                }
            }
            else
            {
                InitChunk( chunkIndex );
            }

            return chunkIndex;
        }

		/// <summary>
		/// Streaming is driven from here: each Draw works out the player's chunk and calls
		/// SetPlayerPos. The triangle counters are reset, inFOV starts empty, and in debug mode
		/// each loaded chunk's bounding box is queued, green for inactive and white for active.
		/// </summary>
		public void Draw( Vector3 playerPos, Vector3 playerDir, float range )
		{
			mVisibleTriangles = 0;
			mActiveTriangles = 0;

			Vector2 center = GetChunkXZ( playerPos );
			int xPlayerChunk = ( int )center.x;
			int zPlayerChunk = ( int )center.y;

			SetPlayerPos( xPlayerChunk, zPlayerChunk );

			inFOV = new List<Chunk>();

			if ( SingletonMonoBehaviour<AppSettings>.Instance.DebugMode )
			{
				foreach ( int i in mInActiveList )
				{
					Chunk chObj = null;
					if ( mChunkIndexMap.TryGetValue( i, out chObj ) )
					{
                        Game1.Instance.mDebugBBs.Add(new DebugBox(chObj.mAABB, Color.green));
					}
				}

				foreach ( int i in mActiveList )
				{
					Chunk chObj = null;
					if ( mChunkIndexMap.TryGetValue( i, out chObj ) )
					{
						Game1.Instance.mDebugBBs.Add( new DebugBox( chObj.mAABB, Color.white ) );
					}
				}
			}
		}

		/// <summary>
		/// Parks the chunk inactive, so the purge in SetPlayerPos frees it once it is out of range.
		/// </summary>
		public void MarkChunkForRelease( Chunk chunkToRelease )
		{
			int index = GetIndexByChunkCoord( chunkToRelease.mX, chunkToRelease.mZ );

			if ( !mInActiveList.Contains( index ) )
			{
				mInActiveList.Add( index );
			}
		}

		/// <summary>
		/// Duplicates are ignored; the next Update relights queued chunks and removes them.
		/// </summary>
		public void MarkChunkForLighting( Chunk chunkToRelight )
		{
			if ( !mChunksToRelight.Contains( chunkToRelight ) )
			{
				mChunksToRelight.Add( chunkToRelight );
			}
		}

		public int CreatorAccountID
		{
			get { return mCreatorAccountID; }
		}

		public Dictionary<int, int> ChunkFileOffset
		{
			get { return mChunkFileOffset; }
		}

        public ValuesDictionary DataContainer
        {
            get { return mDataContainer; }
        }

		/// <summary>
		/// True while chunk creation, rebuilding or incremental rebuilding is still pending, or
		/// while the rebuild list does not exist; FlushTerrainLoad loops until it turns false.
		/// </summary>
		public bool Loading
		{
			get
			{
				if ( mChunksToRebuild == null ||
				     mChunksToRebuild.Count > 0 ||
				     mInitList.Count > 0 ||
				     mRebuildQueue.Count > 0 )
				{
					return true;
				}

				return false;
			}
		}

        public Stream WorldDictionaryFileStream
        {
            get { return mWorldDictionaryFileStream; }
            set { mWorldDictionaryFileStream = value; }
        }

        public System.IO.Stream WorldDataFileStream
        {
            get { return mWorldDataFileStream; }
            set { mWorldDataFileStream = value; }
        }

        /// <summary>
        /// Rebuilds mDataContainer from nothing with the version, GUID, a GameSettings group and a
        /// Materials group. Anything else the old container held, such as MainScreen, Portals and
        /// ChunkMeta, is dropped, so callers must add those again afterwards. The creator id goes
        /// to the current account when it is still -1, or when the user holds the
        /// UploadOverWriteCreator permission.
        /// </summary>
        private void SyncToDataContainer()
        {
            mDataContainer = new ValuesDictionary();

            ValuesDictionary rootContainer = mDataContainer;

            ValuesDictionary gameSetting = new ValuesDictionary();

            rootContainer.SetValue( "Version", mCurrentFileVersion );
            
            rootContainer.SetValue("Guid", mCurrentGUID);
            rootContainer.SetValue("GameSettings", gameSetting);

            gameSetting.SetValue("PerlinSeed", mPerlinSeed);
            gameSetting.SetValue("MaxWorldChunkCountPerDimension", mMaxWorldChunkCountPerDimension);

            gameSetting.SetValue("WorldName", mWorldName);
            gameSetting.SetValue("PlayerPos", mPlayerPos);
            gameSetting.SetValue("PlayerRot", mPlayerRot);

            gameSetting.SetValue("ElapsedWorldTime", mMSec);

            ValuesDictionary materials = new ValuesDictionary();
            rootContainer.SetValue("Materials", materials);

            materials.SetValue("Material_0", mMaterials[0]);
            materials.SetValue("Material_1", mMaterials[1]);
            materials.SetValue("Material_2", mMaterials[2]);
            materials.SetValue("Material_3", mMaterials[3]);
            materials.SetValue("Material_4", mMaterials[4]);
            materials.SetValue("Material_5", mMaterials[5]);
            materials.SetValue("Material_6", mMaterials[6]);
            materials.SetValue("Material_7", mMaterials[7]);
            materials.SetValue("Material_8", mMaterials[8]);
            materials.SetValue("Material_9", mMaterials[9]);
            materials.SetValue("Material_10", mMaterials[10]);
            materials.SetValue("Material_11", mMaterials[11]);

            // Bit test: true only when every bit of UploadOverWriteCreator is set in the user's
            // permissions.
            bool forceOverWriteCreator = (Game1.Instance.mConnectionManager.UserPerm & CloudService.ConnectionManager.UserPermissions.UploadOverWriteCreator) == CloudService.ConnectionManager.UserPermissions.UploadOverWriteCreator;

            if (mCreatorAccountID == -1 || forceOverWriteCreator)
                mCreatorAccountID = Game1.Instance.mConnectionManager.AccountID;
                

            gameSetting.SetValue("CreatorAccountID", mCreatorAccountID);
            gameSetting.SetValue("ChunkGenerationType", mChunkGenerationType);

            gameSetting.SetValue("EnvironmentMode", mEnvironmentMode);

            gameSetting.SetValue("FlyMode", mFlyMode);
        }

        /// <summary>
        /// Reads the fields back from the tree written by SyncToDataContainer. Materials,
        /// EnvironmentMode and FlyMode have defaults for files that lack them; the other keys are
        /// read without one.
        /// </summary>
        private void SyncFromDataContainer()
        {
            ValuesDictionary dic = mDataContainer;

            ValuesDictionary gameSetting = dic.GetValue<ValuesDictionary>("GameSettings");

            mCurrentFileVersion = dic.GetValue<string>("Version");
            mCurrentGUID = dic.GetValue<Guid>("Guid");

            mPerlinSeed = gameSetting.GetValue<int>("PerlinSeed");
            mMaxWorldChunkCountPerDimension = gameSetting.GetValue<int>("MaxWorldChunkCountPerDimension");
            // The chunk keys made while loading need the loaded size; Init may have run with none.
            mMaxWorldChunkCountPerDimensionHalf = mMaxWorldChunkCountPerDimension / 2;

            mWorldName = gameSetting.GetValue<string>("WorldName");
            mPlayerPos = gameSetting.GetValue<Vector3>("PlayerPos");
            mPlayerRot = gameSetting.GetValue<Vector3>("PlayerRot");

            mMSec = gameSetting.GetValue<float>("ElapsedWorldTime");

            ValuesDictionary materials = dic.GetValue<ValuesDictionary>("Materials");

            // Leading zeros such as 05 are plain decimal in C#.
            mMaterials[0] = materials.GetValue<int>("Material_0", 47);
            mMaterials[1] = materials.GetValue<int>("Material_1", 05);
            mMaterials[2] = materials.GetValue<int>("Material_2", 20);
            mMaterials[3] = materials.GetValue<int>("Material_3", 04);
            mMaterials[4] = materials.GetValue<int>("Material_4", 556);
            mMaterials[5] = materials.GetValue<int>("Material_5", 46);
            mMaterials[6] = materials.GetValue<int>("Material_6", 50);
            mMaterials[7] = materials.GetValue<int>("Material_7", 275);
            mMaterials[8] = materials.GetValue<int>("Material_8", 48);
            mMaterials[9] = materials.GetValue<int>("Material_9", 01);
            mMaterials[10] = materials.GetValue<int>("Material_10", 07);
            mMaterials[11] = materials.GetValue<int>("Material_11", 89);

            mCreatorAccountID = gameSetting.GetValue<int>("CreatorAccountID");
            ChunkGenerationType = gameSetting.GetValue<TerrainGenerationType>("ChunkGenerationType");
            EnvironmentMode = gameSetting.GetValue<EnvironmentBehaviorMode>("EnvironmentMode", EnvironmentBehaviorMode.EM_Static);
            mFlyMode = gameSetting.GetValue<bool>("FlyMode", false);
        }

		/// <summary>
		/// Opens a world from the older .dic/.data pair through the app storage, falling back to
		/// empty memory streams when a file is absent or no filename is given. An empty dictionary
		/// means a new world: the caller's seed, 256 chunks per side, a new GUID and no stored
		/// chunks; otherwise both streams are parsed. Init runs last so that noise and keys use the
		/// final seed and size.
		/// </summary>
		public void InitWorldPre1_7( string filename, int seed )
		{
            // The previous world must be closed first, which nulls this stream.
            if ( WorldDictionaryFileStream != null )
            {
                throw new Exception("WorldDictionaryFileStream ( " + WorldDictionaryFileStream + " ) is still open.");
            }

            mCurrentFileVersion = ApplicationStorage.FileVersion;

            mMSec = 0;

			mPortals.Clear();
			mPlayerPos = Vector3.zero;
			mPlayerRot = Vector3.zero;

            if ( filename == null )
			{
                // Needed for loading the intro world and network worlds
                mWorldDictionaryFileStream = new System.IO.MemoryStream();
                mWorldDataFileStream = new System.IO.MemoryStream();
			}
			else
			{
                bool s_storeExists = false;

                s_storeExists = Game1.Instance.mAppStorage.GetWorldDataFileStream(filename + ".dic", out mWorldDictionaryFileStream );

				if ( !s_storeExists )
				{
                    mWorldDictionaryFileStream = new System.IO.MemoryStream();
				}

                s_storeExists = Game1.Instance.mAppStorage.GetWorldDataFileStream(filename + ".data", out mWorldDataFileStream );

				if ( !s_storeExists )
				{
                    mWorldDataFileStream = new System.IO.MemoryStream();
				}
			}

			mWorldFileName = filename;

            // Length zero is the only test for a new world; any non-empty dictionary is parsed.
            if ( mWorldDictionaryFileStream.Length == 0 )
			{
				// file doesnt exist. Fill settings
				mPerlinSeed = seed;
				mMaxWorldChunkCountPerDimension = 256;
				mMaxWorldChunkCountPerDimensionHalf = mMaxWorldChunkCountPerDimension / 2;
				mMaxWorldChunkCountPerDimensionFixOffset = mMaxWorldChunkCountPerDimensionHalf +
				                                           mMaxWorldChunkCountPerDimensionHalf *
				                                           mMaxWorldChunkCountPerDimension;

				mCreatorAccountID = -1;
                mCurrentGUID = Guid.NewGuid();
                mMSec = 0;

				mChunkFileOffset = new Dictionary<int, int>();
			}
			else
			{
                LoadFromStreams();
			}

            Init();
        }

        /// <summary>
        /// Same flow as InitWorldPre1_7, but opens .dcdi and .dcda files under the world data path
        /// with OpenOrCreate, so a missing file is created empty and takes the new-world branch;
        /// fly mode is also reset.
        /// </summary>
        public void InitWorld(string filename, int seed)
        {
            if ( WorldDictionaryFileStream != null )
            {
                throw new Exception("WorldDictionaryFileStream ( " + WorldDictionaryFileStream + " ) is still open.");
            }

            mCurrentFileVersion = ApplicationStorage.FileVersion;

            mMSec = 0;

            mPortals.Clear();
            mPlayerPos = Vector3.zero;
            mPlayerRot = Vector3.zero;
            mFlyMode = false;

            if (filename == null)
            {
                // Needed for loading the intro world and network worlds
                mWorldDictionaryFileStream = new System.IO.MemoryStream();
                mWorldDataFileStream = new System.IO.MemoryStream();
            }
            else
            {
                mWorldDictionaryFileStream = ApplicationStorage.GetFile(ApplicationStorage.WorldDataPath + filename + ".dcdi", FileMode.OpenOrCreate, FileAccess.ReadWrite);
                mWorldDataFileStream = ApplicationStorage.GetFile(ApplicationStorage.WorldDataPath + filename + ".dcda", FileMode.OpenOrCreate, FileAccess.ReadWrite);
            }

            mWorldFileName = filename;

            if ( mWorldDictionaryFileStream.Length == 0 )
            {
                // file doesnt exist. Fill settings
                mPerlinSeed = seed;
                mMaxWorldChunkCountPerDimension = 256;
                mMaxWorldChunkCountPerDimensionHalf = mMaxWorldChunkCountPerDimension / 2;
                mMaxWorldChunkCountPerDimensionFixOffset = mMaxWorldChunkCountPerDimensionHalf +
                                                           mMaxWorldChunkCountPerDimensionHalf *
                                                           mMaxWorldChunkCountPerDimension;

                mCreatorAccountID = -1;
                mCurrentGUID = Guid.NewGuid();
                mMSec = 0;

                mChunkFileOffset = new Dictionary<int, int>();
            }
            else
            {
                LoadFromStreams();
            }

            Init();
        }

        /// <summary>
        /// The dictionary must be read first, because it sets the chunk count that
        /// ReadFileDictionary needs to turn stored coordinates into keys.
        /// </summary>
        public void LoadFromStreams()
        {
            LoadProjectData();
            ReadFileDictionary();
        }

        /// <summary>
        /// Reads the dictionary stream in one of two formats, chosen by its first byte: 239 selects
        /// the XML tree, any other value the binary layout. Both paths load the settings and
        /// portals, and the XML path also loads chunk metadata. The binary path copies its values
        /// into mDataContainer, screenshot included, so the next save writes XML.
        /// </summary>
        internal void LoadProjectData()
		{
            WorldDictionaryFileStream.Position = 0;

            int firstFileChar = WorldDictionaryFileStream.ReadByte();
            if (firstFileChar == 239)
            {
                WorldDictionaryFileStream.Position = 0;

                using (System.Xml.XmlReader xr = System.Xml.XmlReader.Create(WorldDictionaryFileStream))
                {
                    XElement rootXml = XElement.Load(xr);

                    mDataContainer.Load(rootXml);
                

                    SyncFromDataContainer();

                    mPortals = new List<Portal>();

                    ValuesDictionary portals = mDataContainer.GetValue<ValuesDictionary>("Portals", new ValuesDictionary());

                    foreach (object portalObj in portals.Values)
                    {
                        Portal portal = new Portal();
                        ValuesDictionary portalValues = portalObj as ValuesDictionary;
                        portal.Load(portalValues);

                        mPortals.Add(portal);
                    }

                    mMetaDataIndexMap.Clear();

                    ValuesDictionary metadata = mDataContainer.GetValue<ValuesDictionary>("ChunkMeta", new ValuesDictionary());

                    foreach (KeyValuePair<string, object> pair in metadata.Items)
                    {
                        MetaData mdata = new MetaData();
                        ValuesDictionary data = pair.Value as ValuesDictionary;

                        mdata.Load(data);
                        // Metadata keys are "x,z": "3,-2" with 256 per side becomes key 3 + 128 +
                        // (-2 + 128) * 256 = 32387.
                        String[] chunkCoords = pair.Key.Split(",".ToCharArray());
                        int chunkX = int.Parse(chunkCoords[0]);
                        int chunkY = int.Parse(chunkCoords[1]);
                        mdata.mChunkX = chunkX;
                        mdata.mChunkZ = chunkY;
                        int index = GetIndexByChunkCoord(chunkX, chunkY);
                        mMetaDataIndexMap[index] = mdata;
                    }
                }
            }
            else
            {
                // The binary layout is a fixed sequence: version, GUID string, seed, chunk count,
                // name, position, rotation, twelve materials, world time and creator id, then a
                // generation type for newer versions.
                WorldDictionaryFileStream.Position = 0;

                mCurrentFileVersion = StreamHelpers.ReadString(WorldDictionaryFileStream);

                string uuidCheck = StreamHelpers.ReadString( WorldDictionaryFileStream );
                if ( new Guid().ToString() == uuidCheck )
                {
                    // if an invalid guid exists in the file, create a new one
                    mCurrentGUID = Guid.NewGuid();
                }
                else
                {
                    mCurrentGUID = new Guid( uuidCheck );
                }

                mPerlinSeed = StreamHelpers.ReadInt32( WorldDictionaryFileStream );
                
                
                mMaxWorldChunkCountPerDimension = StreamHelpers.ReadInt32( WorldDictionaryFileStream );
                mMaxWorldChunkCountPerDimensionHalf = mMaxWorldChunkCountPerDimension / 2;
                mWorldName = StreamHelpers.ReadString( WorldDictionaryFileStream );
                mPlayerPos = StreamHelpers.ReadVector( WorldDictionaryFileStream );
                mPlayerRot = StreamHelpers.ReadVector( WorldDictionaryFileStream );
                mMaterials[0] = StreamHelpers.ReadInt32( WorldDictionaryFileStream );
                mMaterials[1] = StreamHelpers.ReadInt32( WorldDictionaryFileStream );
                mMaterials[2] = StreamHelpers.ReadInt32( WorldDictionaryFileStream );
                mMaterials[3] = StreamHelpers.ReadInt32( WorldDictionaryFileStream );
                mMaterials[4] = StreamHelpers.ReadInt32( WorldDictionaryFileStream );
                mMaterials[5] = StreamHelpers.ReadInt32( WorldDictionaryFileStream );
                mMaterials[6] = StreamHelpers.ReadInt32( WorldDictionaryFileStream );
                mMaterials[7] = StreamHelpers.ReadInt32( WorldDictionaryFileStream );
                mMaterials[8] = StreamHelpers.ReadInt32( WorldDictionaryFileStream );
                mMaterials[9] = StreamHelpers.ReadInt32( WorldDictionaryFileStream );
                mMaterials[10] = StreamHelpers.ReadInt32( WorldDictionaryFileStream );
                mMaterials[11] = StreamHelpers.ReadInt32( WorldDictionaryFileStream );
                mMSec = StreamHelpers.ReadFloat( WorldDictionaryFileStream );
                mCreatorAccountID = StreamHelpers.ReadInt32( WorldDictionaryFileStream );

                if ( string.CompareOrdinal( mCurrentFileVersion, 0, "1.4.0.0", 0, 7 ) > 0 )
                {
                    ChunkGenerationType = (TerrainGenerationType)StreamHelpers.ReadInt32( WorldDictionaryFileStream );
                }
                else
                {
                    ChunkGenerationType = TerrainGenerationType.TG_Basic;
                }

                EnvironmentMode = EnvironmentBehaviorMode.EM_Static;

                // Copies the binary values into the tree; this must come before the MainScreen
                // store, because it replaces the container.
                SyncToDataContainer();

                // The screenshot sits at a fixed offset, and the portal count is read from
                // wherever LoadScreenFromStream leaves the stream.
                WorldDictionaryFileStream.Position = mFileHeaderSize2;

                Game1.Instance.LoadScreenFromStream( WorldDictionaryFileStream );

                // The screenshot is saved again as bytes under MainScreen so the XML save can
                // carry it.
                MemoryStream scrnShot = new MemoryStream();
                Game1.Instance.SaveScreenToStream( scrnShot );
                mDataContainer.SetValue( "MainScreen", scrnShot.ToArray() );

                mPortals = new List<Portal>();

                int count = StreamHelpers.ReadInt32( WorldDictionaryFileStream );
                for ( int i = 0; i < count; i++ )
                {
                    Portal portal = new Portal();
                    portal.Load( WorldDictionaryFileStream );

                    mPortals.Add( portal );
                }
            }
		}

		/// <summary>
		/// Rewrites the dictionary stream as indented XML, after first cutting its length to zero.
		/// The old screenshot bytes are read before SyncToDataContainer drops them, replaced by a
		/// new capture when makeScreenShot is set, and stored back. Portals are written as
		/// Portal_0, Portal_1 and so on, and metadata under "x,z" keys, matching what
		/// LoadProjectData parses.
		/// </summary>
		internal void SaveProjectData(bool makeScreenShot)
		{
            WorldDictionaryFileStream.SetLength(0);

            // write the screenshot into the data container for later
            byte[] scrnShot = mDataContainer.GetValue<byte[]>("MainScreen", null);
            
            SyncToDataContainer();

            ValuesDictionary root = mDataContainer;

            if ( makeScreenShot )
            {
                Game1.Instance.RenderToTexture();
                MemoryStream screen = new MemoryStream();
                Game1.Instance.SaveScreenToStream( screen );
                scrnShot = screen.ToArray();
            }

            root.SetValue("MainScreen", scrnShot);


            int portalCount = mPortals.Count;
            ValuesDictionary portals = new ValuesDictionary();
            root.SetValue("Portals", portals);

            for ( int i = 0; i < portalCount; i++ )
            {
                Portal portal = mPortals[i];
                ValuesDictionary portalValues = new ValuesDictionary();
                portal.Save(portalValues);

                portals.SetValue("Portal_" + i, portalValues);
            }

            ValuesDictionary meta = new ValuesDictionary();
            root.SetValue("ChunkMeta", meta); 

            foreach ( MetaData dat in mMetaDataIndexMap.Values )
            {
                ValuesDictionary values = new ValuesDictionary();
                dat.Save(values);

                meta.SetValue("" + dat.mChunkX + "," + dat.mChunkZ, values);
            }

            WorldDictionaryFileStream.Position = 0;

            XElement savetarget = new XElement("Root");

            var xws = new System.Xml.XmlWriterSettings();
            xws.Indent = true;

            using (var writer = System.Xml.XmlWriter.Create(WorldDictionaryFileStream, xws))
            {
                root.Save(savetarget);

                savetarget.WriteTo(writer);
            }
            
        }

		/// <summary>
		/// With dataOnly, saves only the dirty chunks. Otherwise saves each loaded chunk named in
		/// the active or inactive list once, dirty or not; keys without a chunk are skipped.
		/// </summary>
		internal void SaveDirtyChunk( bool dataOnly )
		{
			if ( dataOnly )
			{
				// Chunk.Save takes each written chunk out of mDirtyChunks; one whose write failed
				// stays listed for the next save.
				foreach ( Chunk ch in mDirtyChunks.ToArray() )
				{
					ch.Save();
				}

				return;
			}

			List<int> saveList = new List<int>();

			foreach ( int i in mActiveList )
			{
				if ( !saveList.Contains( i ) )
				{
					saveList.Add( i );
				}
			}

			foreach ( int i in mInActiveList )
			{
				if ( !saveList.Contains( i ) )
				{
					saveList.Add( i );
				}
			}

			foreach ( int i in saveList )
			{
				Chunk chObj = null;
				if ( mChunkIndexMap.TryGetValue( i, out chObj ) )
				{
					chObj.Save();
				}
			}

			saveList.Clear();
		}

		/// <summary>
		/// Without the dictionary only dirty chunks are written; with it, every loaded chunk and
		/// then the project data. Errors while writing the dictionary are logged when a debug log
		/// exists and are not rethrown; the chunk saves are outside that guard.
		/// </summary>
		public void SaveSnapShot( bool withDictionary, bool withScreenshot )
		{
			SaveDirtyChunk( !withDictionary );

			if ( withDictionary )
			{
				try
				{
                    SaveProjectData(withScreenshot);
				}
                catch ( Exception e )
                {
                    if (Game1.Instance.DebugLog != null)
                        Game1.Instance.DebugLog.LogError(e.Message, e);
                } 
			}
		}

		public void SaveSnapShot()
		{
			SaveSnapShot( true, true );
		}

		/// <summary>
		/// A null or empty file name marks a world held only in memory, which skips the snapshot.
		/// ClearChunkCaches still saves every loaded chunk in both cases; then both streams are
		/// closed and nulled so another world can be opened.
		/// </summary>
		internal void Close(bool save)
		{
			if ( save && mWorldFileName != null && mWorldFileName != string.Empty )
			{
				SaveSnapShot();
			}

            ClearChunkCaches();

            if ( WorldDictionaryFileStream != null )
            {
              ApplicationStorage.Close(WorldDictionaryFileStream);
            }
            if (WorldDataFileStream != null)
            {
                ApplicationStorage.Close(WorldDataFileStream);
            }

            mChunkInstances.FreeAll();
            
            WorldDictionaryFileStream = null;
            WorldDataFileStream = null;
        }

		/// <summary>
		/// Indexes the chunk records in the data stream. Each record is MapHeight * ChunkSize *
		/// ChunkSize * 4 + 24 bytes, 64 * 16 * 16 * 4 + 24 = 65560 with the current sizes, and
		/// begins with five ints, of which x and z form the key. Record n maps to offset n * 65560;
		/// a partial record at the end is not counted, and a later record with the same coordinates
		/// replaces the earlier offset.
		/// </summary>
		private void ReadFileDictionary()
		{
			mChunkFileOffset = new Dictionary<int, int>();
            
            int recordSize = (MapHeight * ChunkSize * ChunkSize * 4) + 24;
			int fileStartPos = 0;

			WorldDataFileStream.Position = fileStartPos * recordSize;

			long filePosIncremental = 0;

			int count = ( int )( WorldDataFileStream.Length / recordSize );

			for ( int i = 0; i < count; i++ )
			{
				int magic = StreamHelpers.ReadInt32( WorldDataFileStream );

				int x = StreamHelpers.ReadInt32( WorldDataFileStream );
				int z = StreamHelpers.ReadInt32( WorldDataFileStream );

				int chunkSize = StreamHelpers.ReadInt32( WorldDataFileStream );
				int chunkHeight = StreamHelpers.ReadInt32( WorldDataFileStream );

				int chunkIndex = GetIndexByChunkCoord( x, z );
				mChunkFileOffset[chunkIndex] = ( int )filePosIncremental;

				filePosIncremental += recordSize;
				WorldDataFileStream.Position = filePosIncremental;
			}
		}

		/// <summary>
		/// Loads the area around the camera path, the player or the origin before returning: it
		/// sets the draw centre, calls Update with a 0.25 step until nothing is pending, restores
		/// world time so the flush leaves it unchanged, then relights each loaded active chunk.
		/// Timed reshading is off during the loop.
		/// </summary>
		public void FlushTerrainLoad(bool useCam)
		{
            Game1.Instance.Sky.UpdateSky(0, Vector3.zero, Vector3.zero);

            Vector3 pos = Vector3.zero;
            if (useCam)
            {
                pos = Game1.Instance.mCameraPath.Position;
            }
            else if (Game1.Instance.Player != null)
            {
                pos = Game1.Instance.Player.mPosition;
            }

            int xChunkInPlayerFOV = (int)(pos.x / mChunkSize);
            int zChunkInPlayerFOV = (int)(pos.z / mChunkSize);

            if (pos.x < 0)
            {
                xChunkInPlayerFOV--;
            }

            if (pos.z < 0)
            {
                zChunkInPlayerFOV--;
            }

            SetPlayerPos(xChunkInPlayerFOV, zChunkInPlayerFOV);

			float oldTime = mMSec;

			while ( Loading )
			{
				Update( pos, 0.250f, false );
			}

			mMSec = oldTime;

			foreach ( int a in mActiveList )
			{
				Chunk ck = null;
				
				if ( mChunkIndexMap.TryGetValue( a, out ck ) )
				{
					ck.Relight();
				}
			}
		}

		internal string GetStatus
		{
			get
			{
				string s = "IndexCount " +
				           mChunkIndexMap.Count +
				           " InFOV " +
				           inFOV.Count +
				           " Active " +
				           mActiveList.Count +
				           " InA " +
				           mInActiveList.Count +
				           " ChunkToSh " +
				           mChunksToRebuild.Count +
				           " Relight " +
				           mChunksToRelight.Count +
				           " ChunkCache " +
				           mChunkInstances.InstanceArray.Length +
				           " InitList " +
				           mInitList.Count +
				           " DependMap " +
				           mDependencyMap.Count +
				           " Dirty " +
				           mDirtyChunks.Count;

				return s;
			}
		}

		/// <summary>
		/// World time in the units Update receives; saved as ElapsedWorldTime and restored by
		/// FlushTerrainLoad after its catch-up loop.
		/// </summary>
		private float mMSec;

		public float MSec
		{
			get { return mMSec; }
			set { mMSec = value; }
		}

        /// <summary>
        /// Disposes every pooled chunk object, resets the static instance counter shared by all
        /// chunks, then disposes the pool itself.
        /// </summary>
        public void Dispose()
        {

            foreach (Chunk instance in mChunkInstances.InstanceArray)
            {

                instance.Dispose();
            }
            Chunk.instanceCount = 0; // cleanup static

            ChunkInstances.Dispose();

        } 
       /// <summary>
       /// Replaced by a new list on each load and saved in list order.
       /// </summary>
       List<Portal> mPortals;

		internal List<Portal> Portals
		{
			get { return mPortals; }
		}

		private EntityManager mEntityManager;
		public EntityManager EntityManager
		{
			get
			{
				return mEntityManager;
			}
		}

		/// <summary>
		/// Casts the ray against each loaded active chunk that has triangles and keeps the hit
		/// whose result ray is shortest. The original direction length is passed to each chunk's
		/// Pick. Returns false with a default result for a zero direction or when nothing is hit;
		/// the highest per-call ray count seen is kept in mMaxRayCount.
		/// </summary>
		internal bool Pick( Ray ray, 
		                    out Ray rs,
		                    bool ignoreNonWalkable,
		                    bool returnSubBlockPosition )
		{
			Chunk.mRayCount = 0;
			rs = new Ray();

			if ( ray.Direction == Vector3.zero )
			{
				return false;
			}

			Ray rsets = new Ray();
			bool found = false;
			float lastlen = ray.Direction.magnitude;

			Vector3 restore = ray.Direction;

            if ( ray.Direction != Vector3.zero )
            {
                ray.Direction.Normalize();
            }

			foreach ( int chind in mActiveList )
			{
				Chunk ch = null;
				if ( mChunkIndexMap.TryGetValue( chind, out ch ) )
				{
					if ( ch.ChunkTriangleCount == 0 )
					{
						continue;
					}

					if ( ch.Pick( ray, out rs, lastlen, ignoreNonWalkable, returnSubBlockPosition ) )
					{
						float l1 = rsets.Direction.magnitude;
						float l2 = rs.Direction.magnitude;

						// The first hit is always taken; later hits replace it only when shorter.
						if ( !found || ( found && l2 < l1 ) )
						{
							rsets = rs;
							found = true;
						}
					}
				}
			}

			ray.Direction = restore;

			rs = rsets;
			mMaxRayCount = SystemMath.Max(mMaxRayCount, Chunk.mRayCount);
			return found;

		}
		internal int mMaxRayCount;
		internal bool mShowRayDebug = true;

		/// <summary>
		/// A position is walkable when the block definitions mark the block type there as a
		/// collider.
		/// </summary>
		internal bool IsWalkable( int x, int y, int z )
		{
			int terrainType = GetTerrainType( x, y, z );

			return Game1.Instance.mBlockDefinitions.IsBlockTypeCollider( terrainType );
		}

		/// <summary>
		/// Keeps the low ten bits of the cube value as the type; an unloaded chunk gives -1, which
		/// becomes 1023.
		/// </summary>
		internal int GetTerrainType( int x, int y, int z )
		{
			return GetCubeAt( x, y, z ) & 1023;
		}

		/// <summary>
		/// Floors the position to a block, then divides by the chunk size, stepping down for
		/// negative values that are not on a chunk boundary: x = -1 gives chunk -1, x = -16 gives
		/// -1 and x = -17 gives -2. Returns null when that chunk is not loaded.
		/// </summary>
		internal Chunk GetChunkByPosition( Vector3 pos )
		{
			int chx = ( int )Math.Floor( pos.x );
			int chz = ( int )Math.Floor( pos.z );

			int chunkCoordinateX = chx / mChunkSize;
			int chunkCoordinateZ = chz / mChunkSize;

			if ( chx < 0 && chx % ChunkSize != 0 )
			{
				chunkCoordinateX--;
			}

			if ( chz < 0 && chz % ChunkSize != 0 )
			{
				chunkCoordinateZ--;
			}

			int targetIndex = GetIndexByChunkCoord( chunkCoordinateX, chunkCoordinateZ );

			if ( !mChunkIndexMap.ContainsKey( targetIndex ) )
			{
				return null;
			}

			return mChunkIndexMap[targetIndex];
		}

		/// <summary>
		/// Turns world block coordinates into chunk-local ones in place and returns the chunk, or
		/// null if it is not loaded; x and z are converted either way. x = -17 lies in chunk -2 and
		/// becomes 15. y is clamped to 0..mMapHeight-1, so heights out of range read the bottom or
		/// top layer.
		/// </summary>
		public void GetChunkNormalizedPosition(
			ref int x,
			ref int y,
			ref int z,
			out Chunk targetChunk )
		{
			targetChunk = null;

			int chunkCoordinateX = x / mChunkSize;
			int chunkCoordinateZ = z / mChunkSize;

			if ( x < 0 && x % mChunkSize != 0 )
			{
				chunkCoordinateX--;
			}

			if ( z < 0 && z % mChunkSize != 0 )
			{
				chunkCoordinateZ--;
			}

			x = x - chunkCoordinateX * mChunkSize;
			z = z - chunkCoordinateZ * mChunkSize;

			y = y < 0 ? 0 : y > mMapHeight - 1 ? mMapHeight - 1 : y;
			int targetIndex = GetIndexByChunkCoord( chunkCoordinateX, chunkCoordinateZ );

			mChunkIndexMap.TryGetValue( targetIndex, out targetChunk );
		}

		internal int GetCubeAt( int x, int y, int z, out Chunk targetChunk )
		{
			GetChunkNormalizedPosition( ref x, ref y, ref z, out targetChunk );

			if ( targetChunk == null )
			{
				return -1;
			}

			// Local coordinates are shifted by one on each axis before indexing the chunk's cube
			// array.
			return targetChunk.mChunkCubeArray[Chunk.get1DIndex( x + 1, y + 1, z + 1 )];
		}

		internal int GetCubeAt( int x, int y, int z )
		{
			Chunk ch = null;
			return GetCubeAt( x, y, z, out ch );
		}

		/// <summary>
		/// The casts truncate toward zero, so x = -0.5 reads block 0.
		/// </summary>
		internal int GetCubeAt( Vector3 pos )
		{
			return GetCubeAt( ( int )pos.x, ( int )pos.y, ( int )pos.z );
		}

		internal Chunk SetTerrainType( Vector3 addpos, int type, Vector3 hitpos, Ray pickRay )
		{
			return SetTerrainType( addpos, type, hitpos, pickRay, true );
		}

		/// <summary>
		/// Finds the loaded chunk for the position, rejects local positions outside the chunk and
		/// the layers y = 0 and y = mMapHeight - 1, and lets the block definition write the block.
		/// An edit on a chunk edge also refreshes the neighbour across that face: at once when
		/// shade is set, otherwise by flagging mNeedsRebuild. Returns the chunk, or null when
		/// nothing was written.
		/// </summary>
		internal Chunk SetTerrainType( Vector3 addpos, int type, Vector3 hitpos, Ray pickRay, bool shade )
		{
			int x;
			int y;
			int z;

			x = ( int )addpos.x;
			y = ( int )addpos.y;
			z = ( int )addpos.z;

			int chunkCoordinateX = x / mChunkSize;
			int chunkCoordinateZ = z / mChunkSize;

			if ( x < 0 && x % mChunkSize != 0 )
			{
				chunkCoordinateX--;
			}

			if ( z < 0 && z % mChunkSize != 0 )
			{
				chunkCoordinateZ--;
			}

			int chunkIndex = GetIndexByChunkCoord( chunkCoordinateX, chunkCoordinateZ );

			if ( !mChunkIndexMap.ContainsKey( chunkIndex ) )
			{
				return null;
			}

			Chunk targetChunk = mChunkIndexMap[chunkIndex];

			Vector3 chp = new Vector3( chunkCoordinateX * mChunkSize, 0, chunkCoordinateZ * mChunkSize );
			chp = addpos - chp;

			x = ( int )chp.x;
			y = ( int )chp.y;
			z = ( int )chp.z;

			if ( x < 0 || x == mChunkSize )
			{
				return null;
			}

			if ( y < 1 || y == mMapHeight - 1 )
			{
				return null;
			}
			if ( z < 0 || z == mChunkSize )
			{
				return null;
			}

			BlockBase delegateRef = Game1.Instance.mBlockDefinitions.GetBlockInfo( type );

			delegateRef.SetToChunk( targetChunk, type, chp, addpos, hitpos, pickRay );

			if ( shade )
			{
				targetChunk.Rebuild( true );

				// x == 0 borders the west neighbour (slot 3), x == 15 the east (5), z == 0 the
				// north (7) and z == 15 the south (1); diagonal neighbours are not refreshed.
				if ( x == 0 && targetChunk.mConNeighb[3] != null )
				{
					targetChunk.mConNeighb[3].Rebuild( true );
				}
				if ( x == mChunkSize - 1 && targetChunk.mConNeighb[5] != null )
				{
					targetChunk.mConNeighb[5].Rebuild( true );
				}
				if ( z == 0 && targetChunk.mConNeighb[7] != null )
				{
					targetChunk.mConNeighb[7].Rebuild( true );
				}
				if ( z == mChunkSize - 1 && targetChunk.mConNeighb[1] != null )
				{
					targetChunk.mConNeighb[1].Rebuild( true );
				}
			}
			else
			{
				targetChunk.mNeedsRebuild = true;

				if ( x == 0 && targetChunk.mConNeighb[3] != null )
				{
					targetChunk.mConNeighb[3].mNeedsRebuild = true;
				}
				if ( x == mChunkSize - 1 && targetChunk.mConNeighb[5] != null )
				{
					targetChunk.mConNeighb[5].mNeedsRebuild = true;
				}
				if ( z == 0 && targetChunk.mConNeighb[7] != null )
				{
					targetChunk.mConNeighb[7].mNeedsRebuild = true;
				}
				if ( z == mChunkSize - 1 && targetChunk.mConNeighb[1] != null )
				{
					targetChunk.mConNeighb[1].mNeedsRebuild = true;
				}
			}

			return targetChunk;
		}

		/// <summary>
		/// Refuses positions at mMapHeight - 2 or above, 62 with the current height, before calling
		/// SetTerrainType.
		/// </summary>
		internal Chunk AddCube( Vector3 addpos, int type, Vector3 hitpos, Ray pickRay )
		{
			if ( addpos.y >= MapHeight - 2 )
			{
				return null;
			}

			return SetTerrainType( addpos, type, hitpos, pickRay );
		}

		/// <summary>
		/// Asks the current block's definition for permission, runs its PostDelete hook before the
		/// block is cleared, writes type 0 with an empty hit and ray, then spawns fragments
		/// textured like the removed block. Fragments are spawned even when SetTerrainType returns
		/// null.
		/// </summary>
		internal Chunk DeleteCube( Vector3 pos )
		{
			int type = GetTerrainType( ( int )( pos.x ), ( int )( pos.y ), ( int )( pos.z ) );

			BlockBase bl = Game1.Instance.mBlockDefinitions.GetBlockInfo( type );

			if ( !bl.PreDelete( pos ) )
			{
				return null;
			}

			bl.PostDelete( pos );

			Chunk ret = SetTerrainType( pos, 0, Vector3.zero, new Ray() );

			float spread = 3;
			float lifetime = 3;
			float size = 0.1f;

			CreateBrokenParts( type, pos, spread, lifetime, size );
			return ret;
		}

		/// <summary>
		/// Spawns six fragments at the block centre, one per face texture pair from the block
		/// definitions. Each gets a horizontal velocity of spreadfactor times (a draw minus 0.5) on
		/// each axis and an upward velocity of 5 + 5 times a draw: with spreadfactor 3 and every
		/// draw 0.5, the velocity is (0, 7.5, 0).
		/// </summary>
		internal void CreateBrokenParts( int mat, Vector3 pos, float spreadfactor, float lifetime, float size )
		{
			float u1 = 0;
			float v1 = 0;
			float u2 = 0;
			float v2 = 0;
			float u3 = 0;
			float v3 = 0;
			float u4 = 0;
			float v4 = 0;
			float u5 = 0;
			float v5 = 0;
			float u6 = 0;
			float v6 = 0;

			Game1.Instance.mBlockDefinitions.GetTexCoordsForBlockType(
				mat,
				out u1,
				out v1,
				out u2,
				out v2,
				out u3,
				out v3,
				out u4,
				out v4,
				out u5,
				out v5,
				out u6,
				out v6 );

			CubeFragment cf = Game1.Instance.CubeFragments.Get();
			Vector3 center = pos + new Vector3( 0.5f, 0.5f, 0.5f );
			cf.Init(
				center,
				new Vector3(
					spreadfactor * ( ( float )mNonDetermRand.NextDouble() - 0.5f ),
					5 + 5 * ( float )mNonDetermRand.NextDouble(),
					spreadfactor * ( ( float )mNonDetermRand.NextDouble() - 0.5f ) ),
				u5,
				v5,
				lifetime,
				size );

			cf = Game1.Instance.CubeFragments.Get();
			cf.Init(
				center,
				new Vector3(
					spreadfactor * ( ( float )mNonDetermRand.NextDouble() - 0.5f ),
					5 + 5 * ( float )mNonDetermRand.NextDouble(),
					spreadfactor * ( ( float )mNonDetermRand.NextDouble() - 0.5f ) ),
				u1,
				v1,
				lifetime,
				size );

			cf = Game1.Instance.CubeFragments.Get();
			cf.Init(
				center,
				new Vector3(
					spreadfactor * ( ( float )mNonDetermRand.NextDouble() - 0.5f ),
					5 + 5 * ( float )mNonDetermRand.NextDouble(),
					spreadfactor * ( ( float )mNonDetermRand.NextDouble() - 0.5f ) ),
				u2,
				v2,
				lifetime,
				size );
			cf = Game1.Instance.CubeFragments.Get();
			cf.Init(
				center,
				new Vector3(
					spreadfactor * ( ( float )mNonDetermRand.NextDouble() - 0.5f ),
					5 + 5 * ( float )mNonDetermRand.NextDouble(),
					spreadfactor * ( ( float )mNonDetermRand.NextDouble() - 0.5f ) ),
				u3,
				v3,
				lifetime,
				size );
			cf = Game1.Instance.CubeFragments.Get();
			cf.Init(
				center,
				new Vector3(
					spreadfactor * ( ( float )mNonDetermRand.NextDouble() - 0.5f ),
					5 + 5 * ( float )mNonDetermRand.NextDouble(),
					spreadfactor * ( ( float )mNonDetermRand.NextDouble() - 0.5f ) ),
				u4,
				v4,
				lifetime,
				size );
			cf = Game1.Instance.CubeFragments.Get();
			cf.Init(
				center,
				new Vector3(
					spreadfactor * ( ( float )mNonDetermRand.NextDouble() - 0.5f ),
					5 + 5 * ( float )mNonDetermRand.NextDouble(),
					spreadfactor * ( ( float )mNonDetermRand.NextDouble() - 0.5f ) ),
				u6,
				v6,
				lifetime,
				size );
		}

		/// <summary>
		/// Default per-frame entry: the terrain update with timed reshading, then the entity
		/// update.
		/// </summary>
		internal void Update( Vector3 playerPos, float msec )
		{
			Update( playerPos, msec, true );
			mEntityManager.Update( msec );
		}

    }
}
