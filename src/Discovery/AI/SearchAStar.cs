/*
 * Runs an A* search over terrain cubes that can be advanced a slice at a time through Run. The
 * constructor seeds an open priority queue, keyed by estimated total cost, with the start cell.
 * Each Run step takes the next node from that queue and asks the finish test whether to stop;
 * otherwise it closes the node and expands it through the 16 moves in the SearchConnection table.
 * A coordinate-keyed cache mirrors the queued entries, so a cheaper route to a queued cell can
 * replace its entry. On success the parent chain becomes PathResult, ordered from the start to the
 * found node.
 */
using Discovery;
using Discovery.DebugCode;
using SollaRio.Container;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Discovery.AI
{

    public class AStarSearch
    {
        /// <summary>
        /// Keyed by mEstimatedCosts, which is the cost so far plus the weighted distance to
        /// EndNode. Entries leave only through DequeueValue in Run or the explicit Remove in
        /// ExpandNode.
        /// </summary>
        private PriorityQueue<float, PathNode> mOpenNodes; 
        /// <summary>
        /// Holds nodes that have already been expanded; ExpandNode drops any target this set
        /// reports as contained.
        /// </summary>
        private global::SollaRio.Container.HashSet<PathNode> mClosedNodes; 
 
        public Vector3 Start { get; private set; }
        public Vector3 End { get; private set; }
        public PathNode StartNode { get; private set; }
        public PathNode EndNode { get; private set; }
        /// <summary>
        /// Weight on the distance term of the estimate: 1 gives plain A*, and 0 leaves only the
        /// accumulated cost to order the queue.
        /// </summary>
        private float mHeuristicFactor = 1;

        /// <summary>
        /// Added to each result node's position so that path points sit at cube centres instead of
        /// at the integer corner coordinates.
        /// </summary>
        internal static UnityEngine.Vector3 cubeHalfOffset = UnityEngine.Vector3.one * 0.5f;

        /// <summary>
        /// The constructor replaces this with the SearchConnection's own array, the same reference
        /// and not a copy.
        /// </summary>
        private LoopParameter[] mStaticExpandParams = new LoopParameter[16];

        /// <summary>
        /// Decides when a dequeued node ends the search; Run always passes EndNode as the second
        /// argument, which some tests ignore.
        /// </summary>
        private INodeComparer mFinishTest;

        /// <summary>
        /// Maps cell coordinates, through PathNodeEqualityComparer, to the exact pair last queued
        /// for that cell so ExpandNode can find and remove it; entries stay after their node is
        /// dequeued.
        /// </summary>
        private Dictionary<PathNode, KeyValuePair<float,PathNode>> mNodeAccessCache;

        private List<PathNode> mPathResult;
        public List<PathNode> PathResult {
            get {
                return mPathResult;
            }
        }
        /// <summary>
        /// Accumulated cost of the last result node, which is the node that satisfied the finish
        /// test; this is 0 while no path exists.
        /// </summary>
        public float PathCosts {
            get {
                if ( mPathResult == null ) {
                    return 0;
                } else {
                    return mPathResult[mPathResult.Count - 1].mCost;
                }
            }
        }

        private Terrain mTerrain;

        /// <summary>
        /// Both positions are floored to cell coordinates, and the start node's estimate is the
        /// straight distance from start to end.
        /// </summary>
        public AStarSearch(Terrain terrain, Vector3 start, Vector3 end, float heuristicFactor, SearchConnection sc, INodeComparer finishTest) {
            mStaticExpandParams = sc.mStaticExpandParams;
			mOpenNodes = new PriorityQueue<float, PathNode>();
			mClosedNodes = new global::SollaRio.Container.HashSet<PathNode>();
            mNodeAccessCache = new Dictionary<PathNode, KeyValuePair<float, PathNode>>(
				new PathNodeEqualityComparer()
			);
            
            mTerrain = terrain;
    
            Start = start;
            End = end;
            mHeuristicFactor = heuristicFactor;

            mFinishTest = finishTest;

            PathNode endNode = new PathNode(end, 0, 0, null);
            PathNode startNode = new PathNode(start, 0, (end - start).magnitude, null);

            StartNode = startNode;
            EndNode = endNode;

			// If the start cell is not walkable nothing is queued, so the first Run returns true
			// with PathResult still null.
			if ( IsWalkableIndex( mTerrain , startNode.x , startNode.y , startNode.z , 0 , 0 , 0 ) ) {	
				AddNodeToOpenList( startNode );
            }
		}

        /// <summary>
        /// Defaults the finish test to PositionFoundTest, so the search ends on reaching the end
        /// cell.
        /// </summary>
        public AStarSearch(Terrain terrain, Vector3 start, Vector3 end, float heuristicFactor, SearchConnection sc)
            : this(terrain, start, end, heuristicFactor, sc, new PositionFoundTest()) {
        }

        /// <summary>
        /// The queue entry and the cache entry must be the same pair so that a later Remove(queuedEntry)
        /// matches the queued item.
        /// </summary>
        private void AddNodeToOpenList(PathNode node)
        {
            KeyValuePair<float, PathNode> kv = new KeyValuePair<float, PathNode>(node.mEstimatedCosts,node);
            mOpenNodes.Add(kv);
            mNodeAccessCache[node] = kv;
        }

        /// <summary>
        /// Rewrites x, y and z through GetChunkNormalizedPosition and receives the chunk holding
        /// that cell; a cell with no chunk counts as not walkable.
        /// </summary>
        public static bool IsWalkableIndex(Terrain terrain, int x, int y, int z , int dx , int dy , int dz ) {
            Chunk thechunk = null;
            terrain.GetChunkNormalizedPosition(ref x, ref y, ref z, out thechunk);

            if (thechunk == null) {
                return false;
            }

            // The index is built from coordinates shifted by one, and the checks below read the
            // entries just before and after it as the cubes below and above.
            int xyzIndex = Chunk.get1DIndex(x + 1, y + 1, z + 1);

            // -1 Must be solid so we have something to walk on
            bool me1 = Game1.Instance.mBlockDefinitions.IsBlockTypeWalkable(thechunk.mChunkCubeArray[xyzIndex - 1] );
            // 0 Must be air so we can walk in it
            bool me2 = Game1.Instance.mBlockDefinitions.IsBlockTypeCollider(thechunk.mChunkCubeArray[xyzIndex ] );
            // 1 Must be air too cause we are 2 cubes high
            bool me3 = Game1.Instance.mBlockDefinitions.IsBlockTypeCollider(thechunk.mChunkCubeArray[xyzIndex + 1] );
            bool me4 = false;
            Game1.Instance.mBlockDefinitions.IsBlockTypeCollider(thechunk.mChunkCubeArray[xyzIndex + 2]);
            bool me11 = false;

            return ( me1 && !me2 && !me3 && !me4 && !me11 ); 
        }

        /// <summary>
        /// Unlike IsWalkableIndex, a cell with no chunk counts as not blocked here, so clearance
        /// checks pass for such cells.
        /// </summary>
        public static bool IsBlockedIndex(Terrain terrain, int x, int y, int z ) {
            Chunk thechunk = null;
            terrain.GetChunkNormalizedPosition( ref x , ref y , ref z , out thechunk );

            if (thechunk == null) {
                return false;
            }

            int xyzIndex = Chunk.get1DIndex(x + 1, y + 1, z + 1);

            return Game1.Instance.mBlockDefinitions.IsBlockTypeCollider(thechunk.mChunkCubeArray[xyzIndex] );
        }

        /// <summary>
        /// Tries every move in the table from node. A move is allowed when every cell in its offset
        /// list passes IsWalkableIndex and no cell in its extra list is a collider; the target is
        /// the first offset. For the diagonal (-1,0,-1) the list also holds (-1,0,0) and (0,0,-1),
        /// so both side cells must be walkable too.
        /// </summary>
        private void ExpandNode( PathNode node ) {
              
            KeyValuePair<float , PathNode> queuedEntry = new KeyValuePair<float,PathNode>();
            PathNode newNodeTarget = null;

            foreach ( LoopParameter lp in mStaticExpandParams ) {

                bool nonTraversableAreaDetected = false;

                foreach ( Vec3i v in lp.mOffsetList ) {
                    if ( !IsWalkableIndex( mTerrain , node.x + v.x , node.y + v.y , node.z + v.z , v.x , v.y , v.z ) ) {
                        nonTraversableAreaDetected = true;
                        break;
                    }
                }

                if ( !nonTraversableAreaDetected ) {
                    foreach ( Vec3i v in lp.mAdditionalRequiredNonBlockersList ) {
                        if ( IsBlockedIndex( mTerrain , node.x + v.x , node.y + v.y , node.z + v.z ) ) {
                            nonTraversableAreaDetected = true;
                            break;
                        }
                    }
                }

                if ( nonTraversableAreaDetected ) {
                    continue;
                }

                // The cost and the estimate are filled in below, once the material is known.
                newNodeTarget = new PathNode( node.x + lp.mOffsetList[ 0 ].x , node.y + lp.mOffsetList[ 0 ].y , node.z + lp.mOffsetList[ 0 ].z , node.mCost + lp.mCostOffset, -1 ,node );

                // A target the closed set reports is dropped with no cost comparison, so this
                // route never reopens a closed cell.
                if ( mClosedNodes.Contains( newNodeTarget ) ) {
                   continue;
                }

                // The cube value is masked to its low ten bits before it is used as an index into
                // the per-material cost table.
                int blockAt = mTerrain.GetCubeAt( node.x + lp.mOffsetList[ 0 ].x , node.y + lp.mOffsetList[ 0 ].y , node.z + lp.mOffsetList[ 0 ].z ) & 1023;
                newNodeTarget.mMaterial = blockAt;
                float multiplier = Game1.sDefaultSearchConfig.mPathCost[blockAt];

                // The cost is the parent's cost plus the move's cost times the multiplier of the
                // material moved into. Example: parent cost 3, move cost 1, multiplier 2, distance 5
                // and factor 1 give cost 3 + 1*2 = 5 and estimate 5 + 5*1 = 10.
                newNodeTarget.mCost = node.mCost + lp.mCostOffset * multiplier;
                // The distance uses mPosition, which is still the integer cell position because
                // the half-cube shift is applied only when a path is built.
                newNodeTarget.mEstimatedCosts = newNodeTarget.mCost + SearchHeuristic.EuclidianDistance( newNodeTarget , EndNode ) * mHeuristicFactor;
                
                // if there is a pathnode in open nodes with the same coordinates as newNodeTarget
                if ( mNodeAccessCache.TryGetValue( newNodeTarget , out queuedEntry ) ) {
                    // Only a strictly cheaper route replaces the queued entry; routes of equal or
                    // higher cost are discarded.
                    if ( newNodeTarget.mCost < queuedEntry.Value.mCost ) {
                        // update data in queue is not possible
                        mOpenNodes.Remove( queuedEntry );
                        AddNodeToOpenList( newNodeTarget );
                    }
                }
                else {
                    // This is the first route found to the cell, so it is queued and its pair is
                    // recorded in the cache.
                    AddNodeToOpenList( newNodeTarget );
                }

            }
        }

        /// <summary>
        /// a* is just an enhanced version of dijkstra
        /// </summary>
        /// <returns>
        /// true if the search has finished (path result found or no open nodes left)
        /// false if more steps are needed
        /// </returns>
        public bool Run(int steps) {
            // Each pass uses one step of the budget when it closes and expands a node. With steps
            // of 0 or less the method returns at once. Example: a search needing 120 expansions
            // run as Run(50) returns false twice, then finishes on the third call.
            while (mOpenNodes.Count > 0 && steps > 0) {
                PathNode currentNode = mOpenNodes.DequeueValue();

                if (mFinishTest.Equals(currentNode, EndNode )) {
                    // test for finish
                    // construct callback 
                    mPathResult = new List<PathNode>();
                    // Result nodes are the search's own objects, so the half-cube shift is written
                    // into them. The walk prepends each parent, giving start-first order, and it
                    // stops at the start node, whose parent is null.
                    currentNode.mPosition += cubeHalfOffset;
                    mPathResult.Insert( 0 , currentNode );

                    while (currentNode.mParent != null) {
                        currentNode = currentNode.mParent;
                        currentNode.mPosition += cubeHalfOffset;
                        mPathResult.Insert( 0 , currentNode );
                    }

                    return true;
                }

                // Closing the node before expanding it makes ExpandNode ignore moves back into
                // this cell.
                mClosedNodes.Add(currentNode);
                ExpandNode(currentNode);

                --steps;
            }
            // True when the queue ran empty with no path found; false when the step budget ran out
            // first.
            return mOpenNodes.Count > 0 ? false : true;
        }

        /// <summary>
        /// Adds one debug line for each consecutive pair of path points; a list with fewer than two
        /// nodes draws nothing.
        /// </summary>
        public static void DrawPath( List<PathNode> pathResult ) {
            for ( int idx = 0; idx < pathResult.Count - 1; idx++ ) {
                Game1.Instance.mDebugLines.Add( new DebugLine( pathResult[ idx ].mPosition , pathResult[ idx + 1 ].mPosition , ColorExt.White ) );
            }
        }

    }

    /// <summary>
    /// Ends the search when the node's position equals the end node's. Both are still floored
    /// integer positions at that point, so this is an exact cell match.
    /// </summary>
    public class PositionFoundTest : INodeComparer {

        public PositionFoundTest() {
        }

        public bool Equals( PathNode n1 , PathNode n2 ) {
            return n1.mPosition == n2.mPosition;
        }
    }


    /// <summary>
    /// Ends the search at the first dequeued node whose material is in the list and ignores the end
    /// node. The start node keeps material -1, so it matches only if -1 is listed.
    /// </summary>
    public class MaterialFoundTest : INodeComparer {

        public List<int> mTargetMaterials = new List<int>();

        public MaterialFoundTest( List<int> targetMaterials ) {
            this.mTargetMaterials = targetMaterials;
        }

        public bool Equals( PathNode n1 , PathNode n2 ) {
            return mTargetMaterials.Contains( n1.mMaterial );
        }
    }

    /// <summary>
    /// Ends the search at the first dequeued node whose accumulated cost is strictly above the
    /// target, ignoring the end node.
    /// </summary>
    public class PathCostReachTest : INodeComparer {

        public float mTargetPathCost;

        public PathCostReachTest( float targetPathCost ) {
            mTargetPathCost = targetPathCost;
        }

        public bool Equals( PathNode n1 , PathNode n2 ) {
            return n1.mCost > mTargetPathCost;
        }
    }

    public struct Vec3i {
        public int x;
        public int y;
        public int z;

        public Vec3i(int x_, int y_, int z_) {
            this.x = x_;
            this.y = y_;
            this.z = z_;
        }
    }

    public class SearchConfig {
        public float[] mPathCost;
    }

    /// <summary>
    /// Search node holding its integer cell, the cost so far, the estimate, a parent link used to
    /// rebuild the path, and the material set during expansion.
    /// </summary>
    public class PathNode : IComparable<PathNode> {
        public PathNode mParent;
        public float mEstimatedCosts;
        public float mCost;
        public int x, y, z;
        public Vector3 mPosition;

        public int mMaterial;

        public PathNode(int x_, int y_, int z_, float cost, float estimatedcost, PathNode parent) {
            this.x = x_;
            this.y = y_;
            this.z = z_;

            this.mCost = cost;
            this.mEstimatedCosts = estimatedcost;
            this.mParent = parent;
            mPosition = new Vector3(this.x, this.y, this.z);
            // -1 marks a material not yet read; ExpandNode sets it for each node it creates.
            mMaterial = -1;
        }

        /// <summary>
        /// Floors each component, so -0.5 maps to cell -1 rather than to 0 as a plain cast would.
        /// </summary>
        public PathNode(Vector3 pos, float cost, float estimatedcost, PathNode parent)
            : this((int)Math.Floor(pos.x), (int)Math.Floor(pos.y), (int)Math.Floor(pos.z), cost, estimatedcost, parent) {
        }

        /// <summary>
        /// Orders nodes by estimate only, so nodes with equal estimates compare as 0 whatever their
        /// position.
        /// </summary>
        public int CompareTo(PathNode b) {
            if (mEstimatedCosts < b.mEstimatedCosts) {
                return -1;
            }
            if (mEstimatedCosts > b.mEstimatedCosts) {
                return 1;
            }
            return 0;
        }
    }

	/// <summary>
	/// Two nodes count as equal when their cell coordinates match, so separate node objects for one
	/// cell share a cache slot.
	/// </summary>
	class PathNodeEqualityComparer : IEqualityComparer<PathNode> {
		public bool Equals( PathNode n1 , PathNode n2 ) {
			if (n1.x == n2.x && n1.y == n2.y && n1.z == n2.z) {
				return true;
			}
			else {
				return false;
			}
		}

        public int GetHashCode(PathNode pn) {
            // XOR of the coordinates, which gives equal cells equal hashes as Equals requires; for
            // example, (1,2,3) hashes to 0.
            return (pn.x ^ pn.y ^ pn.z).GetHashCode();
        }
	}

    /// <summary>
    /// Describes one move. The first offset is the target cell, all offsets must be walkable, the
    /// extra list must be free of colliders, and mCostOffset is the base cost before the material
    /// multiplier.
    /// </summary>
    public struct LoopParameter {
        public List<Vec3i> mOffsetList;
        public List<Vec3i> mAdditionalRequiredNonBlockersList;
        public float mCostOffset;
        public LoopParameter(List<Vec3i> offsetList, List<Vec3i> nonBlockersList, float co) {
            // Both lists are copied, so SearchConnection can pass the same list to several moves.
            mOffsetList = new List<Vec3i>(offsetList);
            mAdditionalRequiredNonBlockersList = new List<Vec3i> ( nonBlockersList);
            mCostOffset = co;
        }
    }

    /// <summary>
    /// Lazily created single instance that holds the move table; the constructor is private, so
    /// Instance is the only way to obtain it.
    /// </summary>
    public class SearchConnection {

        private static SearchConnection mInstance = null;
        public static SearchConnection Instance {
            get {
                if(mInstance == null ) {
                    mInstance = new SearchConnection();
                }

                return mInstance;

            }
        }

        /// <summary>
        /// Holds the 16 moves filled in by the constructor; AStarSearch uses this array by
        /// reference.
        /// </summary>
        public LoopParameter[] mStaticExpandParams = new LoopParameter[16];

        SearchConnection() {

            List<Vec3i> noNonBlockers = new List<Vec3i>();

            List<Vec3i> up = new List<Vec3i>();
            up.Add(new Vec3i(0, 2, 0));

            List<Vec3i> left = new List<Vec3i>();
            left.Add(new Vec3i(-1, 1, 0));
            List<Vec3i> right = new List<Vec3i>();
            right.Add(new Vec3i(1, 1, 0));
            List<Vec3i> down = new List<Vec3i>();
            down.Add(new Vec3i(0, 1, -1));
            List<Vec3i> forward = new List<Vec3i>();
            forward.Add(new Vec3i(0, 1, 1));

            List<Vec3i> hl = new List<Vec3i>();
            hl.Add(new Vec3i(-1, 0, 0));
            List<Vec3i> hr = new List<Vec3i>();
            hr.Add(new Vec3i(1, 0, 0));
            List<Vec3i> hd = new List<Vec3i>();
            hd.Add(new Vec3i(0, 0, -1));
            List<Vec3i> hf = new List<Vec3i>();
            hf.Add(new Vec3i(0, 0, 1));

            List<Vec3i> d1 = new List<Vec3i>();
            d1.Add(new Vec3i(-1, 0, -1));
            d1.Add(new Vec3i(-1, 0, 0));
            d1.Add(new Vec3i(0, 0, -1));
            List<Vec3i> d2 = new List<Vec3i>();
            d2.Add(new Vec3i(-1, 0, 1));
            d2.Add(new Vec3i(-1, 0, 0));
            d2.Add(new Vec3i(0, 0, 1));
            List<Vec3i> d3 = new List<Vec3i>();
            d3.Add(new Vec3i(1, 0, -1));
            d3.Add(new Vec3i(1, 0, 0));
            d3.Add(new Vec3i(0, 0, -1));
            List<Vec3i> d4 = new List<Vec3i>();
            d4.Add(new Vec3i(1, 0, 1));
            d4.Add(new Vec3i(1, 0, 0));
            d4.Add(new Vec3i(0, 0, 1));

            List<Vec3i> f1 = new List<Vec3i>();
            f1.Add(new Vec3i(-1, -1, 0));
            List<Vec3i> f2 = new List<Vec3i>();
            f2.Add(new Vec3i(1, -1, 0));
            List<Vec3i> f3 = new List<Vec3i>();
            f3.Add(new Vec3i(0, -1, -1));
            List<Vec3i> f4 = new List<Vec3i>();
            f4.Add(new Vec3i(0, -1, 1));

            List<Vec3i> n1 = new List<Vec3i>();
            n1.Add(new Vec3i(-1, 1, 0));
            List<Vec3i> n2 = new List<Vec3i>();
            n2.Add(new Vec3i(1, 1, 0));
            List<Vec3i> n3 = new List<Vec3i>();
            n3.Add(new Vec3i(0, 1, -1));
            List<Vec3i> n4 = new List<Vec3i>();
            n4.Add(new Vec3i(0, 1, 1));

            // Four straight moves on the same level, each at cost 1.
            mStaticExpandParams[0] = new LoopParameter(hl, noNonBlockers, 1);
            mStaticExpandParams[1] = new LoopParameter(hr, noNonBlockers, 1);
            mStaticExpandParams[2] = new LoopParameter(hd, noNonBlockers, 1);
            mStaticExpandParams[3] = new LoopParameter(hf, noNonBlockers, 1);

            // Four diagonal moves at cost 1.4, each also requiring both side cells to be walkable.
            mStaticExpandParams[4] = new LoopParameter(d1, noNonBlockers, 1.4f);
            mStaticExpandParams[5] = new LoopParameter(d2, noNonBlockers, 1.4f);
            mStaticExpandParams[6] = new LoopParameter(d3, noNonBlockers, 1.4f);
            mStaticExpandParams[7] = new LoopParameter(d4, noNonBlockers, 1.4f);

            // Four moves one cell lower at cost 1. Each needs the cell one up and one across, in
            // the move's direction, to be clear of colliders.
            mStaticExpandParams[8] = new LoopParameter(f1, left, 1);
            mStaticExpandParams[9] = new LoopParameter(f2, right, 1);
            mStaticExpandParams[10] = new LoopParameter(f3, down, 1);
            mStaticExpandParams[11] = new LoopParameter(f4, forward, 1);

            // Four moves one cell higher at cost 2. Each needs the cell two above the current one
            // to be clear.
            mStaticExpandParams[12] = new LoopParameter(n1, up, 2);
            mStaticExpandParams[13] = new LoopParameter(n2, up, 2);
            mStaticExpandParams[14] = new LoopParameter(n3, up, 2);
            mStaticExpandParams[15] = new LoopParameter(n4, up, 2);
        }

    }

    public class SearchHeuristic {
        public SearchHeuristic() {
        }

        /// <summary>
        /// Sum of the absolute coordinate differences; for example, (0,0,0) to (3,4,1) gives 8.
        /// </summary>
        public static float ManhattenDistance(PathNode node, PathNode goal) {
            float dx = Math.Abs(node.x - goal.x);
            float dy = Math.Abs(node.y - goal.y);
            float dz = Math.Abs(node.z - goal.z);

            return dx + dy + dz;
        }

        /// <summary>
        /// Uses x and z only: the straight sum plus (1.41 - 2) times the smaller difference. For dx
        /// 3 and dz 1 this gives 4 - 0.59 = 3.41.
        /// </summary>
        public static float DiagonalDistance(PathNode node, PathNode goal) {
            float dx = Math.Abs(node.x - goal.x);
            float dz = Math.Abs(node.z - goal.z);
            float dd = 1.41f - 2f;

            return dx + dz + dd * Math.Min(dx, dz);
        }

        /// <summary>
        /// Straight-line distance between node positions; this is the term ExpandNode uses.
        /// </summary>
        public static float EuclidianDistance(PathNode node, PathNode goal) {
            return (goal.mPosition - node.mPosition).magnitude;
        }
    }

    class ShortestPath {
        public ShortestPath ( ) {
        }
    }
}
