using UnityEngine;

namespace dradelin.Core
{
	/**
	 *	This class contains the most common routines used in xlPackages.
	 *	We save the performance of GetComponent by cacheing essential components upon object creation.
	 * */
	[AddComponentMenu("")]
	public class CoreBehaviour : MonoBehaviour
	{
		[HideInInspector] public Rigidbody rigidbody;
		[HideInInspector] public new Transform transform;
		[HideInInspector] public new Camera camera;

		/// <summary>
		/// Subclasses overriding Awake must call base.Awake, or every cached field stays null.
		/// </summary>
		protected virtual void Awake()
		{
			transform = gameObject.transform;

			// Rigidbody and camera stay null when the component is absent.
			if(gameObject.GetComponent<Rigidbody>())
				rigidbody = gameObject.GetComponent<Rigidbody>();

			if(gameObject.GetComponent<Camera>())
				camera = gameObject.GetComponent<Camera>();

			Debug.Log("Caching complete.");
		}
	}
}
