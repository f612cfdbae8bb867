using System;
using UnityEngine;

namespace dradelin.Core
{
	/// <summary>
	/// A point or direction on the ground plane: the x and z of a Vector3, with y dropped. A Vector2
	/// maps its x to x and its y to z (the level's 2D surfaces lie on the ground).
	/// </summary>
	[Serializable]
	public struct Vector2XZ
	{
		public float x;
		public float z;

		public Vector2XZ(float x, float z) { this.x = x; this.z = z; }
		public Vector2XZ(Vector2 v) { x = v.x; z = v.y; }
		public Vector2XZ(Vector3 v) { x = v.x; z = v.z; }

		public static Vector2XZ zero { get { return new Vector2XZ(0f, 0f); } }
		public static Vector2XZ up { get { return new Vector2XZ(0f, 1f); } }
		public static Vector2XZ right { get { return new Vector2XZ(1f, 0f); } }
		public static Vector2XZ down { get { return new Vector2XZ(0f, -1f); } }
		public static Vector2XZ left { get { return new Vector2XZ(-1f, 0f); } }

		/// <summary>Index 0 is x, index 1 is z.</summary>
		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return x;
					case 1: return z;
					default: throw new IndexOutOfRangeException("Invalid Vector2XZ index!");
				}
			}
			set
			{
				switch (index)
				{
					case 0: x = value; break;
					case 1: z = value; break;
					default: throw new IndexOutOfRangeException("Invalid Vector2XZ index!");
				}
			}
		}

		public Vector2 xz { get { return new Vector2(x, z); } }
		public Vector3 xyz { get { return new Vector3(x, 0f, z); } }

		public float magnitude { get { return (float)Math.Sqrt(x * x + z * z); } }
		public float SqrMagnitude() { return x * x + z * z; }
		public Vector2XZ normalized { get { return new Vector2XZ(xz.normalized); } }

		public static float Dot(Vector2XZ a, Vector2XZ b) { return a.x * b.x + a.z * b.z; }
		public static float Distance(Vector2XZ a, Vector2XZ b) { return (a - b).magnitude; }
		/// <summary>Unsigned angle in degrees.</summary>
		public static float Angle(Vector2XZ from, Vector2XZ to) { return Vector2.Angle(from.xz, to.xz); }

		public static Vector2XZ operator +(Vector2XZ a, Vector2XZ b) { return new Vector2XZ(a.x + b.x, a.z + b.z); }
		public static Vector2XZ operator -(Vector2XZ a, Vector2XZ b) { return new Vector2XZ(a.x - b.x, a.z - b.z); }
		public static Vector2XZ operator *(Vector2XZ a, float d) { return new Vector2XZ(a.x * d, a.z * d); }
		/// <summary>Adding a Vector3 gives a Vector3 (y is kept from the Vector3).</summary>
		public static Vector3 operator +(Vector2XZ a, Vector3 b) { return a.xyz + b; }

		public static implicit operator Vector3(Vector2XZ v) { return v.xyz; }
		public static implicit operator Vector2XZ(Vector3 v) { return new Vector2XZ(v); }

		public override string ToString() { return string.Format("({0:F1}, {1:F1})", x, z); }
	}
}
