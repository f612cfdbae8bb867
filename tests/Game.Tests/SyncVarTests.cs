using System;
using System.Threading;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Objects;
using dradelin.Game;
using dradelin.Game.Networking;
using dradelin.Game.Objects;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.Scenes;

namespace Game.Tests
{
    // The weaver-form OnSerialize/OnDeserialize, commands and RPCs of the game's networked objects,
    // between a server and a client in the same process that each hold their own copy of the object.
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

        // A joined client's player is caught: PCAction's command reaches the server's copy of the player,
        // which fires the trigger there. The server arms an alarm device: AlarmDisabler's RPC reaches the
        // client's copy, which takes the stealth agent's dimension.
        [Fact]
        public void ClientsPlayerCommandRunsOnTheServerAndTheServersAlarmRpcOnTheClient()
        {
            GameObject prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            GameObject player = Child(prefabs, "Stealth");
            player.AddComponent<NetworkIdentity>();
            player.AddComponent<PCAction>().role = NetPlayer.PCRole.Stealth;
            player.AddComponent<PCController>();
            GameObject device = Child(prefabs, "AlarmPanel");
            device.AddComponent<NetworkIdentity>();
            device.AddComponent<AlarmDisabler>();
            NetworkManager net = new GameObject("Net").AddComponent<NetworkManager>();
            net.playerPrefab = player;
            net.networkPort = 0;
            Assert.True(net.StartServer());
            NetworkClient client = new NetworkClient();
            ClientScene.RegisterPrefab(player);
            ClientScene.RegisterPrefab(device);
            client.RegisterHandler(MsgType.Connect, m => { ClientScene.Ready(m.conn); ClientScene.AddPlayer(m.conn, 0); });
            client.Connect("127.0.0.1", NetworkServer.listenPort);
            PCAction guest = null;
            StepUntil(() => (guest = Array.Find(UnityEngine.Object.FindObjectsOfType<PCAction>(), a => a.isLocalPlayer)) != null);
            AlarmDisabler onServer = UnityEngine.Object.Instantiate(device).GetComponent<AlarmDisabler>();
            NetworkServer.Spawn(onServer.gameObject);
            AlarmDisabler onClient = null;
            StepUntil(() => (onClient = Array.Find(UnityEngine.Object.FindObjectsOfType<AlarmDisabler>(), d => !d.isServer)) != null);

            PCController caught = null;
            GameEvents.GamePlayerAndActorEvent record = (pc, guard) => { if (pc.GetComponent<PCAction>().isServer) caught = pc; };
            GameEvents.PlayerCaught += record;
            try
            {
                guest.SetPlayerTrigger(PlayerTrigger.PlayerCaught, NetworkInstanceId.Invalid);
                onServer.EnableAlarm(true, null);
                StepUntil(() => caught != null && onClient.dimension == GameTypes.GameSpace.Dimension1);
            }
            finally
            {
                GameEvents.PlayerCaught -= record;
                PlayerData.SetPlayerController(NetPlayer.PCRole.Stealth, null);
            }

            Assert.NotNull(caught);
            Assert.Equal(GameTypes.GameSpace.Dimension1, onClient.dimension);
            Assert.NotEqual(GameTypes.GameSpace.Dimension1, onServer.dimension); // a server without a client of its own
            client.Disconnect();
            net.StopServer();
        }
    }
}
