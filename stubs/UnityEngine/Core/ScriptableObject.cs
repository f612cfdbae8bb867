// Stand-in for the Unity engine (UnityEngine core): ScriptableObject — data objects made by CreateInstance (Awake and OnEnable on creation).
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public ScriptableObject() { }

		public static ScriptableObject CreateInstance(Type type)
		{
			if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("Instance of " + (type == null ? "null" : type.Name) + " couldn't be created. The script class needs to derive from ScriptableObject.");
				return null;
			}
			return Create(type, true);
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		internal static ScriptableObject Create(Type type, bool wake)
		{
			ScriptableObject so;
			try { so = (ScriptableObject)Activator.CreateInstance(type, true); }
			catch (System.Reflection.TargetInvocationException e) { throw e.InnerException ?? e; }
			if (wake) Wake(so);
			return so;
		}

		internal static void Wake(ScriptableObject so)
		{
			Messages.CallAny(so, "Awake");
			Messages.CallAny(so, "OnEnable");
		}
	}
}
