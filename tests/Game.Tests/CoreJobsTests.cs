/*
 * Xunit tests that build small Unity scenes in code, drive them with FrameLoop steps and game
 * state changes, then check what cameras, effects, audio cues, menus, tutorial zones and error
 * texts did. Helpers build the managers object, a hosted local agent, an inactive networked prefab
 * and materials. A typical test first creates its managers, then runs GameStates through a prefix
 * of ToGameStart. It then raises GameEvents or GUIEvents, steps frames and asserts. Components are
 * configured before the frame that runs their startup, often by keeping their object inactive
 * until every field is set.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using dradelin.Engine;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Audio;
using dradelin.Engine.Effects;
using dradelin.Engine.Utility;
using dradelin.Game;
using dradelin.Game.Actors.PC;
using dradelin.Game.ExternalFiles;
using dradelin.Game.GUI;
using dradelin.Game.Inputs;
using dradelin.Game.Networking;
using dradelin.Game.Objects;
using dradelin.Game.Utility;
using dradelin.VR;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Scenes;

namespace Game.Tests
{
    // The shared core's remaining jobs: solo debug mode, camera zoom and shake, VR cameras,
    // effects, audio, menus, tutorial zones and server error texts. Engine state is static, so
    // these run one at a time.
    [Collection("Engine")]
    public class CoreJobsTests : EngineTests
    {
        // The managers object of the boot scene, with the components these jobs read.
        static GameObject Managers()
        {
            // Each call makes a fresh object, so tests that need more managers (DebugManager,
            // AudioManager) add them to the returned object or build their own.
            GameObject managers = new GameObject("Managers");
            managers.AddComponent<GameStateManager>();
            managers.AddComponent<SpawnManager>();
            managers.AddComponent<PlayerData>();
            return managers;
        }

        /// <summary>
        /// The full state path from main menu to game start, handed to GameStates in order. Tests
        /// that must stop earlier list a prefix inline, ending at eGameLoad or eGameInitialize.
        /// </summary>
        static readonly GameStateManager.EGameState[] ToGameStart =
        {
            GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart, GameStateManager.EGameState.eLobbyEnd,
            GameStateManager.EGameState.eGameLoad, GameStateManager.EGameState.eGameInitialize, GameStateManager.EGameState.eGameStart,
        };

        static void Seconds(float seconds)
        {
            // Time advances in fixed 0.05 s frames, so Seconds(1f) runs about 20 steps and
            // Seconds(2.5f) about 50. Rounding in the float sum can add or drop one step, so
            // durations are checked against margins, never exact frame counts.
            for (float t = 0f; t < seconds; t += 0.05f)
                FrameLoop.Step(0.05f);
        }

        // A material as a scene's asset would hold it (no script makes one from scratch).
        static Material NewMaterial(string name)
        {
            // Passing true lets Activator use a non-public parameterless constructor; Material's
            // public constructors need a shader or another material.
            Material material = (Material)Activator.CreateInstance(typeof(Material), true);
            material.name = name;
            return material;
        }

        // A host whose local player is an agent of the given role; build adds the agent's children
        // (camera...) before it joins.
        static PCController LocalAgent(NetPlayer.PCRole role, Action<GameObject> build = null)
        {
            NetworkManager net = new GameObject("Net").AddComponent<NetworkManager>();
            // With auto-creation off, the host spawns no player of its own; the agent built below
            // is added by hand as the only player.
            net.autoCreatePlayer = false;
            // StartHost returns the host's local client, so a null here means hosting failed and
            // no later step would work.
            Assert.NotNull(net.StartHost());
            GameObject agent = new GameObject(role.ToString());
            agent.AddComponent<NetworkIdentity>();
            // The role is set on the stealth action before the controller exists, and build runs
            // before it too, so the controller finds both at startup.
            agent.AddComponent<PCStealthAction>().role = role;
            agent.AddComponent<PCNetwork>();
            if (build != null)
                build(agent);
            PCController ctrl = agent.AddComponent<PCController>();
            // Registering the controller under its role lets role-based lookups through PlayerData
            // (camera, billboard, glitch) find this agent.
            PlayerData.SetPlayerController(role, ctrl);
            // connections[0] is the host's own local connection, and 0 is the player controller
            // id; a false result means the agent never became the local player.
            Assert.True(NetworkServer.AddPlayerForConnection(NetworkServer.connections[0], agent, 0));
            return ctrl;
        }

        // --- solo / debug mode ---

        // The debug button starts a one-player match on this machine: NetManager hosts it through
        // OnMatchCreate, the lone player fills the lobby, and the game reads the debug state.
        [Fact]
        public void Debug_mode_hosts_a_local_one_player_match()
        {
            // An empty lobby scene is registered so the NetManager can load the lobby by name once
            // the match is hosted.
            FrameLoop.AddScene("lobby", () => { });
            SceneManager.LoadScene("lobby");
            // One step lets the scene load finish before the managers are created into it.
            FrameLoop.Step();
            GameObject lobbyPlayer = new GameObject("NetPlayer");
            lobbyPlayer.AddComponent<NetworkIdentity>();
            GameObject managers = Managers();
            managers.AddComponent<DebugManager>();
            GameObject netGo = new GameObject("NetManager");
            netGo.AddComponent<NetConnector>();
            NetManager manager = netGo.AddComponent<NetManager>();
            manager.lobbyScene = "lobby";
            // The lobby player prefab needs its NetworkIdentity, added above, to be spawnable
            // across the network.
            manager.lobbyPlayerPrefab = lobbyPlayer.AddComponent<NetPlayer>();
            manager.networkAddress = "127.0.0.1";
            manager.networkPort = 0;
            FrameLoop.Step();

            GUIEvents.TriggerDebugMode();
            // Hosting and joining take several frames, so the loop polls up to 300 frames with a 2
            // ms sleep each. It stops as soon as one player is counted, and if none joins, the
            // asserts below fail.
            for (int i = 0; i < 300 && manager.netPlayerCount < 1; i++)
            {
                FrameLoop.Step();
                Thread.Sleep(2);
            }

            Assert.Equal(DebugManager.EDebugState.eDebug, DebugManager.instance.state);
            // Debug mode caps the match at one player. The checks below show that the NetManager
            // component ends up disabled once it has hosted, and that its only player is the local
            // one.
            Assert.Equal(1, NetManager.maxNetPlayers);
            Assert.True(NetworkServer.active);
            Assert.False(manager.enabled);
            Assert.Equal(1, manager.netPlayerCount);
            Assert.True(manager.players[0].isLocalPlayer);
        }

        /// <summary>
        /// Records the arguments delivered with a spawn, so a test can check what the spawn carried
        /// to the copy.
        /// </summary>
        public class NetSpawnRecorder : dradelin.Engine.Networking.NetBehaviour
        {
            public object[] args;
            /// <summary>
            /// Nothing in this class calls it. The spawn tests expect the spawn path to call it on
            /// the new copy with the extra spawn arguments.
            /// </summary>
            void OnInstanceSpawnFinished(object[] spawnArgs) { args = spawnArgs; }
        }

        // On the host, a networked prefab is spawned through the local player's InstanceManager: the
        // server creates and spawns it, and the RPC tells the copy its place and its cell and group.
        [Fact]
        public void InstanceManager_spawns_a_networked_prefab_from_the_host()
        {
            Managers();
            // The InstanceManager is added through build, so it exists on the agent before the
            // agent joins as the local player.
            LocalAgent(NetPlayer.PCRole.Stealth, go => go.AddComponent<InstanceManager>());
            FrameLoop.Step();
            // The states stop at eGameLoad, which is enough for spawning; the game is not started.
            GameStates(GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
                        GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad);
            GameObject camera = NetworkedPrefab();

            // On the host, Spawn returns null rather than the copy; the copy is found through the
            // scene after one frame. The trailing 7 and 11 are the cell and group, and they come
            // back in args.
            Assert.Null(InstanceManager.Spawn(camera.transform, new Vector3(4f, 0f, 2f), Quaternion.identity, Vector3.one, 7, 11));
            FrameLoop.Step();

            // FindObjectsOfType skips objects under the inactive Prefabs parent, so exactly one
            // recorder means exactly one spawned copy, and the template is not counted.
            NetSpawnRecorder spawned = Assert.Single(UnityEngine.Object.FindObjectsOfType<NetSpawnRecorder>());
            Assert.True(spawned.isServer);
            Assert.Equal(new Vector3(4f, 0f, 2f), spawned.transform.position);
            // The spawn arguments arrive boxed in an object array, in the same order as passed to
            // Spawn.
            Assert.Equal(new object[] { 7, 11 }, spawned.args);
        }

        // An inactive networked prefab that records where it is spawned.
        static GameObject NetworkedPrefab()
        {
            GameObject prefabs = new GameObject("Prefabs");
            // With the parent inactive, the template runs no startup of its own and stays out of
            // scene searches, while copies made from it are live objects.
            prefabs.SetActive(false);
            GameObject camera = Child(prefabs, "SecurityCamera");
            camera.AddComponent<NetworkIdentity>();
            camera.AddComponent<NetSpawnRecorder>();
            return camera;
        }

        // Before any InstanceManager is registered (none on the local player), a networked prefab
        // spawned on the host is skipped, not thrown on.
        [Fact]
        public void InstanceManager_skips_a_networked_prefab_while_no_manager_is_registered()
        {
            Managers();
            // No build action is passed, so the local player has no InstanceManager to register.
            LocalAgent(NetPlayer.PCRole.Stealth);
            FrameLoop.Step();
            GameStates(GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
                        GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad);
            GameObject camera = NetworkedPrefab();

            Assert.Null(InstanceManager.Spawn(camera.transform, Vector3.zero, Quaternion.identity, Vector3.one, 7, 11));
            FrameLoop.Step();

            // Empty, rather than an exception from Spawn, shows a spawn without a registered
            // manager is dropped.
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<NetSpawnRecorder>());
        }

        // --- cameras ---

        // Caught by a guard, the agent's camera closes in on him; on escape it goes back.
        [Fact]
        public void Camera_zooms_on_the_caught_agent_and_back_when_he_escapes()
        {
            Managers();
            Camera cam = null;
            PCController agent = LocalAgent(NetPlayer.PCRole.Stealth, go =>
            {
                GameObject camGo = Child(go, "Camera");
                camGo.tag = "MainCamera";
                // The camera sits 10 up and 10 back from the agent, about 14.1 units away before
                // any settling movement.
                camGo.transform.localPosition = new Vector3(0f, 10f, -10f);
                cam = camGo.AddComponent<Camera>();
                CameraMovement movement = camGo.AddComponent<CameraMovement>();
                // Both anchor transforms are new objects that CameraMovement reads for its normal
                // and zoom positions.
                movement.cameraNormalPos = new GameObject("NormalPos").transform;
                movement.cameraZoomPos = new GameObject("ZoomPos").transform;
                camGo.AddComponent<CameraControl>();
            });
            FrameLoop.Step();
            GameStates(ToGameStart);
            // One second lets the camera settle before the baseline distance is measured, so
            // normal is the resting distance, not the start offset.
            Seconds(1f);
            float normal = Vector3.Distance(cam.transform.position, agent.transform.position);

            GameEvents.TriggerPlayerCaught(agent, null);
            // 2.5 s gives the zoom time to finish before it is measured.
            Seconds(2.5f);
            float zoomed = Vector3.Distance(cam.transform.position, agent.transform.position);

            GameEvents.TriggerPlayerEscaped(agent);
            Seconds(3f);

            // Zooming halves the distance, compared at one decimal place. For a resting distance
            // of 14.1, zoomed must round to about 7.1, and after the escape the distance must
            // round back to 14.1.
            Assert.Equal(normal * 0.5f, zoomed, 1);
            Assert.Equal(normal, Vector3.Distance(cam.transform.position, agent.transform.position), 1);
        }

        // The agent's camera shakes when he is seen or an alarm goes off, not when the other player is seen.
        [Fact]
        public void Camera_shakes_when_its_agent_is_seen_or_an_alarm_goes_off()
        {
            Managers();
            // This controller is neither registered with PlayerData nor networked; it stands for
            // the other player, whose sighting must not shake this camera.
            PCController hacker = new GameObject("Hacker").AddComponent<PCController>();
            Camera cam = null;
            PCController agent = LocalAgent(NetPlayer.PCRole.Stealth, go =>
            {
                GameObject camGo = Child(go, "Camera");
                camGo.transform.localPosition = new Vector3(0f, 10f, -10f);
                cam = camGo.AddComponent<Camera>();
                camGo.AddComponent<ScreenShake>();
            });
            // The states stop at eGameInitialize, before game start, and the shake already reacts
            // there.
            GameStates(GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
                        GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad, GameStateManager.EGameState.eGameInitialize);
            // Each measurement below is taken against this resting local position, captured once
            // after setup.
            Vector3 rest = cam.transform.localPosition;

            // Raises the event, steps 20 frames and returns the largest offset from rest seen on
            // any of them. A single sample could miss the peak of the shake.
            float Moved(Action raise)
            {
                float most = 0f;
                raise();
                for (int i = 0; i < 20; i++)
                {
                    FrameLoop.Step();
                    most = Mathf.Max(most, Vector3.Distance(cam.transform.localPosition, rest));
                }
                return most;
            }

            // Exactly zero: a sighting of the other player leaves the camera where it is.
            Assert.Equal(0f, Moved(() => GameEvents.TriggerPlayerInSight(hacker)));
            // The peak offset must be visible but bounded, between 0.05 and 0.4 units.
            Assert.InRange(Moved(() => GameEvents.TriggerPlayerInSight(agent)), 0.05f, 0.4f);
            // After 20 frames the shake has ended exactly at rest. The alarm measurement that
            // follows depends on this, since Moved measures from the same rest position.
            Assert.Equal(rest, cam.transform.localPosition);
            Assert.InRange(Moved(() => GameEvents.TriggerAlertTriggerEvent(true)), 0.05f, 0.4f);
        }

        // In VR play the VR camera is off during the game and back on after a disconnect; the UI camera
        // moves from its render texture to the screen under its parent, and the hacker lines switch to
        // their VR material.
        [Fact]
        public void VR_cameras_switch_over_at_game_start()
        {
            // VR must be on in PlayerData before the VR components start, since they read it.
            Managers().GetComponent<PlayerData>().useVR = true;
            GameObject vrCam = new GameObject("VRCamera");
            vrCam.AddComponent<Camera>();
            vrCam.AddComponent<VRCamera>();
            GameObject uiGo = new GameObject("UICamera");
            // The UI camera stays inactive until all its fields are set, so VRUICamera's startup
            // sees the render texture, the rig and both materials.
            uiGo.SetActive(false);
            VRUICamera ui = uiGo.AddComponent<VRUICamera>();
            ui.uiCam = uiGo.AddComponent<Camera>();
            ui.VRRenderTexture = new RenderTexture(1024, 1024, 24);
            ui.parentGO = new GameObject("Rig").transform;
            ui.hackerLine = NewMaterial("HackerLine");
            // The two materials start with opposite Activation values (1 and 0), so the swap at
            // game start shows in both.
            ui.hackerLine.SetFloat("Activation", 1f);
            ui.hackerLineVR = NewMaterial("HackerLineVR");
            ui.hackerLineVR.SetFloat("Activation", 0f);
            uiGo.SetActive(true);
            FrameLoop.Step();
            // Before the game starts, the UI camera draws into the VR render texture.
            Assert.Same(ui.VRRenderTexture, ui.uiCam.targetTexture);

            GameStates(ToGameStart);

            Assert.False(vrCam.activeSelf);
            Assert.Null(ui.uiCam.targetTexture);
            // At game start the UI camera draws to the screen with an orthographic size of 4.5,
            // checked to three decimals, and is reparented under the rig.
            Assert.Equal(4.5f, ui.uiCam.orthographicSize, 3);
            Assert.Same(ui.parentGO, uiGo.transform.parent);
            Assert.Equal(0f, ui.hackerLine.GetFloat("Activation"));
            Assert.Equal(1f, ui.hackerLineVR.GetFloat("Activation"));

            // A disconnect turns the VR camera back on; false is passed as the event's flag.
            GameEvents.TriggerGameDisconnected(false);
            Assert.True(vrCam.activeSelf);
        }

        // The billboard turns to face the followed player's camera.
        [Fact]
        public void Billboard_faces_the_followed_players_camera()
        {
            // Only the state manager is created here, since Managers() would also add spawn and
            // player data components.
            new GameObject("Managers").AddComponent<GameStateManager>();
            GameObject hacker = new GameObject("Hacker");
            GameObject camGo = Child(hacker, "Camera");
            camGo.tag = "MainCamera";
            // The camera is 10 units along +x from the sign at the origin, so a sign facing it has
            // a forward vector of about (1, 0, 0).
            camGo.transform.position = new Vector3(10f, 0f, 0f);
            camGo.AddComponent<Camera>();
            PlayerData.SetPlayerController(NetPlayer.PCRole.Hacker, hacker.AddComponent<PCController>());
            GameStates(GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
                        GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad);
            GameObject sign = new GameObject("Sign");
            // The sign follows the hacker's camera, found through the controller registered under
            // the Hacker role.
            sign.AddComponent<CameraLookAtPlayer>().playerToFollow = CameraLookAtPlayer.PlayerToFollow.Hacker;

            FrameLoop.Step();

            // One step turns the sign; a forward x of 1 means it points straight at the camera.
            Assert.Equal(1f, sign.transform.forward.x, 3);
        }

        // --- effects ---

        // At game init the renderers get alpha blending; a fade-in reaches its alpha even when short,
        // a fade-out ends with the renderers hidden, and the plain modifier sets the alpha at once.
        [Fact]
        public void Alpha_modifiers_set_and_fade_the_alpha_of_their_target()
        {
            new GameObject("Managers").AddComponent<GameStateManager>();
            GameObject glass = new GameObject("Glass");
            Renderer pane = glass.AddComponent<MeshRenderer>();
            pane.sharedMaterials = new[] { NewMaterial("Glass") };
            // The pane starts fully transparent with a distinct colour, so later checks show that
            // only alpha changes.
            pane.sharedMaterials[0].SetColor("_Color", new Color(0.2f, 0.4f, 0.6f, 0f));
            AlphaFadeInModifier fadeIn = glass.AddComponent<AlphaFadeInModifier>();
            fadeIn.targetAlphaValue = 0.8f;
            // The fade-in lasts 0.1 s. The four frames of 1/30 s below add up to about 0.133 s, so
            // even a short fade must land exactly on 0.8.
            fadeIn.m_time = 0.1f;
            AlphaFadeOutModifier fadeOut = glass.AddComponent<AlphaFadeOutModifier>();
            // The fade-out lasts 0.5 s; Seconds(0.6f) below runs past it.
            fadeOut.m_time = 0.5f;
            MaterialAlphaModifier half = glass.AddComponent<MaterialAlphaModifier>();
            half.targetAlphaValue = 0.5f;
            GameStates(GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
                        GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad, GameStateManager.EGameState.eGameInitialize);
            // Game initialization switches the pane's material to alpha blending.
            Assert.True(pane.material.IsKeywordEnabled("_ALPHABLEND_ON"));

            fadeIn.Apply();
            for (int i = 0; i < 4; i++)
                FrameLoop.Step(1f / 30f);
            // RGB stays 0.2, 0.4, 0.6 and only alpha reaches the target, with no overshoot left
            // from frame timing.
            Assert.Equal(new Color(0.2f, 0.4f, 0.6f, 0.8f), pane.material.GetColor("_Color"));

            half.Apply();
            // The plain modifier sets alpha to 0.5 at once, with no frame stepped.
            Assert.Equal(0.5f, pane.material.GetColor("_Color").a);

            fadeOut.Apply();
            Seconds(0.6f);
            Assert.False(pane.enabled);
            // When the fade-out ends the renderer is disabled and alpha is near zero, within 0.05.
            Assert.InRange(pane.material.GetColor("_Color").a, 0f, 0.05f);
        }

        // The effect jumps to its target, shows for the longest particle duration, then hides; Play
        // leaves the particles paused, PlayAndStop stops them.
        [Fact]
        public void FXTarget_shows_an_effect_at_its_target_for_the_particle_duration()
        {
            GameObject fxGo = new GameObject("FX");
            // The FX object stays inactive until its fields are set, so FXTarget's startup can
            // hide the effect at once.
            fxGo.SetActive(false);
            FXTarget fx = fxGo.AddComponent<FXTarget>();
            GameObject sparks = new GameObject("Sparks");
            // The particle system sits on a child of the effect. The duration is read from the
            // particle systems under the effect, not only from its root.
            Child(sparks, "Burst").AddComponent<ParticleSystem>();
            ParticleSystem smoke = new GameObject("Smoke").AddComponent<ParticleSystem>();
            fx.effectTransform = sparks.transform;
            fx.particleSystem = smoke;
            fx.target = new GameObject("Door").transform;
            fx.target.position = new Vector3(3f, 0f, 1f);
            fxGo.SetActive(true);
            // Startup hides the effect before any Play.
            Assert.False(sparks.activeSelf);

            fx.Play();
            // After 4.5 s the effect and the smoke are still showing, both moved to the door's
            // position.
            Seconds(4.5f);
            Assert.True(sparks.activeSelf);
            Assert.Equal(fx.target.position, sparks.transform.position);
            Assert.Equal(fx.target.position, smoke.transform.position);
            Assert.True(smoke.isPlaying);
            // One more second hides the effect, so the shown time ends between 4.5 s and 5.5 s.
            Seconds(1f);
            Assert.False(sparks.activeSelf);
            // Play leaves the smoke paused at the end, not stopped.
            Assert.True(smoke.isPaused);

            fx.PlayAndStop();
            // After 5.5 s PlayAndStop has hidden the effect and stopped the smoke, so it is
            // neither playing nor paused.
            Seconds(5.5f);
            Assert.False(sparks.activeSelf);
            Assert.False(smoke.isPlaying || smoke.isPaused);
        }

        // After the wait, particles in range are drawn to the magnet and those that reach it die.
        [Fact]
        public void Particles_are_pulled_to_the_magnet_after_the_wait()
        {
            GameObject go = new GameObject("Collect");
            ParticleSystem particles = go.AddComponent<ParticleSystem>();
            // Two live particles sit 20 and 150 units from the magnet at the origin, each with a
            // lifetime of 5.
            particles.SetParticles(new[]
            {
                new ParticleSystem.Particle { position = new Vector3(20f, 0f, 0f), lifetime = 5f },
                new ParticleSystem.Particle { position = new Vector3(150f, 0f, 0f), lifetime = 5f },
            }, 2);
            ParticleAttractTimed attract = go.AddComponent<ParticleAttractTimed>();
            attract.particles = particles;
            attract.MagnetPoint = new GameObject("Magnet").transform;
            // The pull waits for TimeUntilPull; the 55 frames below pass with both particles
            // untouched.
            attract.TimeUntilPull = 1;

            for (int i = 0; i < 55; i++)
                FrameLoop.Step();
            Assert.Equal(2, particles.particleCount);

            // Eight more frames of pull bring the near particle to the magnet, and it is removed
            // there.
            for (int i = 0; i < 8; i++)
                FrameLoop.Step();
            ParticleSystem.Particle[] left = new ParticleSystem.Particle[2];
            Assert.Equal(1, particles.GetParticles(left));
            // The survivor must be the one that started at 150: the other could not be at x 30 or
            // more after moving toward the origin. It has moved inward but has not arrived.
            Assert.InRange(left[0].position.x, 30f, 149f);
        }

        // The hacker's glitch plays while he is escorted and stops in jail or on escape; hacks flash it.
        [Fact]
        public void HackGlitch_plays_while_the_hacker_is_escorted()
        {
            new GameObject("Managers").AddComponent<GameStateManager>();
            PCController hacker = new GameObject("Hacker").AddComponent<PCController>();
            PCController stealth = new GameObject("Stealth").AddComponent<PCController>();
            PlayerData.SetPlayerController(NetPlayer.PCRole.Hacker, hacker);
            PlayerData.SetPlayerController(NetPlayer.PCRole.Stealth, stealth);
            GameObject screen = new GameObject("Glitch");
            Animator anim = screen.AddComponent<Animator>();
            HackGlitch glitch = screen.AddComponent<HackGlitch>();

            // Escorting the stealth agent does not affect the hacker's glitch.
            GameEvents.TriggerPlayerEscorted(stealth, null);
            Assert.False(anim.GetBool("Idle"));
            GameEvents.TriggerPlayerEscorted(hacker, null);
            // Idle is set while the hacker is being escorted and cleared when he reaches jail.
            Assert.True(anim.GetBool("Idle"));
            GameEvents.TriggerPlayerInJail(hacker);
            Assert.False(anim.GetBool("Idle"));

            // A hack flashes the glitch by setting the Flash parameter.
            glitch.Glitch();
            Assert.True(anim.GetBool("Flash"));
        }

        // A renderer's effect material is swapped in, and a UI image shares its renderer's own material.
        [Fact]
        public void Material_modifiers_swap_and_share_materials()
        {
            GameObject lamp = new GameObject("Lamp");
            Renderer bulb = lamp.AddComponent<MeshRenderer>();
            bulb.sharedMaterials = new[] { NewMaterial("Off") };
            MaterialModifier modifier = lamp.AddComponent<MaterialModifier>();
            modifier.newMaterial = NewMaterial("On");
            modifier.Apply();
            // The renderer holds the very same new material object, not a copy.
            Assert.Same(modifier.newMaterial, bulb.sharedMaterials[0]);

            GameObject icon = new GameObject("Icon");
            // The icon stays inactive until its renderer has a material, so MaterialInstance's
            // startup finds one.
            icon.SetActive(false);
            Image image = icon.AddComponent<Image>();
            Renderer iconRenderer = icon.AddComponent<MeshRenderer>();
            iconRenderer.sharedMaterials = new[] { NewMaterial("Icon") };
            icon.AddComponent<MaterialInstance>();
            icon.SetActive(true);
            // The image uses the renderer's own material instance, the same object.
            Assert.Same(iconRenderer.material, image.material);
        }

        // --- audio ---

        // Each game starts on a cue picked among the choices; the mission end puts the manager's own back.
        [Fact]
        public void AudioRandomizer_picks_the_start_cue_of_each_game()
        {
            GameObject managers = new GameObject("Managers");
            managers.AddComponent<GameStateManager>();
            AudioManager audio = managers.AddComponent<AudioManager>();
            TriggerOnStart own = new GameObject("MusicMain").AddComponent<TriggerOnStart>();
            audio.triggerOnStart = own;
            AudioRandomizer randomizer = new GameObject("Randomizer").AddComponent<AudioRandomizer>();
            // Two start cues are offered; the pick is random, so only membership is checked.
            randomizer.onStartChoices = new[] { new GameObject("MusicA").AddComponent<TriggerOnStart>(), new GameObject("MusicB").AddComponent<TriggerOnStart>() };
            FrameLoop.Step();

            GameStates(GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
                        GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad, GameStateManager.EGameState.eGameInitialize);
            // Game initialization replaces the manager's start cue with one of the choices.
            Assert.Contains(audio.triggerOnStart, randomizer.onStartChoices);

            GameEvents.TriggerMissionEnded(true);
            // A mission end puts the manager's own cue back, whether the mission succeeded or not.
            Assert.Same(own, audio.triggerOnStart);
        }

        // --- menus and UI ---

        // Without Steam, Back on the choose-game menu returns to the login screen and leaves online play;
        // once the game is offline, Play Online is disabled and the focus moves to the next entry.
        [Fact]
        public void Choose_game_menu_goes_back_to_login_and_disables_online_when_offline()
        {
            new GameObject("Managers").AddComponent<GameStateManager>();
            GameObject gui = new GameObject("GUI");
            // The GUI object stays inactive until its camera is assigned, so GUIManager's startup
            // sees the camera.
            gui.SetActive(false);
            gui.AddComponent<GUIManager>().guiCamera = new GameObject("GUICamera").AddComponent<Camera>();
            gui.SetActive(true);
            GameObject netGo = new GameObject("NetManager");
            netGo.AddComponent<NetConnector>();
            NetManager net = netGo.AddComponent<NetManager>();
            EventSystem events = new GameObject("EventSystem").AddComponent<EventSystem>();
            GameObject menuGo = new GameObject("MainMenu");
            menuGo.SetActive(false);
            MainMenu menu = menuGo.AddComponent<MainMenu>();
            menu.menuLogin = Child(menuGo, "Login").transform;
            menu.menuSelection = Child(menuGo, "Selection").transform;
            menuGo.SetActive(true);
            // The menu starts on the selection screen, where the choose-game component is added.
            menu.EnableScreen(menu.menuSelection);
            MenuButtonListNavigation buttons = menu.menuSelection.gameObject.AddComponent<MenuButtonListNavigation>();
            buttons.buttonList = new List<Button> { Child(menuGo, "PlayOnline").AddComponent<Button>(), Child(menuGo, "PlayLocal").AddComponent<Button>() };
            UIMenuChooseGame choose = menu.menuSelection.gameObject.AddComponent<UIMenuChooseGame>();
            choose.mainMenu = menu;
            // The online button is the first entry of the navigation list; the second is where the
            // focus falls when it is disabled.
            choose.playOnlineButton = buttons.buttonList[0];
            bool exitedOnline = false;
            // The handler only records that online play was left, so the Back button's effect can
            // be checked.
            GUIEvents.GUIExitEvent onExit = error => exitedOnline = true;
            GUIEvents.ExitOnline += onExit;
            try
            {
                FrameLoop.Step();
                // While the game is online the Play Online button stays interactable.
                Assert.True(choose.playOnlineButton.interactable);

                net.offline = true;
                // One step after the offline flag is set, the menu disables the button and moves
                // the selection.
                FrameLoop.Step();
                Assert.False(choose.playOnlineButton.interactable);
                Assert.Same(buttons.buttonList[1].gameObject, events.currentSelectedGameObject);

                choose.OnBackButton();
            }
            finally
            {
                // The handler is removed even if an assert fails, since static GUIEvents would
                // otherwise keep it for later tests.
                GUIEvents.ExitOnline -= onExit;
            }
            Assert.True(exitedOnline);
            // Back shows the login screen and hides the selection screen.
            Assert.True(menu.menuLogin.gameObject.activeSelf);
            Assert.False(menu.menuSelection.gameObject.activeSelf);
        }

        // A tutorial zone shows its message on the HUD when the agent walks in during the game, then
        // hides it and switches itself off.
        [Fact]
        public void Tutorial_zone_shows_its_message_once_when_the_agent_walks_in()
        {
            Managers();
            GameObject gui = new GameObject("GUI");
            gui.SetActive(false);
            GUIManager guiManager = gui.AddComponent<GUIManager>();
            guiManager.guiCamera = new GameObject("GUICamera").AddComponent<Camera>();
            // GUIManager's splash, main menu and HUD are set before activation; the tutorial panel
            // later appears under the HUD.
            guiManager.splashScreen = Child(gui, "Splash").transform;
            guiManager.mainMenu = Child(gui, "MainMenu").transform;
            guiManager.HUD = Child(gui, "HUD").transform;
            gui.SetActive(true);
            PCController agent = LocalAgent(NetPlayer.PCRole.Stealth, go =>
            {
                // The rigidbody and collider let the agent's movement trigger the zone's trigger
                // collider.
                go.AddComponent<Rigidbody>();
                go.AddComponent<CapsuleCollider>();
            });

            GameObject prefabs = new GameObject("Prefabs");
            // The panel template stays inactive, so only its clone under the HUD is checked.
            prefabs.SetActive(false);
            GameObject panel = Child(prefabs, "TutoPanel");
            panel.AddComponent<Animator>();
            GameObject message = Child(panel, "Message");
            // The DynamicContent tag marks the message Text that receives TutoDisplay, while the
            // untagged Title keeps "TIP".
            message.tag = "DynamicContent";
            message.AddComponent<Text>();
            Child(panel, "Title").AddComponent<Text>().text = "TIP";

            GameObject zone = new GameObject("TutoZone");
            zone.transform.position = new Vector3(10f, 0f, 0f);
            // A default 1-unit box scaled by 4 spans x from 8 to 12 around the zone's centre at
            // 10.
            zone.transform.localScale = new Vector3(4f, 4f, 4f);
            zone.AddComponent<BoxCollider>().isTrigger = true;
            ShowTutoMessageUI tuto = zone.AddComponent<ShowTutoMessageUI>();
            tuto.prefabTutoUI = panel;
            tuto.TutoDisplay = "Hold Run to sprint.";
            tuto.ShowTime = 2f;
            FrameLoop.Step();
            GameStates(ToGameStart);
            // One step after game start the panel has been cloned under the HUD, hidden, with its
            // message filled in.
            FrameLoop.Step();

            Transform shown = guiManager.HUD.Find("TutoPanel(Clone)");
            Assert.False(shown.gameObject.activeSelf);
            Assert.Equal("Hold Run to sprint.", shown.Find("Message").GetComponent<Text>().text);
            Assert.Equal("TIP", shown.Find("Title").GetComponent<Text>().text);

            // Only x changes, so the agent keeps its height and stands at the zone's centre.
            agent.transform.position = new Vector3(10f, agent.transform.position.y, 0f);
            FrameLoop.Step();
            Assert.True(shown.gameObject.activeSelf);
            // 2.2 s runs past ShowTime of 2 s; the panel then hides and the zone turns itself off,
            // so it shows once.
            Seconds(2.2f);
            Assert.False(shown.gameObject.activeSelf);
            Assert.False(zone.activeSelf);
        }

        // Name labels show the local and the other player's chosen character.
        [Fact]
        public void Name_labels_show_the_selected_characters()
        {
            GameObject managers = new GameObject("Managers");
            // PlayerAccount's progression object is its own GameObject here, so no other object is
            // needed.
            managers.AddComponent<PlayerAccount>().progressionGO = managers;
            PlayerAccount.SetSelectedCharacterLocal(new PlayerAccount.Character { name = "Vex" });
            PlayerAccount.SetSelectedCharacterOther(new PlayerAccount.Character { name = "Nova" });
            Text local = new GameObject("LocalName").AddComponent<Text>();
            local.gameObject.AddComponent<TextPlayerName>().playerName = TextPlayerName.PlayerName.Local;
            Text other = new GameObject("OtherName").AddComponent<Text>();
            other.gameObject.AddComponent<TextPlayerName>().playerName = TextPlayerName.PlayerName.Other;

            // One step fills both labels from the selected characters.
            FrameLoop.Step();

            Assert.Equal("Vex", local.text);
            Assert.Equal("Nova", other.text);
        }

        // Prompt icons follow the last device used: the pad's brand artwork, or the keyboard's.
        [Fact]
        public void Prompt_icons_follow_the_device_in_use()
        {
            new GameObject("Input").AddComponent<InputInterface>();
            GameObject data = new GameObject("PlayerData");
            // The pad artwork is the Playstation set, so pad input must show the playstation
            // sprite.
            data.AddComponent<PlayerData>().deviceIcons = PlayerData.DeviceIcons.Playstation;
            data.AddComponent<MouseDetection>();
            InputIcons icons = new GameObject("UseIcon").AddComponent<InputIcons>();
            icons.image = icons.gameObject.AddComponent<Image>();
            icons.keyboard = new Sprite();
            icons.xbox = new Sprite();
            icons.playstation = new Sprite();

            // Pad axis input marks the pad as the device in use; the icon is checked after two
            // steps.
            Input.SetAxis("Move_Horizontal_P1", 1f);
            FrameLoop.Step();
            FrameLoop.Step();
            Assert.Same(icons.playstation, icons.image.sprite);

            Input.SetAxis("Move_Horizontal_P1", 0f);
            // With the axis back to zero and W held, one step switches the icon to the keyboard
            // sprite.
            Input.SetKey(KeyCode.W, true);
            FrameLoop.Step();
            Assert.Same(icons.keyboard, icons.image.sprite);
        }

        // A story NPC's portrait is the texture of the first entry whose name is in the NPC's name.
        [Fact]
        public void Story_portrait_is_found_from_the_npc_name()
        {
            NarrativePortraits portraits = new GameObject("Portraits").AddComponent<NarrativePortraits>();
            Texture mentor = new Texture(), sidekick = new Texture();
            portraits.npcs = new[]
            {
                new NarrativePortraits.NPCData { npcName = "Vex", texture = mentor },
                new NarrativePortraits.NPCData { npcName = "Pip", texture = sidekick },
            };

            // The lookup tests each entry's name as a part of the given name: "Sidekick Pip"
            // contains "Pip", and "Old Vex" contains "Vex".
            Assert.Same(sidekick, portraits.GetTextureFromName("Sidekick Pip"));
            Assert.Same(mentor, portraits.GetTextureFromName("Old Vex"));
            // "Nova" contains neither entry name, so the lookup returns null.
            Assert.Null(portraits.GetTextureFromName("Nova"));
        }

        // The friend list shows the server's error codes as the menu file's texts.
        [Fact]
        public void Friend_list_errors_read_as_menu_texts()
        {
            GameObject go = new GameObject("ExternalFiles");
            // The object stays inactive until the folder and file name are set, so the files load
            // with them at startup.
            go.SetActive(false);
            go.AddComponent<ExternalFilesManager>().fileFolder = "en_US";
            go.AddComponent<TxtFile_MainMenu>().fileName = "MainMenu";
            go.SetActive(true);

            // The error code enum and its raw int value both index the texts loaded from the menu
            // file.
            Assert.Equal("You cannot invite yourself.", Errors.GetError((int)Errors.ErrorCode.FriendSelfInvitation));
            Assert.Equal("This player is already your friend.", Errors.GetError(4));
            // Code 0 gives the unknown-error text.
            Assert.Equal("An unknown error occurred.", Errors.GetError(0));
        }
    }
}
