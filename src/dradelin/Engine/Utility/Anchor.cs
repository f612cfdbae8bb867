using System.Collections.Generic;
using UnityEngine;

namespace dradelin.Engine.Utility
{
	/// <summary>
	/// A marked place in the scene. Each anchor type T keeps its own registry of the enabled
	/// anchors of that type.
	/// </summary>
	public class Anchor<T> : MonoBehaviour where T : Anchor<T>
	{
		private static readonly List<T> ms_anchors = new List<T>();

		protected virtual void OnEnable()
		{
			if (!ms_anchors.Contains((T)this))
				ms_anchors.Add((T)this);
		}

		protected virtual void OnDisable()
		{
			ms_anchors.Remove((T)this);
		}
	}
}
