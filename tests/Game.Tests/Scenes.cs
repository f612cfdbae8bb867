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
using Xunit;

namespace Game.Tests
{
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
