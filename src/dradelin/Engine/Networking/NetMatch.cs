/*
 * Wraps a Socket.IO client component on the same GameObject and turns it into a request/reply API
 * for login, characters, friends, parties, matches, matchmaking and leaderboards. Most public
 * methods check the socket, call Connect when it is not connected, store the caller's callback in
 * a delegate field for that event, serialize a request object with JsonUtility and emit it under
 * an event name. Handlers registered in Connect parse each incoming event back with JsonUtility
 * and invoke the stored delegate; some clear it after one reply, others keep it for repeated
 * server pushes. OnEnable finds or adds the socket and connects, while OnDisable and Close
 * unregister every handler and disable the socket, so the next Connect registers them again. Each
 * event has a single delegate field, so a second request of the same kind replaces the callback of
 * one still waiting.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Types;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.Networking.Interfaces;
using System.Collections.Generic;
using SocketIO;
using dradelin.Engine.Networking.Match;
using dradelin.Game.Networking;

namespace dradelin.Engine.Networking
{
    /// <summary>
    /// Communicates with the match server over Socket.IO.
    /// </summary>

    [AddComponentMenu("xlDev/Networking/NetMatch")]
    public class NetMatch : MonoBehaviour
    {
		/// <summary>
		/// Read only in Awake; when true the component turns itself off there, so by Unity's
		/// lifecycle OnEnable does not run and no socket is added or connected until something
		/// enables it again.
		/// </summary>
		public static bool kDisabledInAwake = false;

        public enum Protocol
        {
            http,
            https,
            ws
        }

        /// <summary>
        /// Callback shape for every reply: one parsed response object, no return value.
        /// </summary>
        public delegate void ResponseDelegate<T>(T response);

		/// <summary>
		/// Serializable holder for three Engine.IO query values; its EIO and transport defaults
		/// match the values written into the query string that Connect builds.
		/// </summary>
		[System.Serializable]
        public class SocketConnector
        {
            public int EIO = 4;
            public string transport = "websocket";
            public string version = "0.1";
        }

        /// <summary>
        /// Connect resolves the socket path against this value, but only in its registration
        /// branch, so a new base takes effect on the first Connect or the first one after Close.
        /// </summary>
        public Uri baseUri
        {
            get { return m_BaseUri; }
            set { m_BaseUri = value; }
        }
        /// <summary>
        /// Default server root used until baseUri is assigned.
        /// </summary>
        private Uri m_BaseUri = new Uri(@"wss://games.matchserver.example");
        /// <summary>
        /// Empty until SetProjectID is called; copied into projectId by DestroyMatch(MatchInfo).
        /// </summary>
        private string m_ProjectID = string.Empty;
        private const string kMultiNetIdKey = "CloudTalreLiaStudios";

        /// <summary>
        /// Found or added in OnEnable and set to null in OnDisable; request methods test it with
        /// Unity's implicit bool, which is also false for a destroyed component, and return early
        /// when it is missing.
        /// </summary>
        protected SocketIO.SocketIOComponent socket;

		/// <summary>
		/// Static, so shared by every NetMatch instance; the matching handler invokes it on each
		/// reply after the per-request callback, and this class never clears it.
		/// </summary>
		public static ResponseDelegate<LoginNetResponse> onLogin;
        public static ResponseDelegate<ListNetMatchResponse> onListNetMatch;
        public static ResponseDelegate<StopNetMatchResponse> onStopNetMatch;

        /// <summary>
        /// Per-request callbacks: OnLogin, OnCharList, OnCharAdd, OnCharDel, OnStopMatch and
        /// OnSocketList set their field to null after invoking it once, while m_onSalt and the
        /// fields without the m_ prefix stay set until replaced or cleared in OnDisable.
        /// </summary>
        protected ResponseDelegate<SaltNetResponse> m_onSalt;
        protected ResponseDelegate<LoginNetResponse> m_onLogin;
        protected ResponseDelegate<CharListResponse> m_onCharList;
        protected ResponseDelegate<AddCharResponse> m_onAddChar;
        protected ResponseDelegate<StartNetMatchResponse> onStartNetMatch;
        protected ResponseDelegate<StopNetMatchResponse> m_onStopNetMatch;
        protected ResponseDelegate<CreateNetMatchResponse> onCreateNetMatch;
        protected ResponseDelegate<BasicNetResponse> onDestroyNetMatch;
        protected ResponseDelegate<BasicNetResponse> onDropConnection;
        protected ResponseDelegate<BasicNetResponse> m_onDelChar;
        protected ResponseDelegate<JoinNetMatchResponse> onJoinNetMatch;
        protected ResponseDelegate<ListNetMatchResponse> m_onListNetMatch;
        /// <summary>
        /// Matchmaking delegates that LaunchSearch and PartyReady point at NetManager.instance;
        /// they stay set, so every later push of these events reaches the same methods.
        /// </summary>
        protected ResponseDelegate<FoundGameResponse> onFoundGame;
        protected ResponseDelegate<LaunchSearchResponse> onLaunchSearch;
        protected ResponseDelegate<MatchingNbPlayersResponse> onMatchingNbPlayers;
        protected ResponseDelegate<BasicNetResponse> onAccountUnlockItem;
        protected ResponseDelegate<BasicNetResponse> onCharacterUnlockItem;
        protected ResponseDelegate<BasicNetResponse> onCharacterSkipTutorial;
        protected ResponseDelegate<HolePunchStep2Response> onHolePunchStep2;
        protected ResponseDelegate<BasicNetResponse> onConnectivityFailed;
        protected ResponseDelegate<BasicNetResponse> onFriendsInvitation;
        protected ResponseDelegate<BasicNetResponse> onFriendsAccept;
        protected ResponseDelegate<BasicNetResponse> onFriendsDecline;
        protected ResponseDelegate<FriendsResponse> onFriends;
        protected ResponseDelegate<BasicNetResponse> onPartyInvite;
        protected ResponseDelegate<BasicNetResponse> onPartyAccept;
        protected ResponseDelegate<BasicNetResponse> onPartyCancel;
        protected ResponseDelegate<SeedConsumeResponse> onSeed;

        /// <summary>
        /// Enumerators of the one-frame coroutines started by GetSaltKey, Login, GetCharList,
        /// AddChar and DelChar; each coroutine reads its own field to stop itself, and OnSalt and
        /// OnLogin also advance theirs.
        /// </summary>
        private IEnumerator waitSaltRes;
        private IEnumerator waitLoginRes;
        private IEnumerator waitCharList;
        private IEnumerator waitAddChar;
        private IEnumerator waiDelChar;

        /// <summary>
        /// Set to true by OnSocketClose; this class does not set it back to false.
        /// </summary>
        [HideInInspector]
        public bool hasClosed = false;
        /// <summary>
        /// Copied from the success field of each login reply in OnLogin, so it reflects only the
        /// most recent reply.
        /// </summary>
        [HideInInspector]
        public bool logged = false;

        /// <summary>
        /// Two independent steps: register all handlers and set the URL only while the socket
        /// component is disabled, then connect if not connected. OnEnable and Close leave the
        /// socket disabled, so handlers are registered once per cycle and repeated calls from
        /// request methods do not add them twice. Returns at once when there is no socket.
        /// </summary>
        protected void Connect()
        {
            if (socket == null)
            {
                return;
            }
            if (!socket.enabled)
            {
                Uri rootUri = new Uri(baseUri, "/hacktag/?EIO=4&transport=websocket&version=0.9.1f2");
                socket.url = rootUri.ToString();
                // Each On here has a matching Off in Close; a new event must be added in both
                // places, or Close leaves a handler behind.
                socket.On("open", OnSocketOpen);
                socket.On("close", OnSocketClose);
                socket.On("error", OnSocketError);
                socket.On("boop", OnSocketBoop);
                socket.On("salt", OnSalt);
                socket.On("login", OnLogin);
                socket.On("stopmatch", OnStopMatch);
                socket.On("charlist", OnCharList);
                socket.On("charadd", OnCharAdd);
                socket.On("chardel", OnCharDel);
                socket.On("list", OnSocketList);
                socket.On("created", OnSocketCreated);
                socket.On("joined", OnSocketJoined);
                socket.On("destroyed", OnSocketDestroyed);
                socket.On("FoundGame", OnFoundGame);
                socket.On("LaunchSearch", OnLaunchSearch);
                socket.On("MatchMaking.NbPlayers", OnMatchingNbPlayers);
                socket.On("Account.UnlockItem.Response", OnAccountUnlockItem);
                socket.On("Character.UnlockItem.Response", OnCharacterUnlockItem);
                socket.On("Character.SkipTutorial.Response", OnCharacterSkipTutorial);
                socket.On("HolePunchStep2", OnHolePunchStep2);
                socket.On("ConnectivityFailed", OnConnectivityFailed);
                socket.On("Account.Friends", OnFriends);
                socket.On("Account.Invitation", OnFriendsInvitation);
                socket.On("Account.Accept", OnFriendsAccept);
                socket.On("Account.Decline", OnFriendsDecline);
                socket.On("Party.Invite", OnPartyInvite);
                socket.On("Party.Accept", OnPartyAccept);
                socket.On("Party.Cancel", OnPartyCancel);
                socket.On("Notification", OnNotification);
                socket.On("Seed.Consume", OnSeed);

                // Enabling the component also marks the handlers as registered, since the
                // not-enabled test above is the only guard against registering twice.
                socket.enabled = true;
            }
            // Runs even when the registration branch was skipped, so a socket that lost its
            // connection but stayed enabled only reconnects.
            if (!socket.IsConnected)
            {
                socket.Connect();
            }
        }

        /// <summary>
        /// Closes the connection when it is open, removes every handler Connect registered and
        /// disables the socket component, which re-arms the registration branch for the next
        /// Connect. Returns at once when there is no socket.
        /// </summary>
        protected void Close()
        {
            if (socket == null)
            {
                return;
            }
            //Request Deconnexion
            if (socket.IsConnected)
            {
                socket.Close();
            }

            socket.Off("open", OnSocketOpen);
            socket.Off("close", OnSocketClose);
            socket.Off("error", OnSocketError);

            socket.Off("boop", OnSocketBoop);
            socket.Off("salt", OnSalt);
            socket.Off("login", OnLogin);
            socket.Off("stopmatch", OnStopMatch);
            socket.Off("charlist", OnCharList);
            socket.Off("charadd", OnCharAdd);
            socket.Off("chardel", OnCharDel);
            socket.Off("list", OnSocketList);
            socket.Off("created", OnSocketCreated);
            socket.Off("joined", OnSocketJoined);
            socket.Off("destroyed", OnSocketDestroyed);

            socket.Off("FoundGame", OnFoundGame);
            socket.Off("LaunchSearch", OnLaunchSearch);
            socket.Off("MatchMaking.NbPlayers", OnMatchingNbPlayers);
            socket.Off("Account.UnlockItem.Response", OnAccountUnlockItem);
            socket.Off("Character.UnlockItem.Response", OnCharacterUnlockItem);
            socket.Off("Character.SkipTutorial.Response", OnCharacterSkipTutorial);
            socket.Off("HolePunchStep2", OnHolePunchStep2);
            socket.Off("ConnectivityFailed", OnConnectivityFailed);
            socket.Off("Account.Friends", OnFriends);
            socket.Off("Account.Invitation", OnFriendsInvitation);
            socket.Off("Account.Accept", OnFriendsAccept);
            socket.Off("Account.Decline", OnFriendsDecline);
            socket.Off("Party.Invite", OnPartyInvite);
            socket.Off("Party.Accept", OnPartyAccept);
            socket.Off("Party.Cancel", OnPartyCancel);
            socket.Off("Notification", OnNotification);
            socket.Off("Seed.Consume", OnSeed);

            // This disable is what lets a later Connect set the URL and register the handlers
            // again.
            if (socket.enabled)
            {
                socket.enabled = false;
            }
        }

		protected void Awake()
		{
			if(kDisabledInAwake)
				enabled=false;
		}
		
        /// <summary>
        /// Reuses a SocketIOComponent already on the GameObject or adds one, and turns the
        /// component off if neither gives a socket.
        /// </summary>
        protected void OnEnable()
        {
            socket = GetComponent<SocketIO.SocketIOComponent>();
            if (socket == null)
            {
                socket = gameObject.AddComponent<SocketIO.SocketIOComponent>();
            }
            if (socket == null)
            {
                enabled = false;
                return;
            }
            // Forced off before Connect so Connect always takes its registration branch, even when
            // an existing socket component was already enabled.
            socket.enabled = false;
            
            Connect();
        }

        /// <summary>
        /// Clears the five match delegates so a callback from before the disable cannot fire after
        /// a later enable, closes the socket, then drops the reference so request methods return
        /// early until OnEnable runs again.
        /// </summary>
        protected void OnDisable()
        {
            onCreateNetMatch = null;
            onDestroyNetMatch = null;
            onDropConnection = null;
            onJoinNetMatch = null;
            m_onListNetMatch = null;
            Close();
            socket = null;
        }

        /// <summary>
        /// Closes without clearing the socket reference, so a later request still finds the socket
        /// and its Connect call re-registers the handlers and reconnects.
        /// </summary>
        public void Shutdown()
        {
            Close();
        }

        /// <summary>
        /// Sends the ticket string, name and ID as one authentication request. The callback is
        /// stored in m_onLogin, so it runs, once, when the next login event arrives in OnLogin.
        /// </summary>
        public void Steam(string hexString, string name, string steamID, ResponseDelegate<LoginNetResponse> callback)
        {
            if (!socket)
            {
                return;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            m_onLogin = callback;
            SteamRequest request = new SteamRequest();
            request.ticket = hexString;
            request.name = name;
            request.steamID = steamID;
            socket.Emit("Steam.Authenticate", new JSONObject(JsonUtility.ToJson(request)));
        }

        /// <summary>
        /// One-way message carrying a log string; no handler or callback is tied to it.
        /// </summary>
        public void SendNatInfo(string log)
        {
            if (!socket)
            {
                return;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            NatDiscovererRequest request = new NatDiscovererRequest();
            request.log = log;
            socket.Emit("NatDiscoverer.Log", new JSONObject(JsonUtility.ToJson(request)));
        }
        /// <summary>
        /// Emits the machine details under the machine event and returns null on every path, so
        /// there is nothing for a caller to yield on.
        /// </summary>
        public Coroutine SendMachineInfo(MachineInfoRequest req, ResponseDelegate<BasicNetResponse> callback)
        {
            if (!socket)
            {
                return null;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }            

            socket.Emit("machine", new JSONObject(JsonUtility.ToJson(req)));
            return null;
        }
        
        /// <summary>
        /// Same pattern as SendMachineInfo, under the graphics event.
        /// </summary>
        public Coroutine SendGraphicsInfo(GraphicsInfoRequest req, ResponseDelegate<BasicNetResponse> callback)
        {
            if (!socket)
            {
                return null;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }

            socket.Emit("graphics", new JSONObject(JsonUtility.ToJson(req)));
            return null;
        }

        /// <summary>
        /// The request is built before the socket check. The callback goes into onSeed, which is
        /// not cleared, and the reply comes back on the same event name that is emitted.
        /// </summary>
        public Coroutine SeedConsume(int slotId, int seedCount, ResponseDelegate<SeedConsumeResponse> callback)
        {
            SeedConsumeRequest req = new SeedConsumeRequest(slotId, seedCount);
            if (!socket)
            {
                return null;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            onSeed = callback;
            socket.Emit("Seed.Consume", new JSONObject(JsonUtility.ToJson(req)));
            return null;
        }

        /// <summary>
        /// Yields once and, when resumed, stops its own coroutine through waitSaltRes; a caller
        /// yielding on the Coroutine from GetSaltKey waits about one frame, and the reply itself is
        /// delivered through m_onSalt.
        /// </summary>
        private IEnumerator WaitSaltRes()
        {
            yield return null;
            StopCoroutine(waitSaltRes);
        }
        /// <summary>
        /// Stores the callback, emits the salt request, then starts and returns the one-frame
        /// coroutine. m_onSalt is not cleared by OnSalt, so any later salt event invokes this
        /// callback again.
        /// </summary>
        public Coroutine GetSaltKey(SaltRequest req, ResponseDelegate<SaltNetResponse> callback)
        {
            if (!socket)
            {
                return null;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            m_onSalt = callback;
            socket.Emit("salt", new JSONObject(JsonUtility.ToJson(req)));
            waitSaltRes = WaitSaltRes();
            return StartCoroutine(waitSaltRes);
        }

        /// <summary>
        /// Same one-frame pattern as WaitSaltRes, stopping through waitLoginRes.
        /// </summary>
        private IEnumerator WaitLoginRes()
        {
            yield return null;
            StopCoroutine(waitLoginRes);
        }
        /// <summary>
        /// Same flow as GetSaltKey, but OnLogin clears m_onLogin after the first reply, so each
        /// call gets at most one invocation.
        /// </summary>
        public Coroutine Login(LoginRequest req, ResponseDelegate<LoginNetResponse> callback)
        {
            if (!socket)
            {
                return null;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            m_onLogin = callback;
            socket.Emit("login", new JSONObject(JsonUtility.ToJson(req)));
            waitLoginRes = WaitLoginRes();
            return StartCoroutine(waitLoginRes);
        }

        /// <summary>
        /// Sends an empty JSON object as the payload; the callback stays in onFriends, so every
        /// later Account.Friends event also reaches it.
        /// </summary>
        public void GetFriends(ResponseDelegate<FriendsResponse> callback)
        {
            if (!socket)
            {
                return;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            onFriends = callback;
            socket.Emit("Account.Friends", new JSONObject());
        }

        /// <summary>
        /// The request is built before the socket check. The reply arrives on Account.Invitation,
        /// the same event name that is emitted.
        /// </summary>
        public void Invite(string value, ResponseDelegate<BasicNetResponse> callback)
        {
            InvitationRequest req = new InvitationRequest();
            req.value = value;

            if (!socket)
            {
                return;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            onFriendsInvitation = callback;
            socket.Emit("Account.Invitation", new JSONObject(JsonUtility.ToJson(req)));
        }

        /// <summary>
        /// Accept and decline both send an AcceptRequest holding only the email; they differ only
        /// in the event name and the delegate field that receives the reply.
        /// </summary>
        public void AcceptInvitation(string email, ResponseDelegate<BasicNetResponse> callback)
        {
            AcceptRequest req = new AcceptRequest();
            req.email = email;

            if (!socket)
            {
                return;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            onFriendsAccept = callback;
            socket.Emit("Account.Accept", new JSONObject(JsonUtility.ToJson(req)));
        }

        public void DeclineInvitation(string email, ResponseDelegate<BasicNetResponse> callback)
        {
            AcceptRequest req = new AcceptRequest();
            req.email = email;

            if (!socket)
            {
                return;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            onFriendsDecline = callback;
            socket.Emit("Account.Decline", new JSONObject(JsonUtility.ToJson(req)));
        }

        /// <summary>
        /// Stores the callback in onPartyInvite, which the Party.Invite handler invokes for every
        /// event of that name, not only for this request's reply.
        /// </summary>
        public void PartyInvite(string email, ResponseDelegate<BasicNetResponse> callback)
        {
            PartyRequest req = new PartyRequest();
            req.email = email;

            if (!socket)
            {
                return;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            onPartyInvite = callback;
            socket.Emit("Party.Invite", new JSONObject(JsonUtility.ToJson(req)));
        }

        /// <summary>
        /// Points five matchmaking delegates at NetManager.instance before emitting, so match
        /// creation, joining, found game, hole punching and connectivity failure reach NetManager.
        /// Unlike LaunchSearch it leaves onLaunchSearch and onMatchingNbPlayers untouched. Returns
        /// false only when there is no socket.
        /// </summary>
        public bool PartyReady(PartyReadyMessage msg)
        {
            if (!socket)
            {
                return false;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            onCreateNetMatch = NetManager.instance.OnMatchCreate;
            onJoinNetMatch = NetManager.instance.OnMatchJoined;
            onFoundGame = NetManager.instance.OnFoundGame;
            onHolePunchStep2 = NetManager.instance.OnHolePunchStep2;
            onConnectivityFailed = NetManager.instance.OnConnectivityFailed;
            socket.Emit("Party.Ready", new JSONObject(JsonUtility.ToJson(msg)));
            return true;
        }

        /// <summary>
        /// Sends an empty payload; no callback is stored for it.
        /// </summary>
        public void PartyQuit()
        {
            if (!socket)
            {
                return;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            socket.Emit("Party.Quit", new JSONObject());
        }

        /// <summary>
        /// Party.Cancel is both emitted here and registered as an incoming event, so onPartyCancel
        /// also receives cancels that the server pushes.
        /// </summary>
        public void PartyCancel(string email, ResponseDelegate<BasicNetResponse> callback)
        {
            PartyRequest req = new PartyRequest();
            req.email = email;

            if (!socket)
            {
                return;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            onPartyCancel = callback;
            socket.Emit("Party.Cancel", new JSONObject(JsonUtility.ToJson(req)));
        }

        public void PartyAccept(string email, ResponseDelegate<BasicNetResponse> callback)
        {
            PartyRequest req = new PartyRequest();
            req.email = email;

            if (!socket)
            {
                return;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            onPartyAccept = callback;
            socket.Emit("Party.Accept", new JSONObject(JsonUtility.ToJson(req)));
        }

        /// <summary>
        /// One-frame coroutine like WaitSaltRes; OnCharList does not advance it.
        /// </summary>
        private IEnumerator WaitCharList()
        {
            yield return null;
            StopCoroutine(waitCharList);
        }
        /// <summary>
        /// Emits an empty object; OnCharList invokes the callback once and then clears it.
        /// </summary>
        public Coroutine GetCharList(ResponseDelegate<CharListResponse> callback)
        {
            if (!socket)
            {
                return null;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            m_onCharList = callback;
            socket.Emit("charlist", new JSONObject());
            waitCharList = WaitCharList();
            return StartCoroutine(waitCharList);
        }

        /// <summary>
        /// One-frame coroutine like WaitSaltRes; OnCharAdd does not advance it.
        /// </summary>
        private IEnumerator WaitAddChar()
        {
            yield return null;
            StopCoroutine(waitAddChar);
        }
        /// <summary>
        /// The callback runs once, on the next charadd event, and is then cleared.
        /// </summary>
        public Coroutine AddChar(AddCharRequest req, ResponseDelegate<AddCharResponse> callback)
        {
            if (!socket)
            {
                return null;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            m_onAddChar = callback;
            socket.Emit("charadd", new JSONObject(JsonUtility.ToJson(req)));
            waitAddChar = WaitAddChar();
            return StartCoroutine(waitAddChar);
        }

        /// <summary>
        /// One-frame coroutine like WaitSaltRes, stopped through waiDelChar.
        /// </summary>
        private IEnumerator WaitDelChar()
        {
            yield return null;
            StopCoroutine(waiDelChar);
        }
        /// <summary>
        /// The callback runs once, on the next chardel event, and is then cleared.
        /// </summary>
        public Coroutine DelChar(DelCharRequest req, ResponseDelegate<BasicNetResponse> callback)
        {
            if (!socket)
            {
                return null;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            m_onDelChar = callback;
            socket.Emit("chardel", new JSONObject(JsonUtility.ToJson(req)));
            waiDelChar = WaitDelChar();
            return StartCoroutine(waiDelChar);
        }

        /// <summary>
        /// onCreateNetMatch is also overwritten by LaunchSearch and PartyReady, so whichever of
        /// them ran last receives the created event; it is not cleared on reply, only in OnDisable.
        /// Returns null on every path.
        /// </summary>
        public Coroutine CreateMatch(CreateNetMatchRequest req, ResponseDelegate<CreateNetMatchResponse> callback)
        {
            if (!socket)
            {
                return null;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            onCreateNetMatch = callback;
            socket.Emit("create", new JSONObject(JsonUtility.ToJson(req)));
            return null;
        }

        /// <summary>
        /// Copies the four arguments into a CreateNetMatchRequest and forwards it with the
        /// callback.
        /// </summary>
        public Coroutine CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, ResponseDelegate<CreateNetMatchResponse> callback)
        {
            return CreateMatch(new CreateNetMatchRequest()
            {
                name = matchName,
                size = matchSize,
                advertise = matchAdvertise,
                password = matchPassword,
            },
                callback);
        }

        /// <summary>
        /// Sets only networkId, converting the NetworkID to ulong; the other request fields keep
        /// their defaults.
        /// </summary>
        public Coroutine DestroyMatch(NetworkID netId, ResponseDelegate<BasicNetResponse> callback)
        {
            return DestroyMatch(new DestroyNetMatchRequest()
            {
                networkId = (ulong)netId
            },
                callback);
        }

        /// <summary>
        /// Unlike most requests it does not try to connect: with no socket or no connection it
        /// returns null without storing the callback or emitting anything.
        /// </summary>
        public Coroutine DestroyMatch(DestroyNetMatchRequest req, ResponseDelegate<BasicNetResponse> callback)
        {
            if (!socket || !socket.IsConnected)
            {
                return null;
            }
            onDestroyNetMatch = callback;
            socket.Emit("destroy", new JSONObject(JsonUtility.ToJson(req)));
            return null;
        }

        /// <summary>
        /// Fills the source and app IDs from the UNET Utility statics and the project ID from
        /// m_ProjectID, then forwards to the request overload, which checks the connection again.
        /// </summary>
        public Coroutine DestroyMatch(MatchInfo matchInfo, ResponseDelegate<BasicNetResponse> callback)
        {
            if (!socket || !socket.IsConnected)
            {
                return null;
            }
            DestroyNetMatchRequest req = new DestroyNetMatchRequest();
            req.sourceId = (ulong)UnityEngine.Networking.Utility.GetSourceID();
            req.projectId = m_ProjectID;
            req.appId = (ulong)UnityEngine.Networking.Utility.GetAppID();
            req.domain = 1;
            // A null matchInfo gives network ID 0 rather than an exception.
            req.networkId = (ulong)(matchInfo != null ? matchInfo.networkId : 0);
            return DestroyMatch(req, callback);
        }

        public Coroutine DropConnection(DropNetConnectionRequest req, ResponseDelegate<BasicNetResponse> callback)
        {
            if (!socket || !socket.IsConnected)
            {
                return null;
            }
            onDropConnection = callback;
            return null;
        }

        public Coroutine DropConnection(NetworkID netId, NodeID dropNodeId, ResponseDelegate<BasicNetResponse> callback)
        {
            return DropConnection(new DropNetConnectionRequest()
            {
                networkId = netId,
                nodeId = dropNodeId
            },
                callback);
        }

        /// <summary>
        /// Shares onJoinNetMatch with LaunchSearch and PartyReady; the last one to assign it
        /// receives every joined event until OnDisable clears it.
        /// </summary>
        public Coroutine JoinMatch(JoinNetMatchRequest req, ResponseDelegate<JoinNetMatchResponse> callback)
        {
            if (!socket)
            {
                return null;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            onJoinNetMatch = callback;
            socket.Emit("join", new JSONObject(JsonUtility.ToJson(req)));
            return null;
        }

        /// <summary>
        /// Copies the network ID as ulong, the password and the slot ID into a JoinNetMatchRequest.
        /// </summary>
        public Coroutine JoinMatch(NetworkID netId, string matchPassword, int matchSlotId, ResponseDelegate<JoinNetMatchResponse> callback)
        {
            return JoinMatch(new JoinNetMatchRequest()
            {
                networkId = (ulong)netId,
                password = matchPassword,
                slotId = matchSlotId,
            },
                callback);
        }

        /// <summary>
        /// The callback is invoked once by OnSocketList and then cleared; the static onListNetMatch
        /// fires on the same reply as well.
        /// </summary>
        public Coroutine ListMatches(ListNetMatchRequest req, ResponseDelegate<ListNetMatchResponse> callback)
        {
            if (!socket)
            {
                return null;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            m_onListNetMatch = callback;
            socket.Emit("list", new JSONObject(JsonUtility.ToJson(req)));
            return null;
        }

        /// <summary>
        /// Maps the page number, page size and name filter into a ListNetMatchRequest.
        /// </summary>
        public Coroutine ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, ResponseDelegate<ListNetMatchResponse> callback)
        {
            return ListMatches(new ListNetMatchRequest()
            {
                pageNum = startPageNumber,
                pageSize = resultPageSize,
                nameFilter = matchNameFilter
            },
                callback);
        }

        public Coroutine StartMatch(StartNetMatchRequest req, ResponseDelegate<StartNetMatchResponse> callback)
        {
            if (!socket)
            {
                return null;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            onStartNetMatch = callback;
            socket.Emit("startmatch", new JSONObject(JsonUtility.ToJson(req)));
            return null;
        }

        /// <summary>
        /// OnStopMatch invokes this callback once and clears it, then invokes the static
        /// onStopNetMatch.
        /// </summary>
        public Coroutine StopMatch(StopNetMatchRequest req, ResponseDelegate<StopNetMatchResponse> callback)
        {
            if (!socket)
            {
                return null;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            m_onStopNetMatch = callback;
            socket.Emit("stopmatch", new JSONObject(JsonUtility.ToJson(req)));
            return null;
        }

        /// <summary>
        /// Sets UNET's static app ID, which DestroyMatch(MatchInfo) reads back through GetAppID.
        /// </summary>
        public void SetProgramAppID(AppID programAppID)
        {
            UnityEngine.Networking.Utility.SetAppID(programAppID);
        }

        private void OnSocketOpen(SocketIOEvent e)
        {
        }

        /// <summary>
        /// Closes the socket and removes only the error handler; the other handlers stay registered
        /// and the component stays enabled, so a later Connect skips registration, only reconnects,
        /// and error events are not handled again until a Close and Connect cycle.
        /// </summary>
        private void OnSocketClose(SocketIOEvent e)
        {
            socket.Close();
            socket.Off("error", OnSocketError);
            hasClosed = true;
        }

        private void OnSocketError(SocketIOEvent e)
        {
        }

        private void OnSocketBoop(SocketIOEvent e)
        {
            if (e.data == null)
            {
                return;
            }
        }

        /// <summary>
        /// With no data the callback receives a freshly constructed empty response, so it never
        /// receives null; the callback is kept after use.
        /// </summary>
        private void OnSalt(SocketIOEvent e)
        {
            SaltNetResponse response = new SaltNetResponse();
            if (e.data != null)
            {
                response = JsonUtility.FromJson<SaltNetResponse>(e.data.ToString());
            }
            if (m_onSalt != null)
            {
                m_onSalt.Invoke(response);
            }
            if (waitSaltRes != null)
            {
                waitSaltRes.MoveNext();
            }
        }

        /// <summary>
        /// Sets logged, invokes and clears the per-request callback, then calls the static onLogin,
        /// in that order. A missing payload still produces a non-null default response.
        /// </summary>
        private void OnLogin(SocketIOEvent e)
        {
            LoginNetResponse response = new LoginNetResponse();
            if (e.data != null)
            {
                response = JsonUtility.FromJson<LoginNetResponse>(e.data.ToString());
            }
            logged = response.success;
            if (m_onLogin != null)
            {
                m_onLogin.Invoke(response);
                m_onLogin = null;
            }
            if (onLogin != null)
            {
                onLogin.Invoke(response);
            }
            if (waitLoginRes != null)
            {
                waitLoginRes.MoveNext();
            }
        }

        /// <summary>
        /// From here on, most handlers skip the call entirely when the event has no data, instead
        /// of passing an empty response; their delegates are not cleared.
        /// </summary>
        private void OnFoundGame(SocketIOEvent e)
        {
            FoundGameResponse response = null;
            if (e.data != null)
            {
                response = JsonUtility.FromJson<FoundGameResponse>(e.data.ToString());
            }
            if (response != null && onFoundGame != null)
            {
                onFoundGame.Invoke(response);
            }
        }

        private void OnLaunchSearch(SocketIOEvent e)
        {
            LaunchSearchResponse response = null;
            if (e.data != null)
            {
                response = JsonUtility.FromJson<LaunchSearchResponse>(e.data.ToString());
            }
            if (response != null && onLaunchSearch != null)
            {
                onLaunchSearch.Invoke(response);
            }
        }

        private void OnMatchingNbPlayers(SocketIOEvent e)
        {
            MatchingNbPlayersResponse response = null;
            if (e.data != null)
            {
                response = JsonUtility.FromJson<MatchingNbPlayersResponse>(e.data.ToString());
            }
            if (response != null && onMatchingNbPlayers != null)
            {
                onMatchingNbPlayers.Invoke(response);
            }
        }
        
        /// <summary>
        /// The character handlers substitute an empty response when data is missing, then invoke
        /// the callback once and clear it.
        /// </summary>
        private void OnCharList(SocketIOEvent e)
        {
            CharListResponse response = new CharListResponse();
            if (e.data != null)
            {
                response = JsonUtility.FromJson<CharListResponse>(e.data.ToString());
            }
            if (m_onCharList != null)
            {
                m_onCharList.Invoke(response);
                m_onCharList = null;
            }
        }

        private void OnCharAdd(SocketIOEvent e)
        {
            AddCharResponse response = new AddCharResponse();
            if (e.data != null)
            {
                response = JsonUtility.FromJson<AddCharResponse>(e.data.ToString());
            }
            if (m_onAddChar != null)
            {
                m_onAddChar.Invoke(response);
                m_onAddChar = null;
            }
        }

        private void OnCharDel(SocketIOEvent e)
        {
            BasicNetResponse response = new BasicNetResponse();
            if (e.data != null)
            {
                response = JsonUtility.FromJson<BasicNetResponse>(e.data.ToString());
            }
            if (m_onDelChar != null)
            {
                m_onDelChar.Invoke(response);
                m_onDelChar = null;
            }
        }

        private void OnStopMatch(SocketIOEvent e)
        {
            StopNetMatchResponse response = new StopNetMatchResponse();
            if (e.data != null)
            {
                response = JsonUtility.FromJson<StopNetMatchResponse>(e.data.ToString());
            }
            if (m_onStopNetMatch != null)
            {
                m_onStopNetMatch.Invoke(response);
                m_onStopNetMatch = null;
            }
            if (onStopNetMatch != null)
            {
                onStopNetMatch.Invoke(response);
            }
        }

        /// <summary>
        /// A missing payload is dropped silently, and the per-request callback is not cleared in
        /// that case. Otherwise it runs and is cleared, and then the static listener fires.
        /// </summary>
        private void OnSocketList(SocketIOEvent e)
        {
            if (e.data == null)
            {
                return;
            }
            ListNetMatchResponse response = JsonUtility.FromJson<ListNetMatchResponse>(e.data.ToString());
            if (m_onListNetMatch != null)
            {
                m_onListNetMatch.Invoke(response);
            }
            m_onListNetMatch = null;
            if (onListNetMatch != null)
            {
                onListNetMatch.Invoke(response);
            }
        }

        /// <summary>
        /// Returns without calling anything when the event has no data; the delegate stays set, so
        /// every later created event reaches the same callback.
        /// </summary>
        private void OnSocketCreated(SocketIOEvent e)
        {
            if (e.data == null)
            {
                return;
            }
            CreateNetMatchResponse response = JsonUtility.FromJson<CreateNetMatchResponse>(e.data.ToString());
            if (onCreateNetMatch != null)
            {
                onCreateNetMatch.Invoke(response);
            }
        }

        private void OnSocketJoined(SocketIOEvent e)
        {
            if (e.data == null)
            {
                return;
            }
            JoinNetMatchResponse response = JsonUtility.FromJson<JoinNetMatchResponse>(e.data.ToString());
            if (onJoinNetMatch != null)
            {
                onJoinNetMatch.Invoke(response);
            }
        }

        private void OnSocketDestroyed(SocketIOEvent e)
        {
            if (e.data == null)
            {
                return;
            }
            BasicNetResponse response = JsonUtility.FromJson<BasicNetResponse>(e.data.ToString());
            if (onDestroyNetMatch != null)
            {
                onDestroyNetMatch.Invoke(response);
            }
        }

        /// <summary>
        /// Stored only for DestroyMatch(MatchInfo).
        /// </summary>
        public void SetProjectID(string projectName)
        {
            m_ProjectID = projectName;
        }

        /// <summary>
        /// Emits the search, then points seven matchmaking delegates at NetManager.instance,
        /// replacing any callbacks set by CreateMatch or JoinMatch. Returns false only when there
        /// is no socket.
        /// </summary>
        public bool LaunchSearch(SearchMessage request)
        {
            if (!socket)
            {
                return false;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            socket.Emit("LaunchSearch", new JSONObject(JsonUtility.ToJson(request)));
            onCreateNetMatch = NetManager.instance.OnMatchCreate;
            onJoinNetMatch = NetManager.instance.OnMatchJoined;
            onFoundGame = NetManager.instance.OnFoundGame;
            onLaunchSearch = NetManager.instance.OnLaunchSearch;
            onMatchingNbPlayers = NetManager.instance.OnMatchingNbPlayers;
            onHolePunchStep2 = NetManager.instance.OnHolePunchStep2;
            onConnectivityFailed = NetManager.instance.OnConnectivityFailed;
            return true;
        }

        /// <summary>
        /// Emits with no payload and leaves the NetManager delegates that LaunchSearch installed in
        /// place.
        /// </summary>
        public bool CancelSearch()
        {
            if (!socket)
            {
                return false;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            socket.Emit("CancelSearch");
            return true;
        }

        /// <summary>
        /// Reports a connectivity string and a port as one message; returns false only when there
        /// is no socket.
        /// </summary>
        public bool Connectivity(string connectivity, int port)
        {
            if (!socket)
            {
                return false;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            ConnectivityMessage req = new ConnectivityMessage();
            req.connectivity = connectivity;
            req.port = port;
            socket.Emit("Connectivity", new JSONObject(JsonUtility.ToJson(req)));
            return true;
        }

        /// <summary>
        /// Returns true once the message is emitted, before any reply; the reply, if any, goes to
        /// OnAccountUnlockItem.
        /// </summary>
        public bool AccountUnlockItem(int item)
        {
            if (!socket)
            {
                return false;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            AccountUnlockItemMessage msg = new AccountUnlockItemMessage();
            msg.item = item;
            socket.Emit("Account.UnlockItem", new JSONObject(JsonUtility.ToJson(msg)));
            return true;
        }

        /// <summary>
        /// Sends the character ID and the item in one message; same return rule as
        /// AccountUnlockItem.
        /// </summary>
        public bool CharacterUnlockItem(int characterId, int item)
        {
            if (!socket)
            {
                return false;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            CharacterUnlockItemMessage msg = new CharacterUnlockItemMessage();
            msg.characterId = characterId;
            msg.item = item;
            socket.Emit("Character.UnlockItem", new JSONObject(JsonUtility.ToJson(msg)));
            return true;
        }

        /// <summary>
        /// Sends only the slot ID; the reply event is Character.SkipTutorial.Response.
        /// </summary>
        public bool CharacterSkipTutorial(int slotId)
        {
            if (!socket)
            {
                return false;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            CharacterSkipTutorialMessage msg = new CharacterSkipTutorialMessage();
            msg.slotId = slotId;
            socket.Emit("Character.SkipTutorial", new JSONObject(JsonUtility.ToJson(msg)));
            return true;
        }

        private void OnAccountUnlockItem(SocketIOEvent e)
        {
            BasicNetResponse response = null;
            if (e.data != null)
            {
                response = JsonUtility.FromJson<BasicNetResponse>(e.data.ToString());
            }
            if (response != null && onAccountUnlockItem != null)
            {
                onAccountUnlockItem.Invoke(response);
            }
        }

        private void OnCharacterUnlockItem(SocketIOEvent e)
        {
            BasicNetResponse response = null;
            if (e.data != null)
            {
                response = JsonUtility.FromJson<BasicNetResponse>(e.data.ToString());
            }
            if (response != null && onCharacterUnlockItem != null)
            {
                onCharacterUnlockItem.Invoke(response);
            }
        }

        private void OnCharacterSkipTutorial(SocketIOEvent e)
        {
            BasicNetResponse response = null;
            if (e.data != null)
            {
                response = JsonUtility.FromJson<BasicNetResponse>(e.data.ToString());
            }
            if (response != null && onCharacterSkipTutorial != null)
            {
                onCharacterSkipTutorial.Invoke(response);
            }
        }

        /// <summary>
        /// Only called when the payload parses to a non-null object and a delegate is set, normally
        /// NetManager's handler from LaunchSearch or PartyReady.
        /// </summary>
        private void OnHolePunchStep2(SocketIOEvent e)
        {
            HolePunchStep2Response response = null;
            if (e.data != null)
            {
                response = JsonUtility.FromJson<HolePunchStep2Response>(e.data.ToString());
            }
            if (response != null && onHolePunchStep2 != null)
            {
                onHolePunchStep2.Invoke(response);
            }
        }

        private void OnConnectivityFailed(SocketIOEvent e)
        {
            BasicNetResponse response = null;
            if (e.data != null)
            {
                response = JsonUtility.FromJson<BasicNetResponse>(e.data.ToString());
            }
            if (response != null && onConnectivityFailed != null)
            {
                onConnectivityFailed.Invoke(response);
            }
        }

        private void OnFriends(SocketIOEvent e)
        {
            FriendsResponse response = null;
            if (e.data != null)
            {
                response = JsonUtility.FromJson<FriendsResponse>(e.data.ToString());
            }
            if (response != null && onFriends != null)
            {
                onFriends.Invoke(response);
            }
        }

        private void OnFriendsInvitation(SocketIOEvent e)
        {
            BasicNetResponse response = null;
            if (e.data != null)
            {
                response = JsonUtility.FromJson<BasicNetResponse>(e.data.ToString());
            }
            if (response != null && onFriendsInvitation != null)
            {
                onFriendsInvitation.Invoke(response);
            }
        }

        private void OnFriendsAccept(SocketIOEvent e)
        {
            BasicNetResponse response = null;
            if (e.data != null)
            {
                response = JsonUtility.FromJson<BasicNetResponse>(e.data.ToString());
            }
            if (response != null && onFriendsAccept != null)
            {
                onFriendsAccept.Invoke(response);
            }
        }

        private void OnFriendsDecline(SocketIOEvent e)
        {
            BasicNetResponse response = null;
            if (e.data != null)
            {
                response = JsonUtility.FromJson<BasicNetResponse>(e.data.ToString());
            }
            if (response != null && onFriendsDecline != null)
            {
                onFriendsDecline.Invoke(response);
            }
        }

        private void OnPartyInvite(SocketIOEvent e)
        {
            BasicNetResponse response = null;
            if (e.data != null)
            {
                response = JsonUtility.FromJson<BasicNetResponse>(e.data.ToString());
            }
            if (response != null && onPartyInvite != null)
            {
                onPartyInvite.Invoke(response);
            }
        }

        private void OnPartyAccept(SocketIOEvent e)
        {
            BasicNetResponse response = null;
            if (e.data != null)
            {
                response = JsonUtility.FromJson<BasicNetResponse>(e.data.ToString());
            }
            if (response != null && onPartyAccept != null)
            {
                onPartyAccept.Invoke(response);
            }
        }

        private void OnPartyCancel(SocketIOEvent e)
        {
            BasicNetResponse response = null;
            if (e.data != null)
            {
                response = JsonUtility.FromJson<BasicNetResponse>(e.data.ToString());
            }
            if (response != null && onPartyCancel != null)
            {
                onPartyCancel.Invoke(response);
            }
        }

        /// <summary>
        /// Goes straight to NetManager.instance rather than through a delegate field, so
        /// notifications are delivered without any earlier request, as long as NetManager.instance
        /// is set.
        /// </summary>
        private void OnNotification(SocketIOEvent e)
        {
            Notification response = null;
            if (e.data != null)
            {
                response = JsonUtility.FromJson<Notification>(e.data.ToString());
            }
            if (response != null)
            {
				NetManager.instance.OnNotification(response);
            }
        }

        private void OnSeed(SocketIOEvent e)
        {
            SeedConsumeResponse response = null;
            if (e.data != null)
            {
                response = JsonUtility.FromJson<SeedConsumeResponse>(e.data.ToString());
            }
            if (response != null && onSeed != null)
            {
                onSeed.Invoke(response);
            }
        }

        #region Leaderboards

        /// <summary>
        /// Payload for a map leaderboard page; JsonUtility writes its public fields seed and page.
        /// </summary>
        private class MapScoresMsg
        {
            public int seed;
            public int page;

            public MapScoresMsg(int _seed, int _page)
            {
                seed = _seed;
                page = _page;
            }
        }

        /// <summary>
        /// Payload for the world leaderboard; the constructor takes nearMe first, matching the
        /// argument order of WorldScores.
        /// </summary>
        private class WorldScoresMsg
        {
            public int page;
            public bool nearMe;

            public WorldScoresMsg(bool _nearMe, int _page)
            {
                nearMe = _nearMe;
                page = _page;
            }
        }

        /// <summary>
        /// Payload for the personal leaderboard; only the page number is sent.
        /// </summary>
        [Serializable]
        public class PersonalScoresMsg
        {
            public int page;

            public PersonalScoresMsg(int _page)
            {
                page = _page;
            }
        }

        /// <summary>
        /// Replaced on each leaderboard request, so when two requests of the same kind overlap,
        /// both acknowledgements go to the newest callback.
        /// </summary>
        private ResponseDelegate<MapLeaderboard> onMapScores;
        private ResponseDelegate<WorldLeaderboard> onWorldScores;
        private ResponseDelegate<PersonalLeaderboard> onPersonalScores;

        /// <summary>
        /// Handles the acknowledgement for a map scores request. Socket.IO acknowledgement
        /// arguments can arrive as an array, so a non-empty array is reduced to its first element,
        /// e.g. [{...}] becomes {...}; a plain object is parsed as it is.
        /// </summary>
        private void OnMapScores(JSONObject json)
        {
            if (json != null && onMapScores != null)
            {
                if(json.IsArray && json.list.Count>0)
                {
                    json = json.list[0];
                }
                MapLeaderboard ms = JsonUtility.FromJson<MapLeaderboard>(json.ToString());
                onMapScores.Invoke(ms);
            }
        }
        /// <summary>
        /// Passes OnMapScores to Emit as the acknowledgement callback, so the reply is routed
        /// without any handler registered in Connect. Returns true once emitted, not when the
        /// scores arrive.
        /// </summary>
        public bool MapScores(int seed, int page, ResponseDelegate<MapLeaderboard> callback)
        {
            if (!socket)
            {
                return false;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            onMapScores = callback;
            socket.Emit("Leaderboard.Map", new JSONObject(JsonUtility.ToJson(new MapScoresMsg(seed, page))), OnMapScores);

            return true;
        }
        /// <summary>
        /// Same unwrapping as OnMapScores, parsed into a WorldLeaderboard.
        /// </summary>
        private void OnWorldScores(JSONObject json)
        {
            if (json != null && onWorldScores != null)
            {
                if (json.IsArray && json.list.Count > 0)
                {
                    json = json.list[0];
                }
                WorldLeaderboard ws = JsonUtility.FromJson<WorldLeaderboard>(json.ToString());
                onWorldScores.Invoke(ws);
            }
        }
        /// <summary>
        /// Same acknowledgement pattern as MapScores, sending the nearMe flag and the page.
        /// </summary>
        public bool WorldScores(bool nearMe, int page, ResponseDelegate<WorldLeaderboard> callback)
        {
            if (!socket)
            {
                return false;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            onWorldScores = callback;
            socket.Emit("Leaderboard.World", new JSONObject(JsonUtility.ToJson(new WorldScoresMsg(nearMe, page))), OnWorldScores);

            return true;
        }
        /// <summary>
        /// Same unwrapping as OnMapScores, parsed into a PersonalLeaderboard.
        /// </summary>
        private void OnPersonalScores(JSONObject json)
        {
            if (json != null && onPersonalScores != null)
            {
                if (json.IsArray && json.list.Count > 0)
                {
                    json = json.list[0];
                }
                PersonalLeaderboard ps = JsonUtility.FromJson<PersonalLeaderboard>(json.ToString());
                onPersonalScores.Invoke(ps);
            }
        }
        /// <summary>
        /// Same acknowledgement pattern as MapScores, sending only the page number.
        /// </summary>
        public bool PersonalScores(int page, ResponseDelegate<PersonalLeaderboard> callback)
        {
            if (!socket)
            {
                return false;
            }
            if (!socket.IsConnected)
            {
                Connect();
            }
            onPersonalScores = callback;
            socket.Emit("Leaderboard.Personal", new JSONObject(JsonUtility.ToJson(new PersonalScoresMsg(page))), OnPersonalScores);

            return true;
        }
        #endregion
    }
}
