// Stand-in for the Unity engine (UnityEngine.Networking, UNet HLAPI): NetworkDiscovery — announces a game and hears announcements with UDP datagrams on the loopback address only.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace UnityEngine.Networking
{
	[DisallowMultipleComponent]
	[AddComponentMenu("Network/NetworkDiscovery")]
	public class NetworkDiscovery : MonoBehaviour
	{
		[SerializeField] int m_BroadcastPort = 47777;
		[SerializeField] int m_BroadcastKey = 2222;
		[SerializeField] int m_BroadcastVersion = 1;
		[SerializeField] int m_BroadcastSubVersion = 1;
		[SerializeField] int m_BroadcastInterval = 1000;
		[SerializeField] bool m_UseNetworkManager = true;
		[SerializeField] string m_BroadcastData = "HELLO";

		UdpClient m_Socket;
		bool m_Running;
		bool m_IsServer;
		bool m_IsClient;
		float m_NextBroadcast;
		byte[] m_MsgOut;

		public bool isServer { get { return m_IsServer; } }
		public bool isClient { get { return m_IsClient; } }

		// The announced text: the manager's address and port when it is used, else broadcastData.
		public bool Initialize()
		{
			if (m_BroadcastData.Length >= 1024)
			{
				Debug.LogError("NetworkDiscovery Initialize - data too large. max is 1024");
				return false;
			}
			if (m_UseNetworkManager && NetworkManager.singleton != null)
				m_BroadcastData = "NetworkManager:" + NetworkManager.singleton.networkAddress + ":" + NetworkManager.singleton.networkPort;
			byte[] data = Encoding.UTF8.GetBytes(m_BroadcastData);
			m_MsgOut = new byte[12 + data.Length];
			BitConverter.TryWriteBytes(new Span<byte>(m_MsgOut, 0, 4), m_BroadcastKey);
			BitConverter.TryWriteBytes(new Span<byte>(m_MsgOut, 4, 4), m_BroadcastVersion);
			BitConverter.TryWriteBytes(new Span<byte>(m_MsgOut, 8, 4), m_BroadcastSubVersion);
			Array.Copy(data, 0, m_MsgOut, 12, data.Length);
			return true;
		}

		public bool StartAsClient()
		{
			if (m_Running) { Debug.LogError("NetworkDiscovery StartAsClient already started"); return false; }
			if (m_MsgOut == null && !Initialize()) return false;
			try
			{
				m_Socket = new UdpClient();
				m_Socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				m_Socket.Client.Bind(new IPEndPoint(IPAddress.Loopback, m_BroadcastPort));
			}
			catch (SocketException e)
			{
				Debug.LogError("NetworkDiscovery StartAsClient - failed: " + e.Message);
				Close();
				return false;
			}
			m_Running = true;
			m_IsClient = true;
			return true;
		}

		public bool StartAsServer()
		{
			if (m_Running) { Debug.LogError("NetworkDiscovery StartAsServer already started"); return false; }
			if (m_MsgOut == null && !Initialize()) return false;
			m_Socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
			m_Running = true;
			m_IsServer = true;
			m_NextBroadcast = 0f;
			return true;
		}

		public void StopBroadcast()
		{
			if (!m_Running) { Debug.LogWarning("NetworkDiscovery StopBroadcast not started"); return; }
			Close();
		}

		void Close()
		{
			if (m_Socket != null) { m_Socket.Close(); m_Socket = null; }
			m_Running = m_IsServer = m_IsClient = false;
		}

		void Update()
		{
			if (!m_Running || m_Socket == null) return;
			try
			{
				if (m_IsServer && Time.realtimeSinceStartup >= m_NextBroadcast)
				{
					m_NextBroadcast = Time.realtimeSinceStartup + m_BroadcastInterval / 1000f;
					m_Socket.Send(m_MsgOut, m_MsgOut.Length, new IPEndPoint(IPAddress.Loopback, m_BroadcastPort));
				}
				if (!m_IsClient) return;
				while (m_Socket != null && m_Socket.Available > 0)
				{
					IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
					byte[] msg = m_Socket.Receive(ref from);
					if (msg.Length < 12) continue;
					// The key, version and subversion are checked here against the first 12 bytes
					// of the datagram; in Unity the transport matches these broadcast credentials
					// itself.
					if (BitConverter.ToInt32(msg, 0) != m_BroadcastKey || BitConverter.ToInt32(msg, 4) != m_BroadcastVersion || BitConverter.ToInt32(msg, 8) != m_BroadcastSubVersion) continue;
					byte[] data = new byte[msg.Length - 12];
					Array.Copy(msg, 12, data, 0, data.Length);
					// The sender's message is not stored here; before this call Unity also records
					// it in broadcastsReceived.
					OnReceivedBroadcast(from.Address.ToString(), Encoding.UTF8.GetString(data));
				}
			}
			catch (SocketException e) { Debug.LogError("NetworkDiscovery: " + e.Message); }
		}

		void OnDestroy() { Close(); }

		public virtual void OnReceivedBroadcast(string fromAddress, string data) { }
	}
}
