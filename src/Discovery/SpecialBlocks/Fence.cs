/*
 * Builds the geometry, lighting and ray-pick data for one fence block out of named mesh parts: a
 * "center" post plus a plank toward each of the four sides. CreateCubeGeometry decides which
 * planks to show from the neighbouring block values and packs that 4-bit choice into the block
 * value above its low ten bits. LightCubeGeometry and Pick read those bits back with type >> 10,
 * so they expect a value carrying the mask written there. Geometry and lighting both append
 * through the shared currVertIndex counter, so both must walk the same parts in the same order to
 * keep vertex colours aligned with vertices.
 */
using System;
using System.Collections.Generic;

using Discovery;
using SollaRio;
using SollaRio.Container;

using Ionic.Zip;

using UnityEngine;

namespace Discovery.SpecialBlocks
{
    public class Fence : MeshBlock
    {
        /// <summary>
        /// Sets the fence's alpha value to 0.5; the mesh model and icon are handed to the base
        /// class.
        /// </summary>
        public Fence(int materialID, Transform model, Transform iconMesh) : base(materialID, model, iconMesh)
        {
            mAlphaValue = 0.5f;
        }

        public override void CreateCubeGeometry(int xChunk, int y, int zChunk, ref int type,int left,int right, int bottom, int top, int front, int back)
        {
            // Bit layout of the mask: front = 1, right = 2, back = 4, left = 8. A plank is added
            // toward a neighbour that is not transparent or whose low ten bits equal 85; for
            // example, an opaque front and an opaque left give mask 9.
            int plankMask = 0;
            if (!mBlockTypeDefinitions.HasBlockTypeTransparancy(front) || (front & 1023) == 85) plankMask |= 1;
            if (!mBlockTypeDefinitions.HasBlockTypeTransparancy(left) || (left & 1023)  == 85) plankMask |= 8;
            if (!mBlockTypeDefinitions.HasBlockTypeTransparancy(back) || (back & 1023)  == 85) plankMask |= 4;
            if (!mBlockTypeDefinitions.HasBlockTypeTransparancy(right) || (right & 1023)  == 85) plankMask |= 2;
            // Keeps only the low ten bits of the incoming value and stores the mask above them,
            // discarding any higher bits it had; for example, type 1500 with mask 9 becomes (1500
            // & 1023) + 9 * 1024 = 476 + 9216 = 9692.
            type = (type & 1023) + (plankMask << 10);


            // Moves the model-space parts to the block cell with no rotation or scale; the
            // vertical placement uses y - 1.
            Matrix4x4 transformation = Matrix4x4.TRS(new Vector3(xChunk, y-1, zChunk), Quaternion.identity, Vector3.one);

            // The center post is always drawn; a plank part is added only where its mask bit is
            // set.
            List<string> partsToRender = new List<string>();
            partsToRender.Add("center");
            if ((plankMask & 1) == 1)
            {
                partsToRender.Add("plank_front");
            }
            if ((plankMask & 2) == 2)
            {
                partsToRender.Add("plank_right");
            }
            if ((plankMask & 4) == 4)
            {
                partsToRender.Add("plank_back");
            }
            if ((plankMask & 8) == 8)
            {
                partsToRender.Add("plank_left");
            }
            Triple<Vector3[], Vector2[], int[]> currTriple;

            Vector3[] verts;
            Vector2[] uvs;
            int[] tris;

            foreach (string part in partsToRender)
            {
                // Always takes the near LOD mesh for each part.
                currTriple = mTriangleData[(int)LOD.near][part];
                verts = currTriple.mA;
                uvs = currTriple.mB;
                tris = currTriple.mC;

                for (int i = 0; i < verts.Length; i++)
                {
                    // Appends at currVertIndex, so the output arrays must already have room for
                    // every part's vertices.
                    vertArrayToAdd[currVertIndex + i] = transformation.MultiplyPoint3x4(verts[i]);
                }
                Array.Copy(uvs, 0, texArrayToAdd, currVertIndex, uvs.Length);
                for (int i = 0; i < tris.Length; i++)
                {
                    // Indices are shifted by currVertIndex so they point at the vertices just
                    // appended rather than at the part's own zero-based list.
                    indexArrayToAdd[currIndex + i] = currVertIndex + tris[i];
                }
                // Moving both counters past this part lets the next part, and the next block,
                // append after it.
                currVertIndex += verts.Length;
                currIndex += tris.Length;
            }
        }

        public override void LightCubeGeometry(ref Vector4 baseCol, int type, int index1D)
        {
            float lightScale = 0.5f;
            // Sunlight is the larger of the entry at index1D + 1 and this cell's value plus half
            // of each of its four horizontal neighbours, clamped to 0..1; for example, own 0.2 and
            // neighbours 0.4 each give 0.2 + 0.5 * 1.6 = 1.0.
            float val = Mathf.Clamp01(Mathf.Max(LA_Sun_float[index1D + 1], LA_Sun_float[index1D] + lightScale * LA_Sun_float[index1D + Chunk.xoffset] + lightScale * LA_Sun_float[index1D - Chunk.xoffset] + lightScale * LA_Sun_float[index1D + Chunk.zoffset] + lightScale * LA_Sun_float[index1D - Chunk.zoffset]));
            float lightVal = LA_Lights_float[index1D];
            // Point light is added on top, and the total is clamped so the colour is never
            // brightened beyond baseCol.
            float maxLight = Mathf.Clamp01(val + lightVal);
            Color col = baseCol * maxLight;
            // Rebuilds the same part list as CreateCubeGeometry so exactly one colour is written
            // per vertex emitted there.
            int plankMask = type>>10;

            List<string> partsToRender = new List<string>();
            partsToRender.Add("center");
            if ((plankMask & 1) == 1)
            {
                partsToRender.Add("plank_front");
            }
            if ((plankMask & 2) == 2)
            {
                partsToRender.Add("plank_right");
            }
            if ((plankMask & 4) == 4)
            {
                partsToRender.Add("plank_back");
            }
            if ((plankMask & 8) == 8)
            {
                partsToRender.Add("plank_left");
            }
            Triple<Vector3[], Vector2[], int[]> currTriple;
            Vector3[] verts;

            foreach (string part in partsToRender)
            {
                currTriple = mTriangleData[(int)LOD.near][part];
                verts = currTriple.mA;

                // Every vertex of every part gets the same colour.
                for (int i = 0; i < verts.Length; i++)
                {
                    vertArrayToLight[currVertIndex] = col;
                    currVertIndex++;
                }
            }
        }

        public override bool Pick(Microsoft.Xna.Framework.Ray ray, out Microsoft.Xna.Framework.Ray rs, float maxDistance, int blockinfo, bool ignoreNonWalkable)
        {
            // Starts at maxDistance so only hits that are non-negative and strictly closer replace
            // it, leaving the nearest one.
            float distance = maxDistance;

            bool hitSomething = false;
            int plankMask = blockinfo >> 10;

            List<string> partsToRender = new List<string>();
            partsToRender.Add("center");
            if ((plankMask & 1) == 1)
            {
                partsToRender.Add("plank_front");
            }
            if ((plankMask & 2) == 2)
            {
                partsToRender.Add("plank_right");
            }
            if ((plankMask & 4) == 4)
            {
                partsToRender.Add("plank_back");
            }
            if ((plankMask & 8) == 8)
            {
                partsToRender.Add("plank_left");
            }
            Triangle tri;
            List<Triangle> tris;

            float hitDist;
            bool res;
            foreach (string part in partsToRender)
            {
                // Tests the near LOD collision triangles of the same parts that are drawn, so
                // hidden planks cannot be hit.
                tris = mColliders[(int)LOD.near][part];
                for (int i = 0; i < tris.Count; i++)
                {
                    hitDist = 0;
                    tri = tris[i];
                    res = RayIntersectTriangle(ref ray, tri, ref hitDist);
                    if (res)
                    {
                        if (hitDist >= 0 && hitDist < distance)
                        {
                            distance = hitDist;
                            hitSomething = true;
                        }
                    }
                }
            }
            rs = ray;
            // Direction becomes the original direction scaled by the nearest hit distance, or by
            // maxDistance when nothing was hit.
            rs.Direction = ray.Direction * distance;

            return hitSomething;
        }

        /// <summary>
        /// Returns the value unchanged, plank bits included.
        /// </summary>
        public override int MirrorZ(int type)
        {
            
            return type;
        }

    }
}
