using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Objects;
using dradelin.Game;
using dradelin.Game.Actors.PC;
using dradelin.Game.Networking;
using UIEventDelegate;

namespace Game.Tests
{
    // The level's objects (src/dradelin/Engine/Objects): hackable devices, doors and locks, grabbable
    // items and inventories, the alarm disabler, the hacker's net grid. Engine state is static.
    [Collection("Engine")]
    public class ObjectsTests : EngineTests
    {
        // A host with the game's managers, GUI, floor and trigger message handlers (as NetManager
        // registers them) and its two players: the local one of the given role, and the partner of the
        // other role.
        static (PCController local, PCController partner) Host(NetPlayer.PCRole localRole)
        {
            var managers = new GameObject("Managers");
            managers.AddComponent<GameStateManager>();
            managers.AddComponent<dradelin.Game.Utility.Layers>();
            managers.AddComponent<dradelin.Game.Utility.SpawnManager>();
            managers.AddComponent<dradelin.Game.Inputs.InputInterface>();
            managers.AddComponent<ScoreManager>();
            managers.AddComponent<dradelin.Engine.DebugManager>();
            var floor = new GameObject("Floor");
            floor.tag = "Floor";
            floor.AddComponent<dradelin.Engine.Level.FloorGameZone>();
            // the GUI with its roots; no scene fading
            var guiGo = new GameObject("GUI");
            guiGo.SetActive(false);
            var gui = guiGo.AddComponent<dradelin.Game.GUI.GUIManager>();
            gui.guiCamera = new GameObject("GUICamera").AddComponent<Camera>();
            gui.enabled = false;
            foreach (var root in new[] { "Splash", "MainMenu", "HUD" })
                new GameObject(root).transform.parent = guiGo.transform;
            gui.splashScreen = guiGo.transform.Find("Splash");
            gui.mainMenu = guiGo.transform.Find("MainMenu");
            gui.HUD = guiGo.transform.Find("HUD");
            guiGo.SetActive(true);
            var events = new GameObject("EventSystem");
            events.AddComponent<UnityEngine.EventSystems.EventSystem>();
            events.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();
            var net = new GameObject("Net").AddComponent<NetworkManager>();
            net.autoCreatePlayer = false;
            NetworkClient client = net.StartHost();
            Assert.NotNull(client);
            NetworkServer.RegisterHandler(56, Hackable.OnTriggerHackMessage);
            NetworkServer.RegisterHandler(54, Grabbable.OnTriggerGrabMessage);
            NetworkServer.RegisterHandler(55, Grabbable.OnTriggerDropMessage);
            NetworkServer.RegisterHandler(61, AlarmDisabler.OnTriggerStopAlarmMessage);
            client.RegisterHandler(56, Hackable.OnTriggerClientHackMessage);

            PCController local = Player(localRole);
            Assert.True(NetworkServer.AddPlayerForConnection(NetworkServer.connections[0], local.gameObject, 0));
            PCController partner = Player(localRole == NetPlayer.PCRole.Hacker ? NetPlayer.PCRole.Stealth : NetPlayer.PCRole.Hacker);
            NetworkServer.Spawn(partner.gameObject);
            // the players' spawn points; the hacker starts on his entry node
            foreach (var role in new[] { NetPlayer.PCRole.Hacker, NetPlayer.PCRole.Stealth })
            {
                var spawn = Spawned<dradelin.Game.Utility.SpawnPoint>(role + "Spawn");
                spawn.objectType = role.ToString();
                if (role == NetPlayer.PCRole.Hacker)
                    spawn.gameObject.AddComponent<NetNode>().deviceType = NetDeviceType.EntryPoint;
            }
            return (local, partner);
        }

        // A player as the game's character prefab holds it: network part, actions of its role, controller, an
        // inventory of its space; the agent also has his AI and his capsule.
        static PCController Player(NetPlayer.PCRole role)
        {
            var go = new GameObject(role.ToString());
            go.SetActive(false); // the prefab is whole before its Awake
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<PCNetwork>();
            go.AddComponent<dradelin.Game.Utility.InputHandler>();
            PCAction action = role == NetPlayer.PCRole.Hacker ? (PCAction)go.AddComponent<PCHackerAction>() : go.AddComponent<PCStealthAction>();
            action.role = role;
            action.dimension = role == NetPlayer.PCRole.Hacker ? GameTypes.GameSpaceEnum.Cyber : GameTypes.GameSpaceEnum.Real;
            var inventory = new GameObject("Inventory");
            inventory.transform.parent = go.transform;
            inventory.AddComponent<Inventory>().dimension = action.dimension;
            if (role == NetPlayer.PCRole.Stealth)
            {
                go.AddComponent<PCGamePadSettings>();
                go.AddComponent<PCStealthAI>();
                go.AddComponent<CapsuleCollider>();
                go.AddComponent<Rigidbody>();
            }
            var ctrl = go.AddComponent<PCController>();
            go.SetActive(true);
            PlayerData.SetPlayerController(role, ctrl);
            return ctrl;
        }

        // One frame for the objects' Start, then the game state machine walks through the states.
        static void ToState(params GameStateManager.EGameState[] states)
        {
            FrameLoop.Step();
            foreach (var state in states)
                Assert.True(GameEvents.TriggerChangeGameState(state));
        }

        static readonly GameStateManager.EGameState[] ToGameStart =
        {
            GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart, GameStateManager.EGameState.eLobbyEnd,
            GameStateManager.EGameState.eGameLoad, GameStateManager.EGameState.eGameInitialize, GameStateManager.EGameState.eGameStart,
        };

        static T Spawned<T>(string name, Vector3 position = default(Vector3)) where T : Component
        {
            var go = new GameObject(name);
            go.transform.position = position;
            go.AddComponent<NetworkIdentity>();
            T component = go.AddComponent<T>();
            NetworkServer.Spawn(go);
            return component;
        }

        // The hacked device's event lists: at game init the list of its starting (off) state runs once
        // and shows its screen on the interactive layer. The hacker's hack request (message 56, as the
        // HUD button sends it) reaches the server, which hacks the PC on every peer: it switches on,
        // and its on list unlocks the door it is wired to and puts its screen back on its own layer.
        [Fact]
        public void HackingADeviceRunsItsEventListWhichUnlocksItsDoor()
        {
            var (hacker, _) = Host(NetPlayer.PCRole.Hacker);
            var door = Spawned<Lockable>("Door");
            var screen = new GameObject("Screen").AddComponent<LayerChanger>();
            var pc = new GameObject("PC");
            pc.AddComponent<NetworkIdentity>();
            pc.AddComponent<NetNode>().deviceType = NetDeviceType.PC;
            var hackable = pc.AddComponent<Hackable>();
            hackable.dimension = GameTypes.GameSpaceEnum.Cyber;
            hackable.onTriggerOffEvent.List.Add(new EventDelegate(screen, "changeLayerToInteractive"));
            hackable.onTriggerOnEvent.List.Add(new EventDelegate(door, "Unlock", new EventDelegate.Parameter((object)null)));
            hackable.onTriggerOnEvent.List.Add(new EventDelegate(screen, "revertLayer"));
            NetworkServer.Spawn(pc);
            ToState(ToGameStart);
            FrameLoop.Step();
            Assert.True(door.locked);
            Assert.Equal(dradelin.Game.Utility.Layers.instance.interactive, screen.gameObject.layer);

            NetworkManager.singleton.client.Send(56, new TriggerMessage(pc, hacker.gameObject, hackable.triggerId));
            for (int i = 0; i < 3; i++) FrameLoop.Step();

            Assert.True(hackable.hacked);
            Assert.True(door.unlocked);
            Assert.Equal(0, screen.gameObject.layer);
            Assert.Equal(1, hackable.playerUseCount);
        }

        // A hack request sent while the role has no player (no user id) still hacks the device.
        [Fact]
        public void AHackRequestWithoutAUserStillHacksTheDevice()
        {
            Host(NetPlayer.PCRole.Hacker);
            var pc = new GameObject("PC");
            pc.AddComponent<NetworkIdentity>();
            pc.AddComponent<NetNode>().deviceType = NetDeviceType.PC;
            var hackable = pc.AddComponent<Hackable>();
            hackable.dimension = GameTypes.GameSpaceEnum.Cyber;
            NetworkServer.Spawn(pc);
            ToState(ToGameStart);

            NetworkManager.singleton.client.Send(56, new TriggerMessage(pc, null, hackable.triggerId));
            for (int i = 0; i < 3; i++) FrameLoop.Step();

            Assert.True(hackable.hacked);
        }

        // Moves a player's capsule and lets the physics frames run.
        static void WalkTo(PCController player, Vector3 position)
        {
            player.transform.position = position;
            for (int i = 0; i < 3; i++) FrameLoop.Step();
        }

        // A locked door that opens (Openable) once its lock (Lockable, on the server) lets the agent
        // through: only while he holds its key. Leaving, he shuts and relocks it.
        [Fact]
        public void TheAgentHoldingTheKeyOpensTheLockedDoorWhichShutsAndLocksBehindHim()
        {
            var (agent, _) = Host(NetPlayer.PCRole.Stealth);
            agent.transform.position = new Vector3(10f, 0f, 0f);
            var key = Spawned<Grabbable>("Key", new Vector3(20f, 0f, 0f));
            key.dimension = GameTypes.GameSpaceEnum.Real;
            var doorGo = new GameObject("Door");
            doorGo.SetActive(false); // the prefab's fields are set before its Awake
            doorGo.AddComponent<NetworkIdentity>();
            var volume = doorGo.AddComponent<BoxCollider>();
            volume.isTrigger = true;
            volume.size = new Vector3(2f, 2f, 2f);
            var lockable = doorGo.AddComponent<Lockable>();
            lockable.dimension = GameTypes.GameSpaceEnum.Real;
            lockable.key = key;
            var openable = doorGo.AddComponent<Openable>();
            openable.dimension = GameTypes.GameSpaceEnum.Real;
            doorGo.SetActive(true);
            NetworkServer.Spawn(doorGo);
            ToState(ToGameStart);

            WalkTo(agent, Vector3.zero);
            Assert.True(lockable.locked);
            Assert.True(openable.closed);

            WalkTo(agent, new Vector3(10f, 0f, 0f));
            Assert.True(agent.inv.AddItem(key));
            WalkTo(agent, Vector3.zero);
            Assert.True(lockable.unlocked);
            Assert.True(openable.opened);
            Assert.Equal(50, ScoreManager.instance.StealthScore); // the first opening scores

            WalkTo(agent, new Vector3(10f, 0f, 0f));
            Assert.True(lockable.locked);
            Assert.True(openable.closed);
        }

        // The HUD the objects' icons live in, put on the GUI's HUD root once the game has started (its
        // panels are left out).
        static Transform Hud()
        {
            Transform hud = dradelin.Game.GUI.GUIManager.instance.HUD;
            hud.gameObject.AddComponent<dradelin.Game.GUI.HUD>();
            return hud;
        }

        // An item the hacker can grab, with its HUD icon.
        static Grabbable Item(string name, GameObject iconPrefab)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<ObjectHudIcon>().prefabIcon = iconPrefab;
            var item = go.AddComponent<Grabbable>();
            item.dimension = GameTypes.GameSpaceEnum.Cyber;
            go.SetActive(true);
            NetworkServer.Spawn(go);
            return item;
        }

        // The hacker grabs items with his HUD buttons (messages 54 and 55): a grabbed item goes into his
        // inventory, its icon into the inventory widget. His inventory holds one: grabbing a second
        // drops the first back in the scene. Dropping the last one empties it, and its icon returns to
        // the HUD.
        [Fact]
        public void TheHackerGrabsItemsIntoHisInventoryWhichDropsTheOldestWhenFull()
        {
            var (hacker, _) = Host(NetPlayer.PCRole.Hacker);
            ToState(ToGameStart);
            Transform hud = Hud();
            var iconPrefab = new GameObject("IconPrefab");
            iconPrefab.SetActive(false);
            var inventory = hacker.GetComponentInChildren<Inventory>();
            inventory.m_itemsMaxCount = 1;
            inventory.allowExceedance = true;
            inventory.widget = new GameObject("Widget").transform;
            var first = Item("First", iconPrefab);
            var second = Item("Second", iconPrefab);
            FrameLoop.Step();
            var client = NetworkManager.singleton.client;

            client.Send(54, new TriggerMessage(first.gameObject, hacker.gameObject));
            FrameLoop.Step();
            Assert.Same(first, inventory.FindItem(first));
            Assert.Same(inventory.InvTransform, first.transform.parent);
            Assert.Same(inventory.widget, first.GetComponent<ObjectHudIcon>().icon.parent);

            client.Send(54, new TriggerMessage(second.gameObject, hacker.gameObject));
            FrameLoop.Step();
            Assert.Equal(new[] { second }, inventory.GetItemList());
            Assert.Null(first.transform.parent);
            Assert.True(first.IsTriggeredOff());

            client.Send(55, new TriggerMessage(second.gameObject, hacker.gameObject));
            FrameLoop.Step();
            Assert.Equal(0, inventory.ItemsCount);
            Assert.Null(second.transform.parent);
            Assert.Same(hud, second.GetComponent<ObjectHudIcon>().icon.parent);
        }

        // A hack that takes time (a download of 1 s on a PC) runs while the hacker holds his button:
        // let go before the end, it stops and the PC stays as it was; hacked again and held, it goes
        // through once the time is up.
        [Fact]
        public void LettingGoOfATimedHackStopsItAndTheHackerCanTryAgain()
        {
            var (hacker, _) = Host(NetPlayer.PCRole.Hacker);
            var pc = new GameObject("PC");
            pc.AddComponent<NetworkIdentity>();
            pc.AddComponent<ObjectHudIcon>();
            pc.AddComponent<NetNode>().deviceType = NetDeviceType.PC;
            var hackable = pc.AddComponent<Hackable>();
            hackable.dimension = GameTypes.GameSpaceEnum.Cyber;
            hackable.triggerOnDelay = 1f;
            NetworkServer.Spawn(pc);
            ToState(ToGameStart);
            var hackerAction = (PCHackerAction)hacker.actions;

            NetworkManager.singleton.client.Send(56, new TriggerMessage(pc, hacker.gameObject));
            for (int i = 0; i < 3; i++) FrameLoop.Step(0.25f);
            Assert.True(hackable.currentyTriggering);
            hackerAction.StopHackNetNode(pc.GetComponent<NetNode>());
            for (int i = 0; i < 3; i++) FrameLoop.Step(0.25f);
            Assert.False(hackable.currentyTriggering);
            Assert.False(hackable.hacked);

            NetworkManager.singleton.client.Send(56, new TriggerMessage(pc, hacker.gameObject));
            for (int i = 0; i < 6; i++) FrameLoop.Step(0.25f);
            Assert.True(hackable.hacked);
        }

        // An alarm raised for the agent arms the device's alarm disabler, which takes the device's hack
        // away. The agent's stop request (message 61) starts the disabler's minigame, whose result comes
        // back from his client: failed, the alarm stays armed; won, the disabler's event list disarms
        // it, and a second later the device can be hacked again.
        [Fact]
        public void TheAgentStopsTheAlarmByWinningItsMinigameAndTheDeviceComesBack()
        {
            var (_, agent) = Host(NetPlayer.PCRole.Hacker);
            var go = new GameObject("AlarmPanel");
            go.SetActive(false);
            go.AddComponent<NetworkIdentity>();
            var hackable = go.AddComponent<Hackable>();
            hackable.dimension = GameTypes.GameSpaceEnum.Cyber;
            var alarm = go.AddComponent<AlarmDisabler>();
            alarm.minigame = go.AddComponent<dradelin.Game.Objects.MinigameSelection>();
            alarm.onTriggerOnEvent.List.Add(new EventDelegate(alarm, "DisableAlarm"));
            go.SetActive(true);
            NetworkServer.Spawn(go);
            ToState(ToGameStart);
            Assert.True(hackable.enabled);
            Assert.False(alarm.enabled);

            alarm.EnableAlarm(true, null);
            FrameLoop.Step();
            Assert.False(hackable.enabled);
            Assert.True(alarm.enabled);

            foreach (bool won in new[] { false, true })
            {
                NetworkManager.singleton.client.Send(61, new TriggerMessage(go, agent.gameObject));
                FrameLoop.Step();
                Assert.True(alarm.currentyTriggering);
                alarm.OnMinigameEnd(won);
                FrameLoop.Step();
                Assert.False(alarm.currentyTriggering);
                Assert.Equal(!won, alarm.enabled);
            }
            Assert.False(hackable.enabled);
            for (int i = 0; i < 6; i++) FrameLoop.Step(0.25f);
            Assert.True(hackable.enabled);
        }

        // A device's node on the net grid, with its HUD icon.
        static NetNode Node(string name, Vector3 position)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<ObjectHudIcon>();
            var node = go.AddComponent<NetNode>();
            node.deviceType = NetDeviceType.PC;
            return node;
        }

        // The net grid of a room: the links are hidden at game init. Once shown (as a trigger's event
        // list does through NetNode.EnableNetGrid) the hacker moves from a node along its links to the
        // neighbour at each pole, and the grid's devices come on; hidden again, the links lead nowhere.
        [Fact]
        public void TheHackerMovesAlongTheGridLinksOnlyWhileTheGridIsShown()
        {
            var managers = new GameObject("Managers");
            managers.AddComponent<GameStateManager>();
            managers.AddComponent<dradelin.Game.Utility.Layers>();
            managers.AddComponent<dradelin.Engine.DebugManager>();
            var floor = new GameObject("Floor");
            floor.tag = "Floor";
            floor.AddComponent<FloorNetGrid>();
            floor.AddComponent<dradelin.Engine.Level.FloorGameZone>();
            var grid = new GameObject("Grid").AddComponent<NetGrid>();
            NetNode entry = Node("Entry", Vector3.zero);
            NetNode east = Node("East", new Vector3(4f, 0f, 0f));
            NetNode north = Node("North", new Vector3(0f, 0f, 4f));
            var device = east.gameObject.AddComponent<Connectable>();
            device.dimension = GameTypes.GameSpaceEnum.All;
            device.enabled = false;
            foreach (var node in new[] { entry, east, north })
                grid.Register(node);
            Assert.NotNull(NetSubGrid.CreateNetLink(entry, east, grid));
            Assert.NotNull(NetSubGrid.CreateNetLink(entry, north, grid));
            ToState(ToGameStart.Take(5).ToArray());
            Assert.Null(entry.GetLinkedNeighbor((int)NetNode.NeighborPole.East));

            ToState(GameStateManager.EGameState.eGameStart);
            entry.EnableNetGrid();
            Assert.Same(east, entry.GetLinkedNeighbor((int)NetNode.NeighborPole.East));
            Assert.Same(north, entry.GetLinkedNeighbor((int)NetNode.NeighborPole.North));
            Assert.Null(entry.GetLinkedNeighbor((int)NetNode.NeighborPole.West));
            Assert.Same(entry, east.GetLinkedNeighbor((int)NetNode.NeighborPole.West));
            Assert.True(device.enabled);

            entry.DisableNetGrid();
            Assert.Null(entry.GetLinkedNeighbor((int)NetNode.NeighborPole.East));
        }

        // A device connected by the server (as its event lists do) switches on on every peer through
        // the RPC, and on the host once: its on events run once for the hacker's use. Disconnected,
        // it switches off.
        [Fact]
        public void ConnectingADeviceSwitchesItOnOnceOnTheHost()
        {
            var (hacker, _) = Host(NetPlayer.PCRole.Hacker);
            var device = Spawned<Connectable>("Camera");
            device.dimension = GameTypes.GameSpaceEnum.Cyber;
            ToState(ToGameStart);

            device.Connect(hacker.gameObject);
            for (int i = 0; i < 3; i++) FrameLoop.Step();
            Assert.True(device.IsTriggeredOn());
            Assert.Equal(1, device.playerUseCount);

            device.Disconnect(hacker.gameObject);
            for (int i = 0; i < 3; i++) FrameLoop.Step();
            Assert.True(device.IsTriggeredOff());
        }
    }
}
