// Stand-in for the XNA Framework's Curve: keys sorted by position, Hermite interpolation between
// them with each key's tangents, and Constant or Cycle behaviour outside the key range.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Only Constant and Cycle exist here. XNA's CurveLoopType also has CycleOffset, Oscillate and
    /// Linear.
    /// </summary>
    public enum CurveLoopType
    {
        Constant,
        Cycle
    }

    /// <summary>
    /// There is no Continuity here, so every segment is interpolated smoothly. In XNA, a key set to
    /// Step holds its value instead.
    /// </summary>
    public class CurveKey
    {
        public float Position { get; private set; }
        public float Value { get; set; }
        public float TangentIn { get; set; }
        public float TangentOut { get; set; }

        public CurveKey(float position, float value)
        {
            Position = position;
            Value = value;
        }
    }

    public class CurveKeyCollection : Collection<CurveKey>
    {
        // Keys stay ordered by position; a key with an equal position goes after the existing ones.
        protected override void InsertItem(int index, CurveKey item)
        {
            int at = Count;
            while (at > 0 && this[at - 1].Position > item.Position)
                at--;
            base.InsertItem(at, item);
        }
    }

    public class Curve
    {
        public CurveKeyCollection Keys { get; private set; }
        public CurveLoopType PreLoop { get; set; }
        public CurveLoopType PostLoop { get; set; }

        public Curve()
        {
            Keys = new CurveKeyCollection();
        }

        public float Evaluate(float position)
        {
            if (Keys.Count == 0)
                return 0.0f;
            if (Keys.Count == 1)
                return Keys[0].Value;

            CurveKey first = Keys[0];
            CurveKey last = Keys[Keys.Count - 1];
            float span = last.Position - first.Position;

            if (position < first.Position)
            {
                if (PreLoop == CurveLoopType.Constant || span <= 0)
                    return first.Value;
                position = Wrap(position, first.Position, span);
            }
            else if (position > last.Position)
            {
                if (PostLoop == CurveLoopType.Constant || span <= 0)
                    return last.Value;
                position = Wrap(position, first.Position, span);
            }

            for (int i = 0; i < Keys.Count - 1; i++)
            {
                CurveKey k0 = Keys[i];
                CurveKey k1 = Keys[i + 1];
                if (position > k1.Position)
                    continue;

                float length = k1.Position - k0.Position;
                if (length <= 0)
                    return k1.Value;

                float t = (position - k0.Position) / length;
                float t2 = t * t;
                float t3 = t2 * t;
                return (2 * t3 - 3 * t2 + 1) * k0.Value
                    + (t3 - 2 * t2 + t) * k0.TangentOut
                    + (-2 * t3 + 3 * t2) * k1.Value
                    + (t3 - t2) * k1.TangentIn;
            }
            return last.Value;
        }

        private static float Wrap(float position, float start, float span)
        {
            float offset = (position - start) % span;
            if (offset < 0)
                offset += span;
            return start + offset;
        }
    }
}
