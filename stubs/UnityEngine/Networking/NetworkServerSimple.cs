// Stand-in for the Unity engine (UnityEngine.Networking, UNet HLAPI): NetworkServerSimple — a TCP listener on the loopback address with its connections and message handlers; NetworkServer runs on one of these.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UnityEngine.Networking
{
	public class NetworkServerSimple
	{
		TcpListenerHost m_Listener;
		int m_ListenPort;
		readonly List<NetworkConnection> m_Connections = new List<NetworkConnection>();
		readonly ReadOnlyCollection<NetworkConnection> m_ConnectionsReadOnly;
		readonly Dictionary<short, NetworkMessageDelegate> m_Handlers = new Dictionary<short, NetworkMessageDelegate>();

		public NetworkServerSimple()
		{
			m_ConnectionsReadOnly = new ReadOnlyCollection<NetworkConnection>(m_Connections);
		}

		public int listenPort { get { return m_ListenPort; } }

		public ReadOnlyCollection<NetworkConnection> connections { get { return m_ConnectionsReadOnly; } }

		public bool Listen(int serverListenPort)
		{
			if (!NetworkTransport.IsStarted) NetworkTransport.Init();
			// Unity opens a NetworkTransport host, which carries UDP traffic, and listens on it.
			// This stub opens a TCP listener instead, and the port it reports is the one that
			// listener is bound to.
			m_Listener = TcpListenerHost.Listen(serverListenPort);
			if (m_Listener == null) return false;
			m_ListenPort = m_Listener.Port;
			return true;
		}

		public void Stop()
		{
			if (m_Listener != null) { m_Listener.Stop(); m_Listener = null; }
			DisconnectAllConnections();
		}

		void DisconnectAllConnections()
		{
			foreach (NetworkConnection conn in m_Connections.ToArray())
				if (conn != null) { conn.Disconnect(); conn.Dispose(); }
			m_Connections.Clear();
		}

		public void RegisterHandler(short msgType, NetworkMessageDelegate handler) { m_Handlers[msgType] = handler; }

		public void UnregisterHandler(short msgType) { m_Handlers.Remove(msgType); }

		public bool SetConnectionAtIndex(NetworkConnection conn)
		{
			while (m_Connections.Count <= conn.connectionId) m_Connections.Add(null);
			if (m_Connections[conn.connectionId] != null) return false;
			m_Connections[conn.connectionId] = conn;
			conn.SetHandlers(m_Handlers);
			return true;
		}

		public bool RemoveConnectionAtIndex(int connectionId)
		{
			if (connectionId < 0 || connectionId >= m_Connections.Count) return false;
			m_Connections[connectionId] = null;
			return true;
		}

		// Accepts waiting peers (ids from 1 up; 0 is the host's own client), then reads every link.
		public void Update()
		{
			if (m_Listener != null)
			{
				TcpLink link;
				while ((link = m_Listener.Accept()) != null)
				{
					int id = 1;
					while (id < m_Connections.Count && m_Connections[id] != null) id++;
					NetworkConnection conn = new NetworkConnection();
					conn.m_Link = link;
					conn.Initialize(link.RemoteAddress, 0, id, null);
					SetConnectionAtIndex(conn);
					OnConnected(conn);
				}
			}
			foreach (NetworkConnection conn in m_Connections.ToArray())
			{
				if (conn == null) continue;
				conn.FlushChannels();
				if (conn.m_Link == null) continue;
				if (!conn.PollLink())
				{
					RemoveConnectionAtIndex(conn.connectionId);
					OnDisconnected(conn);
					conn.hostId = -1;
				}
			}
		}

		public virtual void OnConnected(NetworkConnection conn) { conn.InvokeHandlerNoData(MsgType.Connect); }

		public virtual void OnDisconnected(NetworkConnection conn) { conn.InvokeHandlerNoData(MsgType.Disconnect); }
	}
}
