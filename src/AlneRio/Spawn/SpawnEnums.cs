/*
 * Two enums: spawn modes from Normal to TimeSplitWave, and unit levels Easy through Boss.
 */
namespace AlneRio.Spawn
{
	public enum SpawnModes
	{
		Normal,
		Once,
		Wave,
		TimedWave,
		TimeSplitWave
	}

	public enum UnitLevels
	{
		Easy,
		Medium,
		Hard,
		Boss
	}
}
