/*
 * Keeps time-keyed position and rotation curves for a camera and samples both as time advances.
 */
using UnityEngine;

namespace SollaRio
{
    public class CameraPath
    {
		private Curve3D cameraCurvePosition;
        private Curve3D cameraCurveRotation;

		public Vector3 Position;
		public Vector3 Rotation;
		public float MSec;

        public CameraPath()
        {
            cameraCurvePosition = new Curve3D();
            cameraCurveRotation = new Curve3D();
        }

        /// <summary>
        /// Each entry adds the same time key to both curves, so they stay in step.
        /// </summary>
        public void AddEntry(Vector3 pos, Vector3 rot, float time)
        {
            cameraCurvePosition.AddPoint(pos, time);
            cameraCurveRotation.AddPoint(rot, time);
        }

        public void Update(float msec)
        {
            // MSec is a running clock that nothing here resets; Position and Rotation are both
            // sampled at the new total.
            MSec += msec;
            Position = cameraCurvePosition.GetPointOnCurve(MSec);
            Rotation = cameraCurveRotation.GetPointOnCurve(MSec);
        }

		public void Compile() {
			cameraCurvePosition.SetTangents();
			cameraCurveRotation.SetTangents();
		}
    }
}
