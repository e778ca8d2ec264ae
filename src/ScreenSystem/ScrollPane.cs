/*
 * Implements a touch-dragged scrolling container: children added through Add keep pane-local
 * positions, and RecalcActiveArea keeps a bounding rectangle around them. A press inside the pane
 * claims that input location. While it is held, Update turns the drag offset into a scroll target,
 * eases mScrollPos toward it and clamps the result so the content stays within the pane. Draw
 * offsets each child by the pane position plus the scroll, only while that child draws. On
 * release, a short drag counts as a tap and is forwarded to the children in pane-local
 * coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using SollaRio;
using Microsoft.Xna.Framework;

namespace ScreenSystem
{
    /// <summary>
    /// Quick and dirty scrollpane implementation
    /// 
    /// sizes and positions in screen dimensions
    /// 
    /// </summary>
    public class ScrollPane : ScreenObject2D
    {
        #region Members

        /// <summary>
        /// The active area, this is the area origin in which the widgets are sitting
        /// </summary>
        private QuadRender mActiveArea;

        /// <summary>
        /// The pane area, this is the area sitting still.
        /// </summary>
        private QuadRender mPaneArea;

        private Texture guiTexture;

        private int index;

        private List<ScreenObject2D> mScrollPaneObjects = new List<ScreenObject2D>();

        private Vector2 mRectMin = Vector2.zero;

        private Vector2 mRectMax = Vector2.zero;

        private Vector3 mScrollPos = Vector3.zero;

        private Vector3 mScroll = Vector3.zero;

        private Vector3 mScrollStart = Vector3.zero;

        #endregion

        #region Construction

        public ScrollPane(float width, float height, float ratio, float depth, Texture guiTex)
            : base(width, height, depth, guiTex)
        {
            guiTexture = guiTex;
            mActiveArea = new QuadRender();
            mPaneArea = new QuadRender();
        }

        #endregion

        #region Properties

        /// <summary>
        /// all scroll pane objects.
        /// </summary>
        private List<ScreenObject2D> ScrollPaneObjects
        {
            get { return mScrollPaneObjects; }
        }

        #endregion

        /// <summary>
        /// Adds the specified object.
        /// </summary>
        /// <param name="obj">The object.</param>
        public void Add(ScreenObject2D obj)
        {
            mScrollPaneObjects.Add(obj);

            RecalcActiveArea();
        }

        /// <summary>
        /// Clears scroll pane list.
        /// </summary>
        public void Clear()
        {
            mScrollPaneObjects.Clear();

            RecalcActiveArea();
        }


        private void RecalcActiveArea()
        {
            // An empty pane collapses the content rectangle to the origin and leaves mScroll as it
            // was.
            if (mScrollPaneObjects.Count == 0)
            {
                mRectMin = Vector2.zero;
                mRectMax = Vector2.zero;
                return;
            }

            int index = 0;
            // Width and Height are treated as half-extents around Position. Example: a child at
            // (0.1, 0.2) with Width 0.05 and Height 0.03 spans (0.05, 0.17) to (0.15, 0.23).
            float minx = mScrollPaneObjects[index].Position.x - mScrollPaneObjects[index].Width;
            float miny = mScrollPaneObjects[index].Position.y - mScrollPaneObjects[index].Height;

            float maxx = mScrollPaneObjects[index].Position.x + mScrollPaneObjects[index].Width;
            float maxy = mScrollPaneObjects[index].Position.y + mScrollPaneObjects[index].Height;


            for (index = 1; index < mScrollPaneObjects.Count; ++index)
            {
                ScreenObject2D tempObj = mScrollPaneObjects[index];
                float tempMinX = tempObj.Position.x - tempObj.Width;
                float tempMinY = tempObj.Position.y - tempObj.Height;

                float tempMaxX = tempObj.Position.x + tempObj.Width;
                float tempMaxY = tempObj.Position.y + tempObj.Height;
                minx = Math.Min(tempMinX, minx);
                maxx = Math.Max(tempMaxX, maxx);
                miny = Math.Min(tempMinY, miny);
                maxy = Math.Max(tempMaxY, maxy);
            }

            mRectMin = new Vector2(minx, miny);
            mRectMax = new Vector2(maxx, maxy);

            mScroll = new Vector3(mRectMax.x, mRectMax.y,0.0f);
            mScroll.y = -mScroll.y;
        }

        /// <summary>
        /// Releases resources
        /// </summary>
        public override void Dispose()
        {

        }

        /// <summary>
        /// Handles being pressed
        /// </summary>
        /// <param name="inputloc">The InputLocation</param>
        /// <returns>Vector3, position in shader transform space</returns>
        public override bool OnPressed(InputLocation inputloc)
        {
            if (!mEnabled)
                return false;
            
            bool hit = (ContainsPoint(inputloc.Location) == Microsoft.Xna.Framework.ContainmentType.Contains);
            if (hit && mAssignedInputLocation == null)
            {
                // Only the first touch inside the pane is tracked. The drag is measured from
                // mScrollStart, which is the scroll in place when the touch began.
                mAssignedInputLocation = inputloc;
                mAssignedInputLocation.InputLocationStateChanged += new EventHandler<InputLocationStateChangedEventArgs>(mAssignedInputLocation_InputLocationStateChanged);
                mScrollStart = mScrollPos ;
                mScroll = Vector3.zero;
                return true;
            }
            else
            {
                // Any press that misses the pane, or that arrives while another touch is held,
                // settles mScrollPos at the scroll it was easing to.
                mScrollPos = mScrollStart + mScroll;
            }
            return false;
        }

        /// <summary>
        /// Updates the specified msec.
        /// </summary>
        /// <param name="msec">The msec.</param>
        public void Update(float msec)
        {

            // The box is rebuilt every frame in pane-local space, centred on the origin with
            // half-extents Width and Height, so size changes take effect without any other call.
            mBoundingBox = new BoundingBox(new Vector3(-Width,
                                                              -Height,
                                                              -1.0f),

                                                  new Vector3(Width,
                                                              Height,
                                                              1.0f));
            // Easing runs even while the pane is disabled. Unity's Vector3.Lerp clamps t to [0,
            // 1], so once 20 * msec reaches 1 (msec 0.05) the position snaps straight to the
            // target.
            mScrollPos = Vector3.Lerp(mScrollPos, mScroll + mScrollStart, 20f * msec);
            if (!mEnabled)
                return;

           
            if (mAssignedInputLocation != null)
            {
                mScroll = mAssignedInputLocation.Location - mAssignedInputLocation.StartLocation;

            }

            // X is held in [Max.x − rectMax.x, Min.x − rectMin.x]. Example: pane Width 0.3 with
            // content x from −0.2 to 0.8 gives [−0.5, −0.1]. At −0.1 the content's left edge meets
            // the pane's left edge; at −0.5 its right edge meets the pane's right edge. When the
            // content is narrower than the pane the range inverts, and the second check, applied
            // last, wins and pins the left edge.
            if (mScrollPos.x < mBoundingBox.Max.x - (mRectMax.x))
            {
                mScrollPos.x = mBoundingBox.Max.x - (mRectMax.x);
            }

            if (mScrollPos.x > mBoundingBox.Min.x - (mRectMin.x))
            {
                mScrollPos.x = mBoundingBox.Min.x - (mRectMin.x);
            }

            // Y uses the same bounds, but the Max-based check comes last. Content shorter than the
            // pane therefore ends with its max y aligned to the pane's max y.
            if (mScrollPos.y > mBoundingBox.Min.y - (mRectMin.y))
            {
                mScrollPos.y = mBoundingBox.Min.y - (mRectMin.y);
            }

            if (mScrollPos.y < mBoundingBox.Max.y - (mRectMax.y))
            {
                mScrollPos.y = mBoundingBox.Max.y - (mRectMax.y);
            }
        }

        /// <summary>
        /// Draws this instance.
        /// </summary>
        public override void Draw()
        {
            int wwidth = Screen.width;
            int wheight = Screen.height;

            // Converts the box to pixels. Example: Width 0.3 at Position.x 0.5 on a
            // 1000-pixel-wide screen gives a width of 600 and x = (−0.3 + 0.5) × 1000 = 200.
            int width = (int)((mBoundingBox.Max.x - mBoundingBox.Min.x) * wwidth);
            int x = (int)(mBoundingBox.Min.x * wwidth + Position.x * wwidth);

            int height = (int)((mBoundingBox.Max.y - mBoundingBox.Min.y) * wheight);
            int y = (int)(mBoundingBox.Min.y * wheight + Position.y * wheight);

            
            List<Vector3> positions = new List<Vector3>();

            foreach (ScreenObject2D obj in mScrollPaneObjects)
            {
                positions.Add(obj.Position);
            }

            Vector2 position = new Vector2(Position.x, Position.y);
            Vector2 position2 = new Vector2(mScrollPos.x, mScrollPos.y);

            GUI.matrix = Matrix4x4.identity;

            Rect scrollviewRect = new Rect(x, y, width, height);
            // The scroll view's scroll position is always zero and its view rect equals the
            // visible rect, so the visible scrolling comes from the child offsets below.
            GUI.BeginScrollView(scrollviewRect, Vector3.zero, scrollviewRect);
            int i = 0;

            foreach (ScreenObject2D obj in mScrollPaneObjects)
            {
                // Each child is moved to the pane position plus the scroll plus its local
                // position, shifted by −1 in z, drawn, and then restored from the saved list.
                // Stored positions therefore stay pane-local for RecalcActiveArea and for tap hit
                // tests.
                obj.Position = this.Position + mScrollPos + obj.Position + new Vector3(0.0f, 0.0f, -1.0f); ;

                obj.Draw();

                obj.Position = positions[i];

                ++i;

            }

            GUI.matrix = Matrix4x4.identity;
            GUI.EndScrollView(false);

            InputSimplifier.DrawStringInternal(mScrollPos.ToString(), new Vector3(0.5f, 0.1f, 0.0f), 1, 1.0f, InputSimplifier.Instance.MainStyle);
        }

        /// <summary>
        /// Handles a change in input state.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SollaRio.InputLocationStateChangedEventArgs"/> instance containing the event data.</param>
        protected void mAssignedInputLocation_InputLocationStateChanged(object sender, InputLocationStateChangedEventArgs e)
        {
            if (e.NewState == InputState.Released)
            {
                mAssignedInputLocation.InputLocationStateChanged -= new EventHandler<InputLocationStateChangedEventArgs>(mAssignedInputLocation_InputLocationStateChanged);

                float mag = mScroll.sqrMagnitude;

                // A drag whose squared length is under 0.005 (a length of about 0.071) is a tap.
                // For example, 0.05 sideways gives 0.0025 and taps, while 0.08 gives 0.0064 and
                // does not.
                if (mag < 0.005f)
                {

                    // Converts the release point into pane-local coordinates by removing the pane
                    // position and the current scroll, which matches how children store their
                    // positions. Children receive it in list order until one accepts.
                    InputLocation tempLoc = new InputLocation(mAssignedInputLocation.Location - mScrollPos - Position, this.MSec);
                    tempLoc.InputState = InputState.Pressed;

                    foreach (ScreenObject2D screenObject in mScrollPaneObjects)
                    {
                        if (screenObject.OnPressed(tempLoc))
                            break;
                    }

                    tempLoc.InputState = InputState.Released;

                }



                mAssignedInputLocation = null;

            }
        }
    }
}
