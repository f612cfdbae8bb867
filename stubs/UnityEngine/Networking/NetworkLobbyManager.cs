// Stand-in for the Unity engine (UnityEngine.Networking, UNet HLAPI): NetworkLobbyManager and NetworkLobbyPlayer — a lobby player per added player in the lobby scene; when every lobby player is ready the play scene loads and each lobby player is replaced by a game player.
using System.Collections.Generic;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine.Networking
{
	[AddComponentMenu("Network/NetworkLobbyManager")]
	public class NetworkLobbyManager : NetworkManager
	{
		[SerializeField] int m_MaxPlayers = 4;
		[SerializeField] int m_MaxPlayersPerConnection = 1;
		[SerializeField] int m_MinPlayers;
		[SerializeField] NetworkLobbyPlayer m_LobbyPlayerPrefab;
		[SerializeField] GameObject m_GamePlayerPrefab;
		[SerializeField] string m_LobbyScene = "";
		[SerializeField] string m_PlayScene = "";

		public NetworkLobbyPlayer[] lobbySlots = new NetworkLobbyPlayer[0];

		public int maxPlayers { get { return m_MaxPlayers; } set { m_MaxPlayers = value; } }
		public int maxPlayersPerConnection { get { return m_MaxPlayersPerConnection; } set { m_MaxPlayersPerConnection = value; } }
		public NetworkLobbyPlayer lobbyPlayerPrefab { get { return m_LobbyPlayerPrefab; } set { m_LobbyPlayerPrefab = value; } }
		public GameObject gamePlayerPrefab { get { return m_GamePlayerPrefab; } set { m_GamePlayerPrefab = value; } }
		public string lobbyScene { get { return m_LobbyScene; } set { m_LobbyScene = value; } }
		public string playScene { get { return m_PlayScene; } set { m_PlayScene = value; } }

		static string ActiveSceneName { get { return SceneManager.GetActiveScene().name; } }

		byte FindSlot()
		{
			for (byte i = 0; i < m_MaxPlayers && i < lobbySlots.Length; i++)
				if (lobbySlots[i] == null) return i;
			return byte.MaxValue;
		}

		void EnsureSlots()
		{
			if (lobbySlots == null || lobbySlots.Length == 0) lobbySlots = new NetworkLobbyPlayer[m_MaxPlayers];
		}

		// --- server --------------------------------------------------------------------------------
		public override void OnStartServer()
		{
			if (string.IsNullOrEmpty(m_LobbyScene)) Debug.LogError("NetworkLobbyManager LobbyScene is empty. Set the LobbyScene in the inspector for the NetworkLobbyMangaer");
			if (string.IsNullOrEmpty(m_PlayScene)) Debug.LogError("NetworkLobbyManager PlayScene is empty. Set the PlayScene in the inspector for the NetworkLobbyMangaer");
			EnsureSlots();
			NetworkServer.RegisterHandler(MsgType.LobbyReadyToBegin, OnServerReadyToBeginMessage);
			NetworkServer.RegisterHandler(MsgType.LobbyReturnToLobby, OnServerReturnToLobbyMessage);
			OnLobbyStartServer();
		}

		public override void OnStartHost() { OnLobbyStartHost(); }

		public override void OnStopHost() { OnLobbyStopHost(); }

		// A player may join only while the lobby scene is up and a seat is free.
		public override void OnServerConnect(NetworkConnection conn)
		{
			if (numPlayers >= maxPlayers || ActiveSceneName != m_LobbyScene)
			{
				conn.Disconnect();
				return;
			}
			base.OnServerConnect(conn);
			OnLobbyServerConnect(conn);
		}

		public override void OnServerDisconnect(NetworkConnection conn)
		{
			base.OnServerDisconnect(conn);
			for (int i = 0; i < lobbySlots.Length; i++)
			{
				NetworkLobbyPlayer player = lobbySlots[i];
				if (player == null) continue;
				if (player.connectionToClient == conn)
				{
					lobbySlots[i] = null;
					NetworkServer.Destroy(player.gameObject);
				}
			}
			OnLobbyServerDisconnect(conn);
		}

		public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
		{
			if (ActiveSceneName != m_LobbyScene) return;
			EnsureSlots();
			int numPlayersForConnection = 0;
			foreach (PlayerController player in conn.playerControllers)
				if (player.IsValid) numPlayersForConnection++;
			if (numPlayersForConnection >= maxPlayersPerConnection)
			{
				Debug.LogWarning("NetworkLobbyManager no more players for this connection.");
				conn.Send(MsgType.LobbyAddPlayerFailed, new EmptyMessage());
				return;
			}
			byte slot = FindSlot();
			if (slot == byte.MaxValue)
			{
				Debug.LogWarning("NetworkLobbyManager no space for more players");
				conn.Send(MsgType.LobbyAddPlayerFailed, new EmptyMessage());
				return;
			}
			GameObject newLobbyGameObject = OnLobbyServerCreateLobbyPlayer(conn, playerControllerId);
			if (newLobbyGameObject == null)
				newLobbyGameObject = (GameObject)Instantiate(lobbyPlayerPrefab.gameObject, Vector3.zero, Quaternion.identity);
			NetworkLobbyPlayer newLobbyPlayer = newLobbyGameObject.GetComponent<NetworkLobbyPlayer>();
			newLobbyPlayer.slot = slot;
			lobbySlots[slot] = newLobbyPlayer;
			NetworkServer.AddPlayerForConnection(conn, newLobbyGameObject, playerControllerId);
		}

		public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader extraMessageReader)
		{
			OnServerAddPlayer(conn, playerControllerId);
		}

		public override void OnServerRemovePlayer(NetworkConnection conn, PlayerController player)
		{
			if (player == null || player.gameObject == null) return;
			short playerControllerId = player.playerControllerId;
			NetworkLobbyPlayer lobbyPlayer = player.gameObject.GetComponent<NetworkLobbyPlayer>();
			if (lobbyPlayer != null && lobbyPlayer.slot < lobbySlots.Length) lobbySlots[lobbyPlayer.slot] = null;
			base.OnServerRemovePlayer(conn, player);
			foreach (NetworkLobbyPlayer p in lobbySlots)
			{
				if (p == null) continue;
				p.readyToBegin = false;
				LobbyReadyToBeginMessage msg = new LobbyReadyToBeginMessage();
				msg.slotId = p.slot;
				msg.readyState = false;
				NetworkServer.SendToReady(null, MsgType.LobbyReadyToBegin, msg);
			}
			OnLobbyServerPlayerRemoved(conn, playerControllerId);
		}

		// Back in the lobby scene the lobby players replace the game players again.
		public override void ServerChangeScene(string sceneName)
		{
			if (sceneName == m_LobbyScene)
			{
				foreach (NetworkLobbyPlayer lobbyPlayer in lobbySlots)
				{
					if (lobbyPlayer == null) continue;
					NetworkIdentity uv = lobbyPlayer.GetComponent<NetworkIdentity>();
					NetworkConnection conn = uv.connectionToClient;
					if (conn == null) continue;
					PlayerController playerController;
					if (conn.GetPlayerController(uv.playerControllerId, out playerController) && playerController.gameObject != lobbyPlayer.gameObject)
						NetworkServer.Destroy(playerController.gameObject);
					if (NetworkServer.active)
					{
						lobbyPlayer.readyToBegin = false;
						if (playerController == null || playerController.gameObject != lobbyPlayer.gameObject)
							NetworkServer.ReplacePlayerForConnection(conn, lobbyPlayer.gameObject, uv.playerControllerId);
					}
				}
			}
			base.ServerChangeScene(sceneName);
		}

		public override void OnServerSceneChanged(string sceneName) { OnLobbyServerSceneChanged(sceneName); }

		// A client ready in the play scene gets a game player for each of its lobby players.
		public override void OnServerReady(NetworkConnection conn)
		{
			base.OnServerReady(conn);
			if (ActiveSceneName != m_PlayScene) return;
			foreach (PlayerController player in conn.playerControllers.ToArray())
				if (player.IsValid && player.gameObject != null) SceneLoadedForPlayer(conn, player.gameObject);
		}

		void SceneLoadedForPlayer(NetworkConnection conn, GameObject lobbyPlayerGameObject)
		{
			NetworkLobbyPlayer lobbyPlayer = lobbyPlayerGameObject.GetComponent<NetworkLobbyPlayer>();
			if (lobbyPlayer == null) return;
			short controllerId = lobbyPlayerGameObject.GetComponent<NetworkIdentity>().playerControllerId;
			GameObject gamePlayer = OnLobbyServerCreateGamePlayer(conn, controllerId);
			if (gamePlayer == null)
				gamePlayer = (GameObject)Instantiate(gamePlayerPrefab, Vector3.zero, Quaternion.identity);
			if (!OnLobbyServerSceneLoadedForPlayer(lobbyPlayerGameObject, gamePlayer)) return;
			NetworkServer.ReplacePlayerForConnection(conn, gamePlayer, controllerId);
		}

		void OnServerReadyToBeginMessage(NetworkMessage netMsg)
		{
			LobbyReadyToBeginMessage msg = netMsg.ReadMessage<LobbyReadyToBeginMessage>();
			PlayerController lobbyController;
			if (!netMsg.conn.GetPlayerController((short)msg.slotId, out lobbyController))
			{
				Debug.LogError("NetworkLobbyManager OnServerReadyToBeginMessage invalid playerControllerId " + msg.slotId);
				return;
			}
			NetworkLobbyPlayer lobbyPlayer = lobbyController.gameObject.GetComponent<NetworkLobbyPlayer>();
			if (lobbyPlayer == null) return;
			lobbyPlayer.readyToBegin = msg.readyState;
			LobbyReadyToBeginMessage outMsg = new LobbyReadyToBeginMessage();
			outMsg.slotId = lobbyPlayer.slot;
			outMsg.readyState = msg.readyState;
			NetworkServer.SendToReady(null, MsgType.LobbyReadyToBegin, outMsg);
			CheckReadyToBegin();
		}

		void OnServerReturnToLobbyMessage(NetworkMessage netMsg) { ServerReturnToLobby(); }

		public void CheckReadyToBegin()
		{
			if (ActiveSceneName != m_LobbyScene) return;
			int readyCount = 0;
			foreach (NetworkLobbyPlayer lobbyPlayer in lobbySlots)
			{
				if (lobbyPlayer == null) continue;
				if (!lobbyPlayer.readyToBegin) return;
				readyCount++;
			}
			if (readyCount == 0 || (m_MinPlayers > 0 && readyCount < m_MinPlayers)) return;
			OnLobbyServerPlayersReady();
		}

		public void ServerReturnToLobby()
		{
			if (!NetworkServer.active)
			{
				Debug.Log("ServerReturnToLobby called on client");
				return;
			}
			ServerChangeScene(m_LobbyScene);
		}

		internal override void RegisterOwnPrefabs()
		{
			base.RegisterOwnPrefabs();
			if (m_LobbyPlayerPrefab != null) ClientScene.RegisterPrefab(m_LobbyPlayerPrefab.gameObject);
			if (m_GamePlayerPrefab != null && m_GamePlayerPrefab.GetComponent<NetworkIdentity>() != null) ClientScene.RegisterPrefab(m_GamePlayerPrefab);
		}

		// --- client --------------------------------------------------------------------------------
		public override void OnStartClient(NetworkClient lobbyClient)
		{
			EnsureSlots();
			if (m_LobbyPlayerPrefab == null) Debug.LogError("NetworkLobbyManager no LobbyPlayer prefab is registered. Please add a LobbyPlayer prefab.");
			else ClientScene.RegisterPrefab(m_LobbyPlayerPrefab.gameObject);
			if (m_GamePlayerPrefab == null) Debug.LogError("NetworkLobbyManager no GamePlayer prefab is registered. Please add a GamePlayer prefab.");
			else ClientScene.RegisterPrefab(m_GamePlayerPrefab);
			lobbyClient.RegisterHandler(MsgType.LobbyReadyToBegin, OnClientReadyToBegin);
			lobbyClient.RegisterHandler(MsgType.LobbyAddPlayerFailed, OnClientAddPlayerFailedMessage);
			OnLobbyStartClient(lobbyClient);
		}

		public override void OnStopClient()
		{
			OnLobbyStopClient();
			CallOnClientExitLobby();
		}

		public override void OnClientConnect(NetworkConnection conn)
		{
			OnLobbyClientConnect(conn);
			CallOnClientEnterLobby();
			base.OnClientConnect(conn);
		}

		public override void OnClientDisconnect(NetworkConnection conn)
		{
			OnLobbyClientDisconnect(conn);
			base.OnClientDisconnect(conn);
		}

		public override void OnClientSceneChanged(NetworkConnection conn)
		{
			if (ActiveSceneName == m_LobbyScene)
			{
				if (client != null && client.isConnected) CallOnClientEnterLobby();
			}
			else CallOnClientExitLobby();
			base.OnClientSceneChanged(conn);
			OnLobbyClientSceneChanged(conn);
		}

		void OnClientReadyToBegin(NetworkMessage netMsg)
		{
			LobbyReadyToBeginMessage msg = netMsg.ReadMessage<LobbyReadyToBeginMessage>();
			if (msg.slotId >= lobbySlots.Length)
			{
				Debug.LogError("NetworkLobbyManager OnClientReadyToBegin invalid lobby slot " + msg.slotId);
				return;
			}
			NetworkLobbyPlayer lobbyPlayer = lobbySlots[msg.slotId];
			if (lobbyPlayer == null || lobbyPlayer.gameObject == null)
			{
				Debug.LogError("NetworkLobbyManager OnClientReadyToBegin no player at lobby slot " + msg.slotId);
				return;
			}
			lobbyPlayer.readyToBegin = msg.readyState;
			lobbyPlayer.OnClientReady(msg.readyState);
		}

		void OnClientAddPlayerFailedMessage(NetworkMessage netMsg)
		{
			OnLobbyClientAddPlayerFailed();
		}

		void CallOnClientEnterLobby()
		{
			OnLobbyClientEnter();
			foreach (NetworkLobbyPlayer player in lobbySlots)
			{
				if (player == null) continue;
				player.readyToBegin = false;
				player.OnClientEnterLobby();
			}
		}

		void CallOnClientExitLobby()
		{
			OnLobbyClientExit();
			foreach (NetworkLobbyPlayer player in lobbySlots)
			{
				if (player == null) continue;
				player.OnClientExitLobby();
			}
		}

		// --- lobby callbacks -----------------------------------------------------------------------
		public virtual void OnLobbyStartHost() { }
		public virtual void OnLobbyStopHost() { }
		public virtual void OnLobbyStartServer() { }
		public virtual void OnLobbyServerConnect(NetworkConnection conn) { }
		public virtual void OnLobbyServerDisconnect(NetworkConnection conn) { }
		public virtual void OnLobbyServerSceneChanged(string sceneName) { }
		public virtual GameObject OnLobbyServerCreateLobbyPlayer(NetworkConnection conn, short playerControllerId) { return null; }
		public virtual GameObject OnLobbyServerCreateGamePlayer(NetworkConnection conn, short playerControllerId) { return null; }
		public virtual void OnLobbyServerPlayerRemoved(NetworkConnection conn, short playerControllerId) { }
		public virtual bool OnLobbyServerSceneLoadedForPlayer(GameObject lobbyPlayer, GameObject gamePlayer) { return true; }
		public virtual void OnLobbyServerPlayersReady() { ServerChangeScene(m_PlayScene); }
		public virtual void OnLobbyClientEnter() { }
		public virtual void OnLobbyClientExit() { }
		public virtual void OnLobbyClientConnect(NetworkConnection conn) { }
		public virtual void OnLobbyClientDisconnect(NetworkConnection conn) { }
		public virtual void OnLobbyStartClient(NetworkClient lobbyClient) { }
		public virtual void OnLobbyStopClient() { }
		public virtual void OnLobbyClientSceneChanged(NetworkConnection conn) { }
		public virtual void OnLobbyClientAddPlayerFailed() { }
	}

	[DisallowMultipleComponent]
	[AddComponentMenu("Network/NetworkLobbyPlayer")]
	public class NetworkLobbyPlayer : NetworkBehaviour
	{
		byte m_Slot;
		bool m_ReadyToBegin;

		public byte slot { get { return m_Slot; } set { m_Slot = value; } }
		public bool readyToBegin { get { return m_ReadyToBegin; } set { m_ReadyToBegin = value; } }

		void Start() { DontDestroyOnLoad(gameObject); }

		// On each client the player takes its seat in the lobby.
		public override void OnStartClient()
		{
			NetworkLobbyManager lobby = NetworkManager.singleton as NetworkLobbyManager;
			if (lobby == null)
			{
				Debug.LogError("LobbyPlayer could not find a NetworkLobbyManager. The LobbyPlayer requires a NetworkLobbyManager object to function. Make sure that there is one in the scene.");
				return;
			}
			if (lobby.lobbySlots == null || lobby.lobbySlots.Length == 0) lobby.lobbySlots = new NetworkLobbyPlayer[lobby.maxPlayers];
			if (m_Slot < lobby.lobbySlots.Length) lobby.lobbySlots[m_Slot] = this;
			m_ReadyToBegin = false;
			OnClientEnterLobby();
		}

		public void SendReadyToBeginMessage()
		{
			NetworkLobbyManager lobby = NetworkManager.singleton as NetworkLobbyManager;
			if (lobby == null || lobby.client == null) return;
			LobbyReadyToBeginMessage msg = new LobbyReadyToBeginMessage();
			msg.slotId = (byte)playerControllerId;
			msg.readyState = true;
			lobby.client.Send(MsgType.LobbyReadyToBegin, msg);
		}

		public virtual void OnClientEnterLobby() { }
		public virtual void OnClientExitLobby() { }
		public virtual void OnClientReady(bool readyState) { }

		// The seat and readiness travel with every state the object sends.
		public override bool OnSerialize(NetworkWriter writer, bool initialState)
		{
			writer.Write(m_Slot);
			writer.Write(m_ReadyToBegin);
			return true;
		}

		public override void OnDeserialize(NetworkReader reader, bool initialState)
		{
			m_Slot = reader.ReadByte();
			m_ReadyToBegin = reader.ReadBoolean();
		}
	}
}
