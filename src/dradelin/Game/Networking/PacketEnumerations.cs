namespace dradelin.Game.Networking
{
    /// <summary>
    /// First byte of the RakNet packets of a hole-punched link (NetHPConnection). They lie above
    /// RakNet's ID_USER_PACKET_ENUM (134) and above the relay's ids 135-137 (NetRelayConnection),
    /// since every received packet is offered to both connections.
    /// </summary>
    public enum PacketEnumerations : byte
    {
        ENET_HP_USERPACKET_ENUM = 138, // [id][channel][UNet bytes]
        ENET_HP_ACK = 139,             // keep-alive
        ENET_HP_ACK_RESP = 140,        // answer to a keep-alive
    }
}
