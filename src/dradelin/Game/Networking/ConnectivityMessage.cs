/*
 * Network message carrying a connectivity string and a port number.
 */
using UnityEngine.Networking;

namespace dradelin.Game.Networking
{
    public class ConnectivityMessage : dradelin.Engine.Networking.NetMessageBase
    {
        public string connectivity = string.Empty;
        public int port;

        /// <summary>
        /// The string goes first and the packed port second; Deserialize must read in that order.
        /// </summary>
        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(connectivity);
            writer.WritePackedUInt32((uint)port);
        }

        public override void Deserialize(NetworkReader reader)
        {
            connectivity = reader.ReadString();
            port = (int)reader.ReadPackedUInt32();
        }
    }
}
