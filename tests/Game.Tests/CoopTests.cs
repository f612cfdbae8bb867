/*
 * Builds a local co-op host with two local players on one connection, a started game, a GUI
 * holding one minigame HUD panel per player, and a switch bound to a co-op minigame, then plays
 * the door and alarm minigames by stepping frames and pressing inputs. CoopGame is the shared
 * builder: callbacks add the minigame component to the tagged holder and build each player's
 * panel, and it hands back the players, panels and switch. Each test has both players use the
 * switch, waits for the minigame to run, moves selections with MinigameDown and cuts with
 * forceUse. It then checks the switch, the score and that both players' actions are enabled again.
 * The setup order matters: the host starts before players are added, the GUI stays inactive while
 * its references are filled in, and the game states are walked from main menu to game start before
 * play.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using dradelin.Engine.Actors;
using dradelin.Engine.Actors.PC;
using dradelin.Game;
using dradelin.Game.Actors.PC;
using dradelin.Game.GUI;
using dradelin.Game.Inputs;
using dradelin.Game.Networking;
using dradelin.Game.Objects;
using dradelin.Game.Utility;
using static Game.Tests.Scenes;

namespace Game.Tests
{
    // The co-op minigames (src/dradelin/Game/Objects/MinigameCoopDoor.cs, CoopAlarm.cs, CoopMinigame.cs) played by
    // both players of a local co-op host, each with his own HUD panel.
    [Collection("Engine")]
    public class CoopTests : EngineTests
    {
        // A co-op minigame's switch that any player may try, as the game's triggers are used.
        public class CoopSwitch : dradelin.Engine.Objects.Trigger
        {
            /// <summary>
            /// Starts the trigger's TriggerOn coroutine with the given user, so the switch is used
            /// as any game trigger would be.
            /// </summary>
            public void Use(GameObject user) { StartCoroutine(TriggerOn(user)); }
        }

        // A local player of the host with his minigame handler; playerId 0 is player 1.
        static PCController LocalPlayer(string name, NetPlayer.PCRole role, short playerId, Action<GameObject> addParts)
        {
            var go = new GameObject(name);
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<PCNetwork>();
            var input = go.AddComponent<InputHandler>();
            // The caller's role-specific components are added before MinigameHandler and
            // PCController, so they are already on the object when the controller is added.
            addParts(go);
            var halo = new GameObject("Halo");
            halo.AddComponent<AlarmHaloAnimation>();
            go.AddComponent<MinigameHandler>().haloGO = halo;
            var ctrl = go.AddComponent<PCController>();
            ctrl.inputHandler = input;
            // The player's own camera is a child tagged MainCamera.
            var cam = Child(go, "Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            // Registered under its role so PlayerData can hand it back; the door test checks
            // GetPlayer1 and GetPlayer2 against these controllers.
            PlayerData.SetPlayerController(role, ctrl);
            // Both players go on connection 0, the host's local connection, and differ only by
            // playerId (0 and 1). The assert fails the test if the server refuses the add.
            Assert.True(NetworkServer.AddPlayerForConnection(NetworkServer.connections[0], go, playerId));
            return ctrl;
        }

        /// <summary>
        /// Makes a named child of the panel carrying bloc type T and gives it a Text child as its
        /// mainLabel; it fills each bloc slot of the action panel prefab.
        /// </summary>
        static T Bloc<T>(GameObject panel, string name) where T : HudPanelBloc
        {
            var bloc = Child(panel, name).AddComponent<T>();
            bloc.mainLabel = Child(bloc.gameObject, "Label").AddComponent<UnityEngine.UI.Text>();
            return bloc;
        }

        static HudMGCoopDoor DoorHud(Transform parent)
        {
            // The door panel has one Text per player's code; the door test compares these texts to
            // see when both codes match.
            var hud = Child(parent.gameObject, "HudMGCoopDoor").AddComponent<HudMGCoopDoor>();
            hud.stealthCodeText = Child(hud.gameObject, "Stealth").AddComponent<UnityEngine.UI.Text>();
            hud.hackerCodeText = Child(hud.gameObject, "Hacker").AddComponent<UnityEngine.UI.Text>();
            return hud;
        }

        // The wire panel: three circles a side (Easy) and a line per wire.
        static HudCoopAlarmV2 AlarmHud(Transform parent)
        {
            var hud = Child(parent.gameObject, "HudCoopAlarmV2").AddComponent<HudCoopAlarmV2>();
            // Three circles a side match the Easy difficulty that CoopGame sets on the switch.
            hud.localPlayerCircles = new RectTransform[3];
            hud.otherPlayerCircles = new RectTransform[3];
            hud.lines = new LineRenderer[6];
            for (int i = 0; i < 3; i++)
            {
                hud.localPlayerCircles[i] = Add<RectTransform>(hud.gameObject, "Local" + i);
                hud.otherPlayerCircles[i] = Add<RectTransform>(hud.gameObject, "Other" + i);
            }
            for (int i = 0; i < 6; i++) hud.lines[i] = Add<LineRenderer>(hud.gameObject, "Line" + i);
            // The cut line arrays are left empty.
            hud.cutLines = new GameObject[0];
            hud.secondCutLines = new GameObject[0];
            // localCut and otherCut are the marks the alarm test reads; localCut is checked after
            // the agent cuts.
            hud.localCut = Child(hud.gameObject, "LocalCut");
            hud.otherCut = Child(hud.gameObject, "OtherCut");
            return hud;
        }

        // A local co-op host with both players, the game's GUI with each player's minigame panel (addHud, under
        // his HUD parent), the minigame holder (addMinigame) and a switch of the given minigame type; the
        // game is then started.
        static (PCController agent, PCController hacker, T agentHud, T hackerHud, CoopSwitch coopSwitch) CoopGame<T>(
            Action<GameObject> addMinigame, Func<Transform, T> addHud, MinigameSelection.MinigameType type)
        {
            var managers = new GameObject("Managers");
            managers.AddComponent<GameStateManager>();
            managers.AddComponent<Layers>();
            managers.AddComponent<InputInterface>();
            managers.AddComponent<dradelin.Engine.DebugManager>();
            var players = managers.AddComponent<PlayerData>();
            // The two local players get different inputs, keyboard for player 1 and the first
            // joystick for player 2.
            players.player1Input = PlayerData.InputType.Keyboard;
            players.player2Input = PlayerData.InputType.Joystick1;
            managers.AddComponent<SpawnManager>();
            managers.AddComponent<ScoreManager>();
            var net = new GameObject("Net").AddComponent<NetworkManager>();
            // No player is spawned when the host starts; LocalPlayer adds both players itself on
            // the host connection.
            net.autoCreatePlayer = false;
            Assert.NotNull(net.StartHost());
            FrameLoop.Step();

            var floor = new GameObject("Floor");
            floor.tag = "Floor";
            floor.AddComponent<dradelin.Engine.Objects.FloorNetGrid>();
            floor.AddComponent<dradelin.Engine.Level.FloorGameZone>();
            var grid = new GameObject("Grid").AddComponent<dradelin.Engine.Objects.NetGrid>();
            // A single grid node named Entry at the origin, carrying a spawn point for the Hacker
            // object type.
            PlayerActorsTests.GridNode("Entry", Vector3.zero, grid, go => go.AddComponent<SpawnPoint>().objectType = "Hacker");

            var holder = new GameObject("Minigames");
            // The minigame holder is tagged Minigame, and addMinigame puts its component on before
            // the holder is spawned.
            holder.tag = "Minigame";
            holder.AddComponent<NetworkIdentity>();
            addMinigame(holder);
            NetworkServer.Spawn(holder);

            // playerId 0 makes the agent player 1; it gets a path, movement and the stealth AI and
            // action.
            PCController agent = LocalPlayer("Stealth", NetPlayer.PCRole.Stealth, 0, go =>
            {
                go.AddComponent<Seeker>();
                go.AddComponent<ActorPath>();
                go.AddComponent<Rigidbody>();
                go.AddComponent<PCMovement>();
                go.AddComponent<PCGamePadSettings>();
                go.AddComponent<PCStealthAI>();
                go.AddComponent<PCStealthAction>().role = NetPlayer.PCRole.Stealth;
            });
            // playerId 1 makes the hacker player 2; it acts in the Cyber dimension and moves on a
            // net path.
            PCController hacker = LocalPlayer("Hacker", NetPlayer.PCRole.Hacker, 1, go =>
            {
                var action = go.AddComponent<PCHackerAction>();
                action.role = NetPlayer.PCRole.Hacker;
                action.dimension = GameTypes.GameSpaceEnum.Cyber;
                go.AddComponent<Seeker>();
                go.AddComponent<dradelin.Game.Actors.ActorNetPath>();
                go.AddComponent<PCHackerAI>();
                go.AddComponent<Rigidbody>();
            });

            var events = new GameObject("EventSystem");
            events.AddComponent<UnityEngine.EventSystems.EventSystem>();
            events.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();
            var guiCamera = new GameObject("GUICamera");
            guiCamera.tag = "GUICamera";
            guiCamera.AddComponent<Camera>();
            var gui = new GameObject("GUI");
            // Components added to an inactive object do not wake in Unity, so GUIManager and HUD
            // only wake once every reference below has been set.
            gui.SetActive(false);
            var manager = gui.AddComponent<GUIManager>();
            manager.splashScreen = Child(gui, "Splash").transform;
            manager.mainMenu = Child(gui, "MainMenu").transform;
            var hudGo = Child(gui, "HUD");
            manager.HUD = hudGo.transform;
            var hud = hudGo.AddComponent<HUD>();
            var prefabs = Child(gui, "Prefabs");
            // Kept inactive, so the panels built under it serve only as templates.
            prefabs.SetActive(false);
            hud.hudNotificationTextPrefab = Panel<HudNotificationText>(prefabs);
            var alert = Panel<HudAlert>(prefabs);
            alert.AddComponent<Animator>();
            hud.hudAlertPrefab = alert;
            hud.hudHelpPrefab = Panel<HudHelpMenu>(prefabs);
            hud.hudCommunicationWheelPrefab = Panel<hudCommunicationWheel>(prefabs);
            hud.hudInteractionWindowPrefab = Panel<HudIngameInteractionMessage>(prefabs);
            GameObject panel = Panel<HudActionPanel>(prefabs);
            var actions = panel.GetComponent<HudActionPanel>();
            actions.blocDeviceName = Bloc<HudPanelBloc>(panel, "DeviceName");
            actions.blocAButton = Bloc<HudPanelActionBloc>(panel, "A");
            actions.blocADownLoad = Bloc<HudPanelActionBloc>(panel, "ADownload");
            actions.blocXButton = Bloc<HudPanelActionBloc>(panel, "X");
            actions.blocBButton = Bloc<HudPanelActionBloc>(panel, "B");
            actions.blocMGInstruction = Bloc<HudPanelBloc>(panel, "Instruction");
            actions.blocText = Bloc<HudPanelBloc>(panel, "Text");
            hud.hudActionPanelPrefab = panel;
            hud.hudSkillsPrefab = Panel<HudSkillBar>(prefabs);
            hud.hudPauseMenuPrefab = Panel<HudPauseMenu>(prefabs);
            hud.hudPopUpMessagePrefab = Panel<HudPopUpMessage>(prefabs);
            hud.HudPlayer1Parent = Child(hudGo, "Player1").AddComponent<RectTransform>();
            hud.HudPlayer2Parent = Child(hudGo, "Player2").AddComponent<RectTransform>();
            hud.UIElementsParent = Child(hudGo, "UIElements").AddComponent<RectTransform>();
            // addHud runs once per parent, so agentHud sits under player 1's parent and hackerHud
            // under player 2's.
            T agentHud = addHud(hud.HudPlayer1Parent);
            T hackerHud = addHud(hud.HudPlayer2Parent);
            // Turning the GUI on here lets GUIManager and HUD wake with every field already set.
            gui.SetActive(true);

            var switchGo = new GameObject("Switch");
            switchGo.AddComponent<NetworkIdentity>();
            switchGo.AddComponent<SphereCollider>().isTrigger = true;
            // The selection fixes the minigame type, Easy difficulty, a 20-second limit and
            // syncing; the switch reaches the minigame through it.
            var selection = switchGo.AddComponent<MinigameSelection>();
            selection.minigameType = type;
            selection.minigameDifficulty = MinigameSelection.MinigameDifficulty.Easy;
            selection.minigameDuration = 20f;
            selection.syncMinigame = true;
            var coopSwitch = switchGo.AddComponent<CoopSwitch>();
            coopSwitch.minigame = selection;
            NetworkServer.Spawn(switchGo);

            FrameLoop.Step();
            // The states are walked in order from main menu to game start, and each change must be
            // accepted.
            foreach (var state in new[] {
                GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
                GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad,
                GameStateManager.EGameState.eGameInitialize, GameStateManager.EGameState.eGameStart })
                Assert.True(GameEvents.TriggerChangeGameState(state));
            // Waits until PlayerData reports local multiplayer and the agent's actions are
            // enabled, so each test starts from a playable game.
            StepUntil(() => PlayerData.IsLocalMultiplayer() && !agent.actions.disabled);
            return (agent, hacker, agentHud, hackerHud, coopSwitch);
        }

        // On each of 20 fresh levels, an Easy co-op door (three codes, the answer drawn among them): the
        // agent (player 1) opens it and waits; the hacker (player 2) joins. Each turns his wheel of codes
        // (which never starts on the answer) until both show the one code they share: both HUDs show it,
        // the door's switch turns on, the co-op score is counted, and both players have their controls back.
        [Fact]
        public void CoopDoorOpensWhenBothPlayersDialTheSameCode()
        {
            // The answer and the starting codes are drawn again on each level, so twenty levels
            // cover many draws.
            for (int level = 0; level < 20; level++)
            {
                // Between levels the previous scene is torn down and the network server reset;
                // dontListen keeps the next host from opening a listening port.
                if (level > 0) { Dispose(); NetworkServer.Reset(); NetworkServer.dontListen = true; }
                OpenEasyCoopDoor();
            }
        }

        void OpenEasyCoopDoor()
        {
            // Caught in the callback's closure, since CoopGame builds the holder itself.
            MinigameCoopDoor door = null;
            var (agent, hacker, agentHud, hackerHud, doorSwitch) = CoopGame(holder =>
            {
                door = holder.AddComponent<MinigameCoopDoor>();
                // Three codes, so the shared index sameIndex falls in 0 to 2.
                door.easyPanelNumber = 3;
            }, DoorHud, MinigameSelection.MinigameType.CoopDoor);
            Assert.Same(agent, PlayerData.GetPlayer1());
            Assert.Same(hacker, PlayerData.GetPlayer2());

            // The agent uses the switch first; three frames later its actions are disabled while
            // it waits for the hacker.
            doorSwitch.Use(agent.gameObject);
            for (int i = 0; i < 3; i++) FrameLoop.Step();
            Assert.True(agent.actions.disabled);
            doorSwitch.Use(hacker.gameObject);
            // One more frame after the start flag before the codes and HUD texts are read.
            StepUntil(() => door.m_minigameStarted);
            FrameLoop.Step();

            int answer = door.sameIndex;
            Assert.InRange(answer, 0, 2);
            // Neither wheel starts on the answer, so the two code texts differ at first.
            Assert.NotEqual(answer, door.GetCoopDoorInteraction(0).value);
            Assert.NotEqual(answer, door.GetCoopDoorInteraction(1).value);
            Assert.NotEqual(agentHud.stealthCodeText.text, agentHud.hackerCodeText.text);
            // With three codes, at most three presses are tried per wheel. This keeps the loop
            // finite, and the asserts below fail if a wheel never reached the answer.
            for (int i = 0; i < 3 && door.GetCoopDoorInteraction(0).value != answer; i++) Press(agent.inputHandler.MinigameDown);
            for (int i = 0; i < 3 && door.GetCoopDoorInteraction(1).value != answer; i++) Press(hacker.inputHandler.MinigameDown);
            // The agent's panel shows the same code in both fields, and the hacker's panel shows
            // that code too.
            Assert.Equal(agentHud.stealthCodeText.text, agentHud.hackerCodeText.text);
            Assert.Equal(agentHud.stealthCodeText.text, hackerHud.hackerCodeText.text);
            StepUntil(() => doorSwitch.IsTriggeredOn());

            Assert.True(doorSwitch.IsTriggeredOn());
            // The co-op score is checked as the sum of both players' scores rising above zero.
            Assert.True(ScoreManager.instance.StealthScore + ScoreManager.instance.HackerScore > 0);
            Assert.False(agent.actions.disabled);
            Assert.False(hacker.actions.disabled);
        }

        // The agent (player 1) and the hacker (player 2) both open the alarm box: the wire minigame
        // starts on both HUD panels. Each moves to his own right wire and cuts it; once both have cut,
        // the alarm stops, the box's switch turns on and both players have their controls back.
        [Fact]
        public void AlarmStopsWhenBothPlayersCutTheirRightWire()
        {
            CoopAlarm alarm = null;
            var (agent, hacker, agentHud, hackerHud, alarmSwitch) = CoopGame(holder =>
            {
                alarm = holder.AddComponent<CoopAlarm>();
                // The holder's CoopAlarm is set to the alarm type, matching the switch's
                // selection.
                alarm.minigameType = CoopMinigame.MinigameType.CoopAlarm;
            }, AlarmHud, MinigameSelection.MinigameType.CoopAlarm);

            // Both players use the switch in the same frame, unlike the door test, where the agent
            // waits first.
            alarmSwitch.Use(agent.gameObject);
            alarmSwitch.Use(hacker.gameObject);
            // Interaction 0 belongs to the agent and 1 to the hacker; the HUD asserts below
            // confirm this mapping.
            var agentWires = (CoopAlarm.CoopAlarmInteraction)alarm.GetCoopGameInteraction(0);
            var hackerWires = (CoopAlarm.CoopAlarmInteraction)alarm.GetCoopGameInteraction(1);
            StepUntil(() => alarm.minigameRunning && agentWires.ready && hackerWires.ready);
            Assert.True(alarm.minigameRunning);
            Assert.Same(agentHud, agentWires.hud);
            Assert.Same(hackerHud, hackerWires.hud);
            // Three wires per player at Easy, matching the three circles a side in AlarmHud.
            Assert.Equal(3, agentWires.lineNumber);

            while (agentWires.selection != agentWires.valueToFind) Press(agent.inputHandler.MinigameDown);
            while (hackerWires.selection != hackerWires.valueToFind) Press(hacker.inputHandler.MinigameDown);
            // The agent cuts first: the minigame keeps running and only the agent's own cut mark
            // shows until the hacker cuts too.
            Press(agent.inputHandler.forceUse);
            Assert.True(alarm.minigameRunning);
            Assert.True(agentHud.localCut.activeSelf);
            Press(hacker.inputHandler.forceUse);
            StepUntil(() => alarmSwitch.IsTriggeredOn());

            // Ended as a success: no longer running, the switch is on and both players are free
            // again.
            Assert.False(alarm.minigameRunning);
            Assert.True(alarm.minigameSuccess);
            Assert.True(alarmSwitch.IsTriggeredOn());
            Assert.False(agent.actions.disabled);
            Assert.False(hacker.actions.disabled);
        }

        // The agent and the hacker both open the alarm box and let its time run out without cutting: the
        // minigame ends as failed, the switch stays off and both players have their controls back.
        [Fact]
        public void AlarmEndsWhenItsTimeRunsOut()
        {
            CoopAlarm alarm = null;
            var (agent, hacker, agentHud, hackerHud, alarmSwitch) = CoopGame(holder =>
            {
                alarm = holder.AddComponent<CoopAlarm>();
                alarm.minigameType = CoopMinigame.MinigameType.CoopAlarm;
            }, AlarmHud, MinigameSelection.MinigameType.CoopAlarm);
            // The limit drops from 20 to 2 seconds before either player uses the switch, so the
            // test only steps through two seconds of play.
            alarmSwitch.minigame.minigameDuration = 2f;

            alarmSwitch.Use(agent.gameObject);
            alarmSwitch.Use(hacker.gameObject);
            var agentWires = (CoopAlarm.CoopAlarmInteraction)alarm.GetCoopGameInteraction(0);
            var hackerWires = (CoopAlarm.CoopAlarmInteraction)alarm.GetCoopGameInteraction(1);
            StepUntil(() => alarm.minigameRunning && agentWires.ready && hackerWires.ready);
            // While the minigame runs, the agent's actions stay disabled.
            Assert.True(agent.actions.disabled);
            // Both players getting their actions back marks the end of the minigame after the time
            // ran out.
            StepUntil(() => !agent.actions.disabled && !hacker.actions.disabled);

            // Ended without success: no longer running, and the switch stays off.
            Assert.False(alarm.minigameRunning);
            Assert.False(alarmSwitch.IsTriggeredOn());
            Assert.False(agent.actions.disabled);
            Assert.False(hacker.actions.disabled);
        }
    }
}
