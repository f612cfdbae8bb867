using System;
using System.Collections.Generic;
using UnityEngine;

namespace dradelin.Game.Progression
{
	/// <summary>
	/// A set of unlockables (objects carrying an IUnlockable, such as skills) that a level-up or a
	/// special reward draws from.
	/// </summary>
	[Serializable]
	public class UnlockablePool
	{
		public List<GameObject> unlockablesGO = new List<GameObject>();

		/// <summary>
		/// The part of this pool the player does not hold yet: a new pool without the unlockables
		/// in alreadyUnlocked (compared by their objects).
		/// </summary>
		public UnlockablePool GetDifferentUnlockable(IEnumerable<IUnlockable> alreadyUnlocked)
		{
			HashSet<GameObject> owned = new HashSet<GameObject>();
			if (alreadyUnlocked != null)
			{
				foreach (IUnlockable unlockable in alreadyUnlocked)
				{
					if (unlockable != null && unlockable.GetGameObject() != null)
					{
						owned.Add(unlockable.GetGameObject());
					}
				}
			}

			UnlockablePool different = new UnlockablePool();
			if (unlockablesGO == null)
			{
				return different;
			}
			foreach (GameObject go in unlockablesGO)
			{
				if (go != null && !owned.Contains(go))
				{
					different.unlockablesGO.Add(go);
				}
			}
			return different;
		}
	}
}
