/*
 * Implements a two-cell door block whose whole state sits in the terrain's cube values: bits 0-9
 * hold the block id, bits 10-11 the facing (0-3), bit 12 the open flag, bit 14 marks the upper
 * cell, and bit 15 says a same-type cube stood beside it at placement. Init bakes four Y-rotated
 * copies of the source meshes (colliders, geometry with texture coordinates, directional lighting)
 * plus per-triangle light-probe offsets, and must run before anything indexes those tables.
 * SetToChunk writes both halves of a new, closed door, PreAdd flips the open bit of both halves of
 * a clicked door, and PostDelete clears the partner cell. CreateCubeGeometry, LightCubeGeometry
 * and Pick each decode the same bits, apply the same neighbour remap and select one of four part
 * meshes by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SollaRio;
using SollaRio.Container;
using Ray = Microsoft.Xna.Framework.Ray;

namespace Discovery.SpecialBlocks
{
    /// <summary>
    /// Writes into base-class output buffers (vertArrayToAdd, texArrayToAdd, indexTransArrayToAdd,
    /// vertArrayToLight), appending at the shared counters currVertIndex and currTransIndex and
    /// advancing them, so the order in which geometry and lighting calls run matters.
    /// </summary>
    public class Door : MeshBlock
    {
        /// <summary>
        /// Passes the material id, model and icon mesh straight to MeshBlock; all per-orientation
        /// data is built later in Init.
        /// </summary>
        public Door(
            int materialID,
            Transform model,
            Transform iconMesh)
            : base(materialID, model, iconMesh)
        {
        }

        /// <summary>
        /// Fills slots 0-3 of mColliders, mTriangleData and mLightData, then the probe tables
        /// mLightProbesSource and mLightProbesIndeces. Every later lookup uses the decoded facing
        /// (0-3) as the slot index, so the slot order here must match that encoding.
        /// </summary>
        public override void Init()
        {
            //constructing our array for all orientations of our block
            mColliders = new Dictionary<string, List<Triangle>>[4];
            mTriangleData = new Dictionary<string, Triple<Vector3[], Vector2[], int[]>>[4];
            mLightData = new Dictionary<string, List<Color>>[4];


            // Fixed light direction and ambient term, used only to bake per-vertex colours into
            // mLightData for each orientation.
            Vector3 directionalLightDirection = new Vector3(0.1f, 0.8f, 0.3f).normalized;
            float ambientLight = 0.4f;

            // Every orientation below is derived from this one set of meshes; the resulting
            // dictionaries are keyed by mesh name, which CreateCubeGeometry and Pick look up as
            // door_open_upper, door_closed_lower and so on.
            ExtractMeshesFromTransform(mModel, ref mSourceMeshes);

            //position at side of cube
            Matrix4x4 TRSMatrix = Matrix4x4.TRS(Vector3.one * 0.5f, Quaternion.identity, Vector3.one);
            // Orientation 0 has no rotation and is shifted half a unit on every axis; slots 1, 2
            // and 3 use -90, +90 and 180 degrees about Y with the same shift.
            mColliders[0] = CreateColliders(mSourceMeshes, TRSMatrix);
            mTriangleData[0] = PreTransformGeometry(mSourceMeshes, TRSMatrix);
            mLightData[0] = UpdateDirectionalLight(mTriangleData[0], directionalLightDirection, ambientLight);

            TRSMatrix = Matrix4x4.TRS(Vector3.one * 0.5f, Quaternion.AngleAxis(-90, Vector3.up), Vector3.one);
            mColliders[1] = CreateColliders(mSourceMeshes, TRSMatrix);
            mTriangleData[1] = PreTransformGeometry(mSourceMeshes, TRSMatrix);
            mLightData[1] = UpdateDirectionalLight(mTriangleData[1], directionalLightDirection, ambientLight);

            TRSMatrix = Matrix4x4.TRS(Vector3.one * 0.5f, Quaternion.AngleAxis(90, Vector3.up), Vector3.one);
            mColliders[2] = CreateColliders(mSourceMeshes, TRSMatrix);
            mTriangleData[2] = PreTransformGeometry(mSourceMeshes, TRSMatrix);
            mLightData[2] = UpdateDirectionalLight(mTriangleData[2], directionalLightDirection, ambientLight);

            TRSMatrix = Matrix4x4.TRS(Vector3.one * 0.5f, Quaternion.AngleAxis(180, Vector3.up), Vector3.one);
            mColliders[3] = CreateColliders(mSourceMeshes, TRSMatrix);
            mTriangleData[3] = PreTransformGeometry(mSourceMeshes, TRSMatrix);
            mLightData[3] = UpdateDirectionalLight(mTriangleData[3], directionalLightDirection, ambientLight);

            //get UVs
            float dummy = 0;
            float texCoordX = 0;
            float texCoordY = 0;

            // Only the fifth and sixth outputs (texCoordX, texCoordY) are kept; the other ten all
            // land in the same throwaway variable.
            mBlockTypeDefinitions.GetTexCoordsForBlockType(mMaterialID,
                out dummy,
                out dummy,
                out dummy,
                out dummy,
                out texCoordX,
                out texCoordY,
                out dummy,
                out dummy,
                out dummy,
                out dummy,
                out dummy,
                out dummy);

            // Scales the tile coordinates by the tile size to get a UV origin; e.g. tile (3, 2)
            // becomes (3 * mDTX, 2 * mDTY).
            Vector2 blockUVCoord = new Vector2(texCoordX * mDTX, texCoordY * mDTY);
            // Both loops cover all four orientations, so every rotated copy gets the same texture
            // coordinates.
            foreach (var dict in mTriangleData)
            {
                foreach (var pair in dict)
                {
                    Triple<Vector3[], Vector2[], int[]> triple = pair.Value;

                    Vector2 uvOffset = Vector2.zero;

                    // Meshes whose name contains upper sample the tile one step further along V,
                    // so the two door halves use two adjacent tiles.
                    if (pair.Key.Contains("upper"))
                    {
                        uvOffset.y += mDTY;
                    }

                    ChangeTextureCoordinates(triple.mB, blockUVCoord + uvOffset);
                }
            }

            // Scale for every probe offset below; at 1.0 the offsets are whole cube steps around
            // the door cell.
            float DOOR_SIZE = 1.0f;

            // Slots 0-3 line up with facing values; each entry is one triangle's list of probe
            // offsets, four per entry here.
            mLightProbesSource = new List<List<Vector3>>[5]; //[tris][probes]

            List<List<Vector3>> lightSourceLeftClosed = new List<List<Vector3>>();
            // Slot 0 refers to this same list object, so the AddRange below also grows slot 0 to
            // 80 entries.
            mLightProbesSource[0] = lightSourceLeftClosed;
            //
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(1f, -1, 0) * DOOR_SIZE, new Vector3(1f, -1, 1) * DOOR_SIZE, new Vector3(0f, -1, 1) * DOOR_SIZE, new Vector3(0f, -1, 0) * DOOR_SIZE }); //bottom
            // Entries 0-19 (bottom, back, left, front and right groups of four) serve the closed
            // lower part and entries 20-39 (top, back, left, front, right) the closed upper part,
            // matching offsets 0 and 20 in LightCubeGeometry. The four entries of a group cover
            // four quadrants of one side; this one spans x -1..0 and z -1..0 at y -1.
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(-1f, -1, 0) * DOOR_SIZE, new Vector3(-1f, -1, -1) * DOOR_SIZE, new Vector3(0f, -1, -1) * DOOR_SIZE, new Vector3(0f, -1, 0) * DOOR_SIZE }); //bottom
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(1f, -1, 0) * DOOR_SIZE, new Vector3(1f, -1, -1) * DOOR_SIZE, new Vector3(0f, -1, -1) * DOOR_SIZE, new Vector3(0f, -1, 0) * DOOR_SIZE }); //bottom
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(-1f, -1, 0) * DOOR_SIZE, new Vector3(-1f, -1, 1) * DOOR_SIZE, new Vector3(0f, -1, 1) * DOOR_SIZE, new Vector3(0f, -1, 0) * DOOR_SIZE }); //bottom
            //
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(1f, 0, 1) * DOOR_SIZE, new Vector3(1f, -1, 1) * DOOR_SIZE, new Vector3(0f, -1, 1) * DOOR_SIZE, new Vector3(0f, 0, 1) * DOOR_SIZE }); //back
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(-1f, 0, 1) * DOOR_SIZE, new Vector3(-1f, 1, 1) * DOOR_SIZE, new Vector3(0f, 1, 1) * DOOR_SIZE, new Vector3(0f, 0, 1) * DOOR_SIZE }); //back
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(-1f, 0, 1) * DOOR_SIZE, new Vector3(-1f, -1, 1) * DOOR_SIZE, new Vector3(0f, -1, 1) * DOOR_SIZE, new Vector3(0f, 0, 1) * DOOR_SIZE }); //back
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(1f, 0, 1) * DOOR_SIZE, new Vector3(1f, 1, 1) * DOOR_SIZE, new Vector3(0f, 1, 1) * DOOR_SIZE, new Vector3(0f, 0, 1) * DOOR_SIZE }); //back
            //
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(-1f, 0, 1) * DOOR_SIZE, new Vector3(-1f, -1, 1) * DOOR_SIZE, new Vector3(-1f, -1, 0) * DOOR_SIZE, new Vector3(-1f, 0, 0) * DOOR_SIZE }); //left
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(-1f, 0, -1) * DOOR_SIZE, new Vector3(-1f, 1, -1) * DOOR_SIZE, new Vector3(-1f, 1, 0) * DOOR_SIZE, new Vector3(-1f, 0, 0) * DOOR_SIZE }); //left
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(-1f, 0, -1) * DOOR_SIZE, new Vector3(-1f, -1, -1) * DOOR_SIZE, new Vector3(-1f, -1, 0) * DOOR_SIZE, new Vector3(-1f, 0, 0) * DOOR_SIZE }); //left
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(-1f, 0, 1) * DOOR_SIZE, new Vector3(-1f, 1, 1) * DOOR_SIZE, new Vector3(-1f, 1, 0) * DOOR_SIZE, new Vector3(-1f, 0, 0) * DOOR_SIZE }); //left
            //
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(-1f, 0, -1) * DOOR_SIZE, new Vector3(-1f, -1, -1) * DOOR_SIZE, new Vector3(0f, -1, -1) * DOOR_SIZE, new Vector3(0f, 0, -1) * DOOR_SIZE }); //front
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(1f, 0, -1) * DOOR_SIZE, new Vector3(1f, 1, -1) * DOOR_SIZE, new Vector3(0f, 1, -1) * DOOR_SIZE, new Vector3(0f, 0, -1) * DOOR_SIZE }); //front
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(1f, 0, -1) * DOOR_SIZE, new Vector3(1f, -1, -1) * DOOR_SIZE, new Vector3(0f, -1, -1) * DOOR_SIZE, new Vector3(0f, 0, -1) * DOOR_SIZE }); //front
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(-1f, 0, -1) * DOOR_SIZE, new Vector3(-1f, 1, -1) * DOOR_SIZE, new Vector3(0f, 1, -1) * DOOR_SIZE, new Vector3(0f, 0, -1) * DOOR_SIZE }); //front
            //
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(1f, 0, -1) * DOOR_SIZE, new Vector3(1f, -1, -1) * DOOR_SIZE, new Vector3(1f, -1, 0) * DOOR_SIZE, new Vector3(1f, 0, 0) * DOOR_SIZE }); //right
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(1f, 0, 1) * DOOR_SIZE, new Vector3(1f, 1, 1) * DOOR_SIZE, new Vector3(1f, 1, 0) * DOOR_SIZE, new Vector3(1f, 0, 0) * DOOR_SIZE }); //right
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(1f, 0, 1) * DOOR_SIZE, new Vector3(1f, -1, 1) * DOOR_SIZE, new Vector3(1f, -1, 0) * DOOR_SIZE, new Vector3(1f, 0, 0) * DOOR_SIZE }); //right
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(1f, 0, -1) * DOOR_SIZE, new Vector3(1f, 1, -1) * DOOR_SIZE, new Vector3(1f, 1, 0) * DOOR_SIZE, new Vector3(1f, 0, 0) * DOOR_SIZE }); //right
            //
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(1f, 1, 0) * DOOR_SIZE, new Vector3(1f, 1, 1) * DOOR_SIZE, new Vector3(0f, 1, 1) * DOOR_SIZE, new Vector3(0f, 1, 0) * DOOR_SIZE }); //top
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(-1f, 1, 0) * DOOR_SIZE, new Vector3(-1f, 1, -1) * DOOR_SIZE, new Vector3(0f, 1, -1) * DOOR_SIZE, new Vector3(0f, 1, 0) * DOOR_SIZE }); //top
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(-1f, 1, 0) * DOOR_SIZE, new Vector3(-1f, 1, 1) * DOOR_SIZE, new Vector3(0f, 1, 1) * DOOR_SIZE, new Vector3(0f, 1, 0) * DOOR_SIZE }); //top
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(1f, 1, 0) * DOOR_SIZE, new Vector3(1f, 1, -1) * DOOR_SIZE, new Vector3(0f, 1, -1) * DOOR_SIZE, new Vector3(0f, 1, 0) * DOOR_SIZE }); //top
            //
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(1f, 0, 1) * DOOR_SIZE, new Vector3(1f, -1, 1) * DOOR_SIZE, new Vector3(0f, -1, 1) * DOOR_SIZE, new Vector3(0f, 0, 1) * DOOR_SIZE }); //back
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(-1f, 0, 1) * DOOR_SIZE, new Vector3(-1f, 1, 1) * DOOR_SIZE, new Vector3(0f, 1, 1) * DOOR_SIZE, new Vector3(0f, 0, 1) * DOOR_SIZE }); //back
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(-1f, 0, 1) * DOOR_SIZE, new Vector3(-1f, -1, 1) * DOOR_SIZE, new Vector3(0f, -1, 1) * DOOR_SIZE, new Vector3(0f, 0, 1) * DOOR_SIZE }); //back
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(1f, 0, 1) * DOOR_SIZE, new Vector3(1f, 1, 1) * DOOR_SIZE, new Vector3(0f, 1, 1) * DOOR_SIZE, new Vector3(0f, 0, 1) * DOOR_SIZE }); //back
            //
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(-1f, 0, 1) * DOOR_SIZE, new Vector3(-1f, -1, 1) * DOOR_SIZE, new Vector3(-1f, -1, 0) * DOOR_SIZE, new Vector3(-1f, 0, 0) * DOOR_SIZE }); //left
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(-1f, 0, -1) * DOOR_SIZE, new Vector3(-1f, 1, -1) * DOOR_SIZE, new Vector3(-1f, 1, 0) * DOOR_SIZE, new Vector3(-1f, 0, 0) * DOOR_SIZE }); //left
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(-1f, 0, -1) * DOOR_SIZE, new Vector3(-1f, -1, -1) * DOOR_SIZE, new Vector3(-1f, -1, 0) * DOOR_SIZE, new Vector3(-1f, 0, 0) * DOOR_SIZE }); //left
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(-1f, 0, 1) * DOOR_SIZE, new Vector3(-1f, 1, 1) * DOOR_SIZE, new Vector3(-1f, 1, 0) * DOOR_SIZE, new Vector3(-1f, 0, 0) * DOOR_SIZE }); //left
            //
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(-1f, 0, -1) * DOOR_SIZE, new Vector3(-1f, -1, -1) * DOOR_SIZE, new Vector3(0f, -1, -1) * DOOR_SIZE, new Vector3(0f, 0, -1) * DOOR_SIZE }); //front
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(1f, 0, -1) * DOOR_SIZE, new Vector3(1f, 1, -1) * DOOR_SIZE, new Vector3(0f, 1, -1) * DOOR_SIZE, new Vector3(0f, 0, -1) * DOOR_SIZE }); //front
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(1f, 0, -1) * DOOR_SIZE, new Vector3(1f, -1, -1) * DOOR_SIZE, new Vector3(0f, -1, -1) * DOOR_SIZE, new Vector3(0f, 0, -1) * DOOR_SIZE }); //front
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(-1f, 0, -1) * DOOR_SIZE, new Vector3(-1f, 1, -1) * DOOR_SIZE, new Vector3(0f, 1, -1) * DOOR_SIZE, new Vector3(0f, 0, -1) * DOOR_SIZE }); //front
            //
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(1f, 0, -1) * DOOR_SIZE, new Vector3(1f, -1, -1) * DOOR_SIZE, new Vector3(1f, -1, 0) * DOOR_SIZE, new Vector3(1f, 0, 0) * DOOR_SIZE }); //right
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(1f, 0, 1) * DOOR_SIZE, new Vector3(1f, 1, 1) * DOOR_SIZE, new Vector3(1f, 1, 0) * DOOR_SIZE, new Vector3(1f, 0, 0) * DOOR_SIZE }); //right
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(1f, 0, 1) * DOOR_SIZE, new Vector3(1f, -1, 1) * DOOR_SIZE, new Vector3(1f, -1, 0) * DOOR_SIZE, new Vector3(1f, 0, 0) * DOOR_SIZE }); //right
            lightSourceLeftClosed.Add(new List<Vector3> { new Vector3(1f, 0, -1) * DOOR_SIZE, new Vector3(1f, 1, -1) * DOOR_SIZE, new Vector3(1f, 1, 0) * DOOR_SIZE, new Vector3(1f, 0, 0) * DOOR_SIZE }); //right

            //Now, copy and move the light sources in accordance to the block type
            List<List<Vector3>> lightSourceRightClosed = GetTranslatedLightProbeCopy(lightSourceLeftClosed,
                                                       Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(-90, Vector3.up), Vector3.one));
            // After this line the list has 80 entries: the 40 base ones and their copy rotated -90
            // degrees about Y with no translation. Entries 40-79 are what LightCubeGeometry reads
            // for open doors, with offsets 40 and 60.
            lightSourceLeftClosed.AddRange(lightSourceRightClosed); //these both have to end up in the same mLightProbesSource position     

            // Slots 1-3 are copies of the 80-entry list rotated like mesh orientations 1-3 and
            // translated by one unit on each axis; slot 4 gets the same translation with no
            // rotation.
            mLightProbesSource[1] = GetTranslatedLightProbeCopy(lightSourceLeftClosed,
                                                                    Matrix4x4.TRS(Vector3.one, Quaternion.AngleAxis(-90, Vector3.up), Vector3.one));

            mLightProbesSource[2] = GetTranslatedLightProbeCopy(lightSourceLeftClosed,
                                                                   Matrix4x4.TRS(Vector3.one, Quaternion.AngleAxis(90, Vector3.up), Vector3.one));

            mLightProbesSource[3] = GetTranslatedLightProbeCopy(lightSourceLeftClosed,
                                                                  Matrix4x4.TRS(Vector3.one, Quaternion.AngleAxis(180, Vector3.up), Vector3.one));

            mLightProbesSource[4] = GetTranslatedLightProbeCopy(lightSourceLeftClosed,
                                                                    Matrix4x4.TRS(Vector3.one, Quaternion.identity, Vector3.one));

            //Now, for the light we just need to compute the indexes of the probes for each light source, a simple operation needed to speed up rendering
            List<List<int>>[] lightProbesIndeces = new List<List<int>>[mLightProbesSource.Length];

            // ConvertLightProbes turns each entry's offsets into integer indexes, which
            // LightCubeGeometry adds to a cell's 1D light-array index.
            for (int i = 0; i < mLightProbesSource.Length; ++i)
            {
                lightProbesIndeces[i] = ConvertLightProbes(mLightProbesSource[i]);
            }

            //store the indeces locally
            mLightProbesIndeces = lightProbesIndeces;
        }

        /// <summary>
        /// Places a closed door, choosing a facing from where the click landed and checking one
        /// side for a same-type neighbour. The lower cell goes at posInChunk and the upper cell one
        /// above it. Every chunk index adds 1 per axis, so x + 0 addresses the cell at x - 1 and x
        /// + 2 the cell at x + 1.
        /// </summary>
        public override bool SetToChunk(Chunk targetChunk, int type, Vector3 posInChunk, Vector3 addpos, Vector3 hitpos, Ray pickRay)
        {
            int x = (int)posInChunk.x;
            int y = (int)posInChunk.y;
            int z = (int)posInChunk.z;

            int currBlockType = targetChunk.mChunkCubeArray[Chunk.get1DIndex(x + 1, y + 1, z + 1)] & 1023;

            int metadata = 0;

            // Only marks the chunk as changed; this method does not rebuild it.
            targetChunk.Dirty = true;

            //choose orientation first
            Vector3 offset = (hitpos - addpos);

            // A non-zero y offset means a top or bottom face was hit, which gives no horizontal
            // direction, so the ray's dominant horizontal axis decides instead. For example,
            // direction (0.2, -0.9, -0.6) has |dz| > |dx| and dz < 0, which gives facing 0.
            if (offset.y != 0)
            {
                float dx = pickRay.Direction.x;
                float dz = pickRay.Direction.z;

                if (Math.Abs(dx) > Math.Abs(dz))
                {
                    if (dx > 0)
                    {//ok, direction x positive
                        metadata = 1;
                    }
                    else
                    {//ok, direction x negative
                        metadata = 2;
                    }
                }
                else
                {
                    if (dz > 0)
                    {
                        metadata = 3;
                    }
                    else
                    {
                        metadata = 0;
                    }
                }
            }
            else
            {
                // For a side hit, the sign of the offset picks the facing. The z tests run last,
                // so when both x and z are non-zero the z result wins; e.g. offset (1, 0, -1)
                // gives 0, not 1.
                if (offset.x > 0)
                {
                    metadata = 1;
                }
                if (offset.x < 0)
                {
                    metadata = 2;
                }

                if (offset.z < 0)
                {
                    metadata = 0;
                }
                if (offset.z > 0)
                {
                    metadata = 3;
                }
            }

            bool nextToDoor = false;

            // Each facing checks exactly one neighbour: 0 checks x-1, 3 checks x+1, 2 checks z+1
            // and 1 checks z-1. Only the neighbour's low 10 bits are compared with type.
            if (metadata == 0)
            {
                int leftType = targetChunk.mChunkCubeArray[Chunk.get1DIndex(x + 0, y + 1, z + 1)] & 1023;
                nextToDoor = leftType == type;
            }
            if (metadata == 3)
            {
                int rightType = targetChunk.mChunkCubeArray[Chunk.get1DIndex(x + 2, y + 1, z + 1)] & 1023;
                nextToDoor = rightType == type;
            }
            if (metadata == 2)
            {
                int frontType = targetChunk.mChunkCubeArray[Chunk.get1DIndex(x + 1, y + 1, z + 2)] & 1023;
                nextToDoor = frontType == type;
            }
            if (metadata == 1)
            {
                int rearType = targetChunk.mChunkCubeArray[Chunk.get1DIndex(x + 1, y + 1, z + 0)] & 1023;
                nextToDoor = rearType == type;
            }

            //most significant bit (15) is set when a door of this type stands beside this one
            int neighbourFlag = (nextToDoor) ? 1 : 0;
            //this is for the lower bit
            int lowerMetadata = 0 + (neighbourFlag << 5);
            //this is for the upper bit
            int upperMetadata = 16 + (neighbourFlag << 5);

            // Bit 12 stays clear, so a new door is always closed. For example, facing 3 with a
            // neighbour stores type + (35 << 10) in the lower cell and type + (51 << 10) in the
            // upper one, since 3 + 32 = 35 and 3 + 16 + 32 = 51.
            targetChunk.mChunkCubeArray[Chunk.get1DIndex(x + 1, y + 1, z + 1)] = type + ((metadata + lowerMetadata) << 10);//we add an y height for the door connection going down
            targetChunk.mChunkCubeArray[Chunk.get1DIndex(x + 1, y + 2, z + 1)] = type + ((metadata + upperMetadata) << 10);

            // Returns true in every case.
            return true;
        }

        /// <summary>
        /// Runs the base check first, so the terrain queries happen only when it passes. It then
        /// adds three door rules, each returning false on failure: the cell above must not be
        /// walkable, the cell below must be, and the target cell must not hold terrain type 9.
        /// </summary>
        public override bool IsValidPlacement(Vector3 addCubePosInt, int type, Vector3 hitCubePosInt)
        {
            //default check
            bool defaultSuggestion = base.IsValidPlacement(addCubePosInt, type, hitCubePosInt);
            if (defaultSuggestion == false)
            {
                return false;
            }

            if (Game1.Instance.Terrain.IsWalkable((int)addCubePosInt.x, (int)(addCubePosInt.y + 1), (int)addCubePosInt.z))
            {
                //If we can walk on the cube above, then this is not a valid position
                return false;
            }

            if (!(Game1.Instance.Terrain.IsWalkable((int)addCubePosInt.x, (int)(addCubePosInt.y - 1), (int)addCubePosInt.z)))
            {
                //If we can't walk on the cube below, then this is not valid
                return false;
            }

            //we can't place a door on top of a carpet
            int terrtype = Game1.Instance.Terrain.GetTerrainType((int)(addCubePosInt.x), (int)(addCubePosInt.y), (int)(addCubePosInt.z));

            if (terrtype == 9)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handles a click on an existing door: it toggles the open bit of both halves in place,
        /// rebuilds the chunk and plays a sound. It returns false on every path, both after
        /// toggling and when refusing because the player stands in the door.
        /// </summary>
        internal override bool PreAdd(Vector3 addCubePosInt, int matType, Vector3 hitCubePosInt)
        {
            Vector3 playerPos = Game1.Instance.Player.GetPositionInt();
            Terrain cubeTerrain = Game1.Instance.Terrain;

            // When the player's integer position is the clicked cell, toggling is refused in fly
            // mode, or when either of the two cells above the player holds a non-zero terrain
            // type.
            if ((playerPos - hitCubePosInt).sqrMagnitude == 0)
            {
                if (Game1.Instance.FlyMode) return false;

                if ((cubeTerrain.GetTerrainType((int)(playerPos.x), (int)(playerPos.y + 1), (int)(playerPos.z)) > 0)
                    ||
                    (cubeTerrain.GetTerrainType((int)(playerPos.x), (int)(playerPos.y + 2), (int)(playerPos.z)) > 0))
                {
                    return false;
                }
            }

            // A second check one cell higher: clicking the cell directly above the player's
            // position is always refused.
            playerPos.y++;

            if ((playerPos - hitCubePosInt).sqrMagnitude == 0)
            {
                return false;
            }

            //do the normal routine
            int xi = (int)(hitCubePosInt.x);
            int yi = (int)(hitCubePosInt.y);
            int zi = (int)(hitCubePosInt.z);

            // Floor division for chunk coordinates. C# division truncates toward zero, so a
            // negative coordinate not on a chunk boundary is moved down one chunk. For any
            // ChunkSize above 1, xi = -1 gives 0, then -1 % ChunkSize != 0 makes axc = -1; xi =
            // -ChunkSize gives -1 exactly, with no adjustment.
            int axc = xi / Terrain.ChunkSize;
            int azc = zi / Terrain.ChunkSize;

            if (xi < 0 && (xi % Terrain.ChunkSize) != 0)
            {
                axc--;
            }
            if (zi < 0 && (zi % Terrain.ChunkSize) != 0)
            {
                azc--;
            }

            Vector3 chunkOffset = new Vector3(axc * Terrain.ChunkSize, 0, azc * Terrain.ChunkSize);
            // Chunks are offset only in x and z, so y passes through unchanged.
            Vector3 posInChunk = hitCubePosInt - chunkOffset;

            int cube = Game1.Instance.Terrain.GetCubeAt(hitCubePosInt);

            // Facing, the open bit and the high bits are read from the clicked cell, which may be
            // either half; SetToChunk writes the same facing and neighbour flag into both halves.
            int facing = (cube >> 10 & 3);

            // Bit 12 is the current open state. Bit 14 (highBits & 1) says whether the clicked cell
            // is the upper half. Bit 15 is neighbourFlag.
            bool isOpen = ((cube >> 10 & 4) == 4);
            int highBits = cube >> 14;

            int neighbourFlag = highBits >> 1;
            int upperHalf = highBits & 1;

            Chunk targetChunk = cubeTerrain.GetChunkByPosition(hitCubePosInt);

            //this is for the lower bit
            int lowerMetadata = 0 + (neighbourFlag << 5);
            //this is for the upper bit
            int upperMetadata = 4 + (neighbourFlag << 5);

            // If the upper half was clicked, step down one cell so the two writes below start at
            // the lower half.
            if (upperHalf == 1)
            {
                posInChunk.y--; //due displacement of x+1 y+1 z+1 vs x y z
            }

            // Despite the names, lowerMetadata leaves the open bit clear and upperMetadata sets it
            // (4 << 10 is bit 12). Choosing lowerMetadata when isOpen is true therefore closes the
            // door, and the reverse opens it. For example, a closed, unpaired door with facing 2
            // becomes (2 + 4) << 10 in the lower cell and (2 + 16 + 4) << 10 in the upper one.
            upperHalf = 0;

            //lower
            targetChunk.mChunkCubeArray[Chunk.get1DIndex((int)(posInChunk.x + 1), (int)(posInChunk.y + 1), (int)(posInChunk.z + 1))] =
                (cube & 1023) + ((facing + upperHalf + ((isOpen) ? lowerMetadata : upperMetadata)) << 10);//we add an y height for the door connection going down

            // 16 sets bit 14 once shifted, marking the cell above as the upper half.
            upperHalf = 16;//next is high part of door

            targetChunk.mChunkCubeArray[Chunk.get1DIndex((int)(posInChunk.x + 1), (int)(posInChunk.y + 2), (int)(posInChunk.z + 1))] =
                (cube & 1023) + ((facing + upperHalf + ((isOpen) ? lowerMetadata : upperMetadata)) << 10);//we add an y height for the door connection going down

            //Don't forget to update
            targetChunk.Rebuild(true);

            AudioController.Play("wood1");

            return false;
        }

        /// <summary>
        /// Clears the cell directly above and the one directly below the deleted position when that
        /// cell's low 10 bits equal 64 or 71. Both directions are checked, so the result is the
        /// same whichever of the two cells was deleted.
        /// </summary>
        internal override void PostDelete(Vector3 delCubePosInt)
        {
            //first check if there is a door on top or below
            int x = (int)(delCubePosInt.x);
            int y = (int)(delCubePosInt.y);
            int z = (int)(delCubePosInt.z);

            Terrain terrain = Game1.Instance.Terrain;

            Ray r = new Ray();

            int cubeToTop = terrain.GetCubeAt(x, y + 1, z) & 1023;
            if (cubeToTop == 64 || cubeToTop == 71)
            {
                terrain.SetTerrainType(delCubePosInt + Vector3.up, 0, new Vector3(), r);
            }

            int cubetoBottom = terrain.GetCubeAt(x, y - 1, z) & 1023;
            if (cubetoBottom == 64 || cubetoBottom == 71)
            {
                terrain.SetTerrainType(delCubePosInt + Vector3.down, 0, new Vector3(), r);
            }
        }

        /// <summary>
        /// Appends one door part to the chunk buffers. It decodes the cell, applies the neighbour
        /// remap and takes the open or closed, upper or lower mesh from that orientation's table.
        /// Vertices are translated to (xChunk, y - 1, zChunk), UVs are copied as they are, and
        /// indices are offset by currVertIndex.
        /// </summary>
        public override void CreateCubeGeometry(int xChunk, int y, int zChunk, ref int type, int left, int right, int bottom, int top, int front, int back)
        {
            int facing = (type >> 10 & 3);

            //is this a door that is open ?
            bool isOpen = ((type >> 10 & 4) == 4);
            //in which part of the door are we ?
            int highBits = type >> 14;

            int neighbourFlag = highBits >> 1;
            //swap open flag if coming from north and by that invert the direction of how the door is facing
            if (neighbourFlag == 1)
            {
                // With a same-type neighbour, the leaf is drawn in the other open state with a
                // remapped orientation (0 to 1, 1 to 3, 2 to 0, 3 to 2). For example, a closed
                // door with facing 0 is drawn with the open mesh from orientation 1.
                // LightCubeGeometry and Pick repeat this exact remap, so all three must be changed
                // together.
                isOpen = (!isOpen);

                if (facing == 0)
                {
                    facing = 1;
                }
                else if (facing == 1)
                {
                    facing = 3;
                }
                else if (facing == 2)
                {
                    facing = 0;
                }
                else if (facing == 3)
                {
                    facing = 2;
                }
            }

            // The orientation tables already hold the rotation and the half-unit shift, so only a
            // translation to the cell is applied here.
            Matrix4x4 mm = Matrix4x4.TRS(new Vector3(xChunk, y - 1, zChunk), Quaternion.identity, Vector3.one);

            List<string> objectMeshNames = new List<string>();
            //okay we need to figure out which part of the door we are rendering
            if (isOpen)
            {
                if ((highBits & 1) == 1)
                {//upper part
                    objectMeshNames.Add("door_open_upper");
                }
                else
                {//bottom part
                    objectMeshNames.Add("door_open_lower");
                }
            }
            else
            {
                if ((highBits & 1) == 1)
                {//upper part
                    objectMeshNames.Add("door_closed_upper");
                }
                else
                {//bottom part
                    objectMeshNames.Add("door_closed_lower");
                }
            }

            foreach (string objName in objectMeshNames)
            {
                // facing is 0-3 here, and it selects one of the four rotations built in Init.
                Triple<Vector3[], Vector2[], int[]> objectMesh = mTriangleData[facing][objName];

                Vector3[] vertices = objectMesh.mA;
                Vector2[] texCoords = objectMesh.mB;
                int[] indices = objectMesh.mC;

                // Vertices go in at currVertIndex, so the index loop below must add the same base
                // for the indices to point at this part's vertices.
                for (int i = 0; i < vertices.Length; i++)
                {
                    vertArrayToAdd[currVertIndex + i] = mm.MultiplyPoint3x4(vertices[i]);
                }

                Array.Copy(texCoords, 0, texArrayToAdd, currVertIndex, texCoords.Length);

                for (int i = 0; i < indices.Length; i++)
                {
                    indexTransArrayToAdd[currTransIndex + i] = currVertIndex + indices[i];
                }

                // Advancing both counters lets the next block append after this one;
                // LightCubeGeometry also advances currVertIndex, by one for each colour it writes.
                currVertIndex += vertices.Length;
                currTransIndex += indices.Length;
            }
        }


        /// <summary>
        /// Writes per-vertex colours for one door part. After the same decode and remap as
        /// CreateCubeGeometry, it picks a 20-entry slice of the facing's probe table (0 closed
        /// lower, 20 closed upper, 40 open lower, 60 open upper) and shades each entry by the light
        /// at that entry's probe cells.
        /// </summary>
        public override void LightCubeGeometry(ref UnityEngine.Vector4 baseCol, int type, int index1D)
        {
            int facing = (type >> 10 & 3);
            //is this a door that is open ?
            bool isOpen = ((type >> 10 & 4) == 4);
            //in which part of the door are we ?
            int highBits = type >> 14;

            int neighbourFlag = highBits >> 1;
            //swap open flag if coming from north and by that invert the direction of how the door is facing
            if (neighbourFlag == 1)
            {
                isOpen = (!isOpen);

                if (facing == 0)
                {
                    facing = 1;
                }
                else if (facing == 1)
                {
                    facing = 3;
                }
                else if (facing == 2)
                {
                    facing = 0;
                }
                else if (facing == 3)
                {
                    facing = 2;
                }
            }

            int triVerticesOptOffset = 0;
            if (isOpen)
            {
                if ((highBits & 1) == 1)
                {//upper part
                    triVerticesOptOffset = 60;
                }
                else
                {//bottom part
                    triVerticesOptOffset = 40;
                }
            }
            else
            {
                if ((highBits & 1) == 1)
                {//upper part
                    triVerticesOptOffset = 20;
                }
                else
                {//bottom part
                    triVerticesOptOffset = 0;
                }
            }

            int off = (2 - (highBits & 1)); //layering offset

            float sunLight = BlockBase.LA_Sun_float[index1D + off];
            float mlLight = BlockBase.LA_Lights_float[index1D + off];

            float mcCol = Mathf.Clamp01((sunLight + mlLight));

            UnityEngine.Color finalCol = baseCol * mcCol;

            //other users are nearby and mod enabled to make things darker ?
            float inv = (1 - darkFactor);

            float dCol = 1.0f; //darkness color
            dCol = dCol * darkFactor + inv;

            float finalScale = 1;

            //find lightProbes for this mesh
            List<List<int>> indeces = mLightProbesIndeces[facing];

            //these triangle vertices are all in the same chunk, so they can all be lit in the same way
            for (int i = triVerticesOptOffset; i < triVerticesOptOffset + 20; ++i)
            {
                // Each entry's scale is the product over its probes of clamp01(sun + lights) *
                // darkFactor + (1 - darkFactor). For example, darkFactor 0.5 with probe light 1,
                // 1, 0.5 and 0 gives 1 * 1 * 0.75 * 0.5 = 0.375, and darkFactor 0 always gives 1.
                int off2 = index1D;
                List<int> probeIndeces = indeces[i];

                finalScale = 1;
                for (int j = 0; j < probeIndeces.Count; ++j)
                {
                    off2 = index1D + probeIndeces[j];

                    finalScale *= (Mathf.Clamp01(BlockBase.LA_Sun_float[off2] + BlockBase.LA_Lights_float[off2]) * darkFactor + inv);
                }

                // Exactly 20 colours are written and currVertIndex advances by 20, so this stays
                // aligned with CreateCubeGeometry only while each door part mesh has 20 vertices.
                // Alpha is forced to 1 after scaling.
                vertArrayToLight[currVertIndex] = (baseCol * finalScale);
                vertArrayToLight[currVertIndex].a = 1.0f;

                currVertIndex++;
            }
        }

        /// <summary>
        /// Ray-tests only the triangles of the part mesh chosen by the same decode and remap,
        /// keeping the nearest hit with distance at least 0 and below the current best. The best
        /// starts at maxDistance, so hits at or beyond it are ignored.
        /// </summary>
        public override bool Pick(Ray ray, out Ray rs, float maxDistance, int blockinfo, bool ignoreNonWalkable)
        {
            float distance = maxDistance;
            bool isIntersection = false;

            int facing = (blockinfo >> 10 & 3);
            //is this a door that is open ?
            bool isOpen = ((blockinfo >> 10 & 4) == 4);
            //in which part of the door are we ?
            int highBits = blockinfo >> 14;

            int neighbourFlag = highBits >> 1;
            //swap open flag if coming from north and by that invert the direction of how the door is facing
            if (neighbourFlag == 1)
            {
                isOpen = (!isOpen);

                if (facing == 0)
                {
                    facing = 1;
                }
                else if (facing == 1)
                {
                    facing = 3;
                }
                else if (facing == 2)
                {
                    facing = 0;
                }
                else if (facing == 3)
                {
                    facing = 2;
                }
            }

            List<string> objectMeshNames = new List<string>();

            if (isOpen)
            {
                if ((highBits & 1) == 1)
                {//upper part
                    objectMeshNames.Add("door_open_upper");
                }
                else
                {//bottom part
                    objectMeshNames.Add("door_open_lower");
                }
            }
            else
            {
                if ((highBits & 1) == 1)
                {//upper part
                    objectMeshNames.Add("door_closed_upper");
                }
                else
                {//bottom part
                    objectMeshNames.Add("door_closed_lower");
                }
            }

            foreach (string meshName in objectMeshNames)
            {
                // These triangles sit in the block-local space that Init built for this
                // orientation, including its half-unit shift.
                List<Triangle> objectMesh = mColliders[facing][meshName];

                foreach (Triangle t in objectMesh)
                {
                    float hitDistance = 0;
                    bool isIntsec = RayIntersectTriangle(ref ray, t, ref hitDistance);

                    if (isIntsec && hitDistance >= 0 && hitDistance < distance)
                    {
                        distance = hitDistance;
                        isIntersection = true;
                    }
                }
            }

            // rs keeps the ray's position, with its direction multiplied by the nearest hit
            // distance, or by maxDistance when nothing was hit. With a unit direction, Position +
            // Direction is the hit point.
            rs = ray;
            rs.Direction *= distance;

            return isIntersection;
        }


        /// <summary>
        /// Returns type with its facing swapped (0 with 3, 1 with 2) and re-encodes the block id,
        /// open bit, upper-half bit and neighbour flag unchanged. Bit 13 is not carried over.
        /// </summary>
        public override int MirrorZ(int type)
        {
            int blockType = type & 1023;
            //we need the eval from which direction the block comes from and apply here
            int facing = (type >> 10 & 3);
            //is this a door that is open ?
            bool isOpen = ((type >> 10 & 4) == 4);
            //in which part of the door are we ?
            int highBits = type >> 14;

            int neighbourFlag = highBits >> 1;


            int upperHalf = highBits & 1;

            int mirroredFacing = facing;

            switch (facing)
            {
                case 0:
                    {
                        mirroredFacing = 3;
                    } break;
                case 1:
                    {
                        mirroredFacing = 2;
                    } break;
                case 2:
                    {
                        mirroredFacing = 1;
                    } break;
                case 3:
                    {
                        mirroredFacing = 0;
                    } break;
            }

            // 4 restores bit 12 and neighbourFlag << 5 restores bit 15, once the shift by 10 is
            // applied.
            int lowerMetadata = (isOpen) ? 4 + (neighbourFlag << 5) : 0 + (neighbourFlag << 5);

            // For example, block id b with facing 1, open, upper half and no neighbour is b + (21
            // << 10); mirroring gives facing 2 and b + ((2 + 16 + 4) << 10) = b + (22 << 10).
            type = blockType + ((mirroredFacing + (upperHalf << 4) + lowerMetadata) << 10);

            return type;
        }
    }
}
