/*
 * Static hub for menu, lobby and online UI events, so senders and listeners only share this class.
 * Listeners subscribe to the static events, and any code calls the matching Trigger method. The
 * event is raised only when at least one handler is attached, so triggering with no listeners does
 * nothing. Handlers run synchronously in the caller's frame, in subscription order. Because the
 * events are static, they keep their subscribers referenced until those remove themselves.
 */
using UnityEngine;
using dradelin.Game.Networking;

namespace dradelin.Game.GUI
{
    public static class GUIEvents
    {
        #region Delegates
        public delegate void GUIEvent();
        public delegate void GUISwitchEvent();
        public delegate void GUITextEvent(string text);

        /// <summary>
        /// Carries the chosen role, typed by the enum nested in NetPlayer.
        /// </summary>
        public delegate void GUIIndexedEvent(NetPlayer.PCRole role);
        public delegate void GUILobbyCharacterSelection( bool isLobbyHost );
        public delegate void GUIMissionSelectionEvent(int missionIndex);
        public delegate void GUIChatAnswerEvent(int answerID, bool isPlayer1, string otherPlayerName);
        public delegate void GUILobbyEvent();
        /// <summary>
        /// Shared by the lobby mission selection, mission ping and chat answer events: an index
        /// plus whether the sender is the lobby host.
        /// </summary>
        public delegate void GUILobbyEventID(int id, bool isHost);
        public delegate void GUILobbySkillSelection(int skillID, int slot, bool isLobbyHost);
        /// <summary>
        /// Carries whether leaving online play was caused by an error.
        /// </summary>
        public delegate void GUIExitEvent(bool error);
        #endregion

        #region Events
        public static event GUIEvent MainMenu;
        public static event GUIEvent EnterOnline;
        public static event GUIEvent CreateGame;
        public static event GUIEvent JoinGame;
        public static event GUIEvent LobbyPlayerReady;
        public static event GUIEvent BothLobbyPlayerReady;
        public static event GUIEvent EnterLobby;
        public static event GUIEvent ExitLobby;
        public static event GUIEvent PlayGame;
        public static event GUIIndexedEvent ChangeRole;
        /// <summary>
        /// Raised for a mission choice by index alone, unlike LobbySelectMission, which also
        /// carries the host flag.
        /// </summary>
        public static event GUIMissionSelectionEvent ChangeSelectMission;
        public static event GUIChatAnswerEvent ChatAnswer;
        public static event GUILobbyEvent LobbyPlayerJoin;
        public static event GUILobbyEvent LobbyPlayerLeave;
        public static event GUILobbyEventID LobbySelectMission;
        public static event GUILobbyEventID LobbyPingMission;
        public static event GUILobbyEventID LobbyChatAnswer;
        public static event GUILobbySkillSelection OnLobbySkillSelection;
        public static event GUILobbyCharacterSelection OnCharacterSkinReady;
        public static event GUIExitEvent ExitOnline;

        /// <summary>
        /// Raised by TriggerDebugMode only after the engine's debug state has already been changed.
        /// </summary>
        public static event GUIEvent DebugMode;

        #endregion
        #region Triggers
        /// <summary>
        /// Each trigger checks for null first because raising an event with no subscribers would
        /// throw a NullReferenceException; the same pattern repeats in every method below.
        /// </summary>
        public static void TriggerMainMenu()
        {
            if (MainMenu != null)
                MainMenu();
        }

        public static void TriggerEnterOnline()
        {
            if (EnterOnline != null)
                EnterOnline();
        }

        /// <summary>
        /// The error flag is passed unchanged to every ExitOnline handler.
        /// </summary>
        public static void TriggerExitOnline(bool error)
        {
           
            if (ExitOnline != null)
                ExitOnline( error );
        }

        public static void TriggerCreateGame()
        {
            if (CreateGame != null)
                CreateGame();
        }

        public static void TriggerJoinGame()
        {
            if (JoinGame != null)
                JoinGame();
        }

        public static void TriggerLobbyPlayerReady()
        {
            if (LobbyPlayerReady != null)
                LobbyPlayerReady();
        }

        public static void TriggerBothLobbyPlayerReady()
        {
            if (BothLobbyPlayerReady != null)
                BothLobbyPlayerReady();
        }

        public static void TriggerPlayGame()
        {
            if (PlayGame != null)
                PlayGame();
        }

        public static void TriggerEnterLobby()
        {
            if (EnterLobby != null)
                EnterLobby();
        }

        public static void TriggerExitLobby()
        {
            if (ExitLobby != null)
                ExitLobby();
        }

        public static void TriggerChangeRole(NetPlayer.PCRole role)
        {
            if (ChangeRole != null)
                ChangeRole(role);
        }

        public static void TriggerChangeSelectMission(int missionIndex)
        {
        
            // Logs on every call, before the subscriber check, so the message appears even when
            // nobody listens.
            Debug.Log("GUI EVENT TriggerSelectMission ");
            if (ChangeSelectMission != null)
                ChangeSelectMission(missionIndex);
        }

        /// <summary>
        /// Forwards the answer ID, whether the sender is player 1, and the other player's name, in
        /// that order.
        /// </summary>
        public static void TriggerChatAnswer(int answerID, bool isPlayer1, string otherPlayerName)
        {
            if (ChatAnswer != null)
                ChatAnswer(answerID, isPlayer1, otherPlayerName);
        }

        public static void TriggerLobbyPlayerJoin()
        {
            if (LobbyPlayerJoin != null)
                LobbyPlayerJoin();
        }

        public static void TriggerLobbyPlayerLeave()
        {
            if (LobbyPlayerLeave != null)
                LobbyPlayerLeave();
        }

        public static void TriggerLobbySelectMission(int id, bool isHost)
        {
            if (LobbySelectMission != null)
                LobbySelectMission(id, isHost);
        }

        public static void TriggerOnLobbySkillSelection(int skillID, int slot, bool isLobbyHost)
        {
            if (OnLobbySkillSelection != null)
                OnLobbySkillSelection(skillID, slot, isLobbyHost);
        }

        public static void TriggerOnCharacterSkinReady(bool isLobbyHost)
        {
            if (OnCharacterSkinReady != null)
                OnCharacterSkinReady(isLobbyHost);
        }

        public static void TriggerLobbyPingMission(int id, bool isHost)
        {
            if (LobbyPingMission != null)
                LobbyPingMission(id, isHost);
        }

        public static void TriggerLobbyChatAnswer(int id, bool isHost)
        {
            if (LobbyChatAnswer != null)
                LobbyChatAnswer(id, isHost);
        }

       

        /// <summary>
        /// Switches the engine to its debug state on every call, whether or not DebugMode has
        /// subscribers, and before any of them run.
        /// </summary>
        public static void TriggerDebugMode()
        {
            dradelin.Engine.DebugEvents.TriggerChangeDebugState(dradelin.Engine.DebugManager.EDebugState.eDebug);
            if (DebugMode != null)
                DebugMode();
        }

        #endregion
    }
}
