/*
 * Builds a slope block that can face one of five orientations and places it into chunks. Init
 * precomputes colliders, transformed triangles, directional lighting and light-probe offsets for
 * each orientation index from 0 to 4, rotating the same source meshes about the Y axis. SetToChunk
 * chooses an index from the placement geometry and stores it above the low 10 bits of the cube
 * value. MirrorZ swaps indices 0 and 4 in such a packed value. The arrays filled by Init are
 * indexed by the same number SetToChunk stores.
 */
using System.Collections.Generic;
using SollaRio;
using SollaRio.Container;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Matrix4x4 = UnityEngine.Matrix4x4;
using Ray = Microsoft.Xna.Framework.Ray;
using System;

namespace Discovery.SpecialBlocks
{
	public class Slope : MeshBlock
	{
		public Slope(int materialID, Transform model, Transform iconMesh) : base(materialID, model, iconMesh)
		{
		}
		public override void Init()
		{
			// Five slots, one for each rotation index that SetToChunk can store (0 to 4).
			mColliders = new Dictionary<string, List<Triangle>>[5];
			mTriangleData = new Dictionary<string, Triple<Vector3[], Vector2[], int[]>>[5];
			mLightData = new Dictionary<string, List<Color>>[5];

			//setup the directional light
			Vector3 normalizedBlockLightDirection = (new Vector3(0.1f, 0.8f, 0.3f)).normalized;
			float ambientLightLevel = 0.4f;

			ExtractMeshesFromTransform(mModel, ref mSourceMeshes);

			//nothing at 0
			Matrix4x4 matrixAtZero = Matrix4x4.TRS(Vector3.one * 0.5f, Quaternion.identity, Vector3.one);
			// TRS applies the rotation before the half-unit translation, so the meshes turn about
			// their own origin and then shift by (0.5, 0.5, 0.5).
			mColliders[0] = CreateColliders(mSourceMeshes, matrixAtZero);
			mTriangleData[0] = PreTransformGeometry(mSourceMeshes, matrixAtZero);
			mLightData[0] = UpdateDirectionalLight(mTriangleData[0], normalizedBlockLightDirection, ambientLightLevel);

			//90 up at 1
			Matrix4x4 matrixAt90 = Matrix4x4.TRS(Vector3.one * 0.5f, Quaternion.AngleAxis(90, Vector3.up), Vector3.one);
			mColliders[1] = CreateColliders(mSourceMeshes, matrixAt90);
			mTriangleData[1] = PreTransformGeometry(mSourceMeshes, matrixAt90);
			mLightData[1] = UpdateDirectionalLight(mTriangleData[1], normalizedBlockLightDirection, ambientLightLevel);

			//-90 up at 2
			Matrix4x4 matrixAtMinus90 = Matrix4x4.TRS(Vector3.one * 0.5f, Quaternion.AngleAxis(-90, Vector3.up), Vector3.one);
			mColliders[2] = CreateColliders(mSourceMeshes, matrixAtMinus90);
			mTriangleData[2] = PreTransformGeometry(mSourceMeshes, matrixAtMinus90);
			mLightData[2] = UpdateDirectionalLight(mTriangleData[2], normalizedBlockLightDirection, ambientLightLevel);

			//nothing at 3
			mColliders[3] = CreateColliders(mSourceMeshes, matrixAtZero);
			mTriangleData[3] = PreTransformGeometry(mSourceMeshes, matrixAtZero);
			mLightData[3] = UpdateDirectionalLight(mTriangleData[3], normalizedBlockLightDirection, ambientLightLevel);

			// Index 4 is a half turn. MirrorZ swaps it with index 0.
			Matrix4x4 matrixAt180 = Matrix4x4.TRS(Vector3.one * 0.5f, Quaternion.AngleAxis(180f, Vector3.up), Vector3.one);
			mColliders[4] = CreateColliders(mSourceMeshes, matrixAt180);
			mTriangleData[4] = PreTransformGeometry(mSourceMeshes, matrixAt180);
			mLightData[4] = UpdateDirectionalLight(mTriangleData[4], normalizedBlockLightDirection, ambientLightLevel);

			// Only cx1 and cy1 are kept. Every other out value is discarded into dummy.
			float dummy, cx1, cy1;
			BlockBase.mBlockTypeDefinitions.GetTexCoordsForBlockType(mMaterialID, out dummy, out dummy, out dummy, out dummy, out cx1, out cy1, out dummy, out dummy, out dummy, out dummy, out dummy, out dummy);
			// Scaling by mDTX and mDTY turns the returned coordinates into a UV offset.
			Vector2 uvOffset = new Vector2(cx1 * BlockBase.mDTX, cy1 * BlockBase.mDTY);

			// This runs after all five orientations exist, so the UV array (mB) of every mesh in
			// each orientation receives the same offset.
			foreach (Dictionary<string, Triple<Vector3[], Vector2[], int[]>> data in mTriangleData)
				foreach (Triple<Vector3[], Vector2[], int[]> t in data.Values)
					ChangeTextureCoordinates(t.mB, uvOffset);

			//Lightprobes
			float dist = 1f;
			mLightProbesSource = new List<List<Vector3>>[5];
			// These are the probe offset groups for orientation 0. Every vector is scaled by dist,
			// which is 1 here.
			List<List<Vector3>> t0 = new List<List<Vector3>>
			{
				// Sides
				new List<Vector3>{new Vector3(1, 0, -1)*dist, new Vector3(1, -1, -1)*dist, new Vector3(0, -1, -1)*dist}, // px
				new List<Vector3>{new Vector3(-1, 0, -1)*dist, new Vector3(-1, 1, -1)*dist, new Vector3(0, 1, -1)*dist}, // nx
				new List<Vector3>{new Vector3(1, 0, -1)*dist, new Vector3(1, 1, -1)*dist, new Vector3(0, 1, -1)*dist}, // py
				new List<Vector3>{new Vector3(-1, 0, -1)*dist, new Vector3(-1, -1, -1)*dist, new Vector3(0, -1, -1)*dist}, // ny
				// Edge 13
				new List<Vector3>{new Vector3(-1, -1, 0)*dist, new Vector3(-1, -1, 1)*dist, new Vector3(0, -1, 1)*dist, new Vector3(0, -1, 0)*dist},
				// Edge 15
				new List<Vector3>{new Vector3(1, -1, 0)*dist, new Vector3(1, -1, -1)*dist, new Vector3(0, -1, -1)*dist, new Vector3(0, -1, 0)*dist},
				// Edge 17
				new List<Vector3>{new Vector3(1, -1, 0)*dist, new Vector3(1, -1, 1)*dist, new Vector3(0, -1, 1)*dist, new Vector3(0, -1, 0)*dist},
				// Edge 19
				new List<Vector3>{new Vector3(-1, -1, 0)*dist, new Vector3(-1, -1, -1)*dist, new Vector3(0, -1, -1)*dist, new Vector3(0, -1, 0)*dist},
				// Edge 21
				new List<Vector3>{new Vector3(1, -1, 0)*dist, new Vector3(1, -1, -1)*dist, new Vector3(1, 0, -1)*dist},
				new List<Vector3>{new Vector3(1, 0, -1)*dist, new Vector3(1, 1, -1)*dist, new Vector3(1, 1, 0)*dist},
				new List<Vector3>{new Vector3(1, -1, 0)*dist, new Vector3(1, -1, 1)*dist, new Vector3(1, 0, 1)*dist},
				new List<Vector3>{new Vector3(-1, 0, -1)*dist, new Vector3(-1, 1, -1)*dist, new Vector3(-1, 1, 0)*dist},
				new List<Vector3>{new Vector3(-1, -1, 0)*dist, new Vector3(-1, -1, -1)*dist, new Vector3(-1, 0, -1)*dist},
				new List<Vector3>{new Vector3(-1, -1, 0)*dist, new Vector3(-1, -1, 1)*dist, new Vector3(-1, 0, 1)*dist},
				// Slope trianges
				new List<Vector3>{new Vector3(0, 1, 0)*dist},
				new List<Vector3>{new Vector3(0, 0, 1)*dist},
				new List<Vector3>{new Vector3(0, 1, 0)*dist},
				new List<Vector3>{new Vector3(0, 0, 1)*dist}
			};



			mLightProbesSource[0] = t0;
			// These copies translate by Vector3.one, not the half unit used for the geometry.
			// Index 3 uses the identity rotation, like the geometry for index 3.
			mLightProbesSource[1] = GetTranslatedLightProbeCopy(t0, Matrix4x4.TRS(Vector3.one, Quaternion.AngleAxis(90, Vector3.up), Vector3.one));
			mLightProbesSource[2] = GetTranslatedLightProbeCopy(t0, Matrix4x4.TRS(Vector3.one, Quaternion.AngleAxis(-90, Vector3.up), Vector3.one));
			mLightProbesSource[3] = GetTranslatedLightProbeCopy(t0, Matrix4x4.TRS(Vector3.one, Quaternion.identity, Vector3.one));
			mLightProbesSource[4] = GetTranslatedLightProbeCopy(t0, Matrix4x4.TRS(Vector3.one, Quaternion.AngleAxis(180, Vector3.up), Vector3.one));


			//Precalculate offset-list
			mLightProbesIndeces = new List<List<int>>[5];
			// Builds one index list per orientation from that orientation's probe offsets.
			for (int i = 0; i < mLightProbesSource.Length; i++)
				mLightProbesIndeces[i] = ConvertLightProbes(mLightProbesSource[i]);
		}
		#region set and mirror
		public override bool SetToChunk(Chunk targetChunk, int type, Vector3 posInChunk, Vector3 addpos, Vector3 hitpos, Ray pickRay)
		{
			int x = (int) posInChunk.x;
			int y = (int) posInChunk.y;
			int z = (int) posInChunk.z;


			int cubeValue = (targetChunk.mChunkCubeArray[Chunk.get1DIndex(x + 1, y + 1, z + 1)] & 1023);

			//lightprobe dirty
			targetChunk.Dirty = true;
			int rotValue = 0;
			var dirDelta = (hitpos - addpos);
			// A nonzero y delta means the block is added above or below the hit block. The
			// orientation then follows the dominant horizontal axis of the pick ray. For example,
			// direction (-0.7, -0.5, 0.2) has |dx| > |dz| and dx < 0, which gives 1.
			if (dirDelta.y != 0)
			{
				float dx = pickRay.Direction.x;
				float dz = pickRay.Direction.z;
				if (Math.Abs(dx) > Math.Abs(dz))
				{
					if (dx < 0)
						rotValue = 1; // +X
					else
						rotValue = 2; // -X
				}
				else
				{
					if (dz > 0)
						rotValue = 4;
					else
						rotValue = 0;
				}
			}
			else
			{
				// The checks run in order, so a later match overrides an earlier one. With a zero
				// delta, rotValue stays 0.
				if (dirDelta.x < 0)
					rotValue = 1; // +X
				if (dirDelta.x > 0)
					rotValue = 2; // -X
				if (dirDelta.z < 0)
					rotValue = 3; // -Z
				if (dirDelta.z > 0)
					rotValue = 4; // +Z
			}
			// Moves the rotation above the low 10 bits, which hold the type (mask 1023).
			rotValue = rotValue << 10;
			
			// The stored value is the type plus the shifted rotation. For example, type 37 with
			// rotation 4 gives 37 + 4096 = 4133. The masks elsewhere only recover the type if it
			// stays below 1024.
			targetChunk.mChunkCubeArray[Chunk.get1DIndex(x + 1, y + 1, z + 1)] = type + (rotValue);

			return true;
		}

		public override int MirrorZ(int type)
		{
			int typeOnly = type & 1023; //1023
			// Shifting right by 10 takes every bit above the type as the rotation index.
			int rotationIndex = type >> 10;
			int newRot = rotationIndex;
			// Only 0 and 4 swap; 1, 2 and 3 are kept. For example, 4133 splits into type 37 and
			// rotation 4, and it returns 37 + (0 << 10) = 37.
			switch (rotationIndex)
			{
				case 0 :
					newRot = 4;
					break;
				case 4 :
					newRot = 0;
					break;
				default:
					break;
			}

			type = (typeOnly) + (newRot << 10);

			return type;
		}
	}
	#endregion
}
