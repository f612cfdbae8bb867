using System;
using UnityEngine;

namespace dradelin.Engine.Geometry
{
	/// <summary>
	/// A polyline of SegmentCount straight segments through PointCount = SegmentCount + 1 points.
	/// </summary>
	[Serializable]
	public class LineSegments
	{
		public Vector3[] points;

		[SerializeField]
		private int segmentCount;

		public LineSegments(int segmentCount, Vector3[] pointArray)
		{
			SegmentCount = segmentCount;
			points = new Vector3[PointCount];
			CopyPointArray(pointArray);
		}

		public int SegmentCount
		{
			get { return segmentCount; }
			set { segmentCount = value; }
		}

		public int PointCount { get { return segmentCount + 1; } }

		/// <summary>Total length of the segments.</summary>
		public float Magnitude
		{
			get
			{
				float length = 0f;
				for (int i = 0; i < segmentCount; ++i)
					length += (points[i + 1] - points[i]).magnitude;
				return length;
			}
		}

		/// <summary>Copies as many points of source as fit; a null source changes nothing.</summary>
		public void CopyPointArray(Vector3[] source)
		{
			if (source == null)
				return;
			Array.Copy(source, points, Math.Min(source.Length, points.Length));
		}

		/// <summary>Unit direction of segment index, from its first point to its second.</summary>
		public Vector3 GetDirFromSegmentIndex(int index)
		{
			return (points[index + 1] - points[index]).normalized;
		}

		/// <summary>
		/// The point at ratio (0 = first point, 1 = last) along the line, each segment weighted
		/// by its squared length (cheaper; exact when the segments are equally long).
		/// </summary>
		public Vector3 GetPointAlong(float ratio)
		{
			return PointAlong(ratio, true);
		}

		/// <summary>The point at ratio (0 = first point, 1 = last) of the line's length.</summary>
		public Vector3 GetPointAlongNoSqr(float ratio)
		{
			return PointAlong(ratio, false);
		}

		private Vector3 PointAlong(float ratio, bool squared)
		{
			float[] weights = new float[segmentCount];
			float total = 0f;
			for (int i = 0; i < segmentCount; ++i)
			{
				Vector3 d = points[i + 1] - points[i];
				weights[i] = squared ? d.sqrMagnitude : d.magnitude;
				total += weights[i];
			}
			if (total <= 0f)
				return points[0];
			float along = Mathf.Clamp01(ratio) * total;
			for (int i = 0; i < segmentCount; ++i)
			{
				if (along <= weights[i] || i == segmentCount - 1)
					return Vector3.Lerp(points[i], points[i + 1], weights[i] > 0f ? along / weights[i] : 0f);
				along -= weights[i];
			}
			return points[segmentCount];
		}
	}
}
