// Stand-in for the Unity engine (UnityEngine core): GameObject — components, activation, tags/layers, lookups and messages.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal Transform m_transform;
		internal bool m_activeSelf = true;
		internal Scene m_scene;
		string m_tag = "Untagged";
		int m_layer;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, null) { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			m_scene = SceneManager.SceneForNewObjects();
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			Engine.RegisterGameObject(this);
			SceneManager.RootAdded(this);
			if (components != null)
				foreach (Type t in components) AddComponent(t);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return m_transform; } }

		public int layer
		{
			get { return m_layer; }
			set
			{
				if (value < 0 || value > 31) { Debug.LogError("A game object can only be in one layer. The layer needs to be in the range [0...31]"); return; }
				m_layer = value;
			}
		}

		public string tag
		{
			get { return m_tag; }
			// Any string is accepted as a tag in this stub, and a null or empty one becomes
			// "Untagged". Unity throws a UnityException when the tag is not defined in its tag
			// list.
			set { m_tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}

		public bool activeSelf { get { return m_activeSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (m_destroyed) return false;
				for (Transform t = m_transform; t != null; t = t.m_parent)
					if (!t.m_gameObject.m_activeSelf) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (m_destroyed || m_activeSelf == value) return;
			bool wasActive = activeInHierarchy;
			m_activeSelf = value;
			bool isActive = activeInHierarchy;
			if (wasActive != isActive) Engine.HierarchyActivationChanged(this, isActive);
		}

		public bool CompareTag(string tag) { return m_tag == tag; }

		// --- components ----------------------------------------------------------------------------
		public Component AddComponent(Type componentType)
		{
			return Engine.AddComponent(this, componentType, true);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
				if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_components)
				if (!c.m_destroyed && c is T) return (T)(object)c;
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			GetComponents(list);
			return list.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component c in m_components)
				if (!c.m_destroyed && c is T) results.Add((T)(object)c);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			foreach (GameObject go in Walk(includeInactive))
			{
				Component c = go.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			GetComponentsInChildren(includeInactive, list);
			return list.ToArray();
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			foreach (GameObject go in Walk(includeInactive))
				foreach (Component c in go.m_components)
					if (!c.m_destroyed && c is T) results.Add((T)(object)c);
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_transform; t != null; t = t.m_parent)
			{
				if (!t.m_gameObject.activeInHierarchy) continue;
				Component c = t.m_gameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		// depth-first walk of this object and its children (inactive ones only when asked)
		internal IEnumerable<GameObject> Walk(bool includeInactive)
		{
			if (m_destroyed) yield break;
			if (!includeInactive && !activeInHierarchy) yield break;
			Stack<Transform> stack = new Stack<Transform>();
			stack.Push(m_transform);
			while (stack.Count > 0)
			{
				Transform t = stack.Pop();
				GameObject go = t.m_gameObject;
				if (go.m_destroyed) continue;
				if (!includeInactive && !go.m_activeSelf) continue;
				yield return go;
				for (int i = t.m_children.Count - 1; i >= 0; i--) stack.Push(t.m_children[i]);
			}
		}

		// --- messages ------------------------------------------------------------------------------
		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = Messages.SendToObject(this, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!", this);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool received = false;
			foreach (GameObject go in new List<GameObject>(Walk(false)))
				received |= Messages.SendToObject(go, methodName, parameter);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!", this);
		}

		// a primitive with its mesh (bounds only), renderer and collider
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			Mesh mesh = new Mesh();
			mesh.name = type.ToString();
			switch (type)
			{
				case PrimitiveType.Sphere:
					mesh.bounds = new Bounds(Vector3.zero, Vector3.one);
					go.AddComponent<SphereCollider>();
					break;
				case PrimitiveType.Capsule:
					mesh.bounds = new Bounds(Vector3.zero, new Vector3(1f, 2f, 1f));
					go.AddComponent<CapsuleCollider>();
					break;
				case PrimitiveType.Cylinder:
					mesh.bounds = new Bounds(Vector3.zero, new Vector3(1f, 2f, 1f));
					go.AddComponent<CapsuleCollider>();
					break;
				case PrimitiveType.Cube:
					mesh.bounds = new Bounds(Vector3.zero, Vector3.one);
					go.AddComponent<BoxCollider>();
					break;
				case PrimitiveType.Plane:
					mesh.bounds = new Bounds(Vector3.zero, new Vector3(10f, 0f, 10f));
					go.AddComponent<MeshCollider>().sharedMesh = mesh;
					break;
				default:
					mesh.bounds = new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f));
					go.AddComponent<MeshCollider>().sharedMesh = mesh;
					break;
			}
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			go.AddComponent<MeshRenderer>();
			return go;
		}

		// --- static lookups ------------------------------------------------------------------------
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			if (name.IndexOf('/') >= 0)
			{
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string rootName = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject go in Engine.AllGameObjects())
				{
					if (go.m_transform.m_parent != null || go.name != rootName || !go.activeInHierarchy) continue;
					if (slash < 0) return go;
					Transform t = go.m_transform.Find(path.Substring(slash + 1));
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			foreach (GameObject go in Engine.AllGameObjects())
				if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			// A tag that is not defined finds nothing in this stub, whereas Unity throws a
			// UnityException for it.
			foreach (GameObject go in Engine.AllGameObjects())
				if (go.m_tag == tag && go.activeInHierarchy) return go;
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> list = new List<GameObject>();
			// A tag that is not defined gives an empty array here instead of Unity's
			// UnityException.
			foreach (GameObject go in Engine.AllGameObjects())
				if (go.m_tag == tag && go.activeInHierarchy) list.Add(go);
			return list.ToArray();
		}
	}
}
