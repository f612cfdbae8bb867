// Stand-in for the Unity engine (UnityEngine.Network, legacy networking): Network.isServer / isClient and NetworkView.isMine, answered from the UNet session state.
using UnityEngine.Networking;

namespace UnityEngine
{
	public class Network
	{
		Network() { }

		public static bool isServer { get { return NetworkServer.active; } }

		// A peer of the legacy API was either the server or a client, never both.
		public static bool isClient { get { return NetworkClient.active && !NetworkServer.active; } }
	}
}

namespace UnityEngine
{
	// A legacy view is owned by the peer that made it; nothing here is made by the legacy
	// networking, so a peer owns its views unless it is a client of someone else's session.
	public sealed class NetworkView : Behaviour
	{
		public bool isMine { get { return !Network.isClient; } }
	}

	// Argument of the legacy OnNetworkInstantiate message; the legacy networking never sends it here.
	public struct NetworkMessageInfo
	{
	}
}
