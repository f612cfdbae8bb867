using System;
using dradelin.Game.Networking;
using dradelin.Game.Objects;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.Scenes;

namespace Game.Tests
{
    // The weaver-form OnSerialize/OnDeserialize of the game's networked objects, between a server and a
    // client in the same process that each hold their own copy of the object.
    [Collection("Engine")]
    public class SyncVarTests : EngineTests
    {
        // the client reaches the server's socket
        public SyncVarTests() { NetworkServer.dontListen = false; }

        // The server spawns a minigame station; a joined client gets its own copy. A progress change made
        // on the server through the synced setter reaches the client's copy as a delta.
        [Fact]
        public void MinigameProgressSetOnTheServerReachesTheClientsCopy()
        {
            FrameLoop.AddScene("lobby", () => { });
            SceneManager.LoadScene("lobby");
            FrameLoop.Step();
            GameObject go = new GameObject("NetManager");
            go.AddComponent<NetConnector>();
            NetManager manager = go.AddComponent<NetManager>();
            manager.lobbyScene = "lobby";
            manager.playScene = "mission";
            FrameLoop.Step();
            manager.players = new NetPlayer[NetManager.maxNetPlayers];
            manager.characters = new NetCharacterBase[NetManager.maxNetPlayers];
            manager.networkPort = 0;
            Assert.True(manager.StartServer());

            GameObject prefab = new GameObject("Minigame");
            prefab.AddComponent<NetworkIdentity>();
            prefab.AddComponent<MinigameSelection>();
            NetworkClient client = new NetworkClient();
            ClientScene.RegisterPrefab(prefab);
            client.RegisterHandler(MsgType.Connect, m => ClientScene.Ready(m.conn));
            client.Connect("127.0.0.1", NetworkServer.listenPort);
            StepUntil(() => ClientScene.ready);

            MinigameSelection onServer = UnityEngine.Object.Instantiate(prefab).GetComponent<MinigameSelection>();
            NetworkServer.Spawn(onServer.gameObject);
            MinigameSelection onClient = null;
            StepUntil(() => (onClient = Array.Find(UnityEngine.Object.FindObjectsOfType<MinigameSelection>(), m => m.isClient && !m.isServer)) != null);
            Assert.NotNull(onClient);

            onServer.Networkprogress = 0.5f;
            StepUntil(() => onClient.progress == 0.5f);

            Assert.Equal(0.5f, onClient.progress);
            client.Disconnect();
            manager.StopServer();
        }
    }
}
