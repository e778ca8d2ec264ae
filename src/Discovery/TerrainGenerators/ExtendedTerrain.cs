/*
 * Generates one chunk of terrain whose blocks depend on a per-column temperature as well as on
 * height. The first pass takes height from two simplex samples reshaped around a sea level of
 * twice the base height. It takes temperature from a slow simplex sample cooled by altitude,
 * writes a surface block by temperature band and stores the temperature in the chunk's temperature
 * array. The second pass scans each column from the top, using that stored temperature to choose
 * decorations, queued trees and the ground beneath, and fills empty low cells. The third builds
 * the queued trees and empties the static queue.
 */
using System;
using System.Collections.Generic;
using SollaRio;

namespace Discovery.TerrainGenerators
{
	public class ExtendedTerrain : TerrainGenBase
	{
		/// <summary>
		/// Created by the constructor, so an instance must exist before GenerateChunk runs; it is
		/// emptied at the end of each call.
		/// </summary>
		private static List<DeferredCreation> mDeferredObjects;
		/// <summary>
		/// Band limits used in both passes; because they are public static fields, changing them
		/// affects every later chunk.
		/// </summary>
		public static float arcticTreshhold = -0.1f;		
		public static float desertTreshhold = 0.45f;
		
		public ExtendedTerrain()
		{
			mDeferredObjects = new List<DeferredCreation>();
		}
		
		public static void GenerateChunk(Chunk ch) {
			float density = 0.0390625f;
			
			int chunksize = Terrain.ChunkSize;
			int maxheights = Terrain.MapHeight;
			
			int startX = ch.mX * chunksize;
			int startZ = ch.mZ * chunksize;
			
			NWRandom random = ch.ChunkRand;
			Terrain parent = ch.ParentTerrain;
			int[] cubearr = ch.mChunkCubeArray;
            float[] tempArr = ch.mChunkTemperature;
			
			Perlin perlin = parent.mPerlin; 
			Perlin perlin2 = parent.mPerlin2; 
			float initialOffset = parent.BaseHeight;
			// The cast binds before the multiply: a BaseHeight of 20.7 gives 20 * 2 = 40, and
			// belowSeaLevel is then 39.
			int seaLevel = (int)initialOffset * 2;
			int belowSeaLevel = seaLevel - 1;
			
			float f1 = 1f;
			// Temperature is sampled at 1/(16*chunksize) per block, so it varies much more slowly
			// than height: with chunksize 16 the step is 1/256, against height's 0.0390625.
			float f1density = 1.0f / (chunksize * 16f);
			float f2 = 18f;
			float f3 = 32;
			float f4 = 1.25f;
			
			int zMult = 1;
			for (int zz = 1; zz < chunksize + 1; zz++)
			{
				int x = ch.mX * chunksize;
				int relativeZ = zMult * (startZ + zz - 1);
				int zoffBase = zz * Chunk.zoffset;
				for (int xx = 1; xx < chunksize + 1; xx++)
				{
					int worldIdx = zoffBase + xx * Chunk.xoffset;
                    // A noise value of 0 gives a temperature of 0.3.
                    float temperature = SimplexNoise.GetNoise(x * f1density, relativeZ * f1density) * 0.4f + 0.3f;
				    int height = (int)(f1 * Math.Pow( Math.Abs( SimplexNoise.GetNoise(x * density, relativeZ * density)), 2) * 0.175f* maxheights);
                    height += (int)(f2 * (SimplexNoise.GetNoise(x * density * 0.3f, relativeZ * density * 0.3f) + 0.95f));
                    // Reshapes heights around sea level, say 40: heights below 20 are raised by 20
                    // (12 becomes 32), heights from 20 to 39 are flattened to 40, and 40 or more
                    // are kept.
                    if (height < seaLevel / 2) { height = seaLevel + (height - seaLevel / 2); }
                    else if (height < seaLevel) { height = seaLevel; }
				    if (height <= 1) { height = 1; }
				    if (height > maxheights - 2) { height = maxheights - 2; } 
				    // Cools by 0.01 per block of height unless already above desertTreshhold: 0.3
				    // at height 50 drops to -0.2, below arcticTreshhold, while a hot column keeps
				    // its value and stays hot.
				    if (temperature < desertTreshhold)
				    {
				        temperature -= 0.01f * height;
				    }
                    // Saved per column so the second pass can choose blocks from the same value.
                    tempArr[zz + xx * 18] = temperature;
				    // The surface is 12 above desertTreshhold, 2 between the thresholds and 79
				    // otherwise; a surface under belowSeaLevel is then replaced by 3.
				    if (temperature > desertTreshhold)
				    {
				        cubearr[worldIdx + height] = 12;
				    }
				    else if (temperature > arcticTreshhold)
				    {
				        cubearr[worldIdx + height] = 2;
				    }
				    else
				    {
				        cubearr[worldIdx + height] = 79;
				    }
				    if (height < belowSeaLevel)
				    {
				        cubearr[worldIdx + height] = 3;
				    }
				    x++;
					
				}
			}
			// Every per-column draw is made here, (chunksize+2)^2 in all, before any tree draw.
			int[] ores = new int[(chunksize+2)* (chunksize + 2)];
			for (int i = 0; i < ores.Length; i++)
			{
				ores[i] = random.Next(0, 1024);
			}
			for (int zz = 1; zz < chunksize + 1; zz++)
			{
				
				int zoffBase = zz * Chunk.zoffset;
				for (int xx = 1; xx < chunksize + 1; xx++)
				{
					int worldIdx = zoffBase + xx * Chunk.xoffset;
					int tempOres = ores[(zz -1 ) * chunksize + 1 + xx -1];
					int numBlocks = 0;
					for (int yy = maxheights; yy >= 0; yy--)
					{
						int worldIdx2 = worldIdx + yy;
						if (cubearr[worldIdx2] > 0 || numBlocks > 0) {
							// Requiring yy >= belowSeaLevel means the cell at yy+1 written below
							// is never one the low-cell fill has set, since that fill only reaches
							// belowSeaLevel.
							if (numBlocks == 0 && yy >= belowSeaLevel)
							{
							    float tempTest = tempArr[zz + xx * 18];
							    // Strictly between the thresholds the values map as in
							    // BasicTerrain. Below arcticTreshhold, 513..542 still gives 543,
							    // but 518, 555, 556 and 557 give 544. In every other case,
							    // including a value exactly on a threshold, all of them give 544.
							    if (tempTest > arcticTreshhold && tempTest < desertTreshhold)
							    {
							        if (tempOres > 512 && tempOres < 543)
                                    {
                                        cubearr[worldIdx2 + 1] = 543;
                                    }
                                    if (tempOres == 556)
                                    {
                                        cubearr[worldIdx2 + 1] = 556;
                                    }
                                    if (tempOres == 555)
                                    {
                                        cubearr[worldIdx2 + 1] = 555;
                                    }
                                    if (tempOres == 518)
                                    {
                                        cubearr[worldIdx2 + 1] = 518;
                                    }
                                    if (tempOres == 557)
                                    {
                                        cubearr[worldIdx2 + 1] = 557;
                                    }
							    }
                                else if (tempTest < arcticTreshhold)
                                {
                                    if (tempOres > 512 && tempOres < 543)
                                    {
                                        cubearr[worldIdx2 + 1] = 543;
                                    }
                                    if (tempOres == 556)
                                    {
                                        cubearr[worldIdx2 + 1] = 544;
                                    }
                                    if (tempOres == 555)
                                    {
                                        cubearr[worldIdx2 + 1] = 544;
                                    }
                                    if (tempOres == 518)
                                    {
                                        cubearr[worldIdx2 + 1] = 544;
                                    }
                                    if (tempOres == 557)
                                    {
                                        cubearr[worldIdx2 + 1] = 544;
                                    }
                                }
                                else
                                {
                                    if (tempOres > 512 && tempOres < 543)
                                    {
                                        cubearr[worldIdx2 + 1] = 544;
                                    }
                                    if (tempOres == 556)
                                    {
                                        cubearr[worldIdx2 + 1] = 544;
                                    }
                                    if (tempOres == 555)
                                    {
                                        cubearr[worldIdx2 + 1] = 544;
                                    }
                                    if (tempOres == 518)
                                    {
                                        cubearr[worldIdx2 + 1] = 544;
                                    }
                                    if (tempOres == 557)
                                    {
                                        cubearr[worldIdx2 + 1] = 544;
                                    }
                                }
							    // Draws 1..6 queue a tree away from the chunk edge. Hot columns
							    // get material 81 with leaf -1, which skips the canopy. Otherwise
							    // 1 and 4 give 17 with leaf 185, 2 and 3 give 17 with leaf 18, and
							    // 5 and 6 give 186 with leaf 18.
							    if (tempOres > 0 && tempOres < 7 && xx > 2 && xx < chunksize - 3 && zz > 2 && zz < chunksize - 3)
								{
									
								    if (tempTest > desertTreshhold)
								    {
								        mDeferredObjects.Add(new DeferredCreation(xx,
								                                                  yy,
								                                                  zz,
								                                                  81,
								                                                  4,
								                                                  6,
								                                                  -1));
								    }
								    else
								    {
									    int mainMaterial = 17;
                                        int leafMaterial = 18;
                                        
                                        if (tempOres < 5)
                                        { 
                                            mainMaterial = 17;
                                            if (tempOres % 3 == 1)
                                            {
                                                leafMaterial = 185;
                                            }
                                        } 
                                        else
                                        {
                                            mainMaterial = 186;
                                        }

                                        mDeferredObjects.Add(new DeferredCreation(xx,
									                                              yy,
									                                              zz,
									                                              mainMaterial,
									                                              4,
									                                              6,
									                                              leafMaterial));
								    }
								}
							}
							numBlocks++;
						}
					    // The cell under the surface becomes 12 above desertTreshhold and 3
					    // otherwise; every deeper cell becomes 4 in all bands.
					    if (numBlocks > 1)
					    {
					        float tempTest = tempArr[zz + xx * 18];
					        if (tempTest > desertTreshhold)
					        {
					            cubearr[worldIdx2] = 12;
					        }
                            else if (tempTest > arcticTreshhold)
					        {
					            cubearr[worldIdx2] = 3;
					        }
                             else
					        {
					            cubearr[worldIdx2] = 3;
					        }
					    }
                        if (numBlocks > 2)
                        {
                            float tempTest = tempArr[zz + xx * 18];
                            if (tempTest > desertTreshhold)
                            {
                                cubearr[worldIdx2] = 4;
                            }
                            else if (tempTest > arcticTreshhold)
                            {
                                cubearr[worldIdx2] = 4;
                            }
                            else
                            {
                                cubearr[worldIdx2] = 4;
                            }
                        }
                        // Cells under the surface are already filled by now, so this only reaches
                        // empty cells above a low surface. They become 9, except the belowSeaLevel
                        // layer at or below arcticTreshhold, which becomes 80.
                        if (yy <= belowSeaLevel && cubearr[worldIdx2] == 0)
                        {
                            float tempTest = tempArr[zz + xx * 18];
                            if (tempTest > desertTreshhold)
                            {
                                cubearr[worldIdx2] = 9;
                            }
                            else if (tempTest > arcticTreshhold)
                            {
                                cubearr[worldIdx2] = 9;
                            }
                            else
                            {
                                cubearr[worldIdx2] = 80;
                            }
                            if (yy < belowSeaLevel)
                            {
                                cubearr[worldIdx2] = 9;
                            }
                        }
						
					}
					
				}
			}
			
			
			foreach(DeferredCreation def in mDeferredObjects)
			{
				// The trunk starts at the surface cell, replacing it, and rises for the drawn
				// height.
				int height = random.Next(def.additional1, def.additional2);
				
				for (int yyy = def.y; yyy < def.y + height; yyy++)
				{
					cubearr[Chunk.get1DIndex( (def.x), yyy, (def.z) )] = def.material; 
				} 
				
				int radius = 2;
                // A leaf of -1 skips the canopy; any other leaf material fills the same
                // probabilistic 5x5x5 canopy as BasicTerrain, centred just above the trunk top.
                if (def.additional3 != -1)
				{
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
									(( (radius + 1) * (radius + 1) *
			                         (radius + 1) ) -
			                        (
			                         (Math.Abs(xx) + 1) * (Math.Abs(yyy) + 1) * (Math.Abs(zz) + 1) ) * rand);
								if (chance > 2.5f * (radius + 1) * (radius + 1) )
								{
									ch.SetCubeType(xx + def.x, yyy + def.y + height, zz + def.z, def.additional3);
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
