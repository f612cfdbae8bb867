using UnityEngine;

namespace dradelin.Engine.Scene
{
	/// <summary>
	/// An opening between two sectors (front and back). Sectors behind an opening are seen only
	/// through it.
	/// </summary>
	[AddComponentMenu("xlDev/Scene/SimplePortal")]
	public class SimplePortal : MonoBehaviour
	{
		public SimpleSector front;
		public SimpleSector back;

		private Mesh m_hullMesh;

		/// <summary>
		/// Outline of the opening in local space: a quad of size 1 in the XY plane, centred on the
		/// origin (the transform scales it to the door). Made on first use.
		/// </summary>
		public Mesh hullMesh
		{
			get
			{
				if (m_hullMesh == null)
				{
					m_hullMesh = new Mesh();
					m_hullMesh.name = name;
					m_hullMesh.vertices = new Vector3[]
					{
						new Vector3(-0.5f, -0.5f, 0f),
						new Vector3(-0.5f, 0.5f, 0f),
						new Vector3(0.5f, 0.5f, 0f),
						new Vector3(0.5f, -0.5f, 0f),
					};
					m_hullMesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
				}
				return m_hullMesh;
			}
			set { m_hullMesh = value; }
		}

		/// <summary>The sector on the other side from sector.</summary>
		public SimpleSector GetOtherSide(SimpleSector sector)
		{
			return sector == front ? back : front;
		}

		/// <summary>
		/// True when some of the opening lies in the camera's view (an opening that crosses the
		/// camera plane counts as seen).
		/// </summary>
		public bool IsSeenBy(Camera cam)
		{
			Vector3[] vertices = hullMesh.vertices;
			Matrix4x4 toWorld = transform.localToWorldMatrix;
			bool inFront = false, behind = false;
			float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;
			float maxX = float.MinValue, maxY = float.MinValue;
			for (int i = 0; i < vertices.Length; ++i)
			{
				Vector3 vp = cam.WorldToViewportPoint(toWorld.MultiplyPoint3x4(vertices[i]));
				if (vp.z <= 0f)
				{
					behind = true;
					continue;
				}
				inFront = true;
				minX = Mathf.Min(minX, vp.x); maxX = Mathf.Max(maxX, vp.x);
				minY = Mathf.Min(minY, vp.y); maxY = Mathf.Max(maxY, vp.y);
				minZ = Mathf.Min(minZ, vp.z);
			}
			if (!inFront)
				return false;
			if (behind)
				return true;
			return maxX >= 0f && minX <= 1f && maxY >= 0f && minY <= 1f && minZ <= cam.farClipPlane;
		}
	}
}
