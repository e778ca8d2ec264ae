/*
 * Plain holders for debug drawing: an axis-aligned box, a line segment and a text label, each with
 * a colour. The box and the line expose Draw, which passes their stored fields to a private
 * drawing method. The text holder only carries position, text, size and colour, and starts as
 * empty yellow text.
 */
using System;
using UnityEngine;
using SollaRio;
using Microsoft.Xna;
using BoundingBox = Microsoft.Xna.Framework.BoundingBox;

namespace Discovery.DebugCode
{
    public class DebugBox
    {
        public BoundingBox mAABB;
        public Color mColor;

        /// <summary>
        /// Leaves the box and colour at their default values until the fields are set directly.
        /// </summary>
        public DebugBox()
        {

        }

        public DebugBox(Vector3 min, Vector3 max, Color col)
        {
            // The box is built from its min and max corners, so min should not exceed max on any
            // axis.
            mAABB = new BoundingBox(min, max);
            mColor = col;
        }

        public DebugBox(BoundingBox bb, Color col)
        {
            mAABB = bb;
            mColor = col;
        }

        public void Draw()
        {
            DrawBoundingBox(mAABB, mColor);
        }

        private void DrawBoundingBox(BoundingBox bb, Color col)
        {
          
        }
    }

    public class DebugLine
    {
        public Vector3 mStart;
        public Vector3 mEnd;
        public Color mColor;

        public DebugLine()
        {

        }

        public DebugLine(Vector3 start, Vector3 end, Color col)
        {
            mStart = start;
            mEnd = end;
            mColor = col;
        }

        public void Draw()
        {
            DrawLine(mStart, mEnd, mColor);
        }

        private void DrawLine( Vector3 start, Vector3 end, Color col)
        {
           
        }
    }

    public class DebugText
    {
        public Vector3 mPosition;
        public string mText = String.Empty;
        public Color mColor = Color.yellow;
        /// <summary>
        /// Stays 0 when the parameterless constructor is used.
        /// </summary>
        public float mSize;

        public DebugText()
        {

        }

        public DebugText(Vector3 position, string text, float size, Color col)
        {
            mPosition = position;
            mText = text;
            mSize = size;
            mColor = col;
        }
    }

}
