/*
 * Network message with the same seven fields and wire order as PartyReadyMessage: public and
 * private endpoints, guid, slot id and host preference.
 */
using UnityEngine.Networking;

namespace dradelin.Game.Networking
{
    public class SearchMessage : dradelin.Engine.Networking.NetMessageBase
    {
        public string publicAddress = string.Empty;
        public int publicPort;
        public string privateAddress = string.Empty;
        public int privatePort;

        public string guid = string.Empty;
        public int slotId;

        /// <summary>
        /// Defaults to 2 when a sender does not set it.
        /// </summary>
        public int hostPreference = 2;

        /// <summary>
        /// Address and port pairs come first, then guid, slot and preference; changing this order
        /// requires the same change in Deserialize.
        /// </summary>
        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(publicAddress);
            writer.WritePackedUInt32((uint)publicPort);
            writer.Write(privateAddress);
            writer.WritePackedUInt32((uint)privatePort);
            writer.Write(guid);
            writer.WritePackedUInt32((uint)slotId);
            writer.WritePackedUInt32((uint)hostPreference);
        }

        public override void Deserialize(NetworkReader reader)
        {
            publicAddress = reader.ReadString();
            publicPort = (int)reader.ReadPackedUInt32();
            privateAddress = reader.ReadString();
            privatePort = (int)reader.ReadPackedUInt32();
            guid = reader.ReadString();
            slotId = (int)reader.ReadPackedUInt32();
            hostPreference = (int)reader.ReadPackedUInt32();
        }
    }
}
