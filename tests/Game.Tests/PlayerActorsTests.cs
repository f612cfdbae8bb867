using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using dradelin.Engine.Actors;
using dradelin.Engine.Actors.NPC;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Actors.Sense;
using dradelin.Game;
using dradelin.Game.Actors.PC;
using dradelin.Game.Inputs;
using dradelin.Game.Networking;
using dradelin.Game.Utility;
using static Game.Tests.Scenes;

namespace Game.Tests
{
    // The players' characters (src/dradelin/Engine/Actors/PC, Game/Actors/PC) as the local player of a
    // host: the stealth agent's moves, noise and capture, the hacker's moves and actions on the net
    // grid, and what their minigames and skills do. Engine state is static, so these run one at a time.
    [Collection("Engine")]
    public class PlayerActorsTests : EngineTests
    {
        internal static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.parent = parent.transform;
            return go;
        }

        // The scene managers the players look up, and a host without a socket.
        internal static GameObject Managers()
        {
            var managers = new GameObject("Managers");
            managers.AddComponent<GameStateManager>();
            managers.AddComponent<Layers>();
            managers.AddComponent<InputInterface>();
            managers.AddComponent<dradelin.Engine.DebugManager>();
            managers.AddComponent<PlayerData>();
            var net = new GameObject("Net").AddComponent<NetworkManager>();
            net.autoCreatePlayer = false;
            Assert.NotNull(net.StartHost());
            FrameLoop.Step(); // the host's own client connects and is ready
            return managers;
        }

        // The objects have lived a frame (as in the lobby) before the states change.
        internal static void GameStates(params GameStateManager.EGameState[] states)
        {
            FrameLoop.Step();
            foreach (var state in states)
                Assert.True(GameEvents.TriggerChangeGameState(state));
        }

        static readonly GameStateManager.EGameState[] ToGameStart = {
            GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
            GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad,
            GameStateManager.EGameState.eGameInitialize, GameStateManager.EGameState.eGameStart };

        internal static void StartGame()
        {
            GameStates(ToGameStart);
            FrameLoop.Step();
        }

        // The stealth agent as the host's local player (online, so on pad 1's inputs): path, movement,
        // brain, action, a camera 10 units above (4, 0, 0) looking down, and a floor to click on.
        internal static PCController StealthAgent(Action<GameObject> addParts = null)
        {
            var agent = new GameObject("Stealth");
            agent.AddComponent<NetworkIdentity>();
            agent.AddComponent<Seeker>();
            agent.AddComponent<ActorPath>();
            agent.AddComponent<Rigidbody>();
            agent.AddComponent<PCMovement>();
            agent.AddComponent<PCGamePadSettings>();
            var ai = agent.AddComponent<PCStealthAI>();
            ai.raycastMask = 1 << Layers.instance.floor;
            agent.AddComponent<PCStealthAction>().role = NetPlayer.PCRole.Stealth;
            var input = agent.AddComponent<InputHandler>();
            var ctrl = agent.AddComponent<PCController>();
            ctrl.inputHandler = input;
            var cam = Child(agent, "Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            cam.transform.position = new Vector3(4f, 10f, 0f);
            cam.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            if (addParts != null) addParts(agent);
            PlayerData.SetPlayerController(NetPlayer.PCRole.Stealth, ctrl);
            Assert.True(NetworkServer.AddPlayerForConnection(NetworkServer.connections[0], agent, 0));

            var floor = new GameObject("Floor");
            floor.layer = Layers.instance.floor;
            floor.transform.position = new Vector3(0f, -0.1f, 0f);
            floor.AddComponent<BoxCollider>().size = new Vector3(12f, 0.2f, 12f);
            return ctrl;
        }

        internal static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
        {
            Assert.True(Vector3.Distance(expected, actual) <= tolerance, "expected " + expected + ", got " + actual);
        }

        internal static void Click()
        {
            Input.SetMouseButton(0, true);
            FrameLoop.Step();
            Input.SetMouseButton(0, false);
            FrameLoop.Step();
        }

        // A click on the floor sends the agent walking to the point under the cursor; a double click
        // there makes him run. A click beside the floor leaves him where he was going.
        [Fact]
        public void ClickedFloorPointIsWalkedToAndADoubleClickRuns()
        {
            Managers();
            PCController agent = StealthAgent();
            StartGame();
            agent.MainCamera.transform.parent = null; // the camera stays put while the agent turns
            Input.mousePosition = new Vector3(960f, 540f, 0f);

            Click();
            var ai = agent.GetComponent<PCStealthAI>();
            Near(new Vector3(4f, 0f, 0f), ai.TargetPosition);
            var path = agent.GetComponent<ActorPath>();
            Assert.Equal(agent.walkSpeed, path.Speed);

            Click();
            Click();
            Assert.Equal(agent.runSpeed, path.Speed);
            for (int i = 0; i < 120; i++) FrameLoop.Step();
            Near(new Vector3(4f, 0f, 0f), agent.transform.position, 0.5f);

            Input.mousePosition = new Vector3(1900f, 540f, 0f);
            Click();
            Near(new Vector3(4f, 0f, 0f), ai.TargetPosition);
        }

        // The agent's own pool of noise waves, filled when he starts as the local player.
        internal static void NoisePool(GameObject agent)
        {
            var prefab = new GameObject("Noise");
            prefab.AddComponent<NetworkIdentity>();
            prefab.AddComponent<SphereCollider>().isTrigger = true;
            prefab.AddComponent<NoiseVolume>();
            var pool = agent.AddComponent<NoiseVolumePool>();
            pool.poolSize = 8;
            pool.prefabNoiseVolume = prefab;
            agent.GetComponent<PCStealthAction>().charHead = Child(agent, "Head");
        }

        static List<NoiseVolume> Sounding()
        {
            var list = new List<NoiseVolume>();
            foreach (var v in UnityEngine.Object.FindObjectsOfType<NoiseVolume>())
                if (v.enabled) list.Add(v);
            return list;
        }

        // Walking is silent; running spreads a noise wave around the agent's head every
        // noiseVolumeInterval, at runNoiseMaxSize, which the sneaky-step skill (50 %) halves.
        [Fact]
        public void RunningAgentMakesNoiseThatSneakyStepShrinks()
        {
            Managers();
            PCController agent = StealthAgent(go =>
            {
                NoisePool(go);
                Child(go, "Skills").AddComponent<dradelin.Game.Skills.SkillSneakyStep>().sneakyStepPercent = 50f;
            });
            StartGame();
            agent.MainCamera.transform.parent = null;
            Input.mousePosition = new Vector3(960f, 540f, 0f);

            Click();
            for (int i = 0; i < 30; i++) FrameLoop.Step();
            Assert.Empty(Sounding());

            Click();
            Input.SetMouseButton(0, true);
            FrameLoop.Step();
            Input.SetMouseButton(0, false);
            for (int i = 0; i < 15; i++) FrameLoop.Step();
            List<NoiseVolume> noise = Sounding();
            Assert.NotEmpty(noise);
            Assert.All(noise, v =>
            {
                Assert.Equal(new Vector3(3f, 1f, 3f), v.maxSize);
                Assert.InRange(Vector3.Distance(v.transform.position, agent.transform.position), 0f, 0.5f);
            });
        }

        // A guard at the origin looking along +z, with a sight volume of radius 6.
        static dradelin.Game.AI.NPC.NPCGuardAI GuardLookingNorth()
        {
            var go = new GameObject("Guard");
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<ActorInteraction>();
            var ai = go.AddComponent<dradelin.Game.AI.NPC.NPCGuardAI>();
            var sight = go.AddComponent<dradelin.Engine.Actors.NPC.NPCSight>();
            var eyes = Child(go, "Eyes");
            var eyesCollider = eyes.AddComponent<SphereCollider>();
            eyesCollider.isTrigger = true;
            eyesCollider.radius = 6f;
            eyes.AddComponent<SenseVolume>().Sensor = sight;
            NetworkServer.Spawn(go);
            return ai;
        }

        // The agent stands 3 units in front of a guard, behind a crate 1 unit high, inside a stealth
        // zone: he crouches there, and the guard's sight, aimed at a crouched agent's height, meets the
        // crate. Once the zone is left he stands up and is seen over it.
        [Fact]
        public void AgentCrouchingInAStealthZoneIsHiddenByALowCrate()
        {
            Managers();
            PCController agent = StealthAgent(go =>
            {
                go.layer = Layers.instance.player;
                go.transform.position = new Vector3(0f, 0f, 3f);
                var body = go.AddComponent<BoxCollider>();
                body.center = new Vector3(0f, 1f, 0f);
                body.size = new Vector3(1f, 2f, 1f);
                go.AddComponent<LastPlayerSighting>();
            });
            var crate = new GameObject("Crate");
            crate.transform.position = new Vector3(0f, 0.5f, 1.5f);
            crate.AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 0.5f);
            var zone = new GameObject("Zone");
            zone.transform.position = agent.transform.position;
            zone.AddComponent<SphereCollider>().isTrigger = true;
            zone.AddComponent<dradelin.Game.Objects.StealthTrigger>();
            var guard = GuardLookingNorth();
            GameStates(ToGameStart);
            var sight = guard.GetComponent<dradelin.Engine.Actors.NPC.NPCSight>();
            sight.enabled = false;
            FrameLoop.Step();
            FrameLoop.Step();
            Assert.True(((PCStealthAction)agent.actions).Sneaking);

            sight.enabled = true; // the guard looks once the agent is down
            for (int i = 0; i < 5; i++) FrameLoop.Step();
            Assert.False(guard.Alerted);

            zone.transform.position = new Vector3(20f, 0f, 20f);
            for (int i = 0; i < 5; i++) FrameLoop.Step();
            Assert.False(((PCStealthAction)agent.actions).Sneaking);
            Assert.True(guard.Alerted);
            Assert.Same(agent.gameObject, guard.AcquiredTarget);

            // he leaves the guard's sight with a trigger volume between them: the guard no longer
            // has him in sight
            Assert.True(guard.HasTargetInSight);
            var volume = new GameObject("Volume");
            volume.transform.position = new Vector3(0f, 1f, 1.5f);
            var volumeCollider = volume.AddComponent<BoxCollider>();
            volumeCollider.isTrigger = true;
            volumeCollider.size = new Vector3(2f, 4f, 0.5f);
            agent.transform.position = new Vector3(0f, 0f, 8f);
            for (int i = 0; i < 3; i++) FrameLoop.Step();
            Assert.False(guard.HasTargetInSight);
        }

        // The jail manager on the object tagged GameController.
        static dradelin.Game.JailManager Jail()
        {
            var controller = new GameObject("GameController");
            controller.tag = "GameController";
            return controller.AddComponent<dradelin.Game.JailManager>();
        }

        static T Bloc<T>(GameObject panel, string name) where T : dradelin.Game.GUI.HudPanelBloc
        {
            var bloc = Child(panel, name).AddComponent<T>();
            bloc.mainLabel = Child(bloc.gameObject, "Label").AddComponent<UnityEngine.UI.Text>();
            return bloc;
        }

        // The action panel with its labelled blocs.
        static GameObject ActionPanel(GameObject holder)
        {
            GameObject go = Panel<dradelin.Game.GUI.HudActionPanel>(holder);
            var panel = go.GetComponent<dradelin.Game.GUI.HudActionPanel>();
            panel.blocDeviceName = Bloc<dradelin.Game.GUI.HudPanelBloc>(go, "DeviceName");
            panel.blocAButton = Bloc<dradelin.Game.GUI.HudPanelActionBloc>(go, "A");
            panel.blocADownLoad = Bloc<dradelin.Game.GUI.HudPanelActionBloc>(go, "ADownload");
            panel.blocXButton = Bloc<dradelin.Game.GUI.HudPanelActionBloc>(go, "X");
            panel.blocBButton = Bloc<dradelin.Game.GUI.HudPanelActionBloc>(go, "B");
            panel.blocMGInstruction = Bloc<dradelin.Game.GUI.HudPanelBloc>(go, "Instruction");
            panel.blocText = Bloc<dradelin.Game.GUI.HudPanelBloc>(go, "Text");
            return go;
        }

        // The game's GUI as the boot scene holds it: the GUI manager with its GUI camera, splash and
        // menu, and a HUD that builds player 1's panels (alert, action panel, ...) when the game starts.
        // The given panels sit under player 1's HUD parent, as in the player HUD prefab. The local
        // player must have a PCNetwork, which registers him as player 1.
        static dradelin.Game.GUI.HUD GameHud(params Type[] player1Panels)
        {
            var cam = new GameObject("GUICamera");
            cam.tag = "GUICamera";
            cam.AddComponent<Camera>();
            var go = new GameObject("GUI");
            go.SetActive(false);
            var gui = go.AddComponent<dradelin.Game.GUI.GUIManager>();
            gui.splashScreen = Child(go, "Splash").transform;
            gui.mainMenu = Child(go, "MainMenu").transform;
            var hudGo = Child(go, "HUD");
            gui.HUD = hudGo.transform;
            var hud = hudGo.AddComponent<dradelin.Game.GUI.HUD>();
            var prefabs = Child(go, "Prefabs");
            prefabs.SetActive(false);
            hud.hudNotificationTextPrefab = Panel<dradelin.Game.GUI.HudNotificationText>(prefabs);
            var alert = Panel<dradelin.Game.GUI.HudAlert>(prefabs);
            alert.AddComponent<Animator>();
            hud.hudAlertPrefab = alert;
            hud.hudHelpPrefab = Panel<dradelin.Game.GUI.HudHelpMenu>(prefabs);
            hud.hudCommunicationWheelPrefab = Panel<dradelin.Game.GUI.hudCommunicationWheel>(prefabs);
            hud.hudInteractionWindowPrefab = Panel<dradelin.Game.GUI.HudIngameInteractionMessage>(prefabs);
            hud.hudActionPanelPrefab = ActionPanel(prefabs);
            hud.hudSkillsPrefab = Panel<dradelin.Game.GUI.HudSkillBar>(prefabs);
            var skillIcon = Child(hud.hudSkillsPrefab, "ActiveSkill").AddComponent<dradelin.Game.Skills.IngameSkillIcon>();
            skillIcon.iconAnim = skillIcon.gameObject.AddComponent<Animator>();
            hud.hudSkillsPrefab.GetComponent<dradelin.Game.GUI.HudSkillBar>().activeSkillIcon = skillIcon;
            hud.hudPauseMenuPrefab = Panel<dradelin.Game.GUI.HudPauseMenu>(prefabs);
            hud.hudPopUpMessagePrefab = Panel<dradelin.Game.GUI.HudPopUpMessage>(prefabs);
            var player1 = Child(hudGo, "Player1");
            player1.AddComponent<RectTransform>();
            hud.HudPlayer1Parent = player1.transform;
            hud.HudPlayer2Parent = Child(hudGo, "Player2").transform;
            hud.UIElementsParent = Child(hudGo, "UIElements").AddComponent<RectTransform>();
            foreach (Type panel in player1Panels)
                Child(player1, panel.Name).AddComponent(panel);
            go.SetActive(true);
            return hud;
        }

        // The scores, kept from here on (with no HUD to show them).
        static void Scores(GameObject managers)
        {
            managers.AddComponent<ScoreManager>();
            FrameLoop.Step();
        }

        // A room of a zone whose jail fills x 4..8, z 0..4 (its waypoint at (6, 0, 2)).
        static dradelin.Game.Level.RoomGameZone RoomOfAZoneWithAJail()
        {
            var zone = new GameObject("Zone").AddComponent<dradelin.Engine.Level.GameZone>();
            zone.jail = new GameObject("Jail").AddComponent<dradelin.Game.Objects.Jail>();
            zone.jail.bounds = new Bounds(new Vector3(6f, 1.5f, 2f), new Vector3(4f, 3f, 4f));
            var room = new GameObject("Room").AddComponent<dradelin.Game.Level.RoomGameZone>();
            room.zone = zone;
            return room;
        }

        // The agent's body, 2 units high, as guards and cameras see it.
        static void SeenBody(GameObject agent)
        {
            var body = agent.AddComponent<BoxCollider>();
            body.center = new Vector3(0f, 1f, 0f);
            body.size = new Vector3(1f, 2f, 1f);
            agent.AddComponent<LastPlayerSighting>();
        }

        // Caught by a guard, the agent stops and an alert is scored against him; escorted, he is led to
        // the middle of his zone's jail; jailed, his jail timer runs and he is given back his controls
        // after timeBeforeControlInJail; once he escapes, the whole seconds he spent in jail are scored.
        [Fact]
        public void CaughtAgentIsLedToJailAndScoredForHisTimeThere()
        {
            GameObject managers = Managers();
            managers.AddComponent<SpawnManager>();
            Jail();
            PCController agent = StealthAgent(go => go.AddComponent<PCNetwork>());
            GameHud();
            var room = RoomOfAZoneWithAJail();
            StartGame();
            Scores(managers);
            agent.actions.EnterRoomZone(room);
            var ai = (PCStealthAI)agent.Ai;

            agent.actions.SetPlayerTrigger(PlayerTrigger.PlayerCaught, NetworkInstanceId.Invalid);
            FrameLoop.Step();
            Assert.Equal(PCStealthAI.AIState.Caught, ai.ActionState);
            Assert.True(agent.actions.caught);
            Assert.Equal(10, ScoreManager.instance.StealthScore);

            agent.actions.SetPlayerTrigger(PlayerTrigger.PlayerEscorted, NetworkInstanceId.Invalid);
            Assert.Equal(PCStealthAI.AIState.Escorted, ai.ActionState);
            Near(new Vector3(6f, 0f, 2f), ai.TargetPosition);

            agent.actions.SetPlayerTrigger(PlayerTrigger.PlayerInJail, NetworkInstanceId.Invalid);
            for (int i = 0; i < 5; i++) FrameLoop.Step(0.25f);
            Assert.Equal(PCStealthAI.AIState.Escorted, ai.ActionState);
            for (int i = 0; i < 3; i++) FrameLoop.Step(0.25f);
            Assert.Equal(PCStealthAI.AIState.Controlled, ai.ActionState);

            for (int i = 0; i < 6; i++) FrameLoop.Step(0.25f);
            agent.actions.SetPlayerTrigger(PlayerTrigger.PlayerEscaped, NetworkInstanceId.Invalid);
            FrameLoop.Step();
            Assert.False(agent.actions.caught);
            Assert.Equal(10 + 3 * 10, ScoreManager.instance.StealthScore);
        }

        // A guard catches the agent in front of him and escorts him to his zone's jail: he is jailed once, on
        // arriving at the jail waypoint, and given back his controls; walking out of the jail he has escaped,
        // once, and the mission goes on past the jail time.
        [Fact]
        public void EscortedAgentIsJailedOnArrivalAndEscapesByWalkingOut()
        {
            GameObject managers = Managers();
            managers.AddComponent<SpawnManager>();
            Jail().timeBeforeGameOver = 4f;
            PCController agent = StealthAgent(go =>
            {
                go.AddComponent<PCNetwork>();
                SeenBody(go);
            });
            GameHud();
            var room = RoomOfAZoneWithAJail();
            var guard = GuardTests.Guard(go => GuardTests.Sense(go, go.AddComponent<NPCSight>(), 10f));
            var jailed = new List<(int frame, Vector3 at)>();
            var escaped = new List<int>();
            GameEvents.GamePlayerEvent recordJailed = pc => { if (pc == agent) jailed.Add((Time.frameCount, agent.transform.position)); };
            GameEvents.GamePlayerEvent recordEscaped = pc => { if (pc == agent) escaped.Add(Time.frameCount); };
            GameEvents.PlayerInJail += recordJailed;
            GameEvents.PlayerEscaped += recordEscaped;
            try
            {
                StartGame();
                Scores(managers);
                agent.MainCamera.transform.parent = null;
                agent.transform.position = new Vector3(0f, 0f, 3f); // in front of the guard
                agent.actions.EnterRoomZone(room);
                var ai = (PCStealthAI)agent.Ai;
                for (int i = 0; i < 400 && jailed.Count == 0; i++) FrameLoop.Step(0.05f);
                Near(new Vector3(6f, 0f, 2f), jailed[0].at, 0.5f);
                guard.gameObject.SetActive(false); // the guard goes back to his round, away from the jail
                for (int i = 0; i < 40; i++) FrameLoop.Step(0.05f);
                Assert.Equal(PCStealthAI.AIState.Controlled, ai.ActionState);
                Assert.Empty(escaped);

                Input.mousePosition = new Vector3(660f, 540f, 0f); // the floor west of the jail
                Click();
                for (int i = 0; i < 120; i++) FrameLoop.Step(0.05f); // past the jail time
            }
            finally
            {
                GameEvents.PlayerEscaped -= recordEscaped;
                GameEvents.PlayerInJail -= recordJailed;
            }

            Assert.False(room.zone.jail.bounds.Contains(agent.transform.position));
            // one trigger each (on a host, its command raises the event at once and its RPC on the next frame)
            Assert.Equal(new[] { escaped[0], escaped[0] + 1 }, escaped);
            Assert.Equal(new[] { jailed[0].frame, jailed[0].frame + 1 }, jailed.Select(j => j.frame));
            Assert.False(agent.actions.caught);
            Assert.Equal(GameStateManager.EGameState.eGameStart, GameStateManager.instance.state);
        }

        // A security camera looking along +z from the origin, its sight volume 6 units around.
        static dradelin.Engine.Actors.Obstacle.ObstacleSight SecurityCamera()
        {
            var go = new GameObject("CCTV");
            var sight = go.AddComponent<dradelin.Engine.Actors.Obstacle.ObstacleSight>();
            var view = Child(go, "View");
            var viewCollider = view.AddComponent<SphereCollider>();
            viewCollider.isTrigger = true;
            viewCollider.radius = 6f;
            view.AddComponent<SenseVolume>().Sensor = sight;
            return sight;
        }

        // The agent walks into a security camera's view: the camera reports him in sight, and his own
        // HUD alarm goes on.
        [Fact]
        public void AgentWalkingIntoACameraViewSetsOffHisAlarm()
        {
            GameObject managers = Managers();
            managers.AddComponent<SpawnManager>();
            PCController agent = StealthAgent(go =>
            {
                go.AddComponent<PCNetwork>();
                SeenBody(go);
            });
            dradelin.Game.GUI.HUD hud = GameHud();
            SecurityCamera();
            var seen = new List<PCController>();
            GameEvents.GamePlayerEvent record = pc => seen.Add(pc);
            GameEvents.PlayerInSight += record;
            try
            {
                StartGame();
                agent.transform.position = new Vector3(0f, 0f, 10f);
                FrameLoop.Step();
                Assert.Empty(seen);
                Animator alarm = hud.hudAlert[0].animator;
                Assert.False(alarm.GetBool("Alarm"));

                agent.transform.position = new Vector3(0f, 0f, 3f);
                FrameLoop.Step();
                FrameLoop.Step();
            }
            finally { GameEvents.PlayerInSight -= record; }
            Assert.Equal(new[] { agent }, seen);
            Assert.True(hud.hudAlert[0].animator.GetBool("Alarm"));
        }

        // The agent with his minigames: a direction combo (every key Up, 3 long when easy) and a
        // button mash (4 presses of Hack when easy), and the HUD panels they show on.
        static PCController AgentWithMinigames(GameObject managers)
        {
            managers.AddComponent<SpawnManager>();
            PCController agent = StealthAgent(go =>
            {
                go.AddComponent<PCNetwork>();
                var halo = new GameObject("Halo");
                halo.AddComponent<dradelin.Game.Objects.AlarmHaloAnimation>();
                go.AddComponent<dradelin.Game.Objects.MinigameHandler>().haloGO = halo;
                var games = Child(go, "Minigames");
                var combo = games.AddComponent<dradelin.Game.Objects.InputCombo>();
                combo.easyComboLenght = 3;
                combo.m_possibleInputs = new[] { new dradelin.Game.Objects.InputCombo.PossibleInputs { inputs = new[] { KeyCode.UpArrow } } };
                combo.m_ImageGO = new GameObject("Arrow");
                combo.m_ImageGO.AddComponent<UnityEngine.UI.Image>();
                combo.spr = new Sprite[1];
                var spam = games.AddComponent<dradelin.Game.Objects.InputSpam>();
                spam.easyInputNumber = 4;
                spam.emptyRatePerSec = 0f;
                var handler = go.GetComponent<dradelin.Game.Objects.MinigameHandler>();
                handler.MGInputCombo = combo;
                handler.MGinputSpam = spam;
            });
            GameHud(typeof(dradelin.Game.GUI.HudStealthAgent), typeof(dradelin.Game.GUI.HudInputCombo), typeof(dradelin.Game.GUI.HudInputSpam));
            StartGame();
            agent.ChangeControls(PCController.ControlType.Keyboard);
            return agent;
        }

        // A terminal that plays its minigame with the agent, from the trigger's side.
        static MinigameTerminal Terminal(dradelin.Game.Objects.MinigameSelection.MinigameType type)
        {
            var go = new GameObject("Terminal");
            go.AddComponent<NetworkIdentity>();
            var selection = go.AddComponent<dradelin.Game.Objects.MinigameSelection>();
            selection.minigameType = type;
            selection.minigameDifficulty = dradelin.Game.Objects.MinigameSelection.MinigameDifficulty.Easy;
            selection.minigameDuration = 5f;
            var terminal = go.AddComponent<MinigameTerminal>();
            terminal.minigame = selection;
            NetworkServer.Spawn(go);
            FrameLoop.Step();
            return terminal;
        }

        // A terminal's combo: the agent's controls are taken while it runs; three Ups win it, and the
        // terminal's trigger is told of the success. The agent then has his controls back. A wrong
        // direction loses the next one.
        [Fact]
        public void DirectionComboMinigameIsWonByEnteringTheCombo()
        {
            GameObject managers = Managers();
            PCController agent = AgentWithMinigames(managers);
            MinigameTerminal terminal = Terminal(dradelin.Game.Objects.MinigameSelection.MinigameType.InputCombo);

            terminal.Play(agent);
            FrameLoop.Step();
            Assert.True(agent.actions.disabled);
            for (int i = 0; i < 3; i++) Press(agent.inputHandler.MinigameUp);
            FrameLoop.Step();

            Assert.True(terminal.minigame.minigameCompleted);
            Assert.True(terminal.minigame.minigameSuccess);
            Assert.False(agent.actions.disabled);

            terminal.Play(agent);
            FrameLoop.Step();
            Press(agent.inputHandler.MinigameDown);
            for (int i = 0; i < 10; i++) FrameLoop.Step(0.25f);
            Assert.True(terminal.minigame.minigameCompleted);
            Assert.False(terminal.minigame.minigameSuccess);
            Assert.False(agent.actions.disabled);
        }

        // On a pad (read through InputInterface, not XInput) Up and Down are one axis name, and Left and
        // Right another: the axis's sign tells them apart, so pad Up wins a combo of Ups and pad Right one
        // of Rights.
        [Fact]
        public void DirectionComboIsWonWithThePadsUpAndRight()
        {
            GameObject managers = Managers();
            PCController agent = AgentWithMinigames(managers);
            agent.ChangeControls(PCController.ControlType.Joystick1);
            Assert.Equal(agent.inputHandler.MinigameUp, agent.inputHandler.MinigameDown);
            var combo = agent.GetComponent<dradelin.Game.Objects.MinigameHandler>().MGInputCombo;
            MinigameTerminal terminal = Terminal(dradelin.Game.Objects.MinigameSelection.MinigameType.InputCombo);
            Action<string> padPush = axis => { Input.SetAxis(axis, 1f); Press(axis); Input.SetAxis(axis, 0f); };

            foreach (var (key, axis) in new[] { (KeyCode.UpArrow, agent.inputHandler.MinigameUp), (KeyCode.RightArrow, agent.inputHandler.MinigameRight) })
            {
                combo.m_possibleInputs = new[] { new dradelin.Game.Objects.InputCombo.PossibleInputs { inputs = new[] { key } } };
                terminal.Play(agent);
                FrameLoop.Step();
                for (int i = 0; i < 3; i++) padPush(axis);
                FrameLoop.Step();

                Assert.True(terminal.minigame.minigameCompleted);
                Assert.True(terminal.minigame.minigameSuccess);
            }
        }

        // A terminal's button mash: four presses of the hack button within the time win it.
        [Fact]
        public void ButtonMashMinigameIsWonByPressingFastEnough()
        {
            GameObject managers = Managers();
            PCController agent = AgentWithMinigames(managers);
            MinigameTerminal terminal = Terminal(dradelin.Game.Objects.MinigameSelection.MinigameType.InputSpam);

            terminal.Play(agent);
            FrameLoop.Step();
            for (int i = 0; i < 4; i++) Press(agent.inputHandler.forceUse);
            FrameLoop.Step();

            Assert.True(terminal.minigame.minigameCompleted);
            Assert.True(terminal.minigame.minigameSuccess);
            Assert.False(agent.actions.disabled);
        }

        // A computer on the net grid at the origin, its screen an interactive trigger 1.5 around.
        static dradelin.Engine.Objects.NetNode Computer()
        {
            var go = new GameObject("Computer");
            go.layer = Layers.instance.netgrid;
            go.AddComponent<NetworkIdentity>();
            var node = go.AddComponent<dradelin.Engine.Objects.NetNode>();
            node.deviceType = dradelin.Engine.Objects.NetDeviceType.PC;
            go.AddComponent<SphereCollider>().isTrigger = true;
            var screen = Child(go, "Screen");
            screen.layer = Layers.instance.interactive;
            var screenCollider = screen.AddComponent<SphereCollider>();
            screenCollider.isTrigger = true;
            screenCollider.radius = 1.5f;
            screen.AddComponent<dradelin.Game.Objects.DigitalOverElement>();
            NetworkServer.Spawn(go);
            return node;
        }

        // A scanner on the computer, moving slowly along +x, that comes back a second after being
        // taken down, with a countdown shown while it is down.
        static dradelin.Game.AI.NPC.NPCScannerDeactivation ScannerOnTheComputer()
        {
            var go = new GameObject("Scanner");
            go.transform.position = new Vector3(0f, 0.5f, 0f);
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<ActorInteraction>();
            go.AddComponent<dradelin.Game.AI.NPC.NPCScannerAI>();
            go.AddComponent<Rigidbody>();
            go.AddComponent<SphereCollider>().radius = 0.3f;
            go.AddComponent<ActorController>();
            go.AddComponent<Seeker>();
            go.AddComponent<dradelin.Game.Actors.NPC.NPCScannerPath>().speed = 0.5f;
            go.AddComponent<dradelin.Game.Actors.NPC.NPCScannerMovement>();
            var takedown = go.AddComponent<dradelin.Game.AI.NPC.NPCScannerDeactivation>();
            takedown.autoReactivationDelay = 1f;
            takedown.onVisualRespawnDelay = Child(go, "Countdown").transform;
            takedown.onVisualRespawnDelay.gameObject.SetActive(false);
            NetworkServer.Spawn(go);
            return takedown;
        }

        // Next to a computer a scanner runs over, the agent is offered to take it down; his hack
        // button does: the scanner stops where it is and shows its countdown, then after
        // autoReactivationDelay runs again without it.
        [Fact]
        public void AgentTakesDownAScannerOnAComputerForAWhile()
        {
            GameObject managers = Managers();
            managers.AddComponent<SpawnManager>();
            PCController agent = StealthAgent(go =>
            {
                go.AddComponent<PCNetwork>();
                go.AddComponent<BoxCollider>().size = new Vector3(0.5f, 2f, 0.5f);
            });
            dradelin.Game.GUI.HUD hud = GameHud(typeof(dradelin.Game.GUI.HudStealthAgent));
            Computer();
            var takedown = ScannerOnTheComputer();
            var scanner = takedown.GetComponent<dradelin.Game.AI.NPC.NPCScannerAI>();
            StartGame();
            agent.transform.position = new Vector3(1f, 0f, 0f);
            scanner.ChangeTargetPosition(new Vector3(10f, 0f, 0f));
            FrameLoop.Step();
            FrameLoop.Step();
            Assert.True(takedown.CanBeDeactivate());
            Assert.Equal(dradelin.Game.GUI.HudActionPanel.PanelState.ButtonState, hud.hudActionPanel[0].currentState);

            Press(agent.inputHandler.forceUse);
            Assert.True(takedown.deactivated);
            Assert.True(takedown.onVisualRespawnDelay.gameObject.activeSelf);
            Vector3 stopped = takedown.transform.position;
            for (int i = 0; i < 3; i++) FrameLoop.Step(0.25f);
            Near(stopped, takedown.transform.position);

            for (int i = 0; i < 3; i++) FrameLoop.Step(0.25f);
            Assert.False(takedown.deactivated);
            Assert.False(takedown.onVisualRespawnDelay.gameObject.activeSelf);
            Assert.True(takedown.transform.position.x > stopped.x);
        }

        // A device on the net grid, with its trigger on the netgrid layer.
        internal static dradelin.Engine.Objects.NetNode GridNode(string name, Vector3 position, dradelin.Engine.Objects.NetGrid grid,
                                                        Action<GameObject> addParts = null)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.layer = Layers.instance.netgrid;
            go.transform.position = position;
            go.AddComponent<NetworkIdentity>();
            var node = go.AddComponent<dradelin.Engine.Objects.NetNode>();
            node.deviceType = dradelin.Engine.Objects.NetDeviceType.PC;
            var trigger = go.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            trigger.radius = 0.5f;
            go.AddComponent<dradelin.Engine.Objects.Connectable>().dimension = GameTypes.GameSpaceEnum.All;
            if (addParts != null) addParts(go);
            go.SetActive(true);
            grid.Register(node);
            NetworkServer.Spawn(go);
            return node;
        }

        // A floor's net grid of two linked computers, at the origin and 4 units east.
        static (dradelin.Engine.Objects.NetNode entry, dradelin.Engine.Objects.NetNode east) TwoComputers(Action<GameObject> addToEntry = null)
        {
            var floor = new GameObject("Floor");
            floor.tag = "Floor";
            floor.AddComponent<dradelin.Engine.Objects.FloorNetGrid>();
            floor.AddComponent<dradelin.Engine.Level.FloorGameZone>();
            var grid = new GameObject("Grid").AddComponent<dradelin.Engine.Objects.NetGrid>();
            var entry = GridNode("Entry", Vector3.zero, grid, addToEntry);
            var east = GridNode("East", new Vector3(4f, 0f, 0f), grid);
            Assert.NotNull(dradelin.Engine.Objects.NetSubGrid.CreateNetLink(entry, east, grid));
            entry.CreateNetPinVisual();
            east.CreateNetPinVisual();
            return (entry, east);
        }

        // The hacker as the host's local player, on a net grid of two computers 4 units apart: he
        // starts on the entry one, at the origin.
        static (PCHackerAction hacker, dradelin.Engine.Objects.NetNode entry, dradelin.Engine.Objects.NetNode east) HackerOnTheGrid(GameObject managers,
                                                                                                                                  Action<GameObject> addParts = null)
        {
            managers.AddComponent<SpawnManager>();
            var events = new GameObject("EventSystem");
            events.AddComponent<UnityEngine.EventSystems.EventSystem>();
            events.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();
            var (entry, east) = TwoComputers(go => go.AddComponent<SpawnPoint>().objectType = "Hacker");

            var hacker = new GameObject("Hacker");
            hacker.AddComponent<NetworkIdentity>();
            hacker.AddComponent<PCNetwork>();
            hacker.AddComponent<InputHandler>();
            var action = hacker.AddComponent<PCHackerAction>();
            action.role = NetPlayer.PCRole.Hacker;
            action.dimension = GameTypes.GameSpaceEnum.Cyber;
            action.movementType = PCHackerAction.MovementType.NotAssisted;
            hacker.AddComponent<Seeker>();
            hacker.AddComponent<dradelin.Game.Actors.ActorNetPath>();
            hacker.AddComponent<PCHackerAI>();
            hacker.AddComponent<Rigidbody>();
            hacker.AddComponent<SphereCollider>().radius = 0.2f;
            var inventory = Child(hacker, "Inventory").AddComponent<dradelin.Engine.Objects.Inventory>();
            inventory.dimension = GameTypes.GameSpaceEnum.Cyber;
            var ctrl = hacker.AddComponent<PCController>();
            var cam = Child(hacker, "Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            if (addParts != null) addParts(hacker);
            PlayerData.SetPlayerController(NetPlayer.PCRole.Hacker, ctrl);
            Assert.True(NetworkServer.AddPlayerForConnection(NetworkServer.connections[0], hacker, 0));
            return (action, entry, east);
        }

        // On his entry computer the hacker pushes his stick toward the east one: he runs along their
        // link at his walk speed and, arriving, has it selected.
        [Fact]
        public void HackerRunsAlongALinkToTheNextComputer()
        {
            GameObject managers = Managers();
            var (hacker, entry, east) = HackerOnTheGrid(managers);
            GameHud();
            GameStates(ToGameStart.Take(5).ToArray());
            GameStates(GameStateManager.EGameState.eGameStart);
            entry.EnableNetGrid();
            FrameLoop.Step();
            Assert.Same(entry, hacker.SelectedNode);

            Input.SetAxis(hacker.m_pcCtrl.inputHandler.vertical, 1f);
            FrameLoop.Step(0.25f);
            Input.SetAxis(hacker.m_pcCtrl.inputHandler.vertical, 0f);
            Assert.Same(east, hacker.TargetNode);
            FrameLoop.Step(0.25f);
            Assert.InRange(hacker.transform.position.x, 0.5f, 1.5f);
            for (int i = 0; i < 8; i++) FrameLoop.Step(0.25f);
            Near(new Vector3(4f, 0f, 0f), hacker.transform.position, 0.01f);
            Assert.Same(east, hacker.SelectedNode);
            Assert.Same(east, hacker.CurrentNode);
        }

        // The hacker's HUD with its captured-node stack.
        static dradelin.Game.GUI.HUDHackerNodeHandler HackerHud()
        {
            dradelin.Game.GUI.HUD hud = GameHud(typeof(dradelin.Game.GUI.HudHacker));
            var hackerHud = hud.HudPlayer1Parent.GetComponentInChildren<dradelin.Game.GUI.HudHacker>(true);
            var nodes = Child(hackerHud.gameObject, "Nodes");
            nodes.AddComponent<RectTransform>();
            return nodes.AddComponent<dradelin.Game.GUI.HUDHackerNodeHandler>();
        }

        // The hacker's passive skills take effect when the game starts: hacking 20 % faster, moving
        // 50 % faster, one more node held (inventory and HUD stack), traces spreading along two links
        // fewer.
        [Fact]
        public void HackerPassiveSkillsTakeEffectAtGameStart()
        {
            GameObject managers = Managers();
            var spawner = managers.AddComponent<ImprintVolumeSpawer>();
            var (hacker, _, _) = HackerOnTheGrid(managers, go =>
            {
                var skills = Child(go, "Skills");
                skills.AddComponent<dradelin.Game.Skills.SkillHackingBonus>().hackBonusPercent = 20f;
                skills.AddComponent<dradelin.Game.Skills.SkillFastMove>().moveSpeedPercent = 50f;
                skills.AddComponent<dradelin.Game.Skills.SkillExtraNode>().ExtraNodes = 1;
                skills.AddComponent<dradelin.Game.Skills.SkillLessPropagation>().lessPropagationBonus = 2;
            });
            var nodeStack = HackerHud();
            PCController ctrl = hacker.m_pcCtrl ?? hacker.GetComponent<PCController>();
            float walk = ctrl.walkSpeed, run = ctrl.runSpeed;
            int slots = hacker.GetComponentInChildren<dradelin.Engine.Objects.Inventory>().m_itemsMaxCount;
            StartGame();
            FrameLoop.Step();

            Assert.Equal(0.8f, ((PCAction)hacker).passiveSkillUpgrade.dataDownloadBonus, 4);
            Assert.Equal(walk * 1.5f, ctrl.walkSpeed, 4);
            Assert.Equal(run * 1.5f, ctrl.runSpeed, 4);
            Assert.Equal(slots + 1, hacker.GetComponentInChildren<dradelin.Engine.Objects.Inventory>().m_itemsMaxCount);
            Assert.Equal(5, nodeStack.panelNumber);
            Assert.Equal(2, spawner.SpawnMalus);
        }

        // Caught by a guard standing next to him, the agent presses the skill button of pad 1 (his device
        // online): his smoke bomb's smoke spreads around him, the guard in it is stunned, the agent gets away
        // and his skill bar shows the skill used, then spent once the smoke is gone. On the keyboard, its
        // skill key throws the smoke again.
        [Fact]
        public void CaughtAgentGetsAwayWithASmokeBombThatStunsTheGuard()
        {
            GameObject managers = Managers();
            managers.AddComponent<SpawnManager>();
            GameHud(); // the boot scene's, there before the players
            PCController agent = StealthAgent(go =>
            {
                go.AddComponent<PCNetwork>();
                var smoke = new GameObject("Smoke");
                var cloud = smoke.AddComponent<SphereCollider>();
                cloud.isTrigger = true;
                cloud.radius = 2f;
                smoke.AddComponent<dradelin.Game.Skills.SmokeBombActivation>().isStealth = true;
                smoke.SetActive(false);
                var bomb = Child(go, "Skills").AddComponent<dradelin.Game.Skills.SkillSmokeBomb>();
                bomb.skillID = 3;
                bomb.stealthSmokeBombPrefab = smoke;
            });
            var guard = new GameObject("Guard");
            guard.layer = Layers.instance.enemy;
            guard.transform.position = new Vector3(0.5f, 0f, 0f);
            guard.AddComponent<NetworkIdentity>();
            guard.AddComponent<ActorInteraction>();
            var guardAI = guard.AddComponent<dradelin.Game.AI.NPC.NPCGuardAI>();
            guard.AddComponent<ActorController>();
            guard.AddComponent<Rigidbody>();
            guard.AddComponent<CapsuleCollider>();
            NetworkServer.Spawn(guard);
            StartGame();
            agent.actions.SetPlayerTrigger(PlayerTrigger.PlayerCaught, guard.GetComponent<NetworkIdentity>().netId);
            Assert.Equal(PCStealthAI.AIState.Caught, ((PCStealthAI)agent.Ai).ActionState);

            Press("Skill_P1");
            FrameLoop.Step();

            Assert.True(guardAI.Stun);
            Assert.Equal(PCStealthAI.AIState.Controlled, ((PCStealthAI)agent.Ai).ActionState);
            Assert.False(agent.actions.caught);
            var cloud = UnityEngine.Object.FindObjectOfType<dradelin.Game.Skills.SmokeBombActivation>();
            Near(agent.transform.position, cloud.transform.position);
            var icon = UnityEngine.Object.FindObjectOfType<dradelin.Game.GUI.HudSkillBar>().activeSkillIcon;
            Assert.True(icon.iconAnim.GetBool("Glow"));
            for (int i = 0; i < 14; i++) FrameLoop.Step(0.25f); // past the smoke's 3 s
            Assert.False(cloud.gameObject.activeSelf);
            Assert.False(icon.iconAnim.GetBool("Enable"));

            agent.inputHandler.SetKeyboard();
            Press("Skill_Keyboard");
            Assert.True(cloud.gameObject.activeSelf);
        }

        // A scanner that has the hacker in view catches him and carries him along; once the scanner is
        // taken down the hacker is free again and stays where he was dropped.
        [Fact]
        public void HackerCaughtByAScannerIsCarriedUntilItIsTakenDown()
        {
            GameObject managers = Managers();
            var (hacker, entry, _) = HackerOnTheGrid(managers);
            GameHud();
            var takedown = ScannerOnTheComputer();
            var scanner = takedown.GetComponent<dradelin.Game.AI.NPC.NPCScannerAI>();
            takedown.transform.position = new Vector3(1f, 0.5f, 0f);
            StartGame();
            entry.EnableNetGrid();
            var hackerAI = hacker.GetComponent<PCHackerAI>();
            NetworkInstanceId scannerId = scanner.GetComponent<NetworkIdentity>().netId;

            scanner.SendMessage("DoActionAim", new AimActionParams(hacker.gameObject, true));
            hacker.SetPlayerTrigger(PlayerTrigger.PlayerCaught, scannerId);
            Assert.Equal(PCHackerAI.AIState.Caught, hackerAI.ActionState);
            Assert.True(hacker.caught);
            hacker.SetPlayerTrigger(PlayerTrigger.PlayerEscorted, scannerId);
            Assert.Equal(PCHackerAI.AIState.Escorted, hackerAI.ActionState);
            takedown.transform.position = new Vector3(3f, 0.5f, 1f);
            FrameLoop.Step();
            Near(new Vector3(3f, 0.5f, 1f), hacker.transform.position);

            takedown.DeactivateTemporarily();
            FrameLoop.Step();
            Assert.Equal(PCHackerAI.AIState.Controlled, hackerAI.ActionState);
            Assert.False(hacker.caught);
            takedown.transform.position = new Vector3(5f, 0.5f, 1f);
            FrameLoop.Step();
            Near(new Vector3(3f, 0.5f, 1f), hacker.transform.position);
        }

        // A scanner carrying the caught hacker onto the zone's intrusion detection node puts him in
        // jail there, where he is given back his controls.
        [Fact]
        public void HackerCarriedOntoAnIntrusionDetectionNodeIsJailed()
        {
            GameObject managers = Managers();
            var (hacker, entry, _) = HackerOnTheGrid(managers);
            GameHud();
            var ids = GridNode("IDS", new Vector3(0f, 0f, 6f), new GameObject("Grid2").AddComponent<dradelin.Engine.Objects.NetGrid>());
            ids.deviceType = dradelin.Engine.Objects.NetDeviceType.IDS;
            var takedown = ScannerOnTheComputer();
            StartGame();
            entry.EnableNetGrid();
            NetworkInstanceId scannerId = takedown.GetComponent<NetworkIdentity>().netId;
            var jailed = new List<PCController>();
            GameEvents.GamePlayerEvent record = pc => jailed.Add(pc);
            GameEvents.PlayerInJail += record;
            try
            {
                hacker.SetPlayerTrigger(PlayerTrigger.PlayerCaught, scannerId);
                hacker.SetPlayerTrigger(PlayerTrigger.PlayerEscorted, scannerId);
                takedown.transform.position = new Vector3(0f, 0.5f, 3f);
                FrameLoop.Step();
                Assert.Empty(jailed);
                takedown.transform.position = new Vector3(0f, 0.5f, 6f);
                FrameLoop.Step();
                FrameLoop.Step();
            }
            finally { GameEvents.PlayerInJail -= record; }

            Assert.Contains(hacker.m_pcCtrl, jailed);
            Assert.Equal(PCHackerAI.AIState.Controlled, hacker.GetComponent<PCHackerAI>().ActionState);
        }

        // A radar on the hacker's entry computer keeps its own node trapped: the hacker standing on it
        // is reported in sight where his feet are, and his HUD alarm goes on.
        [Fact]
        public void HackerOnARadarsTrappedNodeIsReportedInSight()
        {
            GameObject managers = Managers();
            var (hacker, entry, _) = HackerOnTheGrid(managers, go => go.AddComponent<LastPlayerSighting>());
            var radar = Child(entry.gameObject, "Radar").AddComponent<dradelin.Game.Objects.NetLinkRadarDetection>();
            radar.sensorTr = Child(radar.gameObject, "Sensor").transform;
            radar.sensorTr.localPosition = new Vector3(1f, 0f, 0f);
            radar.endSensorTr = Child(radar.gameObject, "EndSensor").transform;
            radar.endSensorTr.localPosition = new Vector3(0f, 0f, -1f);
            var trap = Child(entry.gameObject, "Trap");
            trap.AddComponent<SphereCollider>().isTrigger = true;
            trap.AddComponent<dradelin.Game.Objects.NetNodeTrap>();
            dradelin.Game.GUI.HUD hud = GameHud();
            var seen = new List<PCController>();
            GameEvents.GamePlayerEvent record = pc => seen.Add(pc);
            GameEvents.PlayerInSight += record;
            try
            {
                StartGame();
                entry.EnableNetGrid();
                for (int i = 0; i < 3; i++) FrameLoop.Step();
            }
            finally { GameEvents.PlayerInSight -= record; }

            Assert.Contains(hacker.m_pcCtrl, seen);
            Near(hacker.GetComponent<PCHackerAI>().GetFeetPosition(), hacker.GetComponent<LastPlayerSighting>().Position);
            Assert.True(hud.hudAlert[0].animator.GetBool("Alarm"));
        }

        // The level's noise spawner: a pool of noise waves, filled by the server at game start.
        static void NoiseSpawner()
        {
            var go = new GameObject("NoiseSpawner");
            go.AddComponent<NetworkIdentity>();
            var prefab = new GameObject("Noise");
            prefab.AddComponent<NetworkIdentity>();
            prefab.AddComponent<SphereCollider>().isTrigger = true;
            prefab.AddComponent<NoiseVolume>();
            var pool = go.AddComponent<NoiseVolumePool>();
            pool.poolSize = 8;
            pool.prefabNoiseVolume = prefab;
            go.AddComponent<NoiseVolumeSpawner>();
            NetworkServer.Spawn(go);
        }

        // A phone set ringing (as a device's event does) sends out a noise wave of the given size at
        // once and again every ringInterval; a guard coming to it stops it.
        [Fact]
        public void RingingPhoneSpreadsNoiseUntilAGuardComes()
        {
            Managers();
            NoiseSpawner();
            var phoneGo = new GameObject("Phone");
            phoneGo.transform.position = new Vector3(5f, 0f, 5f);
            phoneGo.AddComponent<NetworkIdentity>();
            phoneGo.AddComponent<dradelin.Engine.Objects.NetNode>().deviceType = dradelin.Engine.Objects.NetDeviceType.PC;
            phoneGo.AddComponent<SphereCollider>().isTrigger = true;
            var phone = phoneGo.AddComponent<dradelin.Game.Objects.PhoneRing>();
            phone.ringInterval = 1f;
            phone.duration = 10f;
            phone.realPhoneAnim = phoneGo.AddComponent<Animator>();
            NetworkServer.Spawn(phoneGo);
            StartGame();

            phone.RingPhone(4f);
            FrameLoop.Step(0.1f);
            List<NoiseVolume> noise = Sounding();
            Assert.Single(noise);
            Near(new Vector3(5f, 0f, 5f), noise[0].transform.position);
            Assert.Equal(new Vector3(2f, 0.1f, 2f), noise[0].maxSize);
            Assert.True(phone.realPhoneAnim.GetBool("Phone"));
            for (int i = 0; i < 12; i++) FrameLoop.Step(0.1f);
            Assert.Single(Sounding());

            var guard = new GameObject("Guard");
            guard.layer = Layers.instance.enemy;
            guard.transform.position = new Vector3(5f, 0f, 5f);
            guard.AddComponent<Rigidbody>();
            guard.AddComponent<CapsuleCollider>();
            FrameLoop.Step(0.1f);
            Assert.False(phone.realPhoneAnim.GetBool("Phone"));
            for (int i = 0; i < 25; i++) FrameLoop.Step(0.1f);
            Assert.Empty(Sounding());
        }

        // A noise wave that has died away goes back to its pool, so a phone ringing for more pulses
        // than the pool (8) holds keeps sounding to the end.
        [Fact]
        public void PhoneRingingLongerThanThePoolHoldsKeepsSounding()
        {
            Managers();
            NoiseSpawner();
            var phoneGo = new GameObject("Phone");
            phoneGo.AddComponent<NetworkIdentity>();
            phoneGo.AddComponent<dradelin.Engine.Objects.NetNode>();
            var phone = phoneGo.AddComponent<dradelin.Game.Objects.PhoneRing>();
            phone.ringInterval = 1f;
            phone.duration = 15f;
            NetworkServer.Spawn(phoneGo);
            StartGame();

            phone.RingPhone(4f);
            for (int i = 0; i < 120; i++) FrameLoop.Step(0.1f);
            int heard = 0;
            for (int i = 0; i < 20; i++)
            {
                FrameLoop.Step(0.1f);
                heard += Sounding().Count;
            }
            Assert.True(heard > 10, "frames heard in the last 2 s: " + heard);
        }

        // Data the agent picks up (an item dropped at (2, 0, 3)) counts toward the mission's data
        // objective and scores for him.
        [Fact]
        public void PickedUpDataCountsTowardTheObjectiveAndScores()
        {
            GameObject managers = Managers();
            managers.AddComponent<SpawnManager>();
            PCController agent = StealthAgent(go =>
            {
                go.AddComponent<PCNetwork>();
                go.AddComponent<PCObjective>();
            });
            GameHud();
            StartGame();
            Scores(managers);
            var objective = managers.AddComponent<ObjectiveManager>();
            var data = new GameObject("Data").AddComponent<dradelin.Game.Objects.DataItem>();
            data.m_DataAmount = 25;

            data.AcquireData(agent);
            FrameLoop.Step();
            Assert.Equal(0, objective.dataScore);
            data.transform.position = new Vector3(2f, 0f, 3f);
            FrameLoop.Step();
            FrameLoop.Step(); // the score comes as the host's RPC, on its client's next update

            Assert.Equal(25, objective.dataScore);
            Assert.Equal(25, ScoreManager.instance.StealthScore);
        }

        // The hacker's node markers are spawned for him when he starts. The node he grabs gets one,
        // shown on it, and a panel in his HUD node stack; from another node, his right button picks
        // it in the stack and, a moment later, jumps him back onto it. Dropping it hides its marker.
        [Fact]
        public void HackerJumpsBackToTheNodeHeGrabbed()
        {
            GameObject managers = Managers();
            var (hacker, entry, east) = HackerOnTheGrid(managers, go =>
            {
                var marker = new GameObject("Marker");
                marker.AddComponent<NetworkIdentity>();
                marker.AddComponent<PCNodeHolder>();
                Child(marker, "Mesh").AddComponent<MeshRenderer>();
                go.GetComponent<PCHackerAction>().prefabNodeHolder = marker;
            });
            dradelin.Game.GUI.HUDHackerNodeHandler stack = HackerHud();
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var panel = Child(prefabs, "NodePanel");
            panel.AddComponent<RectTransform>();
            var nodeGo = Child(panel, "Node");
            nodeGo.AddComponent<RectTransform>();
            var hudNode = nodeGo.AddComponent<dradelin.Game.GUI.HUDHackerNode>();
            hudNode.animator = nodeGo.AddComponent<Animator>();
            hudNode.nodeText = nodeGo.AddComponent<UnityEngine.UI.Text>();
            stack.hudNodePrefab = panel;
            StartGame();
            entry.EnableNetGrid();
            FrameLoop.Step();
            var markers = UnityEngine.Object.FindObjectsOfType<PCNodeHolder>().Where(h => h.name != "Marker").ToList();
            Assert.Equal(PCHackerAction.MAX_NODES_TAKEN, markers.Count);
            Assert.All(markers, m => Assert.False(m.GetComponentInChildren<MeshRenderer>().enabled));

            hacker.GrabNetNode(entry);
            Assert.True(hacker.IsNodeTaken(entry));
            PCNodeHolder shown = Assert.Single(markers, m => m.GetComponentInChildren<MeshRenderer>().enabled);
            Near(entry.GetNetGridPosition(), shown.transform.position);

            Input.SetAxis(hacker.m_pcCtrl.inputHandler.vertical, 1f);
            FrameLoop.Step(0.25f);
            Input.SetAxis(hacker.m_pcCtrl.inputHandler.vertical, 0f);
            for (int i = 0; i < 10; i++) FrameLoop.Step(0.25f);
            Assert.Same(east, hacker.SelectedNode);
            Press(hacker.m_pcCtrl.inputHandler.rightButton);
            for (int i = 0; i < 4; i++) FrameLoop.Step(0.25f);
            Assert.Same(east, hacker.SelectedNode);
            for (int i = 0; i < 4; i++) FrameLoop.Step(0.25f);
            Near(Vector3.zero, hacker.transform.position);
            Assert.Same(entry, hacker.SelectedNode);

            hacker.DropNetNode(entry);
            Assert.False(hacker.IsNodeTaken(entry));
            Assert.DoesNotContain(markers, m => m.GetComponentInChildren<MeshRenderer>().enabled);
        }

        // Standing at a computer that takes a second to hack, the agent holds his use button, then
        // lets go too soon: the hack stops undone, he is scored a failed hack, and the computer
        // sends out a noise wave.
        [Fact]
        public void AgentLettingGoOfAHackTooSoonFailsItNoisily()
        {
            GameObject managers = Managers();
            managers.AddComponent<SpawnManager>();
            NetworkServer.RegisterHandler(56, dradelin.Engine.Objects.Hackable.OnTriggerHackMessage);
            NetworkManager.singleton.client.RegisterHandler(56, dradelin.Engine.Objects.Hackable.OnTriggerClientHackMessage);
            NoiseSpawner();
            PCController agent = StealthAgent(go =>
            {
                go.AddComponent<PCNetwork>();
                go.AddComponent<CapsuleCollider>();
                go.GetComponent<PCStealthAction>().dimension = GameTypes.GameSpaceEnum.Real;
                Child(go, "Inventory").AddComponent<dradelin.Engine.Objects.Inventory>().dimension = GameTypes.GameSpaceEnum.Real;
            });
            GameHud(typeof(dradelin.Game.GUI.HudStealthAgent));
            var pc = new GameObject("Computer");
            pc.transform.position = new Vector3(1f, 0f, 0f);
            pc.AddComponent<NetworkIdentity>();
            pc.AddComponent<dradelin.Engine.Objects.ObjectHudIcon>();
            pc.AddComponent<dradelin.Engine.Objects.NetNode>().deviceType = dradelin.Engine.Objects.NetDeviceType.PC;
            var reach = pc.AddComponent<SphereCollider>();
            reach.isTrigger = true;
            reach.radius = 1.5f;
            var hackable = pc.AddComponent<dradelin.Engine.Objects.Hackable>();
            hackable.dimension = GameTypes.GameSpaceEnum.Real;
            hackable.triggerOnDelay = 1f;
            NetworkServer.Spawn(pc);
            StartGame();
            Scores(managers);

            Input.SetButton(agent.inputHandler.use, true);
            for (int i = 0; i < 3; i++) FrameLoop.Step(0.1f);
            Assert.True(hackable.currentyTriggering);
            Assert.Empty(Sounding());
            Input.SetButton(agent.inputHandler.use, false);
            for (int i = 0; i < 3; i++) FrameLoop.Step(0.1f);

            Assert.False(hackable.currentyTriggering);
            Assert.False(hackable.hacked);
            Assert.Equal(20, ScoreManager.instance.StealthScore);
            NoiseVolume noise = Assert.Single(Sounding());
            Near(new Vector3(1f, 0f, 0f), noise.transform.position);
        }

        // From the pause menu the agent asks for a retry: the question pops up with him as the asker;
        // his answer comes back for his role, while an answer for the other role is not his to give.
        // A radio message he sends from his HUD comes back marked as the agent's.
        [Fact]
        public void RetryQuestionAndRadioMessageOfAPlayerGoThroughTheServer()
        {
            GameObject managers = Managers();
            managers.AddComponent<SpawnManager>();
            PCController agent = StealthAgent(go => go.AddComponent<PCNetwork>());
            StartGame();
            PlayerData.isRestarting = false;
            var asked = new List<(int type, bool validate, PCController pc)>();
            var answered = new List<(int type, bool validate, PCController pc)>();
            GameEvents.PopUpEvent ask = (t, v, pc) => asked.Add((t, v, pc));
            GameEvents.PopUpEvent answer = (t, v, pc) => answered.Add((t, v, pc));
            var radio = new List<(int id, bool isStealth)>();
            GameEvents.SelectMissionEvent message = (id, isStealth) => radio.Add((id, isStealth));
            GameEvents.PopUpAskRetry += ask;
            GameEvents.PopUpAnswerRetry += answer;
            GameEvents.InteractionMessage += message;
            try
            {
                agent.actions.AskForRetry();
                agent.actions.AnswerRetry((int)NetPlayer.PCRole.Hacker, true);
                agent.actions.AnswerRetry((int)NetPlayer.PCRole.Stealth, false);
                agent.net.InteractionMessage(2);
                FrameLoop.Step(); // the host's RPCs reach its own client on its next update
            }
            finally
            {
                GameEvents.PopUpAskRetry -= ask;
                GameEvents.PopUpAnswerRetry -= answer;
                GameEvents.InteractionMessage -= message;
            }

            Assert.Equal(new[] { (-1, true, agent) }, asked);
            Assert.Equal(new[] { ((int)NetPlayer.PCRole.Stealth, false, agent) }, answered);
            Assert.Equal(new[] { (2, true) }, radio);
        }

        // With a pad on the direct scheme, the stick walks the agent toward where it points (seen from
        // his camera), a pressed trigger makes him run, and letting the stick go stops him.
        [Fact]
        public void PadStickWalksTheAgentAndTheTriggerRuns()
        {
            Managers();
            PCController agent = StealthAgent(go => go.GetComponent<PCGamePadSettings>().gamePadType = PCGamePadSettings.GamePadType.Direct);
            StartGame();
            var path = agent.GetComponent<ActorPath>();

            Input.SetAxis(agent.inputHandler.horizontal, -1f);
            FrameLoop.Step();
            Assert.Equal(agent.walkSpeed, path.Speed);
            Assert.True(agent.GetComponent<PCStealthAI>().TargetPosition.x > 2f);
            for (int i = 0; i < 20; i++) FrameLoop.Step();
            Assert.True(agent.transform.position.x > 0.3f);

            Input.SetAxis(agent.inputHandler.rightTrigger, 1f);
            FrameLoop.Step();
            Assert.Equal(agent.runSpeed, path.Speed);
            Assert.True(((PCStealthAction)agent.actions).isRunning);

            Input.SetAxis(agent.inputHandler.horizontal, 0f);
            Input.SetAxis(agent.inputHandler.rightTrigger, 0f);
            FrameLoop.Step();
            Assert.False(((PCStealthAction)agent.actions).isRunning);
            Near(agent.transform.position + agent.transform.forward * 0.3f, agent.GetComponent<PCStealthAI>().TargetPosition, 0.05f);
        }

        // A trojan set off on a computer sends a hacker's trace along each of its links at once, and
        // again every ringInterval while it lasts.
        [Fact]
        public void TrojanSendsTracesAlongItsLinksWhileItLasts()
        {
            Managers();
            var (entry, east) = TwoComputers(go => go.AddComponent<dradelin.Game.Objects.NetNodeTrojan>());
            var traces = new GameObject("Traces");
            traces.AddComponent<NetworkIdentity>();
            var pool = traces.AddComponent<ImprintVolumePool>();
            pool.poolSize = 4;
            pool.prefabImprintVolume = new GameObject("Imprint");
            pool.prefabImprintVolume.AddComponent<NetworkIdentity>();
            pool.prefabImprintVolume.AddComponent<ImprintVolume>().speed = 2f;
            traces.AddComponent<ImprintVolumeSpawer>();
            NetworkServer.Spawn(traces);
            StartGame();
            entry.EnableNetGrid();
            var trojan = entry.GetComponent<dradelin.Game.Objects.NetNodeTrojan>();
            trojan.ringInterval = 1f;
            trojan.duration = 1.5f;
            Func<List<ImprintVolume>> running = () => UnityEngine.Object.FindObjectsOfType<ImprintVolume>().Where(v => v.enabled).ToList();

            trojan.Activate();
            FrameLoop.Step(0.25f);
            ImprintVolume first = Assert.Single(running());
            Assert.Same(entry.gameObject, ((IPCImprint)first).startGameObject);
            Assert.True(first.transform.position.x > 0f);
            for (int i = 0; i < 4; i++) FrameLoop.Step(0.25f);
            Assert.Equal(2, running().Count);
            for (int i = 0; i < 12; i++) FrameLoop.Step(0.25f);
            Assert.Empty(running());
        }

        // The skills the stealth player chose in the lobby are copied from the game's skill collection
        // onto his character when the game initialises, and take effect when it starts (here: sneaky
        // step, id 3, 50 %, halving his running noise).
        [Fact]
        public void SkillsChosenInTheLobbyAreFittedToTheCharacter()
        {
            Managers();
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var catalogue = Child(prefabs, "Skills");
            var sneakyStep = catalogue.AddComponent<dradelin.Game.Skills.SkillSneakyStep>();
            sneakyStep.skillID = 3;
            sneakyStep.sneakyStepPercent = 50f;
            var smoke = catalogue.AddComponent<dradelin.Game.Skills.SkillSmokeBomb>();
            smoke.skillID = 4;
            catalogue.AddComponent<dradelin.Game.Skills.SkillCollection>().Skills = new dradelin.Game.Skills.SkillBase[] { smoke, sneakyStep };
            PCController agent = StealthAgent(go => Child(go, "Skills").AddComponent<dradelin.Game.Skills.SkillSpawner>().skillPrefab = catalogue);
            var lobbyPlayer = new GameObject("LobbyPlayer");
            lobbyPlayer.AddComponent<NetworkIdentity>();
            var netPlayer = lobbyPlayer.AddComponent<NetPlayer>();
            NetworkServer.Spawn(lobbyPlayer);
            netPlayer.OnRoleChange(NetPlayer.PCRole.Stealth);
            Vector3 noise = ((PCStealthAction)agent.actions).runNoiseMaxSize;
            GameStates(GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart);
            netPlayer.skillSlots[0] = 3; // his choice, as it comes back from the server
            GameStates(GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad,
                       GameStateManager.EGameState.eGameInitialize, GameStateManager.EGameState.eGameStart);

            var fitted = agent.GetComponentsInChildren<dradelin.Game.Skills.SkillBase>();
            var skill = Assert.IsType<dradelin.Game.Skills.SkillSneakyStep>(Assert.Single(fitted));
            Assert.Equal(50f, skill.sneakyStepPercent);
            Assert.Equal(new Vector3(noise.x * 0.5f, noise.y, noise.z * 0.5f), ((PCStealthAction)agent.actions).runNoiseMaxSize);
        }

        // A guard starting to chase (as his catch action tells him) calls out: the player sees the
        // guard's alert line in a speech bubble for bubbleDuration.
        [Fact]
        public void ChasingGuardCallsOutInASpeechBubble()
        {
            GameObject managers = Managers();
            managers.AddComponent<SpawnManager>();
            managers.AddComponent<dradelin.Game.ExternalFiles.CommunicationBubbleFile>();
            managers.AddComponent<CommunicationManager>().dialogProbalbility = 1f;
            StealthAgent(go => go.AddComponent<PCNetwork>());
            dradelin.Game.GUI.HUD hud = GameHud();
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var bubbleGo = Child(prefabs, "Bubble");
            bubbleGo.AddComponent<RectTransform>();
            bubbleGo.AddComponent<dradelin.Game.Narrative.HudMessageBubble>().messageText = bubbleGo.AddComponent<UnityEngine.UI.Text>();
            var guard = new GameObject("Guard");
            guard.AddComponent<NetworkIdentity>();
            guard.AddComponent<ActorController>();
            var dialog = guard.AddComponent<dradelin.Engine.Actors.NPC.NPCGuardDialog>();
            dialog.messageGO = bubbleGo;
            dialog.bubbleDuration = 1f;
            NetworkServer.Spawn(guard);
            StartGame();
            FrameLoop.Step();
            var bubble = hud.HudPlayer1Parent.GetComponentInChildren<dradelin.Game.Narrative.HudMessageBubble>(true);
            Assert.False(bubble.gameObject.activeSelf);

            guard.SendMessage("OnChasing");
            FrameLoop.Step();
            Assert.True(bubble.gameObject.activeSelf);
            for (int i = 0; i < 6; i++) FrameLoop.Step(0.25f);
            Assert.False(bubble.gameObject.activeSelf);
        }
    }

    // A terminal with a minigame: it plays it with a user as the game's triggers do.
    public class MinigameTerminal : dradelin.Engine.Objects.Trigger
    {
        public void Play(PCController user)
        {
            currentActor = user;
            StartCoroutine(HandleMinigame(user.gameObject));
        }
    }
}
