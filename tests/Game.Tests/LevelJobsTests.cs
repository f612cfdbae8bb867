using System;
using System.Linq;
using UnityEngine;
using Xunit;
using dradelin.Core;
using dradelin.Engine.Level;
using dradelin.Engine.Objects;
using dradelin.Engine.PCG;
using dradelin.Engine.Scene;
using dradelin.Engine.Urbanize;
using dradelin.Game;
using dradelin.Game.Level;
using static Game.Tests.Scenes;

namespace Game.Tests
{
    // What the generated level does for the game (src/dradelin/Engine/{Urbanize,PCG,Level},
    // src/dradelin/Game/Level) beyond the floor layout itself: loading and initialising the level,
    // its zones, rooms and jails at run time. Engine state is static.
    [Collection("Engine")]
    public class LevelJobsTests : EngineTests
    {
        static readonly GameStateManager.EGameState[] ToGameLoad =
        {
            GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
            GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad,
        };

        // The mission scene: the managers, the path finder and the portal culling manager, and a
        // 40x40 floor to generate from the seed under its building (with the generic theme given and
        // that many guards per zone); then the game loads the level.
        static FloorGameZone LoadFloor(int seed, ModuleAssetDb genericTheme = null, int guardsPerZone = 0)
        {
            var managers = new GameObject("Managers");
            managers.AddComponent<GameStateManager>();
            managers.AddComponent<PortalSceneManager>();
            FloorGenerator gen = MissionScene(genericTheme, guardsPerZone);
            gen.seed = seed;

            GameStates(ToGameLoad);
            for (int i = 0; i < 600 && !gen.IsGenerated; i++)
                FrameLoop.Step();
            Assert.True(gen.IsGenerated);
            return gen.GetComponent<FloorGameZone>();
        }

        // The mission scene's objects: the path finder and a 40x40 floor under its building, to
        // generate when the game loads (with the generic theme given and that many guards and scanners
        // per zone).
        internal static FloorGenerator MissionScene(ModuleAssetDb genericTheme = null, int guardsPerZone = 0, int scannersPerZone = 0)
        {
            new GameObject("AStar").AddComponent<AstarPath>();
            var building = new GameObject("Building").AddComponent<Building>();
            building.genericTheme = genericTheme;
            var floor = new GameObject("Floor");
            floor.tag = "Floor";
            floor.transform.parent = building.transform;
            var zones = floor.AddComponent<FloorGameZone>();
            zones.waypointPrefab = new GameObject("Waypoint");
            zones.hackerSpawnPrefab = new GameObject("HackerSpawn");
            zones.stealthSpawnPrefab = new GameObject("StealthSpawn");
            var tileDesc = ScriptableObject.CreateInstance<FloorGameTileDesc>();
            tileDesc.tilesDesc = Enumerable.Range(0, 16).Select(i =>
            {
                var tile = ScriptableObject.CreateInstance<HacktagGameTileDesc>();
                tile.roleTileDesc = new[] { new HacktagGameTileDesc.RoleGameTileDesc { enemyCount = guardsPerZone }, new HacktagGameTileDesc.RoleGameTileDesc { enemyCount = scannersPerZone } };
                return (GameTileDesc)tile;
            }).ToArray();
            zones.floorTilesArray = ScriptableObject.CreateInstance<FloorGameTiles>();
            zones.floorTilesArray.floorTilesDesc = new[] { tileDesc };
            var gen = floor.AddComponent<FloorGenerator>();
            gen.surfaceRect = new Rect(0, 0, 40, 40);
            gen.roomGenerator = RoomPrefab("RoomPrefab");
            gen.hallwayGenerator = RoomPrefab("HallwayPrefab");
            gen.hallGenerator = RoomPrefab("HallPrefab");
            return gen;
        }

        // Rooms allowed down to 2x2 while a door needs 3 wide: on seed 7 several rooms can get no door
        // to any neighbour; each is logged as unreachable and dropped, and the floor still finishes.
        [Fact]
        public void AFloorWithSeveralRoomsThatCannotGetADoorStillFinishesGenerating()
        {
            var managers = new GameObject("Managers");
            managers.AddComponent<GameStateManager>();
            managers.AddComponent<PortalSceneManager>();
            FloorGenerator gen = MissionScene();
            gen.seed = 7;
            gen.minRoomWidth = 2;
            gen.minRoomArea = 4;
            var log = new System.IO.StringWriter();
            var stderr = Console.Error;
            Console.SetError(log);
            try
            {
                // bounded: with no step delay a room queue that never empties freezes the frame
                var loading = System.Threading.Tasks.Task.Run(() =>
                {
                    GameStates(ToGameLoad);
                    for (int i = 0; i < 600 && !gen.IsGenerated; i++)
                        FrameLoop.Step();
                });
                Assert.True(loading.Wait(10000), "floor generation hangs");
            }
            finally
            {
                Console.SetError(stderr);
            }

            Assert.True(gen.IsGenerated);
            Assert.True(log.ToString().Split('\n').Count(l => l.Contains("completely unreachable room")) >= 2);
        }

        // Initialising the generated level: the net grid's subspaces are all closed and kept by their
        // zones, one has the jail split off its spare room, the level reports itself initialised, and
        // the portal culling sees the hall's sector from a camera standing in the hall.
        [Fact]
        public void TheLoadedFloorIsInitialisedAndItsSectorsAreSeenByTheCamera()
        {
            FloorGameZone zones = LoadFloor(7);
            CellRoom hall = zones.FloorGen.GetHall().instance.GetComponent<CellRoom>();
            var eye = new GameObject("Camera");
            eye.transform.position = new Vector3(hall.surfaceRect.center.x, 1f, hall.surfaceRect.center.y);
            var culling = eye.AddComponent<PortalCulling>();
            culling.cam = eye.AddComponent<Camera>();
            int inits = 0;
            GameEvents.GameEvent onInit = () => inits++;
            GameEvents.LevelIsInit += onInit;
            try
            {
                GameStates(GameStateManager.EGameState.eGameInitialize);
                FrameLoop.Step();
            }
            finally
            {
                GameEvents.LevelIsInit -= onInit;
            }

            Assert.Equal(1, inits);
            Assert.True(zones.IsGenerated);
            var subspaces = zones.GetComponentsInChildren<NetSubSpace>();
            Assert.NotEmpty(subspaces);
            Assert.All(subspaces, s => { Assert.Contains(s, s.zone.subSpaces); Assert.NotNull(s.inRoom); Assert.NotNull(s.outRoom); });
            Assert.Contains(subspaces, s => s.jailRoom);
            Assert.Same(hall.GetComponent<SimpleSector>(), culling.currentSector);
        }

        // A room on the floor with its waypoints (as RoomGenerator gives them) at the given x.
        static RoomGameZone Room(string name, float x)
        {
            var go = new GameObject(name);
            go.transform.position = new Vector3(x, 0f, 0f);
            var room = go.AddComponent<RoomGameZone>();
            room.room = go.AddComponent<CellRoom>();
            room.waypoints = new[] { -1f, 1f }.Select(z => new GameObject(name + z).transform).ToArray();
            foreach (var waypoint in room.waypoints)
                waypoint.position = new Vector3(x, 0f, float.Parse(waypoint.name.Substring(name.Length)));
            return room;
        }

        // At level init each guard spawned on the floor gets its patrol: a guard standing in the first
        // room of its subspace patrols his room's waypoints then those of the next room of the
        // subspace (through the room's out portal), and starts on his first waypoint.
        [Fact]
        public void AGuardInTheFirstRoomOfItsSubspacePatrolsItAndTheNextRoom()
        {
            new GameObject("Managers").AddComponent<GameStateManager>();
            var zones = new GameObject("Floor").AddComponent<FloorGameZone>();
            zones.surfaceRect = new Rect(0, 0, 40, 40);
            zones.GameZoneCount = 16;
            var creating = zones.CreateGameZones(7);
            while (creating.MoveNext()) { }
            RoomGameZone before = Room("Before", 0f), first = Room("First", 10f), next = Room("Next", 20f);
            first.inRoom = before;
            first.outRoom = next;
            var subspace = new GameObject("NetGrid0").AddComponent<NetSubSpace>();
            subspace.Add(first.room);
            subspace.Add(next.room);
            subspace.inRoom = first.room;
            subspace.outRoom = next.room;
            var guardGo = new GameObject("Guard");
            guardGo.AddComponent<UnityEngine.Networking.NetworkIdentity>();
            guardGo.AddComponent<dradelin.Engine.Actors.ActorInteraction>().dimension = GameTypes.GameSpaceEnum.Real;
            var guard = guardGo.AddComponent<dradelin.Game.AI.NPC.NPCGuardAI>();
            guardGo.AddComponent<dradelin.Engine.Actors.ActorController>();
            guardGo.transform.parent = first.transform;
            zones.enemies.Add(guard);
            FrameLoop.Step();

            GameStates(ToGameLoad);
            GameStates(GameStateManager.EGameState.eGameInitialize);

            Assert.Equal(new[] { "First-1", "First1", "Next-1", "Next1" }, guard.patrolWayPoints.Select(w => w.name));
            Assert.Equal(first.waypoints[0].position, guard.transform.position);
        }

        // A floor saved already generated is not generated again: loading it rebuilds the cells from
        // its rooms and reports the level loaded. A node spawned afterwards over the network (its
        // spawn message names the cell and the "Modules" group) finds its room by key, goes under the
        // room's modules and joins the room's grid.
        [Fact]
        public void AFloorSavedGeneratedIsLoadedFromItsRoomsAndSpawnedNodesFindTheirRoom()
        {
            new GameObject("Managers").AddComponent<GameStateManager>();
            var building = new GameObject("Building").AddComponent<Building>();
            var floor = new GameObject("Floor");
            floor.SetActive(false);
            floor.tag = "Floor";
            floor.transform.parent = building.transform;
            var zones = floor.AddComponent<FloorGameZone>();
            var gen = floor.AddComponent<FloorGenerator>();
            gen.m_isGenerated = true;
            // the scene's serialized reference from the zones to their generator
            typeof(FloorGameZone).GetField("floorGen", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(zones, gen);
            var roomGo = new GameObject("Room-0x00000002-0001");
            roomGo.transform.parent = floor.transform;
            var room = roomGo.AddComponent<CellRoom>();
            room.key = roomGo.name.GetStableHashCode();
            room.surfaceRect = new Rect(0f, 0f, 6f, 4f);
            var grid = roomGo.AddComponent<RoomGrid>();
            var modules = new GameObject("Modules").transform;
            modules.parent = roomGo.transform;
            floor.SetActive(true);
            int loaded = 0;
            GameEvents.GameEvent onLoaded = () => loaded++;
            GameEvents.LevelIsLoaded += onLoaded;
            try
            {
                GameStates(ToGameLoad);
            }
            finally
            {
                GameEvents.LevelIsLoaded -= onLoaded;
            }
            Assert.Equal(1, loaded);
            Assert.Same(roomGo, floor.GetComponentInChildren<CellRoom>().gameObject);

            var nodeGo = new GameObject("Camera");
            nodeGo.AddComponent<UnityEngine.Networking.NetworkIdentity>();
            var node = nodeGo.AddComponent<NetNode>();
            node.deviceType = NetDeviceType.ConnectedDevice;
            nodeGo.SendMessage("OnInstanceSpawnFinished", new object[] { room.key, "Modules".GetStableHashCode() });

            Assert.Same(modules, nodeGo.transform.parent);
            Assert.Contains(node, grid.nodes);
        }

        static dradelin.Game.Objects.Jail JailIn(GameZone zone)
        {
            var room = new GameObject("Jail").AddComponent<CellRoom>();
            room.surfaceRect = new Rect(zone.surface.center - new Vector2(2, 2), new Vector2(4, 4));
            var jail = new GameObject("JailSpot").AddComponent<dradelin.Game.Objects.Jail>();
            jail.transform.parent = room.transform;
            zone.RegisterJail(jail);
            return jail;
        }

        // The floor's 16 zones: the first half, in order, is the main path, each zone next to the one
        // before it on the grid. When the game starts the first jail along the path is the current
        // one, where a player caught before any jail is taken. Unloading the game forgets the zones.
        [Fact]
        public void TheGameStartsWithTheFirstJailOfTheMainPathAndUnloadingForgetsTheZones()
        {
            new GameObject("Managers").AddComponent<GameStateManager>();
            var zones = new GameObject("Floor").AddComponent<FloorGameZone>();
            zones.surfaceRect = new Rect(0, 0, 40, 40);
            zones.GameZoneCount = 16;
            var creating = zones.CreateGameZones(42);
            while (creating.MoveNext()) { }

            var path = zones.zones.Take(8).ToList();
            Assert.All(path, z => Assert.True(z.isMainPath));
            Assert.All(zones.zones.Skip(8), z => Assert.False(z.isMainPath));
            for (int i = 1; i < path.Count; i++)
            {
                Assert.Same(path[i], path[i - 1].nextZone);
                Assert.Same(path[i - 1], path[i].prevZone);
                int dx = (int)path[i].hilbertAxes[0] - (int)path[i - 1].hilbertAxes[0], dy = (int)path[i].hilbertAxes[1] - (int)path[i - 1].hilbertAxes[1];
                Assert.Equal(1, Math.Abs(dx) + Math.Abs(dy));
            }

            JailIn(path[5]);
            dradelin.Game.Objects.Jail first = JailIn(path[2]);
            GameStates(ToGameLoad);
            GameStates(GameStateManager.EGameState.eGameInitialize, GameStateManager.EGameState.eGameStart);
            Assert.Same(first, zones.GetJail(path[0].bounds.center));

            GameStates(GameStateManager.EGameState.eGameEnd, GameStateManager.EGameState.eGameTerminate, GameStateManager.EGameState.eGameUnload);
            Assert.Empty(zones.zones);
        }

        // A guard walking through a zone and into one of its rooms (trigger volumes): the zone counts
        // him among its guards and the room tells him where he is, with its zone and its net grid;
        // he leaves and the zone drops him. A device of the room's grid that is the zone's IDS is
        // known to the zone.
        [Fact]
        public void ZonesAndRoomsKnowTheGuardsInsideAndTheZoneItsIDS()
        {
            var layers = new GameObject("Managers").AddComponent<dradelin.Game.Utility.Layers>();
            GameZone zone = GameZone.Create(0, 0, 1, new Vector3(10f, 3f, 10f), new Vector3(5f, 0f, 5f));
            var zoneGrid = zone.gameObject.AddComponent<NetGrid>();
            var roomGo = new GameObject("Room");
            roomGo.transform.position = new Vector3(5f, 1.5f, 5f);
            roomGo.AddComponent<BoxCollider>().isTrigger = true;
            roomGo.GetComponent<BoxCollider>().size = new Vector3(4f, 3f, 4f);
            var room = roomGo.AddComponent<RoomGameZone>();
            var roomGrid = roomGo.AddComponent<RoomGrid>();
            zone.RegisterRoom(room);
            var subGrid = new GameObject("NetGrid0").AddComponent<NetSubGrid>();
            zoneGrid.Register(subGrid);
            subGrid.Register(roomGrid);
            var ids = new GameObject("IDS");
            ids.AddComponent<UnityEngine.Networking.NetworkIdentity>();
            var idsNode = ids.AddComponent<NetNode>();
            idsNode.deviceType = NetDeviceType.IDS;
            roomGrid.Register(idsNode);
            Assert.Same(idsNode, zone.IDS);

            var guard = new GameObject("Guard");
            guard.layer = layers.enemy;
            guard.transform.position = new Vector3(-20f, 0f, 0f);
            guard.AddComponent<CapsuleCollider>();
            guard.AddComponent<Rigidbody>();
            var interaction = guard.AddComponent<dradelin.Engine.Actors.ActorInteraction>();
            var guardCtrl = guard.AddComponent<dradelin.Engine.Actors.ActorController>();
            FrameLoop.Step();

            guard.transform.position = new Vector3(5f, 1f, 5f);
            FrameLoop.Step();
            Assert.Equal(new[] { guardCtrl }, zone.enemyCtrls);
            Assert.Same(room, interaction.CurrentRoomZone);
            Assert.Same(roomGrid, interaction.CurrentRoomGrid);
            Assert.Same(zone, interaction.CurrentGameZone);

            guard.transform.position = new Vector3(-20f, 0f, 0f);
            FrameLoop.Step();
            Assert.Empty(zone.enemyCtrls);
        }

        // A theme (module database) takes only the modules carrying its labels.
        static ModuleAssetDb Theme(string label, params ModuleAsset[] modules)
        {
            var theme = ScriptableObject.CreateInstance<ModuleAssetDb>();
            theme.labelList.Add(new dradelin.Engine.Utility.Label(label));
            foreach (var module in modules)
                theme.AddAsset(module);
            return theme;
        }

        // A labelled module prefab (prefabs sit under an inactive holder, so they never run).
        static ModuleAsset Module(Transform prefabs, string name, params string[] labels)
        {
            var go = new GameObject(name);
            go.transform.parent = prefabs;
            var tags = go.AddComponent<dradelin.Engine.Utility.Labels>();
            foreach (var label in labels)
                tags.labelList.Add(new dradelin.Engine.Utility.Label(label));
            return go.AddComponent<ModuleAsset>();
        }

        // The generator asks its building for prefabs by labels: the building's own (specific) theme
        // answers first, and the generic theme when the specific one has nothing with those labels.
        [Fact]
        public void ThemedPrefabsComeFromTheBuildingThemeBeforeTheGenericOne()
        {
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var officeDoor = Module(prefabs.transform, "OfficeDoor", "office", "door");
            var plainDoor = Module(prefabs.transform, "PlainDoor", "generic", "door");
            var guard = Module(prefabs.transform, "Guard", "generic", "enemy", "reality");
            var building = new GameObject("Building").AddComponent<Building>();
            building.specificTheme = Theme("office", officeDoor, guard);
            building.genericTheme = Theme("generic", plainDoor, guard);

            Assert.Same(officeDoor.transform, building.GetPrefabFromTheme(new dradelin.Engine.Utility.Label("door")));
            Assert.Same(guard.gameObject, building.GetPrefabObjectFromTheme(new dradelin.Engine.Utility.Label("enemy"), new dradelin.Engine.Utility.Label("reality")));
            Assert.Null(building.GetPrefabFromTheme(new dradelin.Engine.Utility.Label("firewall")));
        }

        // Generating a floor whose theme has a guard (labels enemy and reality) and whose tiles ask
        // for two guards per zone: each zone of the main path gets its two, put at the middle of the
        // out room of a subspace and then of its in room, in the room.
        [Fact]
        public void GuardsAreSpawnedInTheSubspaceRoomsOfEachZoneOfTheMainPath()
        {
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var guard = Module(prefabs.transform, "Guard", "generic", "enemy", "reality");
            FloorGameZone zones = LoadFloor(7, Theme("generic", guard), 2);

            var pathZones = zones.zones.Where(z => z.isMainPath && z.subSpaces.Count > 0).ToList();
            Assert.NotEmpty(pathZones);
            foreach (GameZone zone in pathZones)
            {
                NetSubSpace last = zone.subSpaces[zone.subSpaces.Count - 1];
                foreach (CellRoom room in new[] { last.outRoom, last.inRoom })
                {
                    var spawned = room.transform.Cast<Transform>().Where(t => t.name == "Guard(Clone)").ToList();
                    Assert.NotEmpty(spawned);
                    Assert.Equal(room.surfaceRect.center, new Vector2(spawned[0].position.x, spawned[0].position.z));
                }
            }
            Assert.Equal(2 * pathZones.Count, zones.GetComponentsInChildren<Transform>().Count(t => t.name == "Guard(Clone)"));
        }
    }
}
