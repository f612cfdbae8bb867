// Stand-in for the Unity engine (UnityEngine core): UnityEngine.Object — identity, destroyed-equals-null, Instantiate (hierarchy clone with reference remapping), Destroy, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId;
		internal int m_instanceId;
		internal bool m_destroyed;
		internal bool m_destroyPending;
		string m_name;

		public Object()
		{
			m_instanceId = --s_nextId;
			Engine.RegisterLoose(this);
		}

		// a component's name is its game object's name
		public string name
		{
			get
			{
				Component c = this as Component;
				if (c != null && (object)c.m_gameObject != null) return c.m_gameObject.name;
				return m_name ?? "";
			}
			set
			{
				Component c = this as Component;
				if (c != null && (object)c.m_gameObject != null) c.m_gameObject.name = value;
				else m_name = value;
			}
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return m_instanceId; }

		public override int GetHashCode() { return m_instanceId; }

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object)) return false;
			return CompareBaseObjects(this, other as Object);
		}

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool CompareBaseObjects(Object a, Object b)
		{
			bool aNull = (object)a == null || a.m_destroyed;
			bool bNull = (object)b == null || b.m_destroyed;
			if (aNull && bNull) return true;
			if (aNull || bNull) return false;
			return ReferenceEquals(a, b);
		}

		public static implicit operator bool(Object exists) { return !CompareBaseObjects(exists, null); }
		public static bool operator ==(Object x, Object y) { return CompareBaseObjects(x, y); }
		public static bool operator !=(Object x, Object y) { return !CompareBaseObjects(x, y); }

		// --- Instantiate -------------------------------------------------------------------------------
		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Clone(original, null, false, null, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Cloner.Clone(original, null, false, position, rotation);
		}

		internal Object CloneLoose()
		{
			Object copy = (Object)MemberwiseClone();
			copy.m_instanceId = --s_nextId;
			Engine.RegisterLoose(copy);
			copy.m_destroyed = false;
			copy.m_destroyPending = false;
			return copy;
		}

		// --- Destroy ----------------------------------------------------------------------------------
		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (obj == null) return;
			Engine.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (obj == null) return;
			// The allowDestroyingAssets flag is ignored, so the object is destroyed either way;
			// Unity refuses to destroy an asset unless the flag is true.
			Engine.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			if (target == null) return;
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).gameObject;
			if (go != null)
			{
				while (go.m_transform.m_parent != null) go = go.m_transform.m_parent.m_gameObject;
				SceneManagement.SceneManager.MoveToDontDestroy(go);
			}
		}

		// --- Find -------------------------------------------------------------------------------------
		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in Engine.FindObjects(type))
				return o;
			return null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		// the array is of the asked type, so that callers may cast it to T[]; as in the engine it is in the order
		// of instance ids, which run downwards, so the newest object comes first
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>(Engine.FindObjects(type));
			found.Sort((a, b) => a.m_instanceId.CompareTo(b.m_instanceId));
			Object[] result = (Object[])Array.CreateInstance(type, found.Count);
			found.CopyTo(result);
			return result;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return (T[])FindObjectsOfType(typeof(T));
		}
	}
}
