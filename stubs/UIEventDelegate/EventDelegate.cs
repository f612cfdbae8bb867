// Stand-in for the UIEventDelegate asset (inspector event lists): each entry names a target object, a method and its parameters, and is called by reflection.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace UIEventDelegate
{
	[Serializable]
	public class EventDelegate
	{
		[Serializable]
		public class Parameter
		{
			public ParameterType paramRefType;
			// Value: the argument itself.
			public object value;
			// Reference: the object, or the field/property named by field on it.
			public UnityEngine.Object obj;
			public string field;

			public Parameter() { }

			public Parameter(object value)
			{
				paramRefType = ParameterType.Value;
				this.value = value;
			}

			public object GetValue()
			{
				if (paramRefType == ParameterType.Value)
					return value;
				if (obj == null)
					return null;
				if (string.IsNullOrEmpty(field))
					return obj;
				Type type = obj.GetType();
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
				FieldInfo fi = type.GetField(field, flags);
				if (fi != null)
					return fi.GetValue(obj);
				PropertyInfo pi = type.GetProperty(field, flags);
				if (pi != null)
					return pi.GetValue(obj, null);
				throw new MissingMemberException(type.FullName, field);
			}
		}

		public MonoBehaviour target;
		public string methodName;
		public Parameter[] parameters = new Parameter[0];
		public bool oneShot;

		public EventDelegate() { }

		public EventDelegate(MonoBehaviour target, string methodName, params Parameter[] parameters)
		{
			this.target = target;
			this.methodName = methodName;
			this.parameters = parameters ?? new Parameter[0];
		}

		// Calls the named method on the target; false when the target is gone or names nothing.
		public bool Execute()
		{
			if (target == null || string.IsNullOrEmpty(methodName))
				return false;

			int count = parameters == null ? 0 : parameters.Length;
			MethodInfo method = null;
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type type = target.GetType(); type != null && method == null; type = type.BaseType)
			{
				foreach (MethodInfo m in type.GetMethods(flags))
				{
					if (m.Name == methodName && m.GetParameters().Length == count)
					{
						method = m;
						break;
					}
				}
			}
			if (method == null)
			{
				Debug.LogError("Could not find method '" + methodName + "' with " + count + " parameter(s) on " + target.GetType(), target);
				return false;
			}

			ParameterInfo[] infos = method.GetParameters();
			object[] args = new object[count];
			for (int i = 0; i < count; i++)
			{
				object arg = parameters[i] == null ? null : parameters[i].GetValue();
				Type wanted = infos[i].ParameterType;
				if (arg != null && !wanted.IsInstanceOfType(arg))
					arg = wanted.IsEnum ? Enum.ToObject(wanted, arg) : Convert.ChangeType(arg, wanted);
				args[i] = arg;
			}
			method.Invoke(target, args);
			return true;
		}

		// Calls every entry in list order; one-shot entries are removed once they have run.
		public static void Execute(List<EventDelegate> list)
		{
			if (list == null)
				return;
			for (int i = 0; i < list.Count; )
			{
				EventDelegate del = list[i];
				if (del != null)
				{
					del.Execute();
					if (i < list.Count && list[i] == del && del.oneShot)
					{
						list.RemoveAt(i);
						continue;
					}
				}
				++i;
			}
		}
	}
}
