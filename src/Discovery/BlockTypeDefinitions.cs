/*
 * Holds per-block-id lookup tables for a voxel world: six atlas tile coordinates for each cube
 * face, a footstep sound name, a transparency flag, a behaviour object, and collider and walkable
 * flags. The constructor fills every table in a fixed order. It records itself in a static on
 * BlockBase, assigns sounds, then assigns tiles and flips their rows. Next it marks transparency
 * and creates the behaviour objects, calls Init on each one, and finally sets the physics flags.
 * Callers then read entries by id through the accessor methods, most of which wrap the id into
 * 0..1023 with a bit mask.
 */
using UnityEngine;
using System;
using System.Runtime.CompilerServices;


namespace Discovery
{
    /// <summary>
    /// Every table has 1024 slots indexed directly by block id. Slots the constructor never touches
    /// keep their defaults: false flags, null sound, and tile (0,0) before the row flip.
    /// </summary>
    public class BlockTypeDefinitions {
        //main texture is 16x16 tiles
        internal Vector2[] mLeft = new Vector2[1024];
        /// <summary>
        /// Like mLeft, each face array stores one Vector2 per id, with x as the atlas column and y
        /// as the row. After construction, y holds the flipped row that AssignGraphics produces,
        /// not the value written in its assignments.
        /// </summary>
        internal Vector2[] mRight = new Vector2[1024];
        internal Vector2[] mTop = new Vector2[1024];
        internal Vector2[] mBottom = new Vector2[1024];
        internal Vector2[] mFront = new Vector2[1024];
        internal Vector2[] mBack = new Vector2[1024];
		/// <summary>
		/// Only ids listed in AssignSounds get a name. Every other slot, for example 0 or 43, stays
		/// null.
		/// </summary>
		private string[] mSounds = new string[1024];
		/// <summary>
		/// Public and written only in the constructor. Every slot given a non-default block class
		/// below is also set true here or next to its creation.
		/// </summary>
		public bool[] mHasTransparency = new bool[1024];
		/// <summary>
		/// After construction no slot is null. Every id gets a DefaultBlock first, and some are
		/// then replaced with special classes.
		/// </summary>
		public Discovery.SpecialBlocks.BlockBase[] mBlockInfo = new Discovery.SpecialBlocks.BlockBase[1024];
		//1 = Stone
		//2 = Grass
		//3 = Dirt
		//4 = Cobblestone
		//5 = wood
		//9 = water
		//7 = Bedrock
		//12= Sand
		//17 = Trunk
		//18 = Leaves
		//20 = Glass
		//24 = Sand Stone
		//43 = Double Stone Slab
		//45 = Brick
		//52 = Mob Spawner
		//46 = tnt, red top and bottom gray sides
		//49 = Obsidian
		public int[] mDefinedIDs = {1,2,3,4,5,7,9,12,17,186,18,185,20,21,24,43,45,52,47,48,49,50,64,71,79,80,81,82,85,87,88,89, 46, 275,555,556,557, 113,114,115,116,117,118,119,120,121,122,123,124,125,126,127,53,67,108,109,158,135,134,128,129,130,131,132, 180, 181, 182, 183, 184};
		
		/// <summary>
		/// Set true only for ids 0..511 in the constructor, apart from the exceptions listed there.
		/// Ids 512 and up stay false.
		/// </summary>
		private bool[] mIsCollider = new bool[1024];
		/// <summary>
		/// Set the same way as mIsCollider, with fence id 85 as one further exception.
		/// </summary>
		private bool[] mIsWalkable = new bool[1024];
        /// <summary>
        /// The order of the steps matters. The static reference is set before any block object
        /// exists, and the table is fully filled before Init runs. The physics flags come last and
        /// do not depend on the earlier steps.
        /// </summary>
        public BlockTypeDefinitions(Transform slopePrefab, Transform slopeIconMesh, Transform stairPrefab, Transform stairIconMesh, Transform fencePrefab, Transform fenceIconMesh, Transform doorPrefab, Transform doorIconMesh, Transform cactusIconMesh) {
			// Stored before any BlockBase subclass is constructed, so those constructors and their
			// Init calls can reach this instance through the static. Constructing a second
			// instance replaces the reference for all blocks.
			Discovery.SpecialBlocks.BlockBase.mBlockTypeDefinitions = this;

			// SOUNDS
			AssignSounds();

			// GRAPHICS
			AssignGraphics();
			
			
            // Transparency flags for the plain see-through ids and the cross billboards. Special
            // blocks further down set their own flag beside their creation.
            mHasTransparency[0] = true;
            mHasTransparency[9] = true;
            mHasTransparency[18] = true;
            mHasTransparency[20] = true;
            mHasTransparency[21] = true;
			mHasTransparency[185] = true; //dark wood

            mHasTransparency[518] = true; //Cross

            mHasTransparency[543] = true; // Cross
			mHasTransparency[544] = true;
			mHasTransparency[555] = true;
			mHasTransparency[556] = true;
			mHasTransparency[557] = true;

            mHasTransparency[0] = true; //debug block


		//---- BLOCK INFOS -----

			for(int q = 0 ; q < 1024; q++) {
				// Gives every id a default behaviour object, so GetBlockInfo never returns null
				// for any masked id.
				mBlockInfo[q] = new Discovery.SpecialBlocks.DefaultBlock(q);
			}
			// Id 0 is replaced with a transparent block. Its collider and walkable flags are
			// cleared further down.
			mBlockInfo[0] = new Discovery.SpecialBlocks.DefaultTransparentBlock(0, 1f);

			mBlockInfo[9] = new Discovery.SpecialBlocks.Water(0.4f);
			mBlockInfo[18] = new Discovery.SpecialBlocks.DefaultTransparentBlock(18, 0.6f);
			mBlockInfo[20] = new Discovery.SpecialBlocks.DefaultTransparentBlock(20, 1f);
			mBlockInfo[21] = new Discovery.SpecialBlocks.DefaultTransparentBlock(21, 1f);
			mBlockInfo[185] = new Discovery.SpecialBlocks.DefaultTransparentBlock(185, 0.6f); //dark wood

			mBlockInfo[518] = new Discovery.SpecialBlocks.DefaultCrossBillboard(518, 0.5f, 0.35f, 0.75f); //Cross
			mBlockInfo[543] = new Discovery.SpecialBlocks.DefaultCrossBillboard(543, 0.5f, 0.5f, 0.5f); // Cross
			mBlockInfo[544] = new Discovery.SpecialBlocks.DefaultCrossBillboard(544, 0.5f, 0.35f, 0.75f); // Cross
			mBlockInfo[555] = new Discovery.SpecialBlocks.DefaultCrossBillboard(555, 0.5f, 0.25f, 0.75f); // Cross
			mBlockInfo[556] = new Discovery.SpecialBlocks.DefaultCrossBillboard(556, 0.5f, 0.25f, 0.75f); // Cross
			mBlockInfo[557] = new Discovery.SpecialBlocks.DefaultCrossBillboard(557, 0.5f, 0.25f, 0.65f); // Cross

			// Torch, cactus and glowstone each pair their special class with a transparency flag
			// on the next line. Cactus is the only one that takes an icon mesh from the
			// constructor arguments.
			mBlockInfo[50] = new Discovery.SpecialBlocks.Torch();
			mHasTransparency[50] = true;
			mBlockInfo[81] = new Discovery.SpecialBlocks.Cactus(cactusIconMesh);
			mHasTransparency[81] = true;
			mBlockInfo[89] = new Discovery.SpecialBlocks.GlowStone();
			mHasTransparency[89] = true;

			// INTERACTIVE BLOCKS

			// STAIRS
			mBlockInfo[128] = new Discovery.SpecialBlocks.Slope (128, slopePrefab, slopeIconMesh);
			// Slopes 128 to 132 all share slopePrefab and slopeIconMesh and differ only in the id
			// passed in. Their tiles come from AssignGraphics.
			mHasTransparency[128] = true;
			
			mBlockInfo[129] = new Discovery.SpecialBlocks.Slope (129, slopePrefab, slopeIconMesh);
			mHasTransparency[129] = true;
			
			mBlockInfo[130] = new Discovery.SpecialBlocks.Slope (130, slopePrefab, slopeIconMesh);
			mHasTransparency[130] = true;
			
			mBlockInfo[131] = new Discovery.SpecialBlocks.Slope (131, slopePrefab, slopeIconMesh);
			mHasTransparency[131] = true;
			
			mBlockInfo[132] = new Discovery.SpecialBlocks.Slope (132, slopePrefab, slopeIconMesh);
			mHasTransparency[132] = true;
			
			// Stair ids 53, 67, 108, 109, 158, 135 and 134 all share stairPrefab and
			// stairIconMesh. Each one is flagged transparent right after it is created.
			mBlockInfo[53] = new Discovery.SpecialBlocks.Stair (53, stairPrefab, stairIconMesh);
			mHasTransparency[53] = true;
			
			mBlockInfo[67] = new Discovery.SpecialBlocks.Stair (67, stairPrefab, stairIconMesh);
			mHasTransparency[67] = true;
			
			mBlockInfo[108] = new Discovery.SpecialBlocks.Stair (108, stairPrefab, stairIconMesh);
			mHasTransparency[108] = true;
			
			mBlockInfo[109] = new Discovery.SpecialBlocks.Stair (109, stairPrefab, stairIconMesh);
			mHasTransparency[109] = true;

			//cobblestone stair up
			mBlockInfo[158] = new Discovery.SpecialBlocks.Stair (158, stairPrefab, stairIconMesh);
			mHasTransparency[158] = true;


			//sandstone stair up
			mBlockInfo[135] = new Discovery.SpecialBlocks.Stair (135, stairPrefab, stairIconMesh);
			mHasTransparency[135] = true;

			//cherry stair up
			mBlockInfo[134] = new Discovery.SpecialBlocks.Stair (134, stairPrefab, stairIconMesh);
			mHasTransparency[134] = true;

			//DOORS
			mBlockInfo[64] = new Discovery.SpecialBlocks.Door (64, doorPrefab, doorIconMesh);//normal door	
			// Both door ids use the same prefab and icon mesh. They keep the default collider and
			// walkable flags set below.
			mHasTransparency[64] = true;
			
			mBlockInfo[71] = new Discovery.SpecialBlocks.Door (71, doorPrefab, doorIconMesh);//saloon / halfdoor			
			mHasTransparency[71] = true;

			//FENCES
			mBlockInfo[85] = new Discovery.SpecialBlocks.Fence (85, fencePrefab, fenceIconMesh);
			// The fence stays a collider but is marked not walkable further down. It is the only
			// id whose two physics flags differ.
			mHasTransparency[85] = true;

			// Init runs only after all 1024 slots are filled and the static reference is set. Any
			// Init that looks up other ids therefore sees the finished behaviour table, though the
			// physics flags are not assigned yet.
			for(int q = 0; q < 1024; q++) {
				if(mBlockInfo[q] != null)
					mBlockInfo[q].Init();
			}

			//assign collider
			for(int j = 0; j < 512; j++) {
				// This loop stops at 512, so ids 512..1023, including the cross billboards 518 and
				// 543..557, are never colliders.
				mIsCollider[j] = true;
			}
			// Empty id 0, water 9 and torch 50 are exempt from collision.
			mIsCollider[0] = false;
			mIsCollider[9] = false;
			mIsCollider[50] = false;
			//assign walkable
			for(int j = 0; j < 512; j++) {
				mIsWalkable[j] = true;
			}
			// Mirrors the collider exceptions, with fence 85 added further down.
			mIsWalkable[0] = false;
			mIsWalkable[9] = false;
			mIsWalkable[50] = false;
			mIsWalkable[85] = false;
        }


		#region SOUNDS
		private void AssignSounds() {
			// One name per id. Several ids share a name, for example every id from 113 to 127 uses
			// "sand1".
			mSounds[1] = "stone1";
			mSounds[2] = "grass1";
			mSounds[3] = "sand1";
			mSounds[4] = "stone1";
			mSounds[5] = "wood1";
			mSounds[7] = "stone1";
			mSounds[9] = "swim";
			mSounds[158] = "stone1";
			mSounds[12] = "sand1";
			mSounds[17] = "wood1";
			mSounds[18] = "grass1";
			mSounds[20] = "stone1";
			mSounds[21] = "stone1";
			mSounds[24] = "sand1";
			mSounds[44] = "stone1";
			mSounds[45] = "stone1";
			mSounds[46] = "stone1";
			mSounds[47] = "stone1";
			mSounds[48] = "stone1";
			mSounds[49] = "stone1";
			mSounds[50] = "stone1";
			mSounds[52] = "wood1";
			mSounds[53] = "wood1";
			mSounds[64] = "wood1";
			mSounds[71] = "stone1";
			mSounds[67] = "stone1";
			mSounds[79] = "snow1";
			mSounds[80] = "snow1";
			mSounds[81] = "wood1";
			mSounds[82] = "sand1";
			mSounds[85] = "wood1";
			mSounds[87] = "stone1";
			mSounds[88] = "sand1";
			mSounds[89] = "stone1";
			mSounds[108] = "stone1";
			mSounds[109] = "stone1";
			mSounds[135] = "sand1";
			mSounds[134] = "wood1";
			mSounds[180] = "stone1";
			mSounds[181] = "wood1";
			mSounds[182] = "stone1";
			mSounds[183] = "stone1";
			mSounds[184] = "stone1";
			mSounds[185] = "grass1";
			mSounds[186] = "wood1";
			//slopes, interactives and liquids
			mSounds[113] = "sand1";
			mSounds[114] = "sand1";
			mSounds[115] = "sand1";
			mSounds[116] = "sand1";
			mSounds[117] = "sand1";
			mSounds[118] = "sand1";
			mSounds[119] = "sand1";
			mSounds[120] = "sand1";
			mSounds[121] = "sand1";
			mSounds[122] = "sand1";
			mSounds[123] = "sand1";
			mSounds[124] = "sand1";
			mSounds[125] = "sand1";
			mSounds[126] = "sand1";
			mSounds[127] = "sand1";
			mSounds[128] = "wood1";
			mSounds[129] = "stone1";
			mSounds[130] = "stone1";
			mSounds[131] = "stone1";
			mSounds[132] = "stone1";
		}
		#endregion

		#region GRAPHICS
		private void AssignGraphics() {
			// Together with UV_Y_Mult this gives y' = 15 - y, which maps atlas rows 0..15 onto
			// 15..0 for the 16-row texture.
			float UV_Y_Off = 15f;
			float UV_Y_Mult = -1f;


			
			// Chained assignment copies the same Vector2 value into all six face slots. Because
			// Vector2 is a struct, each slot can later be flipped on its own.
			mLeft	[1] = mRight[1] = mTop[1] = mBottom[1] = mFront[1] = mBack[1] = new Vector2(3, 1);

			// Grass uses one tile for its four sides, its own top (0,0), and a bottom (2,0) that
			// is the same tile dirt id 3 uses on every face.
			mLeft 	[2] = mRight[2] = 				mFront[2] = mBack[2] = new Vector2(3, 0);
			mTop 	[2] = new Vector2(0, 0);
			mBottom [2] = new Vector2(2, 0);
			
			mLeft 	[3] = mRight[3] = mTop[3] = mBottom[3] = 			mFront[3] = mBack[3] = new Vector2(2, 0);
			
			mLeft 	[4] = mRight[4] = mTop[4] = mBottom[4] = 			mFront[4] = mBack[4] = new Vector2(1, 0);
			
			mLeft 	[5] = mRight[5] = mTop[5] = mBottom[5] = 			mFront[5] = mBack[5] = new Vector2(4, 0);
			
			mLeft	[7] = mRight[7] = mTop[7] = mBottom[7] = 			mFront[7] = mBack[7] = new Vector2(1, 1);
			
			mLeft	[9] = mRight[9] = mTop[9] = mBottom[9] = 			mFront[9] = mBack[9] = new Vector2(13, 12);



			// Id 158 and slope id 132 reuse the (1,1) tile that id 7 uses.
			mLeft	[158] = mRight[158] = mTop[158] = mBottom[158] = 			mFront[158] = mBack[158] = new Vector2(1, 1);
			mLeft	[132] = mRight[132] = mTop[132] = mBottom[132] = 			mFront[132] = mBack[132] = new Vector2(1, 1);
			
			mLeft	[12] = mRight[12] = mTop[12] = mBottom[12] = 				mFront[12] = mBack[12] = new Vector2(2, 1);
			
			// The trunk has side tile (4,1) with (5,1) on top and bottom. Id 186 further down
			// reuses (5,1) for its top and bottom with a different side tile.
			mLeft	[17] = mRight[17] = 					mFront[17] = mBack[17] = new Vector2(4, 1);
			mTop	[17] = new Vector2(5, 1);
			mBottom	[17] = new Vector2(5, 1);
			
			mLeft	[18] = mRight[18] = mTop[18] = mBottom[18] = 				mFront[18] = mBack[18] = new Vector2(4, 3);
			
			mLeft	[20] = mRight[20] = mTop[20] = mBottom[20] = 				mFront[20] = mBack[20] = new Vector2(1, 3);
			mLeft	[21] = mRight[21] = mTop[21] = mBottom[21] = 				mFront[21] = mBack[21] = new Vector2(8, 3);
			
			mLeft	[24] = mRight[24] = 				mFront[24] = mBack[24] = new Vector2(0, 12);
			mTop	[24] = new Vector2(0, 13);
			mBottom	[24] = new Vector2(0, 13);
			
			mLeft	[45] = mRight[45] = mTop[45] = mBottom[45] = 					mFront[45] = mBack[45] = new Vector2(7, 0);
			

			
			mLeft	[43] = mRight[43] = 					mFront[43] = mBack[43] = new Vector2(5, 0);
			mTop 	[43] = new Vector2(6, 0);
			mBottom [43] = new Vector2(6, 0);
			
			// Id 46 is the only id given three distinct tiles: one for the sides, one for the top
			// and one for the bottom.
			mLeft	[46] = mRight[46] = 					mFront[46] = mBack[46] = new Vector2(8, 0);
			mTop 	[46] = new Vector2(9, 0);
			mBottom [46] = new Vector2(10, 0);
			
			mLeft	[47] = mRight[47] = mTop[47] = mBottom[47] = 				mFront[47] = mBack[47] = new Vector2(0, 1);
			
			mLeft	[48] = mRight[48] = mTop[48] = mBottom[48] = 					mFront[48] = mBack[48] = new Vector2(4, 2);
			
			mLeft	[49] = mRight[49] = mTop[49] = mBottom[49] = 					mFront[49] = mBack[49] = new Vector2(5, 2);
			
			mLeft	[50] = mRight[50] = mTop[50] = mBottom[50] = 					mFront[50] = mBack[50] = new Vector2(0, 5);
			
			
			mLeft	[52] = mRight[52] = 					mFront[52] = mBack[52] = new Vector2(3, 2);
			mTop 	[52] = mBottom[52] = new Vector2(4, 0);
			
			mLeft	[53] = mRight[53] = mTop[53] = mBottom[53] = 					mFront[53] = mBack[53] = new Vector2(4, 0);
			
			mLeft	[64] = mRight[64] = mTop[64] = mBottom[64] = 					mFront[64] = mBack[64] = new Vector2(1, 6);
			
			mLeft	[71] = mRight[71] = mTop[71] = mBottom[71] = 					mFront[71] = mBack[71] = new Vector2(2, 6);
			


			mLeft	[67] = mRight[67] = mTop[67] = mBottom[67] = 					mFront[67] = mBack[67] = new Vector2(1, 0);

			mLeft	[79] = mRight[79] = 					mFront[79] = mBack[79] = new Vector2(4, 4);
			mTop 	[79] = new Vector2(2, 4);
			mBottom [79] = new Vector2(2, 0);
			
			mLeft 	[80] = mRight[80] = mTop[80] = mBottom[80] = 				mFront[80] = mBack[80] = new Vector2(2, 4);
			
			mLeft 	[81] = mRight[81] = 					mFront[81] = mBack[81] = new Vector2(6, 4);
			mTop 	[81] = mBottom[81] = new Vector2(7, 4);
			mLeft 	[82] = mRight[82] = mTop[82] = mBottom[82] = 				mFront[82] = mBack[82] = new Vector2(8, 4);
			
			mLeft 	[85] = mRight[85] = mTop[85] = mBottom[85] = 					mFront[85] = mBack[85] = new Vector2(4, 0);
			

			mLeft 	[87] = mRight[87] = mTop[87] = mBottom[87] = 					mFront[87] = mBack[87] = new Vector2(7, 6);
			
			mLeft 	[88] = mRight[88] = mTop[88] = mBottom[88] = 					mFront[88] = mBack[88] = new Vector2(8, 6);
			
			mLeft 	[89] = mRight[89] = mTop[89] = mBottom[89] = 					mFront[89] = mBack[89] = new Vector2(9, 6);
			
			mLeft	[108] = mRight[108] = mTop[108] = mBottom[108] = 					mFront[108] = mBack[108] = new Vector2(7, 0);

			mLeft	[109] = mRight[109] = mTop[109] = mBottom[109] = 					mFront[109] = mBack[109] = new Vector2(0, 1);

			mLeft	[135] = mRight[135] = mTop[135] = mBottom[135] = 					mFront[135] = mBack[135] = new Vector2(0, 13);

			mLeft	[134] = mRight[134] = mTop[134] = mBottom[134] = 					mFront[134] = mBack[134] = new Vector2(7, 13);

			
			// Ids 113..127 step down the rows of columns 2 and 1. For example, 113 gets (2,13) and
			// 119 gets (2,7), then 120 starts column 1 at row 14.
			mLeft 	[113] = mRight[113] = mTop[113] = mBottom[113] = 				mFront[113] = mBack[113] = new Vector2(2, 13);
			
			mLeft 	[114] = mRight[114] = mTop[114] = mBottom[114] = 				mFront[114] = mBack[114] = new Vector2(2, 12);
			
			mLeft 	[115] = mRight[115] = mTop[115] = mBottom[115] = 				mFront[115] = mBack[115] = new Vector2(2, 11);
			
			mLeft 	[116] = mRight[116] = mTop[116] = mBottom[116] = 				mFront[116] = mBack[116] = new Vector2(2, 10);
			
			mLeft 	[117] = mRight[117] = mTop[117] = mBottom[117] = 				mFront[117] = mBack[117] = new Vector2(2, 9);
			
			mLeft 	[118] = mRight[118] = mTop[118] = mBottom[118] = 				mFront[118] = mBack[118] = new Vector2(2, 8);
			
			mLeft 	[119] = mRight[119] = mTop[119] = mBottom[119] = 				mFront[119] = mBack[119] = new Vector2(2, 7);
			
			mLeft 	[120] = mRight[120] = mTop[120] = mBottom[120] = 				mFront[120] = mBack[120] = new Vector2(1, 14);
			
			mLeft 	[121] = mRight[121] = mTop[121] = mBottom[121] = 				mFront[121] = mBack[121] = new Vector2(1, 13);
			
			mLeft 	[122] = mRight[122] = mTop[122] = mBottom[122] = 				mFront[122] = mBack[122] = new Vector2(1, 12);
			
			mLeft 	[123] = mRight[123] = mTop[123] = mBottom[123] = 				mFront[123] = mBack[123] = new Vector2(1, 11);
			
			mLeft 	[124] = mRight[124] = mTop[124] = mBottom[124] = 				mFront[124] = mBack[124] = new Vector2(1, 10);
			
			mLeft 	[125] = mRight[125] = mTop[125] = mBottom[125] = 				mFront[125] = mBack[125] = new Vector2(1, 9);
			
			mLeft 	[126] = mRight[126] = mTop[126] = mBottom[126] = 				mFront[126] = mBack[126] = new Vector2(1, 8);
			
			mLeft 	[127] = mRight[127] = mTop[127] = mBottom[127] = 				mFront[127] = mBack[127] = new Vector2(1, 7);
			
			

			mLeft	[180] = mRight[180] = mTop[180] = mBottom[180] = 					mFront[180] = mBack[180] = new Vector2(6, 13);
			mLeft	[181] = mRight[181] = mTop[181] = mBottom[181] = 					mFront[181] = mBack[181] = new Vector2(7, 13);
			mLeft	[182] = mRight[182] = mTop[182] = mBottom[182] = 					mFront[182] = mBack[182] = new Vector2(8, 13);
			mLeft	[183] = mRight[183] = mTop[183] = mBottom[183] = 					mFront[183] = mBack[183] = new Vector2(9, 13);
			mLeft	[184] = mRight[184] = mTop[184] = mBottom[184] = 					mFront[184] = mBack[184] = new Vector2(10, 13);
			mLeft	[185] = mRight[185] = mTop[185] = mBottom[185] = 					mFront[185] = mBack[185] = new Vector2(11, 13);
			mLeft	[186] = mRight[186] = 							mFront[186] = mBack[186] = new Vector2(5, 7);
			mTop 	[186] = new Vector2(5, 1);
			mBottom [186] = new Vector2(5, 1);



			mLeft	[274] = mRight[274] = mTop[274] = mBottom[274] = 					mFront[274] = mBack[274] = new Vector2(1, 6);
			
			mLeft	[275] = mRight[275] = mTop[275] = mBottom[275] = 					mFront[275] = mBack[275] = new Vector2(5, 5);


			
			// Tile (15,15) becomes (15,0) after the flip below.
			mLeft	[511] = mRight[511] = mTop[511] = mBottom[511] = 					mFront[511] = mBack[511] = new Vector2(15, 15);

			mLeft	[518] = mRight[518] = mTop[518] = mBottom[518] = 					mFront[518] = mBack[518] = new Vector2(15, 0);

			mLeft	[543] = mRight[543] = mTop[543] = mBottom[543] = 					mFront[543] = mBack[543] = new Vector2(13, 5);
			mLeft	[544] = mRight[544] = mTop[544] = mBottom[544] = 					mFront[544] = mBack[544] = new Vector2(7, 3);
			mLeft	[555] = mRight[555] = mTop[555] = mBottom[555] = 					mFront[555] = mBack[555] = new Vector2(13, 0);
			mLeft	[556] = mRight[556] = mTop[556] = mBottom[556] = 					mFront[556] = mBack[556] = new Vector2(12, 0);
			mLeft	[557] = mRight[557] = mTop[557] = mBottom[557] = 					mFront[557] = mBack[557] = new Vector2(14, 0);
 
			// ----- INTERACTIVE BLOCKS / SPECIALS
			//Slopes
			mLeft[128] = mRight[128] = mTop[128] = mBottom[128] = 				mFront[128] = mBack[128] = new Vector2(4, 0);
			// The slopes use the same tiles as other ids. For example, 129 uses cobblestone's
			// (1,0) and 130 uses brick's (7,0).
			mLeft[129] = mRight[129] = mTop[129] = mBottom[129] = 				mFront[129] = mBack[129] = new Vector2(1, 0);
			mLeft[130] = mRight[130] = mTop[130] = mBottom[130] = 				mFront[130] = mBack[130] = new Vector2(7, 0);
			mLeft[131] = mRight[131] = mTop[131] = mBottom[131] = 				mFront[131] = mBack[131] = new Vector2(0, 1);

			// flip the tile rows so row 0 is at the top of the texture
			for(int q = 0; q < mLeft.Length; q++) {
				// The loop runs over all 1024 entries, including untouched ones, so unassigned ids
				// end at (0,15). Stone (3,1) becomes (3,14). Applying the flip twice restores the
				// original rows, so AssignGraphics must run exactly once.
				mLeft[q].y =  UV_Y_Off + UV_Y_Mult *mLeft[q].y;
				mRight[q].y =  UV_Y_Off + UV_Y_Mult *mRight[q].y;
				mTop[q].y =  UV_Y_Off + UV_Y_Mult *mTop[q].y;
				mBottom[q].y =  UV_Y_Off + UV_Y_Mult *mBottom[q].y;
				mFront[q].y =  UV_Y_Off + UV_Y_Mult *mFront[q].y;
				mBack[q].y =  UV_Y_Off + UV_Y_Mult *mBack[q].y;
			}
		}
		#endregion

		public bool HasBlockTypeTransparancy(int blockType) {
			// Masking with 1023 keeps the low 10 bits, so any int maps into the table. For
			// example, 1025 reads slot 1 and -1 reads slot 1023.
			return mHasTransparency[blockType & 1023];
		}
		/// <summary>
		/// Returns the object created in the constructor, so the same instance is shared by every
		/// caller that asks for that id.
		/// </summary>
		public Discovery.SpecialBlocks.BlockBase GetBlockInfo(int blockType) {
			return mBlockInfo[blockType & 1023];
		}
		/// <summary>
		/// Uses the same masking as HasBlockTypeTransparancy.
		/// </summary>
		public bool IsBlockTypeCollider(int blockType) {
			return mIsCollider[blockType & 1023];
		}
		/// <summary>
		/// Uses the same masking. Ids of 512 and up always return false.
		/// </summary>
		public bool IsBlockTypeWalkable(int blockType) {
			return mIsWalkable[blockType & 1023];
		}
		
        public void GetTexCoordsForBlockType(int blockType, out float leftX, out float leftY, out float rightX, out float rightY, 
            out float frontX, out float frontY, out float backX, out float backY, out float topX, out float topY, out float bottomX, out float bottomY) {
			// Unlike the masked accessors, this method range-checks the id. Out-of-range ids get
			// (2,0) on every face, written directly rather than passed through the row flip
			// applied to the table entries.
			if(blockType < 0 || blockType > 1023) {
				leftX = rightX = frontX = backX = topX = bottomX = 2f;
				leftY = rightY = frontY = backY = topY = bottomY = 0;
				return;
			}
			// Values come straight from the flipped tables. For example, id 2 returns top (0,15),
			// sides (3,15) and bottom (2,15).
			leftX = mLeft[blockType].x;
			leftY = mLeft[blockType].y;
			rightX = mRight[blockType].x;
			rightY = mRight[blockType].y;
			frontX = mFront[blockType].x;
			frontY = mFront[blockType].y;
			backX = mBack[blockType].x;
			backY = mBack[blockType].y;
			topX = mTop[blockType].x;
			topY = mTop[blockType].y;
			bottomX = mBottom[blockType].x;
			bottomY = mBottom[blockType].y;
			
			return;
        }

		public string GetSoundForBlockType(int blockType) {
			// Indexes without the mask used by the other lookups, so an id outside 0..1023 throws
			// IndexOutOfRangeException. An id with no assigned sound returns null.
			return mSounds[blockType];
		}
	}
}
