using UnityEngine;
using System.Collections.Generic;

namespace dradelin.Game.Progression
{
    /// <summary>
    /// Progression table of the characters: XP needed per level, what each level and the special
    /// skill games give, and the pacing of story missions. An unlockable's ID is its position among
    /// all the unlockables of these pools (levels in order, then stealth, then hacker special
    /// skills), the number kept in a character's unlockedItems.
    /// </summary>
    public class ProgressionSettings : MonoBehaviour
    {
        // XPToLevelUp[i] is the XP to gain on level i to reach level i+1.
        public int[] XPToLevelUp;
        // levels[i] is the pool a character draws from on reaching level i.
        public List<UnlockablePool> levels = new List<UnlockablePool>();
        public UnlockablePool stealthSpeSkill;
        public UnlockablePool hackerSpeSkill;
        // Games (mission counts) on which a special skill is granted.
        public List<int> unlockSpeSkillsGames = new List<int>();
        // missionToNextStory[n] is the number of missions between the n-th and the next story mission.
        public int[] missionToNextStory;

        /// <summary>
        /// The last level: past the final XPToLevelUp entry there is no further level.
        /// </summary>
        public int maxLevel
        {
            get { return XPToLevelUp == null ? 0 : XPToLevelUp.Length; }
        }

        List<GameObject> GetAllUnlockables()
        {
            List<GameObject> all = new List<GameObject>();
            List<UnlockablePool> pools = new List<UnlockablePool>();
            if (levels != null)
                pools.AddRange(levels);
            pools.Add(stealthSpeSkill);
            pools.Add(hackerSpeSkill);

            foreach (UnlockablePool pool in pools)
            {
                if (pool == null || pool.unlockablesGO == null)
                    continue;

                foreach (GameObject go in pool.unlockablesGO)
                {
                    if (go != null && !all.Contains(go))
                        all.Add(go);
                }
            }
            return all;
        }

        /// <summary>
        /// The ID of an unlockable, or -1 when it is null or belongs to none of the pools.
        /// </summary>
        public int GetUnlockableID(IUnlockable unlockable)
        {
            if (unlockable == null)
                return -1;

            return GetAllUnlockables().IndexOf(unlockable.GetGameObject());
        }

        /// <summary>
        /// The ID of one unlockable of the pool, picked at random; -1 when the pool holds none.
        /// </summary>
        public int GetUnlockableID(UnlockablePool pool)
        {
            if (pool == null || pool.unlockablesGO == null)
                return -1;

            List<IUnlockable> unlockables = new List<IUnlockable>();
            foreach (GameObject go in pool.unlockablesGO)
            {
                IUnlockable unlockable = go != null ? go.GetComponent<IUnlockable>() : null;
                if (unlockable != null)
                    unlockables.Add(unlockable);
            }

            if (unlockables.Count == 0)
                return -1;

            return GetUnlockableID(unlockables[Random.Range(0, unlockables.Count)]);
        }

        public IUnlockable GetUnlockableFromID(int id)
        {
            List<GameObject> all = GetAllUnlockables();
            if (id < 0 || id >= all.Count)
                return null;

            return all[id].GetComponent<IUnlockable>();
        }

        /// <summary>
        /// The unlockables behind a list of IDs; unknown IDs are left out.
        /// </summary>
        public List<IUnlockable> GetUnlockablesFromIDs(List<int> ids)
        {
            List<IUnlockable> unlockables = new List<IUnlockable>();
            if (ids == null)
                return unlockables;

            foreach (int id in ids)
            {
                IUnlockable unlockable = GetUnlockableFromID(id);
                if (unlockable != null)
                    unlockables.Add(unlockable);
            }
            return unlockables;
        }
    }
}
