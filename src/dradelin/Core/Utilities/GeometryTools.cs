using UnityEngine;

namespace dradelin.Core.Utilities
{
	/// <summary>
	/// Builds the meshes of the culling hulls.
	/// </summary>
	public static class GeometryTools
	{
		// Corner order shared by both boxes: bottom face (y-) then top face (y+), each counter
		// clockwise seen from above; x, y, z are -1 or +1.
		private static readonly Vector3[] ms_corners = new Vector3[]
		{
			new Vector3(-1f, -1f, -1f), new Vector3(1f, -1f, -1f), new Vector3(1f, -1f, 1f), new Vector3(-1f, -1f, 1f),
			new Vector3(-1f, 1f, -1f), new Vector3(1f, 1f, -1f), new Vector3(1f, 1f, 1f), new Vector3(-1f, 1f, 1f),
		};

		// Two triangles per face.
		private static readonly int[] ms_triangles = new int[]
		{
			0, 1, 2, 0, 2, 3,	// bottom
			4, 6, 5, 4, 7, 6,	// top
			0, 4, 5, 0, 5, 1,	// z-
			3, 2, 6, 3, 6, 7,	// z+
			0, 3, 7, 0, 7, 4,	// x-
			1, 5, 6, 1, 6, 2,	// x+
		};

		/// <summary>A box of size 1 centred on the origin.</summary>
		public static Mesh CreateUnitBoxMesh()
		{
			Vector3[] vertices = new Vector3[ms_corners.Length];
			for (int i = 0; i < vertices.Length; ++i)
				vertices[i] = ms_corners[i] * 0.5f;
			return CreateMesh("UnitBox", vertices);
		}

		/// <summary>
		/// The view volume of a perspective camera, from its near to its far plane. offset maps the
		/// corners of the box -1..1 to viewport coordinates 0..1 (x, y, and z from near to far).
		/// With worldSpace the vertices are in world space, else in the camera's local space.
		/// </summary>
		public static Mesh CreateFrustumMesh(Camera cam, Matrix4x4 offset, bool worldSpace)
		{
			float tanHalfFov = Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
			Vector3[] vertices = new Vector3[ms_corners.Length];
			for (int i = 0; i < vertices.Length; ++i)
			{
				Vector3 viewport = offset.MultiplyPoint(ms_corners[i]);
				float depth = Mathf.Lerp(cam.nearClipPlane, cam.farClipPlane, viewport.z);
				float halfHeight = depth * tanHalfFov;
				float halfWidth = halfHeight * cam.aspect;
				Vector3 local = new Vector3((viewport.x * 2f - 1f) * halfWidth, (viewport.y * 2f - 1f) * halfHeight, depth);
				vertices[i] = worldSpace ? cam.transform.TransformPoint(local) : local;
			}
			return CreateMesh("Frustum", vertices);
		}

		private static Mesh CreateMesh(string name, Vector3[] vertices)
		{
			Mesh mesh = new Mesh();
			mesh.name = name;
			mesh.vertices = vertices;
			mesh.triangles = (int[])ms_triangles.Clone();
			return mesh;
		}
	}
}
