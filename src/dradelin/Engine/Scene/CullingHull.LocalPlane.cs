using UnityEngine;

namespace dradelin.Engine.Scene
{
	public partial class CullingHull
	{
		/// <summary>
		/// worldPlane expressed in this hull's local space (three points of the plane taken into
		/// local space, so position, rotation and scale all apply).
		/// </summary>
		private void CreateLocalPlane(Plane worldPlane, out Plane localPlane)
		{
			Vector3 normal = worldPlane.normal;
			Vector3 origin = -normal * worldPlane.distance;
			Vector3 tangent = Vector3.Cross(normal, Mathf.Abs(normal.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
			Vector3 bitangent = Vector3.Cross(normal, tangent);
			localPlane = new Plane(transform.InverseTransformPoint(origin),
			                       transform.InverseTransformPoint(origin + tangent),
			                       transform.InverseTransformPoint(origin + bitangent));
		}
	}
}
