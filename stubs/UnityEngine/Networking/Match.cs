// Stand-in for the Unity engine (UnityEngine.Networking.Match / .Types, UNet matchmaking data): plain data types; the game's matchmaking uses its own match server, not the engine's service.
using System;
using System.Collections.Generic;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Types
{
	public enum NetworkID : ulong { Invalid = ulong.MaxValue }

	public enum NodeID : ushort { Invalid = 0 }

	public enum AppID : ulong { Invalid = ulong.MaxValue }

	public enum SourceID : ulong { Invalid = ulong.MaxValue }

	public class NetworkAccessToken
	{
		const int NETWORK_ACCESS_TOKEN_SIZE = 64;

		public byte[] array;

		public NetworkAccessToken() { array = new byte[NETWORK_ACCESS_TOKEN_SIZE]; }

		// The string form is base64; anything else gives an empty (invalid) token.
		public NetworkAccessToken(string strArray)
		{
			try { array = Convert.FromBase64String(strArray); }
			catch (Exception) { array = new byte[NETWORK_ACCESS_TOKEN_SIZE]; }
		}

		public bool IsValid()
		{
			if (array == null || array.Length != NETWORK_ACCESS_TOKEN_SIZE) return false;
			foreach (byte b in array) if (b != 0) return true;
			return false;
		}
	}
}

namespace UnityEngine.Networking
{
	// Process-wide ids and per-network access tokens of the matchmaking layer.
	public class Utility
	{
		static AppID s_ProgramAppID = AppID.Invalid;
		static readonly Dictionary<NetworkID, NetworkAccessToken> s_DictTokens = new Dictionary<NetworkID, NetworkAccessToken>();

		Utility() { }

		// Derived from the machine and user, so it stays the same between runs.
		public static SourceID GetSourceID()
		{
			// UNet takes the hash code of SystemInfo.deviceUniqueIdentifier instead.
			string id = Environment.MachineName + "/" + Environment.UserName;
			ulong hash = 14695981039346656037UL;
			foreach (char c in id) { hash ^= c; hash *= 1099511628211UL; }
			return (SourceID)hash;
		}

		public static void SetAppID(AppID newAppID) { s_ProgramAppID = newAppID; }

		public static AppID GetAppID() { return s_ProgramAppID; }

		public static void SetAccessTokenForNetwork(NetworkID netId, NetworkAccessToken accessToken)
		{
			if (s_DictTokens.ContainsKey(netId)) s_DictTokens.Remove(netId);
			s_DictTokens.Add(netId, accessToken);
		}

		public static NetworkAccessToken GetAccessTokenForNetwork(NetworkID netId)
		{
			NetworkAccessToken token;
			if (!s_DictTokens.TryGetValue(netId, out token)) token = new NetworkAccessToken();
			return token;
		}
	}
}

namespace UnityEngine.Networking.Match
{
	public interface IResponse
	{
	}

	[Serializable]
	public class Response : IResponse
	{
		public bool success;
		public string extendedInfo;

		public void SetSuccess()
		{
			success = true;
			extendedInfo = "";
		}

		public void SetFailure(string info)
		{
			success = false;
			extendedInfo += info;
		}

		public override string ToString() { return string.Format("[{0}]-success:{1}-extendedInfo:{2}", base.ToString(), success, extendedInfo); }
	}

	[Serializable]
	public class CreateMatchResponse : Response
	{
		public string address;
		public int port;
		public NetworkID networkId;
		public string accessTokenString;
		public NodeID nodeId;
		public bool usingRelay;
	}

	[Serializable]
	public class JoinMatchResponse : Response
	{
		public string address;
		public int port;
		public NetworkID networkId;
		public string accessTokenString;
		public NodeID nodeId;
		public bool usingRelay;
	}

	public class MatchInfo
	{
		public string address { get; private set; }
		public int port { get; private set; }
		public NetworkID networkId { get; private set; }
		public NetworkAccessToken accessToken { get; private set; }
		public NodeID nodeId { get; private set; }
		public bool usingRelay { get; private set; }

		public MatchInfo(CreateMatchResponse matchResponse)
		{
			address = matchResponse.address;
			port = matchResponse.port;
			networkId = matchResponse.networkId;
			accessToken = new NetworkAccessToken(matchResponse.accessTokenString);
			nodeId = matchResponse.nodeId;
			usingRelay = matchResponse.usingRelay;
		}

		public MatchInfo(JoinMatchResponse matchResponse)
		{
			address = matchResponse.address;
			port = matchResponse.port;
			networkId = matchResponse.networkId;
			accessToken = new NetworkAccessToken(matchResponse.accessTokenString);
			nodeId = matchResponse.nodeId;
			usingRelay = matchResponse.usingRelay;
		}

		public override string ToString()
		{
			return string.Format("{0} @ {1}:{2} [{3},{4}]", networkId, address, port, nodeId, usingRelay);
		}
	}

	[Serializable]
	public class MatchDirectConnectInfo
	{
		public NodeID nodeId;
		public string publicAddress;
		public string privateAddress;
	}

	[Serializable]
	public class MatchDesc
	{
		public NetworkID networkId;
		public string name;
		public int averageEloScore;
		public int maxSize;
		public int currentSize;
		public bool isPrivate;
		public Dictionary<string, long> matchAttributes;
		public NodeID hostNodeId;
		public List<MatchDirectConnectInfo> directConnectInfos;
	}
}

// Imported by the game; it declares nothing it uses.
namespace UnityEngine.Networking.Interfaces
{
}
