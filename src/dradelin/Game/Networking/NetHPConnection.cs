/*
 * Adapts a RakNet NAT punch-through link into a UNET NetworkConnection, so UNET messages travel
 * over the shared RakNet peer. NetConnector attaches a punch-through plugin through StartServer or
 * StartClient, forwards every received packet to Handle, and calls Ack and FlushChannels each
 * frame. Handle learns the peer's address from connection events, then unwraps user packets into
 * UNET and answers keep-alives, while TransportSend wraps outgoing UNET bytes in the same framing.
 */
using UnityEngine;
using RakNet;
using UnityEngine.Networking;

namespace dradelin.Game.Networking {
    public class NetHPConnection : NetworkConnection {
        /// <summary>
        /// Role flag set by StartServer but overwritten by the connection event that arrives: an
        /// accepted request means client, a new incoming connection means server.
        /// </summary>
        bool server = false;

        public RakNet.NatPunchthroughClient npClient;
        public RakNet.RakPeerInterface rakPeer;
        public bool holePunchAutoFailed = false;

        /// <summary>
        /// Null until a connection event; while null, sends and keep-alives are skipped and packets
        /// from any address are handled. Once set, packets from other addresses are ignored.
        /// </summary>
        public SystemAddress otherAddress;
        /// <summary>
        /// Time of the last keep-alive sent or answered; together with ackSent, it allows one
        /// outstanding probe at a time.
        /// </summary>
        private float lastAck = 0f;
        private bool ackSent = false;

        public bool isServer {
            get{
                return server;
            }
        }

        public override void Initialize (string networkAddress, int netHostId, int netConnId, HostTopology hostTopology)
        {
            Debug.Log("Initialize(" + networkAddress + ", " + netHostId + ", " + netConnId + ", " + hostTopology.ToString() + ")");

            base.Initialize (networkAddress, netHostId, netConnId, hostTopology);
        }
        public void StartServer() {
            server = true;
            
            npClient = new NatPunchthroughClient();
            rakPeer.AttachPlugin(npClient);
        }
        public void Stop() {
            // Detaches and disposes the plugin and closes the link to the peer if one is known;
            // does nothing when no plugin is attached.
            if(npClient!=null) {
                rakPeer.DetachPlugin(npClient);
                if(!object.ReferenceEquals(otherAddress, null)) rakPeer.CloseConnection(otherAddress, true);
                npClient.Dispose();
                npClient = null;
            }
        }
        public void StartClient(SystemAddress facilitatorAddress, RakNetGUID destination) {
            // A leftover plugin is stopped before a fresh one is attached; OpenNAT then asks the
            // facilitator to open a route to the destination GUID.
            if(npClient!=null) {
                Debug.Log("You dont clean after you eat");
                Stop();
            }
            npClient = new NatPunchthroughClient();
            rakPeer.AttachPlugin(npClient);
            npClient.OpenNAT(destination, facilitatorAddress);
        }

        public override void TransportRecieve(byte[] bytes, int numBytes, int channelId) {
            HandleBytes(bytes, numBytes, channelId);
        }

        /// <summary>
        /// Frames UNET bytes as one message-id byte, one channel byte and the payload, sent
        /// reliable and ordered at immediate priority. Returns false before the peer address is
        /// known or when RakNet's Send returns 0; error is always 0.
        /// </summary>
        public override bool TransportSend(byte[] bytes, int numBytes, int channelId, out byte error) {
            error = 0;

            if(object.ReferenceEquals(otherAddress, null)) return false;
            
            RakNet.BitStream data = new RakNet.BitStream();

            data.Write((byte)PacketEnumerations.ENET_HP_USERPACKET_ENUM);
            data.Write((byte)channelId);
            data.Write(bytes, (uint) numBytes);
            uint result = rakPeer.Send(data, PacketPriority.IMMEDIATE_PRIORITY, PacketReliability.RELIABLE_ORDERED, '\0', otherAddress, false);

            return result != 0;
        }

        public void Ack() {
            // Probes when more than 10 seconds have passed since the last probe or answer and none
            // is outstanding: with lastAck at 3 and Time.time at 13.5, a probe goes out and
            // ackSent stays set until ENET_HP_ACK_RESP arrives.
            if(Time.time - lastAck > 10 && !object.ReferenceEquals(otherAddress, null) && !ackSent) {
                lastAck = Time.time;

                ackSent = true;

                RakNet.BitStream data = new RakNet.BitStream();
                data.Write((byte)PacketEnumerations.ENET_HP_ACK);
                rakPeer.Send(data, PacketPriority.IMMEDIATE_PRIORITY, PacketReliability.RELIABLE_SEQUENCED, '\0', otherAddress, false);
            }
        }

        public void Handle(Packet aPacket) {

            // Compares the string forms of the two addresses, so once the peer is known, only its
            // packets pass.
            if(!object.ReferenceEquals(otherAddress, null) && aPacket.systemAddress.ToString() != otherAddress.ToString()) return;

            switch(aPacket.data[0]) {
                case (byte) DefaultMessageIDTypes.ID_NAT_PUNCHTHROUGH_FAILED:
                    // When punch-through fails and auto-fail is off, the client side tries a plain
                    // RakNet connect to the address in the failure packet; the server side just
                    // waits.
                    if(!holePunchAutoFailed ) {
                        if(!server) {
                            ushort port = aPacket.systemAddress.GetPort();
                            rakPeer.Connect(aPacket.systemAddress.ToString(false), port, string.Empty, 0);
                        }
                    } else {
                        Debug.Log("HolePunchAutoFailed[true]");
                    }
                    break;
                case (byte) DefaultMessageIDTypes.ID_NAT_TARGET_NOT_CONNECTED:
                    if(holePunchAutoFailed) {
                        Debug.Log("HolePunchAutoFailed[true]");
                    }
                    break;
                case (byte) DefaultMessageIDTypes.ID_CONNECTION_REQUEST_ACCEPTED:
                    server = false;
                    Debug.Log("ID_CONNECTION_REQUEST_ACCEPTED to " + aPacket.systemAddress.ToString() + " with GUID " + aPacket.guid);
                    Debug.Log("My external address is " + rakPeer.GetExternalID(aPacket.systemAddress));
                    
                    Debug.Log("[isServer: " + isServer + "] CONNECTED TO SERVER[" + aPacket.systemAddress.ToString(true) + "]");
                    
                    if(!UnityEngine.Networking.NetworkTransport.IsStarted)
                        NetworkTransport.Init();

                    // Copies NetManager's connection config if there is one and appends its
                    // channel list, so the channel byte in each packet selects the same channel on
                    // both peers when they share that list.
                    ConnectionConfig _hpConnectionConfig = NetManager.instance.connectionConfig == null ? new ConnectionConfig() : new ConnectionConfig(NetManager.instance.connectionConfig);
                    foreach(QosType qos in NetManager.instance.channels)
                        _hpConnectionConfig.AddChannel(qos);

                    otherAddress = aPacket.systemAddress;

                    // The client side registers a UNET host with room for two connections and uses
                    // connection id 1; the server side below uses host id 0 with the same
                    // connection id.
                    int hostId = NetworkTransport.AddHost(new HostTopology(_hpConnectionConfig, 2));
                    Initialize(aPacket.systemAddress.ToString(false), hostId, 1, new HostTopology(_hpConnectionConfig, 2));

                    break;
                case (byte) DefaultMessageIDTypes.ID_NEW_INCOMING_CONNECTION:
                    server = true;
                    
                    Debug.Log("[isServer: " + isServer + "] CONNECTED TO CLIENT[" + aPacket.systemAddress.ToString(true) + "]");

                    if(!UnityEngine.Networking.NetworkTransport.IsStarted)
                        NetworkTransport.Init();
                    
                    ConnectionConfig _hpConnectionConfigServer = NetManager.instance.connectionConfig == null ? new ConnectionConfig() : new ConnectionConfig(NetManager.instance.connectionConfig);
                    foreach(QosType qos in NetManager.instance.channels)
                        _hpConnectionConfigServer.AddChannel(qos);

                    otherAddress = aPacket.systemAddress;
                    
                    Initialize(aPacket.systemAddress.ToString(false), 0, 1, new HostTopology(_hpConnectionConfigServer, 2));

                    break;
                case (byte) PacketEnumerations.ENET_HP_USERPACKET_ENUM:{
                    
                    // Packets shorter than the two header bytes are dropped; a 10-byte packet
                    // gives an 8-byte payload on the channel named in byte 1.
                    if(aPacket.length < 2) break;

                    byte [] message = new byte[aPacket.length-2];
                    System.Array.Copy (aPacket.data, 2, message, 0, aPacket.length-2);
                    int channelId = aPacket.data[1];
                    TransportRecieve(message, (int)aPacket.length-2, channelId);

                    break;
                }
                case (byte) PacketEnumerations.ENET_HP_ACK:
                    // Answers the peer's probe; the answer, handled below, resets lastAck and
                    // clears ackSent so Ack may probe again 10 seconds later.
                    RakNet.BitStream data = new RakNet.BitStream();
                    data.Write((byte)PacketEnumerations.ENET_HP_ACK_RESP);
                    rakPeer.Send(data, PacketPriority.LOW_PRIORITY, PacketReliability.RELIABLE, '\0', otherAddress, false);
                    break;

                case (byte) PacketEnumerations.ENET_HP_ACK_RESP:
                    lastAck = Time.time;
                    ackSent = false;
                    break;

                case (byte) DefaultMessageIDTypes.ID_DISCONNECTION_NOTIFICATION:
                    // Disconnect and loss are reported to NetManager only when this process runs
                    // the UNET server or this is the current NetworkManager client's connection.
                    if(NetworkServer.active) {
                        NetManager.instance.OnClientDisconnect(this);
                    } else if(NetworkManager.singleton.client != null  && NetworkManager.singleton.client.connection == this){
                        NetManager.instance.OnClientDisconnect(this);
                    }
                    
                    break;
                case (byte) DefaultMessageIDTypes.ID_CONNECTION_LOST:
                    if(NetworkServer.active) {
                        NetManager.instance.OnClientDisconnect(this);
                    } else if(NetworkManager.singleton.client != null && NetworkManager.singleton.client.connection == this){
                        NetManager.instance.OnClientDisconnect(this);
                    }
                    break;
            };
        }
    }
}
