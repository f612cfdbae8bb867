using System;
using System.Reflection;
using UnityEngine;

namespace dradelin.Core
{
	public static class GameUtils
	{
		/// <summary>
		/// Adds to target a component of source's type with source's serialized field values (public
		/// fields and [SerializeField] ones, declared by the game's classes); null when source is
		/// null.
		/// </summary>
		public static T CopyComponent<T>(GameObject target, T source) where T : Component
		{
			if (source == null)
				return null;
			Type type = source.GetType();
			T copy = (T)target.AddComponent(type);
			for (Type t = type; t != null && !IsEngineType(t); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool serialized = (field.IsPublic && !field.IsNotSerialized) || field.IsDefined(typeof(SerializeField), true);
					if (serialized && !field.IsInitOnly)
						field.SetValue(copy, field.GetValue(source));
				}
			}
			return copy;
		}

		private static bool IsEngineType(Type t)
		{
			return t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
		}

		/// <summary>
		/// The first component of go that is a T (T may be an interface); null when there is none.
		/// </summary>
		public static T GetInterfaceComponent<T>(GameObject go) where T : class
		{
			foreach (Component c in go.GetComponents<Component>())
			{
				T found = c as T;
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// A hash of s's characters (32-bit FNV-1a) that is the same in every process, unlike
		/// string.GetHashCode() on .NET; used for the keys, ids and seeds made from names.
		/// </summary>
		public static int GetStableHashCode(this string s)
		{
			uint h = 2166136261;
			for (int i = 0; i < s.Length; i++)
				h = (h ^ s[i]) * 16777619;
			return (int)h;
		}
	}
}
