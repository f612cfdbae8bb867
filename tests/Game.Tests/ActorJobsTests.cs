using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using dradelin.Engine.Actors;
using dradelin.Engine.Actors.PC;
using dradelin.Game;
using dradelin.Game.Actors.PC;
using dradelin.Game.Inputs;
using dradelin.Game.Networking;
using dradelin.Game.Utility;
using static Game.Tests.PlayerActorsTests;

namespace Game.Tests
{
    // Jobs of the actors (src/dradelin/Engine/Actors, Game/Actors) that the other actor tests leave
    // out: parts switched with the game's phases, the camera following its player, the players'
    // speech bubbles, and the hacker's charge arrow. A host with the player as the
    // host's own player. Engine state is static, so these run one at a time.
    [Collection("Engine")]
    public class ActorJobsTests : EngineTests
    {
        // The scene managers the actors look up, and a host without a socket.
        static GameObject Managers()
        {
            var managers = new GameObject("Managers");
            managers.AddComponent<GameStateManager>();
            managers.AddComponent<Layers>();
            managers.AddComponent<InputInterface>();
            managers.AddComponent<dradelin.Engine.DebugManager>();
            managers.AddComponent<PlayerData>();
            managers.AddComponent<SpawnManager>();
            var net = new GameObject("Net").AddComponent<NetworkManager>();
            net.autoCreatePlayer = false;
            Assert.NotNull(net.StartHost());
            FrameLoop.Step();
            return managers;
        }

        static readonly GameStateManager.EGameState[] ToGameStart = {
            GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
            GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad,
            GameStateManager.EGameState.eGameInitialize, GameStateManager.EGameState.eGameStart };

        // A character of the given role as the host's player (controller id 0 or 1 on the host's
        // connection); addParts adds his parts before he wakes.
        static PCController Player(NetPlayer.PCRole role, short controllerId, Action<GameObject> addParts = null)
        {
            var go = new GameObject(role.ToString());
            go.SetActive(false);
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<PCNetwork>();
            var input = go.AddComponent<InputHandler>();
            if (addParts != null) addParts(go);
            if (!go.GetComponent<PCAction>())
                go.AddComponent<PCStealthAction>().role = role;
            var ctrl = go.AddComponent<PCController>();
            ctrl.inputHandler = input;
            go.SetActive(true);
            PlayerData.SetPlayerController(role, ctrl);
            Assert.True(NetworkServer.AddPlayerForConnection(NetworkServer.connections[0], go, controllerId));
            return ctrl;
        }

        // A guard's path, brain and movement run from the game's load; at its end they stop while he
        // stays in view, and when the game is terminated he is hidden too.
        [Fact]
        public void GuardPartsStopAtTheGameEndAndHideWhenItTerminates()
        {
            Managers();
            var guard = new GameObject("Guard");
            guard.AddComponent<NetworkIdentity>();
            guard.AddComponent<Seeker>();
            var path = guard.AddComponent<ActorPath>();
            guard.AddComponent<Rigidbody>();
            var movement = guard.AddComponent<ActorMovement>();
            var ai = guard.AddComponent<dradelin.Game.AI.NPC.NPCGuardAI>();
            var body = Child(guard, "Body").AddComponent<MeshRenderer>();
            var ctrl = guard.AddComponent<ActorController>();
            NetworkServer.Spawn(guard);
            GameStates(ToGameStart);
            FrameLoop.Step();
            Assert.True(path.enabled && ai.enabled && movement.enabled && body.enabled);

            Assert.True(GameEvents.TriggerChangeGameState(GameStateManager.EGameState.eGameEnd));
            Assert.False(path.enabled || ai.enabled || movement.enabled);
            Assert.True(body.enabled);

            Assert.True(GameEvents.TriggerChangeGameState(GameStateManager.EGameState.eGameTerminate));
            Assert.False(ctrl.enabled);
            Assert.False(body.enabled);
        }

        // The local agent's camera leaves him at init and follows him at the offset it had,
        // until the game ends.
        [Fact]
        public void CameraFollowsItsPlayerUntilTheGameEnds()
        {
            Managers();
            GameObject camGo = null;
            PCController agent = Player(NetPlayer.PCRole.Stealth, 0, go =>
            {
                camGo = Child(go, "Camera");
                camGo.tag = "MainCamera";
                camGo.transform.localPosition = new Vector3(0f, 10f, -10f);
                camGo.AddComponent<Camera>();
                var movement = camGo.AddComponent<dradelin.Game.Objects.CameraMovement>();
                movement.cameraNormalPos = new GameObject("NormalPos").transform;
            });
            GameStates(ToGameStart);
            for (int i = 0; i < 20; i++) FrameLoop.Step(0.1f);
            Assert.Null(camGo.transform.parent);
            Near(new Vector3(0f, 10f, -10f), camGo.transform.position, 0.05f);

            agent.transform.position = new Vector3(5f, 0f, 3f);
            for (int i = 0; i < 60; i++) FrameLoop.Step(0.1f);
            Near(new Vector3(5f, 10f, -7f), camGo.transform.position, 0.05f);

            Assert.True(GameEvents.TriggerChangeGameState(GameStateManager.EGameState.eGameEnd));
            agent.transform.position = Vector3.zero;
            for (int i = 0; i < 20; i++) FrameLoop.Step(0.1f);
            Near(new Vector3(5f, 10f, -7f), camGo.transform.position, 0.05f);
        }

        // The hacker as the host's player, on a floor's net grid of two linked computers (at the
        // origin, where he starts, and 4 units east), moving the assisted way with a charge arrow.
        static (PCHackerAction hacker, HackerArrow arrow, dradelin.Engine.Objects.NetNode entry, dradelin.Engine.Objects.NetNode east) AssistedHacker()
        {
            var floor = new GameObject("Floor");
            floor.tag = "Floor";
            floor.AddComponent<dradelin.Engine.Objects.FloorNetGrid>();
            floor.AddComponent<dradelin.Engine.Level.FloorGameZone>();
            var grid = new GameObject("Grid").AddComponent<dradelin.Engine.Objects.NetGrid>();
            var entry = GridNode("Entry", Vector3.zero, grid, go => go.AddComponent<SpawnPoint>().objectType = "Hacker");
            var east = GridNode("East", new Vector3(4f, 0f, 0f), grid);
            Assert.NotNull(dradelin.Engine.Objects.NetSubGrid.CreateNetLink(entry, east, grid));
            entry.CreateNetPinVisual();
            east.CreateNetPinVisual();
            var events = new GameObject("EventSystem");
            events.AddComponent<UnityEngine.EventSystems.EventSystem>();
            events.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();

            HackerArrow arrow = null;
            PCController ctrl = Player(NetPlayer.PCRole.Hacker, 0, go =>
            {
                var action = go.AddComponent<PCHackerAction>();
                action.role = NetPlayer.PCRole.Hacker;
                action.dimension = GameTypes.GameSpaceEnum.Cyber;
                action.movementType = PCHackerAction.MovementType.Assisted;
                var arrowGo = Child(go, "Arrow");
                var rend = arrowGo.AddComponent<MeshRenderer>();
                Material mat = Scenes.NewMaterial("Arrow");
                mat.SetFloat("_SlideArrow", 0f);
                rend.sharedMaterials = new[] { mat };
                action.moveFeedback = arrowGo.AddComponent<dradelin.Game.FX.HackerMovementFeedback>();
                action.moveFeedback.rend = rend;
                arrow = new HackerArrow(arrowGo, rend);
                arrowGo.SetActive(false);
                go.AddComponent<Seeker>();
                go.AddComponent<dradelin.Game.Actors.ActorNetPath>();
                go.AddComponent<PCHackerAI>();
                go.AddComponent<Rigidbody>();
                go.AddComponent<SphereCollider>().radius = 0.2f;
                Child(go, "Inventory").AddComponent<dradelin.Engine.Objects.Inventory>().dimension = GameTypes.GameSpaceEnum.Cyber;
                var cam = Child(go, "Camera");
                cam.tag = "MainCamera";
                cam.AddComponent<Camera>();
            });
            return ((PCHackerAction)ctrl.actions, arrow, entry, east);
        }

        sealed class HackerArrow
        {
            readonly GameObject m_go;
            readonly MeshRenderer m_rend;
            public HackerArrow(GameObject go, MeshRenderer rend) { m_go = go; m_rend = rend; }
            public bool Shown { get { return m_go.activeSelf; } }
            public float Progress { get { return m_rend.material.GetFloat("_SlideArrow"); } }
            public Vector3 Position { get { return m_go.transform.position; } }
        }

        // Pushing toward the next computer, the hacker's arrow shows at his node and fills over the
        // charge (moveFeedbackDistance / walkSpeed), then hides and he goes on to the computer.
        // Letting go before the charge is full takes him back to the node he left.
        [Fact]
        public void AssistedHackerMoveChargesItsArrowAndCancelsWhenLetGo()
        {
            Managers();
            var (hacker, arrow, entry, east) = AssistedHacker();
            GameStates(ToGameStart);
            entry.EnableNetGrid();
            FrameLoop.Step();
            Assert.Same(entry, hacker.SelectedNode);
            Assert.False(arrow.Shown);
            string vertical = hacker.m_pcCtrl.inputHandler.vertical;

            Input.SetAxis(vertical, 1f);
            FrameLoop.Step(0.1f);
            Assert.True(arrow.Shown);
            Assert.InRange(arrow.Progress, 0.1f, 0.9f);
            Near(Vector3.zero, arrow.Position, 0.01f);
            for (int i = 0; i < 6; i++) FrameLoop.Step(0.1f);
            Assert.False(arrow.Shown);
            Assert.Equal(0f, arrow.Progress);
            Input.SetAxis(vertical, 0f);
            for (int i = 0; i < 20; i++) FrameLoop.Step(0.1f);
            Near(new Vector3(4f, 0f, 0f), hacker.transform.position, 0.01f);
            Assert.Same(east, hacker.SelectedNode);

            Input.SetAxis(vertical, -1f);
            FrameLoop.Step(0.1f);
            Assert.True(arrow.Shown);
            Assert.True(hacker.transform.position.x < 3.9f);
            Input.SetAxis(vertical, 0f);
            for (int i = 0; i < 10; i++) FrameLoop.Step(0.1f);
            Assert.False(arrow.Shown);
            Near(new Vector3(4f, 0f, 0f), hacker.transform.position, 0.01f);
            Assert.Same(east, hacker.SelectedNode);
        }

        // Both players with their speech lines, and the in-game chat panel that gives each of them
        // a bubble (as the HUD's prefab holds it): the agent is the host's first player, the hacker
        // its second.
        static (PCController agent, dradelin.Game.Narrative.HudMessageBubble[] bubbles) TalkingPlayers(GameObject managers)
        {
            managers.AddComponent<dradelin.Game.ExternalFiles.ExternalFilesManager>();
            managers.AddComponent<dradelin.Game.ExternalFiles.CommunicationBubbleFile>();
            managers.AddComponent<CommunicationManager>().dialogProbalbility = 1f;
            PCController agent = Player(NetPlayer.PCRole.Stealth, 0, go => go.AddComponent<PCDialog>().communicationDialogs = new string[0]);
            Player(NetPlayer.PCRole.Hacker, 1, go =>
            {
                go.AddComponent<PCAction>().role = NetPlayer.PCRole.Hacker;
                go.AddComponent<PCDialog>().communicationDialogs = new string[0];
            });
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var bubble = Child(prefabs, "Bubble");
            bubble.AddComponent<RectTransform>();
            bubble.AddComponent<dradelin.Game.Narrative.HudMessageBubble>().messageText = bubble.AddComponent<UnityEngine.UI.Text>();
            var panel = new GameObject("Player1Panels");
            var chat = Child(panel, "QuickChat").AddComponent<dradelin.Game.GUI.HudIngameInteractionMessage>();
            chat.messageGO = bubble;
            chat.panelAnim = chat.gameObject.AddComponent<Animator>();
            chat.commTexts = new UnityEngine.UI.Text[0];
            chat.pcCtrl = agent;
            GameStates(ToGameStart);
            FrameLoop.Step();
            return (agent, panel.GetComponentsInChildren<dradelin.Game.Narrative.HudMessageBubble>(true));
        }

        // Put in jail, the agent says one of his in-jail lines in his bubble; answerTime later the
        // hacker answers in his (the answer of the same line id in the hacker's table), and each
        // bubble closes after bubbleDuration.
        [Fact]
        public void JailedAgentComplainsAndTheHackerAnswers()
        {
            var (agent, bubbles) = TalkingPlayers(Managers());
            Assert.Equal(2, bubbles.Length);
            Assert.All(bubbles, b => Assert.False(b.gameObject.activeSelf));
            var bubbleFile = dradelin.Game.ExternalFiles.CommunicationBubbleFile.instance;
            var lines = bubbleFile.stealthDialogPool.InJail.Select(d => dradelin.Game.ExternalFiles.ExternalFilesManager.FindTextFromTag(d.Dialog)).ToList();
            var answers = bubbleFile.hackerDialogPool.InJail.Select(d => dradelin.Game.ExternalFiles.ExternalFilesManager.FindTextFromTag(d.Answer)).ToList();

            GameEvents.TriggerPlayerInJail(agent);
            FrameLoop.Step();
            var said = Assert.Single(bubbles, b => b.gameObject.activeSelf);
            Assert.Contains(said.messageText.text, lines);
            int id = lines.IndexOf(said.messageText.text);
            for (int i = 0; i < 8; i++) FrameLoop.Step(0.25f);
            var answered = Assert.Single(bubbles, b => b != said && b.gameObject.activeSelf);
            Assert.Equal(answers[id], answered.messageText.text);
            for (int i = 0; i < 12; i++) FrameLoop.Step(0.25f);
            Assert.All(bubbles, b => Assert.False(b.gameObject.activeSelf));
        }
    }
}
