using UnityEngine;

namespace dradelin.Core
{
	/// <summary>
	/// Base of the game's managers: one component of type T in the scene, reached through
	/// Singleton&lt;T&gt;.instance or T.instance. The object it sits on is kept across scene loads.
	/// </summary>
	public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static T ms_instance;

		/// <summary>
		/// The scene's instance, looked up on first use (so it is found even before its Awake has
		/// run); null while none exists.
		/// </summary>
		public static T instance
		{
			get
			{
				if (ms_instance == null)
					ms_instance = (T)FindObjectOfType(typeof(T));
				return ms_instance;
			}
		}

		public static bool HasInstance()
		{
			return instance != null;
		}

		protected virtual void Awake()
		{
			if (ms_instance == null)
				ms_instance = this as T;
			DontDestroyOnLoad(gameObject);
		}

		protected virtual void OnDestroy()
		{
			if (ms_instance == this)
				ms_instance = null;
		}
	}
}
