/*
 * Wraps an XNA Curve whose keys repeat in both directions. Callers add keys with AddPoint(value,
 * time), call SetTangents after the last key so each key's tangents come from its index
 * neighbours, then sample with GetPointOnCurve.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using UnityEngine;

namespace SollaRio
{
    class Curve1D
    {
        public Curve curveX = new Curve();

        public Curve1D()
        {
            // Cycle at both ends makes Evaluate wrap times outside the key range back into it
            // instead of clamping them.
            curveX.PostLoop = CurveLoopType.Cycle;
            curveX.PreLoop = CurveLoopType.Cycle;
        }

        public void SetTangents()
        {
            CurveKey prev, cur, next;
            int prevID, nextID;

            for (int i = 0; i < curveX.Keys.Count; i++)
            {
                // Calculate the indexes of the previous, current, and next control points
                prevID = i - 1;
                // The first and last keys reuse themselves as the missing neighbour, so a lone key
                // gets dv = 0 and flat tangents.
                if (prevID < 0) prevID = i;

                nextID = i + 1;
                if (nextID == curveX.Keys.Count) nextID = i;

                // Set the previous, current, and next control points
                prev = curveX.Keys[prevID];
                next = curveX.Keys[nextID];
                cur = curveX.Keys[i];

                SetCurveKeyTangent(ref prev, ref cur, ref next);

                // Set the current curve
                curveX.Keys[i] = cur;
            }
        }

        private static void SetCurveKeyTangent(ref CurveKey prev, ref CurveKey cur, ref CurveKey next)
        {
            float dt = next.Position - prev.Position;
            float dv = next.Value - prev.Value;
            if (Math.Abs(dv) < float.Epsilon)
            {
                cur.TangentIn = 0f;
                cur.TangentOut = 0f;
            }
            else
            {
                // Each side scales the change between the two neighbours by its own span.
                // Neighbours at 0 and 3 with values 0 and 6, around a key at 1, give TangentIn
                // 6*1/3 = 2 and TangentOut 6*2/3 = 4.
                cur.TangentIn = dv * (cur.Position - prev.Position) / dt;
                cur.TangentOut = dv * (next.Position - cur.Position) / dt;
            }
        }

        public void AddPoint(float value, float time)
        {
            curveX.Keys.Add(new CurveKey(time, value));
        }

        public float GetPointOnCurve(float time)
        {
            return curveX.Evaluate(time);
        }
    }
}
