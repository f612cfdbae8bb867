using UnityEngine;

namespace dradelin.Core
{
	public static class TransformExtensions
	{
		/// <summary>
		/// The child whose name hashes to nameHash (a key made with name.GetStableHashCode(), as the
		/// spawn group keys are); null when no child matches.
		/// </summary>
		public static Transform Find(this Transform t, int nameHash)
		{
			for (int i = 0; i < t.childCount; i++)
			{
				Transform child = t.GetChild(i);
				if (child.name.GetStableHashCode() == nameHash)
					return child;
			}
			return null;
		}
	}
}
