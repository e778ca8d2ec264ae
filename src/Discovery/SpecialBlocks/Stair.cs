/*
 * Defines a stair block with five orientation variants, and the five slots match the orientation
 * values 0 to 4 that SetToChunk can store. Init pulls the source meshes out of the model and, for
 * each slot, builds colliders, triangle data and directional lighting under a 0.5 offset and a
 * rotation about Y. It then shifts every variant's texture coordinates by an offset looked up for
 * this material, and builds light-probe groups for slot 0 plus rotated copies for the other slots.
 * SetToChunk picks an orientation from the placement geometry and packs it above the low 10 bits
 * of the cell value. MirrorZ reads that packed value back and swaps orientations 0 and 4.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SollaRio;
using SollaRio.Container;

namespace Discovery.SpecialBlocks
{
	public class Stair : MeshBlock
	{

		public Stair (int materialID, Transform model, Transform iconMesh) :
			base(materialID, model, iconMesh)
		{
		}
		public override void Init()
		{
			// Each array has five slots, one per orientation value that SetToChunk can pack into a
			// cell.
			mColliders = new Dictionary<string, List<Triangle>>[5];
			mTriangleData = new Dictionary<string, Triple<Vector3[], Vector2[], int[]>>[5];
			mLightData = new Dictionary<string, List<Color>>[5];
			// The same light direction and ambient level go to every UpdateDirectionalLight call,
			// so all five variants are lit alike.
			Vector3 lightdir = new Vector3 (0.1f, 0.8f, 0.3f).normalized;
			float ambientLight = 0.4f;
			
			// extract all meshes from given transform and remove the transform parent
			// results will be placed in mSourceMeshes
			this.ExtractMeshesFromTransform (this.mModel, ref this.mSourceMeshes);
			
			// get unity matrix of transformation
			Matrix4x4 trans = Matrix4x4.TRS (Vector3.one * 0.5f, Quaternion.identity, Vector3.one);
			// deep copy meshes and apply transformation:
			this.mColliders [0] = CreateColliders (mSourceMeshes, trans);
			// UpdateDirectionalLight on the next line reads mTriangleData for the same slot, so
			// the triangle data for a slot must be built before its lighting.
			this.mTriangleData [0] = MeshBlock.PreTransformGeometry (this.mSourceMeshes, trans);
			this.mLightData [0] = MeshBlock.UpdateDirectionalLight (mTriangleData [0], lightdir, ambientLight);
			
			// Slot 1 is rotated 90 degrees about Y; SetToChunk stores 1 for the "left" cases.
			trans = Matrix4x4.TRS (Vector3.one * 0.5f, Quaternion.AngleAxis (90, Vector3.up), Vector3.one);
			this.mColliders [1] = CreateColliders (this.mSourceMeshes, trans);
			this.mTriangleData [1] = MeshBlock.PreTransformGeometry (this.mSourceMeshes, trans);
			this.mLightData [1] = MeshBlock.UpdateDirectionalLight (mTriangleData [1], lightdir, ambientLight);
			
			// Slot 2 is rotated -90 degrees about Y; SetToChunk stores 2 for the "right" cases.
			trans = Matrix4x4.TRS (Vector3.one * 0.5f, Quaternion.AngleAxis (-90, Vector3.up), Vector3.one);
			this.mColliders [2] = CreateColliders (this.mSourceMeshes, trans);
			this.mTriangleData [2] = MeshBlock.PreTransformGeometry (this.mSourceMeshes, trans);
			this.mLightData [2] = MeshBlock.UpdateDirectionalLight (mTriangleData [2], lightdir, ambientLight);
			
			// Slot 3 is built with the identity rotation and the same 0.5 offset as slot 0, so its
			// geometry and lighting match slot 0.
			this.mColliders [3] = CreateColliders (this.mSourceMeshes, Matrix4x4.TRS (Vector3.one * 0.5f, Quaternion.identity, Vector3.one));
			this.mTriangleData [3] = MeshBlock.PreTransformGeometry (this.mSourceMeshes, Matrix4x4.TRS (Vector3.one * 0.5f, Quaternion.identity, Vector3.one));
			this.mLightData [3] = MeshBlock.UpdateDirectionalLight (mTriangleData [3], lightdir, ambientLight);
			
			// Slot 4 is rotated 180 degrees about Y, and MirrorZ swaps it with slot 0.
			trans = Matrix4x4.TRS (Vector3.one * 0.5f, Quaternion.AngleAxis (180, Vector3.up), Vector3.one);
			this.mColliders [4] = CreateColliders (this.mSourceMeshes, trans);
			this.mTriangleData [4] = MeshBlock.PreTransformGeometry (this.mSourceMeshes, trans);
			this.mLightData [4] = MeshBlock.UpdateDirectionalLight (mTriangleData [4], lightdir, ambientLight);
			
			float tUnused = 0;
			float tu = 0, tv = 0;
			// Only the fifth and sixth of the twelve outputs are kept; every other output is
			// written into tUnused, which each later argument overwrites.
			BlockBase.mBlockTypeDefinitions.GetTexCoordsForBlockType (this.mMaterialID, out tUnused, out tUnused, out tUnused, out tUnused, out tu, out tv, out tUnused, out tUnused, out tUnused, out tUnused, out tUnused, out tUnused);
            // The two looked-up values are scaled by the BlockBase factors before use as a UV
            // offset, so tu = 3 with mDTX = 0.0625 would give 0.1875.
            tu *= BlockBase.mDTX;
            tv *= BlockBase.mDTY;
			
			Vector2 textureOffset = new Vector2 (tu, tv);
			// remap texture coordinates for deep copies
			foreach (Dictionary<string, Triple<Vector3[], Vector2[], int[]>> arr in mTriangleData) {
				// Every triangle entry in all five slots gets the same offset on its UV array
				// (mB). Any return value is ignored, so the call has to change the array it is
				// given.
				foreach (Triple<Vector3[], Vector2[], int[]> triangleData in arr.Values) {
					MeshBlock.ChangeTextureCoordinates (triangleData.mB, textureOffset);
				}
			}
			
			// add light probe locations
			float refinement = 1.0f;
			// Only slot 0 is filled by hand below; slots 1 to 4 are derived from it afterwards.
			this.mLightProbesSource = new List<List<Vector3>>[5];
			// Each inner list is one group of probe offsets whose components lie in -1..1. Groups
			// are kept by list position, so removing or reordering a group, even an empty one,
			// shifts every later index.
			List<List<Vector3>> prob = new List<List<Vector3>> ();
			this.mLightProbesSource [0] = prob;
			// The first four groups each hold three points, all with z = -1.
			prob.Add (new List<Vector3> (new Vector3[]{ new Vector3 (1, 0, -1) * refinement, new Vector3 (1, -1, -1) * refinement, new Vector3 (0, -1, -1) * refinement }));
			prob.Add (new List<Vector3> (new Vector3[]{ new Vector3 (-1, 0, -1) * refinement, new Vector3 (-1, 1, -1) * refinement, new Vector3 (0, 1, -1) * refinement }));
			prob.Add (new List<Vector3> (new Vector3[]{ new Vector3 (1, 0, -1) * refinement, new Vector3 (1, 1, -1) * refinement, new Vector3 (0, 1, -1) * refinement }));
			prob.Add (new List<Vector3> (new Vector3[]{ new Vector3 (-1, 0, -1) * refinement, new Vector3 (-1, -1, -1) * refinement, new Vector3 (0, -1, -1) * refinement }));
			// These four groups each hold four points, all with y = -1.
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (-1, -1, 0) * refinement, 
				new Vector3 (-1, -1, 1) * refinement, 
				new Vector3 (0, -1, 1) * refinement,
				new Vector3 (0, -1, 0) * refinement
			}));
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (1, -1, 0) * refinement, 
				new Vector3 (1, -1, -1) * refinement, 
				new Vector3 (0, -1, -1) * refinement,
				new Vector3 (0, -1, 0) * refinement
			}));
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (1, -1, 0) * refinement, 
				new Vector3 (1, -1, 1) * refinement, 
				new Vector3 (0, -1, 1) * refinement,
				new Vector3 (0, -1, 0) * refinement
			}));
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (-1, -1, 0) * refinement, 
				new Vector3 (-1, -1, -1) * refinement, 
				new Vector3 (0, -1, -1) * refinement,
				new Vector3 (0, -1, 0) * refinement
			}));
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (1, 1, 0) * refinement, 
				new Vector3 (1, 1, -1) * refinement, 
				new Vector3 (1, 0, -1) * refinement
			}));
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (1, 1, 0) * refinement,
			}));
			// This empty group holds its position in the sequence.
			prob.Add (new List<Vector3> ());
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (1, 0, -1) * refinement, 
				new Vector3 (1, -1, -1) * refinement, 
				new Vector3 (1, -1, 0) * refinement
			}));
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (1, 0, 1) * refinement
			}));
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (1, -1, 0) * refinement,
				new Vector3 (1, -1, 1) * refinement,
				new Vector3 (1, 0, 1) * refinement
			}));
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (-1, 1, 0) * refinement
			}));
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (-1, 1, 0) * refinement,
				new Vector3 (-1, 1, -1) * refinement, 
				new Vector3 (-1, 0, -1) * refinement
			}));
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (-1, 0, -1) * refinement, 
				new Vector3 (-1, -1, -1) * refinement, 
				new Vector3 (-1, -1, 0) * refinement
			}));
			// A second empty group that also holds its position.
			prob.Add (new List<Vector3> ());
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (-1, -1, 0) * refinement,
				new Vector3 (-1, -1, 1) * refinement,
				new Vector3 (-1, 0, 1) * refinement
			}));
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (-1, 0, 1) * refinement
			}));
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (0, 1, -1) * refinement, 
				new Vector3 (-1, 1, -1) * refinement, 
				new Vector3 (-1, 1, 0) * refinement
			}));
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (1, 1, 0) * refinement
			}));
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (0, 1, -1) * refinement, 
				new Vector3 (1, 1, -1) * refinement, 
				new Vector3 (1, 1, 0) * refinement
			}));
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (-1, 1, 0) * refinement
			}));
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (-1, 1, 0) * refinement
			}));
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (1, 0, 0) * refinement
			}));
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (1, 1, 0) * refinement
			}));
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (-1, 0, 0) * refinement
			}));
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (-1, 0, 0) * refinement
			}));
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (1, 0, 1) * refinement,
			}));
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (1, 0, 0) * refinement
			}));
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (-1, 0, 1) * refinement,
			}));
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (-1, 0, 1) * refinement,
			}));
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (1, 0, 1) * refinement,
				new Vector3 (1, -1, 1) * refinement, 
				new Vector3 (0, -1, 1) * refinement
			}));
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (1, 0, 1) * refinement
			}));
			prob.Add (new List<Vector3> (new Vector3[]{
				new Vector3 (-1, 0, 1) * refinement,
				new Vector3 (-1, -1, 1) * refinement, 
				new Vector3 (0, -1, 1) * refinement
			}));
            #region pre-transform light probes
            // Slots 1, 2 and 4 reuse the mesh rotations of 90, -90 and 180 degrees about Y, but
            // the probe copies are translated by Vector3.one rather than the 0.5 offset used for
            // the mesh.
            this.mLightProbesSource[1] = MeshBlock.GetTranslatedLightProbeCopy(this.mLightProbesSource[0], Matrix4x4.TRS(Vector3.one, Quaternion.AngleAxis(90, Vector3.up), Vector3.one));
            this.mLightProbesSource[2] = MeshBlock.GetTranslatedLightProbeCopy(this.mLightProbesSource[0], Matrix4x4.TRS(Vector3.one, Quaternion.AngleAxis(-90, Vector3.up), Vector3.one));
            // Slot 3 keeps the identity rotation, matching slot 0's orientation, but is still
            // passed through the translated copy.
            this.mLightProbesSource[3] = MeshBlock.GetTranslatedLightProbeCopy(this.mLightProbesSource[0], Matrix4x4.TRS(Vector3.one, Quaternion.identity, Vector3.one));
            this.mLightProbesSource[4] = MeshBlock.GetTranslatedLightProbeCopy(this.mLightProbesSource[0], Matrix4x4.TRS(Vector3.one, Quaternion.AngleAxis(180, Vector3.up), Vector3.one));
            this.mLightProbesIndeces = new List<List<int>>[5];
            // The loop covers all five slots, so every slot must already be filled above; a null
            // slot would reach ConvertLightProbes.
            for (int i = 0; i < this.mLightProbesSource.Length;i++) this.mLightProbesIndeces[i] = ConvertLightProbes(this.mLightProbesSource[i]);
			#endregion
		}

		/// <summary>
		/// You can execute custom functions if a block was placed by a player.
		/// This is called when the player placed the block, not when the chunk is rebuilded.
		/// </summary>
		/// <param name="targetChunk">Target chunk.</param>
		/// <param name="type">Type.</param>
		/// <param name="posInChunk">Position in chunk.</param>
		/// <param name="addpos">Addpos.</param>
		/// <param name="hitpos">Hitpos.</param>
		/// <param name="pickRay">Pick ray.</param>
		public override bool SetToChunk(Chunk targetChunk, int type, Vector3 posInChunk, Vector3 addpos, Vector3 hitpos, Microsoft.Xna.Framework.Ray pickRay)
		{
			// The float position is truncated to integer cell coordinates.
			int x = (int)posInChunk.x;
			int y = (int)posInChunk.y;
			int z = (int)posInChunk.z;
			// The cube-array index is offset by one on each axis from posInChunk, and the low 10
			// bits hold the block type without orientation.
			int currentType = targetChunk.mChunkCubeArray[Chunk.get1DIndex(x + 1, y + 1, z + 1)] & 0x3FF;
			// trigger rebuild
			targetChunk.Dirty = true;
			// remove previous rotations and append the new
			int appendix = 0;
			// look change the orientation of the stair if you placed it on any vertical block
			Vector3 dif = hitpos - addpos;
			// if are different in y direction
			if (dif.y != 0)
			{
				// A y difference means the stair was placed against a top or bottom face. In that
				// case the horizontal pick-ray component with the larger magnitude decides the
				// orientation; for example, direction (-0.6, -0.5, 0.3) has |x| > |z| and x < 0,
				// which gives 1.
				float dragX = pickRay.Direction.x;
				float dragZ = pickRay.Direction.z;
				// if X > Z
				if (Math.Abs(dragX) > Math.Abs(dragZ))
				{
					if(dragX < 0)
					{
						// dragged to left
						appendix = 1;
					}
					else
					{
						// dragged to right
						appendix = 2;
					}
				}
				else
				{
					// If |x| equals |z|, the z branch is taken, and a z of exactly zero gives 0.
					if(dragZ <= 0)
					{
						// dragged toward camera (XZ reversed)
						appendix = 0;
					}
					else
					{
						// dragged backward camera (XZ reversed)
						appendix = 4;
					}
				}
			}
			else
			{
				// The four checks run in order and later ones override earlier ones, so dif (1, 0,
				// -1) ends at 3. If both x and z are zero, the orientation stays 0.
				if (dif.x < 0)
				{
					// set left
					appendix = 1;
				}
				
				if (dif.x > 0)
				{
					// set right
					appendix = 2;
				}
				
				if (dif.z < 0)
				{
					// set front (camera)
					appendix = 3;
				}
				
				if (dif.z > 0)
				{
					// set back
					appendix = 4;
				}
			}
			// The orientation moves above the low 10 bits, so 2 becomes 2048, and the stored value
			// is type + 2048.
			appendix <<= 10;
			// set type to target chunk
			targetChunk.mChunkCubeArray[Chunk.get1DIndex(x + 1, y + 1, z + 1)] = type + appendix;
			
			// Placement is always reported as handled.
			return true;
		}
		
		public override int MirrorZ (int type)
		{
			// The cell value is split into base type and orientation. For example, 4096 + 5 gives
			// base 5 with orientation 4, which mirrors to 0 and returns 5; 2048 + 5 (orientation
			// 2) comes back unchanged.
			int basetype = type & 0x3FF;
			int appendix = type >> 10;
			int mirrorappendix = appendix;
			// Only orientations 0 and 4 are swapped, while 1, 2, 3 and any other value pass
			// through unchanged.
			switch (appendix)
			{
				case 0:
					mirrorappendix = 4;
					break;
				case 4:
					mirrorappendix = 0;
					break;
				default:
					break;
			}
			type = basetype + (mirrorappendix << 10);
			return type;
		}
	}
}
