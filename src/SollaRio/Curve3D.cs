using UnityEngine;

namespace SollaRio
{
    /// <summary>
    /// Vector curve over time made of one Curve1D per axis, so it repeats outside its key range
    /// like Curve1D.
    /// </summary>
    public class Curve3D
    {
        private Curve1D mCurveX;
        private Curve1D mCurveY;
        private Curve1D mCurveZ;

        public Curve3D()
        {
            mCurveX = new Curve1D();
            mCurveY = new Curve1D();
            mCurveZ = new Curve1D();
        }

        /// <summary>
        /// Call this after adding points. AddPoint does not update tangents.
        /// </summary>
        public void SetTangents()
        {
            mCurveX.SetTangents();
            mCurveY.SetTangents();
            mCurveZ.SetTangents();
        }

        public void AddPoint(Vector3 value, float time)
        {
            mCurveX.AddPoint(value.x, time);
            mCurveY.AddPoint(value.y, time);
            mCurveZ.AddPoint(value.z, time);
        }

        public Vector3 GetPointOnCurve(float time)
        {
            return new Vector3(mCurveX.GetPointOnCurve(time), mCurveY.GetPointOnCurve(time), mCurveZ.GetPointOnCurve(time));
        }
    }
}
