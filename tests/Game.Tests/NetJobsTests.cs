using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using dradelin.Engine.Actors;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Level;
using dradelin.Engine.Networking;
using dradelin.Engine.Networking.Match;
using dradelin.Engine.Objects;
using dradelin.Game;
using dradelin.Game.Actors.PC;
using dradelin.Game.GUI;
using dradelin.Game.Networking;
using dradelin.Game.Utility;
using GameTypes;
using SocketIO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // The networking jobs as the game runs them: NetManager (with its NetConnector and NetMatch) against the
    // match-server stand-in at the address of Assets/StreamingAssets/Config.json, and the UNet stand-in on
    // loopback ports. The other player is its socket.io client speaking the game's messages. Engine state is
    // static, so these run one at a time with the other engine tests.
    [Collection("Engine")]
    public class NetJobsTests : EngineTests
    {
        // peers reach each other's sockets
        public NetJobsTests() { NetworkServer.dontListen = false; }

        public override void Dispose()
        {
            NetMatch.onLogin -= PlayerAccount.OnLogin;
            PlayerData.isRestarting = false; // static; a retry sets it
            base.Dispose();
        }

        static string Id() { return "player-" + Guid.NewGuid().ToString("N"); }

        static NetManager.Config Server()
        {
            NetManager.Config config = new NetManager.Config();
            JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "Config.json")), config);
            return config;
        }

        internal static bool Until(Func<bool> done, float dt = 1f / 60f, int seconds = 15)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.UtcNow > end)
                    return false;
                FrameLoop.Step(dt);
                Thread.Sleep(2);
            }
            return true;
        }

        static T Wait<T>(Func<T> reply) where T : class
        {
            Assert.True(Until(() => reply() != null));
            return reply();
        }

        static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        // The boot scene's networking object, the account and the player data; then online mode as the
        // game enters it (StartMatchMaker connects NetMatch to the configured server).
        static NetManager Online()
        {
            GameObject go = new GameObject("NetManager");
            NetConnector connector = go.AddComponent<NetConnector>();
            connector.natDiscoverTimeOut = 0.1f;
            connector.facilitatorTimeOut = 0.1f;
            NetManager manager = go.AddComponent<NetManager>();
            manager.lobbyScene = "lobby";
            manager.playScene = "mission";
            manager.players = new NetPlayer[NetManager.maxNetPlayers]; // sized in the scene's inspector
            manager.characters = new NetCharacterBase[NetManager.maxNetPlayers];
            new GameObject("PlayerAccount").AddComponent<PlayerAccount>().progressionGO = new GameObject("Progression");
            new GameObject("PlayerData").AddComponent<PlayerData>().playerName = "Vex";
            FrameLoop.Step();
            manager.privateAddress = manager.publicAddress = "127.0.0.1";
            manager.StartMatchMaker();
            return manager;
        }

        // The lobby scene the lobby manager seats players in (the play scene loads later), and the lobby
        // player prefab.
        static NetPlayer LobbyScene()
        {
            FrameLoop.AddScene("lobby", () => { });
            FrameLoop.AddScene("mission", () => { });
            SceneManager.LoadScene("lobby");
            FrameLoop.Step();
            GameObject prefab = new GameObject("NetPlayer");
            prefab.AddComponent<NetworkIdentity>();
            return prefab.AddComponent<NetPlayer>();
        }

        static GUIManager Gui()
        {
            GameObject gui = new GameObject("GUI");
            gui.SetActive(false);
            GUIManager guiManager = gui.AddComponent<GUIManager>();
            guiManager.guiCamera = new GameObject("GUICamera").AddComponent<Camera>();
            guiManager.mainMenu = new GameObject("MainMenu").transform;
            guiManager.enabled = false; // no scene fading
            gui.SetActive(true);
            return guiManager;
        }

        static SearchMessage Endpoint(int port)
        {
            return new SearchMessage { privateAddress = "127.0.0.1", privatePort = port, publicAddress = "127.0.0.1", publicPort = port };
        }

        // The server browser screen, with a list item prefab carrying GameMatch and a Button.
        static ServerBrowser Browser()
        {
            GameObject item = new GameObject("MatchItem");
            item.AddComponent<Button>();
            GameMatch gameMatch = item.AddComponent<GameMatch>();
            gameMatch.uiGameName = new GameObject("GameName").AddComponent<Text>();
            gameMatch.uiGameName.transform.SetParent(item.transform);
            gameMatch.uiPlayerName = new GameObject("PlayerName").AddComponent<Text>();
            gameMatch.uiPlayerName.transform.SetParent(item.transform);
            GameObject go = new GameObject("ServerBrowser");
            go.SetActive(false);
            go.AddComponent<ServerBrowser>().prefabUIMatchItem = item;
            return go.GetComponent<ServerBrowser>();
        }

        // Opens the browser screen and waits for the list it asks for; the match items it shows.
        static GameMatch[] Listed(ServerBrowser browser)
        {
            bool listed = false;
            NetMatch.ResponseDelegate<ListNetMatchResponse> done = r => listed = true;
            browser.gameObject.SetActive(false);
            browser.gameObject.SetActive(true);
            NetMatch.onListNetMatch += done;
            try
            {
                Assert.True(Until(() => listed));
            }
            finally
            {
                NetMatch.onListNetMatch -= done;
            }
            FrameLoop.Step();
            return browser.GetComponentsInChildren<GameMatch>();
        }

        // The game players spawned from the prefab.
        static NetCharacter[] Characters()
        {
            return Array.FindAll(UnityEngine.Object.FindObjectsOfType<NetCharacter>(), c => c.netId.Value != 0);
        }

        static void SignIn(NetMatch match, string id)
        {
            SaltNetResponse salt = null;
            match.GetSaltKey(new SaltRequest { id = id }, r => salt = r);
            Assert.True(Wait(() => salt).success);
            LoginNetResponse login = null;
            match.Login(new LoginRequest { password = "secret" }, r => login = r);
            Assert.True(Wait(() => login).success);
        }

        // The other player's client: the socket.io plug-in sending the game's requests; the replies it
        // hears are kept by event name until read.
        sealed class Peer
        {
            readonly SocketIOComponent socket;
            readonly List<KeyValuePair<string, string>> heard = new List<KeyValuePair<string, string>>();
            public readonly string id = Id();

            public Peer(params string[] events)
            {
                NetManager.Config config = Server();
                socket = new GameObject("Peer").AddComponent<SocketIOComponent>();
                socket.url = "ws://" + config.matchHost + ":" + config.matchPort + "/peer/?EIO=4&transport=websocket";
                foreach (string ev in new List<string>(events) { "salt", "login" })
                {
                    string name = ev;
                    socket.On(name, e => heard.Add(new KeyValuePair<string, string>(name, e.data == null ? "{}" : e.data.ToString())));
                }
                socket.enabled = true;
                socket.Connect();
                Emit("salt", new SaltRequest { id = id });
                Heard<SaltNetResponse>("salt");
                Emit("login", new LoginRequest { password = "secret" });
                Assert.True(Heard<LoginNetResponse>("login").success);
            }

            public void Emit(string ev, object msg)
            {
                socket.Emit(ev, new JSONObject(JsonUtility.ToJson(msg)));
            }

            public T Heard<T>(string ev, Func<T, bool> match = null)
            {
                T found = default(T);
                Assert.True(Until(() =>
                {
                    for (int i = 0; i < heard.Count; i++)
                    {
                        if (heard[i].Key != ev)
                            continue;
                        T reply = JsonUtility.FromJson<T>(heard[i].Value);
                        if (match != null && !match(reply))
                            continue;
                        heard.RemoveAt(i);
                        found = reply;
                        return true;
                    }
                    return false;
                }), "no " + ev);
                return found;
            }
        }

        // Friends, as MenuFriendList drives them: an invitation the other player declines is told back;
        // one received is told too, and the list PlayerAccount reloads shows it; accepting it makes
        // the two friends, and the other one is listed online.
        [Fact]
        public void FriendInvitationsAreAnsweredAndTheReloadedListFollows()
        {
            NetManager manager = Online();
            NetMatch.onLogin += PlayerAccount.OnLogin; // the login menu's hook: OnLogin loads the friends list
            string me = Id();
            SignIn(manager.netMatchMaker, me);
            PlayerAccount account = PlayerAccount.instance;
            Wait(() => account.friends);
            Peer peer = new Peer("Notification");

            string declinedBy = null, invitedBy = null;
            manager.NotificationAccountDecline += (n, v) => declinedBy = v;
            manager.NotificationAccountInvitation += (n, v) => { invitedBy = v; account.GetFriends(); };

            BasicNetResponse sent = null;
            manager.netMatchMaker.Invite(peer.id, r => sent = r);
            Assert.True(Wait(() => sent).success);
            Assert.Equal(me, peer.Heard<Notification>("Notification", n => n.name == "Account.Invitation").value);
            peer.Emit("Account.Decline", new AcceptRequest { email = me });
            Assert.Equal(peer.id, Wait(() => declinedBy));

            peer.Emit("Account.Invitation", new InvitationRequest { value = me });
            Assert.Equal(peer.id, Wait(() => invitedBy));
            Assert.True(Until(() => account.invitations.Count == 1));
            Assert.Equal(peer.id, account.invitations[0].email);

            BasicNetResponse accepted = null;
            manager.netMatchMaker.AcceptInvitation(peer.id, r => accepted = r);
            Assert.True(Wait(() => accepted).success);
            peer.Heard<Notification>("Notification", n => n.name == "Account.Accept" && n.value == me);
            account.GetFriends();
            Assert.True(Until(() => account.friends.Count == 1));
            Assert.Equal(peer.id, account.friends[0].email);
            Assert.True(account.friends[0].online);
            Assert.Empty(account.invitations);
        }

        // Party (MenuFriendList, the MainMenu pop-up, the character screen): an invitation withdrawn
        // and a party quit are told to the friend; once both members of a party are ready it starts,
        // and the server pairs the two: FoundGame reaches the game with the friend's address, and the
        // friend is given the port the game listens on.
        [Fact]
        public void ReadyPartyStartsAndIsPairedForAGame()
        {
            NetManager manager = Online();
            NetMatch match = manager.netMatchMaker;
            string me = Id();
            SignIn(match, me);
            Peer peer = new Peer("Notification", "FoundGame");
            List<string> told = new List<string>();
            NetManager.NotificationEvent record = (n, v) => told.Add(n + " " + v);
            manager.NotificationAccountAccept += record;
            manager.NotificationPartyAccept += record;
            manager.NotificationPartyReady += record;
            manager.NotificationPartyStart += record;
            match.Invite(peer.id, null);
            peer.Heard<Notification>("Notification", n => n.name == "Account.Invitation");
            peer.Emit("Account.Accept", new AcceptRequest { email = me });
            Assert.True(Until(() => told.Contains("Account.Accept " + peer.id)));

            match.PartyInvite(peer.id, null);
            peer.Heard<Notification>("Notification", n => n.name == "Party.Invite" && n.value == me);
            match.PartyCancel(peer.id, null);
            peer.Heard<Notification>("Notification", n => n.name == "Party.Cancel" && n.value == me);
            match.PartyInvite(peer.id, null);
            peer.Heard<Notification>("Notification", n => n.name == "Party.Invite" && n.value == me);
            peer.Emit("Party.Accept", new PartyRequest { email = me });
            Assert.True(Until(() => told.Contains("Party.Accept " + peer.id)));
            match.PartyQuit();
            peer.Heard<Notification>("Notification", n => n.name == "Party.Quit" && n.value == me);
            match.PartyInvite(peer.id, null);
            peer.Heard<Notification>("Notification", n => n.name == "Party.Invite" && n.value == me);
            peer.Emit("Party.Accept", new PartyRequest { email = me });

            FoundGameResponse found = null;
            manager.EventOnFoundGame += () => found = new FoundGameResponse();
            manager.networkPort = FreePort();
            manager.StartCoroutine(manager.PartyReady(0, () => { }));
            peer.Heard<Notification>("Notification", n => n.name == "Party.Ready" && n.value == me);
            int peerPort = FreePort();
            SearchMessage endpoint = Endpoint(peerPort);
            peer.Emit("Party.Ready", new PartyReadyMessage { privateAddress = endpoint.privateAddress, privatePort = peerPort,
                publicAddress = endpoint.publicAddress, publicPort = peerPort, slotId = 1 });
            Wait(() => found);
            Assert.Contains("Party.Ready " + peer.id, told);
            Assert.Contains("Party.Start " + peer.id, told);
            FoundGameResponse toPeer = peer.Heard<FoundGameResponse>("FoundGame");
            Assert.Equal("127.0.0.1", toPeer.privateAddress);
            Assert.Equal(manager.networkPort, toPeer.privatePort); // the game listens there while it checks
            Assert.Equal("0", toPeer.guid); // no facilitator link, so no guid to punch to
        }

        // Automatic matchmaking (the character screen's search): the game listens on its game port and
        // searches; paired with another player whose client reaches that port, the game is made the
        // host: it hosts the lobby on that port and seats its player, and the other player is sent
        // there and is let in.
        [Fact]
        public void SearchPairsThePlayersAndTheOneReachedHostsTheLobby()
        {
            NetPlayer lobbyPlayer = LobbyScene();
            NetManager manager = Online();
            manager.lobbyPlayerPrefab = lobbyPlayer;
            manager.automaticMatching = true;
            manager.networkPort = FreePort();
            Gui();
            SignIn(manager.netMatchMaker, Id());
            bool found = false, failed = false;
            int searching = 0;
            manager.EventOnFoundGame += () => found = true;
            manager.StartCoroutine(manager.SearchGame(0, n => searching = n, () => failed = true, n => { }));
            Assert.True(Until(() => searching > 0));

            Peer peer = new Peer("FoundGame", "joined");
            peer.Emit("LaunchSearch", Endpoint(FreePort()));
            FoundGameResponse game = peer.Heard<FoundGameResponse>("FoundGame");
            Assert.True(Until(() => found));
            Assert.Equal(manager.networkPort, game.privatePort);
            NetworkClient probe = new NetworkClient();
            probe.Connect(game.privateAddress, game.privatePort);
            Assert.True(Until(() => probe.isConnected));
            peer.Emit("Connectivity", new ConnectivityMessage { connectivity = "DirectPrivateClient", port = game.privatePort });

            JoinNetMatchResponse joined = peer.Heard<JoinNetMatchResponse>("joined");
            Assert.True(joined.success);
            Assert.True(Until(() => manager.localPlayer != null));
            Assert.True(NetworkServer.active);
            Assert.Equal(joined.port, NetworkServer.listenPort);
            Assert.Equal(joined.seeds, manager.currentSeeds);
            NetworkClient other = new NetworkClient();
            other.Connect(joined.address, joined.port);
            Assert.True(Until(() => other.isConnected && NetworkServer.connections.Count > 1 && NetworkServer.connections[1] != null));
            Assert.False(failed);
        }

        // When neither player reaches the other (no direct link, and no hole punch: without the
        // facilitator, which the RakNet stand-in never reaches, none is tried), the connector reports
        // NotAccessible, the server fails the pairing and the screen's failure callback searches
        // again; Back then cancels that search, so a player searching next is alone.
        [Fact]
        public void UnreachablePairFailsTheSearchAndACancelledSearchLeavesThePool()
        {
            NetManager manager = Online();
            NetConnector connector = manager.GetComponent<NetConnector>();
            connector.holePunchConnectionAttempt = true;
            connector.directConnectionTimeout = connector.hpConnectionTimeout = 1f;
            manager.automaticMatching = true;
            manager.networkPort = FreePort();
            SignIn(manager.netMatchMaker, Id());
            int searches = 0, failures = 0;
            NetManager.LaunchSearchFailedCallback onFail = null;
            onFail = () => { failures++; manager.StartCoroutine(manager.SearchGame(0, n => searches++, onFail, n => { })); };
            manager.EventOnFoundGame += () => { };
            manager.StartCoroutine(manager.SearchGame(0, n => searches++, onFail, n => { }));
            Assert.True(Until(() => searches == 1));

            Peer peer = new Peer("FoundGame", "ConnectivityFailed", "LaunchSearch");
            peer.Emit("LaunchSearch", Endpoint(FreePort()));
            Assert.Equal(2, peer.Heard<LaunchSearchResponse>("LaunchSearch").nbPlayers);
            peer.Heard<FoundGameResponse>("FoundGame");
            peer.Emit("Connectivity", new ConnectivityMessage { connectivity = "NotAccessible" });
            Assert.False(peer.Heard<BasicNetResponse>("ConnectivityFailed").success);
            Assert.True(Until(() => failures == 1 && searches == 2, 0.1f));

            manager.CancelSearch();
            CharListResponse barrier = null; // answered after the cancel is handled
            manager.netMatchMaker.GetCharList(r => barrier = r);
            Wait(() => barrier);
            peer.Emit("LaunchSearch", Endpoint(FreePort()));
            Assert.Equal(1, peer.Heard<LaunchSearchResponse>("LaunchSearch").nbPlayers);
        }

        // The server browser's own match (ServerBrowser.Create / DestroyMatch): it is advertised under
        // the player's name and the game hosts it on its game port; destroying it stops the host and
        // takes it off the list the browser shows.
        [Fact]
        public void BrowserMatchIsHostedThenDestroyedOffTheList()
        {
            NetPlayer lobbyPlayer = LobbyScene();
            NetManager manager = Online();
            manager.lobbyPlayerPrefab = lobbyPlayer;
            manager.networkPort = FreePort();
            Gui();
            string me = Id();
            PlayerData.instance.playerName = me;
            SignIn(manager.netMatchMaker, me);
            ServerBrowser browser = Browser();

            Listed(browser);
            browser.Create();
            Assert.True(Until(() => manager.localPlayer != null));
            Assert.Equal(manager.networkPort, NetworkServer.listenPort);
            Assert.Contains(Listed(browser), m => m.uiGameName.text == me + "'s Game");

            browser.DestroyMatch();
            Assert.False(NetworkServer.active);
            Assert.DoesNotContain(Listed(browser), m => m.uiGameName.text == me + "'s Game");
        }

        // Joining from the server browser: the other player's advertised match is listed, the game picks
        // it and joins; the address sent back is this machine's, but another game hosts it there, so
        // the game connects to it. Leaving it (DestroyMatch) frees the seat, so the match is listed
        // again.
        [Fact]
        public void BrowserJoinsTheListedMatchOfAnotherPlayer()
        {
            NetManager manager = Online();
            Gui();
            SignIn(manager.netMatchMaker, Id());
            Peer peer = new Peer("created");
            string name = peer.id + "'s Game";
            NetworkServerSimple host = new NetworkServerSimple();
            Assert.True(host.Listen(FreePort()));
            string address = "127.0.0.1:" + host.listenPort;
            peer.Emit("create", new CreateNetMatchRequest { name = name, size = 2, advertise = true, password = string.Empty,
                publicAddress = address, privateAddress = address, eloScore = 10 });
            CreateNetMatchResponse created = peer.Heard<CreateNetMatchResponse>("created");
            ServerBrowser browser = Browser();
            GameMatch item = Array.Find(Listed(browser), m => m.uiGameName.text == name);
            Assert.NotNull(item);

            bool joining = false;
            GUIEvents.GUIEvent onJoin = () => joining = true;
            GUIEvents.JoinGame += onJoin;
            try
            {
                item.SelectMatch();
                browser.Join();
                Assert.True(Until(() => { host.Update(); return manager.client != null && manager.client.isConnected; }));
            }
            finally
            {
                GUIEvents.JoinGame -= onJoin;
            }
            Assert.True(joining);
            Assert.Equal(created.seeds, manager.currentSeeds);
            Assert.Equal(host.listenPort, manager.networkPort);
            Assert.DoesNotContain(Listed(browser), m => m.uiGameName.text == name);

            browser.DestroyMatch();
            Assert.Contains(Listed(browser), m => m.uiGameName.text == name);
            host.Stop();
        }

        // Local co-op from the lobby to the mission and back (the lobby's start button, the end
        // menu's retry and back-to-lobby): with both roles taken, the host's start makes both seats
        // ready and the play scene loads with a game player per seat; a retry goes through the lobby
        // and loads the mission again; back to lobby returns the seats to the lobby scene.
        [Fact]
        public void ReadyLobbyLoadsTheMissionAndRetryAndBackToLobbyFollow()
        {
            NetPlayer lobbyPlayer = LobbyScene();
            GameObject gamePlayer = new GameObject("NetCharacter");
            gamePlayer.AddComponent<NetworkIdentity>();
            gamePlayer.AddComponent<NetCharacter>();
            UnityEngine.Object.DontDestroyOnLoad(gamePlayer);
            GameObject go = new GameObject("NetManager");
            go.AddComponent<NetConnector>();
            NetManager manager = go.AddComponent<NetManager>();
            manager.lobbyScene = "lobby";
            manager.playScene = "mission";
            manager.lobbyPlayerPrefab = lobbyPlayer;
            manager.gamePlayerPrefab = gamePlayer;
            manager.maxPlayersPerConnection = 2;
            new GameObject("PlayerData").AddComponent<PlayerData>();
            new GameObject("Managers").AddComponent<GameStateManager>();
            GUIManager gui = Gui();
            FrameLoop.Step();
            manager.offline = true;
            manager.CreateLocalLobby();
            Assert.True(Until(() => ClientScene.localPlayers.Count == 1));
            manager.TryToAddLocalPlayer();
            Assert.True(Until(() => manager.netPlayerCount == 2));
            manager.players[0].CallCmdSetRole(NetPlayer.PCRole.Stealth);
            manager.players[1].CallCmdSetRole(NetPlayer.PCRole.Hacker);
            Assert.True(Until(() => manager.players[1].role == NetPlayer.PCRole.Hacker));

            FrameLoop.Step(); // the seated players start
            gui.TriggerStartGame();
            Assert.True(Until(() => SceneManager.GetActiveScene().name == "mission" && Characters().Length == 2));
            Assert.Equal(new byte[] { 0, 1 }, Array.ConvertAll(Characters(), c => c.slot).OrderBy(b => b).ToArray());

            manager.players[0].OnRetry();
            Assert.True(Until(() => SceneManager.GetActiveScene().name == "lobby", 0.1f));
            Assert.True(Until(() => SceneManager.GetActiveScene().name == "mission" && Characters().Length == 2, 0.1f));

            manager.players[0].OnBackToLobby();
            Assert.True(Until(() => SceneManager.GetActiveScene().name == "lobby" && Characters().Length == 0, 0.1f));
            Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<NetPlayer>().Count(p => p.isLocalPlayer));
        }

        // The other player leaving mid-game: the host walks the game down to unload, goes back to the
        // lobby scene and tells the game it was disconnected, with an error.
        [Fact]
        public void PlayerLeavingMidGameUnloadsTheGameAndTellsTheDisconnect()
        {
            NetPlayer lobbyPlayer = LobbyScene();
            GameObject go = new GameObject("NetManager");
            go.AddComponent<NetConnector>();
            NetManager manager = go.AddComponent<NetManager>();
            manager.lobbyScene = "lobby";
            manager.playScene = "mission";
            manager.lobbyPlayerPrefab = lobbyPlayer;
            GameStateManager states = new GameObject("Managers").AddComponent<GameStateManager>();
            FrameLoop.Step();
            manager.players = new NetPlayer[NetManager.maxNetPlayers];
            manager.characters = new NetCharacterBase[NetManager.maxNetPlayers];
            manager.networkPort = 0;
            Assert.True(manager.StartServer());
            NetworkClient client = new NetworkClient();
            ClientScene.RegisterPrefab(lobbyPlayer.gameObject);
            client.RegisterHandler(MsgType.Connect, m => { ClientScene.Ready(m.conn); ClientScene.AddPlayer(m.conn, 0); });
            client.Connect("127.0.0.1", NetworkServer.listenPort);
            Assert.True(Until(() => Array.Exists(UnityEngine.Object.FindObjectsOfType<NetPlayer>(), p => p.isLocalPlayer)));
            foreach (GameStateManager.EGameState state in new[] { GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
                GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad, GameStateManager.EGameState.eGameInitialize,
                GameStateManager.EGameState.eGameStart })
                GameEvents.TriggerChangeGameState(state);
            Assert.Equal(GameStateManager.EGameState.eGameStart, states.state);

            bool? error = null;
            GameEvents.GameDisconnectedEvent onDisconnect = e => error = e;
            GameEvents.GameDisconnected += onDisconnect;
            try
            {
                client.Disconnect();
                Assert.True(Until(() => error != null));
            }
            finally
            {
                GameEvents.GameDisconnected -= onDisconnect;
            }
            Assert.True(error.Value);
            Assert.Equal(GameStateManager.EGameState.eGameUnload, states.state);
        }

        // A finished online match and the boards (the host's start report, ScoreManager's result, the
        // LeaderBoard screen): the result's reply is the map's board with the team, and the map,
        // personal and world boards list the result.
        [Fact]
        public void StoppedMatchIsOnTheMapPersonalAndWorldBoards()
        {
            NetManager manager = Online();
            NetMatch match = manager.netMatchMaker;
            SignIn(match, Id());
            int seed = new System.Random().Next(1, int.MaxValue);
            string host = Id(), guest = Id(), team = host + "/" + guest;
            StopNetMatchResponse board = null;
            NetMatch.ResponseDelegate<StopNetMatchResponse> populate = r => board = r; // as ObjectiveManager.PopulateLeaderboard
            NetMatch.onStopNetMatch += populate;
            try
            {
                match.StartMatch(new StartNetMatchRequest { seed = seed, hostCharName = host, guestCharName = guest, guestCharRole = 1, type = "Normal" }, null);
                match.StopMatch(new StopNetMatchRequest { win = true, time = 300, score = 1200 }, null);
                Wait(() => board);
            }
            finally
            {
                NetMatch.onStopNetMatch -= populate;
            }
            StopNetMatchResponse.Line line = Assert.Single(board.lines);
            Assert.Equal(1200, line.score);
            Assert.Equal(new[] { host, guest }, Array.ConvertAll(line.characters, c => c.name));

            MapLeaderboard map = null;
            match.MapScores(seed, 0, r => map = r);
            Assert.Equal(team, Assert.Single(Wait(() => map).lines).team);
            Assert.Equal(1, map.personal.rank);
            PersonalLeaderboard personal = null;
            match.PersonalScores(0, r => personal = r);
            Assert.Equal(seed, Assert.Single(Wait(() => personal).lines).seed);
            WorldLeaderboard world = null;
            match.WorldScores(true, 0, r => world = r);
            Assert.Equal(team, Wait(() => world).personal.team);
            Assert.Equal(1200, world.personal.averageScore);
            Assert.Contains(world.lines, l => l.team == team);
        }

        // The account's own records on the server: Steam sign-in is refused; an item unlocked through
        // NetManager comes back with the next login into PlayerAccount, and a deleted character leaves
        // the list.
        [Fact]
        public void UnlockedItemComesBackAtLoginAndDeletedCharacterLeavesTheList()
        {
            NetManager manager = Online();
            NetMatch match = manager.netMatchMaker;
            LoginNetResponse steam = null;
            match.Steam("00ff", "Vex", "76561190000000000", r => steam = r);
            Assert.False(Wait(() => steam).success);
            Assert.False(match.logged);

            string me = Id();
            SignIn(match, me);
            AddCharResponse added = null;
            match.AddChar(new AddCharRequest { slotId = 0, name = "Vex" }, r => added = r);
            Assert.True(Wait(() => added).success);
            manager.UnlockAccountElement(7);
            BasicNetResponse deleted = null;
            match.DelChar(new DelCharRequest { id = 0 }, r => deleted = r);
            Assert.True(Wait(() => deleted).success);
            CharListResponse list = null;
            match.GetCharList(r => list = r);
            Assert.Empty(Wait(() => list).characters);

            NetMatch.onLogin += PlayerAccount.OnLogin;
            SignIn(match, me);
            Assert.Equal(new List<int> { 7 }, PlayerAccount.GetCharData().unlockedItems);
        }

        // --- Two games on this machine, the other one in its own process -------------------------

        // A player character as its prefab holds it: network part, the actions of its role, an
        // inventory of its space and the controller.
        static GameObject PCPrefab(GameObject prefabs, NetPlayer.PCRole role)
        {
            GameObject go = Scenes.Child(prefabs, role.ToString());
            go.AddComponent<NetworkIdentity>().localPlayerAuthority = true;
            go.AddComponent<PCNetwork>();
            go.AddComponent<Seeker>();
            go.AddComponent<Rigidbody>();
            PCAction action;
            if (role == NetPlayer.PCRole.Hacker)
            {
                go.AddComponent<dradelin.Game.Actors.ActorNetPath>();
                go.AddComponent<PCHackerAI>();
                action = go.AddComponent<PCHackerAction>();
                action.dimension = GameSpaceEnum.Cyber;
            }
            else
            {
                go.AddComponent<ActorPath>();
                go.AddComponent<PCMovement>();
                go.AddComponent<PCGamePadSettings>();
                go.AddComponent<PCStealthAI>();
                action = go.AddComponent<PCStealthAction>();
            }
            action.role = role;
            Scenes.Child(go, "Inventory").AddComponent<Inventory>().dimension = action.dimension;
            go.AddComponent<PCController>().inputHandler = go.AddComponent<InputHandler>();
            return go;
        }

        const float Step = 0.1f; // the frame time of the two games, which run for some seconds

        // A new player's game on this machine as player/Program.cs boots it, up to the main menu, with
        // what its scenes hold: the play scene (a floor to generate, the players' spawn points), the
        // network manager's player prefabs, the GUI root's dialog and event system, the main menu's
        // character, server browser and lobby screens; on a free game port. It is signed in to the match
        // server, with a character saved there.
        static MainMenu OnlineGame(string me, bool automatic)
        {
            FrameLoop.AddScene("boot", Program.BuildBoot);
            FrameLoop.AddScene("_lobby", () => new GameObject("Layers").AddComponent<Layers>());
            FrameLoop.AddScene("mission", () =>
            {
                FloorGameZone zones = LevelJobsTests.MissionScene().GetComponent<FloorGameZone>();
                zones.stealthSpawn = Scenes.Add<SpawnPoint>(zones.gameObject, "StealthSpawn").transform;
                zones.stealthSpawn.GetComponent<SpawnPoint>().objectType = "Stealth";
                zones.hackerSpawn = Scenes.Add<SpawnPoint>(zones.gameObject, "HackerSpawn").transform;
                zones.hackerSpawn.GetComponent<SpawnPoint>().objectType = "Hacker";
            });
            SceneManager.LoadScene(0);
            Assert.True(Until(() => SceneManager.GetActiveScene().name == "_lobby", Step)); // the splash opened the main menu

            NetManager net = NetManager.instance;
            GameObject prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(prefabs);
            GameObject stealth = PCPrefab(prefabs, NetPlayer.PCRole.Stealth);
            GameObject lobbyPlayer = Scenes.Child(prefabs, "NetPlayer");
            lobbyPlayer.AddComponent<NetworkIdentity>().localPlayerAuthority = true;
            lobbyPlayer.AddComponent<GUIPlayer>().stealthPcPrefabs = new[] { stealth, stealth }; // by gender
            net.lobbyPlayerPrefab = lobbyPlayer.AddComponent<NetPlayer>();
            net.gamePlayerPrefab = Scenes.Child(prefabs, "NetCharacter");
            net.gamePlayerPrefab.AddComponent<NetworkIdentity>().localPlayerAuthority = true;
            net.gamePlayerPrefab.AddComponent<NetCharacter>().hackerPcPrefab = PCPrefab(prefabs, NetPlayer.PCRole.Hacker);
            net.spawnPrefabs.AddRange(new[] { stealth, net.gamePlayerPrefab.GetComponent<NetCharacter>().hackerPcPrefab });
            net.playScene = "mission";
            net.players = new NetPlayer[NetManager.maxNetPlayers];
            net.characters = new NetCharacterBase[NetManager.maxNetPlayers];
            net.networkPort = FreePort();
            net.automaticMatching = automatic;
            NetConnector connector = net.GetComponent<NetConnector>();
            connector.natDiscoverTimeOut = connector.facilitatorTimeOut = 0.1f;

            GameObject gui = GUIManager.instance.gameObject;
            GUIManager.instance.errorWindow = Scenes.Dialog(gui);
            gui.AddComponent<EventSystem>();
            gui.AddComponent<StandaloneInputModule>();
            GameObject menuGo = GUIManager.instance.mainMenu.gameObject;
            menuGo.SetActive(false);
            MainMenu menu = menuGo.AddComponent<MainMenu>();
            ServerBrowser browser = Browser();
            browser.transform.SetParent(menuGo.transform, false);
            UILobby lobby = menuGo.AddComponent<UILobby>();
            lobby.lobbyGO = Scenes.Child(menuGo, "Lobby");
            lobby.lobbyGO.AddComponent<UILobbyProxy>().uiLobby = lobby;
            menu.menuLobby = lobby.lobbyGO.transform;
            LobbyTests.RolesScreen(lobby.lobbyGO);
            LobbyStartButton start = LobbyTests.StartButton(lobby.lobbyGO);
            start.loadingGO = Scenes.Child(lobby.lobbyGO, "Loading");
            start.loadingGO.SetActive(false);
            ScreensTests.OnlineCharacterScreens(menu, browser.transform);

            net.StartMatchMaker();
            NetMatch.onLogin += PlayerAccount.OnLogin;
            PlayerData.instance.playerName = me;
            SignIn(net.netMatchMaker, me);
            AddCharResponse added = null;
            net.netMatchMaker.AddChar(new AddCharRequest { slotId = 0, name = "Vex" }, r => added = r);
            Assert.True(Wait(() => added).success);
            menuGo.SetActive(true);
            menu.EnableScreen(menu.menuSelectCharacter);
            return menu;
        }

        // Two new players on this machine play online, the other one in his own process. Each chooses
        // his character, and they meet through the server browser (how: "create" or "join" the other's
        // match) or the automatic search ("search"). In the lobby the guest takes the host's role and
        // both are ready: the host refuses the start, the guest's ready having come. The host steps
        // back, takes the other role and is ready again: the mission loads and starts. Returns whether
        // this game hosted, the roles of its character and of the other's, and on the host the roles
        // of the characters by slot.
        static string Play(string me, string other, string how)
        {
            MainMenu menu = OnlineGame(me, how == "search");
            UIMenuCharacterSelection selection = menu.menuSelectCharacter.GetComponent<UIMenuCharacterSelection>();
            Assert.True(Until(() => selection.charSlot1.transform.childCount == 1, Step)); // the server's list came
            ScreensTests.Submit(selection.validateButton);
            ServerBrowser browser = menu.GetComponentInChildren<ServerBrowser>(true);
            if (how == "create")
                browser.Create();
            if (how == "join")
            {
                GameMatch item = null;
                Assert.True(Until(() => (item = Array.Find(Listed(browser), m => m.uiGameName.text == other + "'s Game")) != null, Step));
                item.SelectMatch();
                browser.Join();
            }

            UILobby lobby = menu.GetComponent<UILobby>();
            UICharacterSelection roles = lobby.GetComponentInChildren<UICharacterSelection>(true);
            LobbyStartButton start = lobby.GetComponentInChildren<LobbyStartButton>(true);
            NetPlayer[] players = null;
            Assert.True(Until(() => roles.InstantiatedOtherChar != null && (players = UnityEngine.Object.FindObjectsOfType<NetPlayer>()).Length == 2
                && Array.TrueForAll(players, p => p.role != NetPlayer.PCRole.None), Step));
            NetManager net = NetManager.instance;
            bool host = NetworkServer.active;
            if (!host)
                GUIManager.instance.TriggerChangeStealthRoleValue(true);
            Assert.True(Until(() => Array.TrueForAll(players, p => p.role == NetPlayer.PCRole.Stealth), Step));
            start.ReadyButtonPressed(true);
            Assert.True(Until(() => start.loadingGO.activeSelf, Step)); // the countdown ran out
            if (host)
            {
                Assert.True(Until(() => Array.Find(players, p => !p.isLocalPlayer).readyToBegin, Step));
                Assert.False(net.localPlayer.readyToBegin);
                Assert.Equal("_lobby", SceneManager.GetActiveScene().name);
                start.BackButtonPressed(true);
                GUIManager.instance.TriggerChangeHackerRoleValue(true);
                Assert.True(Until(() => net.localPlayer.role == NetPlayer.PCRole.Hacker, Step));
                start.ReadyButtonPressed(true);
            }
            Assert.True(Until(() => GameStateManager.instance.state == GameStateManager.EGameState.eGameStart, Step));

            Func<string, NetPlayer.PCRole> role = tag => GameObject.FindGameObjectWithTag(tag).GetComponent<PCController>().actions.role;
            string seen = (host ? "host, " : "guest, ") + role("Player") + " beside " + role("Teammate");
            if (host)
                seen += ", slots " + string.Join(" ", Array.ConvertAll(net.characters, c => c.GetComponent<PCController>().actions.role));
            return seen;
        }

        // The other game of Play, in its own process (arguments me, other, how). It reports what it saw,
        // then plays on until the test ends it.
        static int PlayOther(string[] args)
        {
            SecondProcess.Report(Play(args[0], args[1], args[2]));
            while (true)
            {
                FrameLoop.Step(Step);
                Thread.Sleep(2);
            }
        }

        // The server browser and the lobby between two games on this machine, to the mission's start.
        [Fact]
        public void TwoGamesMeetThroughTheBrowserAndStartTheMissionOnceTheirRolesDiffer()
        {
            string me = Id();
            using (SecondProcess other = new SecondProcess(PlayOther, Id(), me, "join"))
            {
                Assert.Equal("host, Hacker beside Stealth, slots Hacker Stealth", Play(me, null, "create"));
                string seen = null;
                Until(() => (seen = other.Next()) != null || other.Ended, Step, 60);
                Assert.True(seen != null, other.ToString());
                Assert.Equal("guest, Stealth beside Hacker", seen);
            }
        }
    }
}
