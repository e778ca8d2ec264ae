/*
 * Holds three vertices, a colour left at its default, and a unit normal from the cross product of
 * edges B − A and C − A.
 */
namespace SollaRio
{
	using UnityEngine;

	public class Triangle
	{
		public UnityEngine.Vector3 mA;
		public UnityEngine.Vector3 mB;
		public UnityEngine.Vector3 mC;
		public UnityEngine.Vector3 mNormal;
		public UnityEngine.Color mColor;

		public Triangle(UnityEngine.Vector3 a, UnityEngine.Vector3 b, UnityEngine.Vector3 c)
		{
			mA = a;
			mB = b;
			mC = c;
			mNormal = UnityEngine.Vector3.Cross((mB - mA), (mC - mA)).normalized;
		}
	}
}
