/*
 * Network message carrying one slot id as a packed unsigned 32-bit value.
 */
using UnityEngine.Networking;

namespace dradelin.Game.Networking
{
    public class CharacterSkipTutorialMessage : dradelin.Engine.Networking.NetMessageBase
    {
        public int slotId;

        public override void Serialize(NetworkWriter writer)
        {
            // Deserialize must read exactly the one value written here, with the same packed
            // encoding.
            writer.WritePackedUInt32((uint)slotId);
        }

        public override void Deserialize(NetworkReader reader)
        {
            slotId = (int)reader.ReadPackedUInt32();
        }
    }
}
