using System;
using System.Threading;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Actors.Sense;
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
    // between a server and a client (in the same process, or a host and a guest game in two) that each
    // hold their own copy of the object.
    [Collection("Engine")]
    public class SyncVarTests : EngineTests
    {
        // the client reaches the server's socket
        public SyncVarTests() { NetworkServer.dontListen = false; }

        // The server spawns a minigame station; a joined client gets its own copy. A progress change made
        // on the server through the synced setter reaches the client's copy as a delta. A minigame started
        // at the station once the game has started shows on the client's copy of its jail door.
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
            Child(prefab, "Door").AddComponent<Animator>().gameObject.AddComponent<DoorJailAnimation>();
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

            new GameObject("Managers").AddComponent<GameStateManager>();
            GameStates(GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart, GameStateManager.EGameState.eLobbyEnd,
                GameStateManager.EGameState.eGameLoad, GameStateManager.EGameState.eGameInitialize, GameStateManager.EGameState.eGameStart);
            onServer.NetworkminigameCompleted = false;
            StepUntil(() => !onClient.minigameCompleted);
            Assert.True(onClient.GetComponentInChildren<Animator>().GetBool("Minigame"));

            onServer.Networkprogress = 0.5f;
            StepUntil(() => onClient.progress == 0.5f);

            Assert.Equal(0.5f, onClient.progress);
            client.Disconnect();
            manager.StopServer();
        }

        // The players' (with a pool of one noise wave), the alarm device's and the noise wave's
        // prefabs, as both games hold them.
        static GameObject[] Prefabs()
        {
            GameObject prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            GameObject player = Child(prefabs, "Stealth");
            player.AddComponent<NetworkIdentity>().localPlayerAuthority = true;
            player.AddComponent<PCAction>().role = NetPlayer.PCRole.Stealth;
            player.AddComponent<PCController>();
            GameObject device = Child(prefabs, "AlarmPanel");
            device.AddComponent<NetworkIdentity>();
            device.AddComponent<AlarmDisabler>();
            GameObject wave = Child(prefabs, "Noise");
            wave.AddComponent<NetworkIdentity>().localPlayerAuthority = true;
            wave.AddComponent<NoiseVolume>();
            NoiseVolumePool pool = player.AddComponent<NoiseVolumePool>();
            pool.poolSize = 1;
            pool.prefabNoiseVolume = wave;
            return new[] { player, device, wave };
        }

        // The guest's game with the prefabs registered joins the host on that port and adds its player.
        static void JoinWithPlayer(string port)
        {
            foreach (GameObject prefab in Prefabs())
                ClientScene.RegisterPrefab(prefab);
            NetworkClient client = new NetworkClient();
            client.RegisterHandler(MsgType.Connect, m => { ClientScene.Ready(m.conn); ClientScene.AddPlayer(m.conn, 0); });
            client.Connect("127.0.0.1", int.Parse(port));
        }

        // The guest's game (argument: the host's port): it joins with its player, takes the wave
        // the host made for his pool, lets it die down and reports whether it went back to the pool.
        static int NoiseGuest(string[] args)
        {
            JoinWithPlayer(args[0]);
            NoiseVolumePool pool = null;
            StepUntil(() => (pool = Array.Find(UnityEngine.Object.FindObjectsOfType<NoiseVolumePool>(), p => p.isLocalPlayer)) != null);
            NoiseVolume wave = null;
            StepUntil(() => (wave = pool.GetFreeNoiseVolume()) != null);
            wave.enabled = true;
            for (int i = 0; i < 6; i++) FrameLoop.Step(0.25f);
            SecondProcess.Report((!wave.enabled && pool.GetFreeNoiseVolume() == wave).ToString());
            return 0;
        }

        // Host and guest in two processes: the noise wave the host makes for the guest's pool reaches
        // the guest's copy of the pool, and once used and died down it is back in that pool.
        [Fact]
        public void GuestsNoiseWaveGoesBackToHisPoolOnceItHasDiedDown()
        {
            NetworkManager net = new GameObject("Net").AddComponent<NetworkManager>();
            net.playerPrefab = Prefabs()[0];
            net.autoCreatePlayer = false;
            net.networkPort = 0;
            Assert.NotNull(net.StartHost());

            using (SecondProcess guest = new SecondProcess(NoiseGuest, NetworkServer.listenPort.ToString()))
            {
                string seen = null;
                NetJobsTests.Until(() => (seen = guest.Next()) != null || guest.Ended);
                Assert.True(seen != null, guest.ToString());
                Assert.Equal(true.ToString(), seen);
            }
        }

        // The guest's game, in its own process (argument: the host's port). It joins with its player,
        // whose PCAction command tells the host it is caught, and reports the dimension its copy of the
        // host's alarm device takes.
        static int Guest(string[] args)
        {
            JoinWithPlayer(args[0]);
            PCAction guest = null;
            StepUntil(() => (guest = Array.Find(UnityEngine.Object.FindObjectsOfType<PCAction>(), a => a.isLocalPlayer)) != null);
            guest.SetPlayerTrigger(PlayerTrigger.PlayerCaught, NetworkInstanceId.Invalid);
            AlarmDisabler device = null;
            StepUntil(() => (device = UnityEngine.Object.FindObjectOfType<AlarmDisabler>()).dimension == GameTypes.GameSpace.Dimension1);
            SecondProcess.Report(device.dimension.ToString());
            return 0;
        }

        // Host and guest in two processes: the guest's player is caught, and PCAction's command reaches
        // the host's copy of the player, which fires the trigger there. The host then arms its alarm
        // device: AlarmDisabler's RPC reaches the guest's copy, which takes the stealth agent's dimension.
        [Fact]
        public void GuestsPlayerCommandRunsOnTheHostAndTheHostsAlarmRpcOnTheGuest()
        {
            GameObject[] prefabs = Prefabs();
            NetworkManager net = new GameObject("Net").AddComponent<NetworkManager>();
            net.playerPrefab = prefabs[0];
            net.autoCreatePlayer = false;
            net.networkPort = 0;
            Assert.NotNull(net.StartHost());
            AlarmDisabler device = UnityEngine.Object.Instantiate(prefabs[1]).GetComponent<AlarmDisabler>();
            NetworkServer.Spawn(device.gameObject);

            PCController caught = null;
            GameEvents.GamePlayerAndActorEvent record = (pc, guard) => caught = pc;
            GameEvents.PlayerCaught += record;
            try
            {
                using (SecondProcess guest = new SecondProcess(Guest, NetworkServer.listenPort.ToString()))
                {
                    NetJobsTests.Until(() => caught != null || guest.Ended);
                    Assert.True(caught != null, guest.ToString());
                    device.EnableAlarm(true, null);
                    string seen = null;
                    NetJobsTests.Until(() => (seen = guest.Next()) != null || guest.Ended);
                    Assert.True(seen != null, guest.ToString());
                    Assert.Equal(GameTypes.GameSpace.Dimension1.ToString(), seen);
                }
            }
            finally
            {
                GameEvents.PlayerCaught -= record;
            }
        }
    }
}
