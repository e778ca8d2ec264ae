/*
 * Fills one chunk's block array with noise-shaped terrain in three passes over the columns inside
 * a one-cell border. The first pass writes one surface block per column from two Perlin samples.
 * The second scans each column from the top to add a random decoration above the surface, fill the
 * ground beneath and queue tree spots. The third builds the queued trees. Every random draw comes
 * from the chunk's own generator, and the tree queue is a static list shared by all calls.
 */
using System;
using System.Collections.Generic;
using SollaRio;

namespace Discovery.TerrainGenerators
{
    public class BasicTerrain : TerrainGenBase
    {
        /// <summary>
        /// Created by the constructor, so an instance must exist before GenerateChunk runs; it is
        /// emptied at the end of every call.
        /// </summary>
        private static List<DeferredCreation> mDeferredObjects;

        public BasicTerrain()
        {
            mDeferredObjects = new List<DeferredCreation>();
        }

        public static void GenerateChunk(Chunk ch)
        {
            float density = 0.0390625f;

            int chunksize = Terrain.ChunkSize;
            int maxheights = Terrain.MapHeight;

            int startX = ch.mX * chunksize;
            int startZ = ch.mZ * chunksize;

            NWRandom random = ch.ChunkRand;
            Terrain parent = ch.ParentTerrain;
            int[] cubearr = ch.mChunkCubeArray;

            Perlin perlin = parent.mPerlin; 
            Perlin perlin2 = parent.mPerlin2; 
            float initialOffset = parent.BaseHeight;
            int intOffset = (int)initialOffset;

            float f1 = 1f;
            float f2 = 9f;
            float shoreline = 24;

            // Indices 1..chunksize leave 0 and chunksize+1 on each axis untouched; x and relativeZ
            // are the matching world coordinates.
            for (int zz = 1; zz < chunksize + 1; zz++)
            {
                int x = ch.mX * chunksize;
                int relativeZ = startZ + zz - 1;
                int zoffBase = zz * Chunk.zoffset;
                for (int xx = 1; xx < chunksize + 1; xx++)
                {
                    int worldIdx = zoffBase + xx * Chunk.xoffset;
                    int height =
                        (int)(
                        f1 * Math.Pow(Math.Abs(perlin.Noise2(x * density, relativeZ * density)), 2) * maxheights);
                    height += (int)(f2 * perlin2.Noise2(x * density * 4, relativeZ * density * 4));
                    // Squashes low heights toward 1 before the base offset is added: -3 becomes
                    // (int)(-0.6) + 1 = 1, and -10 becomes -2 + 1 = -1.
                    if (height <= 1) { height = (int)(0.2f * height) + 1; }
                    height += intOffset;
                    if (height <= 1) { height = 1; }
                    // Keeps the surface, and the decoration later placed one cell above it, inside
                    // the column.
                    if (height > maxheights - 2) { height = maxheights - 2; }
                    if (height < shoreline)
                    {
                        cubearr[worldIdx + height] = 2;
                    }
                    else
                    {
                        cubearr[worldIdx + height] = 79;
                    }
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
                        // The first nonzero cell from the top is the surface from the first pass;
                        // after it numBlocks counts every cell down to 0, so the ground is filled
                        // solid.
                        if (cubearr[worldIdx2] > 0 || numBlocks > 0)
                        {
                            if (numBlocks == 0)
                            {
                                // These checks run in this order, so 518, which is also inside
                                // 513..542, ends up as 518 rather than 543.
                                if (ores > 512 && ores < 543)
                                {
                                    cubearr[worldIdx2 + 1] = 543;
                                }
                                if (ores == 556)
                                {
                                    cubearr[worldIdx2 + 1] = 556;
                                }
                                if (ores == 555)
                                {
                                    cubearr[worldIdx2 + 1] = 555;
                                }
                                if (ores == 518)
                                {
                                    cubearr[worldIdx2 + 1] = 518;
                                }
                                if (ores == 557)
                                {
                                    cubearr[worldIdx2 + 1] = 557;
                                }

                                // The edge margin keeps the radius-2 canopy inside the interior
                                // columns.
                                if (ores > 0 && ores < 5 && xx > 2 && xx < chunksize - 3 && zz > 2 && zz < chunksize - 3)
                                {
                                    mDeferredObjects.Add(new DeferredCreation(xx, yy, zz, 17, 4, 6, 18));
                                }
                            }
                            numBlocks++;
                        }

                        // The cell under the surface becomes 3, and every deeper cell becomes 4.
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



            foreach (DeferredCreation def in mDeferredObjects)
            {
                int height = random.Next(def.additional1, def.additional2);

                // The trunk starts at the surface cell itself and replaces it.
                for (int yyy = def.y; yyy < def.y + height; yyy++)
                {
                    cubearr[Chunk.get1DIndex((def.x), yyy, (def.z))] = def.material;
                }

                int radius = 2;
                if (def.material == 17)
                {
                    // Leaves fill a 5x5x5 cube centred just above the trunk top, except for the
                    // trunk below that centre. A cell is kept when p*rand < 4.5, with p =
                    // (|x|+1)(|y|+1)(|z|+1): p up to 4 always passes, (1,1,1) with p = 8 needs
                    // rand < 0.5625, and a corner with p = 27 needs rand < 1/6.
                    for (int yyy = -radius; yyy < radius + 1; yyy++)
                    {
                        for (int zz = -radius; zz < radius + 1; zz++)
                        {
                            for (int xx = -radius; xx < radius + 1; xx++)
                            {
                                if (xx == 0 && zz == 0 && yyy < 0)
                                {
                                    continue;
                                }
                                double rand = random.NextDouble();
                                double chance =
                                    (((radius + 1) * (radius + 1) *
                                     (radius + 1)) -
                                     ((Math.Abs(xx) + 1) * (Math.Abs(yyy) + 1) * (Math.Abs(zz) + 1)) * rand);
                                if (chance > 2.5f * (radius + 1) * (radius + 1))
                                {
                                    ch.SetCubeType(xx + def.x, yyy + def.y + height, zz + def.z, 18);
                                }
                            }
                        }
                    }
                }

            }

            // Without this, the static queue would replay these trees in the next chunk.
            mDeferredObjects.Clear();
            


        }


    }
}
