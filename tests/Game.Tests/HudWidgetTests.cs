using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;
using GameTypes;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Objects;
using dradelin.Game;
using dradelin.Game.Actors.PC;
using dradelin.Game.GUI;
using dradelin.Game.Networking;
using dradelin.Game.Utility;
using static Game.Tests.Scenes;

namespace Game.Tests
{
    // The HUD widgets of src/dradelin/Engine/Objects shown over the world: the 3D icon of a device
    // and the medal bar over the partner. Engine state is static, so these run one at a time.
    [Collection("Engine")]
    public class HudWidgetTests : EngineTests
    {
        // Local co-op hosted here (no socket): the agent is player 1, the hacker player 2.
        static void LocalCoop()
        {
            GameObject managers = new GameObject("Managers");
            managers.AddComponent<GameStateManager>();
            managers.AddComponent<SpawnManager>();
            managers.AddComponent<Layers>();
            managers.AddComponent<PlayerData>();
            managers.AddComponent<dradelin.Game.Inputs.InputInterface>();
            managers.AddComponent<ScoreManager>();
            managers.AddComponent<dradelin.Engine.DebugManager>();
            GameObject floor = new GameObject("Floor"); // the level the spawn points register in
            floor.tag = "Floor";
            floor.AddComponent<dradelin.Engine.Level.FloorGameZone>();
            GameObject events = new GameObject("EventSystem");
            events.AddComponent<UnityEngine.EventSystems.EventSystem>();
            events.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();
            NetworkManager net = new GameObject("Net").AddComponent<NetworkManager>();
            net.autoCreatePlayer = false;
            NetworkClient client = net.StartHost();
            Assert.NotNull(client);
            NetworkServer.RegisterHandler(56, Hackable.OnTriggerHackMessage);
            client.RegisterHandler(56, Hackable.OnTriggerClientHackMessage);
            LocalPlayer(NetPlayer.PCRole.Stealth, 0);
            LocalPlayer(NetPlayer.PCRole.Hacker, 1);
            foreach (NetPlayer.PCRole role in new[] { NetPlayer.PCRole.Hacker, NetPlayer.PCRole.Stealth })
            {
                GameObject spawn = new GameObject(role + "Spawn");
                spawn.AddComponent<NetworkIdentity>();
                spawn.AddComponent<SpawnPoint>().objectType = role.ToString();
                if (role == NetPlayer.PCRole.Hacker)
                    spawn.AddComponent<NetNode>().deviceType = NetDeviceType.EntryPoint; // the hacker starts on his entry node
                NetworkServer.Spawn(spawn);
            }
        }

        // A local player of the host as the character prefab holds him: network part, capsule, input, actions of his role, inventory, controller.
        static void LocalPlayer(NetPlayer.PCRole role, short controllerId)
        {
            GameObject go = new GameObject(role.ToString());
            go.tag = "Player";
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<PCNetwork>();
            go.AddComponent<CapsuleCollider>();
            go.AddComponent<InputHandler>();
            PCAction action = role == NetPlayer.PCRole.Hacker ? (PCAction)go.AddComponent<PCHackerAction>() : go.AddComponent<PCStealthAction>();
            action.role = role;
            action.dimension = role == NetPlayer.PCRole.Hacker ? GameSpaceEnum.Cyber : GameSpaceEnum.Real;
            Add<Inventory>(go, "Inventory").dimension = action.dimension;
            PCController ctrl = go.AddComponent<PCController>();
            PlayerData.SetPlayerController(role, ctrl);
            Assert.True(NetworkServer.AddPlayerForConnection(NetworkServer.connections[0], go, controllerId));
            FrameLoop.Step();
        }

        static NetNode Computer()
        {
            GameObject pc = new GameObject("PC");
            pc.AddComponent<NetworkIdentity>();
            NetNode node = pc.AddComponent<NetNode>();
            node.deviceType = NetDeviceType.PC;
            return node;
        }

        // One frame for the objects' Start, then the game state machine walks to the game's start.
        static void ToGameStart()
        {
            FrameLoop.Step();
            GameStates(GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
                GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad,
                GameStateManager.EGameState.eGameInitialize, GameStateManager.EGameState.eGameStart);
        }

        // A computer's 3D icon (its shader's colours, circle and texture): once started it sits at its
        // offset in the HUD's disabled colour, with the HUD's over colour on its circle; the hacker's
        // timed download of the computer fills the circle over the download's time and empties it at the end.
        [Fact]
        public void Device_3d_icon_takes_the_huds_colours_and_its_circle_follows_a_timed_hack()
        {
            HUD hud = Gui().HUD.GetComponent<HUD>();
            LocalCoop();
            NetNode node = Computer();
            ObjectHudIcon objectIcon = node.gameObject.AddComponent<ObjectHudIcon>();
            Hackable hackable = node.gameObject.AddComponent<Hackable>();
            hackable.dimension = GameSpaceEnum.Cyber;
            hackable.triggerOnDelay = 1f;
            GameObject iconGo = Child(node.gameObject, "Icon3D");
            Material shared = NewMaterial("HudIcon3D");
            shared.SetColor("_ColorIcon", Color.white);
            shared.SetColor("_ColorCircle", Color.white);
            shared.SetFloat("_Circle", 0f);
            shared.SetTexture("_MainTex", null);
            iconGo.AddComponent<MeshRenderer>().sharedMaterials = new[] { shared };
            HudIcon3D icon = iconGo.AddComponent<HudIcon3D>();
            icon.localOffset = new Vector3(0f, 2f, 0f);
            objectIcon.hudIcon3D = icon;
            NetworkServer.Spawn(node.gameObject);
            ToGameStart();
            FrameLoop.Step();
            Material material = iconGo.GetComponent<Renderer>().material;
            Assert.Equal(hud.disabledColor, icon.GetColor());
            Assert.Equal(hud.overColor, material.GetColor("_ColorCircle"));
            Assert.Equal(2f, iconGo.transform.localPosition.y, 3);

            NetworkManager.singleton.client.Send(56, new TriggerMessage(node.gameObject, PlayerData.hacker.gameObject));
            for (int i = 0; i < 3; i++) FrameLoop.Step(0.25f);
            Assert.True(hackable.currentyTriggering);
            Assert.InRange(material.GetFloat("_Circle"), 0.2f, 0.8f);
            for (int i = 0; i < 4; i++) FrameLoop.Step(0.25f);

            Assert.True(hackable.hacked);
            Assert.Equal(0f, material.GetFloat("_Circle"));
        }

        // In local co-op the hacker's medal bar over the agent follows the agent's hack of a computer:
        // the gear shows and the bar fills over the hack's time, and a successful hack hides and empties them.
        [Fact]
        public void Medal_bar_over_the_agent_fills_during_his_hack_and_clears_on_success()
        {
            Gui();
            LocalCoop();
            NetNode node = Computer();
            NetworkServer.Spawn(node.gameObject);
            PCStealthAction agent = (PCStealthAction)PlayerData.stealth.actions;
            GameObject marker = new GameObject("AgentMarker");
            HudTarget target = marker.AddComponent<HudTarget>();
            target.target = PlayerData.stealth.transform;
            target.viewer = PlayerData.hacker;
            HudMedalProgressBar bar = Add<HudMedalProgressBar>(marker, "Medal");
            bar.progressBarGO = Child(bar.gameObject, "Progress");
            bar.progressBar = bar.progressBarGO.AddComponent<Image>();
            bar.GearGO = Child(bar.gameObject, "Gear");
            bar.GearGO.SetActive(false);
            bar.backgroundElements = new[] { Add<Image>(bar.gameObject, "Background") };
            bar.borderElements = new Image[0];
            bar.itemElements = new Image[0];
            bar.backgroundColor = Color.red;
            ToGameStart();
            FrameLoop.Step();
            Assert.Same(bar, agent.hudMedalProgress);
            Assert.Equal(Color.red, bar.backgroundElements[0].color);

            agent.OnStartHack(node, 2f, 0);
            for (int i = 0; i < 4; i++) FrameLoop.Step(0.25f);
            Assert.True(bar.GearGO.activeSelf);
            Assert.True(bar.progressBarGO.activeSelf);
            Assert.InRange(bar.progressBar.fillAmount, 0.3f, 0.5f); // about 1 s of the 2 s hack

            agent.OnHackSuccess(node);

            Assert.False(bar.GearGO.activeSelf);
            Assert.False(bar.progressBarGO.activeSelf);
            Assert.Equal(0f, bar.progressBar.fillAmount);
        }
    }
}
