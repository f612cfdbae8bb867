// Stand-in for the Unity engine (UnityEngine core): JsonUtility — hands on to Newtonsoft.Json, held to the engine's rules
// (public and [SerializeField] fields of [Serializable] types, arrays and List<T>; no properties, dictionaries or null objects).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public static class JsonUtility
	{
		sealed class EngineRules : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				List<MemberInfo> list = new List<MemberInfo>();
				Stack<Type> chain = new Stack<Type>();
				for (Type t = objectType; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
					chain.Push(t);
				foreach (Type t in chain)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (Cloner.IsSerialized(f) && !typeof(Object).IsAssignableFrom(ElementOf(f.FieldType)))
							list.Add(f);
				return list;
			}

			static Type ElementOf(Type t)
			{
				if (t.IsArray) return t.GetElementType();
				if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
				return t;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty p = base.CreateProperty(member, memberSerialization);
				p.Readable = true;
				p.Writable = true;
				p.ValueProvider = new NeverNull(p.ValueProvider, ((FieldInfo)member).FieldType);
				return p;
			}

			protected override JsonObjectContract CreateObjectContract(Type objectType)
			{
				JsonObjectContract c = base.CreateObjectContract(objectType);
				c.OnSerializingCallbacks.Add((o, ctx) => { ISerializationCallbackReceiver r = o as ISerializationCallbackReceiver; if (r != null) r.OnBeforeSerialize(); });
				c.OnDeserializedCallbacks.Add((o, ctx) => { ISerializationCallbackReceiver r = o as ISerializationCallbackReceiver; if (r != null) r.OnAfterDeserialize(); });
				return c;
			}
		}

		// the engine writes a null string as "", a null array or list as [] and a null object as one with its defaults
		sealed class NeverNull : IValueProvider
		{
			readonly IValueProvider m_inner;
			readonly Type m_type;

			public NeverNull(IValueProvider inner, Type type) { m_inner = inner; m_type = type; }

			public object GetValue(object target)
			{
				object v = m_inner.GetValue(target);
				if (v != null) return v;
				if (m_type == typeof(string)) return "";
				if (m_type.IsArray) return Array.CreateInstance(m_type.GetElementType(), 0);
				try { return Activator.CreateInstance(m_type, true); }
				catch (Exception) { return null; }
			}

			public void SetValue(object target, object value) { m_inner.SetValue(target, value); }
		}

		static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
		{
			ContractResolver = new EngineRules(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			MissingMemberHandling = MissingMemberHandling.Ignore,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
			DateParseHandling = DateParseHandling.None,
			FloatFormatHandling = FloatFormatHandling.DefaultValue,
		};

		static void Check(object obj)
		{
			if (obj == null) return;
			Type t = obj.GetType();
			if (t.IsPrimitive || t == typeof(string) || t.IsArray || typeof(IEnumerable).IsAssignableFrom(t) && !(obj is Object))
				throw new ArgumentException("JSON must represent an object type.");
		}

		public static string ToJson(object obj) { return ToJson(obj, false); }

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			if (obj is Object && !(obj is MonoBehaviour) && !(obj is ScriptableObject))
				throw new ArgumentException("JsonUtility.ToJson does not support engine types.");
			Type t = obj.GetType();
			if (t.IsPrimitive || t == typeof(string) || t.IsArray || (typeof(IEnumerable).IsAssignableFrom(t) && !(obj is Object)))
				return "{}";
			return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_settings);
		}

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			if (type == null) throw new ArgumentNullException("type");
			if (type.IsAbstract || typeof(Object).IsAssignableFrom(type))
				throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			if (type.IsPrimitive || type == typeof(string) || type.IsArray || typeof(IEnumerable).IsAssignableFrom(type))
				throw new ArgumentException("JSON must represent an object type.");
			object obj = Activator.CreateInstance(type, true);
			JsonConvert.PopulateObject(json, obj, s_settings);
			return obj;
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json)) return;
			if (objectToOverwrite == null) throw new ArgumentNullException("objectToOverwrite");
			Check(objectToOverwrite);
			JsonConvert.PopulateObject(json, objectToOverwrite, s_settings);
		}
	}
}
