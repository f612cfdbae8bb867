/*
 * Keeps one networked lobby player per connection in step between host and client. The player's
 * state, the shared game state and the player's role travel as three synced fields. Lobby and
 * match actions travel as command-then-RPC pairs: a local call reaches a CallCmd method, which
 * runs the command directly on the host or serializes it to the server. The command calls the
 * matching CallRpc method, which broadcasts to clients, where the RPC mostly raises a GameEvents
 * or GUIEvents event. Each instance subscribes to static events in Awake and unsubscribes in
 * OnDestroy, so every NetPlayer in the scene sees each event and handlers filter on isLocalPlayer
 * or authority.
 */
namespace dradelin.Game.Networking
{
	using System.Runtime.InteropServices;
	using GameTypes;
	using UnityEngine;
	using UnityEngine.Networking;
	using dradelin.Core;
	using GUI = dradelin.Game.GUI;
	
	/// <summary>
	/// NetworkIdentity is required because every command and RPC writer below reads its netId to
	/// address this exact object on the remote side.
	/// </summary>
	[RequireComponent(typeof(NetworkIdentity))]
	[AddComponentMenu ("xlDev/Networking/NetPlayer")]
	public class NetPlayer : NetworkLobbyPlayer
	{
		/// <summary>
		/// None is -1 and marks a player with no role chosen yet; HandlePlayGame refuses to start
		/// while the role is None. Stealth is 0 and Hacker is 1, so Count evaluates to 2, the
		/// number of real roles.
		/// </summary>
		public enum PCRole
		{
			None = -1,
			Stealth,
			Hacker,
			Count
		}

		/// <summary>
		/// Set to true in OnStartLocalPlayer and never cleared in this class. OnGameStateChange and
		/// HandleLobbyEnd test it instead of isLocalPlayer.
		/// </summary>
		protected bool wasLocalPlayer;
		/// <summary>
		/// Assigned only in OnStartServer, so it is null on an instance that never started on the
		/// server. CmdTryToSyncGameState skips SetLobbyState when it is null.
		/// </summary>
		protected NetManager netmgr;
		/// <summary>
		/// Three slots that HandleLobbyStart fills with -1 unless a restart is in progress. Only
		/// RpcSetSkillID writes into it, and only after checking the slot index against its length.
		/// </summary>
		public int[] skillSlots;
		
		#region RemoteSyncedVars
		
		/// <summary>
		/// Synced with dirty bit 1. Starts at eMainMenu, and OnStartLocalPlayer asks the server to
		/// move it to eLobbyStart. All writes must go through Networkm_ePlayerState so the dirty
		/// bit is set.
		/// </summary>
		[SyncVar(hook = "OnChangePlayerState")]
		public GameStateManager.EGameState m_ePlayerState = GameStateManager.EGameState.eMainMenu;
		
		/// <summary>
		/// Synced with dirty bit 2. The server sets it through SetGameState, and each client's copy
		/// reaches OnGameStateChange.
		/// </summary>
		[SyncVar(hook = "OnGameStateChange")]
		protected GameStateManager.EGameState m_eGameState = GameStateManager.EGameState.eMainMenu;

		// The role of this PC
		// For the game, use ((NetPlayer)(NetManager.instance.localPlayer)).role
		[SyncVar(hook="OnRoleChange")]
		protected PCRole m_eRole = PCRole.None;

		#endregion
		#region Properties
		
		/// <summary>
		/// Read-only on purpose: the role changes only on the server through CmdSetRole, then
		/// reaches clients as dirty bit 4.
		/// </summary>
		public PCRole role
		{
			get { return m_eRole; }
		}

		#endregion
		#region Public

		/// <summary>
		/// If server, will sync this to others.
		/// </summary>
		private void OnChangePlayerState (GameStateManager.EGameState newState)
		{
			// On a client, OnDeserialize hands the new value to this hook instead of writing the
			// field, so this assignment is what stores it. On the host, the setter's
			// syncVarHookGuard stops this call from running the hook a second time.
			Networkm_ePlayerState = newState;
		}

		// Client only
		private void OnGameStateChange (GameStateManager.EGameState newState)
		{
			// Stores the synced value through the setter, as OnChangePlayerState does. Then, only
			// on the instance that started as the local player, it turns the value into a
			// ChangeGameState event, so each machine reacts once rather than once per NetPlayer.
			Networkm_eGameState = newState;

			// Set the game state based upon the local player
			if (wasLocalPlayer)
				ChangeGameState (newState);
		}

		/// <summary>
		/// Public, unlike the other two hooks, but it does only the same store-through-setter step.
		/// Calling it directly on a client changes only the local copy.
		/// </summary>
		public void OnRoleChange (PCRole newRole)
		{
			Networkm_eRole = newRole;
		}
		
		/// <summary>
		/// Writes through the property, so dirty bit 2 is set and the new state goes to every
		/// client's OnGameStateChange on the next sync.
		/// </summary>
		[ServerCallback]
		public void SetGameState (GameStateManager.EGameState newState)
		{
			if (!NetworkServer.active)
				return;
			
			Networkm_eGameState = newState;
		}

		/// <summary>
		/// Call in host only
		/// </summary>
		[Command]
		public void CmdSetRole (PCRole newRole)
		{
			// Runs on the server for the object whose client sent it. HandleChangeRole reaches it
			// only from the local player and only when the role actually differs.
			Networkm_eRole = newRole;
		}

		/// <summary>
		/// Handles GUIEvents.ChangeSelectMission, with no local-player filter of its own. It passes
		/// isServer so the receivers can tell whether the host or the client made the pick.
		/// </summary>
		private void HandleChangeSelectMission (int missionIndex)
		{
			// localPlayer
			CallCmdSelectMission (missionIndex, isServer);
		}
		
		/// <summary>
		/// Server-side relay only: it adds nothing and forwards both arguments unchanged to every
		/// client.
		/// </summary>
		[Command]
		public void CmdSelectMission (int missionIndex, bool serv)
		{
			// send RPC for everyone
			CallRpcSelectMission (missionIndex, serv);
		}
		
		/// <summary>
		/// Runs on each client for this object. Any NetPlayer can carry the message, so it is
		/// turned into a global event rather than acted on here.
		/// </summary>
		[ClientRpc]
		public void RpcSelectMission (int missionIndex, bool serv)
		{
		// We need a global event because localPlayer cannot be found on this side
			GameEvents.TriggerSelectMission (missionIndex, serv);
		}
		
		/// <summary>
		/// Same relay pattern as mission selection, but with no arguments: the ping carries no
		/// index and no sender flag.
		/// </summary>
		public void PingSelectMission ()
		{
			// localPlayer
			CallCmdPingMission();
		}
		
		/// <summary>
		/// Relays the ping to every client without checking anything.
		/// </summary>
		[Command]
		public void CmdPingMission ( )
		{
			// send RPC for everyone
			CallRpcPingMission();
		}
		
		/// <summary>
		/// Raises TriggerPingMission on each client that receives the RPC.
		/// </summary>
		[ClientRpc]
		public void RpcPingMission ()
		{
		// We need a global event because localPlayer cannot be found on this side
			GameEvents.TriggerPingMission();
		}

		/// <summary>
		/// Every NetPlayer receives the static LobbyPlayerReady event, so the local-player check
		/// keeps one machine from sending one command per player object.
		/// </summary>
		public void HandleLobbyPlayerReady ()
		{
			if (!isLocalPlayer)
				return;

			CallCmdLobbyPlayerReady ();
		}

		/// <summary>
		/// Relays the readiness notice to all clients.
		/// </summary>
		[Command]
		public void CmdLobbyPlayerReady ()
		{
			// The broadcast reaches the sender too, so both machines raise
			// TriggerLobbyPlayerReady.
			CallRpcLobbyPlayerReady ();
		}

		/// <summary>
		/// Don't forget that this RPC is triggered BOTH was LOCAL players ready. ALL client knows it.
		/// </summary>
		[ClientRpc]
		public void RpcLobbyPlayerReady ()
		{
		// We need a global event because localPlayer cannot be found on this side
			GameEvents.TriggerLobbyPlayerReady ();
		}
		
		/// <summary>
		/// Sending the player's name to the other player
		/// </summary>

		[Command]
		public void CmdShareName(string playerN, bool isServ)
		{
			// The server echoes the name to every client; RpcShareName decides where it is stored.
			CallRpcShareName(playerN, isServ);
		}

		[ClientRpc]
		public void RpcShareName(string PlayerN, bool isServ)
		{
			// isServ is the sender's isServer, and isServer here belongs to the receiving machine.
			// If the host sends (isServ true), the host ignores it and the client stores it. If
			// the client sends (false), the host stores it and the client ignores its own name.
			// Nothing is stored when no PlayerData singleton exists.
			if (isServ != isServer && Singleton<PlayerData>.instance) // set the name to the other player
			{
				Singleton<PlayerData>.instance.otherPlayerName = PlayerN;
			}

		}

		/// <summary>
		/// Send interaction message to other player - RPC
		/// </summary>
		
		public void InteractionMessage (int id)
		{
			// localPlayer
			CallCmdInteractionMessage (id, isServer);
		}
		
		/// <summary>
		/// Relays the interaction id with the sender flag, unchanged, to all clients.
		/// </summary>
		[Command]
		public void CmdInteractionMessage (int id, bool isServ)
		{
			// send RPC for everyone
			CallRpcInteractionMessage (id, isServ);
		}
		
		[ClientRpc]
		public void RpcInteractionMessage (int id, bool isServ)
		{
			// The sender flag is passed on, so listeners can tell which side sent the message.
			GameEvents.TriggerInteractionMessage (id, isServ);
		}
		
		/// <summary>
		/// Reached from NotifyChatAnswer through CallCmdChatAnswer. All three arguments go back out
		/// unchanged.
		/// </summary>
		[Command]
		public void CmdChatAnswer (int answerID, bool isPlayer1, string otherPlayerName)
		{
			CallRpcChatAnswer (answerID, isPlayer1, otherPlayerName);
		}

		[ClientRpc]
		public void RpcChatAnswer (int answerID, bool isPlayer1, string otherPlayerName)
		{
			// Raised as a GUI event rather than a game event, on every client including the
			// sender.
			GUI.GUIEvents.TriggerChatAnswer (answerID, isPlayer1, otherPlayerName);
		}

		// Asking to switch roles
		public void AskRoleSwitch (bool isServ)
		{
			// Only requests a switch. No role changes here; the request and the reply travel as
			// separate command/RPC pairs, and an actual change still has to go through CmdSetRole.
			CallCmdAskRoleSwitch (isServ);
		}

		[Command]
		public void CmdAskRoleSwitch (bool isServ)
		{
			// Broadcasts the request with the asker's host flag so each client can tell whether it
			// asked or is being asked.
			CallRpcAskSwitchRole (isServ);
		}

		[ClientRpc]
		public void RpcAskSwitchRole (bool isServ)
		{
			// Every client, the asker included, receives TriggerAskSwitchRole.
			GameEvents.TriggerAskSwitchRole (isServ);
		}

		// Answering to the ask: true, okay to switch roles
		public void AnswerRoleSwitch (bool accepted)
		{
			// Carries only the accepted flag, with no sender flag, so listeners cannot tell from
			// this message who answered.
			CallCmdAnswerRoleSwitch (accepted);
		}

		[Command]
		public void CmdAnswerRoleSwitch (bool accepted)
		{
			// Relays the answer to every client unchanged.
			CallRpcAnswerRoleSwitch (accepted);
		}

		[ClientRpc]
		public void RpcAnswerRoleSwitch (bool accepted)
		{
			// The answer reaches both machines as TriggerAnswerSwitchRole.
			GameEvents.TriggerAnswerSwitchRole (accepted);
		}

		public void PlayerReadyToStart (bool ready, bool playerIsServer)
		{
			// Sends the ready flag plus a flag saying whether the sender is the host, so listeners
			// can track both players separately.
			CallCmdPlayerReadyToStart(ready, playerIsServer);
		}

		[Command]
		public void CmdPlayerReadyToStart (bool ready, bool playerIsServer)
		{
			// Relays both flags to all clients.
			CallRpcPlayerReadyToStart(ready, playerIsServer);
		}

		[ClientRpc]
		public void RpcPlayerReadyToStart (bool ready, bool playerIsServer)
		{
			// Both flags arrive unchanged in TriggerPlayerReadyToStart on every client.
			GameEvents.TriggerPlayerReadyToStart(ready, playerIsServer);
		}

		public void OnRetry ()
		{
			// Starts the retry round trip: command to the server, then RpcOnRetry on every client.
			CallCmdOnRetry ();
		}

		[Command]
		private void CmdOnRetry ()
		{
			// Relays the retry request to all clients.
			CallRpcOnRetry ();
		}

		[ClientRpc]
		private void RpcOnRetry ()
		{
			// Avoid potential collisions, right...

			if (PlayerData.isRestarting)
				return;

			// The static flag is set before any teardown, so a second retry RPC arriving on the
			// same machine returns at the check above. It also stops HandleLobbyStart from
			// clearing skillSlots during the restart.
			PlayerData.isRestarting = true;

			// @see DestroyAllClientObjects()
			if (Network.isClient)
				ClientScene.DestroyAllClientObjects ();

			// Runs after the optional destruction of client objects, and only when a NetManager
			// instance exists.
			if (NetManager.instance)
				NetManager.instance.OnRetry ();
		}

		public void OnBackToLobby ()
		{
			// The local client's objects are destroyed right away, before the command goes out,
			// rather than waiting for the RPC as the retry path does.
			if (Network.isClient)
				ClientScene.DestroyAllClientObjects ();

			// The server then broadcasts RpcBackToLobby so every client's NetManager returns to
			// the lobby.
			CallCmdBackToLobby ();
		}

		[Command]
		private void CmdBackToLobby ()
		{
			CallRpcBackToLobby ();
		}

		[ClientRpc]
		private void RpcBackToLobby ()
		{
			// Every client that receives the RPC calls BackToLobby, but only if a NetManager
			// instance exists there.
			if (NetManager.instance)
			{
				NetManager.instance.BackToLobby ();
			}
		}

		
		/// <summary>
		/// Raises the event locally only; it does not touch the synced fields.
		/// </summary>
		public void ChangeGameState (GameStateManager.EGameState newState)
		{
			GameEvents.TriggerChangeGameState(newState);
		}

		/// <summary>
		/// ChatAnswer
		/// </summary>

		public void NotifyChatAnswer (int answerID, bool isPlayer1, string otherPlayerName)
		{
			// Returns early unless this instance is running as a client. A host counts as a
			// client, so a host still sends.
			if (!isClient)
				return;
			
			CallCmdChatAnswer (answerID, isPlayer1, otherPlayerName);
		}

		#endregion

		#region Unity

		/// <summary>
		/// Static events reach every NetPlayer in the scene. Each handler subscribed here is
		/// removed in OnDestroy, so a destroyed player stops receiving them.
		/// </summary>
		protected void Awake ()
		{
			GameEvents.LobbyStarted += HandleLobbyStart;
			GameEvents.LobbyEnded += HandleLobbyEnd;
			GameEvents.ChangeRole += HandleChangeRole;
			
			GUI.GUIEvents.PlayGame += HandlePlayGame; // For localPlayer	
			GUI.GUIEvents.BothLobbyPlayerReady += HandleBothLobbyPlayerReady; // For localPlayer

			GUI.GUIEvents.ChangeSelectMission += HandleChangeSelectMission; // For localPlayer

			GUI.GUIEvents.LobbyPlayerReady += HandleLobbyPlayerReady; // For localPlayer
		}

		/// <summary>
		/// Only the instance that started as the local player raises ExitLobby, so the GUI gets it
		/// once per machine.
		/// </summary>
		private void HandleLobbyEnd ()
		{
			if (!wasLocalPlayer)
				return;

			GUI.GUIEvents.TriggerExitLobby ();
		}

		/// <summary>
		/// Runs on every NetPlayer instance for each LobbyStarted event. So on the host the seed is
		/// set once per player object, and EnterLobby is raised once per instance too.
		/// </summary>
		private void HandleLobbyStart ()
		{
			// Set the seed once!
			if (isServer)
				Random.seed = (int) System.DateTime.Now.Ticks;
			
			// Raised for every instance, without a local-player check.
			GUI.GUIEvents.TriggerEnterLobby ();

			// The player in lobby slot 0 is player 1. PlayerData.isPlayer1 is static, so only
			// the local player sets it.
			if (isLocalPlayer)
			{
				// Lobby slot 0 maps to player 1. For example, the local player in slot 1 sets
				// isPlayer1 to false.
				if (slot == 0)
					PlayerData.isPlayer1 = true;
				else
					PlayerData.isPlayer1 = false;
			}

			// Share the name with the other player
			if (hasAuthority)
				CallCmdShareName((Singleton<PlayerData>.instance) ? Singleton<PlayerData>.instance.playerName : "???", isServer);

			// During a restart the previous skill choices are kept. Otherwise all three slots
			// reset to -1, meaning empty.
			if (!PlayerData.isRestarting)
				skillSlots = new int[] { -1, -1, -1 };
		}

		/// <summary>
		/// Mirrors Awake, with the same seven handlers.
		/// </summary>
		protected void OnDestroy ()
		{
			GameEvents.ChangeRole -= HandleChangeRole;
			GameEvents.LobbyEnded -= HandleLobbyEnd;
			GameEvents.LobbyStarted -= HandleLobbyStart;
			GUI.GUIEvents.LobbyPlayerReady -= HandleLobbyPlayerReady;
			GUI.GUIEvents.PlayGame -= HandlePlayGame;
			GUI.GUIEvents.ChangeSelectMission -= HandleChangeSelectMission;
			GUI.GUIEvents.BothLobbyPlayerReady -= HandleBothLobbyPlayerReady;
		}

		private void HandlePlayGame ()
		{
			// Refuses to start without a role, so the loading screen and the ready message are
			// never sent for a role-less player.
			if (role == PCRole.None)
				return;

			// Only the local instance acts. The remote player's object on this machine ignores the
			// event.
			if (isLocalPlayer)
			{
				// Send to other player
				CallCmdPrintLoading();
				// The loading-screen command is issued first, then this player is marked ready to
				// begin through the lobby player's built-in ready message.
				SendReadyToBeginMessage();
			}
		}

		/// <summary>
		/// Every player object receives the event, but only the local one runs the static
		/// SelectCharacter, so it runs once per machine.
		/// </summary>
		private void HandleBothLobbyPlayerReady ()
		{
			// The GUIEvent is ONLY fired when BOTH players are ready, don't worry.
			if (isLocalPlayer)
				SelectCharacter();
		}

		/// <summary>
		/// Mutates the game player prefab's NetCharacter component itself, so the chosen stealth
		/// prefab applies to characters spawned from that prefab afterwards.
		/// </summary>
		private static void SelectCharacter ()
		{
			// Get PlayerPrefab
			NetCharacter nc = null;
			// Both the manager and its game player prefab must exist, and the prefab must carry a
			// NetCharacter, or nothing changes.
			if (NetManager.instance && NetManager.instance.gamePlayerPrefab)
				nc = NetManager.instance.gamePlayerPrefab.GetComponent<NetCharacter>();

			if (!nc)
				return;

			// Collects every GUIPlayer in the scene, for both players.
			GUI.GUIPlayer[] gPlayers = (GUI.GUIPlayer[]) FindObjectsOfType (typeof(GUI.GUIPlayer));

			// One of both is the local GUIPlayer, also know this trick: guiPlayer.hasAuthority
			foreach (GUI.GUIPlayer gp in gPlayers)
			{
				if (!gp)
					continue;

				// A GUIPlayer without a NetPlayer on the same object is skipped. The Stealth
				// player's prefab becomes the NetCharacter's stealth prefab.
				if (gp.GetComponent<NetPlayer> () && gp.GetComponent<NetPlayer> ().role == PCRole.Stealth)
					nc.stealthPcPrefab = gp.GetPlayerPrefab ();

				// The Hacker player's GUIPlayer gets the medal. A GUIPlayer whose role is None
				// gets neither change.
				if (gp.GetComponent<NetPlayer> () && gp.GetComponent<NetPlayer> ().role == PCRole.Hacker)
					gp.SetHackerMedal ();
			}
		}

		/// <summary>
		/// Shows the loading screen on every client.
		/// </summary>
		[Command]
		public void CmdPrintLoading ()
		{
			// Relays to all clients so both machines switch to a loading screen.
			CallRpcPrintLoading ();
		}
		
		[ClientRpc]
		public void RpcPrintLoading ()
		{
			// Runs once per RPC, on the object whose local player started the game.
			PrintLoad ();
		}

		/// <summary>
		/// The loading screen depends on the role of this NetPlayer and on whether it is the local
		/// player.
		/// </summary>
		public void PrintLoad ()
		{
			// Reads the main menu from the GUIManager singleton. The screen is chosen only when a
			// MainMenu component is found there.
			GUI.MainMenu mainMenuClass = Singleton<GUI.GUIManager>.instance.mainMenu.GetComponent<GUI.MainMenu> ();

			if(mainMenuClass != null)
			{
				// On the local player's own object, a Hacker gets the hacker loading screen and
				// any other role falls through to the stealth screen.
				if(isLocalPlayer)
				{
					if (role == PCRole.Hacker && mainMenuClass.menuLoadingHacker != null)
						mainMenuClass.EnableScreen (mainMenuClass.menuLoadingHacker);
					else if (mainMenuClass.menuLoadingStealth != null)
						mainMenuClass.EnableScreen (mainMenuClass.menuLoadingStealth);
				}
				else // Check if the game is not ready for the other pc
				{
					// On the machine of the player who did not start, this object belongs to the
					// other player, so the role mapping is swapped. A Hacker here shows the
					// stealth screen, and otherwise the hacker screen is shown.
					if(role == PCRole.Hacker && mainMenuClass.menuLoadingHacker != null)
						mainMenuClass.EnableScreen (mainMenuClass.menuLoadingStealth);
					else if (mainMenuClass.menuLoadingStealth != null)
						mainMenuClass.EnableScreen (mainMenuClass.menuLoadingHacker);
				}
			}
		}

		/// <summary>
		/// Driven by GameEvents.ChangeRole, and only the local player sends. Asking for the role
		/// already held sends nothing.
		/// </summary>
		private void HandleChangeRole (PCRole newRole)
		{
			// client send to server
		
			if (isLocalPlayer && newRole != role)
			{
				CallCmdSetRole (newRole);
			}
		}
		
		public void Start ()
		{
			// Keeps the player object alive across scene loads, so its synced state and event
			// subscriptions survive the move from lobby to game.
			DontDestroyOnLoad (gameObject);
		}

		public override void OnStartServer ()
		{
			// Caches the manager on the server side, where CmdTryToSyncGameState uses it. The base
			// call follows the caching.
			netmgr = NetManager.instance;
			
			base.OnStartServer ();
		}
		
		public override void PreStartClient()
		{
			// Adds nothing beyond the base lobby player behaviour.
			base.PreStartClient ();
		}

		public override void OnStartClient ()
		{
			// Adds nothing beyond the base lobby player behaviour.
			base.OnStartClient ();
		}
		
		public override void OnStartLocalPlayer () // localplayer work
		{
			base.OnStartLocalPlayer ();

			// Asks the server to move this player's state to eLobbyStart. ChangePlayerState checks
			// isLocalPlayer, not wasLocalPlayer, so this works before the flag below is set.
			ChangePlayerState (GameStateManager.EGameState.eLobbyStart);
			// Registers this object as the manager's local player, which the role comment near the
			// synced fields relies on.
			NetManager.instance.localPlayer = this;
			// From here on, OnGameStateChange and HandleLobbyEnd treat this instance as the local
			// one.
			wasLocalPlayer = true;
		}
		
		public override void OnStartAuthority ()
		{
			// Adds nothing beyond the base behaviour.
			base.OnStartAuthority ();
		}

		public override void OnClientEnterLobby()
		{
			base.OnClientEnterLobby ();

			// Raised after the base lobby handling, for every player that enters, local or remote.
			GUI.GUIEvents.TriggerLobbyPlayerJoin ();
		}

		public override void OnClientExitLobby ()
		{
			// Raised before the base handling runs, the reverse of the order used on entry.
			GUI.GUIEvents.TriggerLobbyPlayerLeave ();

			base.OnClientExitLobby ();
		}

		/// <summary>
		/// Change the state of the lobby/game/whatever.
		/// </summary>
		public void ChangeState (GameStateManager.EGameState newState)
		{
			// Public entry point; the work and the local-player check happen in ChangePlayerState.
			ChangePlayerState (newState);
		}

		/// <summary>
		/// @protected Change state of the current running game mode on local player
		/// </summary>
		protected void ChangePlayerState (GameStateManager.EGameState newState)
		{
			// Only the local player may request a state change, so a remote player's object cannot
			// send a state on its owner's behalf.
			if (!isLocalPlayer)
				return;

			// On the host this runs the command directly; on a client it is sent to the server.
			CallCmdTryToSyncGameState (newState);
		}

		[Command]
		protected void CmdTryToSyncGameState (GameStateManager.EGameState newState)
		{
			// Setting the property marks dirty bit 1, so every client receives the new player
			// state.
			Networkm_ePlayerState = newState;
			
			// The lobby state is updated only where the manager was cached, which happens in
			// OnStartServer.
			if (netmgr != null)
				netmgr.SetLobbyState (newState);
		}

		public void SpawnLobbyPlayer ()
		{
			// Sends only from the object this client has authority over. Other instances do
			// nothing.
			if (hasAuthority)
				CallCmdSpawnLobbyPlayer ();
		}

		[Command]
		public void CmdSpawnLobbyPlayer ()
		{
			// spawn a lobby player prefab (only used in Lobby, see in NetManager)
			NetManager netMgr = NetManager.instance;
			// Without a manager the command quits before instantiating anything.
			if (!netMgr)
				return;
			
			// Instantiates a copy of the manager's lobby player prefab at the origin with no
			// rotation.
			GameObject lobbyPlayerPrefab = (GameObject) Instantiate (netMgr.lobbyPlayerPrefab.gameObject, Vector3.zero, Quaternion.identity);
			if (!lobbyPlayerPrefab)
				return;
			
			NetPlayer pcPlayer = lobbyPlayerPrefab.GetComponent<NetPlayer> ();
			
			// A copy without a NetPlayer returns here without being spawned, and the instantiated
			// object stays in the scene.
			if (!pcPlayer)
				return;
			
			// Spawns the copy on all clients, with authority given to the connection that sent
			// this command.
			NetworkServer.SpawnWithClientAuthority (lobbyPlayerPrefab, connectionToClient);
			
			// The new player is stored in the second entry, index 1, only when the array has at
			// least two entries.
			if (netMgr.players.Length >= 2)
				netMgr.players[1] = pcPlayer;
		}


		/// <summary>
		/// Does nothing without authority. The skill travels server-side and back to every client's
		/// copy of this player.
		/// </summary>
		public void SetSkillID (int skillID, int slot, bool isLobbyHost)
		{
			// local player only
			
			if (!hasAuthority)
				return;

			CallCmdSetSkillID (skillID, slot, isLobbyHost);
		}
		
		[Command]
		private void CmdSetSkillID (int skillID, int slot, bool isLobbyHost)
		{
			// Relays the request unchanged; the server performs no validation.
			CallRpcSetSkillID (skillID, slot, isLobbyHost);
		}
		
		[ClientRpc]
		private void RpcSetSkillID (int skillID, int slot, bool isLobbyHost)
		{
			// Rejects a missing array or an out-of-range slot. A slot of -1 is sent as 4294967295,
			// read back as -1, and rejected here; 3 fails against the usual length of 3.
			if (skillSlots == null || slot < 0 || slot >= skillSlots.Length)
				return;

			// Stored on every client's copy of this player, so both machines agree on the loadout.
			skillSlots [slot] = skillID;

			// The GUI is notified only after the slot has been written.
			GUI.GUIEvents.TriggerOnLobbySkillSelection (skillID, slot, isLobbyHost);
		}
		
		#endregion Public

		#region Networking

		/// <summary>
		/// Message ids for each command and RPC. The static constructor assigns and registers them,
		/// and each CallCmd or CallRpc writes its id so the receiver can find the matching Invoke
		/// method.
		/// </summary>
		private static int kCmdCmdSetRole;
		private static int kCmdCmdSelectMission;
		private static int kRpcRpcSelectMission;
		private static int kCmdCmdPingMission;
		private static int kRpcRpcPingMission;
		private static int kCmdCmdLobbyPlayerReady;
		private static int kRpcRpcLobbyPlayerReady;
		private static int kCmdCmdShareName;
		private static int kRpcRpcShareName;
		private static int kCmdCmdInteractionMessage;
		private static int kRpcRpcInteractionMessage;
		private static int kCmdCmdChatAnswer;
		private static int kRpcRpcChatAnswer;
		private static int kCmdCmdAskRoleSwitch;
		private static int kRpcRpcAskSwitchRole;
		private static int kCmdCmdAnswerRoleSwitch;
		private static int kRpcRpcAnswerRoleSwitch;
		private static int kCmdCmdPlayerReadyToStart;
		private static int kRpcRpcPlayerReadyToStart;
		private static int kCmdCmdOnRetry;
		private static int kRpcRpcOnRetry;
		private static int kCmdCmdBackToLobby;
		private static int kRpcRpcBackToLobby;
		private static int kCmdCmdPrintLoading;
		private static int kRpcRpcPrintLoading;
		private static int kCmdCmdTryToSyncGameState;
		private static int kCmdCmdSpawnLobbyPlayer;
		private static int kCmdCmdSetSkillID;
		private static int kRpcRpcSetSkillID;

		/// <summary>
		/// The only correct way to change the player state: the setter marks dirty bit 1 so
		/// OnSerialize sends the field.
		/// </summary>
		public GameStateManager.EGameState Networkm_ePlayerState
		{
			get
			{
				return m_ePlayerState;
			}
			[param: In]
			set
			{
				GameStateManager.EGameState newValue = value;
				// Each synced field has its own bit: 1 for player state, 2 for game state, 4 for
				// role. OnSerialize and OnDeserialize test the same bits.
				uint dirtyBit = 1;
				// With a local client on the server, the hook is run here because that client gets
				// no separate sync. The guard flag stops the hook's own assignment through this
				// setter from re-entering.
				if (NetworkServer.localClientActive && !base.syncVarHookGuard)
				{
					base.syncVarHookGuard = true;
					this.OnChangePlayerState(value);
					base.syncVarHookGuard = false;
				}
				// Stores the value and marks bit 1 in the dirty mask.
				base.SetSyncVar<GameStateManager.EGameState>(newValue, ref this.m_ePlayerState, dirtyBit);
			}
		}

		/// <summary>
		/// Like Networkm_ePlayerState, but with bit 2 and the OnGameStateChange hook.
		/// </summary>
		public GameStateManager.EGameState Networkm_eGameState
		{
			get
			{
				return m_eGameState;
			}
			[param: In]
			set
			{
				GameStateManager.EGameState newValue = value;
				uint dirtyBit = 2;
				if (NetworkServer.localClientActive && !base.syncVarHookGuard)
				{
					base.syncVarHookGuard = true;
					this.OnGameStateChange(value);
					base.syncVarHookGuard = false;
				}
				base.SetSyncVar<GameStateManager.EGameState>(newValue, ref this.m_eGameState, dirtyBit);
			}
		}

		/// <summary>
		/// Like the other properties, but with bit 4 and the OnRoleChange hook.
		/// </summary>
		public PCRole Networkm_eRole
		{
			get
			{
				return m_eRole;
			}
			[param: In]
			set
			{
				PCRole newValue = value;
				uint dirtyBit = 4;
				if (NetworkServer.localClientActive && !base.syncVarHookGuard)
				{
					base.syncVarHookGuard = true;
					this.OnRoleChange(value);
					base.syncVarHookGuard = false;
				}
				base.SetSyncVar<PCRole>(newValue, ref this.m_eRole, dirtyBit);
			}
		}

		/// <summary>
		/// Every InvokeCmd method refuses to run off the server. It reads the arguments in the same
		/// order the matching CallCmd wrote them, so the two must change together.
		/// </summary>
		protected static void InvokeCmdCmdSetRole(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("Command CmdSetRole called on client.");
			}
			else
			{
				((NetPlayer)obj).CmdSetRole((PCRole)reader.ReadInt32());
			}
		}

		protected static void InvokeCmdCmdSelectMission(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("Command CmdSelectMission called on client.");
			}
			else
			{
				((NetPlayer)obj).CmdSelectMission((int)reader.ReadPackedUInt32(), reader.ReadBoolean());
			}
		}

		protected static void InvokeCmdCmdPingMission(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("Command CmdPingMission called on client.");
			}
			else
			{
				((NetPlayer)obj).CmdPingMission();
			}
		}

		protected static void InvokeCmdCmdLobbyPlayerReady(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("Command CmdLobbyPlayerReady called on client.");
			}
			else
			{
				((NetPlayer)obj).CmdLobbyPlayerReady();
			}
		}

		/// <summary>
		/// The string comes first and the flag second, matching CallCmdShareName's write order.
		/// </summary>
		protected static void InvokeCmdCmdShareName(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("Command CmdShareName called on client.");
			}
			else
			{
				((NetPlayer)obj).CmdShareName(reader.ReadString(), reader.ReadBoolean());
			}
		}

		protected static void InvokeCmdCmdInteractionMessage(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("Command CmdInteractionMessage called on client.");
			}
			else
			{
				((NetPlayer)obj).CmdInteractionMessage((int)reader.ReadPackedUInt32(), reader.ReadBoolean());
			}
		}

		protected static void InvokeCmdCmdChatAnswer(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("Command CmdChatAnswer called on client.");
			}
			else
			{
				((NetPlayer)obj).CmdChatAnswer((int)reader.ReadPackedUInt32(), reader.ReadBoolean(), reader.ReadString());
			}
		}

		protected static void InvokeCmdCmdAskRoleSwitch(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("Command CmdAskRoleSwitch called on client.");
			}
			else
			{
				((NetPlayer)obj).CmdAskRoleSwitch(reader.ReadBoolean());
			}
		}

		protected static void InvokeCmdCmdAnswerRoleSwitch(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("Command CmdAnswerRoleSwitch called on client.");
			}
			else
			{
				((NetPlayer)obj).CmdAnswerRoleSwitch(reader.ReadBoolean());
			}
		}

		protected static void InvokeCmdCmdPlayerReadyToStart(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("Command CmdPlayerReadyToStart called on client.");
			}
			else
			{
				((NetPlayer)obj).CmdPlayerReadyToStart(reader.ReadBoolean(), reader.ReadBoolean());
			}
		}

		protected static void InvokeCmdCmdOnRetry(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("Command CmdOnRetry called on client.");
			}
			else
			{
				((NetPlayer)obj).CmdOnRetry();
			}
		}

		protected static void InvokeCmdCmdBackToLobby(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("Command CmdBackToLobby called on client.");
			}
			else
			{
				((NetPlayer)obj).CmdBackToLobby();
			}
		}

		protected static void InvokeCmdCmdPrintLoading(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("Command CmdPrintLoading called on client.");
			}
			else
			{
				((NetPlayer)obj).CmdPrintLoading();
			}
		}

		protected static void InvokeCmdCmdTryToSyncGameState(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("Command CmdTryToSyncGameState called on client.");
			}
			else
			{
				((NetPlayer)obj).CmdTryToSyncGameState((GameStateManager.EGameState)reader.ReadInt32());
			}
		}

		protected static void InvokeCmdCmdSpawnLobbyPlayer(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("Command CmdSpawnLobbyPlayer called on client.");
			}
			else
			{
				((NetPlayer)obj).CmdSpawnLobbyPlayer();
			}
		}

		/// <summary>
		/// Two packed values, skill then slot, then the flag. Casting back to int restores negative
		/// numbers written as unsigned.
		/// </summary>
		protected static void InvokeCmdCmdSetSkillID(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("Command CmdSetSkillID called on client.");
			}
			else
			{
				((NetPlayer)obj).CmdSetSkillID((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadBoolean());
			}
		}

		/// <summary>
		/// Three cases: no active client logs an error; on the host the command runs in place;
		/// otherwise it is serialized and sent to the server.
		/// </summary>
		public void CallCmdSetRole(PCRole newRole)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("Command function CmdSetRole called on server.");
			}
			else if (base.isServer)
			{
				this.CmdSetRole(newRole);
			}
			else
			{
				// After the header come the registered command id and this object's netId. The
				// arguments follow in the order InvokeCmdCmdSetRole reads them, with the role
				// written as a plain int.
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)5);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kCmdCmdSetRole);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				networkWriter.Write((int)newRole);
				base.SendCommandInternal(networkWriter, 0, "CmdSetRole");
			}
		}

		public void CallCmdSelectMission(int missionIndex, bool serv)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("Command function CmdSelectMission called on server.");
			}
			else if (base.isServer)
			{
				this.CmdSelectMission(missionIndex, serv);
			}
			else
			{
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)5);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kCmdCmdSelectMission);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				networkWriter.WritePackedUInt32((uint)missionIndex);
				networkWriter.Write(serv);
				base.SendCommandInternal(networkWriter, 0, "CmdSelectMission");
			}
		}

		public void CallCmdPingMission()
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("Command function CmdPingMission called on server.");
			}
			else if (base.isServer)
			{
				this.CmdPingMission();
			}
			else
			{
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)5);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kCmdCmdPingMission);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				base.SendCommandInternal(networkWriter, 0, "CmdPingMission");
			}
		}

		public void CallCmdLobbyPlayerReady()
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("Command function CmdLobbyPlayerReady called on server.");
			}
			else if (base.isServer)
			{
				this.CmdLobbyPlayerReady();
			}
			else
			{
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)5);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kCmdCmdLobbyPlayerReady);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				base.SendCommandInternal(networkWriter, 0, "CmdLobbyPlayerReady");
			}
		}

		/// <summary>
		/// Strings go through the writer's string overload and come back through ReadString on the
		/// server.
		/// </summary>
		public void CallCmdShareName(string playerN, bool isServ)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("Command function CmdShareName called on server.");
			}
			else if (base.isServer)
			{
				this.CmdShareName(playerN, isServ);
			}
			else
			{
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)5);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kCmdCmdShareName);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				networkWriter.Write(playerN);
				networkWriter.Write(isServ);
				base.SendCommandInternal(networkWriter, 0, "CmdShareName");
			}
		}

		public void CallCmdInteractionMessage(int id, bool isServ)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("Command function CmdInteractionMessage called on server.");
			}
			else if (base.isServer)
			{
				this.CmdInteractionMessage(id, isServ);
			}
			else
			{
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)5);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kCmdCmdInteractionMessage);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				networkWriter.WritePackedUInt32((uint)id);
				networkWriter.Write(isServ);
				base.SendCommandInternal(networkWriter, 0, "CmdInteractionMessage");
			}
		}

		public void CallCmdChatAnswer(int answerID, bool isPlayer1, string otherPlayerName)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("Command function CmdChatAnswer called on server.");
			}
			else if (base.isServer)
			{
				this.CmdChatAnswer(answerID, isPlayer1, otherPlayerName);
			}
			else
			{
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)5);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kCmdCmdChatAnswer);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				networkWriter.WritePackedUInt32((uint)answerID);
				networkWriter.Write(isPlayer1);
				networkWriter.Write(otherPlayerName);
				base.SendCommandInternal(networkWriter, 0, "CmdChatAnswer");
			}
		}

		public void CallCmdAskRoleSwitch(bool isServ)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("Command function CmdAskRoleSwitch called on server.");
			}
			else if (base.isServer)
			{
				this.CmdAskRoleSwitch(isServ);
			}
			else
			{
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)5);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kCmdCmdAskRoleSwitch);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				networkWriter.Write(isServ);
				base.SendCommandInternal(networkWriter, 0, "CmdAskRoleSwitch");
			}
		}

		public void CallCmdAnswerRoleSwitch(bool accepted)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("Command function CmdAnswerRoleSwitch called on server.");
			}
			else if (base.isServer)
			{
				this.CmdAnswerRoleSwitch(accepted);
			}
			else
			{
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)5);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kCmdCmdAnswerRoleSwitch);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				networkWriter.Write(accepted);
				base.SendCommandInternal(networkWriter, 0, "CmdAnswerRoleSwitch");
			}
		}

		public void CallCmdPlayerReadyToStart(bool ready, bool playerIsServer)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("Command function CmdPlayerReadyToStart called on server.");
			}
			else if (base.isServer)
			{
				this.CmdPlayerReadyToStart(ready, playerIsServer);
			}
			else
			{
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)5);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kCmdCmdPlayerReadyToStart);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				networkWriter.Write(ready);
				networkWriter.Write(playerIsServer);
				base.SendCommandInternal(networkWriter, 0, "CmdPlayerReadyToStart");
			}
		}

		public void CallCmdOnRetry()
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("Command function CmdOnRetry called on server.");
			}
			else if (base.isServer)
			{
				this.CmdOnRetry();
			}
			else
			{
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)5);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kCmdCmdOnRetry);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				base.SendCommandInternal(networkWriter, 0, "CmdOnRetry");
			}
		}

		public void CallCmdBackToLobby()
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("Command function CmdBackToLobby called on server.");
			}
			else if (base.isServer)
			{
				this.CmdBackToLobby();
			}
			else
			{
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)5);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kCmdCmdBackToLobby);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				base.SendCommandInternal(networkWriter, 0, "CmdBackToLobby");
			}
		}

		public void CallCmdPrintLoading()
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("Command function CmdPrintLoading called on server.");
			}
			else if (base.isServer)
			{
				this.CmdPrintLoading();
			}
			else
			{
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)5);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kCmdCmdPrintLoading);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				base.SendCommandInternal(networkWriter, 0, "CmdPrintLoading");
			}
		}

		public void CallCmdTryToSyncGameState(GameStateManager.EGameState newState)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("Command function CmdTryToSyncGameState called on server.");
			}
			else if (base.isServer)
			{
				this.CmdTryToSyncGameState(newState);
			}
			else
			{
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)5);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kCmdCmdTryToSyncGameState);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				networkWriter.Write((int)newState);
				base.SendCommandInternal(networkWriter, 0, "CmdTryToSyncGameState");
			}
		}

		public void CallCmdSpawnLobbyPlayer()
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("Command function CmdSpawnLobbyPlayer called on server.");
			}
			else if (base.isServer)
			{
				this.CmdSpawnLobbyPlayer();
			}
			else
			{
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)5);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kCmdCmdSpawnLobbyPlayer);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				base.SendCommandInternal(networkWriter, 0, "CmdSpawnLobbyPlayer");
			}
		}

		/// <summary>
		/// Same three-way dispatch as the other CallCmd methods. The int arguments are written
		/// packed, which is how negative skill or slot values round-trip.
		/// </summary>
		public void CallCmdSetSkillID(int skillID, int slot, bool isLobbyHost)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("Command function CmdSetSkillID called on server.");
			}
			else if (base.isServer)
			{
				this.CmdSetSkillID(skillID, slot, isLobbyHost);
			}
			else
			{
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)5);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kCmdCmdSetSkillID);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				// An int such as -1 is written as the unsigned value 4294967295 and read back as
				// -1 by the int cast on the other side.
				networkWriter.WritePackedUInt32((uint)skillID);
				networkWriter.WritePackedUInt32((uint)slot);
				networkWriter.Write(isLobbyHost);
				base.SendCommandInternal(networkWriter, 0, "CmdSetSkillID");
			}
		}

		/// <summary>
		/// Every InvokeRpc method refuses to run without an active client. It reads the arguments
		/// in the order the matching CallRpc wrote them.
		/// </summary>
		protected static void InvokeRpcRpcSelectMission(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcSelectMission called on server.");
			}
			else
			{
				((NetPlayer)obj).RpcSelectMission((int)reader.ReadPackedUInt32(), reader.ReadBoolean());
			}
		}

		protected static void InvokeRpcRpcPingMission(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcPingMission called on server.");
			}
			else
			{
				((NetPlayer)obj).RpcPingMission();
			}
		}

		protected static void InvokeRpcRpcLobbyPlayerReady(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcLobbyPlayerReady called on server.");
			}
			else
			{
				((NetPlayer)obj).RpcLobbyPlayerReady();
			}
		}

		protected static void InvokeRpcRpcShareName(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcShareName called on server.");
			}
			else
			{
				((NetPlayer)obj).RpcShareName(reader.ReadString(), reader.ReadBoolean());
			}
		}

		protected static void InvokeRpcRpcInteractionMessage(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcInteractionMessage called on server.");
			}
			else
			{
				((NetPlayer)obj).RpcInteractionMessage((int)reader.ReadPackedUInt32(), reader.ReadBoolean());
			}
		}

		protected static void InvokeRpcRpcChatAnswer(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcChatAnswer called on server.");
			}
			else
			{
				((NetPlayer)obj).RpcChatAnswer((int)reader.ReadPackedUInt32(), reader.ReadBoolean(), reader.ReadString());
			}
		}

		protected static void InvokeRpcRpcAskSwitchRole(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcAskSwitchRole called on server.");
			}
			else
			{
				((NetPlayer)obj).RpcAskSwitchRole(reader.ReadBoolean());
			}
		}

		protected static void InvokeRpcRpcAnswerRoleSwitch(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcAnswerRoleSwitch called on server.");
			}
			else
			{
				((NetPlayer)obj).RpcAnswerRoleSwitch(reader.ReadBoolean());
			}
		}

		protected static void InvokeRpcRpcPlayerReadyToStart(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcPlayerReadyToStart called on server.");
			}
			else
			{
				((NetPlayer)obj).RpcPlayerReadyToStart(reader.ReadBoolean(), reader.ReadBoolean());
			}
		}

		protected static void InvokeRpcRpcOnRetry(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcOnRetry called on server.");
			}
			else
			{
				((NetPlayer)obj).RpcOnRetry();
			}
		}

		protected static void InvokeRpcRpcBackToLobby(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcBackToLobby called on server.");
			}
			else
			{
				((NetPlayer)obj).RpcBackToLobby();
			}
		}

		protected static void InvokeRpcRpcPrintLoading(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcPrintLoading called on server.");
			}
			else
			{
				((NetPlayer)obj).RpcPrintLoading();
			}
		}

		protected static void InvokeRpcRpcSetSkillID(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcSetSkillID called on server.");
			}
			else
			{
				((NetPlayer)obj).RpcSetSkillID((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadBoolean());
			}
		}

		/// <summary>
		/// Every CallRpc method is server-only and has no shortcut for the host. It always
		/// serializes the message with its RPC id, netId and arguments, and sends it to the
		/// clients.
		/// </summary>
		public void CallRpcSelectMission(int missionIndex, bool serv)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcSelectMission called on client.");
			}
			else
			{
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)2);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kRpcRpcSelectMission);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				networkWriter.WritePackedUInt32((uint)missionIndex);
				networkWriter.Write(serv);
				base.SendRPCInternal(networkWriter, 0, "RpcSelectMission");
			}
		}

		public void CallRpcPingMission()
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcPingMission called on client.");
			}
			else
			{
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)2);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kRpcRpcPingMission);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				base.SendRPCInternal(networkWriter, 0, "RpcPingMission");
			}
		}

		public void CallRpcLobbyPlayerReady()
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcLobbyPlayerReady called on client.");
			}
			else
			{
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)2);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kRpcRpcLobbyPlayerReady);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				base.SendRPCInternal(networkWriter, 0, "RpcLobbyPlayerReady");
			}
		}

		public void CallRpcShareName(string PlayerN, bool isServ)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcShareName called on client.");
			}
			else
			{
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)2);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kRpcRpcShareName);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				networkWriter.Write(PlayerN);
				networkWriter.Write(isServ);
				base.SendRPCInternal(networkWriter, 0, "RpcShareName");
			}
		}

		public void CallRpcInteractionMessage(int id, bool isServ)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcInteractionMessage called on client.");
			}
			else
			{
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)2);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kRpcRpcInteractionMessage);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				networkWriter.WritePackedUInt32((uint)id);
				networkWriter.Write(isServ);
				base.SendRPCInternal(networkWriter, 0, "RpcInteractionMessage");
			}
		}

		public void CallRpcChatAnswer(int answerID, bool isPlayer1, string otherPlayerName)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcChatAnswer called on client.");
			}
			else
			{
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)2);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kRpcRpcChatAnswer);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				networkWriter.WritePackedUInt32((uint)answerID);
				networkWriter.Write(isPlayer1);
				networkWriter.Write(otherPlayerName);
				base.SendRPCInternal(networkWriter, 0, "RpcChatAnswer");
			}
		}

		public void CallRpcAskSwitchRole(bool isServ)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcAskSwitchRole called on client.");
			}
			else
			{
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)2);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kRpcRpcAskSwitchRole);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				networkWriter.Write(isServ);
				base.SendRPCInternal(networkWriter, 0, "RpcAskSwitchRole");
			}
		}

		public void CallRpcAnswerRoleSwitch(bool accepted)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcAnswerRoleSwitch called on client.");
			}
			else
			{
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)2);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kRpcRpcAnswerRoleSwitch);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				networkWriter.Write(accepted);
				base.SendRPCInternal(networkWriter, 0, "RpcAnswerRoleSwitch");
			}
		}

		public void CallRpcPlayerReadyToStart(bool ready, bool playerIsServer)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcPlayerReadyToStart called on client.");
			}
			else
			{
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)2);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kRpcRpcPlayerReadyToStart);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				networkWriter.Write(ready);
				networkWriter.Write(playerIsServer);
				base.SendRPCInternal(networkWriter, 0, "RpcPlayerReadyToStart");
			}
		}

		public void CallRpcOnRetry()
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcOnRetry called on client.");
			}
			else
			{
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)2);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kRpcRpcOnRetry);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				base.SendRPCInternal(networkWriter, 0, "RpcOnRetry");
			}
		}

		public void CallRpcBackToLobby()
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcBackToLobby called on client.");
			}
			else
			{
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)2);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kRpcRpcBackToLobby);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				base.SendRPCInternal(networkWriter, 0, "RpcBackToLobby");
			}
		}

		public void CallRpcPrintLoading()
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcPrintLoading called on client.");
			}
			else
			{
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)2);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kRpcRpcPrintLoading);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				base.SendRPCInternal(networkWriter, 0, "RpcPrintLoading");
			}
		}

		public void CallRpcSetSkillID(int skillID, int slot, bool isLobbyHost)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcSetSkillID called on client.");
			}
			else
			{
				NetworkWriter networkWriter = new NetworkWriter();
				networkWriter.Write((short)0);
				networkWriter.Write((short)2);
				networkWriter.WritePackedUInt32((uint)NetPlayer.kRpcRpcSetSkillID);
				networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
				networkWriter.WritePackedUInt32((uint)skillID);
				networkWriter.WritePackedUInt32((uint)slot);
				networkWriter.Write(isLobbyHost);
				base.SendRPCInternal(networkWriter, 0, "RpcSetSkillID");
			}
		}

		/// <summary>
		/// Runs once per type, before any NetPlayer is used. It binds each id to its Invoke method,
		/// 16 commands and 13 RPCs, so incoming messages can be dispatched.
		/// </summary>
		static NetPlayer()
		{
			NetPlayer.kCmdCmdSetRole = 147679258;
			NetworkBehaviour.RegisterCommandDelegate(typeof(NetPlayer), NetPlayer.kCmdCmdSetRole, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeCmdCmdSetRole));
			NetPlayer.kCmdCmdSelectMission = -322623598;
			NetworkBehaviour.RegisterCommandDelegate(typeof(NetPlayer), NetPlayer.kCmdCmdSelectMission, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeCmdCmdSelectMission));
			NetPlayer.kCmdCmdPingMission = -1461302564;
			NetworkBehaviour.RegisterCommandDelegate(typeof(NetPlayer), NetPlayer.kCmdCmdPingMission, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeCmdCmdPingMission));
			NetPlayer.kCmdCmdLobbyPlayerReady = 818310058;
			NetworkBehaviour.RegisterCommandDelegate(typeof(NetPlayer), NetPlayer.kCmdCmdLobbyPlayerReady, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeCmdCmdLobbyPlayerReady));
			NetPlayer.kCmdCmdShareName = -1952354644;
			NetworkBehaviour.RegisterCommandDelegate(typeof(NetPlayer), NetPlayer.kCmdCmdShareName, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeCmdCmdShareName));
			NetPlayer.kCmdCmdInteractionMessage = -1262391245;
			NetworkBehaviour.RegisterCommandDelegate(typeof(NetPlayer), NetPlayer.kCmdCmdInteractionMessage, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeCmdCmdInteractionMessage));
			NetPlayer.kCmdCmdChatAnswer = -769746476;
			NetworkBehaviour.RegisterCommandDelegate(typeof(NetPlayer), NetPlayer.kCmdCmdChatAnswer, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeCmdCmdChatAnswer));
			NetPlayer.kCmdCmdAskRoleSwitch = 1633180997;
			NetworkBehaviour.RegisterCommandDelegate(typeof(NetPlayer), NetPlayer.kCmdCmdAskRoleSwitch, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeCmdCmdAskRoleSwitch));
			NetPlayer.kCmdCmdAnswerRoleSwitch = -1247950906;
			NetworkBehaviour.RegisterCommandDelegate(typeof(NetPlayer), NetPlayer.kCmdCmdAnswerRoleSwitch, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeCmdCmdAnswerRoleSwitch));
			NetPlayer.kCmdCmdPlayerReadyToStart = -737955933;
			NetworkBehaviour.RegisterCommandDelegate(typeof(NetPlayer), NetPlayer.kCmdCmdPlayerReadyToStart, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeCmdCmdPlayerReadyToStart));
			NetPlayer.kCmdCmdOnRetry = 1119465515;
			NetworkBehaviour.RegisterCommandDelegate(typeof(NetPlayer), NetPlayer.kCmdCmdOnRetry, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeCmdCmdOnRetry));
			NetPlayer.kCmdCmdBackToLobby = -1660020138;
			NetworkBehaviour.RegisterCommandDelegate(typeof(NetPlayer), NetPlayer.kCmdCmdBackToLobby, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeCmdCmdBackToLobby));
			NetPlayer.kCmdCmdPrintLoading = -977082643;
			NetworkBehaviour.RegisterCommandDelegate(typeof(NetPlayer), NetPlayer.kCmdCmdPrintLoading, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeCmdCmdPrintLoading));
			NetPlayer.kCmdCmdTryToSyncGameState = -985342964;
			NetworkBehaviour.RegisterCommandDelegate(typeof(NetPlayer), NetPlayer.kCmdCmdTryToSyncGameState, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeCmdCmdTryToSyncGameState));
			NetPlayer.kCmdCmdSpawnLobbyPlayer = -1047117318;
			NetworkBehaviour.RegisterCommandDelegate(typeof(NetPlayer), NetPlayer.kCmdCmdSpawnLobbyPlayer, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeCmdCmdSpawnLobbyPlayer));
			NetPlayer.kCmdCmdSetSkillID = -2058172152;
			NetworkBehaviour.RegisterCommandDelegate(typeof(NetPlayer), NetPlayer.kCmdCmdSetSkillID, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeCmdCmdSetSkillID));
			NetPlayer.kRpcRpcSelectMission = -2031194244;
			NetworkBehaviour.RegisterRpcDelegate(typeof(NetPlayer), NetPlayer.kRpcRpcSelectMission, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeRpcRpcSelectMission));
			NetPlayer.kRpcRpcPingMission = 1035240774;
			NetworkBehaviour.RegisterRpcDelegate(typeof(NetPlayer), NetPlayer.kRpcRpcPingMission, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeRpcRpcPingMission));
			NetPlayer.kRpcRpcLobbyPlayerReady = 447619968;
			NetworkBehaviour.RegisterRpcDelegate(typeof(NetPlayer), NetPlayer.kRpcRpcLobbyPlayerReady, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeRpcRpcLobbyPlayerReady));
			NetPlayer.kRpcRpcShareName = 749681558;
			NetworkBehaviour.RegisterRpcDelegate(typeof(NetPlayer), NetPlayer.kRpcRpcShareName, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeRpcRpcShareName));
			NetPlayer.kRpcRpcInteractionMessage = -1013282167;
			NetworkBehaviour.RegisterRpcDelegate(typeof(NetPlayer), NetPlayer.kRpcRpcInteractionMessage, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeRpcRpcInteractionMessage));
			NetPlayer.kRpcRpcChatAnswer = 1388997162;
			NetworkBehaviour.RegisterRpcDelegate(typeof(NetPlayer), NetPlayer.kRpcRpcChatAnswer, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeRpcRpcChatAnswer));
			NetPlayer.kRpcRpcAskSwitchRole = -1908923473;
			NetworkBehaviour.RegisterRpcDelegate(typeof(NetPlayer), NetPlayer.kRpcRpcAskSwitchRole, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeRpcRpcAskSwitchRole));
			NetPlayer.kRpcRpcAnswerRoleSwitch = -1618640996;
			NetworkBehaviour.RegisterRpcDelegate(typeof(NetPlayer), NetPlayer.kRpcRpcAnswerRoleSwitch, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeRpcRpcAnswerRoleSwitch));
			NetPlayer.kRpcRpcPlayerReadyToStart = -488846855;
			NetworkBehaviour.RegisterRpcDelegate(typeof(NetPlayer), NetPlayer.kRpcRpcPlayerReadyToStart, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeRpcRpcPlayerReadyToStart));
			NetPlayer.kRpcRpcOnRetry = -406212715;
			NetworkBehaviour.RegisterRpcDelegate(typeof(NetPlayer), NetPlayer.kRpcRpcOnRetry, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeRpcRpcOnRetry));
			NetPlayer.kRpcRpcBackToLobby = 836523200;
			NetworkBehaviour.RegisterRpcDelegate(typeof(NetPlayer), NetPlayer.kRpcRpcBackToLobby, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeRpcRpcBackToLobby));
			NetPlayer.kRpcRpcPrintLoading = -893650493;
			NetworkBehaviour.RegisterRpcDelegate(typeof(NetPlayer), NetPlayer.kRpcRpcPrintLoading, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeRpcRpcPrintLoading));
			NetPlayer.kRpcRpcSetSkillID = 100571486;
			NetworkBehaviour.RegisterRpcDelegate(typeof(NetPlayer), NetPlayer.kRpcRpcSetSkillID, new NetworkBehaviour.CmdDelegate(NetPlayer.InvokeRpcRpcSetSkillID));
			// Registers this behaviour's name with the network channel check.
			NetworkCRC.RegisterBehaviour("NetPlayer", 0);
		}
		/// <summary>
		/// Returns whether anything besides the base data was written. A full write sends all three
		/// fields with no mask; a delta write sends the dirty mask, then only the dirty fields in
		/// bit order.
		/// </summary>
		public override bool OnSerialize (NetworkWriter writer, bool forceAll)
		{
			bool flag;
			bool flag2 = base.OnSerialize(writer, forceAll);
			// Full writes skip the mask, so OnDeserialize must read exactly three ints when its
			// initialState flag is set.
			if (forceAll)
			{
				writer.Write((int)this.m_ePlayerState);
				writer.Write((int)this.m_eGameState);
				writer.Write((int)this.m_eRole);
				return true;
			}
			flag = false;
			// The mask is written once, before the first dirty field. With bits 2 and 4 set (mask
			// 6), the output is mask 6, the game state int, then the role int.
			if ((base.syncVarDirtyBits & 1u) != 0u)
			{
				if (!flag)
				{
					writer.WritePackedUInt32(base.syncVarDirtyBits);
					flag = true;
				}
				writer.Write((int)this.m_ePlayerState);
			}
			if ((base.syncVarDirtyBits & 2u) != 0u)
			{
				if (!flag)
				{
					writer.WritePackedUInt32(base.syncVarDirtyBits);
					flag = true;
				}
				writer.Write((int)this.m_eGameState);
			}
			if ((base.syncVarDirtyBits & 4u) != 0u)
			{
				if (!flag)
				{
					writer.WritePackedUInt32(base.syncVarDirtyBits);
					flag = true;
				}
				writer.Write((int)this.m_eRole);
			}
			// With nothing dirty, a mask of 0 is still written, so the reader always finds a mask
			// to read.
			if (!flag)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
			}
			// A clean object returns false unless the base class wrote something.
			return flag | flag2;
		}

		/// <summary>
		/// Mirrors OnSerialize. The first sync writes the fields directly and runs no hooks; later
		/// syncs read the mask and pass each changed value through its hook.
		/// </summary>
		public override void OnDeserialize(NetworkReader reader, bool initialState)
		{
			base.OnDeserialize(reader, initialState);
			// Initial state is three plain ints in field order: player state, game state, role.
			if (initialState)
			{
				this.m_ePlayerState = (GameStateManager.EGameState)reader.ReadInt32();
				this.m_eGameState = (GameStateManager.EGameState)reader.ReadInt32();
				this.m_eRole = (PCRole)reader.ReadInt32();
				return;
			}
			// For mask 6, bit 1 is clear, so the first int read goes to OnGameStateChange and the
			// second to OnRoleChange. The read order must match the order in which OnSerialize
			// wrote them.
			int num = (int)reader.ReadPackedUInt32();
			if ((num & 1) != 0)
			{
				this.OnChangePlayerState((GameStateManager.EGameState)reader.ReadInt32());
			}
			if ((num & 2) != 0)
			{
				this.OnGameStateChange((GameStateManager.EGameState)reader.ReadInt32());
			}
			if ((num & 4) != 0)
			{
				this.OnRoleChange((PCRole)reader.ReadInt32());
			}
		}
		#endregion Networking
	}
}
