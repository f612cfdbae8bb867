using UnityEngine;

namespace dradelin.Engine.Level
{
	/// <summary>
	/// Tile settings asset; GameZone.SpawnEnemies casts it to HacktagGameTileDesc.
	/// </summary>
	[AddComponentMenu("xlDev/Level/GameTileDesc")]
	public class GameTileDesc : ScriptableObject
	{
        /* members */

        //Tile estimated traversal time
        public float estimatedTraversalTime;
    }
}
