using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;
using GameTypes;
using dradelin.Engine.Actors;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Networking;
using dradelin.Engine.Networking.Match;
using dradelin.Engine.Objects;
using dradelin.Game;
using dradelin.Game.Actors.PC;
using dradelin.Game.Cinematics;
using dradelin.Game.ExternalFiles;
using dradelin.Game.FX;
using dradelin.Game.GUI;
using dradelin.Game.Inputs;
using dradelin.Game.Loot;
using dradelin.Game.Narrative;
using dradelin.Game.Networking;
using dradelin.Game.Progression;
using dradelin.Game.Skills;
using dradelin.Game.Utility;
using static Game.Tests.Scenes;

namespace Game.Tests
{
    // The jobs of src/dradelin/Game (its own files and Narrative, ExternalFiles, Cinematics, Loot, FX)
    // that GameTests leaves out, each run as the game joins it. Engine state is static, so these run
    // one at a time.
    [Collection("Engine")]
    public class GameJobsTests : EngineTests
    {
        static readonly GameStateManager.EGameState[] ToGameStart =
        {
            GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart, GameStateManager.EGameState.eLobbyEnd,
            GameStateManager.EGameState.eGameLoad, GameStateManager.EGameState.eGameInitialize, GameStateManager.EGameState.eGameStart,
        };

        // A host (no socket) with the game state machine, and its local player of the given role.
        static PCController HostWithLocalPlayer(NetPlayer.PCRole role)
        {
            GameObject managers = new GameObject("Managers");
            managers.AddComponent<GameStateManager>();
            managers.AddComponent<SpawnManager>();
            GameObject events = new GameObject("EventSystem");
            events.AddComponent<UnityEngine.EventSystems.EventSystem>();
            events.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();
            NetworkManager net = new GameObject("Net").AddComponent<NetworkManager>();
            net.autoCreatePlayer = false;
            Assert.NotNull(net.StartHost());
            return LocalPlayer(role, 0);
        }

        // A local player of the host, tagged Player as the game's character prefab is: network part, actions
        // of his role, an inventory of his space, controller.
        static PCController LocalPlayer(NetPlayer.PCRole role, short controllerId)
        {
            GameObject go = new GameObject(role.ToString());
            go.tag = "Player";
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<PCNetwork>();
            PCAction action = role == NetPlayer.PCRole.Hacker ? (PCAction)go.AddComponent<PCHackerAction>() : go.AddComponent<PCStealthAction>();
            action.role = role;
            action.dimension = role == NetPlayer.PCRole.Hacker ? GameSpaceEnum.Cyber : GameSpaceEnum.Real;
            GameObject inventory = new GameObject("Inventory");
            inventory.transform.parent = go.transform;
            inventory.AddComponent<Inventory>().dimension = action.dimension;
            PCController ctrl = go.AddComponent<PCController>();
            PlayerData.SetPlayerController(role, ctrl);
            Assert.True(NetworkServer.AddPlayerForConnection(NetworkServer.connections[0], go, controllerId));
            FrameLoop.Step();
            return ctrl;
        }

        // The stealth agent's jail countdown runs out during the game: the local player reports it to the
        // server, which tells every peer; the jail time is scored for him, the mission is lost and the game
        // ends.
        [Fact]
        public void Jail_countdown_running_out_loses_the_mission_and_scores_the_time_spent()
        {
            GameObject controller = new GameObject("GameController");
            controller.tag = "GameController";
            JailManager jail = controller.AddComponent<JailManager>();
            jail.timeBeforeGameOver = 1f;
            HostWithLocalPlayer(NetPlayer.PCRole.Stealth);
            GameStates(ToGameStart);
            controller.AddComponent<ScoreManager>();
            FrameLoop.Step();
            List<bool> ended = new List<bool>();
            GameEvents.GameEventEnded record = win => ended.Add(win);
            GameEvents.MissionEnded += record;
            try
            {
                jail.StartStealthTimer();
                for (int i = 0; i < 18; i++)
                    FrameLoop.Step(0.05f);
                Assert.Empty(ended);
                for (int i = 0; i < 10; i++)
                    FrameLoop.Step(0.05f);
            }
            finally
            {
                GameEvents.MissionEnded -= record;
            }

            Assert.Equal(new[] { false }, ended);
            Assert.Equal(GameStateManager.EGameState.eGameEnd, GameStateManager.instance.state);
            Assert.Equal(1, ScoreManager.GetLocalPlayerScore().jailTimeValue);
        }

        static T Wait<T>(Func<T> reply) where T : class
        {
            DateTime end = DateTime.UtcNow.AddSeconds(15);
            while (reply() == null && DateTime.UtcNow < end)
            {
                FrameLoop.Step();
                Thread.Sleep(2);
            }
            Assert.NotNull(reply());
            return reply();
        }

        // Online (NetManager connected to the match server stand-in of Config.json) with the account, signed in,
        // and a character "Vex" in slot 0 on the server.
        static NetMatch OnlineWithCharacter(out NetManager manager, out ProgressionSettings settings)
        {
            GameObject go = new GameObject("NetManager");
            go.AddComponent<NetConnector>().natDiscoverTimeOut = 0.1f;
            manager = go.AddComponent<NetManager>();
            GameObject account = new GameObject("Account");
            account.AddComponent<CharacterSaveAndLoad>();
            PlayerAccount playerAccount = account.AddComponent<PlayerAccount>();
            playerAccount.progressionGO = new GameObject("Progression");
            settings = playerAccount.progressionGO.AddComponent<ProgressionSettings>();
            FrameLoop.Step();
            manager.StartMatchMaker();
            NetMatch match = manager.netMatchMaker;
            SaltNetResponse salt = null;
            match.GetSaltKey(new SaltRequest { id = "player-" + Guid.NewGuid().ToString("N") }, r => salt = r);
            Assert.True(Wait(() => salt).success);
            LoginNetResponse login = null;
            match.Login(new LoginRequest { password = "secret" }, r => login = r);
            Assert.True(Wait(() => login).success);
            AddCharResponse added = null;
            match.AddChar(new AddCharRequest { slotId = 0, name = "Vex" }, r => added = r);
            Assert.True(Wait(() => added).success);
            return match;
        }

        // Signed in with a character in slot 0 on the server: a level-up draws from the new level's pool a
        // skill the local character doesn't hold yet, adds it to him and records it on the server, whose
        // character list then carries it.
        [Fact]
        public void Level_up_unlocks_a_skill_not_yet_held_and_the_match_server_keeps_it()
        {
            NetManager manager;
            ProgressionSettings settings;
            NetMatch match = OnlineWithCharacter(out manager, out settings);
            List<GameObject> skills = new List<GameObject> { new GameObject("Held"), new GameObject("New") };
            skills.ForEach(skill => skill.AddComponent<SkillBase>());
            settings.levels.Add(new UnlockablePool());
            settings.levels.Add(new UnlockablePool { unlockablesGO = skills });
            PlayerAccount.Character vex = new PlayerAccount.Character { name = "Vex", slotId = 0, unlockedItems = new List<int> { 0 } };
            PlayerAccount.SetSelectedCharacterLocal(vex);

            int unlocked = PlayerAccount.UnlockOnLevelUp(1);

            Assert.Equal(1, unlocked);
            Assert.Equal(new List<int> { 0, 1 }, vex.unlockedItems);
            CharListResponse list = null;
            match.GetCharList(r => list = r);
            Assert.Equal(new List<int> { 1 }, Assert.Single(Wait(() => list).characters).unlockedItems);
        }

        // The server's loot pools, filled when the game starts: opening a container gives the stealth agent
        // an item of the physical pool. With his inventory full the next item goes back to its pool, from
        // which the next pick takes it again.
        [Fact]
        public void Opened_container_gives_physical_loot_and_loot_that_does_not_fit_goes_back_to_its_pool()
        {
            PCController agent = HostWithLocalPlayer(NetPlayer.PCRole.Stealth);
            Inventory inventory = agent.GetComponentInChildren<Inventory>();
            inventory.m_itemsMaxCount = 1;
            GameObject prefab = new GameObject("Loot");
            prefab.AddComponent<NetworkIdentity>();
            prefab.AddComponent<Grabbable>();
            prefab.SetActive(false);
            GameObject managers = new GameObject("LootManager");
            managers.AddComponent<NetworkIdentity>();
            LootManager loot = managers.AddComponent<LootManager>();
            loot.physicalLoots = new[] { prefab.GetComponent<Grabbable>() };
            loot.LootMaxPerType = 2;
            NetworkServer.Spawn(managers);
            GameObject container = new GameObject("Locker");
            container.AddComponent<NetworkIdentity>();
            Openable openable = container.AddComponent<Openable>();
            openable.dimension = GameSpaceEnum.PHYSICAL;
            NetworkServer.Spawn(container);
            GameStates(ToGameStart);
            FrameLoop.Step();
            Grabbable[] pool = managers.GetComponentsInChildren<Grabbable>(true);
            Assert.Equal(2, pool.Length);
            Assert.All(pool, item => Assert.False(item.gameObject.activeSelf));

            LootManager.SingletonPickLootFromOpenable(openable, agent);
            FrameLoop.Step();
            Assert.Equal(new[] { pool[1] }, inventory.GetItemList());

            LootManager.SingletonPickLootFromOpenable(openable, agent);
            FrameLoop.Step();
            Assert.Equal(new[] { pool[1] }, inventory.GetItemList());
            Assert.False(pool[0].gameObject.activeSelf);

            inventory.m_itemsMaxCount = 2;
            LootManager.SingletonPickLootFromOpenable(openable, agent);
            FrameLoop.Step();
            Assert.Equal(new[] { pool[1], pool[0] }, inventory.GetItemList());
        }

        // The cloud prefab array has an empty slot (as an inspector array may); the pools are still built at
        // game start, the special pool after the cloud one included.
        [Fact]
        public void Empty_slot_in_a_loot_prefab_array_does_not_stop_the_pools_being_built()
        {
            HostWithLocalPlayer(NetPlayer.PCRole.Stealth);
            GameObject prefab = new GameObject("Data");
            prefab.AddComponent<NetworkIdentity>();
            prefab.AddComponent<Grabbable>();
            prefab.SetActive(false);
            GameObject managers = new GameObject("LootManager");
            managers.AddComponent<NetworkIdentity>();
            LootManager loot = managers.AddComponent<LootManager>();
            loot.physicalLoots = new Grabbable[0];
            loot.netGridLoots = new Grabbable[0];
            loot.cloudLoots = new[] { prefab.GetComponent<Grabbable>(), null };
            loot.specificLoots = new[] { prefab.GetComponent<Grabbable>() };
            loot.LootMaxPerType = 20;
            NetworkServer.Spawn(managers);
            GameStates(ToGameStart);
            FrameLoop.Step();

            // 20 special items plus the cloud items drawn from the filled slot.
            int built = managers.GetComponentsInChildren<Grabbable>(true).Length;
            Assert.InRange(built, 21, 39);
        }

        // The stealth agent as the host's local player, played with the mouse from a camera 10 units above
        // (4, 0, 0) over a floor: a click there plays his FX manager's click marker just above that point.
        [Fact]
        public void Clicked_floor_point_shows_the_click_marker_there()
        {
            GameObject managers = new GameObject("Managers");
            managers.AddComponent<GameStateManager>();
            managers.AddComponent<Layers>();
            managers.AddComponent<InputInterface>();
            NetworkManager net = new GameObject("Net").AddComponent<NetworkManager>();
            net.autoCreatePlayer = false;
            Assert.NotNull(net.StartHost());
            FrameLoop.Step();
            GameObject agent = new GameObject("Stealth");
            agent.AddComponent<NetworkIdentity>();
            agent.AddComponent<Seeker>();
            agent.AddComponent<ActorPath>();
            agent.AddComponent<Rigidbody>();
            agent.AddComponent<PCMovement>();
            agent.AddComponent<PCGamePadSettings>();
            agent.AddComponent<PCStealthAI>().raycastMask = 1 << Layers.instance.floor;
            agent.AddComponent<PCStealthAction>().role = NetPlayer.PCRole.Stealth;
            agent.AddComponent<InputHandler>();
            FXManager fx = agent.AddComponent<FXManager>();
            fx.clicFX = new GameObject("Click").AddComponent<ParticleSystem>();
            PCController ctrl = agent.AddComponent<PCController>();
            GameObject cam = new GameObject("Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            cam.transform.position = new Vector3(4f, 10f, 0f);
            cam.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            cam.transform.parent = agent.transform;
            PlayerData.SetPlayerController(NetPlayer.PCRole.Stealth, ctrl);
            Assert.True(NetworkServer.AddPlayerForConnection(NetworkServer.connections[0], agent, 0));
            GameObject floor = new GameObject("Floor");
            floor.layer = Layers.instance.floor;
            floor.transform.position = new Vector3(0f, -0.1f, 0f);
            floor.AddComponent<BoxCollider>().size = new Vector3(12f, 0.2f, 12f);
            GameStates(ToGameStart);
            FrameLoop.Step();
            fx.clicFX.Stop();
            Input.mousePosition = new Vector3(960f, 540f, 0f);

            Input.SetMouseButton(0, true);
            FrameLoop.Step();
            Input.SetMouseButton(0, false);

            Assert.True(fx.clicFX.isPlaying);
            Assert.True(Vector3.Distance(new Vector3(4f, 0.2f, 0f), fx.clicFX.transform.position) < 1e-3f, fx.clicFX.transform.position.ToString());
        }

        static Material NewMaterial(string name)
        {
            Material material = (Material)Activator.CreateInstance(typeof(Material), true);
            material.name = name;
            return material;
        }

        static MeshRenderer Rendered(string name, Transform parent, int layer)
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent;
            go.layer = layer;
            MeshRenderer renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterials = new[] { NewMaterial("Lit"), NewMaterial("Lit") };
            return renderer;
        }

        // The hacker's view when the game initialises: the lights of the floors go off, and every renderer
        // under a floor, and the guards and agent under other root objects, get the flat material of their
        // kind in every slot; the sense volumes keep theirs.
        [Fact]
        public void Hacker_view_recolours_the_level_by_layer_and_switches_its_lights_off()
        {
            new GameObject("Managers").AddComponent<GameStateManager>().gameObject.AddComponent<Layers>();
            HackerMaterialManager view = new GameObject("HackerCamera").AddComponent<Camera>().gameObject.AddComponent<HackerMaterialManager>();
            view.darkMaterial = NewMaterial("Dark");
            view.lightMaterial = NewMaterial("Light");
            view.interactiveMaterial = NewMaterial("Interactive");
            view.npcMaterial = NewMaterial("Npc");
            view.stealthMaterial = NewMaterial("Stealth");
            GameObject floor = new GameObject("Floor");
            floor.tag = "Floor";
            Light lamp = new GameObject("Lamp").AddComponent<Light>();
            lamp.transform.parent = floor.transform;
            MeshRenderer wall = Rendered("Wall", floor.transform, Layers.instance.wall);
            MeshRenderer desk = Rendered("Desk", floor.transform, Layers.instance.furniture);
            MeshRenderer door = Rendered("Door", floor.transform, Layers.instance.door);
            MeshRenderer sight = Rendered("Sight", floor.transform, Layers.instance.sight);
            GameObject guard = new GameObject("Guard");
            guard.layer = Layers.instance.enemy;
            MeshRenderer body = Rendered("Body", guard.transform, Layers.instance.@default);
            MeshRenderer agent = Rendered("Agent", null, Layers.instance.player);

            GameStates(ToGameStart[0], ToGameStart[1], ToGameStart[2], ToGameStart[3], ToGameStart[4]);

            Assert.False(lamp.enabled);
            Assert.Equal(new[] { view.darkMaterial, view.darkMaterial }, wall.sharedMaterials);
            Assert.Equal(new[] { view.lightMaterial, view.lightMaterial }, desk.sharedMaterials);
            Assert.Equal(new[] { view.interactiveMaterial, view.interactiveMaterial }, door.sharedMaterials);
            Assert.All(sight.sharedMaterials, m => Assert.StartsWith("Lit", m.name));
            Assert.Equal(new[] { view.npcMaterial, view.npcMaterial }, body.sharedMaterials);
            Assert.Equal(new[] { view.stealthMaterial, view.stealthMaterial }, agent.sharedMaterials);
        }

        // A device's FX handler: its effect is spawned at the local offset of the given transform (x along
        // forward, y along up), pointing along the transform's up, under the handler, and played.
        [Fact]
        public void Fx_handler_spawns_its_effect_at_the_offset_of_the_target()
        {
            FXHandler handler = new GameObject("Printer").AddComponent<FXHandler>();
            handler.FX = handler.gameObject.AddComponent<ParticleSystem>();
            handler.FXGO = new GameObject("Sparks");
            handler.FXGO.AddComponent<ParticleSystem>().playOnAwake = false;
            handler.FXPosition = new Vector3(1f, 2f, 0f);
            Transform target = new GameObject("Slot").transform;
            target.position = new Vector3(5f, 0f, 5f);
            target.rotation = Quaternion.Euler(0f, 90f, 0f);
            FrameLoop.Step();
            Assert.False(handler.FX.isPlaying);

            handler.playFXOnTransform(target);

            ParticleSystem sparks = handler.transform.GetChild(0).GetComponent<ParticleSystem>();
            Assert.True(sparks.isPlaying);
            Assert.True(Vector3.Distance(new Vector3(6f, 2f, 5f), sparks.transform.position) < 1e-4f, sparks.transform.position.ToString());
            Assert.True(Vector3.Distance(Vector3.up, sparks.transform.forward) < 1e-4f, sparks.transform.forward.ToString());
        }

        // A player of the given role as the level holds it, without network: his actions, his main and HUD
        // cameras, his controller (which finds them when the game loads).
        static PCController Character(NetPlayer.PCRole role)
        {
            GameObject go = new GameObject(role.ToString());
            go.SetActive(false);
            foreach (string tag in new[] { "MainCamera", "GUICamera" })
            {
                GameObject cam = new GameObject(tag);
                cam.tag = tag;
                cam.AddComponent<Camera>();
                cam.transform.parent = go.transform;
            }
            PCAction action = role == NetPlayer.PCRole.Hacker ? (PCAction)go.AddComponent<PCHackerAction>() : go.AddComponent<PCStealthAction>();
            action.role = role;
            PCController ctrl = go.AddComponent<PCController>();
            go.SetActive(true);
            PlayerData.SetPlayerController(role, ctrl);
            return ctrl;
        }

        static void GameLoaded()
        {
            new GameObject("Managers").AddComponent<GameStateManager>();
            GameObject events = new GameObject("EventSystem");
            events.AddComponent<UnityEngine.EventSystems.EventSystem>();
            events.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();
            GameStates(ToGameStart[0], ToGameStart[1], ToGameStart[2], ToGameStart[3]);
        }

        // The trailer's switch: the players' cameras and the shared HUD go off for a shot and come back after.
        [Fact]
        public void Trailer_shot_hides_the_players_cameras_and_shared_hud_then_brings_them_back()
        {
            PCController agent = Character(NetPlayer.PCRole.Stealth);
            PCController hacker = Character(NetPlayer.PCRole.Hacker);
            GameLoaded();
            GameObject sharedHud = new GameObject("HUD Shared");
            CinematicTrailerData trailer = new GameObject("Trailer").AddComponent<CinematicTrailerData>();

            trailer.DisablePlayerCamera();
            Assert.False(agent.MainCamera.enabled || agent.HudCamera.enabled || hacker.MainCamera.enabled || hacker.HudCamera.enabled);
            Assert.False(sharedHud.activeSelf);

            trailer.EnablePlayerCamera();
            Assert.True(agent.MainCamera.enabled && agent.HudCamera.enabled && hacker.MainCamera.enabled && hacker.HudCamera.enabled);
            Assert.True(sharedHud.activeSelf);
        }

        // A cinematic trigger the agent walks into opens tutorial dialog 1, switches itself off and runs its
        // event, here forcing the agent's use action (his actions are held meanwhile).
        [Fact]
        public void Cinematic_trigger_entered_by_the_agent_opens_the_tutorial_dialog_once_and_runs_its_event()
        {
            PCController agent = Character(NetPlayer.PCRole.Stealth);
            agent.gameObject.AddComponent<CapsuleCollider>();
            agent.gameObject.AddComponent<Rigidbody>();
            GameLoaded();
            CinematicTrigger trigger = new GameObject("Cinematic").AddComponent<CinematicTrigger>();
            trigger.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            trigger.transform.position = new Vector3(10f, 0f, 0f);
            trigger.triggerEvent = new UnityEngine.Events.UnityEvent();
            trigger.triggerEvent.AddListener(trigger.ForceStealthUse);
            List<int> dialogs = new List<int>();
            GameEvents.EndDialogEvent record = id => dialogs.Add(id);
            GameEvents.TutoDialogEvent += record;
            try
            {
                FrameLoop.Step();
                Assert.Empty(dialogs);
                agent.transform.position = new Vector3(10f, 0f, 0f);
                for (int i = 0; i < 3; i++)
                    FrameLoop.Step();
            }
            finally
            {
                GameEvents.TutoDialogEvent -= record;
            }

            Assert.Equal(new[] { 1 }, dialogs);
            Assert.False(trigger.gameObject.activeSelf);
            Assert.False(agent.actions.enabled);
        }

        // The event sequence of a cinematic: F5 starts its countdown, after which its event runs; F6 cancels
        // a countdown under way.
        [Fact]
        public void Cinematic_sequence_runs_its_event_after_its_delay_from_f5_unless_f6_cancels_it()
        {
            CinematicEventSequence sequence = new GameObject("Sequence").AddComponent<CinematicEventSequence>();
            sequence.timerBeforeActivation = 1f;
            int fired = 0;
            sequence.triggerEvent = new UnityEngine.Events.UnityEvent();
            sequence.triggerEvent.AddListener(() => fired++);
            Action<KeyCode> press = key =>
            {
                Input.SetKey(key, true);
                FrameLoop.Step(0.1f);
                Input.SetKey(key, false);
            };

            press(KeyCode.F5);
            for (int i = 0; i < 5; i++)
                FrameLoop.Step(0.1f);
            press(KeyCode.F6);
            for (int i = 0; i < 10; i++)
                FrameLoop.Step(0.1f);
            Assert.Equal(0, fired);

            press(KeyCode.F5);
            for (int i = 0; i < 8; i++)
                FrameLoop.Step(0.1f);
            Assert.Equal(0, fired);
            for (int i = 0; i < 4; i++)
                FrameLoop.Step(0.1f);
            Assert.Equal(1, fired);
        }

        // The GUI manager with its HUD (kept hidden: its panels are left out).
        static HUD Hud()
        {
            GameObject go = new GameObject("GUI");
            go.SetActive(false);
            GUIManager gui = go.AddComponent<GUIManager>();
            gui.guiCamera = new GameObject("GUICamera").AddComponent<Camera>();
            gui.enabled = false; // no scene fading
            gui.splashScreen = new GameObject("Splash").transform;
            gui.mainMenu = new GameObject("MainMenu").transform;
            gui.HUD = new GameObject("HUD").transform;
            gui.HUD.parent = go.transform;
            gui.HUD.gameObject.SetActive(false);
            HUD hud = gui.HUD.gameObject.AddComponent<HUD>();
            hud.HudPlayer1Parent = hud.HudPlayer2Parent = new GameObject("PlayerHud").transform;
            go.SetActive(true);
            return hud;
        }

        // The hacker's intro when the game starts: his camera takes the "from" shot and the HUD its large
        // scale, holds them for waitTime, then blends to the "to" shot and scale over timeTo and stops.
        [Fact]
        public void Hacker_intro_holds_the_first_shot_then_blends_the_camera_and_hud_to_the_second()
        {
            PCController hacker = Character(NetPlayer.PCRole.Hacker);
            GameLoaded();
            HUD hud = Hud();
            HackerIntro intro = new GameObject("Intro").AddComponent<HackerIntro>();
            intro.from = new GameObject("From").AddComponent<Camera>();
            intro.from.fieldOfView = 30f;
            intro.to = new GameObject("To").AddComponent<Camera>();
            intro.to.transform.position = new Vector3(0f, 20f, -10f);
            intro.to.fieldOfView = 60f;

            GameStates(ToGameStart[4], ToGameStart[5]);
            for (int i = 0; i < 19; i++)
                FrameLoop.Step(0.1f);
            Assert.Equal(Vector3.zero, hacker.MainCamera.transform.position);
            Assert.Equal(30f, hacker.MainCamera.fieldOfView);
            Assert.Equal(0.8f, hud.UIScale);
            for (int i = 0; i < 5; i++)
                FrameLoop.Step(0.1f);
            Assert.Equal(45f, hacker.MainCamera.fieldOfView, 1);
            for (int i = 0; i < 7; i++)
                FrameLoop.Step(0.1f);

            Assert.Equal(new Vector3(0f, 20f, -10f), hacker.MainCamera.transform.position);
            Assert.Equal(60f, hacker.MainCamera.fieldOfView);
            Assert.Equal(0.1f, hud.UIScale, 4);
            Assert.False(intro.enabled);
        }

        static TutorialTrigger Counted(string name, List<string> fired)
        {
            TutorialTrigger trigger = new GameObject(name).AddComponent<TutorialTrigger>();
            trigger.triggerEvent = new UnityEngine.Events.UnityEvent();
            trigger.triggerEvent.AddListener(() => fired.Add(name));
            return trigger;
        }

        // The stealth tutorial: when the game starts the hacker partner is frozen and, a second later, the
        // start trigger fires; the agent's arrival in jail fires the jail trigger.
        [Fact]
        public void Stealth_tutorial_freezes_the_hacker_and_fires_its_start_and_jail_triggers()
        {
            PCController agent = Character(NetPlayer.PCRole.Stealth);
            PCController hacker = Character(NetPlayer.PCRole.Hacker);
            new GameObject("Account").AddComponent<PlayerAccount>().progressionGO = new GameObject("Progression");
            PlayerAccount.SetSelectedCharacterLocal(new PlayerAccount.Character { name = "Nova", isStealthTuto = true });
            List<string> fired = new List<string>();
            TutorialEvents tutorial = new GameObject("Tutorial").AddComponent<TutorialEvents>();
            tutorial.startEvent = Counted("Start", fired);
            tutorial.stealthJailEvent = Counted("Jail", fired);
            GameLoaded();
            FrameLoop.Step();

            GameStates(ToGameStart[4], ToGameStart[5]);
            Assert.False(hacker.actions.enabled);
            Assert.True(agent.actions.enabled);
            for (int i = 0; i < 9; i++)
                FrameLoop.Step(0.1f);
            Assert.Empty(fired);
            for (int i = 0; i < 3; i++)
                FrameLoop.Step(0.1f);
            Assert.Equal(new[] { "Start" }, fired);

            GameEvents.TriggerPlayerInJail(agent);
            FrameLoop.Step();
            Assert.Equal(new[] { "Start", "Jail" }, fired);
        }

        // The text files of the given lexicons in the given language folder (english and french known).
        static ExternalFilesManager Lexicons(string folder, params string[] files)
        {
            GameObject go = new GameObject("ExternalFiles");
            go.SetActive(false);
            ExternalFilesManager manager = go.AddComponent<ExternalFilesManager>();
            manager.languages = new[] { new ExternalFilesManager.Language { name = "english", folder = "en_US" }, new ExternalFilesManager.Language { name = "french", folder = "fr_FR" } };
            manager.fileFolder = folder;
            foreach (string file in files)
                go.AddComponent<ExternalFile>().fileName = file;
            go.SetActive(true);
            return manager;
        }

        // A guard's speech bubble in the HUD: it shows the translated line, stands where the guard's head is
        // on screen (from the player's camera into the HUD camera's space) and goes away after its duration.
        [Fact]
        public void Speech_bubble_shows_the_translated_line_over_the_speaker_for_its_duration()
        {
            Lexicons("en_US", "Narrative");
            GameObject prefab = new GameObject("Bubble");
            prefab.AddComponent<RectTransform>();
            HudMessageBubble bubble = prefab.AddComponent<HudMessageBubble>();
            bubble.messageText = new GameObject("Text").AddComponent<Text>();
            bubble.messageText.transform.SetParent(prefab.transform, false);
            new GameObject("Anim").AddComponent<Animator>().transform.SetParent(prefab.transform, false);
            Camera hudCamera = new GameObject("HudCamera").AddComponent<Camera>();
            hudCamera.transform.position = new Vector3(100f, 0f, 0f);
            bubble.SetCameras(new GameObject("MainCamera").AddComponent<Camera>(), hudCamera);
            Transform head = new GameObject("GuardHead").transform;
            head.position = new Vector3(0f, 0f, 10f);
            FrameLoop.Step();
            Assert.False(prefab.activeSelf);

            bubble.SpawnBubble(head, "BUBBLE_GUARD_CAUGHT_1", false, 1f);
            FrameLoop.Step(0.1f);

            Assert.True(prefab.activeSelf);
            Assert.Equal("Got you!", bubble.messageText.text);
            Assert.True(Vector3.Distance(new Vector3(100f, 0f, 10f), prefab.transform.position) < 1e-3f, prefab.transform.position.ToString());
            for (int i = 0; i < 9; i++)
                FrameLoop.Step(0.1f);
            Assert.True(prefab.activeSelf);
            FrameLoop.Step(0.1f);
            FrameLoop.Step(0.1f);
            Assert.False(prefab.activeSelf);
        }

        static readonly string[] PortraitParts = { "Cloth", "Face", "Hair", "Ears", "Eyebrows", "Eyes", "Nose", "Mouth" };

        // A portrait on the end-dialog panel: sprite renderer with the portrait material, shown by an image.
        static NPCPortraitGenerator Portrait()
        {
            NPCPortraitGenerator portrait = new GameObject("Portrait").AddComponent<NPCPortraitGenerator>();
            portrait.spriteRenderer = portrait.gameObject.AddComponent<SpriteRenderer>();
            Material material = NewMaterial("Portrait");
            foreach (string property in PortraitParts)
                material.SetFloat(property, -1f);
            material.SetTexture("MainTex", null);
            material.SetColor("_ColorCloth1", Color.black);
            portrait.spriteRenderer.sharedMaterials = new[] { material };
            portrait.image = new GameObject("Image").AddComponent<Image>();
            return portrait;
        }

        // A mentor's portrait drawn from a seed: every part index within the species' part counts (NPCGenerator
        // data), the cloth colour from its palette; the same seed draws the same portrait again. The image shows
        // the renderer's material.
        [Fact]
        public void Npc_portrait_is_drawn_from_the_seed_within_the_species_parts()
        {
            GameObject files = new GameObject("ExternalFilesManager");
            files.tag = "ExternalFilesManager";
            NPCPortraitDatabase database = files.AddComponent<NPCPortraitDatabase>();
            database.colorVariationRange = 0f;
            database.fox = new NPCPortraitDatabase.CharacterData { Male = new NPCPortraitDatabase.CharacterGender {
                spriteSheet = new Texture(), spriteSheetMentor = new Texture(), colorCloth = new[] { Color.red } } };
            NPCPortraitGenerator first = Portrait(), second = Portrait();
            FrameLoop.Step();

            first.GenerateNPCPortrait(1234, NarrativeNPC.GenderEnum.Male, NarrativeNPC.RaceEnum.fox, NPCPortraitGenerator.portraitType.Mentor);
            second.GenerateNPCPortrait(1234, NarrativeNPC.GenderEnum.Male, NarrativeNPC.RaceEnum.fox, NPCPortraitGenerator.portraitType.Mentor);

            Material drawn = first.spriteRenderer.material;
            Assert.Same(drawn, first.image.material);
            Assert.Equal(Color.red, drawn.GetColor("_ColorCloth1"));
            foreach (string part in PortraitParts)
            {
                int count = part == "Cloth" || part == "Eyes" || part == "Hair" ? 4 : 3;
                Assert.InRange(drawn.GetFloat(part), 0f, count - 1);
                Assert.Equal(drawn.GetFloat(part), second.spriteRenderer.material.GetFloat(part));
            }
        }

        // The lobby's mission list when it opens: buttonNumber buttons stacked downward by their height, the
        // first marked top and pressed, the last bottom, one chat panel each. The partner's (guest's) pick,
        // as his lobby player relays it, marks his button alone, and his ping flashes it.
        [Fact]
        public void Mission_list_stacks_its_buttons_and_marks_the_guests_pick()
        {
            GameObject list = new GameObject("Missions");
            list.SetActive(false);
            list.AddComponent<RectTransform>();
            MissionSelectionHandler handler = list.AddComponent<MissionSelectionHandler>();
            handler.buttonParentGO = new GameObject("Buttons");
            handler.chatParentGO = new GameObject("Chats");
            handler.chatPrefab = new GameObject("Chat");
            handler.buttonPrefab = new GameObject("Button");
            handler.buttonPrefab.AddComponent<RectTransform>().sizeDelta = new Vector2(200f, 40f);
            handler.buttonPrefab.AddComponent<Button>();
            handler.buttonPrefab.AddComponent<Animator>();
            handler.buttonNumber = 3;
            list.SetActive(true);
            FrameLoop.Step();

            Animator[] buttons = handler.buttonParentGO.GetComponentsInChildren<Animator>();
            Assert.Equal(3, buttons.Length);
            Assert.Equal(3, handler.chatParentGO.transform.childCount);
            Assert.Equal(new[] { 0f, -40f, -80f }, Array.ConvertAll(buttons, b => ((RectTransform)b.transform).anchoredPosition.y));
            Assert.True(buttons[0].GetBool("TopButton") && buttons[0].GetBool("Pressed") && buttons[2].GetBool("BottomButton"));

            GameEvents.TriggerSelectMission(1, false);
            GameEvents.TriggerPingMission();

            Assert.Equal(new[] { false, true, false }, Array.ConvertAll(buttons, b => b.GetBool("Guest")));
            Assert.True(buttons[1].GetBool("Bip"));
            Assert.False(buttons[0].GetBool("Bip") || buttons[2].GetBool("Bip"));
        }

        // The options' language dropdown: picking an entry switches the game to the language of that entry's
        // id, and a text collection shows its lines in it.
        [Fact]
        public void Language_dropdown_switches_the_texts_to_the_picked_language()
        {
            Lexicons("en_US", "IngameActions");
            GameObject help = new GameObject("Help");
            help.SetActive(false);
            TaggedTextCollection lines = help.AddComponent<TaggedTextCollection>();
            lines.selectedFile = "IngameActions";
            lines.textTags = new List<string> { "IG_INSTRUCTION_INPUTSPAM", "NO_SUCH_TAG" };
            help.SetActive(true);
            Dropdown dropdown = new GameObject("Language").AddComponent<Dropdown>();
            LanguageChanger changer = dropdown.gameObject.AddComponent<LanguageChanger>();
            changer.languages = new[] { new LanguageChanger.LangugageID { languageID = 3, languageName = "French" },
                                        new LanguageChanger.LangugageID { languageID = 0, languageName = "English" } };
            Assert.Equal(new List<string> { "Press the button as fast as you can.", "NO_SUCH_TAG" }, lines.translatedText);

            dropdown.value = 3;
            changer.OnLanguageChange(); // the dropdown's value-changed event

            Assert.Equal(new List<string> { "Appuyez sur le bouton le plus vite possible.", "NO_SUCH_TAG" }, lines.translatedText);
            Assert.Equal("French", PlayerPrefs.GetString("Language"));
        }

        // The boot scene's text files: switching to French reads the menu and narrative texts from fr_FR.
        [Fact]
        public void Language_switch_puts_the_boot_scenes_menu_and_narrative_texts_in_French()
        {
            Program.BuildBoot();
            Dropdown dropdown = new GameObject("Language").AddComponent<Dropdown>();
            LanguageChanger changer = dropdown.gameObject.AddComponent<LanguageChanger>();
            changer.languages = new[] { new LanguageChanger.LangugageID { languageID = 1, languageName = "french" } };
            Assert.Equal("Yes", ExternalFilesManager.FindTextFromTag("MAIN_MENU_YES"));

            dropdown.value = 1;
            changer.OnLanguageChange();

            Assert.Equal("Oui", ExternalFilesManager.FindTextFromTag("MAIN_MENU_YES"));
            Assert.Equal("Ne vous faites pas prendre, %PlayerName.", ExternalFilesManager.FindTextFromTag("GM_OUTRO_1"));
        }

        // A lobby mission's card: the client's pseudo, age and corporations, the mission type, and the
        // backdrop of the target corporation.
        [Fact]
        public void Mission_card_shows_the_client_and_the_target_corporations_backdrop()
        {
            Lexicons("en_US", "Narrative");
            NarrativeMission mission = new MissionFactory().GenerateMission(99);
            MissionSelectionFiller card = new GameObject("Card").AddComponent<MissionSelectionFiller>();
            card.characterName = new GameObject("Name").AddComponent<Text>();
            card.MissionType = new GameObject("Type").AddComponent<Text>();
            card.Age = new GameObject("Age").AddComponent<Text>();
            card.NPCCorpo = new GameObject("Corpo").AddComponent<Text>();
            card.TargetCorpo = new GameObject("Target").AddComponent<Text>();
            card.CorpoBackground = new GameObject("Backdrop").AddComponent<Image>();
            card.clawMediaBG = new Sprite();
            card.GenethicsBG = new Sprite();
            card.lexykBG = new Sprite();

            card.UpdateInfos(mission);

            Assert.Equal(mission.ClientNPC.pseudo, card.characterName.text);
            Assert.Equal("Data_Scavenge", card.MissionType.text);
            Assert.Equal("Age : " + mission.ClientNPC.age, card.Age.text);
            Assert.Equal("Corp : " + mission.ClientCorpo.name, card.NPCCorpo.text);
            Assert.Equal("Target : " + mission.ClientNPC.secondaryCorpo.name, card.TargetCorpo.text);
            Sprite backdrop = mission.TargetCorpo.name == "LEXYK" ? card.lexykBG : mission.TargetCorpo.name == "Genethics" ? card.GenethicsBG : card.clawMediaBG;
            Assert.Same(backdrop, card.CorpoBackground.sprite);
        }

        static GameObject ChatLine(string name)
        {
            GameObject line = new GameObject(name);
            line.AddComponent<RectTransform>();
            MissionChatMessageFiller filler = line.AddComponent<MissionChatMessageFiller>();
            filler.entryText = new GameObject("Text").AddComponent<Text>();
            filler.entryText.transform.SetParent(line.transform, false);
            filler.fromText = new GameObject("From").AddComponent<Text>();
            filler.fromText.transform.SetParent(line.transform, false);
            return line;
        }

        // A lobby mission's chat: the client's intro is written after his "is writing" time, with the
        // mission's names filled in; the player's first answer (lawful) is typed out as his line, then the
        // client's reaction to it and his outro follow, each as a client line.
        [Fact]
        public void Mission_chat_writes_the_intro_then_the_players_answer_and_the_clients_reaction_and_outro()
        {
            Lexicons("en_US", "Narrative");
            new GameObject("Player").AddComponent<PlayerData>().playerName = "Nova";
            NarrativeMission mission = new MissionFactory().GenerateMission(5);
            GameObject panel = new GameObject("Chat");
            panel.SetActive(false);
            panel.AddComponent<RectTransform>();
            MissionChatHandler chat = panel.AddComponent<MissionChatHandler>();
            chat.NPCTextPrefab = ChatLine("ClientLine");
            chat.PlayerTextPrefab = ChatLine("PlayerLine");
            chat.TextPrefabParent = new GameObject("Lines").transform;
            chat.answerPanel = new GameObject("Answers");
            chat.firstAnswerButton = new GameObject("Lawful").AddComponent<Button>();
            chat.firstButtonText = new GameObject("LawfulText").AddComponent<Text>();
            chat.secondButtonText = new GameObject("NeutralText").AddComponent<Text>();
            chat.thirdButtonText = new GameObject("SarcasticText").AddComponent<Text>();
            chat.tagReplace = panel.AddComponent<MissionTagReplace>();
            chat.minTimeBeforeText = 0.2f;
            chat.maxTimeBeforeText = 0.5f;
            panel.SetActive(true);
            FrameLoop.Step();
            chat.Mission = mission;
            chat.EnablePanel();
            Func<string[]> lines = () => Array.ConvertAll(chat.TextPrefabParent.GetComponentsInChildren<MissionChatMessageFiller>(),
                line => line.name.Replace("(Clone)", "") + ": " + line.entryText.text);
            string client = "<b>" + mission.ClientCorpo.name + "</b>";

            for (int i = 0; i < 4; i++)
                FrameLoop.Step(0.1f);
            Assert.Empty(lines());
            for (int i = 0; i < 3; i++)
                FrameLoop.Step(0.1f);
            string intro = Assert.Single(lines());
            Assert.StartsWith("ClientLine: ", intro);
            Assert.Contains("<b>" + mission.TargetCorpo.name + "</b>", intro);
            Assert.DoesNotContain("%", intro);
            Assert.Equal(mission.dialog.PCLawful, chat.firstButtonText.text);

            chat.firstAnswerButton.onClick.Invoke();
            for (int i = 0; i < 100; i++)
                FrameLoop.Step(0.1f);

            Assert.Equal(new[] { "PlayerLine: Understood, " + client + ". We'll do it by the book.", "ClientLine: Good. I like professionals.",
                "ClientLine: Don't get caught, <b>Nova</b>." }, lines().AsSpan(1).ToArray());
        }

        // Each step of the game's states raises the post-event of the state it leaves: starting ends the
        // initialisation, ending ends the start, terminating ends the end.
        [Fact]
        public void Leaving_a_game_state_raises_that_states_post_event()
        {
            new GameObject("Managers").AddComponent<GameStateManager>();
            List<string> left = new List<string>();
            GameEvents.GameStateEvent init = () => left.Add("init"), start = () => left.Add("start"), end = () => left.Add("end");
            GameEvents.GamePostInit += init;
            GameEvents.GamePostStart += start;
            GameEvents.GamePostEnd += end;
            try
            {
                GameStates(ToGameStart);
                GameStates(GameStateManager.EGameState.eGameEnd, GameStateManager.EGameState.eGameTerminate);
            }
            finally
            {
                GameEvents.GamePostInit -= init;
                GameEvents.GamePostStart -= start;
                GameEvents.GamePostEnd -= end;
            }

            Assert.Equal(new[] { "init", "start", "end" }, left);
        }

        // Local co-op with the agent as player 1 and the hacker as player 2: a click on a net node's HUD icon
        // selects that node for the hacker.
        [Fact]
        public void Clicked_net_node_is_selected_by_the_local_hacker_in_local_coop()
        {
            HostWithLocalPlayer(NetPlayer.PCRole.Stealth);
            PCHackerAction hacker = (PCHackerAction)LocalPlayer(NetPlayer.PCRole.Hacker, 1).actions;
            GameObject pc = new GameObject("PC");
            pc.AddComponent<NetworkIdentity>();
            NetNode node = pc.AddComponent<NetNode>();
            NetworkServer.Spawn(pc);
            GameStates(ToGameStart[0], ToGameStart[1], ToGameStart[2], ToGameStart[3]);
            Assert.True(PlayerData.IsLocalMultiplayer());

            node.Select();
            FrameLoop.Step();

            Assert.Same(node, hacker.SelectedNode);
        }

        // An online game hosted here with "Vex" (slot 0) as the stealth agent and a guest as the hacker:
        // loading the game reports its start to the match server, and the final score reports its result,
        // which the server keeps: the map's board comes back with the total, and Vex gets the game's total XP
        // and a won mission.
        [Fact]
        public void Online_hosts_final_score_is_reported_and_moves_the_characters_xp_on_the_server()
        {
            NetManager manager;
            ProgressionSettings settings;
            NetMatch match = OnlineWithCharacter(out manager, out settings);
            new GameObject("PlayerData").AddComponent<PlayerData>().currentProceduralSeed = new System.Random().Next(1, int.MaxValue);
            new GameObject("Managers").AddComponent<GameStateManager>();
            Assert.True(NetworkServer.Listen(0));
            NetPlayer[] players = new NetPlayer[2];
            for (int i = 0; i < 2; i++)
            {
                GameObject go = new GameObject(i == 0 ? "Vex" : "Rex");
                go.AddComponent<NetworkIdentity>();
                players[i] = go.AddComponent<NetPlayer>();
                GUIPlayer seat = go.AddComponent<GUIPlayer>();
                seat.isLobbyHost = i == 0;
                seat.slotId = i;
                seat.playerName = go.name;
                NetworkServer.Spawn(go);
                players[i].Networkm_eRole = i == 0 ? NetPlayer.PCRole.Stealth : NetPlayer.PCRole.Hacker; // the lobby's role choice
            }
            manager.players = players;
            GameObject controller = new GameObject("GameController");
            controller.AddComponent<ObjectiveManager>();
            ScoreManager score = controller.AddComponent<ScoreManager>();
            score.notationThreshold = new ScoreManager.NotationThreshold();
            score.timerBase = 300;
            FrameLoop.Step();
            GameStates(ToGameStart[0], ToGameStart[1], ToGameStart[2], ToGameStart[3]);
            StopNetMatchResponse board = null;
            NetMatch.ResponseDelegate<StopNetMatchResponse> populate = r => board = r; // as ObjectiveManager.PopulateLeaderboard
            NetMatch.onStopNetMatch += populate;
            try
            {
                score.StealthScore = 450;
                score.missionComplete = true;
                ScoreManager.ComputeScore();
                Wait(() => board);
            }
            finally
            {
                NetMatch.onStopNetMatch -= populate;
            }

            StopNetMatchResponse.Line line = Assert.Single(board.lines);
            Assert.Equal(750, line.score);
            Assert.Equal(new[] { "Vex", "Rex" }, Array.ConvertAll(line.characters, c => c.name));
            CharListResponse list = null;
            match.GetCharList(r => list = r);
            PlayerAccount.Character vex = Assert.Single(Wait(() => list).characters);
            Assert.Equal(7, vex.xp);
            Assert.Equal(1, vex.missionsWonAsStealth);
        }
    }
}
