/*
 * Keeps a map from spawn-type name to SpawnPoint that SpawnPoints fill by registering themselves
 * and that is emptied on each level load. GetSpawnPoint looks a role up by its enum name, so a
 * SpawnPoint's objectType must equal that name exactly.
 */
using System.Collections.Generic;
using UnityEngine;
using dradelin.Core;
using dradelin.Game.Networking;


namespace dradelin.Game.Utility
{
    [AddComponentMenu("evlaVex/Utility/SpawnManager")]
    public class SpawnManager : Singleton<SpawnManager>
    {
        public Dictionary<string, SpawnPoint> spawners = new Dictionary<string, SpawnPoint>();

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        protected void OnLevelWasLoaded()
        {
            spawners.Clear();
        }

        public SpawnPoint GetSpawnPoint(NetPlayer.PCRole role)
        {
            SpawnPoint ret = null;

            // A role with no registered point gives null.
            if (spawners.TryGetValue(System.Enum.GetName(typeof(NetPlayer.PCRole), role), out ret) == true)
                return ret;

            return null;
        }
    }
}
