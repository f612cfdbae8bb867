using System;

namespace GameTypes
{
	/// <summary>
	/// The spaces of the game as bits: the infiltrator's physical space and the hacker's cyber
	/// space (the net grid). The code names each bit in several ways; every name below is the same
	/// value as its first spelling. CYBERSPACE (the cloud, shared by both players) is both bits.
	/// </summary>
	[Flags]
	public enum GameSpaceEnum
	{
		None = 0,
		Null = None,

		Real = 1 << 0,
		PHYSICAL = Real,
		StealthSpace = Real,

		Cyber = 1 << 1,
		CYBER = Cyber,
		GRID = Cyber,
		Hack = Cyber,

		All = Real | Cyber,
		CYBERSPACE = All,
	}

	/// <summary>
	/// Space of a device's user: Dimension1 for the infiltrator, Dimension2 for the hacker.
	/// </summary>
	public static class GameSpace
	{
		public const GameSpaceEnum None = GameSpaceEnum.None;
		public const GameSpaceEnum Dimension1 = GameSpaceEnum.Real;
		public const GameSpaceEnum Dimension2 = GameSpaceEnum.Cyber;
	}
}
