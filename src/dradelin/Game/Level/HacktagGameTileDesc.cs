/*
 * Serialized settings asset layered on GameTileDesc. It holds a coop flag, count-and-deviation
 * pairs for rooms and devices, and a two-entry array of per-role enemy and obstacle
 * count-and-deviation pairs.
 */
using UnityEngine;
using dradelin.Core;
using dradelin.Engine;
using dradelin.Engine.Level;
using dradelin.Engine.Actors;
using dradelin.Engine.Actors.PC;

namespace dradelin.Game.Level
{
    [CreateAssetMenu(fileName = "HacktagGameTileDesc", menuName = "xlDev/Level/HacktagGameTileDesc", order = 10)]
    [AddComponentMenu("xlDev/Level/HacktagGameTileDesc")]
    public class HacktagGameTileDesc : GameTileDesc
    {
        [System.Serializable]
        public class RoleGameTileDesc
        {
            /// <summary>
            /// Range only bounds the inspector slider to 0..16; values set from code or loaded data
            /// are not clamped.
            /// </summary>
            [SerializeField]
            [Range(0, 16)]
            public int enemyCount;
            [SerializeField]
            [Range(0, 16)]
            public int enemyDeviation;
            [SerializeField]
            [Range(0, 16)]
            public int obstacleCount;
            [SerializeField]
            [Range(0, 16)]
            public int obstacleDeviation;
        }

        [SerializeField]
        public bool isCoop;
        [SerializeField]
        [Range(0, 32)]
        public int roomCount;
        [SerializeField]
        [Range(0, 32)]
        public int roomDeviation;
        [SerializeField]
        [Range(0, 32)]
        public int deviceCount;
        [SerializeField]
        [Range(0, 32)]
        public int deviceDeviation;

        /// <summary>
        /// Sized to two entries, whose elements start null when the array is built in code.
        /// </summary>
        public RoleGameTileDesc[] roleTileDesc = new RoleGameTileDesc[2];
    }
}
