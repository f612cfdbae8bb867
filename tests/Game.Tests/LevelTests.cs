/*
 * Builds floors, jails and net links on the engine's shared frame loop and checks what comes out.
 * Floor generation goes through the game itself: generator and zone components are attached to a
 * floor under a building, the game state is driven to eGameLoad, and frames are stepped until the
 * generator reports completion. Each test resets the frame loop first and builds all of its own
 * objects, so no test depends on another test's objects.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using dradelin.Engine.Level;
using dradelin.Engine.Objects;
using dradelin.Engine.PCG;
using dradelin.Engine.Urbanize;
using dradelin.Game;
using dradelin.Game.Level;
using dradelin.Game.Objects;
using static Game.Tests.Scenes;

namespace Game.Tests
{
    // Level generation and the level's objects: floors from a seed, jails, net links.
    [Collection("Engine")]
    public class LevelTests
    {
        // Generates a 40x40 floor from seed and returns its rooms (name and floor rect) and doorways
        // (the rooms on both sides), in tree order.
        static string[] GenerateFloor(int seed)
        {
            // Each generation begins with a reset, which lets one test call GenerateFloor three
            // times in a row and compare the results.
            FrameLoop.Reset();
            var building = new GameObject("Building").AddComponent<Building>();
            var floor = new GameObject("Floor");
            floor.tag = "Floor";
            floor.transform.parent = building.transform;
            var zones = floor.AddComponent<FloorGameZone>();
            zones.waypointPrefab = new GameObject("Waypoint");
            zones.hackerSpawnPrefab = new GameObject("HackerSpawn");
            zones.stealthSpawnPrefab = new GameObject("StealthSpawn");
            var tileDesc = ScriptableObject.CreateInstance<FloorGameTileDesc>();
            // One floor entry holding sixteen tile descriptions, each a separate instance.
            tileDesc.tilesDesc = Enumerable.Range(0, 16).Select(i => (GameTileDesc)ScriptableObject.CreateInstance<HacktagGameTileDesc>()).ToArray();
            zones.floorTilesArray = ScriptableObject.CreateInstance<FloorGameTiles>();
            zones.floorTilesArray.floorTilesDesc = new[] { tileDesc };

            var gen = floor.AddComponent<FloorGenerator>();
            gen.seed = seed;
            gen.surfaceRect = new Rect(0, 0, 40, 40);
            gen.roomGenerator = RoomPrefab("RoomPrefab");
            gen.hallwayGenerator = RoomPrefab("HallwayPrefab");
            gen.hallGenerator = RoomPrefab("HallPrefab");

            // the game loads the level on entering eGameLoad: FloorGenerator.HandleGameLoad generates the floor
            new GameObject("Managers").AddComponent<GameStateManager>();
            // The states are entered in this order, and each change must return true or the test
            // fails at once.
            foreach (var state in new[] { GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
                                          GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad })
                Assert.True(GameEvents.TriggerChangeGameState(state));
            // Generation can span many frames, so frames are stepped until IsGenerated is set, up
            // to 600; if it is still unset after that, the assertion below fails.
            for (int i = 0; i < 600 && !gen.IsGenerated; i++)
                FrameLoop.Step();

            Assert.True(gen.IsGenerated);
            var portals = floor.GetComponentsInChildren<dradelin.Engine.Scene.SimplePortal>();
            // Every portal must have both sides set; a portal that does not gives its name as the
            // failure message.
            Assert.All(portals, p => Assert.True(p.front != null && p.back != null, p.name));
            // Rooms come first, as the name plus Unity's Rect text, such as "(x:0.00, y:0.00,
            // width:4.00, height:6.00)", and portals follow as "name front | back", so any change
            // in position, size or order shows up.
            return floor.GetComponentsInChildren<CellRoom>().Select(r => r.name + " " + r.surfaceRect)
                .Concat(portals.Select(p => p.name + " " + p.front.name + " | " + p.back.name)).ToArray();
        }

        [Fact]
        public void FloorFromSeedGivesSameLayoutTwice()
        {
            string[] first = GenerateFloor(1077455);
            string[] second = GenerateFloor(1077455);

            // The layout must contain at least one hall and one jail, found by their name
            // prefixes.
            Assert.Contains(first, r => r.StartsWith("Hall-"));
            Assert.Contains(first, r => r.StartsWith("Jail-"));
            // The arrays are compared element by element, so the same seed must give the same
            // rooms in the same order.
            Assert.Equal(first, second);
            // A different seed must give a different layout.
            Assert.NotEqual(first, GenerateFloor(42));
        }

        [Fact]
        public void CaughtPlayerIsLedToTheClosestJailBackAlongThePath()
        {
            FrameLoop.Reset();
            var zones = new GameObject("Floor").AddComponent<FloorGameZone>();
            zones.surfaceRect = new Rect(0, 0, 40, 40);
            zones.GameZoneCount = 16;
            // CreateGameZones is an enumerator, and it is drained here in one go instead of across
            // frames.
            var creating = zones.CreateGameZones(7);
            while (creating.MoveNext()) { }

            // a jail room in the second zone of the path
            GameZone jailZone = zones.zones[1];
            var room = new GameObject("Jail").AddComponent<CellRoom>();
            // A 4x6 room centred on the zone's surface: with a centre of (10, 20) it runs from (8,
            // 17) to (12, 23).
            room.surfaceRect = new Rect(jailZone.surface.center - new Vector2(2, 3), new Vector2(4, 6));
            var jail = new GameObject("JailSpot").AddComponent<Jail>();
            jail.transform.parent = room.transform;
            jailZone.RegisterJail(jail);

            // caught further along the path: led back to that jail, in the middle of its floor
            Assert.Same(jail, zones.GetJail(zones.zones[3].bounds.center));
            Vector3 target = jail.GetWaypointPosition();
            // The rect's x and y become world x and z, with y at 0, each checked to three decimal
            // places.
            Assert.Equal(jailZone.surface.center.x, target.x, 3);
            Assert.Equal(jailZone.surface.center.y, target.z, 3);
            Assert.Equal(0f, target.y, 3);
        }

        static NetNode Node(string name, Vector3 position)
        {
            var go = new GameObject(name);
            go.AddComponent<UnityEngine.Networking.NetworkIdentity>();
            var node = go.AddComponent<NetNode>();
            node.deviceType = NetDeviceType.PC;
            go.transform.position = position;
            return node;
        }

        [Fact]
        public void TwoNodesOfARoomGetOneNetLink()
        {
            FrameLoop.Reset();
            new GameObject("Managers").AddComponent<dradelin.Game.Utility.Layers>();
            var grid = new GameObject("Grid").AddComponent<NetGrid>();
            NetNode pc = Node("PC", new Vector3(0, 0, 0));
            NetNode server = Node("Server", new Vector3(4, 0, 2));

            // The first link between two unconnected nodes is created and added to the grid's
            // links.
            NetLink link = NetSubGrid.CreateNetLink(pc, server, grid);

            Assert.NotNull(link);
            Assert.Contains(link, grid.Links);
            Assert.True(pc.IsConnectedTo(server));
            // Asking again with the ends swapped gives null, so a pair gets one link whichever
            // node comes first.
            Assert.Null(NetSubGrid.CreateNetLink(server, pc, grid));
        }

        [Fact]
        public void ANetLinkRedrawnOrWithZeroSegmentsKeepsWorking()
        {
            FrameLoop.Reset();
            new GameObject("Managers").AddComponent<dradelin.Game.Utility.Layers>();
            var grid = new GameObject("Grid").AddComponent<NetGrid>();
            NetNode pc = Node("PC", new Vector3(0, 0, 0));
            NetNode server = Node("Server", new Vector3(4, 0, 2));
            NetLink link = NetSubGrid.CreateNetLink(pc, server, grid);

            // redrawn within the frame, without a line prefab: one renderer again
            link.CreateRenderer();
            Assert.Single(link.GetComponentsInChildren<LineRenderer>());

            // a link whose segments are all zero-length has no direction from either end
            link.visualSegments = new NetLink.VisualLink(3, null);
            Assert.Equal(Vector3.zero, link.GetFirstSegmentDirFrom(pc));
            Assert.Equal(Vector3.zero, link.GetFirstSegmentDirFrom(server));
        }
    }
}
