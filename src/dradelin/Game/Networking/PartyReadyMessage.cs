/*
 * Network message describing one party member: public and private address and port, a guid string,
 * a slot id and a host preference.
 */
using UnityEngine.Networking;

namespace dradelin.Game.Networking
{
    public class PartyReadyMessage : dradelin.Engine.Networking.NetMessageBase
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
        /// Seven values in a fixed order: strings with Write, numbers packed; Deserialize must read
        /// the same order and types.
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
