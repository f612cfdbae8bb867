/*
 * Runs the game's networking on top of the UNET lobby manager by joining three paths. Start loads
 * the matchmaking host and ports from Config.json or the chosen serverMode. SetMatchHost then
 * creates a NetMatch component, and its callbacks (OnMatchCreate, OnMatchJoined, OnFoundGame,
 * OnNotification and the search callbacks) pick a relay, hole-punch or direct-IP connection
 * through the sibling NetConnector. The lobby and game-state coroutines step every peer through
 * the GameStateManager states using the players and characters arrays, which are indexed by slot
 * and sized by maxNetPlayers. StartMatchMaker must run before SearchGame, PartyReady or JoinMatch,
 * because those use netMatchMaker without a null check.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;
using System.Net;
using dradelin.Core;
using dradelin.Engine.Networking.Match;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Objects;
using dradelin.Game.Actors.PC;
using dradelin.Engine;
using dradelin.Engine.Networking;
using dradelin.Engine.Urbanize;
using dradelin.Game.GUI;

namespace dradelin.Game.Networking
{
	/// <summary>
	/// Needs NetDiscovery and NetConnector components on the same GameObject, because Start fetches
	/// them and assigns connector.netManager straight away. Other code normally reaches this
	/// component through the static instance property.
	/// </summary>
	[AddComponentMenu ("xlDev/Networking/NetManager")]
	public class NetManager : NetworkLobbyManager
	{
		#region Public Methods

		/// <summary>
		/// Raised only by OnNotification, one event per notification name; each handler receives
		/// the notification's name and value unchanged.
		/// </summary>
		public event NotificationEvent		NotificationAccountInvitation;
		public event NotificationEvent		NotificationAccountAccept;
		public event NotificationEvent		NotificationAccountDecline;
		public event NotificationEvent		NotificationPartyInvite;
		public event NotificationEvent		NotificationPartyCancel;
		public event NotificationEvent		NotificationPartyQuit;
		public event NotificationEvent		NotificationPartyReady;
		public event NotificationEvent		NotificationPartyAccept;
		public event NotificationEvent		NotificationPartyStart;
		public event NotificationEvent		NotificationFriendOnline;
		public event NotificationEvent		NotificationFriendOffline;
		/// <summary>
		/// Raised by OnFoundGame just before the connectivity check for the found game starts.
		/// </summary>
		public event OnFoundGameDelegate	EventOnFoundGame;

		/// <summary>
		/// Serializable so that JsonUtility.FromJsonOverwrite in Start can fill it. Fields missing
		/// from the JSON keep these defaults, and any serverMode other than UseConfigJSON then
		/// overwrites all three fields.
		/// </summary>
		[System.Serializable]
		public class Config
		{
			public string matchHost = "match-dev.example";
			public int matchPort = 3000;
			/// <summary>
			/// Becomes networkPort in Start, so it is the port StartHost and StartClient use and
			/// the one CreateLocalLobby advertises.
			/// </summary>
			public int gamePort = 27015;
		}

		public delegate void	NotificationEvent(string name, string value);

		/// <summary>
		/// Dispatches a matchmaking-server notification to the event that matches its name. A name
		/// that no case matches falls out of the switch and is ignored.
		/// </summary>
		public void				OnNotification(Notification response)
		{
			switch (response.name)
			{
			case "Account.Invitation":
				{
					NotificationAccountInvitation(response.name, response.value);
				}
				break;
			case "Account.Accept":
				{
					NotificationAccountAccept(response.name, response.value);
				}
				break;
			case "Account.Decline":
				{
					NotificationAccountDecline(response.name, response.value);
				}
				break;
			case "Party.Invite":
				{
					NotificationPartyInvite(response.name, response.value);
				}
				break;
			case "Party.Cancel":
				{
					NotificationPartyCancel(response.name, response.value);
				}
				break;
			case "Party.Quit":
				{
					NotificationPartyQuit(response.name, response.value);
				}
				break;
			case "Party.Start":
				{
					NotificationPartyStart(response.name, response.value);
				}
				break;
			case "Party.Ready":
				{
					instance.NotificationPartyReady(response.name, response.value);
				}
				break;
			case "Party.Accept":
				{
					NotificationPartyAccept(response.name, response.value);
				}
				break;
			case "Account.FriendOnline":
				{
					NotificationFriendOnline(response.name, response.value);
				}
				break;
			case "Account.FriendOffline":
				{
					NotificationFriendOffline(response.name, response.value);
				}
				break;
			}
		}

		/// <summary>
		/// StartMatchMaker and HandleEnterOnline both set this back to ws before building the
		/// matchmaker URI, so an earlier assignment does not survive those calls.
		/// </summary>
		public NetMatch.Protocol matchProtocol
		{
			get {	return m_MatchProtocol;	}
			set {	m_MatchProtocol = value;	}
		}

		private NetMatch.Protocol	m_MatchProtocol = NetMatch.Protocol.ws;

		/// <summary>
		/// Read only in Start. UseConfigJSON keeps whatever Config.json supplied, or the Config
		/// defaults if the file is absent; every other value replaces host and ports with a fixed
		/// set.
		/// </summary>
		public enum ServerAddress
		{
			LOCAL,
			DEV,
			PREPROD,
			PROD,
			UseConfigJSON
		}

		public enum HostPreference
		{
			HOST,
			CLIENT,
			NONE
		}

		/// <summary>
		/// When true, Update does not raise the exit-online event after the matchmaker connection
		/// closes.
		/// </summary>
		public bool				disableOnline;
		/// <summary>
		/// When true, OnMatchCreate and OnMatchJoined route the connection through the connector,
		/// and FetchIpAndCreateMatch appends the connector guid to the match name.
		/// </summary>
		public bool				automaticMatching;
		/// <summary>
		/// With automaticMatching, makes the code reuse the connector's server or client instead of
		/// cancelling connectivity and cleaning hole-punch state.
		/// </summary>
		public bool				reuseClient;
		public ServerAddress	serverMode = ServerAddress.UseConfigJSON;
		[Header("Only in Editor")]
		public HostPreference	hostPreference = HostPreference.NONE;
		/// <summary>
		/// Length of the players and characters arrays each time they are reallocated.
		/// TryToStartLobby needs exactly this many NetPlayers, and both sync methods count up to
		/// it.
		/// </summary>
		public static int		maxNetPlayers = 2;
		public GameObject		lobbyPlayer;

		[HideInInspector] public bool offline = false;

		/// <summary>
		/// Copied from each create or join response, even when that response reports failure.
		/// </summary>
		[HideInInspector]
		public List<int>		currentSeeds;
		/// <summary>
		/// Set by TryToStartLobby and reset to zero on teardown. SetLobbyState and SetGameState
		/// walk slots from netPlayerCount - 1 down to 0.
		/// </summary>
		public int				netPlayerCount;
		protected static		NetManager ms_instance; // Singleton - use NetManager.instance

		public NetPlayer		localPlayer;
		/// <summary>
		/// Indexed by NetPlayer.slot and parallel to characters: entry i in both arrays belongs to
		/// the same player. Both are reallocated empty in OnMatchCreate, OnLocalMatchDestroy and
		/// DestroyMatch.
		/// </summary>
		public NetPlayer[]		players;
		public NetCharacterBase[]	characters;
		/// <summary>
		/// Cleared every time a discovery broadcast is stopped here.
		/// </summary>
		public bool				foundHost;
		public float			startGameWaitTime = 15f;

		[ToolTip("Online  MatchMaker")]
		public NetMatch			netMatchMaker;

		private Config			m_matchConfig = new Config();

		/// <summary>
		/// Captured in Start from playScene before any scene change, so it keeps the starting value
		/// whatever playScene becomes later.
		/// </summary>
		public string			OriginalPlayScene { get; protected set; }

		/// <summary>
		/// Reads the cached field only, so unlike instance it never searches the scene.
		/// </summary>
		public static bool		HasInstance()
		{
			return ms_instance != null;
		}

		private NetDiscovery	netDiscovery;
		private NetConnector	connector;

		/// <summary>
		/// Holds the running BackToLobbyRoutine so BackToLobby cannot start a second one; the
		/// routine clears it on its last step.
		/// </summary>
		private Coroutine		backToLobbyRoutine;

		#endregion
		#region Singleton

		/// <summary>
		/// Searches the scene with FindObjectOfType on first access and caches the result. It
		/// returns null when no NetManager exists, and searches again on the next access.
		/// </summary>
		public static NetManager	instance
		{
			get {
				if (ms_instance == null)
				{
					ms_instance = (NetManager)FindObjectOfType (typeof(NetManager));
				}
				return ms_instance;
			}
		}

		#endregion
		#region MonoBehaviour methods

		// Unity message, called at creation of the object
		protected void Start()
		{
			// connector is dereferenced on the next line without a check, so a missing
			// NetConnector fails here.
			netDiscovery = GetComponent<NetDiscovery>();
			connector = GetComponent<NetConnector>();
			connector.netManager = this;

			// Saved before any scene switch so the original play scene can still be read later.
			OriginalPlayScene = playScene;

			//	Turbotuned from Config file
			string path = Application.streamingAssetsPath + "/Config.json";
			// The config file is optional; without it m_matchConfig keeps the Config field
			// defaults.
			if (System.IO.File.Exists(path))
			{
				string dataAsJson = "";
				using (System.IO.StreamReader sr = new System.IO.StreamReader(path, System.Text.Encoding.Default))
				{
					dataAsJson = sr.ReadToEnd();
					// Overwrites only the fields present in the JSON text; a partial file changes
					// only those fields.
					JsonUtility.FromJsonOverwrite(dataAsJson, m_matchConfig);
				}
			}

			// Each non-JSON mode replaces all three values. For example, LOCAL sets a loopback
			// host, match port 8011 and game port 27015, whatever the JSON said.
			if (serverMode == NetManager.ServerAddress.LOCAL)
			{
				m_matchConfig.matchHost = "127.0.0.1";
				m_matchConfig.matchPort = 8011;
				m_matchConfig.gamePort = 27015;
			}

			if (serverMode == NetManager.ServerAddress.DEV)
			{
				m_matchConfig.matchHost = "match-dev.example";
				m_matchConfig.matchPort = 8080;
				m_matchConfig.gamePort = 27015;
			}

			if (serverMode == NetManager.ServerAddress.PREPROD)
			{
				m_matchConfig.matchHost = "match-dev.example";
				m_matchConfig.matchPort = 80;
				m_matchConfig.gamePort = 27015;
			}

			// PROD alone also points the connector's facilitatorIP at the production match host.
			if (serverMode == NetManager.ServerAddress.PROD)
			{
				m_matchConfig.matchHost = "match-prod.example";
				m_matchConfig.matchPort = 8182;
				m_matchConfig.gamePort = 27015;
				connector.facilitatorIP = "match-prod.example";
			}

			// Copies the chosen game port into the UNET port, after the serverMode overrides have
			// run.
			networkPort = m_matchConfig.gamePort;

			// Kept for the PartyReady and SearchGame requests, which send it as the private
			// address.
			privateAddress = NetUtils.GetLocalIPAddress();

			// Static event subscriptions. OnDestroy removes each of these seven so the static
			// events hold no reference to a destroyed component.
			GUIEvents.EnterOnline						+= HandleEnterOnline;
			GUIEvents.ExitOnline						+= HandleExitOnline;
			GUIEvents.CreateGame						+= HandleCreateGame;
			GUIEvents.JoinGame							+= HandleJoinGame;

			//	Load & Destroy & Start and Stop Client are due to the Scene Switch
			GameEvents.GameLoading						+= HandleGameLoad;
			GameEvents.GameUnloading					+= HandleGameUnload;

			DebugEvents.DebugOn							+= HandleDebugOn;
		}

		// Unity message, called at destruction of the object
		protected void OnDestroy()
		{
			DebugEvents.DebugOn							-= HandleDebugOn;

			GameEvents.GameUnloading					-= HandleGameUnload;
			GameEvents.GameLoading						-= HandleGameLoad;

			GUIEvents.CreateGame						-= HandleCreateGame;
			GUIEvents.JoinGame							-= HandleJoinGame;
			GUIEvents.ExitOnline						-= HandleExitOnline;
			GUIEvents.EnterOnline						-= HandleEnterOnline;
		}

		// Unity message, called every frame
		private void Update()
		{
			// Runs only while the component is enabled, which the handlers below limit to moments
			// outside a multiplayer game. Clearing logged before raising the event stops it from
			// firing again on every later frame while the connection stays closed.
			if (netMatchMaker && netMatchMaker.hasClosed && !disableOnline && netMatchMaker.hasClosed && netMatchMaker.logged)
			{
				// [Hack] to prevent multiple online exits
				netMatchMaker.logged = false;

				GUIEvents.TriggerExitOnline(true);
			}
		}

		/// <summary>
		/// Turns Update back on once a game unloads, so the check for a closed matchmaker
		/// connection resumes.
		/// </summary>
		private void HandleGameUnload()
		{
			enabled = true; // Enabled only for online games
		}

		/// <summary>
		/// Accepts only IPv4 or IPv6 addresses into networkAddress; a null address or another
		/// family leaves the current value unchanged.
		/// </summary>
		void OnExternalIPAddress(IPAddress addr)
		{
			if(addr == null) return;
			switch (addr.AddressFamily)
			{
				case System.Net.Sockets.AddressFamily.InterNetwork:
				case System.Net.Sockets.AddressFamily.InterNetworkV6:
					networkAddress = addr.ToString();
					break;
				default:
					break;
			}
		}

		#endregion
		#region Event Handlers

		/// <summary>
		/// Stops Update for the length of the game and listens for a return to the main menu. That
		/// handler removes itself when it runs, and HandleGameLoad also removes it once a game
		/// loads.
		/// </summary>
		private void HandleCreateGame()
		{
			enabled = false; // Disabled during a multiplayer game
			GameEvents.MainMenu += HandleBackToMainMenu;
		}

		/// <summary>
		/// Copies the configured match host and port into the base manager's matchHost and
		/// matchPort fields.
		/// </summary>
		private void HandleEnterOnline()
		{
			matchHost = m_matchConfig.matchHost;
			matchPort = m_matchConfig.matchPort;
			matchProtocol = NetMatch.Protocol.ws;
		}

		/// <summary>
		/// Tears down the matchmaker whatever the error flag says; the flag is not read.
		/// </summary>
		private void HandleExitOnline(bool error)
		{
			StopMatchMaker();
		}

		private void HandleJoinGame()
		{
			enabled = false; // Disabled during a multiplayer game
			GameEvents.MainMenu += HandleBackToMainMenu;
		}

		/// <summary>
		/// On the host, when players[0] is the server and a matchmaker exists, builds a
		/// StartNetMatchRequest from PlayerData (tutorial flags, seed, difficulty, corpo, mission)
		/// and both players' slot, name and role. On every machine it then drops the main-menu
		/// subscription added by HandleCreateGame or HandleJoinGame.
		/// </summary>
		private void HandleGameLoad()
		{
			//	Should be called by the Server
			if (players != null && players[0] != null && players[0].isServer && netMatchMaker)
			{
				// Grab missionData !
				StartNetMatchRequest startMatch = new StartNetMatchRequest();
				startMatch.isTutorialHacker		= PlayerAccount.IsHackerTutorial();
				startMatch.isTutorialStealth	= PlayerAccount.IsStealthTutorial();
				startMatch.seed					= PlayerData.instance.currentProceduralSeed;
				startMatch.difficulty			= PlayerData.instance.currentDifficulty;
				// Sends an empty string rather than null when no corpo is chosen.
				if (PlayerData.instance.currentCorpo != null)
				{
					startMatch.corpo = PlayerData.instance.currentCorpo.name;
				}
				else
				{
					startMatch.corpo = string.Empty;
				}

				startMatch.missionType		= PlayerData.instance.currentMissionObjective;
				// A mission type that no case lists leaves startMatch.type at its default.
				switch (PlayerData.instance.currentMissionType)
				{
				case PlayerData.MissionType.NormalMission:
					startMatch.type = "Normal";
					break;
				case PlayerData.MissionType.StoryMissionP1:
					startMatch.type = "StoryP1";
					break;
				case PlayerData.MissionType.StoryMissionP2:
					startMatch.type = "StoryP2";
					break;
				}

				// The GUIPlayer isLobbyHost flag decides whether a player fills the host or the
				// guest fields. If two players share the same flag, the later one overwrites the
				// earlier one's values.
				foreach (var player in players)
				{
					var guiPlayer = player.GetComponent<GUIPlayer>();
					if (guiPlayer.isLobbyHost)
					{
						startMatch.hostCharId		= guiPlayer.slotId;
						startMatch.hostCharName		= guiPlayer.playerName;
						startMatch.hostCharRole		= (int)player.role;
					}
					else
					{
						startMatch.guestCharId		= guiPlayer.slotId;
						startMatch.guestCharName	= guiPlayer.playerName;
						startMatch.guestCharRole	= (int)player.role;
					}
				}

				// Offline local games build the request but never send it to the matchmaker.
				if (!offline)
				{
					netMatchMaker.StartMatch(startMatch, null);
				}
			}

			GameEvents.MainMenu -= HandleBackToMainMenu;
		}

		/// <summary>
		/// Stops the discovery broadcast whether this peer was discovering as client or as server,
		/// and clears foundHost. It then re-enables Update and unsubscribes itself, so it runs once
		/// per subscription.
		/// </summary>
		private void HandleBackToMainMenu()
		{
			if (netDiscovery && netDiscovery.enabled)
			{
				if (netDiscovery.isClient)
				{
					netDiscovery.StopBroadcast();
				}

				if (netDiscovery.isServer)
				{
					netDiscovery.StopBroadcast();
				}

				foundHost = false;
			}

			enabled = true; // Enabled only for online games
			GameEvents.MainMenu -= HandleBackToMainMenu;
		}

		/// <summary>
		/// Debug mode turns off the Update check for a closed matchmaker connection.
		/// </summary>
		private void HandleDebugOn()
		{
			enabled = false;
		}

		#endregion
		#region Connections

		/// <summary>
		/// Uses the current local-player count as the next controller id. With one local player
		/// already added, this requests controller id 1.
		/// </summary>
		public void TryToAddLocalPlayer ()
		{
			ClientScene.AddPlayer ((short)(ClientScene.localPlayers.Count));
		}

		/// <summary>
		/// Gives the scene's Floor-tagged FloorGenerator the current procedural seed before base
		/// handling, matching what OnServerSceneChanged does on the server. Clearing loadingScene
		/// afterwards lets ServerChangeScene accept a request for the same scene again.
		/// </summary>
		public override void	OnClientSceneChanged(NetworkConnection conn)
		{
			GameObject floor = GameObject.FindGameObjectWithTag("Floor");
			if (floor != null)
			{
				FloorGenerator floorGen = floor.GetComponent<FloorGenerator>();
				if (floorGen != null && PlayerData.instance != null)
				{
					floorGen.seed = PlayerData.instance.currentProceduralSeed;
				}
			}

			base.OnClientSceneChanged (conn);
			loadingScene = null;
		}

		//	Unity message
		public override void OnClientConnect (NetworkConnection conn)
		{
			base.OnClientConnect (conn);
		}

		//	Unity message
		public override void OnServerConnect (NetworkConnection conn)
		{
			base.OnServerConnect (conn);
		}

		//	Unity message
		public override void OnServerAddPlayer (
			NetworkConnection conn,
			short playerControllerId)
		{
			base.OnServerAddPlayer (conn, playerControllerId);
		}

		//	Unity message
		public override void OnServerAddPlayer(
			NetworkConnection conn,
			short playerControllerId,
			NetworkReader extraMessageReader)
		{
			base.OnServerAddPlayer (conn, playerControllerId, extraMessageReader);
		}

		//	Unity message
		public override void OnLobbyClientAddPlayerFailed()
		{
			base.OnLobbyClientAddPlayerFailed ();
		}

		//	Unity message, (only for the client)
		//	Called on the client when connected to a server.
		public override void OnLobbyClientConnect(NetworkConnection conn)
		{
			// Once a client has connected to a host, it stops its discovery broadcast and clears
			// foundHost.
			base.OnLobbyClientConnect(conn);

			// Stop broadcasting this server for client
			if (netDiscovery != null && netDiscovery.enabled && netDiscovery.isClient)
			{
				netDiscovery.StopBroadcast();
				foundHost = false;
			}
		}

		//	Unity message (only for the client)
		//	Called on clients when a network client disconnects from a network server.
		public override void OnLobbyClientDisconnect(NetworkConnection conn)
		{
			// Removes the client message handlers that OnLobbyStartClient registered, but only
			// while a client is active.
			if (NetworkClient.active && client != null)
			{
				client.UnregisterHandler(56);
				client.UnregisterHandler(57);
				client.UnregisterHandler(58);

				client.UnregisterHandler(48);
				client.UnregisterHandler(49);
			}

			// Each check reads the state left by the previous trigger. So if the triggers update
			// state synchronously, a client in eGameLoad walks through Initialize, Start, End and
			// Terminate to eGameUnload in one call, while one in eGameEnd goes through Terminate
			// to Unload.
			if(GameStateManager.instance.state == GameStateManager.EGameState.eGameLoad)	//	local player
				GameEvents.TriggerChangeGameState (GameStateManager.EGameState.eGameInitialize);
			if(GameStateManager.instance.state == GameStateManager.EGameState.eGameInitialize)	//	gameplay player
				GameEvents.TriggerChangeGameState (GameStateManager.EGameState.eGameStart);
			if(GameStateManager.instance.state == GameStateManager.EGameState.eGameStart)	//	local player
				GameEvents.TriggerChangeGameState (GameStateManager.EGameState.eGameEnd);
			if(GameStateManager.instance.state == GameStateManager.EGameState.eGameEnd)	//	local player
				GameEvents.TriggerChangeGameState (GameStateManager.EGameState.eGameTerminate);
			if(GameStateManager.instance.state == GameStateManager.EGameState.eGameTerminate)	//	local player
				GameEvents.TriggerChangeGameState (GameStateManager.EGameState.eGameUnload);

			// The disconnected event is raised after base handling, with error set to true.
			base.OnLobbyClientDisconnect(conn);	//	local player

			//	[WARNING] could be called twice
			GameEvents.TriggerGameDisconnected (error: true);
		}

		//	Unity message (only for the client)
		public override void OnLobbyClientEnter()
		{
			base.OnLobbyClientEnter();
		}

		//	Unity message (only for the client)
		public override void OnLobbyClientExit()
		{
			base.OnLobbyClientExit();
		}

		//	Unity message (only for the client)
		public override void OnLobbyClientSceneChanged(NetworkConnection conn)
		{
			base.OnLobbyClientSceneChanged(conn);
		}

		//	Unity message (only for the server)
		public override void OnLobbyServerConnect(NetworkConnection conn)
		{
			// numPlayers does not yet include this connection. For example, with maxConnections 2
			// and one player present, 1 + 1 == 2, so discovery stops broadcasting the now-full
			// server.
			base.OnLobbyServerConnect(conn);

			// Stop broadcasting this server when max players is reach.
			if (netDiscovery != null && netDiscovery.enabled && netDiscovery.isServer && numPlayers + 1 == maxConnections)
			{
				netDiscovery.StopBroadcast();
				foundHost = false;
			}
		}

		//	Unity message (only for the server)
		public override GameObject OnLobbyServerCreateGamePlayer(NetworkConnection conn, short playerControllerId)
		{
			return base.OnLobbyServerCreateGamePlayer(conn, playerControllerId);
		}

		//	Unity message (only for the server)
		public override GameObject OnLobbyServerCreateLobbyPlayer(NetworkConnection conn, short playerControllerId)
		{
			GameObject newPlayer = base.OnLobbyServerCreateLobbyPlayer(conn, playerControllerId);

			return newPlayer;
		}

		//	Unity message (only for the server)
		public override void OnLobbyServerDisconnect(NetworkConnection conn)
		{
			// Removes server message handlers that OnLobbyStartServer registered.
			base.OnLobbyServerDisconnect(conn);
			NetworkServer.UnregisterHandler(56);
			NetworkServer.UnregisterHandler(58);
			NetworkServer.UnregisterHandler(54);
			NetworkServer.UnregisterHandler(55);
			NetworkServer.UnregisterHandler(64);
			NetworkServer.UnregisterHandler(65);
			NetworkServer.UnregisterHandler(61);
			NetworkServer.UnregisterHandler(63);

			// cpt tracks the index inside the foreach, so the matching slot is cleared in both
			// parallel arrays for any character whose server connection has the disconnected
			// connection's id.
			int cpt = 0;
			foreach (NetCharacterBase character in characters)
			{
				if (character != null &&
					character.connectionToServer != null &&
					character.connectionToServer.connectionId == conn.connectionId)
				{
					characters[cpt] = null;
					players[cpt] = null;
				}
				++cpt;
			}

			// The same cascading state walk as on the client side, so the server also ends up in
			// eGameUnload before returning to the lobby.
			if(GameStateManager.instance.state == GameStateManager.EGameState.eGameLoad)	//	local player
				GameEvents.TriggerChangeGameState (GameStateManager.EGameState.eGameInitialize);
			if(GameStateManager.instance.state == GameStateManager.EGameState.eGameInitialize)	//	gameplay player
				GameEvents.TriggerChangeGameState (GameStateManager.EGameState.eGameStart);
			if(GameStateManager.instance.state == GameStateManager.EGameState.eGameStart)	//	local player
				GameEvents.TriggerChangeGameState (GameStateManager.EGameState.eGameEnd);
			if(GameStateManager.instance.state == GameStateManager.EGameState.eGameEnd)	//	local player
				GameEvents.TriggerChangeGameState (GameStateManager.EGameState.eGameTerminate);
			if(GameStateManager.instance.state == GameStateManager.EGameState.eGameTerminate)	//	local player
				GameEvents.TriggerChangeGameState (GameStateManager.EGameState.eGameUnload);

			// Sends everyone back to the lobby scene after the game states have been unwound.
			ServerReturnToLobby ();

			GameEvents.TriggerGameDisconnected (error: true);
		}

		//	Unity message (only for the server)
		public override void OnLobbyServerPlayerRemoved(NetworkConnection conn, short playerControllerId)
		{
			base.OnLobbyServerPlayerRemoved(conn, playerControllerId);
		}

		//	Unity message (only for the server)
		public override void OnLobbyServerSceneChanged(string sceneName)
		{
			base.OnLobbyServerSceneChanged(sceneName);
		}

		//	Unity message (only for the server)
		public override bool OnLobbyServerSceneLoadedForPlayer(GameObject lobbyPlayer, GameObject gamePlayer)
		{
			// Copies the lobby player's slot onto the spawned game character. It returns false
			// when either object, its NetPlayer or its NetCharacter is missing.
			if (lobbyPlayer == null || gamePlayer == null)
				return false;

			NetPlayer		player;
			NetCharacter	character;

			if ((player = lobbyPlayer.GetComponent<NetPlayer>()) == null ||
				(character = gamePlayer.GetComponent<NetCharacter>()) == null)
				return false;

			character.slot = player.slot;

			return true;
		}

		//	Unity message
		public override void OnLobbyStartClient(NetworkClient aClient)
		{
			// Principal Server/Client
			aClient.RegisterHandler (48, NetCharacterBase.OnSetNullParent);
			// These client handlers are registered on the new client before base handling;
			// OnLobbyClientDisconnect unregisters the same five ids.
			aClient.RegisterHandler (49, NetCharacterBase.OnSetParent);

			aClient.RegisterHandler (56, Hackable.OnTriggerClientHackMessage);
			aClient.RegisterHandler (57, Hackable.OnTriggerClientForceHackMessage);
			aClient.RegisterHandler (58, Hackable.OnTriggerClientUnhackMessage);

			base.OnLobbyStartClient (aClient);
		}

		//	Unity message
		public override void OnLobbyStartHost()
		{
			base.OnLobbyStartHost();
		}

		//	Unity message (only for the server)
		public override void OnLobbyStartServer()
		{
			base.OnLobbyStartServer();
			// Server-side handlers are registered after the base server has started;
			// OnLobbyServerDisconnect unregisters them.
			NetworkServer.RegisterHandler(56, Hackable.OnTriggerHackMessage);
			NetworkServer.RegisterHandler(57, Hackable.OnTriggerForceHackMessage);
			NetworkServer.RegisterHandler(58, Hackable.OnTriggerUnhackMessage);
			NetworkServer.RegisterHandler(54, Grabbable.OnTriggerGrabMessage);
			NetworkServer.RegisterHandler(55, Grabbable.OnTriggerDropMessage);
			NetworkServer.RegisterHandler(64, dradelin.Game.Actors.PC.PCHackerAction.OnSelectNetNodeMessage);
			NetworkServer.RegisterHandler(65, dradelin.Game.Actors.PC.PCHackerAction.OnUnselectNetNodeMessage);
			NetworkServer.RegisterHandler(61, AlarmDisabler.OnTriggerStopAlarmMessage);
			NetworkServer.RegisterHandler(63, AlarmDisabler.OnTriggerStopMinigameMessage);
		}

		//	Unity message
		public override void OnLobbyStopClient()
		{
			base.OnLobbyStopClient();
		}

		//	Unity message
		public override void OnLobbyStopHost()
		{
			// After the base host shutdown, client-side scene objects are destroyed when
			// Network.isClient is set.
			base.OnLobbyStopHost();

			if (Network.isClient)
			{
				ClientScene.DestroyAllClientObjects();
			}
		}

		/// <summary>
		/// Records in PlayerData whether this return is for a local multiplayer game, then starts
		/// the routine unless one is already running.
		/// </summary>
		public void	BackToLobby()
		{
			PlayerData.instance.localBackToLobby = PlayerData.IsLocalMultiplayer();

			if (backToLobbyRoutine == null)
			{
				backToLobbyRoutine = StartCoroutine(BackToLobbyRoutine());
			}
		}

		/// <summary>
		/// Sends players to eLobbyStart, then moves the global state one step per frame, from
		/// eGameEnd through Terminate, Unload and MainMenu to eLobbyStart. Each step runs only if
		/// the previous one took effect. Local multiplayer recreates the local lobby, and after two
		/// seconds a running server switches to lobbyScene.
		/// </summary>
		IEnumerator BackToLobbyRoutine()
		{
			if (players != null)
			{
				// In local multiplayer only slot 0 is moved. Otherwise every live entry is moved,
				// and the Unity bool test skips null or destroyed players.
				if (PlayerData.IsLocalMultiplayer() && players.Length > 0)
				{
					players[0].ChangeState(GameStateManager.EGameState.eLobbyStart);
					players[0].SetGameState(GameStateManager.EGameState.eLobbyStart);
				}
				else
				{
					foreach (var player in players)
					{
						if (player)
						{
							player.ChangeState(GameStateManager.EGameState.eLobbyStart);
							player.SetGameState(GameStateManager.EGameState.eLobbyStart);
						}
					}
				}
			}

			// One-frame yields give listeners of each state change a frame to react before the
			// next state is checked.
			yield return null;

			GameEvents.TriggerChangeGameState(GameStateManager.EGameState.eGameEnd);

			yield return null;

			if (GameStateManager.instance.state == GameStateManager.EGameState.eGameEnd)
			{
				GameEvents.TriggerChangeGameState(GameStateManager.EGameState.eGameTerminate);
			}

			yield return null;

			if (GameStateManager.instance.state == GameStateManager.EGameState.eGameTerminate)
			{
				GameEvents.TriggerChangeGameState(GameStateManager.EGameState.eGameUnload);
			}

			yield return null;

			if (GameStateManager.instance.state == GameStateManager.EGameState.eGameUnload)
			{
				GameEvents.TriggerChangeGameState(GameStateManager.EGameState.eMainMenu);
			}

			yield return null;

			// Local Multiplayer
			if (PlayerData.IsLocalMultiplayer())
			{
				CreateLocalLobby();
			}

			// Entered only if the unwind reached eMainMenu. If an earlier step failed, the routine
			// still waits and switches scenes but leaves the state alone.
			if (GameStateManager.instance.state == GameStateManager.EGameState.eMainMenu)
			{
				GameEvents.TriggerChangeGameState(GameStateManager.EGameState.eLobbyStart);
			}

			yield return new WaitForSeconds(2.0f);

			if (NetworkServer.active)
			{
				ServerChangeScene(NetManager.instance.lobbyScene);
			}

			// Clearing this at the end lets BackToLobby start a new run.
			backToLobbyRoutine = null;
		}

		public void OnJoinFail()
		{
		}

		/// <summary>
		/// Starts a full reload: back to the lobby and then into a new game.
		/// </summary>
		public void	OnRetry()
		{
			StartCoroutine (ReloadRoutine ());
		}

		/// <summary>
		/// Follows the same frame-by-frame unwind as BackToLobbyRoutine, but moves players to
		/// eLobbyEnd and calls PrintLoading after each step. After the lobby scene switch it moves
		/// eLobbyStart to eLobbyEnd, and two more seconds later asks GUIManager to start the game,
		/// about four seconds of waits in all.
		/// </summary>
		IEnumerator ReloadRoutine()
		{
			yield return null;

			PrintLoading ();
			if (players != null)
			{
				foreach (var player in players)
				{
					if (player)
					{
						player.ChangeState(GameStateManager.EGameState.eLobbyEnd);
						player.SetGameState(GameStateManager.EGameState.eLobbyEnd);
					}
				}
			}

			yield return null;

			GameEvents.TriggerChangeGameState (GameStateManager.EGameState.eGameEnd);
			PrintLoading ();

			yield return null;

			if (GameStateManager.instance.state == GameStateManager.EGameState.eGameEnd)
				GameEvents.TriggerChangeGameState (GameStateManager.EGameState.eGameTerminate);
			PrintLoading ();

			yield return null;

			if (GameStateManager.instance.state == GameStateManager.EGameState.eGameTerminate)
				GameEvents.TriggerChangeGameState (GameStateManager.EGameState.eGameUnload);
			PrintLoading ();

			yield return null;

			if (GameStateManager.instance.state == GameStateManager.EGameState.eGameUnload)
				GameEvents.TriggerChangeGameState (GameStateManager.EGameState.eMainMenu);
			PrintLoading ();

			yield return null;

			if (GameStateManager.instance.state == GameStateManager.EGameState.eMainMenu)
				GameEvents.TriggerChangeGameState (GameStateManager.EGameState.eLobbyStart);
			PrintLoading ();

			yield return new WaitForSeconds (2.0f);

			if (NetworkServer.active)
				ServerChangeScene (NetManager.instance.lobbyScene);

			PrintLoading ();
			if (GameStateManager.instance.state == GameStateManager.EGameState.eLobbyStart)
				GameEvents.TriggerChangeGameState (GameStateManager.EGameState.eLobbyEnd);
			PrintLoading ();

			yield return new WaitForSeconds (2.0f);

			PrintLoading ();
			GUIManager.instance.TriggerStartGame();
		}

		/// <summary>
		/// Asks each live player to print its loading display; the Unity bool test skips null or
		/// destroyed entries.
		/// </summary>
		public void PrintLoading()
		{
			foreach (var player in players)
			{
				if (player)
				{
					player.PrintLoad();
				}
			}
		}

		//	Unity message (only for the server)
		public override void OnServerSceneChanged(string sceneName)
		{
			// Seeds the server's FloorGenerator before base handling, just as OnClientSceneChanged
			// does on clients, so both sides use the same currentProceduralSeed.
			GameObject floor = GameObject.FindGameObjectWithTag("Floor");
			if (floor != null)
			{
				FloorGenerator floorGen = floor.GetComponent<FloorGenerator>();
				if (floorGen != null && PlayerData.instance != null)
				{
					floorGen.seed = PlayerData.instance.currentProceduralSeed;
				}
			}
			base.OnServerSceneChanged(sceneName);
		}

		/// <summary>
		/// Ignores a request for the scene that is already loading; OnClientSceneChanged clears
		/// loadingScene to allow that scene again. loadingScene is recorded before the server
		/// check, so a call made on a client also blocks a repeat request.
		/// </summary>
		public override void ServerChangeScene(string newSceneName)
		{
			if(newSceneName == loadingScene)
				return;
			// While restarting into the lobby, players show their loading display before the
			// switch.
			if (PlayerData.isRestarting && newSceneName == this.lobbyScene)
			{
				PrintLoading();
			}
			loadingScene = newSceneName;
			if (!NetworkServer.active)
			{
				Debug.Log ("ServerChangeScene called on client");
				return;
			}

			base.ServerChangeScene(newSceneName);
		}

		#endregion
		#region MP Lobby

		/// <summary>
		/// eLobbyStart goes ahead only when TryToStartLobby finds a full lobby; otherwise nothing
		/// is sent. Other states go to the first netPlayerCount slots, from the highest to the
		/// lowest.
		/// </summary>
		public void SetLobbyState(GameStateManager.EGameState state)
		{
			if (state == GameStateManager.EGameState.eLobbyStart)
			{
				if (!TryToStartLobby())
					return;
			}

			for (int cpt = netPlayerCount - 1; cpt >= 0; cpt--)
			{
				players[cpt].SetGameState(state);
			}
		}

		/// <summary>
		/// Rebuilds players and netPlayerCount from the server's connections, placing each
		/// NetPlayer by its slot, so slot must be below maxNetPlayers. For example, with
		/// maxNetPlayers 2 and two connections at slots 0 and 1 the count is 2 and it returns true;
		/// one connection gives 1 and false.
		/// </summary>
		bool TryToStartLobby()
		{
			netPlayerCount = 0;

			foreach (var networkConnection in NetworkServer.connections)
			{
				// Once the count reaches maxNetPlayers, later connections are skipped, but every
				// controller of a connection already being read is still counted.
				if (networkConnection == null || networkConnection.playerControllers.Count < 1 || netPlayerCount >= maxNetPlayers)
				{
					continue;
				}

				foreach (var playerController in networkConnection.playerControllers)
				{
					if (playerController == null || playerController.gameObject == null)
					{
						continue;
					}

					NetPlayer player = playerController.gameObject.GetComponent<NetPlayer>();
					if (player == null)
					{
						continue;
					}

					players[(int)player.slot] = player;
					++netPlayerCount;
				}
			}

			if (netPlayerCount < maxNetPlayers)
				return false;

			return true;
		}

		/// <summary>
		/// Pushes the state to each non-null character in the first netPlayerCount slots, from the
		/// highest to the lowest.
		/// </summary>
		public void SetGameState(
			GameStateManager.EGameState state)
		{
			for (int cpt = netPlayerCount - 1; cpt >= 0; --cpt)
			{
				if(characters[cpt] != null)
					characters[cpt].SetGameState(state);
			}
		}

		/// <summary>
		/// Waits frame by frame until every slot holds a character in the same state as
		/// characters[0]. characters[0] counts as one and each matching slot from 1 to
		/// maxNetPlayers - 1 adds one; in the Start state a match must also be a PCNetwork. For
		/// example, with maxNetPlayers 2 and both characters in Init, the count reaches 2 and
		/// InitGame starts.
		/// </summary>
		IEnumerator CoTryToSyncGameState()
		{
			int countSync = 0;
			NetCharacterBase.ECharacterState charState = NetCharacterBase.ECharacterState.End;

			while (countSync != maxNetPlayers)
			{
				countSync = 0;

				// If slot 0 is empty it adds nothing to the count, so the loop keeps waiting until
				// a character fills it.
				if (characters[0] != null)
				{
					charState = characters[countSync++].state;
				}

				for (int cpt = 1; cpt < maxNetPlayers; ++cpt)
				{
					if (charState == NetCharacterBase.ECharacterState.Start)
					{
						PCNetwork	netChar = characters[cpt] as PCNetwork;
						if (characters[cpt] != null && characters[cpt].state == charState && netChar)
							++countSync;
						continue;
					}

					if (characters[cpt] != null && characters[cpt].state == charState)
						++countSync;
				}

				if (countSync != maxNetPlayers)
					yield return null;
			}

			switch (charState)
			{
				case NetCharacterBase.ECharacterState.Load:
					StartCoroutine(LoadGame());
					break;
				case NetCharacterBase.ECharacterState.Init:
					StartCoroutine(InitGame());
					break;
				case NetCharacterBase.ECharacterState.Start:
					StartCoroutine(StartGame());
					break;
				case NetCharacterBase.ECharacterState.End:
					StartCoroutine(EndGame());
					break;
			}
		}

		/// <summary>
		/// One-shot form of CoTryToSyncGameState: it checks once and returns without starting
		/// anything unless every slot already matches characters[0].
		/// </summary>
		public void TryToSyncGameState ()
		{
			int				countSync = 0;
			NetCharacterBase.ECharacterState	charState = NetCharacterBase.ECharacterState.End;

			countSync = 0;
			if (characters [0] != null)
				charState = characters [countSync++].state;
			for (int cpt = 1; cpt < maxNetPlayers; ++cpt)
			{
				if (charState == NetCharacterBase.ECharacterState.Start)
				{
					PCNetwork	netChar = characters [cpt] as PCNetwork;
					if (characters [cpt] != null && characters [cpt].state == charState && netChar)
						++countSync;
					continue;
				}

				if (characters [cpt] != null && characters [cpt].state == charState)
					++countSync;
			}

			if (countSync != maxNetPlayers)
				return;

			switch (charState)
			{
			case NetCharacterBase.ECharacterState.Load:
				StartCoroutine (LoadGame ());
				break;
			case NetCharacterBase.ECharacterState.Init:
				StartCoroutine (InitGame ());
				break;
			case NetCharacterBase.ECharacterState.Start:
				StartCoroutine (StartGame ());
				break;
			case NetCharacterBase.ECharacterState.End:
				StartCoroutine (EndGame ());
				break;
			}
		}

		/// <summary>
		/// Moves the lobby players to eLobbyEnd, then one second later to eGameLoad. The final
		/// three-second wait only delays the end of the coroutine.
		/// </summary>
		protected IEnumerator LoadGame()
		{
						// We have finished previous game, we come back on lobby
			SetLobbyState(GameStateManager.EGameState.eLobbyEnd);
			yield return new WaitForSeconds(1.0f);

			SetLobbyState(GameStateManager.EGameState.eGameLoad);
			yield return new WaitForSeconds(3.0f);
		}

		/// <summary>
		/// Waits one second, then frame by frame until InstanceManager reports Ready, before
		/// sending eGameInitialize. Without an InstanceManager the wait is skipped.
		/// </summary>
		protected IEnumerator InitGame()
		{
			yield return new WaitForSeconds(1.0f);

			InstanceManager instanceMgr = InstanceManager.HasInstance() ? InstanceManager.instance : null;
			while (instanceMgr != null && instanceMgr.Ready == false)
			{
				yield return null;
			}

			SetLobbyState(GameStateManager.EGameState.eGameInitialize);
			yield return new WaitForSeconds(3.0f);
		}

		/// <summary>
		/// After the same InstanceManager wait, sends eGameStart to the characters through
		/// SetGameState rather than to the lobby players.
		/// </summary>
		protected IEnumerator StartGame()
		{
			InstanceManager instanceMgr = InstanceManager.HasInstance() ? InstanceManager.instance : null;
			while (instanceMgr != null && instanceMgr.Ready == false)
			{
				yield return null;
			}
			SetGameState(GameStateManager.EGameState.eGameStart);
		}

		/// <summary>
		/// Moves the characters through eGameEnd, eGameTerminate and eGameUnload, with two
		/// end-of-frame yields between steps.
		/// </summary>
		protected IEnumerator EndGame()
		{
			yield return new WaitForEndOfFrame ();
			SetGameState(GameStateManager.EGameState.eGameEnd);
			yield return new WaitForEndOfFrame ();
			yield return new WaitForEndOfFrame ();
			SetGameState(GameStateManager.EGameState.eGameTerminate);
			yield return new WaitForEndOfFrame ();
			yield return new WaitForEndOfFrame ();
			SetGameState(GameStateManager.EGameState.eGameUnload);
		}

		#endregion
		#region MatchMaker

		//	Called on the CLIENT when the user just entered online mode or when EXIT match (back to main menu from LOBBY or FOUNDGAME page)
		public void StartMatchMaker ()
		{
			// The protocol is forced to ws, so this builds the NetMatch from the config host and
			// port through SetMatchHost, sets application id 0 and asks the connector to map the
			// game port.
			matchProtocol = NetMatch.Protocol.ws;

			if (matchProtocol != NetMatch.Protocol.ws)
			//	UNET_or_ASSET or HTTP_REST_OLD_ASSET
			{
				base.StartMatchMaker();
				return;
			}

			//	WEBSOCKET_ASSET
			matchHost = m_matchConfig.matchHost;
			matchPort = m_matchConfig.matchPort;

			// Also creates netMatchMaker if it does not exist, which is why later matchmaker calls
			// need this method to run first.
			SetMatchHost (matchHost, matchPort, matchProtocol);

			netMatchMaker.SetProgramAppID ((UnityEngine.Networking.Types.AppID)0);

			if (connector)
			{
				// Maps the game port to the same port number on both sides.
				StartCoroutine (connector.MapPort (networkPort, networkPort));
			}
		}

		//	Called on the CLIENT when the user just entered online mode or when EXIT match (back to main menu from LOBBY or FOUNDGAME page)
		public void StopMatchMaker ()
		{
			// Disables and destroys the NetMatch and clears the field, so the next SetMatchHost
			// builds a fresh one.
			if (netMatchMaker != null)
			{
				netMatchMaker.enabled = false;
				Destroy(netMatchMaker);
				netMatchMaker = null;
			}

			base.StopMatchMaker();
		}

		public void SetMatchHost(string newHost, int port, NetMatch.Protocol protocol)
		{
			if (netMatchMaker == null)
			{
				// kDisabledInAwake is raised only while AddComponent runs the new NetMatch's
				// Awake, then restored to its earlier value.
				bool oldDisabledInAwake = NetMatch.kDisabledInAwake;

				NetMatch.kDisabledInAwake = true;	//	Prevent event trigger
				netMatchMaker = gameObject.AddComponent<NetMatch>();
				NetMatch.kDisabledInAwake = oldDisabledInAwake;
			}

			string prefix = "http://";
			switch (protocol)
			{
			case NetMatch.Protocol.https:
				prefix = "https://";
				break;
			case NetMatch.Protocol.ws:
				prefix = "ws://";
				break;
			}

			// URL like "http://127.0.0.1:8011"
			matchHost = newHost;
			matchPort = port;

			netMatchMaker.baseUri = new System.Uri (
				prefix + matchHost + ":" + matchPort);

			if (!netMatchMaker.enabled)
				netMatchMaker.enabled	= true;
		}

		//	On Host Start after GUI on "Create game"
		public void CreateLocalLobby()
		{
			// Offline, builds a successful response by hand that points at the loopback address
			// and networkPort, and passes it straight to OnLocalMatchCreateAutoJoin. Online, it
			// asks the matchmaker for an unadvertised two-player match and returns early when
			// networkPort is 0.
			string publicIP = "127.0.0.1";

			// Called only for the Local MultiPlayer
			if (offline)
			{
				CreateNetMatchResponse	offlineInfo = new CreateNetMatchResponse ();
				offlineInfo.success = true;
				offlineInfo.address = publicIP;
				offlineInfo.port = networkPort;
				offlineInfo.networkId = 42	//	dummy value
					;
				offlineInfo.accessTokenString = "Local";
				OnLocalMatchCreateAutoJoin(offlineInfo);
			}
			else
			{
				// Non localMultiplayer
				string privateIP = "127.0.0.1";
				string port = ":" + networkPort.ToString ();
				if (networkPort == 0)
					return;

				CreateNetMatchRequest createReq = new CreateNetMatchRequest();
				createReq.sourceId = (ulong)UnityEngine.Networking.Utility.GetSourceID();
				createReq.projectId = "hacktag";
				createReq.appId = (ulong)UnityEngine.Networking.Utility.GetAppID();
				createReq.domain = 1;
				createReq.name = PlayerData.instance.playerName + "'s Game";
				createReq.size = 2;
				// An empty IP would leave only the port text, such as ":27015". Both IPs are set
				// here, so each address is the IP followed by ":27015" when networkPort is 27015.
				createReq.publicAddress = string.IsNullOrEmpty (publicIP) ? port : publicIP + port;
				createReq.privateAddress = string.IsNullOrEmpty (privateIP) ? port : privateIP + port;
				createReq.eloScore = 10;
				createReq.advertise = false;
				createReq.password = string.Empty;
				createReq.slotId = PlayerData.instance.player1SlotId;

				CreateMatch(createReq, OnLocalMatchCreateAutoJoin);
			}
		}

		//	callback of CreateLocalLobby, when Host start in local MultiPlayer
		public virtual void OnLocalMatchCreateAutoJoin(CreateNetMatchResponse _matchInfo)
		{
			// dontListen is true only while OnMatchCreate runs, so a StartHost inside it does not
			// listen for remote connections; it is restored right after.
			NetworkServer.dontListen = true;
			OnMatchCreate(_matchInfo);
			NetworkServer.dontListen = false;

			// Offline, a loopback address enters the lobby, while any other address resets the
			// server, registers the access token and starts a client. The response built by
			// CreateLocalLobby is loopback, so it takes the lobby path.
			if(offline)
			{
				GUIManager.instance.TriggerJoinGame();

				IPAddress ipAddress = null;
				if (!string.IsNullOrEmpty (_matchInfo.address) &&
					IPAddress.TryParse (_matchInfo.address, out ipAddress) && ipAddress != null)
				{
					if (!IPAddress.IsLoopback (ipAddress))
					{
						NetworkServer.Reset ();

						// only set once per client run
						NetworkAccessToken _relay = new NetworkAccessToken (_matchInfo.accessTokenString);
						// Errors while reading or setting the access token are swallowed, so
						// connecting goes ahead either way.
						try
						{
							if (!UnityEngine.Networking.Utility.GetAccessTokenForNetwork ((NetworkID)_matchInfo.networkId).IsValid())
							{
								UnityEngine.Networking.Utility.SetAccessTokenForNetwork ((NetworkID)_matchInfo.networkId, _relay);
							}
						}
						catch (System.Exception)
						{
						}

						networkAddress = _matchInfo.address;
						networkPort    = _matchInfo.port;
						StartClient ();
					}
					else
					{
						GUIEvents.TriggerEnterLobby();
					}
				}
			}
			else if(_matchInfo.success)
			{
				// Online, the host also joins its own match with the second player's slot id, and
				// OnMatchJoined handles the result.
				netMatchMaker.JoinMatch(
					(NetworkID)_matchInfo.networkId, string.Empty,
					PlayerData.instance.player2SlotId, OnMatchJoined);
			}
		}

		/// <summary>
		/// Destroys the networked objects in every slot, resets the count and arrays, stops the
		/// host and returns to the main menu.
		/// </summary>
		public virtual void	OnLocalMatchDestroy()
		{
			for(int cpt = 0; cpt < maxNetPlayers; ++cpt)
			{
				if(characters[cpt] != null)
					NetworkServer.Destroy(characters[cpt].gameObject);
				if(players[cpt] != null)
					NetworkServer.Destroy(players[cpt].gameObject);
			}
			netPlayerCount = 0;
			players = new NetPlayer[maxNetPlayers];
			characters = new NetCharacterBase[maxNetPlayers];

			StopHost ();
			GameEvents.TriggerChangeGameState (GameStateManager.EGameState.eMainMenu);
		}

		// Manage network connection

		public Coroutine CreateMatch(CreateNetMatchRequest req, NetMatch.ResponseDelegate<CreateNetMatchResponse> callback)
		{
			// Returns null, and the callback is never called, when there is no matchmaker.
			Coroutine coroutine = null;

			if (netMatchMaker)
			{
				coroutine = netMatchMaker.CreateMatch(req, callback);
			}

			return coroutine;
		}

		/// <summary>
		/// On success, stores matchInfo, resets the server and reallocates both arrays, then takes
		/// one of three paths. A relay connection hosts through a coroutine, a hole punch starts
		/// the host and tells the connector to act as server, and otherwise the host starts
		/// directly at the returned address and port. The create-game GUI opens only when
		/// maxNetPlayers is above 1.
		/// </summary>
		public virtual void OnMatchCreate(CreateNetMatchResponse _matchInfo)
		{
			currentSeeds = _matchInfo.seeds;

			if(_matchInfo.success)
			{
				matchInfo = _matchInfo;	// DestroyMatch names the match by matchInfo.networkId
				NetworkServer.Reset();

				players = new NetPlayer[maxNetPlayers];
				characters = new NetCharacterBase[maxNetPlayers];

				if (_matchInfo.usingRelay)
				{
					connector.CancelConnectivity ();
					connector.CleanHP ();

					Debug.LogError("[NetManager::OnMatchCreate] You are using a relay server (" + _matchInfo.address + ":" + _matchInfo.port + ")");

					StartCoroutine (MatchCreateByRelay (_matchInfo));
				}
				else if(_matchInfo.holePunch)
				{
					Debug.LogError("[NetManager::OnMatchCreate] You are using a hole punching connection (" + connector.hpConnection.otherAddress + ")");
					if(maxNetPlayers > 1)
						GUIManager.instance.TriggerCreateGame();

					networkAddress 	= _matchInfo.address;
					networkPort 	= _matchInfo.port;
					StartHost();
					connector.UseServer(true);
				}
				else
				{
					if(maxNetPlayers > 1)
					GUIManager.instance.TriggerCreateGame();

					// A null token or "Local", the value CreateLocalLobby sets for offline games,
					// is not registered as a network access token.
					if (_matchInfo.accessTokenString != null && _matchInfo.accessTokenString != "Local")
					{
						// only set once per client run
						NetworkAccessToken _relay = new NetworkAccessToken (_matchInfo.accessTokenString);
						try
						{
							if (!UnityEngine.Networking.Utility.GetAccessTokenForNetwork ((NetworkID)_matchInfo.networkId).IsValid())
							{
								UnityEngine.Networking.Utility.SetAccessTokenForNetwork ((NetworkID)_matchInfo.networkId, _relay);
							}
						}
						catch (System.Exception)
						{
						}
					}

					networkAddress = _matchInfo.address;
					networkPort = _matchInfo.port;

					// Automatic Matching (connect to another IP before hosting)
					if(connector && automaticMatching)
					{
						// Pending connectivity work is cancelled before hosting; then either the
						// connector's existing server is reused without hole punching, or its
						// hole-punch state is cleaned.
						connector.CancelConnectivity();
						if(reuseClient)
						{
							connector.UseServer(holePunch: false);
						}
						else
						{
							connector.CleanHP();
						}
					}

					StartHost();
				}
			}
		}

		//	Destroy any Matches on server, if you have it.
		//        Destroys the local client's match.  Only host is able to do this.
		public Coroutine DestroyMatch(NetMatch.ResponseDelegate<BasicNetResponse> callback)
		{
			// Asks the matchmaker to destroy the current match, then tears everything down locally
			// and returns to the main menu. It returns the matchmaker coroutine, or null when
			// there is no matchmaker.
			Coroutine coroutine = null;

			if (netMatchMaker)
			{
				coroutine = netMatchMaker.DestroyMatch(matchInfo, callback);
			}

			// Network.isServer is the starting guess; a server flag on players[0] or characters[0]
			// can only turn it to true, never to false.
			bool gameIsServer = Network.isServer;

			if (players != null && players[0] != null && players[0].isServer)
			{
				gameIsServer = players[0].isServer;
			}

			if (characters != null && characters[0] != null && characters[0].isServer)
			{
				gameIsServer = characters[0].isServer;
			}

			for(int cpt = 0; cpt < maxNetPlayers; ++cpt)
			{
				if (characters[cpt] != null)
					NetworkServer.Destroy(characters[cpt].gameObject);
			}

			for(int cpt = 0; cpt < maxNetPlayers; ++cpt)
			{
				if (players[cpt] != null)
					NetworkServer.Destroy(players[cpt].gameObject);
			}
			netPlayerCount = 0;

			// A server stops its host. A client with a hole-punch or relay connection gives up its
			// external client; any other client is stopped.
			if (gameIsServer == true)
				StopHost ();
			else if (connector.hpConnection != null)
				UseExternalClient(null);
			else if (connector.relayConnection != null)
				UseExternalClient(null);
			else
				StopClient ();

			// Connector hole-punch and relay state is cleaned on every path before the server is
			// reset and the arrays reallocated.
			connector.CleanHP();
			connector.CleanRelay();

			NetworkServer.Reset ();

			players = new NetPlayer[maxNetPlayers];
			characters = new NetCharacterBase[maxNetPlayers];

			GameEvents.TriggerChangeGameState(GameStateManager.EGameState.eMainMenu);

			return coroutine;
		}

		public virtual void OnMatchDestroy(BasicNetResponse response)
		{
		}

		/// <summary>
		/// Reuses the base matches list, clearing it or creating it when null, then casts each
		/// NetMatchDesc to MatchDesc.
		/// </summary>
		public virtual void OnMatchList(ListNetMatchResponse matchList)
		{
			if (matches == null)
			{
				matches = new List<MatchDesc>();
			}
			else
			{
				matches.Clear();
			}

			foreach (NetMatchDesc match in matchList.matches)
			{
				matches.Add((MatchDesc)match);
			}
		}

		/// <summary>
		/// On success, stores matchInfo and connects by one of three paths: a relay coroutine, a
		/// hole punch (only with automaticMatching), or a direct IP. The IP path also registers the
		/// access token and either reuses the connector's client or starts a fresh one.
		/// </summary>
		public virtual void OnMatchJoined(JoinNetMatchResponse _matchInfo)
		{
			currentSeeds = _matchInfo.seeds;

			if(_matchInfo.success)
			{
				matchInfo = _matchInfo;
				// Connection through relay server
				if (_matchInfo.usingRelay)
				{
					Debug.LogError("[NetManager::OnMatchJoined] You are using a relay server (" + _matchInfo.address + ":" + _matchInfo.port + ")");
					StartCoroutine(MatchJoinByRelay(_matchInfo));
				}

				// Connection through hole punching
				else if(automaticMatching && _matchInfo.holePunch)
				{
					Debug.LogError("[NetManager::OnMatchJoined] You are using a hole punching connection (" + connector.hpConnection.otherAddress + ")");

					GUIManager.instance.TriggerJoinGame();

					networkAddress = _matchInfo.address;
					networkPort = _matchInfo.port;

					// The hole-punched client from the connector is installed as the manager's
					// client, and OnClientConnect is called directly with its connection.
					NetworkClient client = connector.UseClient(true);
					UseExternalClient(client);
					OnClientConnect(client.connection);
				}

				// Connection with IP
				else
				{
					//	MatchJoin corresponding GUI
					GUIManager.instance.TriggerJoinGame();

					IPAddress ipAddress = null;
					if (!string.IsNullOrEmpty (_matchInfo.address) &&
						IPAddress.TryParse (_matchInfo.address, out ipAddress) && ipAddress != null)
					{
						// A loopback address hosted by this game is its own match, so the player
						// goes to the lobby instead of starting a client.
						if(!IPAddress.IsLoopback(ipAddress) || !NetworkServer.active)
						{
							NetworkServer.Reset();

							// only set once per client run
							NetworkAccessToken _relay = new NetworkAccessToken (_matchInfo.accessTokenString);
							try
							{
								if (!UnityEngine.Networking.Utility.GetAccessTokenForNetwork ((NetworkID)_matchInfo.networkId).IsValid())
								{
									UnityEngine.Networking.Utility.SetAccessTokenForNetwork ((NetworkID)_matchInfo.networkId, _relay);
								}
							}
							catch (System.Exception)
							{
							}

							networkAddress = _matchInfo.address;
							networkPort = _matchInfo.port;

							// With automaticMatching, the connector's existing client is either
							// reused or its connectivity and hole-punch state is cleared before a
							// normal client starts.
							if(connector && automaticMatching)
							{
								if(reuseClient)
								{
									NetworkClient client = connector.UseClient(false);
									UseExternalClient(client);
									OnClientConnect(client.connection);
								}
								else
								{
									connector.CancelConnectivity();
									connector.CleanHP();
									StartClient();
								}
							}
							else
							{
								StartClient();
							}
						}
						else
						{
							GUIEvents.TriggerEnterLobby();
						}
					}
				}
			}
		}

        /// <summary>
        /// Forwards straight to the matchmaker, which must exist.
        /// </summary>
        public void UnlockCharacterElement(int slotId, int elementId)
        {
            netMatchMaker.CharacterUnlockItem(slotId, elementId);
        }

        public void UnlockAccountElement(int elementId)
        {
            netMatchMaker.AccountUnlockItem(elementId);
        }

		/// <summary>
		/// The request is sent only when the coroutine is stepped. It sends an empty public
		/// address, the local IP as private address, and records the UI game name on the connector.
		/// </summary>
		public IEnumerator JoinMatch(GameMatch match)
		{
			JoinNetMatchRequest joinReq	= new JoinNetMatchRequest ();
			joinReq.networkId			= match.networkId;
			joinReq.publicAddress		= string.Empty;
			joinReq.privateAddress		= NetUtils.GetLocalIPAddress();
			joinReq.eloScore			= 10;

			joinReq.password			= string.Empty;

			connector.matchName = match.uiGameName.text;

			netMatchMaker.JoinMatch(joinReq, OnMatchJoined);

			yield break;
		}

		/// <summary>
		/// Uses the local IP as both public and private address, and gives up when networkPort is
		/// 0. Unlike CreateLocalLobby it advertises the match, and with automaticMatching the name
		/// is the player name, "|", then the connector guid.
		/// </summary>
		public IEnumerator FetchIpAndCreateMatch()
		{
			string publicIp = NetUtils.GetLocalIPAddress();
			string privateIp = NetUtils.GetLocalIPAddress();
			string port = ":" + instance.networkPort.ToString ();
			if (instance.networkPort == 0)
				yield break;

			CreateNetMatchRequest createReq = new CreateNetMatchRequest();
			createReq.sourceId = (ulong)UnityEngine.Networking.Utility.GetSourceID();
			createReq.projectId = "hacktag";
			createReq.appId = (ulong)UnityEngine.Networking.Utility.GetAppID();
			createReq.domain = 1;
			if (connector && automaticMatching)
			{
				createReq.name = PlayerData.instance.playerName + "|" + connector.guid;
			}
			else
			{
				createReq.name = PlayerData.instance.playerName + "'s Game";
			}
			createReq.size = 2;
			createReq.publicAddress = string.IsNullOrEmpty (publicIp) ? port : publicIp + port;
			createReq.privateAddress = string.IsNullOrEmpty (privateIp) ? port : privateIp + port;
			createReq.eloScore = 10;
			createReq.advertise = true;
			createReq.password = string.Empty;

			CreateMatch(createReq, instance.OnMatchCreate);
		}

		/// <summary>
		/// Raises EventOnFoundGame, then runs the connector's connectivity check, which reports its
		/// result through OnConnectivity.
		/// </summary>
		public virtual void OnFoundGame(FoundGameResponse response)
		{
			EventOnFoundGame();
			StartCoroutine(connector.CheckConnectivity(OnConnectivity, response));
		}

		public virtual void OnHolePunchStep2(HolePunchStep2Response response)
		{
			// Call only if Connector attempting (take ownership and the other player join willingly)
			if (connector && connector.holePunchConnectionAttempt)
			{
				// Only a connector already attempting a hole punch checks it; otherwise
				// NotAccessible on port 0 is reported at once.
				StartCoroutine(connector.CheckHolePunch(OnConnectivity, response));
			}
			else
				OnConnectivity(NetConnectivity.NCNotAccessible, 0);
		}

		/// <summary>
		/// The failure callback is copied and cleared before it is called, so it runs once, and a
		/// new callback set during that call is kept.
		/// </summary>
		public virtual void OnConnectivityFailed(BasicNetResponse response)
		{
			if (connector)
				connector.CancelConnectivity();

			if (onLaunchSearchFailedCallback != null)
			{
				LaunchSearchFailedCallback caller = onLaunchSearchFailedCallback;
				onLaunchSearchFailedCallback = null;
				caller();
			}
		}

		//	After OnPartyStart, triggered by GUILobbyManager::OnStart if we are host
		public virtual void OnLaunchSearch(LaunchSearchResponse response)
		{
			// One-shot: the callback receives the player count and is then cleared.
			if (onLaunchSearchCallback != null)
			{
				onLaunchSearchCallback(response.nbPlayers);
				onLaunchSearchCallback = null;
			}
		}

		/// <summary>
		/// Also one-shot; SearchGame must set the callback again to hear later counts.
		/// </summary>
		public virtual void OnMatchingNbPlayers(MatchingNbPlayersResponse response)
		{
			if (onMatchingNbPlayersCallback != null)
			{
				// A player joins or leaves the connection with this host but this host does not move
				onMatchingNbPlayersCallback(response.nbPlayers);
				onMatchingNbPlayersCallback = null;
			}
		}

		/// <summary>
		/// Returns at once when a public address is already known. Otherwise it fetches this
		/// machine's external IP over HTTP and keeps it only if the trimmed reply parses as an IP
		/// and prints back as exactly the same text; an error leaves publicAddress unchanged.
		/// </summary>
		public virtual IEnumerator FetchPublicAddress()
		{
			if (!string.IsNullOrEmpty(publicAddress))
				yield break;

			WWW www = new WWW("http://icanhazip.com");
			yield return www;
			if (string.IsNullOrEmpty(www.error))
			{
				IPAddress externalAddress = null;
				string response = www.text.Trim();
				if (IPAddress.TryParse(response, out externalAddress) && response == externalAddress.ToString())
					publicAddress = externalAddress.ToString();
			}
		}

		//	SEEKER (called from GUIInGame::OnCBSeekers) as USER or from HTTP request (called from GUIInGame::OnLaunchSearch)
		public IEnumerator PartyReady(int slotId, LaunchSearchFailedCallback callbackFailed)
		{
			//	Compatibility Unet (HttpClient)
			if (!NetworkTransport.IsStarted)
			{
				NetworkTransport.Init();
			}

			// Steps FetchPublicAddress and then the facilitator connection by hand inside this
			// coroutine, so it resumes only after both finish and the connector is prepared on
			// networkPort.
			IEnumerator fetch = FetchPublicAddress();
			while (fetch.MoveNext())
				yield return fetch.Current;

			if (connector)
			{
				IEnumerator facilitator = connector.ConnectToFacilitator();
				while (facilitator.MoveNext())
					yield return facilitator.Current;
				connector.Prepare (networkPort);
			}

			//	Do not call if (launch search failed, disbanding)
			onLaunchSearchFailedCallback = callbackFailed;

			// Without a connector, both ports fall back to networkPort. The guid is sent only once
			// the connector has reached the facilitator, and an empty string otherwise.
			PartyReadyMessage request = new PartyReadyMessage();
			request.privateAddress		= privateAddress;
			request.privatePort			= connector != null ? connector.privatePort	: networkPort;
			request.publicAddress		= publicAddress;
			request.publicPort			= connector != null ? connector.publicPort	: networkPort;
			request.guid				= connector != null && connector.isConnectedToFalicitator	? connector.guid.ToString()	: string.Empty;
			request.slotId				= slotId;
			bool partyReadySuccess		= netMatchMaker.PartyReady(request);
		}

		//	Should be called on ("Make game" and "Make online" in GameHost Panel) in compliance with pages
		public IEnumerator	SearchGame(int slotId, LaunchSearchCallback callback, LaunchSearchFailedCallback callbackFailed, LaunchSearchCallback callbackNbPlayers)
		{
			//	Compatibility Unet (HttpClient)
			if (!NetworkTransport.IsStarted)
				NetworkTransport.Init();

			// Prepares the same way PartyReady does: public address first, then the facilitator
			// connection and port preparation.
			IEnumerator fetch = FetchPublicAddress();
			while (fetch.MoveNext())
				yield return fetch.Current;

			if (connector)
			{
				IEnumerator facilitator = connector.ConnectToFacilitator();
				while (facilitator.MoveNext())
					yield return facilitator.Current;
				connector.Prepare(networkPort);
			}

			// The three callbacks are used once each, by OnLaunchSearch, OnConnectivityFailed and
			// OnMatchingNbPlayers.
			onLaunchSearchCallback = callback;
			onLaunchSearchFailedCallback = callbackFailed;
			onMatchingNbPlayersCallback = callbackNbPlayers;

			SearchMessage request = new SearchMessage ();
			request.privateAddress	= privateAddress;
			request.privatePort		= connector != null ? connector.privatePort	: networkPort;
			request.publicAddress 	= publicAddress;
			request.publicPort 		= connector != null ? connector.publicPort	: networkPort;
			request.guid	 		= connector != null && connector.isConnectedToFalicitator ? connector.guid.ToString () : string.Empty ;
			request.slotId 			= slotId;
			bool launchSearchSuccess = netMatchMaker.LaunchSearch (request);
		}

		/// <summary>
		/// Cancels any connector connectivity work before telling the matchmaker to stop searching.
		/// </summary>
		public void	CancelSearch()
		{
			if (connector)
			{
				connector.CancelConnectivity();
			}

			netMatchMaker.CancelSearch();
		}

		/// <summary>
		/// Steps the relay connection a frame at a time, waits one more second, then wraps the
		/// connector's relay connection in a NetworkClient. That client is installed as the
		/// manager's client, and OnClientConnect is called directly with its connection.
		/// </summary>
		IEnumerator	MatchJoinByRelay(JoinNetMatchResponse matchInfo)
		{
			IEnumerator relay = connector.ConnectToRelay(matchInfo.address, (ushort)matchInfo.port, false);
			while (relay.MoveNext())
				yield return new WaitForEndOfFrame ();

			yield return new WaitForSeconds (1);
			GUIManager.instance.TriggerJoinGame();

			networkAddress = matchInfo.address;
			networkPort = matchInfo.port;

			NetworkClient client = new NetworkClient(connector.relayConnection);
			UseExternalClient(client);
			OnClientConnect(client.connection);
		}

		/// <summary>
		/// After the relay connects, the host starts with networkPort 0 and dontListen set, so it
		/// does not listen for remote connections; dontListen is cleared again right after.
		/// </summary>
		IEnumerator	MatchCreateByRelay(CreateNetMatchResponse matchInfo)
		{
			IEnumerator relay = connector.ConnectToRelay(matchInfo.address, (ushort)matchInfo.port, true);
			while (relay.MoveNext())
				yield return new WaitForEndOfFrame ();

			if (maxNetPlayers > 1)
				GUIManager.instance.TriggerCreateGame ();

			networkAddress = matchInfo.address;
			networkPort = 0;
			NetworkServer.dontListen = true;

			StartHost ();

			NetworkServer.dontListen = false;
		}

		#endregion

		#region NetConnector Methods

		//	Details in NetConnector
		public virtual void OnConnectivity(NetConnectivity connectivity, int port)
		{
			switch (connectivity)
			{
				case NetConnectivity.NCNotAccessible:
					netMatchMaker.Connectivity("NotAccessible", port);
					break;
				case NetConnectivity.NCDirectPublicClient:
					netMatchMaker.Connectivity("DirectPublicClient", port);
					break;
				case NetConnectivity.NCDirectPrivateClient:
					netMatchMaker.Connectivity("DirectPrivateClient", port);
					break;
				case NetConnectivity.NCHolePunchTroughClient:
					netMatchMaker.Connectivity("HolePunchTroughClient", port);
					break;
				case NetConnectivity.NCHolePunchTroughServer:
					netMatchMaker.Connectivity("HolePunchTroughServer", port);
					break;
			}
		}

		#endregion

		/// <summary>
		/// Carries no payload: Serialize writes nothing and Deserialize reads nothing.
		/// </summary>
		private class EmptyMessage : MessageBase
		{
			public override void Deserialize(NetworkReader reader)
			{
			}

			public override void Serialize(NetworkWriter writer)
			{
			}
		}

		public delegate void		LaunchSearchCallback(int nbPlayers);
		public delegate void		LaunchSearchFailedCallback();
		public delegate void		OnFoundGameDelegate();

		/// <summary>
		/// Scene most recently requested through ServerChangeScene, used there to drop repeat
		/// requests; OnClientSceneChanged sets it to null.
		/// </summary>
		public string				loadingScene;

		/// <summary>
		/// Set by SearchGame and cleared after one use by OnLaunchSearch and OnMatchingNbPlayers.
		/// </summary>
		public LaunchSearchCallback onLaunchSearchCallback;
		public LaunchSearchCallback onMatchingNbPlayersCallback;
		public LaunchSearchFailedCallback onLaunchSearchFailedCallback;

		/// <summary>
		/// publicAddress is filled by FetchPublicAddress and then kept; privateAddress is set from
		/// the local IP in Start.
		/// </summary>
		[HideInInspector] public string	publicAddress;
		[HideInInspector] public string	privateAddress;

		#region Debug
		private static Dictionary<string, int>	DictConnections;
		#endregion
	}
}
