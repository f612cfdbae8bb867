// Stand-in for the Unity engine (UnityEngine.Networking, UNet transport layer): configuration types, NetworkTransport, and the plain TCP link (length-prefixed frames) that carries UNet bytes between processes on the loopback address, connected once the host has taken it.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public enum QosType
	{
		Unreliable,
		UnreliableFragmented,
		UnreliableSequenced,
		Reliable,
		ReliableFragmented,
		ReliableSequenced,
		StateUpdate,
		ReliableStateUpdate,
		AllCostDelivery
	}

	[Serializable]
	public class ConnectionConfig
	{
		readonly List<QosType> m_Channels = new List<QosType>();

		public ConnectionConfig() { }

		public ConnectionConfig(ConnectionConfig config)
		{
			if (config == null) throw new NullReferenceException("config is not defined");
			m_Channels.AddRange(config.m_Channels);
		}

		public byte AddChannel(QosType value)
		{
			if (m_Channels.Count > 255) throw new ArgumentOutOfRangeException("Channels Count should be less than 256");
			m_Channels.Add(value);
			return (byte)(m_Channels.Count - 1);
		}
	}

	[Serializable]
	public class HostTopology
	{
		public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
		{
			if (defaultConfig == null) throw new NullReferenceException("config is not defined");
			if (maxDefaultConnections <= 0) throw new ArgumentOutOfRangeException("maxDefaultConnections", "count connection should be > 0");
		}

	}

	[Serializable]
	public class GlobalConfig
	{
	}

	public sealed class NetworkTransport
	{
		static bool s_Started;
		static int s_NextHostId;

		NetworkTransport() { }

		public static bool IsStarted { get { return s_Started; } }

		public static void Init() { Init(new GlobalConfig()); }

		public static void Init(GlobalConfig config) { s_Started = true; }

		// A host here is only an id that connections are filed under; sockets belong to the
		// NetworkServer / NetworkServerSimple / NetworkClient that opened them.
		public static int AddHost(HostTopology topology)
		{
			if (topology == null) throw new NullReferenceException("topology is not defined");
			if (!s_Started) throw new InvalidOperationException("NetworkTransport is not initialized");
			return s_NextHostId++;
		}
	}

	// One TCP stream carrying frames of [int32 length][byte channel][length bytes of UNet messages].
	internal sealed class TcpLink
	{
		Socket m_Socket;
		Task m_Connecting;
		byte[] m_Recv = new byte[8192];
		int m_Count;
		bool m_Connected;
		bool m_Accepted;	// as in the engine's transport, a client is connected once the host has taken its link
		bool m_Closed;

		internal TcpLink(Socket accepted)
		{
			m_Socket = accepted;
			m_Socket.NoDelay = true;
			m_Connected = m_Accepted = true;
		}

		TcpLink() { }

		internal static TcpLink Connect(string address, int port)
		{
			IPAddress ip;
			if (address == "localhost") ip = IPAddress.Loopback;
			else if (!IPAddress.TryParse(address, out ip)) return null;
			TcpLink link = new TcpLink();
			link.m_Socket = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			link.m_Socket.NoDelay = true;
			link.m_Connecting = link.m_Socket.ConnectAsync(new IPEndPoint(ip, port));
			return link;
		}

		internal bool IsConnected { get { return m_Connected && !m_Closed; } }

		internal string RemoteAddress
		{
			get
			{
				IPEndPoint ep = m_Socket == null ? null : m_Socket.RemoteEndPoint as IPEndPoint;
				return ep == null ? "" : ep.Address.ToString();
			}
		}

		// 0 while the connect is pending, 1 once connected, -1 if it failed or the link is closed. The host
		// tells that it has taken the link with an empty first frame.
		internal int PollConnect()
		{
			if (m_Closed) return -1;
			if (m_Connecting != null)
			{
				if (!m_Connecting.IsCompleted) return 0;
				bool ok = m_Connecting.Status == TaskStatus.RanToCompletion;
				m_Connecting = null;
				if (!ok) { Close(); return -1; }
				m_Connected = true;
			}
			if (!m_Connected) return -1;
			if (m_Accepted) return 1;
			try
			{
				int available = m_Socket.Available;
				if (available >= 5) { m_Socket.Receive(new byte[5]); m_Accepted = true; return 1; }
				if (available > 0 || !m_Socket.Poll(0, SelectMode.SelectRead)) return 0;	// else the host closed it
			}
			catch (SocketException) { }
			Close();
			return -1;
		}

		// Finishes a pending connect, reads what has arrived and hands out every complete frame.
		// Returns false once the link is closed.
		internal bool Poll(Action<byte[], int, int> onFrame)
		{
			if (m_Closed) return false;
			int state = PollConnect();
			if (state == 0) return true;
			if (state < 0) return false;
			try
			{
				while (m_Socket.Available > 0)
				{
					if (m_Count == m_Recv.Length) Array.Resize(ref m_Recv, m_Recv.Length * 2);
					int n = m_Socket.Receive(m_Recv, m_Count, m_Recv.Length - m_Count, SocketFlags.None);
					if (n <= 0) break;
					m_Count += n;
				}
				if (m_Socket.Poll(0, SelectMode.SelectRead) && m_Socket.Available == 0)
					m_Closed = true;
			}
			catch (SocketException) { m_Closed = true; }
			catch (ObjectDisposedException) { m_Closed = true; }

			int pos = 0;
			while (m_Count - pos >= 5)
			{
				int length = BitConverter.ToInt32(m_Recv, pos);
				if (length < 0) { m_Closed = true; break; }
				if (m_Count - pos - 5 < length)
				{
					if (length + 5 > m_Recv.Length) Array.Resize(ref m_Recv, length + 5);
					break;
				}
				byte[] frame = new byte[length];
				Array.Copy(m_Recv, pos + 5, frame, 0, length);
				int channel = m_Recv[pos + 4];
				pos += 5 + length;
				// a handler that throws loses its message, as in the engine, and the link goes on
				try { onFrame(frame, length, channel); }
				catch (Exception e) { Debug.LogException(e); }
			}
			if (pos > 0)
			{
				Array.Copy(m_Recv, pos, m_Recv, 0, m_Count - pos);
				m_Count -= pos;
			}
			if (m_Closed) { Close(); return false; }
			return true;
		}

		internal bool Send(byte[] bytes, int numBytes, int channelId)
		{
			if (!IsConnected) return false;
			byte[] frame = new byte[numBytes + 5];
			BitConverter.TryWriteBytes(new Span<byte>(frame, 0, 4), numBytes);
			frame[4] = (byte)channelId;
			Array.Copy(bytes, 0, frame, 5, numBytes);
			try
			{
				int sent = 0;
				while (sent < frame.Length)
					sent += m_Socket.Send(frame, sent, frame.Length - sent, SocketFlags.None);
				return true;
			}
			catch (SocketException) { Close(); return false; }
			catch (ObjectDisposedException) { Close(); return false; }
		}

		internal void Close()
		{
			m_Closed = true;
			if (m_Socket == null) return;
			try { if (m_Connected) m_Socket.Shutdown(SocketShutdown.Both); } catch (SocketException) { } catch (ObjectDisposedException) { }
			m_Socket.Close();
		}
	}

	// A listening socket on the loopback address that hands out accepted links.
	internal sealed class TcpListenerHost
	{
		readonly TcpListener m_Listener;

		TcpListenerHost(TcpListener listener) { m_Listener = listener; }

		internal static TcpListenerHost Listen(int port)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			try { listener.Start(); }
			catch (SocketException e)
			{
				Debug.LogError("Listen on port " + port + " failed: " + e.Message);
				return null;
			}
			return new TcpListenerHost(listener);
		}

		internal int Port { get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; } }

		internal TcpLink Accept()
		{
			if (!m_Listener.Pending()) return null;
			TcpLink link = new TcpLink(m_Listener.AcceptSocket());
			link.Send(new byte[0], 0, 0);	// taken
			return link;
		}

		internal void Stop() { m_Listener.Stop(); }
	}
}
