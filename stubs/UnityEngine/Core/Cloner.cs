// Stand-in for the Unity engine (UnityEngine core): Instantiate — copies a hierarchy and its serialized fields, pointing references inside the copy at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn
{
	internal static class Cloner
	{
		sealed class RefEq : IEqualityComparer<object>
		{
			public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
			public int GetHashCode(object o) { return RuntimeHelpers.GetHashCode(o); }
		}

		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject;
			if (srcGo == null && original is Component) srcGo = ((Component)original).gameObject;
			if (srcGo == null)
			{
				if (original is ScriptableObject) return CloneScriptable((ScriptableObject)original);
				Object loose = original.CloneLoose();
				loose.name = original.name + "(Clone)";
				return loose;
			}

			Dictionary<object, object> map = new Dictionary<object, object>(new RefEq());
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CloneTree(srcGo, map, pairs);
			root.name = srcGo.name + "(Clone)";

			foreach (KeyValuePair<Component, Component> p in pairs)
			{
				ISerializationCallbackReceiver rcv = p.Key as ISerializationCallbackReceiver;
				if (rcv != null) { try { rcv.OnBeforeSerialize(); } catch (Exception e) { Debug.LogException(e); } }
			}
			foreach (KeyValuePair<Component, Component> p in pairs)
				CopyFields(p.Key, p.Value, map, !(p.Key is MonoBehaviour));
			foreach (KeyValuePair<Component, Component> p in pairs)
			{
				ISerializationCallbackReceiver rcv = p.Value as ISerializationCallbackReceiver;
				if (rcv != null) { try { rcv.OnAfterDeserialize(); } catch (Exception e) { Debug.LogException(e); } }
			}

			Transform st = srcGo.transform, rt = root.transform;
			if (position.HasValue)
			{
				if (parent != null) rt.SetParent(parent, false);
				rt.position = position.Value;
				rt.rotation = rotation.Value;
			}
			else if (parent != null)
			{
				if (worldSpace)
				{
					rt.m_localPosition = st.position; rt.m_localRotation = st.rotation; rt.m_localScale = st.lossyScale;
					rt.SetParent(parent, true);
				}
				else rt.SetParent(parent, false);
			}
			else
			{
				rt.m_localPosition = st.position;
				rt.m_localRotation = st.rotation;
			}

			root.SetActive(srcGo.m_activeSelf);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(src.name);
			go.m_activeSelf = false;
			map[src] = go;
			go.tag = src.tag;
			go.layer = src.layer;
			Transform st = src.transform;
			if (st.GetType() != typeof(Transform)) Engine.AddComponent(go, st.GetType(), false);
			Transform t = go.transform;
			map[st] = t;
			t.m_localPosition = st.m_localPosition;
			t.m_localRotation = st.m_localRotation;
			t.m_localScale = st.m_localScale;
			if (st.GetType() != typeof(Transform)) pairs.Add(new KeyValuePair<Component, Component>(st, t));
			foreach (Component c in src.m_components)
			{
				if (c is Transform || c.m_destroyed) continue;
				Component copy = Engine.AddComponent(go, c.GetType(), false);
				if (copy == null) continue;
				map[c] = copy;
				Behaviour b = c as Behaviour;
				if (b != null) ((Behaviour)copy).m_enabled = b.m_enabled;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (Transform child in st.m_children)
			{
				if (child.m_gameObject.m_destroyed) continue;
				GameObject cc = CloneTree(child.m_gameObject, map, pairs);
				cc.transform.SetParent(t, false);
				cc.m_activeSelf = child.m_gameObject.m_activeSelf;
			}
			return go;
		}

		static ScriptableObject CloneScriptable(ScriptableObject src)
		{
			ScriptableObject copy = ScriptableObject.Create(src.GetType(), false);
			Dictionary<object, object> map = new Dictionary<object, object>(new RefEq());
			ISerializationCallbackReceiver rcv = src as ISerializationCallbackReceiver;
			if (rcv != null) rcv.OnBeforeSerialize();
			CopyFields(src, copy, map, false);
			copy.name = src.name + "(Clone)";
			rcv = copy as ISerializationCallbackReceiver;
			if (rcv != null) rcv.OnAfterDeserialize();
			ScriptableObject.Wake(copy);
			return copy;
		}

		static bool IsEngineBase(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(object);
		}

		// allFields: engine-side components keep all their state; scripts keep what the engine serializes
		static void CopyFields(object src, object dst, Dictionary<object, object> map, bool allFields)
		{
			for (Type t = src.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsLiteral || f.IsStatic) continue;
					if (allFields)
					{
						if (f.IsInitOnly && !f.FieldType.IsValueType && f.FieldType != typeof(string)) continue;
						f.SetValue(dst, CopyAny(f.GetValue(src), map));
					}
					else
					{
						if (!IsSerialized(f)) continue;
						f.SetValue(dst, CopySerialized(f.GetValue(src), f.FieldType, map, 0));
					}
				}
		}

		// a script made outside a scene gets what the engine's deserialization gives its serialized fields:
		// empty strings, arrays and lists, and an instance of each serializable class
		internal static void FillSerializedDefaults(object o, int depth)
		{
			for (Type t = o.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (!IsSerialized(f) || f.FieldType.IsValueType || typeof(Object).IsAssignableFrom(f.FieldType) || f.GetValue(o) != null) continue;
					Type ft = f.FieldType;
					if (ft == typeof(string)) f.SetValue(o, "");
					else if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
					else if (depth < 7 && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
					{
						object v = Activator.CreateInstance(ft, true);
						if (!(v is System.Collections.IList)) FillSerializedDefaults(v, depth + 1);
						f.SetValue(o, v);
					}
				}
		}

		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsLiteral || f.IsInitOnly) return false;
			if (f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
			return IsSerializableType(f.FieldType, true);
		}

		internal static bool IsSerializableType(Type t, bool allowCollections)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (allowCollections)
			{
				if (t.IsArray && t.GetArrayRank() == 1) return IsSerializableType(t.GetElementType(), false);
				if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0], false);
			}
			if (t.IsArray || t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t)) return false;
			if (t.IsGenericType && !t.IsValueType) return false;
			if (t.IsValueType) return t.Namespace == "UnityEngine" || t.IsSerializable;
			return t.IsSerializable && !t.IsGenericTypeDefinition;
		}

		static object CopySerialized(object value, Type type, Dictionary<object, object> map, int depth)
		{
			if (value == null) return null;
			if (value is Object) return Remap((Object)value, map);
			Type vt = value.GetType();
			if (vt.IsPrimitive || vt.IsEnum || vt == typeof(string)) return value;
			if (vt.IsValueType) return CopyStruct(value, map, depth);
			// Past nesting depth 7 a serializable class comes back null in this stub, a shallower
			// cutoff than Unity's serialization depth limit of 10 levels.
			if (depth > 7) return null;
			Array arr = value as Array;
			if (arr != null)
			{
				Array na = Array.CreateInstance(vt.GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) na.SetValue(CopySerialized(arr.GetValue(i), vt.GetElementType(), map, depth + 1), i);
				return na;
			}
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList src = (IList)value;
				IList nl = (IList)Activator.CreateInstance(vt);
				Type et = vt.GetGenericArguments()[0];
				foreach (object o in src) nl.Add(CopySerialized(o, et, map, depth + 1));
				return nl;
			}
			object copy = New(vt);
			for (Type t = vt; t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields))
					if (IsSerialized(f)) f.SetValue(copy, CopySerialized(f.GetValue(value), f.FieldType, map, depth + 1));
			return copy;
		}

		static object CopyStruct(object value, Dictionary<object, object> map, int depth)
		{
			Type vt = value.GetType();
			if (vt.Namespace == "UnityEngine" || depth > 7) return value;
			object copy = value;
			foreach (FieldInfo f in vt.GetFields(Fields))
				if (!f.IsStatic && !f.IsLiteral && f.IsPublic || f.IsDefined(typeof(SerializeField), false))
				{
					object fv = f.GetValue(value);
					if (fv != null && !(fv.GetType().IsPrimitive || fv is string || fv.GetType().IsEnum))
						f.SetValue(copy, CopySerialized(fv, f.FieldType, map, depth + 1));
				}
			return copy;
		}

		static object New(Type t)
		{
			ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
		}

		static object Remap(Object o, Dictionary<object, object> map)
		{
			object m;
			return map.TryGetValue(o, out m) ? m : o;
		}

		// state of engine-side components: collections are copied so the clones don't share them
		static object CopyAny(object value, Dictionary<object, object> map)
		{
			if (value == null) return null;
			if (value is Object) return Remap((Object)value, map);
			Type vt = value.GetType();
			if (vt.IsValueType || vt == typeof(string)) return value;
			Array arr = value as Array;
			if (arr != null && arr.Rank == 1)
			{
				Array na = Array.CreateInstance(vt.GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) na.SetValue(CopyAny(arr.GetValue(i), map), i);
				return na;
			}
			if (vt.IsGenericType && (vt.GetGenericTypeDefinition() == typeof(List<>) || vt.GetGenericTypeDefinition() == typeof(Dictionary<,>) || vt.GetGenericTypeDefinition() == typeof(HashSet<>)))
			{
				try { return Activator.CreateInstance(vt, value); }
				catch (Exception) { return value; }
			}
			return value;
		}
	}
}
