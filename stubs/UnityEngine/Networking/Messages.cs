// Stand-in for the Unity engine (UnityEngine.Networking, UNet HLAPI): ids, messages, message ids, attributes and the small value types of the high-level API.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	[Serializable]
	public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
	{
		readonly uint m_Value;

		public NetworkInstanceId(uint value) { m_Value = value; }

		public uint Value { get { return m_Value; } }

		public bool IsEmpty() { return m_Value == 0; }

		public static NetworkInstanceId Invalid = new NetworkInstanceId(uint.MaxValue);
		internal static NetworkInstanceId Zero = new NetworkInstanceId(0);

		public bool Equals(NetworkInstanceId other) { return m_Value == other.m_Value; }
		public override bool Equals(object obj) { return obj is NetworkInstanceId && Equals((NetworkInstanceId)obj); }
		public override int GetHashCode() { return (int)m_Value; }
		public static bool operator ==(NetworkInstanceId c1, NetworkInstanceId c2) { return c1.m_Value == c2.m_Value; }
		public static bool operator !=(NetworkInstanceId c1, NetworkInstanceId c2) { return c1.m_Value != c2.m_Value; }
		public override string ToString() { return m_Value.ToString(); }
	}

	public class NetworkCRC
	{
		/// <summary>
		/// Nothing in this stub reads these entries back, so the CRC check UNet runs between client
		/// and server on connect does not happen here.
		/// </summary>
		static readonly Dictionary<string, int> s_Scripts = new Dictionary<string, int>();

		// Records each networked script with its channel count; peers compare these lists.
		public static void RegisterBehaviour(string name, int channel) { s_Scripts[name] = channel; }

	}

	public class MsgType
	{
		public const short ObjectDestroy = 1;
		public const short Rpc = 2;
		public const short ObjectSpawn = 3;
		public const short Owner = 4;
		public const short Command = 5;
		public const short UpdateVars = 8;
		public const short SyncList = 9;
		public const short ObjectSpawnScene = 10;
		public const short LocalClientAuthority = 15;
		public const short Connect = 32;
		public const short Disconnect = 33;
		public const short Ready = 35;
		public const short NotReady = 36;
		public const short AddPlayer = 37;
		public const short RemovePlayer = 38;
		public const short Scene = 39;
		public const short LobbyReadyToBegin = 43;
		public const short LobbyAddPlayerFailed = 45;
		public const short LobbyReturnToLobby = 46;
	}

	public abstract class MessageBase
	{
		public virtual void Deserialize(NetworkReader reader) { }
		public virtual void Serialize(NetworkWriter writer) { }
	}

	public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

	public class NetworkMessage
	{
		public short msgType;
		public NetworkConnection conn;
		public NetworkReader reader;
		public int channelId;

		public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
		{
			TMsg msg = new TMsg();
			msg.Deserialize(reader);
			return msg;
		}
	}

	public class PlayerController
	{
		public short playerControllerId = -1;
		public NetworkIdentity unetView;
		public GameObject gameObject;

		public PlayerController() { }

		internal PlayerController(GameObject go, short playerControllerId)
		{
			gameObject = go;
			unetView = go.GetComponent<NetworkIdentity>();
			this.playerControllerId = playerControllerId;
		}

		public bool IsValid { get { return playerControllerId != -1; } }

		public override string ToString()
		{
			return string.Format("ID={0} NetworkIdentity NetID={1} Player={2}", playerControllerId,
				unetView != null ? unetView.netId.ToString() : "null", gameObject != null ? gameObject.name : "null");
		}
	}

	// The weaver turned these into networking code; in source form they only mark methods and fields.
	[AttributeUsage(AttributeTargets.Field)]
	public class SyncVarAttribute : Attribute
	{
		public string hook;
	}

	/// <summary>
	/// UNet's CommandAttribute and ClientRpcAttribute also have a channel field, defaulting to
	/// Channels.DefaultReliable; these have none, so setting channel on them does not compile.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class CommandAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Method)]
	public class ClientRpcAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Method)]
	public class ServerAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Method)]
	public class ServerCallbackAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Method)]
	public class ClientAttribute : Attribute { }

	public class Channels
	{
		public const int DefaultReliable = 0;
	}

	// Messages the high-level API exchanges between its own client and server.
	namespace NetworkSystem
	{
		public class StringMessage : MessageBase
		{
			public string value;
			public StringMessage() { }
			public StringMessage(string v) { value = v; }
			public override void Deserialize(NetworkReader reader) { value = reader.ReadString(); }
			public override void Serialize(NetworkWriter writer) { writer.Write(value); }
		}

		public class EmptyMessage : MessageBase { }

		public class AddPlayerMessage : MessageBase
		{
			public short playerControllerId;
			public int msgSize;
			public byte[] msgData;

			public override void Deserialize(NetworkReader reader)
			{
				playerControllerId = (short)reader.ReadUInt16();
				msgData = reader.ReadBytesAndSize();
				msgSize = msgData == null ? 0 : msgData.Length;
			}

			public override void Serialize(NetworkWriter writer)
			{
				writer.Write((ushort)playerControllerId);
				writer.WriteBytesAndSize(msgData, msgSize);
			}
		}

		public class RemovePlayerMessage : MessageBase
		{
			public short playerControllerId;
			public override void Deserialize(NetworkReader reader) { playerControllerId = (short)reader.ReadUInt16(); }
			public override void Serialize(NetworkWriter writer) { writer.Write((ushort)playerControllerId); }
		}

		public class LobbyReadyToBeginMessage : MessageBase
		{
			public byte slotId;
			public bool readyState;

			public override void Deserialize(NetworkReader reader)
			{
				slotId = reader.ReadByte();
				readyState = reader.ReadBoolean();
			}

			public override void Serialize(NetworkWriter writer)
			{
				writer.Write(slotId);
				writer.Write(readyState);
			}
		}
	}
}
