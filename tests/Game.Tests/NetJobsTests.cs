using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using dradelin.Engine.Networking;
using dradelin.Engine.Networking.Match;
using dradelin.Game;
using dradelin.Game.GUI;
using dradelin.Game.Networking;
using SocketIO;
using UnityEngine;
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

        static bool Until(Func<bool> done, float dt = 1f / 60f)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(15);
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
        // it and joins; the address sent back is this machine's, which the game takes as a match it
        // already hosts, so it goes to the lobby without connecting a client. Leaving it (DestroyMatch)
        // frees the seat, so the match is listed again.
        [Fact]
        public void BrowserJoinsTheListedMatchOfAnotherPlayer()
        {
            NetManager manager = Online();
            Gui();
            SignIn(manager.netMatchMaker, Id());
            Peer peer = new Peer("created");
            string name = peer.id + "'s Game";
            string address = "127.0.0.1:" + FreePort();
            peer.Emit("create", new CreateNetMatchRequest { name = name, size = 2, advertise = true, password = string.Empty,
                publicAddress = address, privateAddress = address, eloScore = 10 });
            CreateNetMatchResponse created = peer.Heard<CreateNetMatchResponse>("created");
            ServerBrowser browser = Browser();
            GameMatch item = Array.Find(Listed(browser), m => m.uiGameName.text == name);
            Assert.NotNull(item);

            bool joining = false, entered = false;
            GUIEvents.GUIEvent onJoin = () => joining = true;
            GUIEvents.GUIEvent onEnter = () => entered = true;
            GUIEvents.JoinGame += onJoin;
            GUIEvents.EnterLobby += onEnter;
            try
            {
                item.SelectMatch();
                browser.Join();
                Assert.True(Until(() => entered));
            }
            finally
            {
                GUIEvents.JoinGame -= onJoin;
                GUIEvents.EnterLobby -= onEnter;
            }
            Assert.True(joining);
            Assert.Equal(created.seeds, manager.currentSeeds);
            Assert.False(NetworkClient.active);
            Assert.DoesNotContain(Listed(browser), m => m.uiGameName.text == name);

            browser.DestroyMatch();
            Assert.Contains(Listed(browser), m => m.uiGameName.text == name);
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
    }
}
