/*
 * Builds small scenes from new GameObjects and drives them with GameStates and FrameLoop.Step, so
 * components get their start and update calls before the asserts. The tests cover the Singleton
 * lookup, the keyboard/pad switch events, the boot-scene fallback, instance spawning, seen music,
 * spawn points and portal culling. Managers are added before the components that depend on them.
 * Static GameEvents handlers are removed in finally blocks, so a failed assert leaves no
 * subscriber behind for the next test in the shared Engine collection.
 */
using dradelin.Core;
using dradelin.Engine.Scene;
using dradelin.Game;
using dradelin.Game.Inputs;
using dradelin.Game.Utility;
using UnityEngine;
using Xunit;
using static Game.Tests.Scenes;

namespace Game.Tests
{
    // The shared core driven by the game state machine: managers (Singleton), the device switch,
    // portal culling. Engine state is static, so these run one at a time.
    [Collection("Engine")]
    public class CoreStateTests : EngineTests
    {
        /// <summary>
        /// States from the main menu up to initialisation, in the order the state machine walks
        /// them; tests that need later states pass those in a second GameStates call.
        /// </summary>
        static readonly GameStateManager.EGameState[] ToGameInitialize =
        {
            GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart, GameStateManager.EGameState.eLobbyEnd,
            GameStateManager.EGameState.eGameLoad, GameStateManager.EGameState.eGameInitialize,
        };

        [Fact]
        public void Singleton_finds_the_scene_manager_and_forgets_it_when_destroyed()
        {
            GameObject managers = new GameObject("Managers");
            // The GameStateManager is what the GameStates calls below step through, so it must
            // exist before they run.
            managers.AddComponent<GameStateManager>();
            Layers layers = managers.AddComponent<Layers>();

            // The Singleton lookup returns the component just added, with no registration call in
            // between.
            Assert.Same(layers, Singleton<Layers>.instance);
            Assert.True(Layers.HasInstance());
            Assert.Equal(LayerMask.NameToLayer("player"), layers.player);

            // Layers drops itself when the game unloads.
            GameStates(ToGameInitialize);
            // Unload is reached only after start, end and terminate, walked in that order.
            GameStates(GameStateManager.EGameState.eGameStart, GameStateManager.EGameState.eGameEnd,
                        GameStateManager.EGameState.eGameTerminate, GameStateManager.EGameState.eGameUnload);
            // The check runs after one extra frame following the unload state.
            FrameLoop.Step();

            Assert.False(Layers.HasInstance());
        }

        [Fact]
        public void MouseDetection_raises_the_device_switch_events()
        {
            // The InputInterface is created on a Managers object before MouseDetection exists.
            new GameObject("Managers").AddComponent<InputInterface>();
            MouseDetection detection = new GameObject("PlayerData").AddComponent<MouseDetection>();
            // The handlers are kept in locals so the same delegate instances can be removed in
            // finally.
            int toJoystick = 0, toKeyboard = 0;
            GameEvents.SwitchEvent onJoystick = () => toJoystick++;
            GameEvents.SwitchEvent onKeyboard = () => toKeyboard++;
            GameEvents.SwitchToJoystick += onJoystick;
            GameEvents.SwitchToKeyboard += onKeyboard;
            try
            {
                // The axis stays at 1 for both frames, yet SwitchToJoystick is counted once, so
                // the event fires on the change of state, not on every frame with input.
                Input.SetAxis("Move_Horizontal_P1", 1f);
                FrameLoop.Step();
                FrameLoop.Step();
                Assert.Equal(MouseDetection.eInputState.Controller, detection.m_State);
                Assert.Equal(1, toJoystick);

                // Releasing the axis and pressing W switches back within a single frame and raises
                // SwitchToKeyboard once.
                Input.SetAxis("Move_Horizontal_P1", 0f);
                Input.SetKey(KeyCode.W, true);
                FrameLoop.Step();
                Assert.Equal(MouseDetection.eInputState.KeyBoard, detection.m_State);
                Assert.Equal(1, toKeyboard);
            }
            finally
            {
                GameEvents.SwitchToJoystick -= onJoystick;
                GameEvents.SwitchToKeyboard -= onKeyboard;
            }
        }

        [Fact]
        public void CheckLevel_loads_the_boot_scene_when_the_managers_are_missing()
        {
            bool booted = false;
            // When the Boot scene is loaded, its builder sets the flag and creates the
            // GameStateManager. HasInstance then shows the managers came from that load.
            FrameLoop.AddScene("Boot", () => { booted = true; new GameObject("Managers").AddComponent<GameStateManager>(); });
            // The level has a CheckLevel but no GameStateManager. The two frames give the check
            // time to run and the Boot scene time to load.
            new GameObject("Level").AddComponent<CheckLevel>();
            FrameLoop.Step();
            FrameLoop.Step();

            Assert.True(booted);
            Assert.True(GameStateManager.HasInstance());
        }

        /// <summary>
        /// Receives the OnInstanceSpawnFinished message on the spawned copy and keeps its argument
        /// array for the asserts.
        /// </summary>
        class SpawnRecorder : MonoBehaviour
        {
            public object[] args;
            void OnInstanceSpawnFinished(object[] spawnArgs) { args = spawnArgs; }
        }

        [Fact]
        public void InstanceManager_spawns_a_local_prefab_and_tells_it_its_cell_and_group()
        {
            GameObject prefab = new GameObject("Lamp");
            prefab.AddComponent<SpawnRecorder>();
            GameObject cell = new GameObject("Cell");
            Transform modules = new GameObject("Modules").transform;
            // Modules sits under Cell so that it can be found through the cell's transform.
            modules.parent = cell.transform;

            // The value 7 and the stable hash of "Modules" come back in the message's arguments in
            // that order. The returned transform is the spawned copy, which gets the given name
            // instead of the prefab's.
            Transform lamp = dradelin.Engine.InstanceManager.Spawn(prefab.transform, new Vector3(1f, 0f, 2f), Quaternion.identity,
                                                                  new Vector3(2f, 2f, 2f), 7, "Modules".GetStableHashCode(), "Lamp 1");

            Assert.Equal("Lamp 1", lamp.name);
            Assert.Equal(new Vector3(1f, 0f, 2f), lamp.position);
            Assert.Equal(new Vector3(2f, 2f, 2f), lamp.localScale);
            object[] args = lamp.GetComponent<SpawnRecorder>().args;
            Assert.Equal(7, (int)args[0]);
            // The group key names the cell's child the receivers parent the object under.
            Assert.Same(modules, cell.transform.Find((int)args[1]));
        }

        [Fact]
        public void AudioManager_plays_seen_music_on_the_first_sighting_only_in_its_spaces()
        {
            dradelin.Engine.Audio.AudioManager audio = new GameObject("Managers").AddComponent<dradelin.Engine.Audio.AudioManager>();
            // Only the real space is followed, so Cyber sightings do not change the music.
            audio.threatDimension = GameTypes.GameSpaceEnum.Real;

            // A guard of the hacker's space is not counted while only the real space is followed.
            audio.IncSeen(GameTypes.GameSpaceEnum.Cyber);
            Assert.False(audio.ChangeForSeen(GameTypes.GameSpaceEnum.Cyber));

            // The first Real sighting raises the count from 0 to 1. ChangeForSeen is then true,
            // and ChangeForNormal stays false while a guard still sees.
            audio.IncSeen(GameTypes.GameSpaceEnum.Real);
            Assert.True(audio.ChangeForSeen(GameTypes.GameSpaceEnum.Real));
            Assert.False(audio.ChangeForNormal(GameTypes.GameSpaceEnum.Real));

            // The count drops from 1 back to 0, and only then does ChangeForNormal turn true.
            audio.DecSeen(GameTypes.GameSpaceEnum.Real);
            Assert.True(audio.ChangeForNormal(GameTypes.GameSpaceEnum.Real));
        }

        [Fact]
        public void SpawnManager_holds_the_spawn_point_of_each_role_while_loading()
        {
            GameObject managers = new GameObject("Managers");
            managers.AddComponent<GameStateManager>();
            SpawnManager spawns = managers.AddComponent<SpawnManager>();
            // The states stop at GameLoad, which is when the spawn points are registered.
            GameStates(GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
                        GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad);

            // Two Hacker points are registered. The lookup returns the first one, and a role with
            // no point gives null.
            SpawnPoint first = AddSpawnPoint("HackerStart", "Hacker");
            AddSpawnPoint("HackerStart2", "Hacker");

            Assert.Same(first, spawns.GetSpawnPoint(dradelin.Game.Networking.NetPlayer.PCRole.Hacker));
            Assert.Null(spawns.GetSpawnPoint(dradelin.Game.Networking.NetPlayer.PCRole.Stealth));
        }

        /// <summary>
        /// The object stays inactive while objectType is set, so the role is already in place when
        /// the component's awake and enable callbacks run on SetActive(true).
        /// </summary>
        static SpawnPoint AddSpawnPoint(string name, string role)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            SpawnPoint point = go.AddComponent<SpawnPoint>();
            point.objectType = role;
            go.SetActive(true);
            return point;
        }

        /// <summary>
        /// Counts the culling enter and exit events sent to the object it is on.
        /// </summary>
        class SeenCounter : MonoBehaviour, ICullingEnterHandler, ICullingExitHandler
        {
            public int entered, exited;
            public void OnCullingEnter(CullingEventData eventData) { entered++; }
            public void OnCullingExit(CullingEventData eventData) { exited++; }
        }

        [Fact]
        public void PortalSceneManager_tells_a_sector_seen_through_a_portal()
        {
            GameObject managers = new GameObject("Managers");
            managers.AddComponent<GameStateManager>();
            PortalSceneManager manager = managers.AddComponent<PortalSceneManager>();
            // Two rooms side by side along z, joined by a door at z = 5.
            SimpleSector roomA = new GameObject("RoomA").AddComponent<SimpleSector>();
            // Room A spans z from -5 to 5. Room B uses the same box centred at z = 10, so it spans
            // z from 5 to 15. The door at z = 5 is 2 wide and 3 high.
            roomA.box = new Bounds(Vector3.zero, new Vector3(10f, 4f, 10f));
            SimpleSector roomB = new GameObject("RoomB").AddComponent<SimpleSector>();
            roomB.transform.position = new Vector3(0f, 0f, 10f);
            roomB.box = roomA.box;
            SimplePortal door = new GameObject("Door", typeof(SimplePortal)).GetComponent<SimplePortal>();
            door.transform.position = new Vector3(0f, 0f, 5f);
            door.transform.localScale = new Vector3(2f, 3f, 1f);
            // The door's front faces room B and its back faces room A, and each room lists the
            // door as its portal.
            door.front = roomB;
            door.back = roomA;
            roomA.portals = new[] { door };
            roomB.portals = new[] { door };
            // The sectors and the portal are registered with the manager, which is the only link
            // culling has to them.
            manager.Add(roomA);
            manager.Add(roomB);
            manager.Add(door);
            SeenCounter inB = new GameObject("Lamp").AddComponent<SeenCounter>();
            // The lamp is made a member of room B, so it is seen only through the door.
            inB.gameObject.AddComponent<SimpleSectorMember>().AddToSector(roomB, true);

            // The camera sits at the origin inside room A, facing +z (the default rotation),
            // toward the door.
            GameObject eye = new GameObject("Eye");
            Camera cam = eye.AddComponent<Camera>();
            PortalCulling culling = eye.AddComponent<PortalCulling>();
            culling.cam = cam;
            GameStates(ToGameInitialize);
            // After initialisation, one frame places the eye in room A and reports room B's lamp
            // as entered once, through the door.
            FrameLoop.Step();

            Assert.Same(roomA, culling.currentSector);
            Assert.Equal(1, inB.entered);

            // Turning round loses sight of the door, and room B leaves the view.
            eye.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            // Facing -z, the door leaves the frustum. The same frame reports one exit, and the
            // sector stays A because the camera has not moved.
            FrameLoop.Step();

            Assert.Equal(1, inB.exited);
            Assert.Same(roomA, culling.currentSector);
        }
    }
}
