/*
 * Sets up a peer-to-peer game connection by racing several routes against each other. The routes
 * are a UNET listening server on a local port, direct UNET clients to a peer's private and public
 * endpoints, and a RakNet NAT punch-through coordinated by a facilitator, with a RakNet relay as
 * another route. Prepare opens the listener and ConnectToFacilitator links the shared RakNet peer.
 * CheckConnectivity or CheckHolePunch then poll every half second until a route connects or the
 * timeouts pass, report the result through a handler, and UseClient or UseServer hand the winning
 * route to UNET. Update drains RakNet packets into the hole-punch and relay connections each
 * frame, and MapPort asks a UPnP or NAT-PMP router for a UDP port mapping in the background.
 */
using UnityEngine;
using System.Collections;
using RakNet;
using UnityEngine.Networking;
using dradelin.Engine.Networking.Match;
using Open.Nat;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace dradelin.Game.Networking {

    public class NetConnector : MonoBehaviour {

        /// <summary>
        /// Facilitator endpoint used to open the RakNet link and, in the check coroutines, as the
        /// punch-through coordinator; facilitatorTimeOut is the seconds of real time
        /// ConnectToFacilitator waits.
        /// </summary>
        public string facilitatorIP = "facilitator.example";
        public ushort facilitatorPort = 61111;
        public float facilitatorTimeOut = 10f;

        // NOTE : PUBLIC ADDRESS QUIC STRETCH HACK
        public bool publicConnectionAttempt = true;
        /// <summary>
        /// Either flag makes Prepare open a listening server; CheckConnectivity starts the private
        /// or public direct client only when that client's own flag is set.
        /// </summary>
        public bool privateConnectionAttempt = true;
        /// <summary>
        /// Number of consecutive ports Prepare tries: with a listen port of 7777 and a range of 10,
        /// ports 7777 through 7786 are tried in order.
        /// </summary>
        public int listenPortRange = 10;
        /// <summary>
        /// Both timeouts are in seconds, compared against a counter that grows by 0.5 per poll; a
        /// check gives up only once the counter exceeds both, so the larger one bounds the wait.
        /// </summary>
        public float directConnectionTimeout = 5f;
        public float hpConnectionTimeout = 10f;
        /// <summary>
        /// Seconds before MapPort cancels router discovery; it is converted to milliseconds for
        /// CancelAfter, so 10 becomes 10000.
        /// </summary>
        public float natDiscoverTimeOut = 10f;

        /// <summary>
        /// Set by ConnectToFacilitator; both check coroutines start a hole punch only while the
        /// connected flag is true.
        /// </summary>
        [HideInInspector]
        public bool isConnectedToFalicitator;
        [HideInInspector]
        public bool isConnectingToFalicitator;

        /// <summary>
        /// Single RakNet peer created in Startup and handed to every hole-punch and relay
        /// connection this component creates.
        /// </summary>
        [HideInInspector]
        public RakPeerInterface rakPeer;
        /// <summary>
        /// This peer's own RakNet GUID, filled in once the facilitator link comes up.
        /// </summary>
        [HideInInspector]
        public ulong guid;

        /// <summary>
        /// Ports the listening server got in Prepare; MapPort resets publicPort to the local port
        /// and replaces it with the router's external port only after a mapping succeeds.
        /// </summary>
        [HideInInspector]
        public int publicPort;
        [HideInInspector]
        public int privatePort;

        /// <summary>
        /// Peer GUID parsed from the second '|'-separated field of a match name.
        /// </summary>
        [HideInInspector]
        public ulong hostGuid;

        [HideInInspector]
        public NetManager netManager;
        [HideInInspector]
        public UnityEngine.Networking.NetworkClient directClient;
        
        private float facilitatorConnectStartTime;
        /// <summary>
        /// Raised by CancelConnectivity and cleared at the start of each check coroutine; a running
        /// check sees it on its next poll and reports the peer as not accessible.
        /// </summary>
        private bool cancelConnectivity = false;

        // NOTE : ANY SERVER
        private UnityEngine.Networking.NetworkServerSimple server;
        /// <summary>
        /// Outgoing direct attempts made by CheckConnectivity; UseClient keeps whichever one is
        /// connected, preferring the private one.
        /// </summary>
        private UnityEngine.Networking.NetworkClient privateClient;
        private UnityEngine.Networking.NetworkClient publicClient;

        /// <summary>
        /// Current punch-through connection; each check that starts a hole punch replaces it, and
        /// CleanHP releases it.
        /// </summary>
        public NetHPConnection hpConnection;
        public NetRelayConnection relayConnection;

        /// <summary>
        /// Step1 and Step2 are copied into the new hole-punch connection by CheckConnectivity and
        /// CheckHolePunch respectively; AlwaysUseRelay makes every check report no access.
        /// </summary>
        public bool holePunchConnectionAttempt = false;
        public bool holePunchAutoFailedStep1 = false;
        public bool holePunchAutoFailedStep2 = false;
        public bool AlwaysUseRelay = false;

        // NOTE : NAT/UPNP STUFF
        private NatDevice natDevice;
        /// <summary>
        /// Cancellation source and task of a running MapPort; while the task is non-null, a second
        /// MapPort call returns at once.
        /// </summary>
        private CancellationTokenSource cancellationToken;
        private Task natDiscoverTask = null;
        public string matchName {
            set{
                // For "room|12345" the second field sets hostGuid to 12345; a value with no '|'
                // leaves hostGuid unchanged, and a non-numeric second field makes ulong.Parse
                // throw.
                string[] data =  value.Split('|');
                if(data.Length > 1){
                    hostGuid = ulong.Parse(data[1]);    
                }
            }
        }
        /// <summary>
        /// Handlers receive the winning route and its port, or NCNotAccessible with port 0.
        /// </summary>
        public delegate void ConnectivityHandler(NetConnectivity connectivity, int port);
        public delegate void ConnectionHandler(bool connected,UnityEngine.Networking.NetworkClient client);

        /// <summary>
        /// Hands the connected route to UNET as a client. For a hole punch, all direct attempts are
        /// shut down and the punch-through connection is wrapped in a new NetworkClient. Otherwise
        /// the listening server is stopped, the private client is preferred over the public one,
        /// and the other one is shut down; null comes back when neither is connected.
        /// </summary>
        public UnityEngine.Networking.NetworkClient UseClient(bool holePunch) {
            
            if(holePunch){
                Debug.Log("Reuse HolePunching Connection");

                // reset all
                StopAll();

                // after stop all we reset client to incerase success rate
                return new UnityEngine.Networking.NetworkClient(hpConnection);
            }

            StopServer();

            if(privateClient != null && privateClient.isConnected){
                Debug.Log("Reuse Private Client Connection");
                
                StopPublicClient();
                return privateClient;
            }

            if(publicClient != null && publicClient.isConnected){
                Debug.Log("Reuse Public Client Connection");
                
                StopPrivateClient();
                return publicClient;
            }

            return null;
        }

        /// <summary>
        /// Adds the winning route to the global NetworkServer as an external connection. For a hole
        /// punch, direct attempts stop and the punch-through connection is added if it exists.
        /// Otherwise both outgoing clients stop and entry 1 of the listening server's connection
        /// list is added, which needs the server to exist and that list to hold at least two
        /// entries.
        /// </summary>
        public void UseServer(bool holePunch) {
            if(holePunch) {
                
                Debug.Log("Reuse HolePunch Server Connection");

                // reset all
                StopAll();
                if(hpConnection != null) 
                    NetworkServer.AddExternalConnection(hpConnection);
                return;
            } 

            Debug.Log("Reuse Server Connection");
            StopPublicClient();
            StopPrivateClient();
            NetworkServer.AddExternalConnection(server.connections[1]);
        }

        /// <summary>
        /// Clears earlier attempts, then binds a NetworkServerSimple to the first free port in the
        /// range and records it as both the private and public port. When every port fails, the
        /// server is stopped and the ports keep their old values; with both direct attempts
        /// disabled, no server is opened.
        /// </summary>
        public void Prepare(int listenPort) {
            StopAll();
            
            if (privateConnectionAttempt || publicConnectionAttempt) {
                server = new NetworkServerSimple();
                for (int i = 0; i < listenPortRange; i++) {
                    if (server.Listen(listenPort + i)) {
                        privatePort = listenPort + i;
                        publicPort = listenPort + i;
                        return;
                    }
                }
                StopServer();
            }        
        }

        /// <summary>
        /// Each Stop helper shuts its object down and nulls the field, so a second call or a call
        /// on an empty slot does nothing.
        /// </summary>
        void StopPublicClient() {
            if(publicClient != null) {
                publicClient.Shutdown();
                publicClient = null;
            }
        }

        void StopPrivateClient() {
            if(privateClient != null) {
                privateClient.Shutdown();
                privateClient = null;
            }
        }

        void StopServer() {
            if(server != null) {
                server.Stop();
                server = null;
            }
        }

        /// <summary>
        /// Leaves the hole-punch and relay connections running; CleanHP and CleanRelay release
        /// those.
        /// </summary>
        public void StopAll() {
            StopPublicClient();
            StopPrivateClient();
            StopServer();
        }

        /// <summary>
        /// With AlwaysUseRelay set, whatever route was found is discarded and NCNotAccessible with
        /// port 0 is reported instead.
        /// </summary>
        void OnConnectivityResult(ConnectivityHandler handler, NetConnectivity connectivity, int port){
            if(AlwaysUseRelay){
                handler(NetConnectivity.NCNotAccessible, 0);
            } else {
                handler(connectivity, port);
            }
        }

        /// <summary>
        /// Runs a hole-punch-only round with no direct attempts: if enabled and linked to the
        /// facilitator, it starts a fresh punch-through in the role the response names, then polls
        /// every half second. With timeouts of 5 and 10 seconds, the punch-through is dropped and
        /// failure reported once the counter reaches 10.5. On success it reports the hole-punch
        /// role and the peer's port and keeps the connection for UseClient or UseServer.
        /// </summary>
        public IEnumerator CheckHolePunch(ConnectivityHandler handler, HolePunchStep2Response response) {

            ulong _otherGUID = System.Convert.ToUInt64(response.guid);
            cancelConnectivity = false;

            float _timer = 0.0f;
            
            // NOTE : HOLEPUNCH START ADDRESERVE
            if(holePunchConnectionAttempt) {
                if(isConnectedToFalicitator) {

                    SystemAddress _facilitatorAddress = new SystemAddress(facilitatorIP, facilitatorPort);
                    RakNetGUID _destination = new RakNetGUID(_otherGUID);
                    
                    // Any earlier punch-through is stopped first, so its plugin is detached from
                    // the shared peer before a new one is attached.
                    CleanHP();

                    hpConnection = new NetHPConnection();
                    hpConnection.holePunchAutoFailed = holePunchAutoFailedStep2;
                    hpConnection.rakPeer = rakPeer;

                    // The server side only attaches the plugin and waits, while the client side
                    // asks the facilitator to open a route to the target GUID.
                    if(response.holeServer) 
                        hpConnection.StartServer();
                    else
                        hpConnection.StartClient(_facilitatorAddress, _destination);
                
                } else {
                    Debug.LogError("[NetConnector][CheckHolePunch] HolePunch through impossible without facilitator");
                }
            }
            
            // NOTE : CHECKE HOLE PUNCH RESULT
            while(true) {
                if(hpConnection != null && hpConnection.isConnected){
                    break;
                }

                // NOTE : STOP OTHER CONNECTION ATTEMPT
                if(_timer > hpConnectionTimeout) {
                    CleanHP();
                }

                if(((_timer > directConnectionTimeout) &&
                    (_timer > hpConnectionTimeout)) || cancelConnectivity ) {
                    
                    OnConnectivityResult(handler, NetConnectivity.NCNotAccessible, 0);
                    CleanHP();
                    
                    yield break;
                }

                _timer += 0.5f;
                yield return new WaitForSeconds(0.5f);
            }

            // The loop exits here only on a connected punch-through; the else branch covers an
            // older connection that connected while hole punching is disabled, which is reported
            // as not accessible and released.
            if(holePunchConnectionAttempt && hpConnection.isConnected) {
                OnConnectivityResult(
                    handler, 
                    hpConnection.isServer ? NetConnectivity.NCHolePunchTroughServer : NetConnectivity.NCHolePunchTroughClient, 
                    hpConnection.otherAddress.GetPort()
                );
            } else {
                OnConnectivityResult(handler, NetConnectivity.NCNotAccessible, 0);
                CleanHP();
            }

            yield break;
        }

        /// <summary>
        /// Races the private client, the public client and a punch-through at once, polling every
        /// half second; the first connected route wins, checked in the order private, public, hole
        /// punch. With timeouts of 5 and 10 seconds, direct attempts and the listening server are
        /// stopped from 5.5 seconds on, the punch-through at 10.5, and NCNotAccessible is reported
        /// at 10.5.
        /// </summary>
        public IEnumerator CheckConnectivity(ConnectivityHandler handler, FoundGameResponse response) {
            
            ulong _otherGUID = System.Convert.ToUInt64(response.guid);
            cancelConnectivity = false;

            float _timer = 0.0f;
            
            // Direct attempts target the private and public endpoints from the match response, and
            // a direct win reports the response's port, not a local one.
            if(privateConnectionAttempt) {
                privateClient = new UnityEngine.Networking.NetworkClient();
                privateClient.Connect(response.privateAddress, response.privatePort);
            }

            if(publicConnectionAttempt) {
                publicClient = new UnityEngine.Networking.NetworkClient();
                publicClient.Connect(response.publicAddress, response.publicPort);
            }

            if(holePunchConnectionAttempt) {
                if(isConnectedToFalicitator) {

                    CleanHP();

                    SystemAddress facilitatorAddress = new SystemAddress(facilitatorIP, facilitatorPort);
                    RakNetGUID destination = new RakNetGUID(_otherGUID);

                    
                    hpConnection = new NetHPConnection();
                    hpConnection.holePunchAutoFailed = holePunchAutoFailedStep1;
                    hpConnection.rakPeer = rakPeer;

                    if(response.holeServer) 
                        hpConnection.StartServer();
                    else
                        hpConnection.StartClient(facilitatorAddress, destination);
                
                } else {
                    Debug.LogError("[NetConnector] HolePunch through impossible without facilitator");
                }
            }

            while(true){

                if(privateClient != null && privateClient.isConnected) {
                    break;
                }
                if(publicClient != null && publicClient.isConnected) {
                    break;
                }
                if(hpConnection != null && hpConnection.isConnected) {
                    break;
                }
                
                // NOTE : STOP OTHER CONNECTION ATTEMPT
                if(_timer > directConnectionTimeout) {
                    // StopAll also nulls both clients, so after the direct timeout only the
                    // punch-through can still win.
                    StopAll();
                }

                if(_timer > hpConnectionTimeout) {
                    CleanHP();
                }

                if(((_timer > directConnectionTimeout) &&
                    (_timer > hpConnectionTimeout)) || cancelConnectivity ) {
                    
                    OnConnectivityResult(handler, NetConnectivity.NCNotAccessible, 0);
                    yield break;
                }
                
                // Lets the listening server process incoming traffic between polls.
                if(server != null) server.Update();
                
                _timer += 0.5f;
                yield return new WaitForSeconds(0.5f);  
            }

            if(privateClient != null && privateClient.isConnected) {
                OnConnectivityResult(handler, NetConnectivity.NCDirectPrivateClient, response.privatePort);
            } else if(publicClient != null && publicClient.isConnected) {
                OnConnectivityResult(handler, NetConnectivity.NCDirectPublicClient, response.publicPort);
            } else if(hpConnection != null && hpConnection.isConnected) {

                // On a hole-punch win the direct attempts are stopped and the coroutine returns
                // early, so the CleanHP below does not release the punch-through.
                StopAll();
                OnConnectivityResult(
                    handler, 
                    hpConnection.isServer ? NetConnectivity.NCHolePunchTroughServer : NetConnectivity.NCHolePunchTroughClient, 
                    hpConnection.otherAddress.GetPort()
                );
                
                yield break;
            }

            // release other connectivity attempt
            if(!NetManager.instance.reuseClient) {
                StopAll();
            }

            CleanHP();
            
            yield break;
        }

        /// <summary>
        /// Does nothing when no punch-through exists.
        /// </summary>
        public void CleanHP() { 
            if(hpConnection != null) {
                hpConnection.Stop();
                hpConnection = null;
            }
        }

        public void CleanRelay() {
            if(relayConnection != null) {
                relayConnection.Stop();
                relayConnection = null;
            }
        }

        /// <summary>
        /// Stops direct attempts at once; a running check notices the flag on its next poll and
        /// reports NCNotAccessible, and CheckHolePunch also drops the punch-through then.
        /// </summary>
        public void CancelConnectivity() {
            StopAll();
            cancelConnectivity = true;
        }

        /// <summary>
        /// Opens a plain UNET client to the given endpoint, starting the transport with the
        /// NetworkManager's global config if needed. It then waits frame by frame until the
        /// connection reports connected and passes the client to the handler with true. The wait
        /// has no time limit, so the handler is only ever called on success.
        /// </summary>
        public IEnumerator ConnectToMatch(ConnectionHandler handler, string address, int port) {
            
            if(!NetworkTransport.IsStarted) NetworkTransport.Init(NetworkManager.singleton.globalConfig);


            directClient = new UnityEngine.Networking.NetworkClient();
            directClient.Connect(address, port);

            while( directClient.connection == null || !directClient.connection.isConnected ) {
                yield return new WaitForEndOfFrame();
            }

            handler(true, directClient);
        }

        void Startup() {
            
            // Creates the shared peer with room for two connections on one default socket
            // descriptor.
            rakPeer = RakPeerInterface.GetInstance();

            // NOTE : Facilitator must accept additional connections so it can act as a traffic relay
            rakPeer.SetMaximumIncomingConnections(2);
            rakPeer.Startup(2, new SocketDescriptor(), 1);
        }

        bool GetConnectionState() {
            // True only when the peer reports IS_CONNECTED to the facilitator endpoint; a pending
            // attempt counts as not connected.
            return rakPeer.GetConnectionState(new RakNet.AddressOrGUID( new RakNet.SystemAddress(facilitatorIP, facilitatorPort) ) ) == RakNet.ConnectionState.IS_CONNECTED; 
        }

        /// <summary>
        /// Drops any punch-through and earlier relay, then connects a new relay through the shared
        /// peer and waits frame by frame, with no time limit, until it reports connected. If the
        /// peer is already connected to that endpoint, the coroutine ends with no relay connection;
        /// if the relay's Connect returns false, it ends without waiting.
        /// </summary>
        public IEnumerator ConnectToRelay(string address, ushort port, bool host) {
            
            CleanHP();
            CleanRelay();


            bool connected = rakPeer.GetConnectionState(new RakNet.AddressOrGUID( new RakNet.SystemAddress(address, port) ) ) == RakNet.ConnectionState.IS_CONNECTED; 
            if(connected) yield break;

            relayConnection = new NetRelayConnection();
            relayConnection.rakPeer = rakPeer;
            if(!relayConnection.Connect(address, port, host)) yield break;

            // NOTE : WAIT FOR CONNECTION
            while(!relayConnection.isConnected) {
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Links the shared peer to the facilitator. It returns at once if already linked or if
        /// RakNet does not start the attempt. Otherwise it polls every frame until connected,
        /// storing this peer's GUID, or until facilitatorTimeOut seconds of real time pass; real
        /// time keeps the timeout independent of Time.timeScale.
        /// </summary>
        public IEnumerator ConnectToFacilitator() {
            
            // NOTE : CHECK ALREDY CONNECTED
            isConnectedToFalicitator = GetConnectionState();
            if(isConnectedToFalicitator) yield break;
            
            // NOTE : CONNECT TO FACILITATOR
            ConnectionAttemptResult connectionAttemptResult = rakPeer.Connect(facilitatorIP, facilitatorPort , null, 0);
            // Any result other than CONNECTION_ATTEMPT_STARTED ends the coroutine with the
            // connected flag false and no wait.
            if(connectionAttemptResult != ConnectionAttemptResult.CONNECTION_ATTEMPT_STARTED) yield break;
            
            // NOTE : WAIT FOR CONNECTION

            isConnectingToFalicitator = true;
            facilitatorConnectStartTime = Time.realtimeSinceStartup;

            while(isConnectingToFalicitator){
                bool connected = GetConnectionState();
                if(connected) {
                    guid = rakPeer.GetMyGUID().g;
                    isConnectedToFalicitator = true;
                    isConnectingToFalicitator = false;
                    yield break;
                }

                if(Time.realtimeSinceStartup - facilitatorConnectStartTime > facilitatorTimeOut) {
                    isConnectedToFalicitator = false;
                    isConnectingToFalicitator = false;
                    yield break;
                }

                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Asks the local router, over UPnP or NAT-PMP, to forward UDP on external port natPort to
        /// localPort. It chains discovery, external-IP lookup and mapping as tasks, reporting each
        /// step to the matchmaker when one exists. It polls the chain once a second, then clears
        /// its fields so it can run again; publicPort ends as natPort only if the mapping finished,
        /// else it stays localPort.
        /// </summary>
        public IEnumerator MapPort(int localPort, int natPort) {
            // A non-null task means an earlier call is still running; this guard keeps two
            // discoveries from overlapping.
            if(natDiscoverTask != null) {
                Debug.Log("[NetConnector] Already Discovering Nat Device");
                yield break;
            }

            Debug.Log("[NetConnector][Time " + Time.time + "] Discover for nat devices. Timeout[" + natDiscoverTimeOut + "]");

            NatDiscoverer discoverer = new NatDiscoverer();
            NatDiscoverer.TraceSource.Switch.Level = System.Diagnostics.SourceLevels.Verbose;
            NatDiscoverer.TraceSource.Listeners.Add(new System.Diagnostics.DefaultTraceListener());
            
            natDevice = null;
            publicPort = localPort;
            
            IPAddress ip = null;
          
            try{
                cancellationToken = new System.Threading.CancellationTokenSource();
                cancellationToken.CancelAfter((int)(natDiscoverTimeOut * 1000f));

                // Each stage runs only if the previous one succeeded; a failure or cancellation at
                // any stage skips the later stages but still completes natDiscoverTask, which ends
                // the polling loop.
                this.natDiscoverTask = discoverer.DiscoverDeviceAsync(Open.Nat.PortMapper.Pmp | Open.Nat.PortMapper.Upnp, cancellationToken)
                    .ContinueWith(task => {
                        Debug.Log("[NetConnector] Task Discovered Done (" +
                                "IsFaulted:" + (task.IsFaulted ? "true" : "false") + ")" + 
                                "(IsCanceled:" + (task.IsCanceled ? "true" : "false") + ")" 
                            );
                        if(NetManager.instance.netMatchMaker) {
                                NetManager.instance.netMatchMaker.SendNatInfo(
                                        "[DiscoverDeviceAsync] " + 
                                        "[task.Result:" + (!task.IsFaulted && !task.IsCanceled && task.Result != null) + ", " + 
                                        "task.IsFaulted:" + task.IsFaulted + ", " + 
                                        "task.IsCanceled:" + task.IsCanceled +
                                         "]"

                                    );
                            }
                        // Returning null instead of a task makes Unwrap yield a canceled task, so
                        // the OnlyOnRanToCompletion stages below are skipped.
                        if(task.IsFaulted || task.IsCanceled || task.Result == null) {
                            return null;
                        }
                        
                        natDevice = task.Result;
                        return natDevice.GetExternalIPAsync();
                    }
                    ,TaskContinuationOptions.NotOnFaulted
                    ).Unwrap().ContinueWith(
                        task => {
                            ip = task.Result;
                            Debug.Log("[NetConnector] Get IP: " + ip);
                            if(NetManager.instance.netMatchMaker) {
                                NetManager.instance.netMatchMaker.SendNatInfo(
                                        "[GetExternalIPAsync] " + 
                                        "[IP: " + ip + "]"
                                    );
                            }
                            // The mapping's private side is localPort on this machine and its
                            // public side is natPort on the router.
                            return natDevice.CreatePortMapAsync(new Open.Nat.Mapping(Open.Nat.Protocol.Udp, localPort, natPort, "Open.Nat (HackTag)"));
                        },
                        TaskContinuationOptions.OnlyOnRanToCompletion
                    ).Unwrap().ContinueWith(
                        task => {
                            publicPort = natPort;
                            if(NetManager.instance.netMatchMaker) {
                                NetManager.instance.netMatchMaker.SendNatInfo(
                                        "[CreatePortMap] " + 
                                        "[Port: " + natPort + "]"
                                    );
                            }
                            Debug.Log("[NetConnector] CreatePortMap Done");
                        },
                        TaskContinuationOptions.OnlyOnRanToCompletion
                    );
            } catch(System.Exception e) {
                // Only exceptions thrown while building the chain land here; failures inside the
                // tasks flow through the continuation options instead.
                Debug.LogWarning("[NetConnector] Nat Discover exception[" + e.Message + "]");
                natDevice = null;
                cancellationToken = null;
                natDiscoverTask = null;
                yield break;
            }

            // IsCompleted is also true for faulted and canceled tasks, so every outcome ends this
            // once-a-second loop.
            while(!natDiscoverTask.IsFaulted && !natDiscoverTask.IsCanceled && !natDiscoverTask.IsCompleted) {
                yield return new WaitForSeconds(1f);
            }

            
            // Clearing natDiscoverTask lets MapPort run again.
            natDevice = null;
            cancellationToken = null;
            natDiscoverTask = null;
        }

        // NOTE : Move lib if not install in player manager frameworks
        void Start() {
            // When the RakNet bundle exists only under Plugins, it is moved into the Frameworks
            // folder, and only after that does Startup create the RakNet peer.
            string _libPath = Application.dataPath + "/Frameworks/MonoEmbedRuntime/osx/libRakNet.bundle";
            string _libPathSource = Application.dataPath + "/Plugins/libRakNet.bundle";

            if(System.IO.File.Exists(_libPath) == false && System.IO.File.Exists(_libPathSource)) {
                System.IO.File.Move( _libPathSource, _libPath);
            }

            Startup();
        }

        /// <summary>
        /// Pumps the shared peer each frame: the punch-through may send its keep-alive, then up to
        /// 50 queued packets are received and offered to both the punch-through and the relay, then
        /// both flush buffered channel data. Packets beyond 50 wait for the next frame.
        /// </summary>
        void Update() {
            if(rakPeer != null) {
                
                if(hpConnection != null)
                    hpConnection.Ack();
            
                for(int i = 50; i > 0; i--) {
                    
                    Packet packet = rakPeer.Receive();
                    if(packet == null) break;
                    
                    if(hpConnection != null)
                        hpConnection.Handle(packet);

                    if(relayConnection != null) 
                        relayConnection.Handle(packet);

                    // The packet is freed right after both handlers see it, so neither may keep a
                    // reference to it once Handle returns.
                    rakPeer.DeallocatePacket(packet);
                }

                if(hpConnection != null)
                    hpConnection.FlushChannels();

                if(relayConnection != null)
                    relayConnection.FlushChannels();

            }
        }
    }
}
