using UnityEngine;

namespace dradelin.Engine.Level
{
	/// <summary>
	/// One tile set of a floor: one tile description per game zone, indexed by the zone's path
	/// order (GameZone.order), so it needs at least as many entries as main-path zones.
	/// </summary>
	public class FloorGameTileDesc : ScriptableObject
	{
		public GameTileDesc[] tilesDesc;
	}
}
