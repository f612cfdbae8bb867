using UnityEngine;

namespace dradelin.Engine.Graphics
{
	/// <summary>
	/// Points a camera's culling hull at the renderer and collider of another object, which then
	/// show and hold the hull mesh in the camera's stead.
	/// </summary>
	[AddComponentMenu("xlDev/Graphics/MeshRendererProxy")]
	public class MeshRendererProxy : MonoBehaviour
	{
		[SerializeField] private MeshRenderer meshRenderer;
		[SerializeField] private MeshCollider meshCollider;

		public MeshRenderer MeshRenderer { get { return meshRenderer; } }
		public MeshCollider MeshCollider { get { return meshCollider; } }
	}
}
