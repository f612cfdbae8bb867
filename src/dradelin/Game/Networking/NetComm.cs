namespace dradelin.Game.Networking
{
	/// <summary>
	/// Class combines the basic class of networking - base on which the communication is build upon.
	/// Class contains enumerated types, which are used in network cummunication!
	/// </summary>
	public static class NetComm
	{
		/// <summary>
		/// Enumerate types have the same name as functions defined in the class NetCoomunicationController (NetCoomunicationController.cs).
		/// </summary>
		public enum ENetCommType
		{
			/// <summary>
			/// None is the last member, value 5, so an unset field holds OK, not None.
			/// </summary>
			OK,
			No,
			Beware,
			Here,
			What,
			None
		}
	}
}
