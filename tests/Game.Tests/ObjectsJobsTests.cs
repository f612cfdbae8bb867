using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Level;
using dradelin.Engine.Objects;
using dradelin.Engine.PCG;
using dradelin.Engine.Urbanize;
using dradelin.Engine.Utility;
using dradelin.Game;
using dradelin.Game.Level;
using dradelin.Game.Actors.PC;
using dradelin.Game.Networking;
using static Game.Tests.Scenes;

namespace Game.Tests
{
    // What the level's objects (src/dradelin/Engine/Objects) do on a generated floor and on the HUD:
    // doors and firewalls, scanners on the net grid, doors switched by the server, the 3D icons and
    // medals. Engine state is static.
    [Collection("Engine")]
    public class ObjectsJobsTests : EngineTests
    {
        // A host whose local player is the agent, with the InstanceManager the networked level
        // objects are spawned through.
        static PCController Host()
        {
            var net = new GameObject("Net").AddComponent<NetworkManager>();
            net.autoCreatePlayer = false;
            Assert.NotNull(net.StartHost());
            var agent = new GameObject("Stealth");
            agent.AddComponent<NetworkIdentity>();
            agent.AddComponent<PCStealthAction>().role = NetPlayer.PCRole.Stealth;
            agent.AddComponent<PCNetwork>();
            agent.AddComponent<dradelin.Engine.InstanceManager>();
            var ctrl = agent.AddComponent<PCController>();
            PlayerData.SetPlayerController(NetPlayer.PCRole.Stealth, ctrl);
            Assert.True(NetworkServer.AddPlayerForConnection(NetworkServer.connections[0], agent, 0));
            return ctrl;
        }

        // A labelled prefab of the theme, with the given components (prefabs sit under an inactive
        // holder, so they never run).
        static ModuleAsset Module(Transform prefabs, string name, string[] labels, params Type[] components)
        {
            var go = new GameObject(name);
            go.transform.parent = prefabs;
            var tags = go.AddComponent<Labels>();
            foreach (var label in labels)
                tags.labelList.Add(new Label(label));
            foreach (var component in components)
                go.AddComponent(component);
            return go.AddComponent<ModuleAsset>();
        }

        // The mission scene with a 40x40 floor generated from the seed under a building whose generic
        // theme holds the given modules, with that many scanners per zone; the game loads the level.
        static FloorGameZone LoadFloor(int seed, int scannersPerZone, params ModuleAsset[] modules)
        {
            var managers = new GameObject("Managers");
            managers.AddComponent<GameStateManager>();
            managers.AddComponent<dradelin.Game.Utility.Layers>();
            managers.AddComponent<dradelin.Engine.Scene.PortalSceneManager>();
            var theme = ScriptableObject.CreateInstance<ModuleAssetDb>();
            theme.labelList.Add(new Label("generic"));
            foreach (var module in modules)
                Assert.True(theme.AddAsset(module));
            var gen = LevelJobsTests.MissionScene(theme, 0, scannersPerZone);
            gen.seed = seed;

            GameStates(GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
                    GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad);
            for (int i = 0; i < 600 && !gen.IsGenerated; i++)
                FrameLoop.Step();
            Assert.True(gen.IsGenerated);
            return gen.GetComponent<FloorGameZone>();
        }

        // Generating a floor whose theme has doors, a firewall door and a firewall device: the server
        // spawns the doors in the doorways; where the hacker's net goes from one subgrid to the next,
        // the border is a firewall door or a plain door with a firewall device, which joins the grid
        // of the room before the border.
        [Fact]
        public void GeneratedFloorGetsItsDoorsAndAFirewallAtEachNetSubgridBorder()
        {
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var door = Module(prefabs.transform, "Door", new[] { "generic", "door" }, typeof(NetworkIdentity), typeof(Lockable));
            var firewallDoor = Module(prefabs.transform, "FirewallDoor", new[] { "generic", "door", "firewall" }, typeof(NetworkIdentity), typeof(Lockable));
            var firewall = Module(prefabs.transform, "Firewall", new[] { "generic", "device", "firewall" }, typeof(NetworkIdentity), typeof(NetNode));
            firewall.GetComponent<NetNode>().deviceType = NetDeviceType.Firewall;
            Host();
            FloorGameZone zones = LoadFloor(7, 0, door, firewallDoor, firewall);

            // the doors are networked: the server spawns them, each at the middle of its own doorway
            var doors = UnityEngine.Object.FindObjectsOfType<Lockable>();
            Assert.NotEmpty(doors);
            Assert.All(doors, d => Assert.True(d.isServer));
            var doorways = zones.GetComponentsInChildren<dradelin.Engine.Scene.SimplePortal>()
                .Select(p => new Vector2(p.transform.position.x, p.transform.position.z)).ToList();
            var placed = doors.Select(d => new Vector2(d.transform.position.x, d.transform.position.z)).ToList();
            Assert.All(placed, p => Assert.Contains(p, doorways));
            Assert.True(doors.Length <= doorways.Count);
            int borders = zones.zones.Where(z => z.isMainPath).Sum(z => z.subSpaces.Count) - 1;
            var firewalls = UnityEngine.Object.FindObjectsOfType<NetNode>().Where(n => n.deviceType == NetDeviceType.Firewall).ToList();
            int firewallDoors = doors.Count(d => d.GetComponent<Labels>().HasLabel("firewall"));
            Assert.Equal(borders, firewalls.Count + firewallDoors);
            Assert.All(firewalls, f => Assert.Contains(f, f.GetComponentInParent<RoomGrid>().nodes));
        }

        // A hosted floor generated from the seed whose theme has a scanner (labels enemy and virtuality,
        // in cyberspace) and whose tiles ask for one scanner per zone.
        static FloorGameZone ScannerFloor(int seed)
        {
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var scanner = Module(prefabs.transform, "Scanner", new[] { "generic", "enemy", "virtuality" },
                typeof(NetworkIdentity), typeof(dradelin.Engine.Actors.ActorInteraction), typeof(dradelin.Game.AI.NPC.NPCScannerAI), typeof(dradelin.Engine.Actors.ActorController));
            scanner.GetComponent<dradelin.Engine.Actors.ActorInteraction>().dimension = GameTypes.GameSpaceEnum.Cyber;
            Host();
            return LoadFloor(seed, 1, scanner);
        }

        // Generating a floor whose theme has a scanner (labels enemy and virtuality) and whose tiles
        // ask for one scanner per zone: each zone of the main path with a net grid gets it, spawned by
        // the server in the out room of its last subgrid, and joins the floor's enemies.
        [Fact]
        public void ScannersAreSpawnedOnEachZonesNetGrid()
        {
            FloorGameZone zones = ScannerFloor(7);

            var scanners = UnityEngine.Object.FindObjectsOfType<dradelin.Game.AI.NPC.NPCScannerAI>();
            var gridZones = zones.zones.Where(z => z.isMainPath && z.m_netGrid && z.subSpaces.Count > 0).ToList();
            Assert.NotEmpty(gridZones);
            Assert.Equal(gridZones.Count, scanners.Length);
            Assert.All(scanners, s => Assert.Contains(s.transform.parent.GetComponent<CellRoom>(), gridZones.Select(z => z.subSpaces[z.subSpaces.Count - 1].outRoom)));
            Assert.Equal(scanners.OrderBy(s => s.GetInstanceID()), zones.enemies.OfType<dradelin.Game.AI.NPC.NPCScannerAI>().OrderBy(s => s.GetInstanceID()));
        }

        // A zone's net grid whose subgrids have no subspace rooms to put a scanner in spawns none, and
        // the spawning ends instead of looping.
        [Fact]
        public void ScannerSpawningEndsWhenNoSubgridHasARoom()
        {
            var grid = new GameObject("Grid").AddComponent<NetGrid>();
            grid.Register(new GameObject("NetGrid0").AddComponent<NetSubGrid>());
            var tile = ScriptableObject.CreateInstance<HacktagGameTileDesc>();
            tile.roleTileDesc = new[] { new HacktagGameTileDesc.RoleGameTileDesc(), new HacktagGameTileDesc.RoleGameTileDesc { enemyCount = 1 } };
            var spawning = (System.Collections.IEnumerator)typeof(NetGrid).GetMethod("SpawnEnemies", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(grid, new object[] { new GameObject("Scanner").transform, tile, new RNG(7), 0f });

            var run = System.Threading.Tasks.Task.Run(() => { while (spawning.MoveNext()) { } });
            Assert.True(run.Wait(5000));
        }

        // Initialising a floor with a scanner per zone gives each scanner its patrol along its subnet's
        // rooms (here rooms hold no net nodes, so no waypoints); on seed 7 the room chain of a subnet
        // comes back on itself through rooms without a hull, and the walk ends there.
        [Fact]
        public void ScannersGetTheirPatrolsWhenTheLevelIsInitialised()
        {
            FloorGameZone zones = ScannerFloor(7);

            GameStates(GameStateManager.EGameState.eGameInitialize);
            FrameLoop.Step();

            Assert.True(zones.IsGenerated);
            Assert.NotEmpty(zones.enemies);
            Assert.All(zones.enemies, s => Assert.NotNull(s.patrolWayPoints));
        }

        // A door switched by the server (as a scene's event list does) opens on every peer through
        // the RPC; switched again, it shuts.
        [Fact]
        public void TheServerSwitchesADoorOpenAndShut()
        {
            PCController agent = Host();
            new GameObject("Managers").AddComponent<GameStateManager>();
            var go = new GameObject("Door");
            go.AddComponent<NetworkIdentity>();
            var door = go.AddComponent<Openable>();
            door.dimension = GameTypes.GameSpaceEnum.Real;
            NetworkServer.Spawn(go);
            FrameLoop.Step();
            GameStates(GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart, GameStateManager.EGameState.eLobbyEnd,
                    GameStateManager.EGameState.eGameLoad, GameStateManager.EGameState.eGameInitialize);
            Assert.True(door.closed);

            door.SwitchOpen(agent.gameObject);
            for (int i = 0; i < 3; i++) FrameLoop.Step();
            Assert.True(door.opened);

            door.SwitchOpen(agent.gameObject);
            for (int i = 0; i < 3; i++) FrameLoop.Step();
            Assert.True(door.closed);
        }
    }
}
