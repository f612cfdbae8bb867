/*
 * Spawns imprint volumes from a network node along its links, taking each volume from an
 * ImprintVolumePool on the same object. Each usable link gets a free volume, told which two nodes
 * it joins and the path from the start node. The number of volumes is capped at the link count
 * minus SpawnMalus. The second overload also skips any link that touches a given node.
 */
using Pathfinding;
using System.Collections.Generic;
using System.Linq;
using dradelin.Core;
using dradelin.Engine.Actors.Sense;
using dradelin.Engine.Objects;
using dradelin.Game;
using dradelin.Game.Networking;
using UnityEngine;

namespace dradelin.Game
{
    [AddComponentMenu("xlDev/Managers/ImprintVolumeSpawer")]
    public class ImprintVolumeSpawer : Singleton<ImprintVolumeSpawer>
    {
        private ImprintVolumePool imprintPool;
        /// <summary>
        /// Subtracted from a node's link count to cap how many volumes one call spawns.
        /// </summary>
        public int SpawnMalus = 0;

        private void Start()
        {
            imprintPool = GetComponent<ImprintVolumePool>();
        }

        public static void SpawnImprintVolume(NetNode startNode, bool willPropagate = false)
        {
            if (instance == null || instance.imprintPool == null || startNode == null) return;

            // Example: 4 connections with SpawnMalus 1 gives a cap of 3. A malus of 4 or more
            // makes the cap 0 or less, so the loop stops before spawning anything.
            float connectionSpawnCount = startNode.connections.Count - instance.SpawnMalus;
            int index = 0;

            foreach (NetLink link in startNode.connections)
            {
                // Skips any link that converts to false.
                if (link == false) continue;

                if (index >= connectionSpawnCount) break;

                List<Vector3> path = link.GetPathFromNode(startNode);
                var volume = instance.imprintPool.GetFreeImprintVolume();

                // When the pool has no free volume, the link is skipped without counting toward
                // the cap, so later links are still tried.
                if (volume == null) continue;

                // Passes the link's other endpoint: netNodes[1] when netNodes[0] is the start
                // node, otherwise netNodes[0].
                volume.SetNodes(startNode, link.netNodes[0] == startNode ? link.netNodes[1] : link.netNodes[0]);
                volume.SpawnImprintVolume(startNode.gameObject, startNode.netPinVisual.position, path.ToArray(), link.visualSegments.Magnitude, willPropagate);

                index++;
            }
        }

        public static void SpawnImprintVolume(NetNode startNode, NetNode exeptionNode, bool willPropagate = false)
        {
            if (instance == null || instance.imprintPool == null || startNode == null) return;

            float connectionSpawnCount = startNode.connections.Count - instance.SpawnMalus;
            int index = 0;

            foreach (NetLink link in startNode.connections)
            {
                if (link == false) continue;

                // Skipped links do not raise index, but the cap still counts every connection,
                // including the excluded one.
                if (link.Nodes.Contains(exeptionNode)) continue;

                if (index >= connectionSpawnCount) break;

                List<Vector3> path = link.GetPathFromNode(startNode);
                var volume = instance.imprintPool.GetFreeImprintVolume();

                if (volume == null) continue;

                volume.SetNodes(startNode, link.netNodes[0] == startNode ? link.netNodes[1] : link.netNodes[0]);
                volume.SpawnImprintVolume(startNode.gameObject, startNode.netPinVisual.position, path.ToArray(), link.visualSegments.Magnitude, willPropagate);

                index++;
            }
        }
    }
}
