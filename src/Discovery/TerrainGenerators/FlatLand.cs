/*
 * Fills a chunk with flat ground: every column inside the one-cell border gets a type 2 surface at
 * the integer part of the parent's BaseHeight. A top-down scan then makes the cell below it type 3
 * and every deeper cell type 4. No noise or trees are involved.
 */
using System.Collections.Generic;
using SollaRio;

namespace Discovery.TerrainGenerators
{
    public class FlatLand : TerrainGenBase
    {
        private static List<DeferredCreation> mDeferredObjects;

        /// <summary>
        /// Creates the static list that GenerateChunk empties, so an instance must exist before
        /// that call.
        /// </summary>
        public FlatLand()
        {
            mDeferredObjects = new List<DeferredCreation>();
        }

        public static void GenerateChunk(Chunk ch)
        {
            int chunksize = Terrain.ChunkSize;
            int maxheights = Terrain.MapHeight;

            int startX = ch.mX * chunksize;
            int startZ = ch.mZ * chunksize;

            NWRandom random = ch.ChunkRand;
            Terrain parent = ch.ParentTerrain;
            int[] cubearr = ch.mChunkCubeArray;

            float initialOffset = parent.BaseHeight;
            int intOffset = (int)initialOffset;
            for (int zz = 1; zz < chunksize + 1; zz++)
            {
                int x = ch.mX * chunksize;
                int relativeZ = startZ + zz - 1;
                int zoffBase = zz * Chunk.zoffset;
                for (int xx = 1; xx < chunksize + 1; xx++)
                {
                    int worldIdx = zoffBase + xx * Chunk.xoffset;
                    // The same truncated height is used for every column: a BaseHeight of 20.9
                    // gives 20.
                    int height = intOffset;
                    cubearr[worldIdx + height] = 2;
                    x++;

                }
            }
            for (int zz = 1; zz < chunksize + 1; zz++)
            {

                int zoffBase = zz * Chunk.zoffset;
                for (int xx = 1; xx < chunksize + 1; xx++)
                {
                    int worldIdx = zoffBase + xx * Chunk.xoffset;
                    int ores = random.Next(0, 1024);
                    int numBlocks = 0;
                    for (int yy = maxheights; yy >= 0; yy--)
                    {
                        int worldIdx2 = worldIdx + yy;
                        // The first nonzero cell from the top is the surface; after it numBlocks
                        // counts every cell down to 0, so the column below is filled solid.
                        if (cubearr[worldIdx2] > 0 || numBlocks > 0)
                        {
                            numBlocks++;
                        }

                        if (numBlocks > 1)
                        {
                            cubearr[worldIdx2] = 3;
                        }
                        if (numBlocks > 2)
                        {
                            cubearr[worldIdx2] = 4;
                        }
                    }
                }
            }
            mDeferredObjects.Clear();
        } 
    }
}
