using UnityEngine;

namespace dradelin.Engine.Level
{
	/// <summary>
	/// The tile sets a floor can be generated with; FloorGameZone.CreateGameplay draws one of them
	/// from the floor RNG.
	/// </summary>
	public class FloorGameTiles : ScriptableObject
	{
		public FloorGameTileDesc[] floorTilesDesc;
	}
}
