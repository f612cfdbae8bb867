using UnityEngine;
using System;
using System.Collections.Generic;

namespace dradelin.Game.Progression
{
    /// <summary>
    /// A set of unlockables (each a GameObject carrying an IUnlockable, e.g. a skill) from which
    /// one is handed out: the reward of a level, or the special skills of a role.
    /// </summary>
    [Serializable]
    public class UnlockablePool
    {
        public List<GameObject> unlockablesGO = new List<GameObject>();

        /// <summary>
        /// Picks at random one unlockable of the pool that is not among the given ones (matched by
        /// GameObject); null when the pool holds nothing else.
        /// </summary>
        public IUnlockable GetDifferentUnlockable(List<IUnlockable> alreadyUnlocked)
        {
            List<IUnlockable> candidates = new List<IUnlockable>();
            foreach (GameObject go in unlockablesGO)
            {
                if (go == null)
                    continue;

                IUnlockable unlockable = go.GetComponent<IUnlockable>();
                if (unlockable == null)
                    continue;

                bool owned = false;
                if (alreadyUnlocked != null)
                {
                    foreach (IUnlockable other in alreadyUnlocked)
                    {
                        if (other != null && other.GetGameObject() == go)
                        {
                            owned = true;
                            break;
                        }
                    }
                }

                if (!owned)
                    candidates.Add(unlockable);
            }

            if (candidates.Count == 0)
                return null;

            return candidates[UnityEngine.Random.Range(0, candidates.Count)];
        }
    }
}
