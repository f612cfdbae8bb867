/*
 * Declares a static event hub, with delegate types, static events and Trigger methods, so that
 * game systems can signal each other without holding direct references. Each Trigger method raises
 * its event only when at least one handler is subscribed, so callers never need to check for
 * listeners. State events come in three layers per in-game state (pre, main and post).
 * GameStateManager raises them after it accepts a transition requested through
 * TriggerChangeGameState. Because the events are static, handlers stay registered after their
 * owners are destroyed, so subscribers must unsubscribe themselves.
 */
using UnityEngine;
using dradelin.Game.Networking;
using dradelin.Core;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Actors;

namespace dradelin.Game
{
    public static class GameEvents
    {
        public delegate void LobbyEvent();

        /// <summary>
        /// The bool result reports whether a requested transition was accepted; GameStateManager's
        /// handler returns false when the move from its current state is not allowed.
        /// </summary>
        public delegate bool GameStateChangeEvent(GameStateManager.EGameState newState);

        public delegate void GameEvent();
        public delegate void GameStateEvent();

        public delegate void GamePlayerEvent(PCController player);

        public delegate void GamePlayerAndActorEvent(PCController player, ActorController actor);

        /// <summary>
        /// Carries the mission outcome exactly as passed to TriggerMissionEnded.
        /// </summary>
        public delegate void GameEventEnded(bool win);

        public delegate void GamePositionEvent(Vector3 position);

        public delegate void GameObjectEvent(GameObject go);

        public delegate void GameDisconnectedEvent(bool error);

        public delegate void SelectMissionEvent(int missionIndex, bool isServ);

        public delegate void ReadyToStartEvent(bool ready, bool playerIsServer);

        /// <summary>
        /// The seed parameter exists, but the only trigger in this class, TriggerLobbyPlayerReady,
        /// always passes 0.
        /// </summary>
        public delegate void StartMenuMissionEvent(int seed);

        /// <summary>
        /// Role values come from NetPlayer.PCRole and are forwarded unchanged by TriggerChangeRole.
        /// </summary>
        public delegate void ChangeRoleEvent(NetPlayer.PCRole role);
        public delegate void SwitchRoleEvent(bool b);

        public delegate void AlertEvent(bool activated);

        public delegate void SwitchEvent();

        /// <summary>
        /// Handlers receive both the pause flag and the controller passed to TriggerGamePaused,
        /// which may be null if the caller passes null.
        /// </summary>
        public delegate void PauseEvent(bool paused, PCController pcCtrl);

        /// <summary>
        /// Shared by PopUpAnswer, PopUpAskRetry and PopUpAnswerRetry; popUpType is a plain int that
        /// this class passes through without checking.
        /// </summary>
        public delegate void PopUpEvent(int popUpType, bool validate, PCController pcCtrl);

        /// <summary>
        /// Used by the dialog, tutorial and story events; the index is forwarded unchanged.
        /// </summary>
        public delegate void EndDialogEvent(int index);

        /// <summary>
        /// Raised only from TriggerGameStateEvent when the current state is eLobbyStart; lobby
        /// states have no pre or post events.
        /// </summary>
        public static event LobbyEvent LobbyStarted;

        public static event LobbyEvent LobbyEnded;
        
        /// <summary>
        /// GameStateManager subscribes in Awake. When several handlers are attached, a multicast
        /// delegate returns only the last handler's bool, so an extra subscriber would hide the
        /// manager's answer.
        /// </summary>
        public static event GameStateChangeEvent GameStateChange;

        public static event ChangeRoleEvent ChangeRole;

        public static event SwitchRoleEvent AskSwitchRole;
        public static event SwitchRoleEvent AnswerSwitchRole;

        /// <summary>
        /// Both flags are forwarded as given by TriggerPlayerReadyToStart; nothing here checks that
        /// the caller really is the server.
        /// </summary>
        public static event ReadyToStartEvent PlayerReadyToStart;

        public static event GameEvent PlayerReadyToPlay;

        /// <summary>
        /// Raised by TriggerLobbyPlayerReady with a fixed seed of 0.
        /// </summary>
        public static event StartMenuMissionEvent LobbyPlayerReady;

        /// <summary>
        /// Select a mission via GUI (bool true = launch it from the server only, bool false = just highlight it don't load the level)
        /// index = -1, means nothing selected (or back to the main menu)
        /// </summary>
        public static event SelectMissionEvent SelectMission;

        /// <summary>
        /// This event is used to select the mission that will be launch. 
        /// --> This event will just highlight the mission selected, the level will be not loaded until the game start event was trigger
        /// </summary>
        public static event SelectMissionEvent PingMission;

        /// <summary>
        /// This event will visually create the pings (2D and 3D) in the game - Like the interactionMessage
        /// Used in Lobby and Client side synchro
        /// </summary>
        public static event SelectMissionEvent InteractionMessage;

        /// <summary>
        /// Main state events, one per EGameState value. TriggerGameStateEvent raises each one after
        /// GameStateManager has already stored the new state.
        /// </summary>
        public static event GameStateEvent SplashScreen;
        public static event GameStateEvent MainMenu;
        public static event GameStateEvent GameLoading;
        public static event GameStateEvent GameInitializing;
        public static event GameStateEvent GameStarted;
        public static event GameStateEvent GameEnded;
        public static event GameStateEvent GameTerminating;
        public static event GameStateEvent GameUnloading;
        public static event GameStateEvent Exiting;

        /// <summary>
        /// Pre and post pairs exist only for the six in-game states, from load through unload.
        /// Splash, menu, lobby and exit states have none.
        /// </summary>
        public static event GameStateEvent GamePreLoad;
        public static event GameStateEvent GamePostLoad;

        public static event GameStateEvent GamePreInit;
        public static event GameStateEvent GamePostInit;

        public static event GameStateEvent GamePreStart;
        public static event GameStateEvent GamePostStart;

        public static event GameStateEvent GamePreEnd;
        public static event GameStateEvent GamePostEnd;

        public static event GameStateEvent GamePreTerm;
        public static event GameStateEvent GamePostTerm;

        public static event GameStateEvent GamePreUnload;
        public static event GameStateEvent GamePostUnload;

        /// <summary>
        /// Uses the GameStateEvent signature, but the state machine never raises it; only
        /// TriggerEndMissionDialog does.
        /// </summary>
        public static event GameStateEvent EndMissionDialog;
        public static event GameEvent LevelIsLoaded;
        public static event GameEvent LevelIsInit;
        /// <summary>
        /// The error flag lets handlers tell a failed connection from a normal disconnect, as
        /// reported by the caller of TriggerGameDisconnected.
        /// </summary>
        public static event GameDisconnectedEvent GameDisconnected;
        public static event GameEvent PlayerReady;
        public static event GameEvent PausePlayerCtrl;
        public static event GameEvent ResumePlayerCtrl;
        public static event GamePlayerEvent PlayerInSight;
        public static event GamePlayerEvent PlayerInJail;
        public static event GamePlayerEvent PlayerEscaped;

        /// <summary>
        /// Carries both the player and the actor involved; the same signature is used for escort
        /// and flee.
        /// </summary>
        public static event GamePlayerAndActorEvent PlayerCaught;
        public static event GamePlayerAndActorEvent PlayerEscorted;
        public static event GamePlayerAndActorEvent PlayerFlee;

        public static event GameEventEnded MissionEnded;
        /// <summary>
        /// Only a world position is passed, not the object that spawned or interacted.
        /// </summary>
        public static event GamePositionEvent PlayerSpawn;
        public static event GamePositionEvent UseInteract;

        public static event GameObjectEvent OverObject;
        public static event GameObjectEvent ObjectSelected;

        /// <summary>
        /// A single event carries both directions; the bool says whether the alert is switching on
        /// or off.
        /// </summary>
        public static event AlertEvent AlertTriggerEvent;

        public static event GameEvent AlarmStressEvent;

        /// <summary>
        /// These take no arguments; handlers must track which input device is active themselves,
        /// since these events carry no state.
        /// </summary>
        public static event SwitchEvent SwitchToJoystick;
        public static event SwitchEvent SwitchToKeyboard;

        public static event SwitchEvent LanguageSwitch;

        public static event PauseEvent GamePaused;

        public static event PopUpEvent PopUpAnswer;
        public static event PopUpEvent PopUpAskRetry;
        public static event PopUpEvent PopUpAnswerRetry;

        public static event EndDialogEvent DialogNextStepEvent;
        public static event EndDialogEvent TutoDialogEvent;
        public static event EndDialogEvent TutoDialogEventEnd;

        public static event EndDialogEvent StoryDialogEvent;
        public static event EndDialogEvent StoryDialogEndEvent;

        /// <summary>
        /// Asks subscribers to move the game to newState and returns their verdict.
        /// GameStateManager does the validation and raises the follow-up events.
        /// </summary>
        public static bool TriggerChangeGameState(GameStateManager.EGameState newState)
        {
            // Raising an event with no subscribers would throw a NullReferenceException, so every
            // Trigger method checks for null first.
            if (GameStateChange != null)
                return GameStateChange(newState);

            // With no subscriber the request reports success even though no state changes, e.g.
            // when no GameStateManager exists yet.
            return true;
        }

        public static void TriggerChangeRole(NetPlayer.PCRole newRole)
        {
            if (ChangeRole != null)
                ChangeRole(newRole);
        }

        public static void TriggerAskSwitchRole(bool b)
        {
            if (AskSwitchRole != null)
                AskSwitchRole(b);
        }

        public static void TriggerAnswerSwitchRole(bool b)
        {
            if (AnswerSwitchRole != null)
                AnswerSwitchRole(b);
        }

        public static void TriggerPlayerReadyToStart(bool ready, bool playerIsServer)
        {
            if (PlayerReadyToStart != null)
                PlayerReadyToStart(ready, playerIsServer);
        }

        public static void TriggerPlayerReadyToPlay()
        {
            if (PlayerReadyToPlay != null)
                PlayerReadyToPlay();
        }

        public static void TriggerEndMissionDialog()
        {
            if (EndMissionDialog != null)
                EndMissionDialog();
        }

        public static void TriggerLevelIsLoaded()
        {
            if (LevelIsLoaded != null)
                LevelIsLoaded();
        }

        public static void TriggerLevelIsInit()
        {
            if (LevelIsInit != null)
                LevelIsInit();
        }

        /// <summary>
        /// Always passes a seed of 0 to LobbyPlayerReady handlers.
        /// </summary>
        public static void TriggerLobbyPlayerReady()
        {
            if (LobbyPlayerReady != null)
                LobbyPlayerReady(0);
        }

        /// <summary>
        /// Follows the SelectMission convention above: index -1 means nothing selected, and serv
        /// chooses between launching and highlighting.
        /// </summary>
        public static void TriggerSelectMission(int missionIndex, bool serv)
        {
            if (SelectMission != null)
                SelectMission(missionIndex, serv);
        }

        /// <summary>
        /// Always sends index 0 with isServ false, whatever mission is highlighted.
        /// </summary>
        public static void TriggerPingMission()
        {
            if (PingMission != null)
                PingMission(0, false);
        }

        public static void TriggerInteractionMessage(int id, bool isServ)
        {
            if (InteractionMessage != null)
                InteractionMessage(id, isServ);
        }

        /// <summary>
        /// Raises the pre event for the state being entered. GameStateManager calls this after
        /// assigning the new state, so handlers already see that state as current.
        /// </summary>
        public static void TriggerPreGameStateEvent(GameStateManager.EGameState state)
        {
            switch (state)
            {
                // These states are listed explicitly and have no pre event; eSplashScreen also
                // gets none, because it falls to the default branch.
                case GameStateManager.EGameState.eMainMenu:
                case GameStateManager.EGameState.eLobbyStart:
                case GameStateManager.EGameState.eLobbyEnd:
                case GameStateManager.EGameState.eExiting:
                    break;

                case GameStateManager.EGameState.eGameLoad:
                    if (GamePreLoad != null) GamePreLoad();
                    break;
                case GameStateManager.EGameState.eGameInitialize:
                    if (GamePreInit != null) GamePreInit();
                    break;
                case GameStateManager.EGameState.eGameStart:
                    if (GamePreStart != null) GamePreStart();
                    break;
                case GameStateManager.EGameState.eGameEnd:
                    if (GamePreEnd != null) GamePreEnd();
                    break;
                case GameStateManager.EGameState.eGameTerminate:
                    if (GamePreTerm != null) GamePreTerm();
                    break;
                case GameStateManager.EGameState.eGameUnload:
                    if (GamePreUnload != null) GamePreUnload();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Raises the post event for the state being left. GameStateManager calls this before it
        /// changes state, so handlers still see the old state as current.
        /// </summary>
        public static void TriggerPostGameStateEvent(GameStateManager.EGameState state)
        {
            switch (state)
            {
                // As with the pre events, menu, lobby, exit and splash states produce nothing
                // here.
                case GameStateManager.EGameState.eMainMenu:
                case GameStateManager.EGameState.eLobbyStart:
                case GameStateManager.EGameState.eLobbyEnd:
                case GameStateManager.EGameState.eExiting:
                    break;

                case GameStateManager.EGameState.eGameLoad:
                    if (GamePostLoad != null) GamePostLoad();
                    break;
                case GameStateManager.EGameState.eGameInitialize:
                    if (GamePostInit != null) GamePostInit();
                    break;
                case GameStateManager.EGameState.eGameStart:
                    if (GamePostStart != null) GamePostStart();
                    break;
                case GameStateManager.EGameState.eGameEnd:
                    if (GamePostEnd != null) GamePostEnd();
                    break;
                case GameStateManager.EGameState.eGameTerminate:
                    if (GamePostTerm != null) GamePostTerm();
                    break;
                case GameStateManager.EGameState.eGameUnload:
                    if (GamePostUnload != null) GamePostUnload();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Takes no argument and reads the state from GameStateManager.instance, so that instance
        /// must exist and must already hold the new state. GameStateChange calls this last for that
        /// reason.
        /// </summary>
        public static void TriggerGameStateEvent()
        {
            switch (GameStateManager.instance.state)
            {
                // Every EGameState value has a case here, unlike the pre and post switches, so
                // each accepted transition raises exactly one main event.
                case GameStateManager.EGameState.eSplashScreen:
                    if (SplashScreen != null) SplashScreen();
                    break;
                case GameStateManager.EGameState.eMainMenu:
                    if (MainMenu != null) MainMenu();
                    break;
                case GameStateManager.EGameState.eLobbyStart:
                    // The lobby events are raised only here and are never paired with pre or post
                    // events.
                    if (LobbyStarted != null) LobbyStarted();
                    break;
                case GameStateManager.EGameState.eLobbyEnd:
                    if (LobbyEnded != null) LobbyEnded();
                    break;
                case GameStateManager.EGameState.eGameLoad:
                    if (GameLoading != null) GameLoading();
                    break;
                case GameStateManager.EGameState.eGameInitialize:
                    if (GameInitializing != null) GameInitializing();
                    break;
                case GameStateManager.EGameState.eGameStart:
                    if (GameStarted != null) GameStarted();
                    break;
                case GameStateManager.EGameState.eGameEnd:
                    if (GameEnded != null) GameEnded();
                    break;
                case GameStateManager.EGameState.eGameTerminate:
                    if (GameTerminating != null) GameTerminating();
                    break;
                case GameStateManager.EGameState.eGameUnload:
                    if (GameUnloading != null) GameUnloading();
                    break;
                case GameStateManager.EGameState.eExiting:
                    if (Exiting != null) Exiting();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Forwards the error flag unchanged.
        /// </summary>
        public static void TriggerGameDisconnected(bool error)
        {
            if (GameDisconnected != null)
                GameDisconnected(error);
        }

        public static void TriggerPlayerReady()
        {
            if (PlayerReady != null)
                PlayerReady();
        }

        public static void TriggerPausePlayerCtrl()
        {
            if (PausePlayerCtrl != null)
                PausePlayerCtrl();
        }

        public static void TriggerResumePlayerCtrl()
        {
            if (ResumePlayerCtrl != null)
                ResumePlayerCtrl();
        }

        /// <summary>
        /// The controller is passed through without a null check.
        /// </summary>
        public static void TriggerPlayerInSight(PCController playerController)
        {
            if (PlayerInSight != null)
                PlayerInSight(playerController);
        }

        /// <summary>
        /// Player and actor are forwarded as given; neither argument is validated here.
        /// </summary>
        public static void TriggerPlayerCaught(PCController playerController, ActorController actorCtrl)
        {
            if (PlayerCaught != null)
                PlayerCaught(playerController, actorCtrl);
        }

        public static void TriggerPlayerEscorted(PCController playerController, ActorController actorCtrl)
        {
            if (PlayerEscorted != null)
                PlayerEscorted(playerController, actorCtrl);
        }

        public static void TriggerPlayerFlee(PCController playerController, ActorController actorCtrl)
        {
            if (PlayerFlee != null)
                PlayerFlee(playerController, actorCtrl);
        }

        public static void TriggerPlayerInJail(PCController playerController)
        {
            if (PlayerInJail != null)
                PlayerInJail(playerController);
        }

        public static void TriggerPlayerEscaped(PCController playerController)
        {
            if (PlayerEscaped != null)
                PlayerEscaped(playerController);
        }

        /// <summary>
        /// The outcome flag is forwarded as is; this class keeps no record of mission results.
        /// </summary>
        public static void TriggerMissionEnded(bool win)
        {
            if (MissionEnded != null)
                MissionEnded(win);
        }

        /// <summary>
        /// The position is a copy, because Vector3 is a struct, so handlers cannot change the
        /// caller's value.
        /// </summary>
        public static void TriggerPlayerSpawn(Vector3 position)
        {
            if (PlayerSpawn != null)
                PlayerSpawn(position);
        }

        public static void TriggerUseInteract(Vector3 position)
        {
            if (UseInteract != null)
                UseInteract(position);
        }

        public static void TriggerOverObject(GameObject go)
        {
            if (OverObject != null)
                OverObject(go);
        }

        public static void TriggerObjectSelected(GameObject go)
        {
            if (ObjectSelected != null)
                ObjectSelected(go);
        }

        /// <summary>
        /// One event serves both switching the alert on and switching it off.
        /// </summary>
        public static void TriggerAlertTriggerEvent(bool activated)
        {
            if(AlertTriggerEvent != null)
            {
                AlertTriggerEvent(activated);
            }
        }

        public static void TriggerAlarmStressEvent()
        {
            if(AlarmStressEvent != null)
                AlarmStressEvent();
        }

        public static void TriggerSwitchToJoystick()
        {
            if(SwitchToJoystick != null)
                SwitchToJoystick();
        }

        public static void TriggerSwitchToKeyboard()
        {
            if(SwitchToKeyboard != null)
                SwitchToKeyboard();
        }

        public static void TriggerLanguageSwitch()
        {
            if(LanguageSwitch != null)
            {
                LanguageSwitch();
            }
        }

        /// <summary>
        /// Forwards both arguments; there is no separate resume event for this pause path.
        /// </summary>
        public static void TriggerGamePaused(bool paused, PCController pcCtrl)
        {
            if (GamePaused != null)
                GamePaused(paused, pcCtrl);
        }

        /// <summary>
        /// The three pop-up triggers share one signature but raise separate events, so a handler
        /// receives only the kind of answer it subscribed to.
        /// </summary>
        public static void TriggerPopUpAnswer(int popUpType, bool validate, PCController pcCtrl)
        {
            if(PopUpAnswer != null)
            {
                PopUpAnswer(popUpType, validate, pcCtrl);
            }
        }

        public static void TriggerPopUpAskRetry(int popUpType, bool validate, PCController pcCtrl)
        {
            if (PopUpAskRetry != null)
            {
                PopUpAskRetry(popUpType, validate, pcCtrl);
            }
        }

        public static void TriggerPopUpAnswerRetry(int popUpType, bool validate, PCController pcCtrl)
        {
            if (PopUpAnswerRetry != null)
            {
                PopUpAnswerRetry(popUpType, validate, pcCtrl);
            }
        }

        /// <summary>
        /// The id is forwarded as given; nothing here checks it against a range.
        /// </summary>
        public static void TriggerDialogNextStepEvent(int id)
        {
            if(DialogNextStepEvent != null)
                DialogNextStepEvent(id);
        }

        /// <summary>
        /// Tutorial dialogs have separate step and end events, raised through
        /// TriggerTutoDialogEvent and TriggerTutoDialogEventEnd.
        /// </summary>
        public static void TriggerTutoDialogEvent(int id)
        {
            if(TutoDialogEvent != null)
                TutoDialogEvent(id);
        }

        public static void TriggerTutoDialogEventEnd(int id)
        {
            if (TutoDialogEventEnd != null)
                TutoDialogEventEnd(id);
        }

        /// <summary>
        /// Story dialogs follow the same split into a step event and an end event.
        /// </summary>
        public static void TriggerStoryDialogEvent(int id)
        {
            if (StoryDialogEvent != null)
                StoryDialogEvent(id);
        }

        public static void TriggerStoryDialogEndEvent(int id)
        {
            if (StoryDialogEndEvent != null)
                StoryDialogEndEvent(id);
        }
    }
}
