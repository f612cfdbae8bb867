/*
 * Adapts a RakNet peer to Unity's UNET NetworkConnection, so that UNET messages travel over RakNet
 * instead of Unity's own transport. Connect starts a RakNet connection with a NAT punchthrough
 * plugin attached, and rakPeer has to be assigned before it is called. Every received RakNet
 * packet is expected to go through Handle, which drops packets from other addresses and dispatches
 * on the first byte. On a connection event, Handle builds a ConnectionConfig from NetManager and
 * initializes the base connection; on user data, it unwraps the payload into HandleBytes.
 * TransportSend wraps outgoing UNET bytes in the same framing.
 */
using UnityEngine;
using UnityEngine.Networking;
using RakNet;
using System;

namespace dradelin.Game.Networking
{
    public class NetRelayConnection : NetworkConnection
    {
        /// <summary>
        /// These are custom first-byte message ids. A user-data packet is laid out as this id, one
        /// channel byte, and then the UNET payload.
        /// </summary>
        private const int MessageUserData = 135;
        private const int MessageRelayRequest = 136;
        /// <summary>
        /// This is typed as byte so that the relay reply's Write puts exactly one byte on the
        /// stream.
        /// </summary>
        private const byte MessageRelayReply = 137;

        public NatPunchthroughClient npClient;
        public RakPeerInterface rakPeer;
        /// <summary>
        /// This is the remote peer. While it is non-null, Handle ignores packets from any other
        /// address. It is set by Connect and replaced by the packet's address when a connection is
        /// accepted or arrives.
        /// </summary>
        public SystemAddress otherAddress;
        bool host;
        /// <summary>
        /// This ensures NetworkServer.AddExternalConnection runs at most once per instance.
        /// </summary>
        bool connectionRegistered;
        public override void Initialize(string networkAddress, int netHostId, int netConnId, HostTopology hostTopology)
        {
            Debug.Log("Initialize(" + networkAddress + ", " + netHostId + ", " + netConnId + ", " + hostTopology.ToString() + ")");
            base.Initialize(networkAddress, netHostId, netConnId, hostTopology);
        }
        /// <summary>
        /// Returns true only when RakNet reports that the attempt has started. Each call creates
        /// and attaches a new NatPunchthroughClient, and no password is passed.
        /// </summary>
        public bool Connect(string address, ushort port, bool aHost)
        {
            otherAddress = new SystemAddress(address, port);
            host = aHost;

            npClient = new NatPunchthroughClient();
            rakPeer.AttachPlugin(npClient);
            Debug.Log("[NetRelayConnection] Connect(" + address + ":" + port + ", " + aHost + ")");

            return rakPeer.Connect(address, port, string.Empty, 0) == ConnectionAttemptResult.CONNECTION_ATTEMPT_STARTED;
        }

        public void Stop()
        {
            // Everything here is keyed on npClient, so a second Stop, or a Stop before Connect,
            // does nothing.
            if (npClient != null)
            {
                rakPeer.DetachPlugin(npClient);
                if (!ReferenceEquals(otherAddress, null))
                    rakPeer.CloseConnection(otherAddress, true);

                npClient.Dispose();
                npClient = null;
            }
        }

        public void Handle(Packet aPacket)
        {
            // Addresses are compared by their string form. Before Connect, otherAddress is null,
            // so packets from every sender are accepted.
            if (!ReferenceEquals(otherAddress, null) && aPacket.systemAddress.ToString() != otherAddress.ToString())
            {
                Debug.Log("[NetRelayConnection] Ignore unknown address(" + aPacket.systemAddress.ToString() + ")");
            }
            else
            {
                // The first payload byte is RakNet's message id, whether built-in or one of the
                // custom ids above.
                DefaultMessageIDTypes eventId = (DefaultMessageIDTypes) aPacket.data[0];

                if (eventId == DefaultMessageIDTypes.ID_NAT_PUNCHTHROUGH_SUCCEEDED)
                {
                }
                else if (eventId == DefaultMessageIDTypes.ID_NAT_PUNCHTHROUGH_FAILED)
                {
                }
                else if (eventId == DefaultMessageIDTypes.ID_CONNECTION_REQUEST_ACCEPTED)
                {
                    Debug.Log("ID_CONNECTION_REQUEST_ACCEPTED to " + aPacket.systemAddress.ToString() + " with GUID " + aPacket.guid);
                    Debug.Log("My external address is " + rakPeer.GetExternalID(aPacket.systemAddress).ToString());
                    Debug.Log("[Host: " + host + "] CONNECTED TO SERVER[" + aPacket.systemAddress.ToString(true) + "]");
                    if (!NetworkTransport.IsStarted)
                        NetworkTransport.Init();

                    // UNET's copy constructor is used so that adding the channel list does not
                    // alter NetManager's stored config. The QosType entries are added in list
                    // order, so their positions become the channel ids.
                    ConnectionConfig config = NetManager.instance.connectionConfig == null ? new ConnectionConfig() : new ConnectionConfig(NetManager.instance.connectionConfig);
                    foreach (QosType channel in NetManager.instance.channels)
                    {
                        config.AddChannel(channel);
                    }
                    otherAddress = aPacket.systemAddress;
                    // The client side registers its own UNET host, with room for two connections,
                    // and uses connection id 1.
                    int netHostId = NetworkTransport.AddHost(new HostTopology(config, 2));
                    Initialize(aPacket.systemAddress.ToString(false), netHostId, 1, new HostTopology(config, 2));
                }
                else if (eventId == DefaultMessageIDTypes.ID_NEW_INCOMING_CONNECTION)
                {
                    Debug.Log("[Host: " + host + "] CONNECTED TO CLIENT[" + aPacket.systemAddress.ToString(true) + "]");
                    if (!NetworkTransport.IsStarted)
                        NetworkTransport.Init();

                    ConnectionConfig config = NetManager.instance.connectionConfig == null ? new ConnectionConfig() : new ConnectionConfig(NetManager.instance.connectionConfig);
                    foreach (QosType channel in NetManager.instance.channels)
                    {
                        config.AddChannel(channel);
                    }
                    otherAddress = aPacket.systemAddress;
                    // The server side passes host id 0 instead of adding a host.
                    Initialize(aPacket.systemAddress.ToString(false), 0, 1, new HostTopology(config, 2));
                }
                else if ((int) eventId == MessageUserData)
                {
                    // The host registers this connection with NetworkServer on the first user-data
                    // packet, not at connect time.
                    if (host && !connectionRegistered)
                    {
                        connectionRegistered = true;
                        NetworkServer.AddExternalConnection(this);
                    }

                    // A packet needs at least the id and channel bytes, and its declared length
                    // must fit the buffer. For example, length 10 gives an 8-byte payload copied
                    // from index 2, with the channel taken from data[1].
                    if (aPacket.length < 2 || aPacket.data == null || aPacket.data.Length < aPacket.length)
                    {
                        Debug.Log("[NetRelayConnection] Ignore malformed user data from " + aPacket.systemAddress.ToString());
                    }
                    else
                    {
                        byte[] data = new byte[aPacket.length - 2];
                        Array.Copy(aPacket.data, 2, data, 0, aPacket.length - 2);
                        int channelId = aPacket.data[1];
                        TransportRecieve(data, (int) aPacket.length - 2, channelId);
                    }
                }
                else if ((int) eventId == MessageRelayRequest)
                {
                    // A relay request is answered with the single byte 137, sent reliably and in
                    // order on ordering channel 0 to otherAddress, not to the packet's sender.
                    BitStream sendStream = new BitStream();
                    sendStream.Write(MessageRelayReply);
                    rakPeer.Send(sendStream,
                        PacketPriority.HIGH_PRIORITY,
                        PacketReliability.RELIABLE_ORDERED,
                        (char) 0,
                        otherAddress,
                        false);
                }
                else if (eventId == DefaultMessageIDTypes.ID_CONNECTION_LOST)
                {
                    Debug.LogError("[NetRelayConnection] ID_CONNECTION_LOST[" + aPacket.systemAddress.ToString(true) + "]");
                    // Loss and disconnection notifications are handled the same way. A server
                    // always reports to NetManager, while a client reports only when this object
                    // is its active connection.
                    if (NetworkServer.active)
                    {
                        NetManager.instance.OnClientDisconnect(this);
                    }
                    else if (NetManager.instance.client != null && NetManager.instance.client.connection == this)
                    {
                        NetManager.instance.OnClientDisconnect(this);
                    }
                }
                else if (eventId == DefaultMessageIDTypes.ID_DISCONNECTION_NOTIFICATION)
                {
                    Debug.LogError("[NetRelayConnection] ID_DISCONNECTION_NOTIFICATION[" + aPacket.systemAddress.ToString(true) + "]");
                    if (NetworkServer.active)
                    {
                        NetManager.instance.OnClientDisconnect(this);
                    }
                    else if (NetManager.instance.client != null && NetManager.instance.client.connection == this)
                    {
                        NetManager.instance.OnClientDisconnect(this);
                    }
                }
            }
        }

        public override void TransportRecieve(byte[] bytes, int numBytes, int channelId)
        {
            HandleBytes(bytes, numBytes, channelId);
        }

        /// <summary>
        /// Returns false without sending when there is no peer, and error is always 0. The frame is
        /// id, channel byte, then numBytes bytes. RakNet's Send returns 0 on failure, which maps to
        /// false.
        /// </summary>
        public override bool TransportSend(byte[] bytes, int numBytes, int channelId, out byte error)
        {
            error = (byte) 0;
            if (ReferenceEquals(otherAddress, null))
            {
                return false;
            }
            else
            {
                BitStream sendStream = new BitStream();
                sendStream.Write((byte) MessageUserData);
                sendStream.Write((byte) channelId);
                sendStream.Write(bytes, (uint) numBytes);
                return rakPeer.Send(sendStream,
                    PacketPriority.IMMEDIATE_PRIORITY,
                    PacketReliability.RELIABLE_ORDERED,
                    (char) 0,
                    otherAddress,
                    false)
                    != 0;
            }
        }
    }
}
