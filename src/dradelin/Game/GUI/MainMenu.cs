/*
 * Drives the main menu's screen flow: each menu is a Transform, and EnableScreen shows one of them
 * while hiding the others listed in screens. Global GUI, game and debug events, plus party
 * notifications from NetManager, are routed to handlers that pick the next screen, sometimes
 * destroying the network match first. Handlers are subscribed in Awake and removed in OnDestroy,
 * so they stay attached for the component's whole lifetime, while the party handlers also check
 * isActiveAndEnabled. The party fields track one pending invitation between the invite prompt and
 * its accept or cancel callback.
 */
using dradelin.Engine;
using dradelin.Core;
using dradelin.Engine.Networking;
using dradelin.Engine.Networking.Match;
using dradelin.Game.Networking;
using dradelin.Game.ExternalFiles;
using System;
using UnityEngine;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("evlaVex/UI/Menu/Main Menu")]
    public class MainMenu : MonoBehaviour
    {
        public Transform   menuPressStart;
        public Transform   menuLogin;
        public Transform   menuSelection;
        public Transform   menuSelectCharacter;
        public Transform   menuSelectCharacterLocalCoop;
        public Transform   menuCharacterCreation;
        public Transform   menuCredits;
        public Transform   menuLeaderboard;
        public Transform   menuOptions;
        public Transform   menuQuickPlay;
        public Transform   menuAwaitingCon;
        public Transform   menuLobby;
        public Transform   menuLoadingStealth;
        public Transform   menuLoadingHacker;
        public Transform   menuExit;

        /// <summary>
        /// Filled in Awake from the inspector references, and EnableScreen deactivates every
        /// non-null entry other than the one being shown. menuExit is not in this array, so showing
        /// it hides all listed screens, and showing a listed screen leaves menuExit as it is.
        /// </summary>
        private Transform[] screens = null;

        public GameObject   menuLocalCharacterLocal = null;

        /// <summary>
        /// True while an invitation prompt is open; it blocks a second invite prompt and gates
        /// PartyAccept and PartyCancel so each answer is sent at most once.
        /// </summary>
        private bool popUpParty = false;
        /// <summary>
        /// Value received with the pending invite; it is passed back to the match maker on accept
        /// or cancel and reset to empty afterwards.
        /// </summary>
        private string partyEmail = string.Empty;

        /// <summary>
        /// Awake this instance.
        /// </summary>
        private void Awake()
        {            
            // Subscriptions are made in Awake rather than OnEnable, so events keep reaching this
            // menu while it is disabled; OnDestroy removes each one.
            DebugEvents.DebugOn += HandleDebugOn;

            GUIEvents.CreateGame += HandleCreateGame;
            GUIEvents.JoinGame += HandleJoinGame;
            GUIEvents.EnterLobby += HandleEnterLobby;
            GUIEvents.ExitLobby += HandleExitLobby;

            GameEvents.GameDisconnected += HandleGameDisconnected;
            GameEvents.Exiting += HandleExiting;
            GUIEvents.ExitOnline += HandleExitOnline;

            screens = new Transform[] {   menuPressStart,
                                        menuLogin,
                                        menuSelection,
                                        menuSelectCharacter,
                                        menuSelectCharacterLocalCoop,
                                        menuCharacterCreation,
                                        menuCredits,
                                        menuLeaderboard,
                                        menuOptions,
                                        menuQuickPlay,
                                        menuAwaitingCon,
                                        menuLobby,
                                        menuLoadingStealth,
                                        menuLoadingHacker
                                    };

            // Reads NetManager.instance directly, so a NetManager instance has to exist when this
            // component awakes.
            NetManager.instance.NotificationPartyInvite += OnPartyInvite;
            NetManager.instance.NotificationPartyCancel += OnPartyCancel;
            NetManager.instance.NotificationPartyAccept += OnPartyAccept;
        }

        private void OnDestroy()
        {
            GUIEvents.ExitOnline -= HandleExitOnline;
            GameEvents.Exiting -= HandleExiting;
            GameEvents.GameDisconnected -= HandleGameDisconnected;
            GUIEvents.ExitLobby -= HandleExitLobby;
            GUIEvents.EnterLobby -= HandleEnterLobby;
            GUIEvents.JoinGame -= HandleJoinGame;
            GUIEvents.CreateGame -= HandleCreateGame;
            DebugEvents.DebugOn -= HandleDebugOn;

            // Skips the party unsubscription when no NetManager instance remains at teardown.
            if (NetManager.HasInstance())
            {
                NetManager.instance.NotificationPartyInvite -= OnPartyInvite;
                NetManager.instance.NotificationPartyCancel -= OnPartyCancel;
                NetManager.instance.NotificationPartyAccept -= OnPartyAccept;
            }
        }

        private void HandleExiting()
        {
            EnableScreen(menuExit);
        }

        private void HandleExitOnline(bool error)
        {
            // The match is destroyed only when leaving from the lobby-start state; in any other
            // state the screen simply returns to login.
            if (Singleton<GameStateManager>.instance.state == GameStateManager.EGameState.eLobbyStart)
            {
                if (NetManager.instance != null)
                {
                    NetManager.instance.DestroyMatch(NetManager.instance.OnMatchDestroy);
                }
            }

            EnableScreen(menuLogin);

            // With error set, a popup shows title and message texts looked up by tag in the
            // external text files.
            if (error)
            {
            	Singleton<GUIManager>.instance.TriggerErrorMessage(ExternalFilesManager.FindTextFromTag("MAIN_MENU_DECO_TITLE_SERVER"), ExternalFilesManager.FindTextFromTag("MAIN_MENU_DECO_SERVER"), "OK");
            }
        }

        private void HandleGameDisconnected(bool error)
        {
            // Only the lobby and in-game states below react, and any other state leaves the
            // current screen untouched. For example, a disconnect in eGameLoad destroys the match
            // and shows the selection screen.
            switch (Singleton<GameStateManager>.instance.state)
            {
                case GameStateManager.EGameState.eLobbyStart:
                case GameStateManager.EGameState.eLobbyEnd:
                case GameStateManager.EGameState.eGameLoad:
                case GameStateManager.EGameState.eGameInitialize:
                case GameStateManager.EGameState.eGameStart:
                case GameStateManager.EGameState.eGameEnd:
                case GameStateManager.EGameState.eGameTerminate:
                case GameStateManager.EGameState.eGameUnload:
				    if (NetManager.instance != null)
                    {
                        NetManager.instance.DestroyMatch(NetManager.instance.OnMatchDestroy);
                    }
                    EnableScreen(menuSelection);
                    break;
            }
        }

        private void HandleCreateGame()
        {
            // With automatic matching on, the current screen stays up; otherwise the
            // waiting-for-connection screen is shown. HandleJoinGame follows the same rule.
            if (!NetManager.instance.automaticMatching)
            {
                EnableScreen(menuAwaitingCon);
            }
        }

        private void HandleJoinGame()
        {
            if (!NetManager.instance.automaticMatching)
            {
                EnableScreen(menuAwaitingCon);
            }
        }

        private void OnEnable()
        {
            // Raises the main-menu event and then resets to the press-start screen, each time this
            // object becomes enabled.
            GUIEvents.TriggerMainMenu();
            EnableScreen(menuPressStart);
            // The background color is set only when the GUI manager has a camera assigned.
            if (Singleton<GUIManager>.instance.guiCamera != null)
            {
                Singleton<GUIManager>.instance.guiCamera.backgroundColor = Color.white;
            }
        }

        private void OnDisable()
        {

        }

        /// <summary>
        /// When debug is selected, show lobby directly
        /// </summary>
        private void HandleDebugOn()
        {
            EnableScreen(menuLobby);
        }

        private void HandleEnterLobby()
        {
            EnableScreen(menuLobby);
        }

        private void HandleExitLobby()
        {
            // Only hides the lobby; no other screen is activated in its place.
            menuLobby.gameObject.SetActive(false);
        }

        private void Update()
        {
        }

        private void OnServerInitialized()
        {
            EnableScreen(menuAwaitingCon);
        }

        public void OnBackFromWaitingConnection(Transform screen)
        {
            // Under automatic matching the given screen is ignored and the player goes back to
            // character selection.
            if (NetManager.instance.automaticMatching)
                EnableScreen(menuSelectCharacter);
            else
                EnableScreen(screen);
        }

        public void EnableScreen(Transform screen)
        {
            // A null screen, such as an unassigned inspector slot, leaves all screens unchanged.
            if (screen == null)
                return;

            // Entering the lobby also stops the forced loading display.
            if (screen == menuLobby)
            {
                GUIManager.StopForcePrintLoading();
            }

            // The target is activated before the loop and the loop skips it, so it ends active.
            // For example, EnableScreen(menuLogin) activates login and then deactivates the other
            // thirteen entries that are not null.
            screen.gameObject.SetActive(true);

            foreach (Transform otherScreen in screens)
            {
                if (otherScreen != null && otherScreen != screen)
                {
                    otherScreen.gameObject.SetActive(false);
                }
            }
        }

        public void OpenLocalCharacterSelection()
        {
            // Resets the local coop selection state when its object is assigned; the screen is
            // shown either way.
            if (menuLocalCharacterLocal)
            {
                CharacterSelectMenuLocalCoop coopManager = menuLocalCharacterLocal.GetComponent<CharacterSelectMenuLocalCoop>();
                coopManager.Reset();
            }

            EnableScreen(menuSelectCharacterLocalCoop);
        }

        public void CreateLocalLobby()
        {
            // Does nothing when no NetManager instance is available.
            if (NetManager.instance)
            {
                NetManager.instance.CreateLocalLobby();
            }
        }

        #region PartyInvitation

        private void PartyAccept()
        {
            // Runs as the OK callback of the invite prompt; the flag check makes it a no-op once
            // the invite has already been cleared.
            if (popUpParty)
            {
                NetManager.instance.netMatchMaker.PartyAccept(partyEmail, null);
                popUpParty = false;
                partyEmail = string.Empty;
            }
        }

        private void PartyCancel()
        {
            // Cancel callback of the prompt, mirroring PartyAccept but calling PartyCancel on the
            // match maker.
            if (popUpParty)
            {
                NetManager.instance.netMatchMaker.PartyCancel(partyEmail, null);
                popUpParty = false;
                partyEmail = string.Empty;
            }
        }

        private void OnPartyInvite(string name, string value)
        {
            // Ignored while the menu is inactive or another invitation is already pending, so only
            // the first invite gets a prompt.
            if (!isActiveAndEnabled || popUpParty)
            {
                return;
            }

            popUpParty = true;
            partyEmail = value;

            // The friend name shown in the prompt is looked up from the value the notification
            // carried.
            string friendName = PlayerAccount.GetFriendName(value);

            Singleton<GUIManager>.instance.Ask(
                    "Party Invitation",
                    "Would you like to play with " + friendName,
                    "OK",
                    "Cancel",
                    true,
                    PartyAccept,
                    PartyCancel);
        }

        private void OnPartyCancel(string name, string value)
        {
            // Reacts only while a prompt is pending: it clears the flag and disables the GUI
            // manager's error window, so later PartyAccept or PartyCancel callbacks send nothing.
            if (!isActiveAndEnabled || !popUpParty)
            {
                return;
            }

            popUpParty = false;
            Singleton<GUIManager>.instance.errorWindow.enabled = false;
        }

        private void OnPartyAccept(string name, string value)
        {
            if (!isActiveAndEnabled)
            {
                return;
            }

            // Does not depend on popUpParty; it marks the player as in a party and not yet ready,
            // with the notification value as the partner, then opens character selection.
            Singleton<PlayerData>.instance.party = true;
            Singleton<PlayerData>.instance.partyReady = false;
            Singleton<PlayerData>.instance.partyOtherPlayer = value;
            
            EnableScreen(menuSelectCharacter);
        }

        #endregion

        /// <summary>
        /// Serializable pair linking a game state to a menu screen so both can be set in the
        /// inspector.
        /// </summary>
        [System.Serializable]
        public class MainMenuEntry
        {
            public GameStateManager.EGameState state;           // Entry's state.
            public Transform menuScreen;                        // Transform of the screen.
        }
    }
}
