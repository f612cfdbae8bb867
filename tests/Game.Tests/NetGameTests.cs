using System;
using dradelin.Game;
using dradelin.Game.GUI;
using dradelin.Game.Networking;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.Scenes;

namespace Game.Tests
{
    // The game's lobby networking (NetManager, NetPlayer) on the UNet stand-in. Engine state is static,
    // so these run one at a time with the other engine tests.
    [Collection("Engine")]
    public class NetGameTests : EngineTests
    {
        // peers reach each other's sockets
        public NetGameTests() { NetworkServer.dontListen = false; }

        static NetManager LobbyManager(NetPlayer lobbyPlayer)
        {
            GameObject go = new GameObject("NetManager");
            go.AddComponent<NetConnector>();
            NetManager manager = go.AddComponent<NetManager>();
            manager.lobbyScene = "lobby";
            manager.playScene = "mission";
            manager.lobbyPlayerPrefab = lobbyPlayer;
            FrameLoop.Step();
            return manager;
        }

        static NetPlayer LobbyScene()
        {
            FrameLoop.AddScene("lobby", () => { });
            SceneManager.LoadScene("lobby");
            FrameLoop.Step();
            GameObject prefab = new GameObject("NetPlayer");
            prefab.AddComponent<NetworkIdentity>();
            return prefab.AddComponent<NetPlayer>();
        }

        // Local co-op: the lobby is hosted without a socket, the second pad player is added on the same
        // machine, and once both seats are taken the players and the machine move to the lobby start.
        [Fact]
        public void LocalLobbySeatsTwoPlayersAndStartsTheLobby()
        {
            NetManager manager = LobbyManager(LobbyScene());
            manager.maxPlayersPerConnection = 2;
            manager.offline = true;
            GameObject gui = new GameObject("GUI");
            gui.SetActive(false);
            GUIManager guiManager = gui.AddComponent<GUIManager>();
            guiManager.guiCamera = new GameObject("GUICamera").AddComponent<Camera>();
            guiManager.enabled = false; // no scene fading
            gui.SetActive(true);
            bool entered = false;
            int lobbyStarts = 0;
            GUIEvents.GUIEvent onEnter = () => entered = true;
            GameEvents.GameStateChangeEvent onState = s => { if (s == GameStateManager.EGameState.eLobbyStart) lobbyStarts++; return true; };
            GUIEvents.EnterLobby += onEnter;
            GameEvents.GameStateChange += onState;
            try
            {
                manager.CreateLocalLobby();
                StepUntil(() => ClientScene.localPlayers.Count == 1);
                manager.TryToAddLocalPlayer();
                StepUntil(() => manager.netPlayerCount == 2 && lobbyStarts > 0);
            }
            finally
            {
                GUIEvents.EnterLobby -= onEnter;
                GameEvents.GameStateChange -= onState;
            }

            Assert.True(entered);
            Assert.Equal(2, manager.netPlayerCount);
            Assert.All(manager.players, p => Assert.Equal(GameStateManager.EGameState.eLobbyStart, p.m_ePlayerState));
            Assert.Equal(1, lobbyStarts); // one machine enters the lobby once
            manager.OnLocalMatchDestroy();
            Assert.False(NetworkServer.active);
        }

        // A NetManager serves the lobby on a loopback port; a client joins and gets its NetPlayer. The
        // client's radio message and role choice go to the server as commands: the message comes back
        // as an RPC (GameEvents.InteractionMessage), the role as the synced variable.
        [Fact]
        public void JoinedPlayersCommandsReachTheServerAndComeBack()
        {
            NetPlayer lobbyPlayer = LobbyScene();
            NetManager manager = LobbyManager(lobbyPlayer);
            manager.players = new NetPlayer[NetManager.maxNetPlayers];
            manager.characters = new NetCharacterBase[NetManager.maxNetPlayers];
            manager.networkPort = 0;
            Assert.True(manager.StartServer());

            NetworkClient client = new NetworkClient();
            ClientScene.RegisterPrefab(lobbyPlayer.gameObject);
            client.RegisterHandler(MsgType.Connect, m => { ClientScene.Ready(m.conn); ClientScene.AddPlayer(m.conn, 0); });
            client.Connect("127.0.0.1", NetworkServer.listenPort);

            NetPlayer joined = null;
            StepUntil(() => (joined = Array.Find(UnityEngine.Object.FindObjectsOfType<NetPlayer>(), p => p.isLocalPlayer)) != null);
            Assert.NotNull(joined);
            Assert.False(joined.isServer);
            Assert.Same(joined, manager.localPlayer);

            int heard = -1;
            bool heardFromServer = true;
            GameEvents.SelectMissionEvent record = (id, isServ) => { heard = id; heardFromServer = isServ; };
            GameEvents.InteractionMessage += record;
            try
            {
                joined.InteractionMessage(3);
                joined.CallCmdSetRole(NetPlayer.PCRole.Hacker);
                StepUntil(() => heard == 3 && joined.role == NetPlayer.PCRole.Hacker);
            }
            finally
            {
                GameEvents.InteractionMessage -= record;
            }

            Assert.Equal(3, heard);
            Assert.False(heardFromServer);
            Assert.Equal(NetPlayer.PCRole.Hacker, joined.role);
            client.Disconnect();
            manager.StopServer();
        }
    }
}
