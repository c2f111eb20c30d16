/*
 * An axis-aligned box given by its minimum and maximum corners, with a slab-method ray test and
 * its extents along each axis.
 */
using System;
using UnityEngine;

namespace GarneRa.utility
{
//***********************************************************************
	public class Box
	{
		#region Fields
		/// <summary>
		/// Index 0 is the minimum corner and 1 the maximum; Intersect relies on this order through
		/// the ray's Sign.
		/// </summary>
		public Vector3[] m_vCorners = new Vector3[2];
		#endregion

		#region Constructors

		public Box()
		{
		}

		public Box(Vector3 _min, Vector3 _max)
		{
			m_vCorners[0] = _min;
			m_vCorners[1] = _max;
		}
		#endregion
		#region Interface

		#region Public Methods
		public bool Intersect(Ray _testRay)
		{
			// For each axis, the ray's Sign picks the near and far corners, and multiplying by
			// InvDir turns their offsets into entry and exit distances along the ray. The ray hits
			// only while the three intervals overlap.
			float tmin = (m_vCorners[_testRay.Sign[0]].x - _testRay.Pos.x) * _testRay.InvDir.x;
			float tmax = (m_vCorners[1 - _testRay.Sign[0]].x - _testRay.Pos.x) * _testRay.InvDir.x;
			float tymin = (m_vCorners[_testRay.Sign[1]].y - _testRay.Pos.y) * _testRay.InvDir.y;
			float tymax = (m_vCorners[1 - _testRay.Sign[1]].y - _testRay.Pos.y) * _testRay.InvDir.y;

			if (tmin > tymax || tymin > tmax)
				return false;

			if (tymin > tmin)
				tmin = tymin;

			if (tymax < tmax)
				tmax = tymax;

			float tzmin = (m_vCorners[_testRay.Sign[2]].z - _testRay.Pos.z) * _testRay.InvDir.z;
			float tzmax = (m_vCorners[1 - _testRay.Sign[2]].z - _testRay.Pos.z) * _testRay.InvDir.z;

			if (tmin > tzmax || tzmin > tmax)
				return false;

			if (tzmin > tmin)
				tmin = tzmin;

			if (tzmax < tmax)
				tmax = tzmax;

			// Any overlap of the three intervals counts, including one behind the ray's origin;
			// only the ±1e9 bounds limit tmin and tmax.
			return tmin < 1e9f && tmax > -1e9f;

		}

		public float GetWidth()
		{
			// Absolute values keep extents positive even if the corners were passed in swapped.
			return Math.Abs(m_vCorners[1].x - m_vCorners[0].x);
		}

		public float GetHeight()
		{
			return Math.Abs(m_vCorners[1].y - m_vCorners[0].y);
		}

		public float GetDepth()
		{
			return Math.Abs(m_vCorners[1].z - m_vCorners[0].z);
		}

		#endregion
		#endregion
	}
}
