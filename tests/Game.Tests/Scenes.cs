using System;
using System.Threading;
using dradelin.Engine.Objects;
using dradelin.Engine.Urbanize;
using dradelin.Game;
using dradelin.Game.GUI;
using dradelin.Game.Level;
using dradelin.Game.Networking;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // Engine state is static: each test starts from a reset frame loop and a server without a socket,
    // and leaves no players, hosts, clients or changed player settings behind.
    public abstract class EngineTests : IDisposable
    {
        protected EngineTests()
        {
            FrameLoop.Reset();
            NetworkServer.Reset();
            NetworkServer.dontListen = true;
        }

        public virtual void Dispose()
        {
            PlayerData.SetPlayerController(NetPlayer.PCRole.Stealth, null);
            PlayerData.SetPlayerController(NetPlayer.PCRole.Hacker, null);
            PlayerData.isPlayer1 = true;
            NetManager.maxNetPlayers = 2;
            NetworkClient.ShutdownAll();
            NetworkServer.Shutdown();
            FrameLoop.Reset();
        }
    }

    // Small scene-building and stepping helpers shared by the test classes.
    static class Scenes
    {
        internal static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        internal static T Add<T>(GameObject parent, string name) where T : Component
        {
            return Child(parent, name).AddComponent<T>();
        }

        internal static GameObject Panel<T>(GameObject holder) where T : Component
        {
            GameObject go = Child(holder, typeof(T).Name);
            go.AddComponent<RectTransform>();
            go.AddComponent<T>();
            return go;
        }

        // The game's GUI: GUIManager with its camera, its splash, menu and HUD roots (the HUD with the
        // players' parents) and its yes/no dialog; no scene fading.
        internal static GUIManager Gui()
        {
            GameObject gui = new GameObject("GUI");
            gui.SetActive(false);
            GUIManager manager = gui.AddComponent<GUIManager>();
            manager.guiCamera = Add<Camera>(gui, "GUICamera");
            manager.guiCamera.tag = "GUICamera";
            manager.splashScreen = Child(gui, "Splash").transform;
            manager.mainMenu = Child(gui, "MainMenu").transform;
            manager.HUD = Child(gui, "HUD").transform;
            HUD hud = manager.HUD.gameObject.AddComponent<HUD>();
            hud.HudPlayer1Parent = Add<RectTransform>(hud.gameObject, "Player1");
            hud.HudPlayer2Parent = Add<RectTransform>(hud.gameObject, "Player2");
            hud.UIElementsParent = Add<RectTransform>(hud.gameObject, "UIElements");
            manager.errorWindow = Dialog(gui);
            manager.enabled = false;
            gui.SetActive(true);
            return manager;
        }

        // GUIManager's yes/no dialog under the GUI root.
        internal static UIErrorWindow Dialog(GameObject gui)
        {
            UIErrorWindow dialog = Add<UIErrorWindow>(gui, "Dialog");
            dialog.enabled = false;
            dialog.window = Child(dialog.gameObject, "Window");
            dialog.titleLabel = Add<Text>(dialog.window, "Title");
            dialog.messageLabel = Add<Text>(dialog.window, "Message");
            dialog.validateButton = Add<Button>(dialog.window, "Yes");
            dialog.cancelButton = Add<Button>(dialog.window, "No");
            dialog.window.SetActive(false);
            return dialog;
        }

        // A material as a scene's asset holds it (no script makes one from scratch).
        internal static Material NewMaterial(string name)
        {
            var material = (Material)Activator.CreateInstance(typeof(Material), true);
            material.name = name;
            return material;
        }

        internal static RoomGenerator RoomPrefab(string name)
        {
            var go = new GameObject(name);
            var gen = go.AddComponent<RoomGenerator>();
            go.AddComponent<RoomGrid>();
            go.AddComponent<RoomGameZone>();
            gen.generateCeiling = false;
            return gen;
        }

        internal static void GameStates(params GameStateManager.EGameState[] states)
        {
            foreach (GameStateManager.EGameState state in states)
                Assert.True(GameEvents.TriggerChangeGameState(state));
        }

        internal static void Press(string button)
        {
            Input.SetButton(button, true);
            FrameLoop.Step();
            Input.SetButton(button, false);
            FrameLoop.Step();
        }

        // The lobby of a local game: hosted on this machine, its first lobby player is players[0].
        internal static NetManager LocalLobby()
        {
            FrameLoop.AddScene("_lobby", () => { });
            FrameLoop.AddScene("lobby", () => { });
            SceneManager.LoadScene("lobby");
            FrameLoop.Step();
            GameObject prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            GameObject prefab = Child(prefabs, "NetPlayer");
            prefab.AddComponent<NetworkIdentity>();
            prefab.AddComponent<GUIPlayer>();
            GameObject go = new GameObject("NetManager");
            go.AddComponent<NetConnector>();
            NetManager manager = go.AddComponent<NetManager>();
            manager.lobbyScene = "lobby";
            manager.playScene = "mission";
            manager.lobbyPlayerPrefab = prefab.AddComponent<NetPlayer>();
            FrameLoop.Step();
            manager.offline = true;
            manager.maxPlayersPerConnection = 2;
            manager.CreateLocalLobby();
            StepUntil(() => ClientScene.localPlayers.Count == 1);
            return manager;
        }

        // A host without a socket (the objects its server spawns are under its authority); player, if
        // given, is seated as its local player.
        internal static void Host(GameObject player = null)
        {
            NetworkServer.dontListen = true;
            NetworkManager net = new GameObject("Net").AddComponent<NetworkManager>();
            net.autoCreatePlayer = false;
            Assert.NotNull(net.StartHost());
            if (player) Assert.True(NetworkServer.AddPlayerForConnection(NetworkServer.connections[0], player, 0));
        }

        // Steps frames until the match server's reply (or what it leads to) is there, 10 s at most.
        internal static T Wait<T>(Func<T> reply) where T : class
        {
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (reply() == null && DateTime.UtcNow < end)
            {
                FrameLoop.Step();
                Thread.Sleep(5);
            }
            Assert.NotNull(reply());
            return reply();
        }

        internal static void WaitFor(Func<bool> done)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (!done() && DateTime.UtcNow < end)
            {
                FrameLoop.Step();
                Thread.Sleep(5);
            }
            Assert.True(done());
        }

        internal static void StepUntil(Func<bool> done)
        {
            for (int i = 0; i < 500 && !done(); i++)
            {
                FrameLoop.Step();
                Thread.Sleep(2);
            }
        }
    }
}
