// Stand-in for the Unity engine (UnityEngine.Networking, UNet HLAPI): NetworkManager — starts and stops host, server and client, changes scenes across the session, creates players, and calls its virtual On... callbacks in the engine's order.
using System.Collections.Generic;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine.Networking
{
	[AddComponentMenu("Network/NetworkManager")]
	public class NetworkManager : MonoBehaviour
	{
		[SerializeField] int m_NetworkPort = 7777;
		[SerializeField] string m_NetworkAddress = "localhost";
		[SerializeField] bool m_DontDestroyOnLoad = true;
		[SerializeField] string m_OfflineScene = "";
		[SerializeField] string m_OnlineScene = "";
		[SerializeField] GameObject m_PlayerPrefab;
		[SerializeField] bool m_AutoCreatePlayer = true;
		[SerializeField] List<GameObject> m_SpawnPrefabs = new List<GameObject>();
		[SerializeField] int m_MaxConnections = 4;
		[SerializeField] List<QosType> m_Channels = new List<QosType>();
		[SerializeField] ConnectionConfig m_ConnectionConfig;
		[SerializeField] GlobalConfig m_GlobalConfig;
		/// <summary>
		/// The match host starts empty in this stub, while Unity sets it to its own matchmaking
		/// host by default.
		/// </summary>
		[SerializeField] string m_MatchHost = "";
		[SerializeField] int m_MatchPort = 443;

		public static NetworkManager singleton;
		public static string networkSceneName = "";

		public bool isNetworkActive;
		public NetworkClient client;
		public MatchInfo matchInfo;
		public List<MatchDesc> matches;

		static AsyncOperation s_LoadingSceneAsync;
		static NetworkConnection s_ClientReadyConnection;
		bool m_ClientLoadedScene;

		public int networkPort { get { return m_NetworkPort; } set { m_NetworkPort = value; } }
		public string networkAddress { get { return m_NetworkAddress; } set { m_NetworkAddress = value; } }
		public GameObject playerPrefab { get { return m_PlayerPrefab; } set { m_PlayerPrefab = value; } }
		public bool autoCreatePlayer { get { return m_AutoCreatePlayer; } set { m_AutoCreatePlayer = value; } }
		public List<GameObject> spawnPrefabs { get { return m_SpawnPrefabs; } }
		public int maxConnections { get { return m_MaxConnections; } set { m_MaxConnections = value; } }
		public List<QosType> channels { get { return m_Channels; } }
		public string matchHost { get { return m_MatchHost; } set { m_MatchHost = value; } }
		public int matchPort { get { return m_MatchPort; } set { m_MatchPort = value; } }

		public ConnectionConfig connectionConfig
		{
			get
			{
				if (m_ConnectionConfig == null) m_ConnectionConfig = new ConnectionConfig();
				return m_ConnectionConfig;
			}
		}

		public GlobalConfig globalConfig
		{
			get
			{
				if (m_GlobalConfig == null) m_GlobalConfig = new GlobalConfig();
				return m_GlobalConfig;
			}
		}

		public int numPlayers
		{
			get
			{
				int amount = 0;
				foreach (NetworkConnection conn in NetworkServer.connections)
				{
					if (conn == null) continue;
					foreach (PlayerController player in conn.playerControllers)
						if (player.IsValid) amount++;
				}
				return amount;
			}
		}

		void Awake() { InitializeSingleton(); }

		void InitializeSingleton()
		{
			if (singleton != null && singleton == this) return;
			if (m_DontDestroyOnLoad)
			{
				if (singleton != null)
				{
					Debug.Log("Multiple NetworkManagers detected in the scene. Only one NetworkManager can exist at a time. The duplicate NetworkManager will not be used.");
					Destroy(gameObject);
					return;
				}
				singleton = this;
				DontDestroyOnLoad(gameObject);
			}
			else singleton = this;
		}

		// --- start / stop --------------------------------------------------------------------------
		public bool StartServer()
		{
			InitializeSingleton();
			OnStartServer();
			if (m_GlobalConfig != null) NetworkTransport.Init(m_GlobalConfig);
			// Only the port reaches the server here. Unity applies connectionConfig, channels and
			// maxConnections to the server when its custom-config option is on, but this stub
			// never uses them.
			if (!NetworkServer.Listen(m_NetworkPort))
			{
				Debug.LogError("StartServer listen failed.");
				return false;
			}
			RegisterServerMessages();
			RegisterOwnPrefabs();
			isNetworkActive = true;
			if (!string.IsNullOrEmpty(m_OnlineScene) && m_OnlineScene != SceneManager.GetActiveScene().name && m_OnlineScene != m_OfflineScene)
				ServerChangeScene(m_OnlineScene);
			else
				NetworkServer.SpawnObjects();
			return true;
		}

		public NetworkClient StartClient()
		{
			InitializeSingleton();
			isNetworkActive = true;
			m_ClientLoadedScene = false;
			client = new NetworkClient();
			RegisterClientMessages(client);
			// The client always connects straight to networkAddress and networkPort, and matchInfo
			// is not read. Unity connects through the relay when matchInfo is set, and with custom
			// config on it also applies connectionConfig and maxConnections to the client.
			client.Connect(m_NetworkAddress, m_NetworkPort);
			OnStartClient(client);
			return client;
		}

		public virtual NetworkClient StartHost()
		{
			OnStartHost();
			if (StartServer())
			{
				NetworkClient localClient = ConnectLocalClient();
				OnStartClient(localClient);
				return localClient;
			}
			return null;
		}

		NetworkClient ConnectLocalClient()
		{
			LocalClient local = new LocalClient();
			m_ClientLoadedScene = false;
			client = local;
			RegisterClientMessages(client);
			local.InternalConnectLocalServer();
			return client;
		}

		public void StopHost()
		{
			OnStopHost();
			StopServer();
			StopClient();
		}

		public void StopServer()
		{
			if (!NetworkServer.active) return;
			OnStopServer();
			NetworkServer.Shutdown();
			isNetworkActive = false;
			if (!string.IsNullOrEmpty(m_OfflineScene)) ServerChangeScene(m_OfflineScene);
		}

		public void StopClient()
		{
			OnStopClient();
			isNetworkActive = false;
			ClientScene.DestroyAllClientObjects();
			if (client != null)
			{
				client.Disconnect();
				client.Shutdown();
				client = null;
			}
			if (!string.IsNullOrEmpty(m_OfflineScene)) ClientChangeScene(m_OfflineScene, false);
		}

		// A client made elsewhere (hole punch, relay) becomes this manager's client; null drops it.
		public void UseExternalClient(NetworkClient externalClient)
		{
			if (externalClient != null)
			{
				client = externalClient;
				isNetworkActive = true;
				m_ClientLoadedScene = false;
				RegisterClientMessages(client);
				OnStartClient(client);
				NetworkPump.Ensure();
			}
			else
			{
				OnStopClient();
				ClientScene.DestroyAllClientObjects();
				if (client != null) ClientScene.HandleClientDisconnect(client.connection);
				client = null;
				if (!string.IsNullOrEmpty(m_OfflineScene)) ClientChangeScene(m_OfflineScene, false);
			}
		}

		public bool IsClientConnected() { return client != null && client.isConnected; }

		// The engine's match service is not part of this stand-in: the game talks to its own match server.
		public void StartMatchMaker()
		{
			// This stub only logs a warning. Unity adds a NetworkMatch component here and points
			// it at matchHost and matchPort, but no match maker is created here.
			Debug.LogWarning("NetworkManager.StartMatchMaker: the engine's matchmaking service is not available; use the game's match server.");
		}

		public void StopMatchMaker()
		{
			// Only the two match fields are cleared. Unity also destroys its NetworkMatch
			// component at this point.
			matchInfo = null;
			matches = null;
		}

		internal static void ShutdownAll()
		{
			NetworkServer.Shutdown();
			NetworkClient.ShutdownAll();
			ClientScene.ClearPrefabs();
			networkSceneName = "";
			s_LoadingSceneAsync = null;
			s_ClientReadyConnection = null;
			if (singleton != null)
			{
				singleton.client = null;
				singleton.isNetworkActive = false;
			}
		}

		// --- scenes --------------------------------------------------------------------------------
		// Clients are told to load the scene too; each side finishes in FinishLoadScene.
		public virtual void ServerChangeScene(string newSceneName)
		{
			if (string.IsNullOrEmpty(newSceneName))
			{
				Debug.LogError("ServerChangeScene empty scene name");
				return;
			}
			NetworkServer.SetAllClientsNotReady();
			networkSceneName = newSceneName;
			s_LoadingSceneAsync = SceneManager.LoadSceneAsync(newSceneName);
			NetworkServer.SendToAll(MsgType.Scene, new StringMessage(networkSceneName));
			NetworkPump.Ensure();
		}

		void ClientChangeScene(string newSceneName, bool forceReload)
		{
			if (string.IsNullOrEmpty(newSceneName)) return;
			if (!forceReload && newSceneName == SceneManager.GetActiveScene().name)
			{
				if (s_ClientReadyConnection != null)
				{
					m_ClientLoadedScene = false;
					OnClientConnect(s_ClientReadyConnection);
					s_ClientReadyConnection = null;
				}
				return;
			}
			s_LoadingSceneAsync = SceneManager.LoadSceneAsync(newSceneName);
			networkSceneName = newSceneName;
			NetworkPump.Ensure();
		}

		internal static void UpdateScene()
		{
			if (singleton == null || s_LoadingSceneAsync == null || !s_LoadingSceneAsync.isDone) return;
			s_LoadingSceneAsync = null;
			singleton.FinishLoadScene();
		}

		void FinishLoadScene()
		{
			if (client != null && s_ClientReadyConnection != null)
			{
				m_ClientLoadedScene = true;
				OnClientConnect(s_ClientReadyConnection);
				s_ClientReadyConnection = null;
			}
			if (NetworkServer.active)
			{
				NetworkServer.SpawnObjects();
				OnServerSceneChanged(networkSceneName);
			}
			if (IsClientConnected())
			{
				RegisterClientMessages(client);
				OnClientSceneChanged(client.connection);
			}
		}

		// --- message plumbing ----------------------------------------------------------------------
		void RegisterServerMessages()
		{
			NetworkServer.RegisterHandler(MsgType.Connect, OnServerConnectInternal);
			NetworkServer.RegisterHandler(MsgType.Disconnect, OnServerDisconnectInternal);
			NetworkServer.RegisterHandler(MsgType.Ready, OnServerReadyMessageInternal);
			NetworkServer.RegisterHandler(MsgType.AddPlayer, OnServerAddPlayerMessageInternal);
			NetworkServer.RegisterHandler(MsgType.RemovePlayer, OnServerRemovePlayerMessageInternal);
		}

		void RegisterClientMessages(NetworkClient client)
		{
			client.RegisterHandler(MsgType.Connect, OnClientConnectInternal);
			client.RegisterHandler(MsgType.Disconnect, OnClientDisconnectInternal);
			client.RegisterHandler(MsgType.NotReady, OnClientNotReadyMessageInternal);
			client.RegisterHandler(MsgType.Scene, OnClientSceneInternal);
			RegisterOwnPrefabs();
		}

		// Known prefabs are never taken for objects of the loaded scene.
		internal virtual void RegisterOwnPrefabs()
		{
			if (m_PlayerPrefab != null && m_PlayerPrefab.GetComponent<NetworkIdentity>() != null) ClientScene.RegisterPrefab(m_PlayerPrefab);
			foreach (GameObject prefab in m_SpawnPrefabs)
				if (prefab != null) ClientScene.RegisterPrefab(prefab);
		}

		void OnServerConnectInternal(NetworkMessage netMsg)
		{
			if (networkSceneName != "" && networkSceneName != m_OfflineScene)
				netMsg.conn.Send(MsgType.Scene, new StringMessage(networkSceneName));
			OnServerConnect(netMsg.conn);
		}

		void OnServerDisconnectInternal(NetworkMessage netMsg) { OnServerDisconnect(netMsg.conn); }

		void OnServerReadyMessageInternal(NetworkMessage netMsg) { OnServerReady(netMsg.conn); }

		void OnServerAddPlayerMessageInternal(NetworkMessage netMsg)
		{
			AddPlayerMessage msg = netMsg.ReadMessage<AddPlayerMessage>();
			if (msg.msgSize != 0)
				OnServerAddPlayer(netMsg.conn, msg.playerControllerId, new NetworkReader(msg.msgData));
			else
				OnServerAddPlayer(netMsg.conn, msg.playerControllerId);
		}

		void OnServerRemovePlayerMessageInternal(NetworkMessage netMsg)
		{
			RemovePlayerMessage msg = netMsg.ReadMessage<RemovePlayerMessage>();
			PlayerController player;
			netMsg.conn.GetPlayerController(msg.playerControllerId, out player);
			OnServerRemovePlayer(netMsg.conn, player);
			netMsg.conn.RemovePlayerController(msg.playerControllerId);
		}

		// With an online scene, the client waits for the server's scene before it counts as connected.
		void OnClientConnectInternal(NetworkMessage netMsg)
		{
			if (string.IsNullOrEmpty(m_OnlineScene) || m_OnlineScene == m_OfflineScene)
			{
				m_ClientLoadedScene = false;
				OnClientConnect(netMsg.conn);
			}
			else s_ClientReadyConnection = netMsg.conn;
		}

		void OnClientDisconnectInternal(NetworkMessage netMsg) { OnClientDisconnect(netMsg.conn); }

		void OnClientNotReadyMessageInternal(NetworkMessage netMsg)
		{
			ClientScene.SetNotReady();
			OnClientNotReady(netMsg.conn);
		}

		void OnClientSceneInternal(NetworkMessage netMsg)
		{
			string newSceneName = netMsg.reader.ReadString();
			if (IsClientConnected() && !NetworkServer.active) ClientChangeScene(newSceneName, true);
		}

		// --- server callbacks ----------------------------------------------------------------------
		public virtual void OnServerConnect(NetworkConnection conn) { }

		public virtual void OnServerDisconnect(NetworkConnection conn) { NetworkServer.DestroyPlayersForConnection(conn); }

		public virtual void OnServerReady(NetworkConnection conn) { NetworkServer.SetClientReady(conn); }

		public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader extraMessageReader)
		{
			OnServerAddPlayerInternal(conn, playerControllerId);
		}

		public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
		{
			OnServerAddPlayerInternal(conn, playerControllerId);
		}

		void OnServerAddPlayerInternal(NetworkConnection conn, short playerControllerId)
		{
			if (m_PlayerPrefab == null || m_PlayerPrefab.GetComponent<NetworkIdentity>() == null)
			{
				Debug.LogError("The PlayerPrefab is empty or has no NetworkIdentity on the NetworkManager. Please setup a PlayerPrefab object.");
				return;
			}
			PlayerController existing;
			if (conn.GetPlayerController(playerControllerId, out existing))
			{
				Debug.LogError("There is already a player at that playerControllerId for this connections.");
				return;
			}
			// The player is always spawned at the origin with no rotation. Unity picks a
			// NetworkStartPosition through GetStartPosition when the scene has one, and uses the
			// origin only when none exists.
			GameObject player = (GameObject)Instantiate(m_PlayerPrefab, Vector3.zero, Quaternion.identity);
			NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);
		}

		public virtual void OnServerRemovePlayer(NetworkConnection conn, PlayerController player)
		{
			if (player != null && player.gameObject != null) NetworkServer.Destroy(player.gameObject);
		}

		public virtual void OnServerSceneChanged(string sceneName) { }

		// --- client callbacks ----------------------------------------------------------------------
		public virtual void OnClientConnect(NetworkConnection conn)
		{
			if (!m_ClientLoadedScene)
			{
				ClientScene.Ready(conn);
				if (m_AutoCreatePlayer) ClientScene.AddPlayer(0);
			}
		}

		public virtual void OnClientDisconnect(NetworkConnection conn) { StopClient(); }

		public virtual void OnClientNotReady(NetworkConnection conn) { }

		public virtual void OnClientSceneChanged(NetworkConnection conn)
		{
			ClientScene.Ready(conn);
			if (!m_AutoCreatePlayer) return;
			bool addPlayer = true;
			foreach (PlayerController player in ClientScene.localPlayers)
				if (player.gameObject != null) { addPlayer = false; break; }
			if (addPlayer) ClientScene.AddPlayer(0);
		}

		// --- start / stop callbacks ----------------------------------------------------------------
		public virtual void OnStartHost() { }
		public virtual void OnStartServer() { }
		public virtual void OnStartClient(NetworkClient client) { }
		public virtual void OnStopServer() { }
		public virtual void OnStopClient() { }
		public virtual void OnStopHost() { }
	}
}
