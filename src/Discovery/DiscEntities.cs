/*
 * Drives the animals of the game world: a base entity that steers toward path targets, a manager
 * that creates, updates and tracks entities per terrain chunk, and animal subclasses run by small
 * state machines. Each update, EntityManager.Update calls UpdateEntity on every entity. A subclass
 * first advances its state machine, which starts an A* search through InitRandomSearch and walks
 * the result with FollowPath, then calls the base UpdateEntity, which turns and moves the entity
 * toward mTarget and places its model. The manager then moves the entity into the chunk it has
 * reached.
 */
using System;
using SollaRio;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Discovery.AI;

namespace Discovery
{
    /// <summary>
    /// Base Entity Class , all entities of the gameworld
    /// are derived from this base class. Offers some generic 
    /// properties like the meshrepeosentation or position variables
    /// </summary>
    public class BaseEntity : NWCharacterController
    {
        /// <summary>
        /// CreateModel indexes the model array with the type minus one, so Sheep uses slot 0, Goat
        /// 1, Fox 2 and Rabbit 3; Base has no slot, and this order must match that array.
        /// </summary>
        public enum EntityType
        {
            Base,
            Sheep,
            Goat,
            Fox,
            Rabbit
        }
        protected EntityType mEntityType;
        /// <summary>
        /// -1 marks "not counted yet"; the count is computed on the first EntityCount read and
        /// cached afterwards.
        /// </summary>
        protected static int mEntityCount = -1;
        public static int EntityCount
        {
            get
            {
                if (mEntityCount == -1)
                    mEntityCount = Utilities.GetEnumCount(typeof(EntityType));
                return mEntityCount;
            }
        }
        protected Vector3 mTarget = Vector3.zero;
        protected float mSpeed = 1.0f;
        protected float mTargetReactDistance = 5.0f;
        /// <summary>
        /// Compared against 1 minus the dot product in CheckLookAtObject, so 0.35 accepts
        /// directions whose dot with the heading is above 0.65.
        /// </summary>
        protected float mTargetReactFOV = 0.35f;

        public GameObject mModel;
        public Animation mAnimation;

        protected bool mHasTarget;
        /// <summary>
        /// Squared, so arrival means within about 0.32 units of the target horizontally (the square
        /// root of 0.1).
        /// </summary>
        protected float mSquaredDistanceThreshold = 0.1f;
        protected float mSoundDistanceThreshold = 16;

        protected Vector3 mTargetLookAtDir = Vector3.forward;
        protected Vector3 mCurrentLookAtDir = Vector3.forward;
        protected float mAnimationSpeed = 1.0f;


        protected List<PathNode> mPath;
        protected int mPathIndex;

        protected Vector3 mLastStuckPosition = Vector3.zero;
        protected float mLastStuckTest;
        /// <summary>
        /// Every mStuckCheckTimer of accumulated msec, the entity counts as stuck if it moved at
        /// most mStuckThreshold horizontally and less than 1 vertically since the last check.
        /// </summary>
        protected float mStuckCheckTimer = 1.0f;
        protected float mStuckThreshold = 0.5f;

        protected Chunk mCurrentChunk;

        public BaseEntity()
        {
            mEntityType = EntityType.Base;
            mLastStuckTest = 0.0f;
            mStepOffset = 0.55f;
            mHeight = 1.8f;
        }

        public Chunk CurrentChunk
        {
            get { return mCurrentChunk; }
            set { mCurrentChunk = value; }
        }

        /// <summary>
        /// Turns the look direction toward target only when it is closer than mTargetReactDistance
        /// and inside the cone around mDirection; otherwise the entity keeps looking along its
        /// heading.
        /// </summary>
        protected void CheckLookAtObject(Vector3 target)
        {
            Vector3 dirToLink = target - mPosition;

            if (dirToLink.magnitude < mTargetReactDistance)
            {
                dirToLink.Normalize();

                float DdotL = Vector3.Dot(this.mDirection, dirToLink);


                // With 0.35 the dot must exceed 0.65, about 49 degrees off the heading; a target
                // straight behind gives 1 - (-1) = 2 and is ignored.
                if ((1.0f - DdotL) < mTargetReactFOV)
                {
                    mTargetLookAtDir = dirToLink;
                }
                else
                {
                    mTargetLookAtDir = this.mDirection;
                }
            }
            else
            {
                mTargetLookAtDir = this.mDirection;
            }
        }

        protected float mMSec;
        public float MSec
        {
            get { return mMSec; }
            set { mMSec = value; }
        }

        protected int mEntityID;
        public int EntityID
        {
            get { return mEntityID; }
            set { mEntityID = value; }
        }

        public virtual void RemoveModel()
        {
            // Destroys the model immediately rather than at the end of the frame.
            if (mModel != null)
                GameObject.DestroyImmediate(mModel);
        }

        public virtual void CreateModel()
        {
            // Requires a type other than Base, whose index would be -1. mAnimation is null when
            // the clone has no Animation component, and SetAnimation and StopAnimation return
            // early in that case.
            mModel = GameObject.Instantiate(Game1.Instance.mModels[(int)this.mEntityType - 1]) as GameObject;
            mAnimation = mModel.GetComponent<Animation>();
            
        }

        public virtual void Reset()
        {
            mCurrentChunk = null;
        }

        public virtual void SetAnimation(string clipname)
        {
            if (mAnimation == null)
                return;
            // Unity's Animation indexer returns null for an unknown clip name, so the name must
            // match a clip on the model exactly, including case.
            mAnimation[clipname].speed = mAnimationSpeed;
            mAnimation.Play(clipname);
        }

        public virtual void StopAnimation()
        {
            if (mAnimation == null)
                return;

            mAnimation.Stop();
                
        }

        public virtual void AfterAnimationUpdate(float msec)
        {
        }

        public virtual void OnStuck()
        {


        }

       
        public virtual void UpdateEntity(float msec)
        {
            AfterAnimationUpdate(msec);
            // A jump sets an upward speed of 6 only when one is needed and possible, the entity is
            // on the ground, and it is nearly still vertically (under 0.05) or in water.
            if (mJumpNeeded)
            {
                if (Math.Abs(mVelocity.y) < 0.05f || mInWater)
                {
                    if (mJumpPossible)
                    {
                        if(OnGround)
                            mVelocity.y = 6.0f;
                    }
                }
            }
            Vector3 movement = Vector3.zero;
            float MDDot = 1.0f;

            if (mHasTarget)
            {
                movement = mTarget - mPosition;
                // Flattened before normalising, so a target above or below does not change walking
                // speed; an entity standing exactly on its target keeps zero movement.
                movement.y = 0;

                if (movement != Vector3.zero)
                {
                    movement.Normalize();
                }
                // The heading closes the fraction msec*5 of its gap each update: with msec 0.02
                // that is 10%, and from msec 0.2 upward it snaps fully, because Lerp clamps t to
                // 1.
                this.mDirection = Vector3.Lerp(
                    this.mDirection,
                    movement,
                    msec * 5.0f);

                this.mDirection.Normalize();
               
                // check if looking towards the target
                MDDot = Vector3.Dot(this.mDirection, movement);
                // The entity walks only when its heading is within about 32 degrees of the
                // movement direction (dot 0.85); otherwise it turns in place, and the stuck timer
                // does not advance.
                if (MDDot < 0.85)
                {
                    movement = Vector3.zero;
                }
                else
                {
                    mLastStuckTest += msec;
                    if (mLastStuckTest > mStuckCheckTimer)
                    {
                        Vector3 delta = mLastStuckPosition - mPosition;
                        delta.y = 0;

                        if (delta.magnitude <= mStuckThreshold &&
                            Math.Abs(mLastStuckPosition.y - mPosition.y) < 1.0f)
                        {
                            this.OnStuck();

                        }

                        // The sample position is reset at every check, so being stuck is judged
                        // over the last interval only.
                        this.mLastStuckPosition = this.mPosition;
                        mLastStuckTest = 0.0f;
                    }
                }
                movement *= mSpeed;
            }
            this.SimpleMove(movement, msec);

            // The model sits half the height below mPosition; with height 1.8 it is placed 0.9
            // lower.
            this.mModel.transform.position = this.mPosition + new Vector3(0 , -mHeight * 0.5f, 0);

            Vector3 dir = mDirection;
            dir.y = 0.0f;

            // Only yaw: y was removed, so the model never tilts up or down.
            this.mModel.transform.rotation = Quaternion.LookRotation(dir);

            Vector2 chunkPos = Game1.Instance.Terrain.GetChunkXZ(mPosition);

        }


        protected bool InitRandomSearch(Vector3 start, float targetCost)
        {
            // Searches from start back to start with a zero fourth argument and a path-cost goal
            // test, allowing at most 2000 steps.
            start.y -= 0.5f;


            AStarSearch ps = new AStarSearch(
                    Game1.Instance.Terrain,
                    start,
                    start,
                    0,
                    SearchConnection.Instance,
                   new PathCostReachTest(targetCost));

            return RunSearch(ps, 2000);
        }

        protected bool InitPathSearch(Vector3 start, Vector3 target, float heuristicFactor, int steps)
        {
             // Both ends are lowered by half a unit before the search, in the same way as the
             // other two searches lower their start.
             start.y -= 0.5f;
             target.y -= 0.5f;

            AStarSearch ps = new AStarSearch(
                Game1.Instance.Terrain,
                start,
                target,
                1.2f,
                SearchConnection.Instance);

            return RunSearch(ps, steps);
        }


        protected bool InitMaterialSearch(Vector3 start, Vector3 target, List<int> materialTargets, int steps)
        {
            // Only the start is lowered here; the target is passed unchanged to a search that
            // succeeds on reaching one of materialTargets.
            start.y -= 0.5f;
            AStarSearch ps = new AStarSearch(
               Game1.Instance.Terrain,
               start,
               target,
               0,
               SearchConnection.Instance,
               new MaterialFoundTest(materialTargets));

            return RunSearch(ps, steps);
        }

        /// <summary>
        /// Runs next steps of the searcher, if finished sets up a new path
        /// </summary>
        /// <param name="ps"></param>
        protected bool RunSearch(AStarSearch ps, int steps)
        {
            // path finding code
            mPathIndex = 0;
            // mPathIndex is reset even when Run returns false, while mPath and mHasTarget keep
            // their old values.
            if (ps.Run(steps))
            {
                mPath = ps.PathResult;
                // A null or empty result counts as failure, so FollowPath never starts on an empty
                // path.
                if (mPath == null
                    || mPath.Count == 0)
                    return false;

                // Resetting the stuck timer gives the new path a full interval before OnStuck can
                // fire.
                mLastStuckTest = 0.0f;
                mTarget = mPath[mPathIndex].mPosition;
                mHasTarget = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// returns true as long it can follow the path
        /// </summary>
        /// <returns></returns>
        protected bool FollowPath()
        {
            Vector3 ppos = this.mPosition;
            // path finding code
            ppos.y = mTarget.y;
            if ((mTarget - ppos).sqrMagnitude < mSquaredDistanceThreshold)
            {
                // Returning false at the end of the path or at a blocked node is the signal the
                // subclasses use to go idle. mPath must not be null, which holds once RunSearch
                // has succeeded.
                if (mPathIndex < mPath.Count - 1)
                {
                    mPathIndex++;
                    PathNode pn = mPath[mPathIndex];
                    // Each node is checked against the current terrain before it becomes the
                    // target.
                    if (!AStarSearch.IsWalkableIndex(
                        Game1.Instance.Terrain,
                        pn.x,
                        pn.y,
                        pn.z, 0, 0, 0))
                    {
                        return false;
                    }
                    mTarget = pn.mPosition;

                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        public virtual string ToString()
        {
            // Writes the type as its integer value, then position and rotation, the three parts
            // CreateEntities reads back.
            String position = TypeUtilities.ValueStringConverter.ConvertToString(mPosition);
            String rotation = TypeUtilities.ValueStringConverter.ConvertToString(mRotation);
            String typeStr = ((int)mEntityType).ToString();
            return typeStr + "," + position + "," + rotation;
        }

    }


    /// <summary>
    /// Manages all BaseEntities, the Entity Manager destroys or creates entities if they are
    /// near or far away from the player. 
    /// Always keep the entityManager updated with setPlayerPosition
    /// </summary>
    public class EntityManager
    {
        private Terrain mTerrain;
        private List<BaseEntity> mEntities = new List<BaseEntity>();
        public List<BaseEntity> Entities
        {
            get { return mEntities; }
        }

        protected float mMSec;
        public float MSec
        {
            get { return mMSec; }
        }

        /// <summary>
        /// Next id to hand out; it grows by one for each created entity and restarts at 0 on Reset.
        /// </summary>
        private int gEntityID;

        public EntityManager(Terrain ter)
        {
            mTerrain = ter;
        }

        public void Reset()
        {
            // Every chunk's entity list is emptied before the models are destroyed, so no chunk
            // keeps an entity the manager no longer holds.
            foreach (Chunk c in mTerrain.ChunkIndexMap.Values)
            {
                c.mChunkMetaData.mEntities.Clear();
            }
            foreach (BaseEntity be in mEntities)
            {
                be.RemoveModel();
            }
            mEntities.Clear();
            gEntityID = 0;
        }

        public bool RemoveEntity(BaseEntity be)
        {
            // The model is destroyed even when the entity was not in the list; the result is false
            // in that case.
            be.RemoveModel();
            return mEntities.Remove(be);
        }

        public void AddEntity(BaseEntity be)
        {
            mEntities.Add(be);

            // Seeding mLastPosition gives Update a valid position to fall back to if the first
            // move leaves all chunks.
            be.mLastPosition = be.mPosition;

            Chunk newParent = mTerrain.GetChunkByPosition(be.mPosition);
            // Only CurrentChunk is set; the chunk's own list is not changed here. Update throws
            // InvalidOperationException when the entity later changes chunk unless it is already
            // in its old chunk's list.
            be.CurrentChunk = newParent;
        }

        private List<int> activeIDs = new List<int>();
       

        public BaseEntity CreateEntity(BaseEntity.EntityType type)
        {
            BaseEntity res = null;
            // Base, and any number outside the listed types, throws.
            switch (type)
            {
                case BaseEntity.EntityType.Sheep:
                    res = new Sheep();
                    break;
                case BaseEntity.EntityType.Goat:
                    res = new Goat();
                    break;
                case BaseEntity.EntityType.Fox:
                    res = new Fox();
                    break;
                case BaseEntity.EntityType.Rabbit:
                    res = new Rabbit();
                    break;
                default:
                    throw new NotImplementedException("Unknown entity type ( " + type.ToString() + " )");
            }
            
            // The counter advances only after CreateModel returns, so a failed model creation uses
            // up no id.
            res.EntityID = gEntityID;
            res.CreateModel();
            gEntityID++;

            return res;
        }

        public List<BaseEntity> CreateEntities(string initString)
        {
            List<BaseEntity> entities = new List<BaseEntity>();

            // For "4,1.5,10,2,0,90,0;" this gives a Rabbit at (1.5, 10, 2) with rotation (0, 90,
            // 0); the empty piece after the trailing semicolon is skipped.
            String[] strEntities = initString.Split(";".ToCharArray());
            // The invariant culture makes '.' the decimal separator whatever the machine's locale
            // is.
            CultureInfo ci    = CultureInfo.InvariantCulture;
               
            foreach (String str in strEntities)
            {
                if (str == String.Empty)
                    continue;

                // Fewer than seven pieces throws IndexOutOfRangeException, and a bad number throws
                // FormatException; entities created before that point stay added.
                String[] vs = str.Split(",".ToCharArray());
               
                BaseEntity.EntityType type = (BaseEntity.EntityType)(Int32.Parse(vs[0],ci));
                    
                BaseEntity be = CreateEntity(type);
                Vector3 position = new Vector3(
                    float.Parse(vs[1], ci),
                    float.Parse(vs[2], ci), 
                    float.Parse(vs[3], ci));


                Vector3 rotation = new Vector3(
                    float.Parse(vs[4], ci),
                    float.Parse(vs[5], ci), 
                    float.Parse(vs[6], ci));
                    

                // The model is created inside CreateEntity, before these values are set.
                be.mPosition = position;
                be.mLastPosition = position;
                be.mRotation = rotation;

                entities.Add(be);
                AddEntity(be);
            }

            return entities;
        }

        internal bool mPaused = false;

        public void Update(float msec)
        {
            // While paused, every entity still updates, but with a step of 0.001 instead of the
            // real one.
            if (mPaused == true)
            {
                msec = 0.001f;
            }

            mMSec += msec;
            foreach (BaseEntity be in mEntities)
            {
                Chunk old = be.CurrentChunk;

                // An entity without a chunk takes the chunk at its position; if there is none, it
                // is skipped this update and does not move.
                if (old == null)
                {
                    old = mTerrain.GetChunkByPosition(be.mPosition);
                    if (old == null)
                        continue;
                }

                be.UpdateEntity(msec);


                Chunk newC = mTerrain.GetChunkByPosition(be.mPosition);

                if (newC == null)
                {
                    // Leaving every chunk undoes the move by restoring the last position.
                    be.mPosition = be.mLastPosition;
                    continue;
                }

                if (old != newC)
                {
                    be.CurrentChunk = newC;
                    
                    // The entity must be in its old chunk's list, or the move throws
                    // InvalidOperationException before it is added to the new chunk.
                    if (old.mChunkMetaData.mEntities.Remove(be) != true)
                        throw new InvalidOperationException();

                    newC.mChunkMetaData.mEntities.Add(be);
                }
            }
        }

    }

    /// <summary>
    /// Contains code for rabbit movement and behaviour
    /// </summary>
    public class Rabbit : BaseEntity
    {
        private String mRabbitSound;

        // rabbit sound
        private float mLastSoundTime = 0;
        private float mNextSoundTime = 0;

        // give the rabbit some rest
        private float mLastStateChange = 0;
        private float mNextStateChange = 0;

        private enum RabbitFSM
        {
            Idle,
            SearchNewTarget,
            Walking,
        }

        // start state
        private RabbitFSM mCurrentState = RabbitFSM.Idle;
        private bool firstTarget = true;

        public Rabbit()
        {
            mEntityType = EntityType.Rabbit;
            mSpeed = 3f;
            mAnimationSpeed = 1f;

            mDirection = Vector3.back;

            mEnableGravity = true;

        }

        /// <summary>
        /// Only a walking rabbit reacts. It searches again on the next update, and since mHasTarget
        /// stays true, the base keeps steering toward the old target until then.
        /// </summary>
        public override void OnStuck()
        {
            if (mCurrentState == RabbitFSM.Walking)
            {
                mCurrentState = RabbitFSM.SearchNewTarget;
            }
        }

        public override void UpdateEntity(float msec)
        {
            mLastSoundTime += msec;
            mLastStateChange += msec;
            
            // Cycle: Idle waits a random time, SearchNewTarget then looks for a path, Walking
            // follows it and falls back to Idle. The first update leaves Idle at once, because the
            // wait starts at 0.
            switch (mCurrentState)
            {
                case RabbitFSM.SearchNewTarget:
                    // no target and idle, get a new one
                    
                    if (InitRandomSearch(
                                this.mPosition,
                                (float)(20.0 * Game1.Instance.Terrain.NonDetermRand.NextDouble())))
                    {
                        mCurrentState = RabbitFSM.Walking;
                        SetAnimation("walk");

                    }
                    else
                    {

                    }
                    break;
                case RabbitFSM.Walking:
                    
                    if (!FollowPath())
                    {
                        mCurrentState = RabbitFSM.Idle;
                        mHasTarget = false;
                        mLastStateChange = 0;
                        // Rabbits rest for a random 0 to 2, shorter than the 0 to 5 used by foxes
                        // and sheep.
                        mNextStateChange = (float)Game1.Instance.Terrain.NonDetermRand.NextDouble() * 2.0f;
                        SetAnimation("idle");
                    }
                    break;
               
                 default:
                    
                    if (mLastStateChange > mNextStateChange)
                    {
                        mLastStateChange = 0;
                        mCurrentState = RabbitFSM.SearchNewTarget;
                    }
                    break;
            }

            // The base update runs after the state machine, so a target chosen in this update is
            // steered toward in the same update.
            base.UpdateEntity(msec);
        }
    }

    /// <summary>
    /// contains code for fox movement and behaviour
    /// </summary>
    public class Fox : BaseEntity
    {
        private Microsoft.Xna.Framework.Audio.SoundEffect mFoxSound;

        // fox sound
        private float mLastSoundTime = 0;
        private float mNextSoundTime = 0;

        // give the fox some rest
        private float mLastStateChange = 0;
        private float mNextStateChange = 0;

        private enum FoxFSM
        {
            Idle,
            SearchNewTarget,
            Walking,
        }

        // start state
        private FoxFSM mCurrentState = FoxFSM.Idle;

        public Fox()
        {
            mEntityType = EntityType.Fox;
            mSpeed = 2f;

            mAnimationSpeed = 0.75f;

            mDirection = Vector3.back;
            
            mEnableGravity = true;

        }

        /// <summary>
        /// Same reaction as the rabbit: only a walking fox searches again, on the next update.
        /// </summary>
        public override void OnStuck()
        {
            if (mCurrentState == FoxFSM.Walking)
                mCurrentState = FoxFSM.SearchNewTarget;
        }

        public override void UpdateEntity(float msec)
        {
            mLastSoundTime += msec;
            mLastStateChange += msec;
            
            switch (mCurrentState)
            {
                case FoxFSM.SearchNewTarget:
                   
                    if (InitRandomSearch(
                                mPosition,
                                (float)(20.0 * Game1.Instance.Terrain.NonDetermRand.NextDouble())))
                    {
                        mCurrentState = FoxFSM.Walking;
                        // Fox clip names are capitalised ("Walk", "Idle"), unlike the sheep and
                        // rabbit clips, and must match the fox model.
                        SetAnimation("Walk");
                    }
                    else
                    {

                    }
                    break;
                case FoxFSM.Walking:
                    // path finding code
                    if (!FollowPath())
                    {
                        mCurrentState = FoxFSM.Idle;
                        mHasTarget = false;
                        mLastStateChange = 0;
                        // The rest time is random in [0, 5) before the next search.
                        mNextStateChange = (float)Game1.Instance.Terrain.NonDetermRand.NextDouble() * 5.0f;
                        SetAnimation("Idle");
                    }
                    break;
                default:
                    if (mLastStateChange > mNextStateChange)
                    {
                        mLastStateChange = 0;
                        mCurrentState = FoxFSM.SearchNewTarget;
                    }
                    break;
            }

            base.UpdateEntity(msec);
        }
    }

    public class Goat : Sheep
    {
        /// <summary>
        /// Runs after the Sheep constructor, so the Goat type, which uses model slot 1, replaces
        /// the sheep's; it keeps all sheep behaviour, including the sheep sound.
        /// </summary>
        public Goat()
        {
            mEntityType = EntityType.Goat;
            mAnimationSpeed = 1.5f;

        }
    }

    /// <summary>
    /// Sheep Implementation which basically makes the sheep walk around
    /// </summary>
    public class Sheep : BaseEntity
    {

        private String mSheepSound;

        // sheep sound
        private float mLastSoundTime = 0;
        private float mNextSoundTime = 0;

        // give the sheep some rest
        private float mLastStateChange = 0;
        private float mNextStateChange = 0;

        private enum SheepFSM
        {
            Idle,
            SearchNewTarget,
            SearchNewTarget_Old,
            Walking,
        }

        // start state
        private SheepFSM mCurrentState = SheepFSM.Idle;

        public Sheep()
        {
            mEntityType = EntityType.Sheep;
            mSheepSound = "sheepsound";
            mSpeed = 1f;
            mAnimationSpeed = 1.5f;
            mDirection = Vector3.back;
            mEnableGravity = true;
        }

        public override void AfterAnimationUpdate(float msec)
        {

        }

        /// <summary>
        /// Runs every update but acts only once the random interval has passed; the interval
        /// restarts whether or not the player was close enough to hear.
        /// </summary>
        private void PlaySound()
        {
            // play random sound stream for this sheep if the player is near
            if (mLastSoundTime > mNextSoundTime)
            {
                // calc distance
                Vector3 playerPos = Game1.Instance.mPlayer.transform.position;

                // The 16 threshold is in world units. The volume passed to Play scales from 0 to 1
                // with distance.
                float distance = (this.mPosition - playerPos).magnitude;
                float volume = distance / mSoundDistanceThreshold;

                if (distance < mSoundDistanceThreshold)
                {
                    var go = AudioController.Play(mSheepSound,volume,0,0);
                    // Play can return null, so pitch and pan are set only when a sound object came
                    // back.
                    if (go != null)
                    {
                        // Pitch is random in [0.7, 1.3).
                        go.pitch = ((float)Game1.Instance.Terrain.NonDetermRand.NextDouble() * 0.6f + 0.7f);
                        go.pan = 0;
                    }
                }

                // The next sound comes after a random 3 to 8.
                mNextSoundTime = (float)Game1.Instance.Terrain.NonDetermRand.NextDouble() * 5.0f + 3.0f;
                mLastSoundTime = 0;
            }
        }

        public override void OnStuck()
        {
            if (mCurrentState == SheepFSM.Walking)
                mCurrentState = SheepFSM.SearchNewTarget;
        }

        public override void UpdateEntity(float msec)
        {
            mLastSoundTime += msec;
            mLastStateChange += msec;
            // The sound timer is checked before the state machine on every update, whatever the
            // state.
            PlaySound();

            switch (mCurrentState)
            {
               
                case SheepFSM.SearchNewTarget:
                    // no target and idle, get a new one
                    if (InitRandomSearch(
                                mPosition,
                                (float)(20.0 * Game1.Instance.Terrain.NonDetermRand.NextDouble())))
                    {
                        mCurrentState = SheepFSM.Walking;
                        SetAnimation("walk");
                    }
                    else
                    {

                    }
                    break;
                case SheepFSM.SearchNewTarget_Old:
                    // no target and idle, get a new one
                    Vector3 newSheepTargetCenter = Game1.Instance.Terrain.NonDetermRand.NextVector() * 16f;
                    this.mTarget = this.mPosition + newSheepTargetCenter;

                    Chunk c = Game1.Instance.Terrain.GetChunkByPosition(this.mTarget);

                    if (c == null)
                    {
                        mCurrentState = SheepFSM.Idle;
                        mNextStateChange = (float)Game1.Instance.Terrain.NonDetermRand.NextDouble() * 5.0f;
                        mLastStateChange = 0;

                        // This early return, like the one for height 0, skips base.UpdateEntity,
                        // so the sheep neither moves nor updates its model this update.
                        return;
                    }

                    mTarget.y = c.GetXZHeight(
                        (int)(mTarget.x - c.mChunkPositionOffset.x),
                        (int)(mTarget.z - c.mChunkPositionOffset.z));

                    // A height of 0 leaves the state unchanged, so another point is tried on the
                    // next update.
                    if (mTarget.y == 0)
                        return;

                    if (InitPathSearch(this.mPosition, this.mTarget, 1.2f, 100))
                    {
                        mCurrentState = SheepFSM.Walking;
                        SetAnimation("walk");

                    }
                    break;
                case SheepFSM.Walking:
                    // path finding code
                    if (!FollowPath())
                    {
                        mCurrentState = SheepFSM.Idle;
                        mHasTarget = false;
                        mLastStateChange = 0;
                        mNextStateChange = (float)Game1.Instance.Terrain.NonDetermRand.NextDouble() * 5.0f;
                        SetAnimation("idle");
                    }
                    break;
                default:
                    if (mLastStateChange > mNextStateChange)
                    {
                        mLastStateChange = 0;

                        mCurrentState = SheepFSM.SearchNewTarget;
                    }
                    break;
            }

            base.UpdateEntity(msec);
        }


    }
}
