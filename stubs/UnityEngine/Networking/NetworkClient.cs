// Stand-in for the Unity engine (UnityEngine.Networking, UNet HLAPI): NetworkClient — a client over TCP to 127.0.0.1:port that sends its connect request again as the engine's transport does (or over a connection another transport feeds), and LocalClient, the host's own client inside the server's process.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public class NetworkClient
	{
		enum ConnectState { None, Connecting, Connected, Disconnected, Failed }

		// the engine transport's defaults: a connect request that the host has not taken is sent again after
		// ConnectTimeout seconds, up to MaxConnectionAttempt requests
		const int MaxConnectionAttempt = 10;
		const float ConnectTimeout = 2f;

		static readonly List<NetworkClient> s_Clients = new List<NetworkClient>();
		static bool s_IsActive;

		internal NetworkConnection m_Connection;
		readonly Dictionary<short, NetworkMessageDelegate> m_Handlers = new Dictionary<short, NetworkMessageDelegate>();
		ConnectState m_AsyncConnect = ConnectState.None;
		TcpLink m_Link;
		string m_ServerIp = "";
		int m_ServerPort;
		int m_Attempts;
		float m_AttemptTime;

		public static List<NetworkClient> allClients { get { return s_Clients; } }
		public static bool active { get { return s_IsActive; } }

		public NetworkClient()
		{
			s_Clients.Add(this);
			ClientScene.RegisterSystemHandlers(this, false);
		}

		// Wraps a connection whose bytes another transport delivers; it counts as connected.
		public NetworkClient(NetworkConnection conn)
		{
			s_Clients.Add(this);
			SetActive(true);
			m_Connection = conn;
			m_AsyncConnect = ConnectState.Connected;
			conn.SetHandlers(m_Handlers);
			ClientScene.RegisterSystemHandlers(this, false);
		}

		internal static void SetActive(bool state)
		{
			if (!s_IsActive && state) NetworkTransport.Init();
			s_IsActive = state;
		}

		public NetworkConnection connection { get { return m_Connection; } }
		public Dictionary<short, NetworkMessageDelegate> handlers { get { return m_Handlers; } }
		public bool isConnected { get { return m_AsyncConnect == ConnectState.Connected; } }

		public void Connect(string serverIp, int serverPort)
		{
			SetActive(true);
			m_ServerIp = serverIp;
			m_ServerPort = serverPort;
			m_Link = TcpLink.Connect(serverIp, serverPort);
			if (m_Link == null)
			{
				Debug.LogError("Invalid address " + serverIp);
				m_AsyncConnect = ConnectState.Failed;
				return;
			}
			m_AsyncConnect = ConnectState.Connecting;
			m_Attempts = 1;
			m_AttemptTime = Time.realtimeSinceStartup;
			m_Connection = new NetworkConnection();
			m_Connection.m_Link = m_Link;
			m_Connection.SetHandlers(m_Handlers);
			NetworkPump.Ensure();
		}

		public void RegisterHandler(short msgType, NetworkMessageDelegate handler) { m_Handlers[msgType] = handler; }

		public void UnregisterHandler(short msgType) { m_Handlers.Remove(msgType); }

		internal void RegisterHandlerSafe(short msgType, NetworkMessageDelegate handler) { m_Handlers[msgType] = handler; }

		public bool Send(short msgType, MessageBase msg) { return SendByChannel(msgType, msg, Channels.DefaultReliable); }

		public bool SendByChannel(short msgType, MessageBase msg, int channelId)
		{
			if (m_Connection == null || m_AsyncConnect != ConnectState.Connected)
			{
				Debug.LogError("NetworkClient Send when not connected to a server");
				return false;
			}
			return m_Connection.SendByChannel(msgType, msg, channelId);
		}

		public void Disconnect()
		{
			m_AsyncConnect = ConnectState.Disconnected;
			ClientScene.HandleClientDisconnect(m_Connection);
			if (m_Connection != null)
			{
				m_Connection.Disconnect();
				m_Connection.Dispose();
				m_Connection = null;
			}
			m_Link = null;
		}

		public virtual void Shutdown()
		{
			Disconnect();
			s_Clients.Remove(this);
			if (s_Clients.Count == 0)
			{
				SetActive(false);
				ClientScene.Shutdown();
			}
		}

		internal void MarkConnected() { m_AsyncConnect = ConnectState.Connected; }

		// Finishes a pending connect (the Connect handler runs before any data is read), then reads
		// what the server sent; a closed link gives the Disconnect handler.
		internal virtual void Update()
		{
			if (m_Link == null || m_Connection == null) return;
			if (m_AsyncConnect == ConnectState.Connecting)
			{
				int state = m_Link.PollConnect();
				if (state == 0) return;
				if (state < 0 && m_Attempts < MaxConnectionAttempt)
				{
					if (Time.realtimeSinceStartup - m_AttemptTime >= ConnectTimeout)
					{
						m_Link = m_Connection.m_Link = TcpLink.Connect(m_ServerIp, m_ServerPort);
						m_Attempts++;
						m_AttemptTime = Time.realtimeSinceStartup;
					}
					return;
				}
				if (state < 0)
				{
					m_AsyncConnect = ConnectState.Failed;
					m_Link = null;
					Debug.LogError("Failed to connect to server " + m_ServerIp + ":" + m_ServerPort);
					m_Connection.InvokeHandlerNoData(MsgType.Disconnect);
					return;
				}
				m_AsyncConnect = ConnectState.Connected;
				m_Connection.Initialize(m_ServerIp, 0, 0, null);
				m_Connection.InvokeHandlerNoData(MsgType.Connect);
				if (m_Link == null || m_Connection == null) return;
			}
			if (m_Connection.PollLink()) return;
			NetworkConnection conn = m_Connection;
			m_Link = null;
			m_AsyncConnect = ConnectState.Disconnected;
			ClientScene.HandleClientDisconnect(conn);
			conn.InvokeHandlerNoData(MsgType.Disconnect);
			conn.hostId = -1;
		}

		internal static void UpdateClients()
		{
			foreach (NetworkClient c in s_Clients.ToArray())
			{
				if (!s_Clients.Contains(c)) continue;
				c.Update();
				if (c.m_Connection != null) c.m_Connection.FlushChannels();
			}
		}

		public static void ShutdownAll()
		{
			while (s_Clients.Count != 0) s_Clients[0].Shutdown();
			s_IsActive = false;
			ClientScene.Shutdown();
		}
	}

	// The host's own client: its connection reaches the server directly and what the server sends
	// back is handled on this client's next update, in order.
	internal sealed class LocalClient : NetworkClient
	{
		readonly Queue<KeyValuePair<int, byte[]>> m_Queue = new Queue<KeyValuePair<int, byte[]>>();
		bool m_Connected;

		internal LocalClient() { }

		internal void InternalConnectLocalServer()
		{
			SetActive(true);
			m_Connection = new LocalConnectionToServer();
			m_Connection.SetHandlers(handlers);
			m_Connection.connectionId = 0;
			m_Connected = true;
			MarkConnected();
			ClientScene.RegisterSystemHandlers(this, true);
			NetworkServer.AddLocalClient(this);
			// The client learns it is connected on its next update, as a remote one would.
			NetworkWriter writer = new NetworkWriter();
			writer.StartMessage(MsgType.Connect);
			writer.FinishMessage();
			QueueBytes(writer.AsArray(), writer.Length, Channels.DefaultReliable);
			NetworkPump.Ensure();
		}

		internal void QueueBytes(byte[] bytes, int numBytes, int channelId)
		{
			byte[] copy = new byte[numBytes];
			Array.Copy(bytes, copy, numBytes);
			m_Queue.Enqueue(new KeyValuePair<int, byte[]>(channelId, copy));
		}

		internal override void Update()
		{
			while (m_Connected && m_Queue.Count > 0)
			{
				KeyValuePair<int, byte[]> item = m_Queue.Dequeue();
				m_Connection.TransportRecieve(item.Value, item.Value.Length, item.Key);
			}
		}

		public override void Shutdown()
		{
			m_Connected = false;
			m_Queue.Clear();
			NetworkServer.RemoveLocalClient();
			base.Shutdown();
		}
	}
}
