// Stand-in for the Unity engine (UnityEngine.Networking, UNet HLAPI): NetworkConnection — one peer link; parses incoming UNet messages and hands them to the registered handlers; the host's local client uses two in-process connections.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public class NetworkConnection : IDisposable
	{
		public int hostId = -1;
		public int connectionId = -1;
		public bool isReady;
		public string address;

		readonly List<PlayerController> m_PlayerControllers = new List<PlayerController>();
		readonly HashSet<NetworkInstanceId> m_ClientOwnedObjects = new HashSet<NetworkInstanceId>();
		Dictionary<short, NetworkMessageDelegate> m_Handlers = new Dictionary<short, NetworkMessageDelegate>();
		readonly NetworkWriter m_Writer = new NetworkWriter();
		readonly SortedDictionary<int, NetworkWriter> m_ChannelBuffers = new SortedDictionary<int, NetworkWriter>();
		const int MaxPacketSize = 16384;
		internal TcpLink m_Link;

		public NetworkConnection() { }

		public List<PlayerController> playerControllers { get { return m_PlayerControllers; } }

		public HashSet<NetworkInstanceId> clientOwnedObjects { get { return m_ClientOwnedObjects; } }

		public bool isConnected { get { return hostId != -1; } }

		public virtual void Initialize(string networkAddress, int networkHostId, int networkConnectionId, HostTopology hostTopology)
		{
			address = networkAddress;
			hostId = networkHostId;
			connectionId = networkConnectionId;
		}

		public void Dispose()
		{
			if (m_Link != null) { m_Link.Close(); m_Link = null; }
		}

		public void Disconnect()
		{
			address = "";
			isReady = false;
			ClientScene.HandleClientDisconnect(this);
			if (m_Link != null) m_Link.Close();
			hostId = -1;
		}

		internal void SetHandlers(Dictionary<short, NetworkMessageDelegate> handlers) { m_Handlers = handlers; }

		public bool InvokeHandlerNoData(short msgType) { return InvokeHandler(msgType, null, 0); }

		public bool InvokeHandler(short msgType, NetworkReader reader, int channelId)
		{
			NetworkMessageDelegate handler;
			if (!m_Handlers.TryGetValue(msgType, out handler) || handler == null) return false;
			NetworkMessage msg = new NetworkMessage();
			msg.msgType = msgType;
			msg.conn = this;
			msg.reader = reader;
			msg.channelId = channelId;
			handler(msg);
			return true;
		}

		internal void AddPlayerController(PlayerController player)
		{
			while (player.playerControllerId >= m_PlayerControllers.Count)
				m_PlayerControllers.Add(new PlayerController());
			m_PlayerControllers[player.playerControllerId] = player;
		}

		internal void RemovePlayerController(short playerControllerId)
		{
			if (playerControllerId >= 0 && playerControllerId < m_PlayerControllers.Count)
				m_PlayerControllers[playerControllerId] = new PlayerController();
		}

		internal bool GetPlayerController(short playerControllerId, out PlayerController playerController)
		{
			playerController = null;
			if (playerControllerId < 0 || playerControllerId >= m_PlayerControllers.Count) return false;
			playerController = m_PlayerControllers[playerControllerId];
			return playerController != null && playerController.IsValid && playerController.gameObject != null;
		}

		public virtual bool Send(short msgType, MessageBase msg) { return SendByChannel(msgType, msg, Channels.DefaultReliable); }

		public virtual bool SendByChannel(short msgType, MessageBase msg, int channelId)
		{
			m_Writer.StartMessage(msgType);
			msg.Serialize(m_Writer);
			m_Writer.FinishMessage();
			return SendWriter(m_Writer, channelId);
		}

		// Messages wait in their channel's buffer until FlushChannels (every frame, or when a
		// buffer grows large) hands them to the transport as one packet.
		public virtual bool SendBytes(byte[] bytes, int numBytes, int channelId)
		{
			if (numBytes <= 0) return false;
			NetworkWriter buffer;
			// Any channel id gets a buffer of its own here; Unity checks the id against the
			// connection's configured channels, logs an error and returns false for one outside
			// them.
			if (!m_ChannelBuffers.TryGetValue(channelId, out buffer))
			{
				buffer = new NetworkWriter();
				m_ChannelBuffers[channelId] = buffer;
			}
			buffer.Write(bytes, 0, numBytes);
			if (buffer.Length >= MaxPacketSize) FlushChannel(channelId, buffer);
			return true;
		}

		public void FlushChannels()
		{
			foreach (KeyValuePair<int, NetworkWriter> channel in m_ChannelBuffers)
				if (channel.Value.Length > 0) FlushChannel(channel.Key, channel.Value);
		}

		void FlushChannel(int channelId, NetworkWriter buffer)
		{
			byte error;
			int length = buffer.Length;
			buffer.SeekZero();
			TransportSend(buffer.AsArray(), length, channelId, out error);
		}

		public virtual bool SendWriter(NetworkWriter writer, int channelId)
		{
			return SendBytes(writer.AsArray(), writer.Length, channelId);
		}

		// Splits a received buffer into its messages: [ushort size][short msgType][size bytes].
		protected void HandleBytes(byte[] buffer, int receivedSize, int channelId)
		{
			int pos = 0;
			while (pos + 4 <= receivedSize)
			{
				int size = buffer[pos] | (buffer[pos + 1] << 8);
				short msgType = (short)(buffer[pos + 2] | (buffer[pos + 3] << 8));
				if (pos + 4 + size > receivedSize)
				{
					Debug.LogError("NetworkConnection: message of type " + msgType + " truncated (" + size + " bytes announced)");
					return;
				}
				NetworkReader reader = new NetworkReader(buffer, pos + 4, size);
				if (!InvokeHandler(msgType, reader, channelId))
					Debug.LogError("Unknown message ID " + msgType + " connId:" + connectionId);
				pos += 4 + size;
			}
		}

		public virtual void TransportRecieve(byte[] bytes, int numBytes, int channelId)
		{
			HandleBytes(bytes, numBytes, channelId);
		}

		public virtual bool TransportSend(byte[] bytes, int numBytes, int channelId, out byte error)
		{
			if (m_Link != null && m_Link.Send(bytes, numBytes, channelId))
			{
				error = 0;
				return true;
			}
			error = 2;
			return false;
		}

		// Reads what the TCP link received; false once the peer has gone.
		internal bool PollLink()
		{
			if (m_Link == null) return true;
			return m_Link.Poll(TransportRecieve);
		}

		public override string ToString()
		{
			// The channel count printed here is always 2; Unity prints the number of channels the
			// connection has.
			return string.Format("hostId: {0} connectionId: {1} isReady: {2} channel count: {3}", hostId, connectionId, isReady, 2);
		}
	}

	// Server side of the host's own client: what the server sends is queued for that client's next update.
	internal sealed class LocalConnectionToClient : NetworkConnection
	{
		internal readonly LocalClient localClient;

		internal LocalConnectionToClient(LocalClient client)
		{
			localClient = client;
			address = "localClient";
		}

		public override bool SendBytes(byte[] bytes, int numBytes, int channelId)
		{
			localClient.QueueBytes(bytes, numBytes, channelId);
			return true;
		}

		public override bool TransportSend(byte[] bytes, int numBytes, int channelId, out byte error)
		{
			error = 0;
			return SendBytes(bytes, numBytes, channelId);
		}
	}

	// Client side of the host's own client: what it sends reaches the server at once.
	internal sealed class LocalConnectionToServer : NetworkConnection
	{
		internal LocalConnectionToServer() { address = "localServer"; }

		public override bool SendBytes(byte[] bytes, int numBytes, int channelId)
		{
			// Zero bytes are passed on and true is always returned here; Unity's local connection
			// logs an error and returns false for zero bytes, and otherwise returns what the
			// server's handling gives.
			byte[] copy = new byte[numBytes];
			Array.Copy(bytes, copy, numBytes);
			NetworkServer.InvokeBytesFromLocalClient(copy, numBytes, channelId);
			return true;
		}

		public override bool TransportSend(byte[] bytes, int numBytes, int channelId, out byte error)
		{
			error = 0;
			return SendBytes(bytes, numBytes, channelId);
		}
	}
}
