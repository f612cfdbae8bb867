// Stand-in for the Unity engine (UnityEngine core): the object registry, component life cycle and destruction behind the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
	internal static class Engine
	{
		static readonly List<GameObject> s_gameObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<Collider> s_colliders = new List<Collider>();
		static readonly List<Object> s_loose = new List<Object>();
		static readonly List<Object> s_pendingDestroy = new List<Object>();
		static readonly List<KeyValuePair<float, Object>> s_timedDestroy = new List<KeyValuePair<float, Object>>();

		[ThreadStatic] static GameObject s_constructingFor;
		internal static GameObject ConstructingFor { get { return s_constructingFor; } }

		internal static List<Collider> Colliders { get { return s_colliders; } }

		// --- registry ----------------------------------------------------------------------------
		internal static void RegisterLoose(Object o)
		{
			if (o is GameObject || o is Component) return;
			s_loose.Add(o);
		}

		internal static void RegisterGameObject(GameObject go) { s_gameObjects.Add(go); }

		internal static List<GameObject> AllGameObjects() { return new List<GameObject>(s_gameObjects); }

		internal static List<MonoBehaviour> AllBehaviours() { return new List<MonoBehaviour>(s_behaviours); }

		// live objects of a type, on active game objects only, as FindObjectsOfType
		internal static IEnumerable<Object> FindObjects(Type type)
		{
			if (type == typeof(GameObject))
			{
				foreach (GameObject go in AllGameObjects())
					if (!go.m_destroyed && go.activeInHierarchy) yield return go;
				yield break;
			}
			if (typeof(Component).IsAssignableFrom(type) || type.IsInterface || type == typeof(Object))
			{
				foreach (GameObject go in AllGameObjects())
				{
					if (go.m_destroyed || !go.activeInHierarchy) continue;
					foreach (Component c in go.m_components.ToArray())
						if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
				}
				if (!(type == typeof(Object) || type.IsInterface)) yield break;
			}
			foreach (Object o in s_loose.ToArray())
				if (!o.m_destroyed && type.IsInstanceOfType(o)) yield return o;
		}

		// --- components --------------------------------------------------------------------------
		internal static Component AddComponent(GameObject go, Type type, bool wake)
		{
			if (go == null || go.m_destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("AddComponent asking for invalid type " + (type == null ? "null" : type.Name), go);
				return null;
			}
			if (type == typeof(Transform) || (typeof(Transform).IsAssignableFrom(type) && go.m_transform.GetType() != typeof(Transform)))
			{
				Debug.LogError("Can't add component '" + type.Name + "' to " + go.name + " because such a component is already added to the game object!", go);
				return null;
			}
			if (type.IsDefined(typeof(DisallowMultipleComponent), true))
			{
				foreach (Component c in go.m_components)
					if (!c.m_destroyed && Disallowed(c.GetType()) == Disallowed(type))
					{
						Debug.LogError("Can't add component '" + type.Name + "' to " + go.name + " because such a component is already added to the game object!", go);
						return null;
					}
			}
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (req != null && !req.IsAbstract && go.GetComponent(req) == null)
						AddComponent(go, req, wake);

			Component comp;
			if (typeof(Transform).IsAssignableFrom(type))
			{
				// RectTransform replaces the plain Transform, keeping place and children
				comp = Construct(go, type);
				Transform old = go.m_transform, nt = (Transform)comp;
				nt.m_parent = old.m_parent;
				if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = nt;
				nt.m_children.AddRange(old.m_children);
				foreach (Transform c in old.m_children) c.m_parent = nt;
				nt.m_localPosition = old.m_localPosition; nt.m_localRotation = old.m_localRotation; nt.m_localScale = old.m_localScale;
				go.m_components[go.m_components.IndexOf(old)] = nt;
				go.m_transform = nt;
				old.m_destroyed = true;
				return nt;
			}
			comp = Construct(go, type);
			go.m_components.Add(comp);
			if (comp is MonoBehaviour) s_behaviours.Add((MonoBehaviour)comp);
			if (comp is Collider) s_colliders.Add((Collider)comp);
			if (wake && go.activeInHierarchy) Wake(comp);
			return comp;
		}

		static Type Disallowed(Type t)
		{
			while (t.BaseType != null && t.BaseType.IsDefined(typeof(DisallowMultipleComponent), true)) t = t.BaseType;
			return t;
		}

		static Component Construct(GameObject go, Type type)
		{
			GameObject prev = s_constructingFor;
			s_constructingFor = go;
			try
			{
				Component c = (Component)Activator.CreateInstance(type, true);
				c.m_gameObject = go;
				if (c is MonoBehaviour) Cloner.FillSerializedDefaults(c, 0);
				return c;
			}
			catch (TargetInvocationException e) { throw e.InnerException ?? e; }
			finally { s_constructingFor = prev; }
		}

		// Awake (once) and OnEnable when the component becomes live
		internal static void Wake(Component c)
		{
			if (c.m_destroyed) return;
			if (!c.m_awakened)
			{
				c.m_awakened = true;
				if (c is MonoBehaviour) Messages.Call(c, "Awake");
				if (c.m_destroyed || !c.m_gameObject.activeInHierarchy) return;
			}
			if (!c.m_live && c.IsEnabledForLoop)
			{
				c.m_live = true;
				if (c is MonoBehaviour) Messages.Call(c, "OnEnable");
			}
		}

		static void Sleep(Component c)
		{
			if (!c.m_live) return;
			c.m_live = false;
			if (c is MonoBehaviour) Messages.Call(c, "OnDisable");
		}

		internal static void BehaviourEnabledChanged(Behaviour b)
		{
			if (b.m_destroyed || b.m_gameObject == null || !b.m_awakened || !b.m_gameObject.activeInHierarchy) return;
			if (b.m_enabled) Wake(b);
			else Sleep(b);
		}

		internal static void HierarchyActivationChanged(GameObject root, bool active)
		{
			List<GameObject> list = new List<GameObject>();
			Collect(root, list);
			foreach (GameObject go in list)
			{
				if (go.m_destroyed) continue;
				foreach (Component c in go.m_components.ToArray())
				{
					if (active)
					{
						if (go.activeInHierarchy) Wake(c);
					}
					else
					{
						Sleep(c);
						if (c is MonoBehaviour) Coroutines.StopAll((MonoBehaviour)c);
					}
				}
			}
		}

		// the object and the descendants whose activeInHierarchy follows it
		static void Collect(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform c in go.m_transform.m_children.ToArray())
				if (c.m_gameObject.m_activeSelf) Collect(c.m_gameObject, list);
		}

		// --- destruction -------------------------------------------------------------------------
		internal static void ScheduleDestroy(Object obj, float delay)
		{
			if (obj.m_destroyed) return;
			if (delay <= 0f)
			{
				if (!obj.m_destroyPending) { obj.m_destroyPending = true; s_pendingDestroy.Add(obj); }
			}
			else s_timedDestroy.Add(new KeyValuePair<float, Object>(Time.time + delay, obj));
		}

		internal static void ProcessDestroys()
		{
			for (int i = s_timedDestroy.Count - 1; i >= 0; i--)
				if (s_timedDestroy[i].Key <= Time.time)
				{
					Object o = s_timedDestroy[i].Value;
					s_timedDestroy.RemoveAt(i);
					if (!o.m_destroyPending && !o.m_destroyed) { o.m_destroyPending = true; s_pendingDestroy.Add(o); }
				}
			while (s_pendingDestroy.Count > 0)
			{
				Object[] batch = s_pendingDestroy.ToArray();
				s_pendingDestroy.Clear();
				foreach (Object o in batch) DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null || obj.m_destroyed) return;
			GameObject go = obj as GameObject;
			if (go != null) { DestroyGameObject(go); return; }
			Component c = obj as Component;
			if (c != null)
			{
				if (c is Transform)
				{
					Debug.LogError("Destroying the transform component is not allowed. Destroy the game object instead.");
					obj.m_destroyPending = false;
					return;
				}
				Sleep(c);
				if (c is MonoBehaviour && c.m_awakened) Messages.Call(c, "OnDestroy");
				Kill(c);
				c.m_gameObject.m_components.Remove(c);
				return;
			}
			if (obj is ScriptableObject)
			{
				Messages.CallAny(obj, "OnDisable");
				Messages.CallAny(obj, "OnDestroy");
			}
			obj.m_destroyed = true;
			s_loose.Remove(obj);
		}

		static void DestroyGameObject(GameObject go)
		{
			List<GameObject> all = new List<GameObject>();
			CollectAll(go, all);
			bool wasActive = go.activeInHierarchy;
			foreach (GameObject g in all)
				foreach (Component c in g.m_components.ToArray()) Sleep(c);
			foreach (GameObject g in all)
				foreach (Component c in g.m_components.ToArray())
					if (c is MonoBehaviour && c.m_awakened && !c.m_destroyed) Messages.Call(c, "OnDestroy");
			if (go.m_transform.m_parent != null)
			{
				go.m_transform.m_parent.m_children.Remove(go.m_transform);
				go.m_transform.m_parent = null;
			}
			else SceneManager.RootRemoved(go);
			foreach (GameObject g in all)
			{
				foreach (Component c in g.m_components) Kill(c);
				g.m_destroyed = true;
				s_gameObjects.Remove(g);
			}
		}

		static void CollectAll(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform c in go.m_transform.m_children.ToArray()) CollectAll(c.m_gameObject, list);
		}

		static void Kill(Component c)
		{
			c.m_destroyed = true;
			c.m_live = false;
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				Coroutines.StopAll(mb);
				s_behaviours.Remove(mb);
			}
			Collider col = c as Collider;
			if (col != null) s_colliders.Remove(col);
		}

		// --- the frame ---------------------------------------------------------------------------
		internal static void RunStarts()
		{
			for (int guard = 0; guard < 100; guard++)
			{
				bool any = false;
				foreach (MonoBehaviour b in AllBehaviours())
				{
					if (b.m_started || !b.m_live || b.m_destroyed) continue;
					b.m_started = true;
					any = true;
					Messages.Call(b, "Start");
				}
				if (!any) break;
			}
		}

		internal static void Broadcast(string message)
		{
			foreach (MonoBehaviour b in AllBehaviours())
				if (b.m_live && b.m_started && !b.m_destroyed) Messages.Call(b, message);
		}

		internal static void BroadcastAll(string message, object arg)
		{
			foreach (MonoBehaviour b in AllBehaviours())
				if (b.m_live && !b.m_destroyed) Messages.Call(b, message, arg);
		}

		internal static void Clear()
		{
			foreach (GameObject go in AllGameObjects())
				if (!go.m_destroyed && go.m_transform.m_parent == null)
				{
					try { DestroyGameObject(go); }
					catch (Exception e) { Debug.LogException(e); }
				}
			foreach (Object o in s_loose.ToArray())
			{
				try { DestroyNow(o); }
				catch (Exception e) { Debug.LogException(e); }
			}
			s_gameObjects.Clear();
			s_behaviours.Clear();
			s_colliders.Clear();
			s_loose.Clear();
			s_pendingDestroy.Clear();
			s_timedDestroy.Clear();
		}
	}

	// finds and calls the engine messages (private ones too) by name, as the engine does
	internal static class Messages
	{
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo[]> s_cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo[]>();

		static MethodInfo[] FindAll(Type type, string name)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
			MethodInfo[] found;
			lock (s_cache)
			{
				if (s_cache.TryGetValue(key, out found)) return found;
				List<MethodInfo> list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1)
						{
							bool overridden = false;
							foreach (MethodInfo k in list)
								if (k.GetBaseDefinition() == m.GetBaseDefinition() || SameSignature(k, m)) { overridden = true; break; }
							if (!overridden) list.Add(m);
						}
				found = list.ToArray();
				s_cache[key] = found;
			}
			return found;
		}

		static bool SameSignature(MethodInfo a, MethodInfo b)
		{
			ParameterInfo[] pa = a.GetParameters(), pb = b.GetParameters();
			if (pa.Length != pb.Length) return false;
			for (int i = 0; i < pa.Length; i++) if (pa[i].ParameterType != pb[i].ParameterType) return false;
			return true;
		}

		static MethodInfo Pick(MethodInfo[] all, object arg, bool hasArg)
		{
			MethodInfo best = null;
			foreach (MethodInfo m in all)
			{
				ParameterInfo[] ps = m.GetParameters();
				if (hasArg && ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType || Nullable.GetUnderlyingType(ps[0].ParameterType) != null : ps[0].ParameterType.IsInstanceOfType(arg))) return m;
				if (!hasArg && ps.Length == 0) return m;
				if (best == null) best = m;
			}
			return best;
		}

		internal static bool Call(Component target, string name) { return Invoke(target, name, null, false); }
		internal static bool Call(Component target, string name, object arg) { return Invoke(target, name, arg, true); }
		internal static bool CallAny(Object target, string name) { return Invoke(target, name, null, false); }

		internal static bool Invoke(Object target, string name, object arg, bool hasArg)
		{
			MethodInfo[] all = FindAll(target.GetType(), name);
			if (all.Length == 0) return false;
			MethodInfo m = Pick(all, arg, hasArg);
			ParameterInfo[] ps = m.GetParameters();
			object[] args = null;
			if (ps.Length == 1)
			{
				object a = arg;
				Type pt = ps[0].ParameterType;
				if (a == null && pt.IsValueType) a = Activator.CreateInstance(pt);
				else if (a != null && !pt.IsInstanceOfType(a))
				{
					try { a = Convert.ChangeType(a, pt); }
					catch (Exception)
					{
						Debug.LogError("Failed to call function " + name + " of class " + target.GetType().Name + "\nCalling function " + name + " with the wrong parameter type");
						return true;
					}
				}
				args = new object[] { a };
			}
			try
			{
				object result = m.Invoke(target, args);
				IEnumerator routine = result as IEnumerator;
				MonoBehaviour mb = target as MonoBehaviour;
				// Any message that returns an IEnumerator is started as a coroutine here, Awake
				// and Update included, while Unity runs only some messages, such as Start, as
				// coroutines and reports an error for Awake.
				if (routine != null && mb != null && !mb.m_destroyed && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
			catch (Exception e) { Debug.LogException(e, target); }
			return true;
		}

		// SendMessage to every script on an active object (disabled scripts included, as the engine does)
		internal static bool SendToObject(GameObject go, string name, object value)
		{
			if (go == null || go.m_destroyed || !go.activeInHierarchy) return false;
			bool received = false;
			foreach (Component c in go.m_components.ToArray())
				if (c is MonoBehaviour && !c.m_destroyed)
					received |= Invoke(c, name, value, value != null);
			return received;
		}
	}

}

namespace UnityEngine
{
	public class MissingReferenceException : Exception
	{
		public MissingReferenceException() { }
		public MissingReferenceException(string message) : base(message) { }
	}
}
