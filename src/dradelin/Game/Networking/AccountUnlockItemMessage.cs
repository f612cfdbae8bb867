/*
 * Network message carrying one item number, written and read as a packed unsigned 32-bit value.
 */
using UnityEngine.Networking;

namespace dradelin.Game.Networking
{
    public class AccountUnlockItemMessage : dradelin.Engine.Networking.NetMessageBase
    {
        public int item;

        public override void Serialize(NetworkWriter writer)
        {
            // The uint cast round-trips negatives: -1 is sent as 4294967295 and casts back to -1.
            writer.WritePackedUInt32((uint)item);
        }

        public override void Deserialize(NetworkReader reader)
        {
            item = (int)reader.ReadPackedUInt32();
        }
    }
}
