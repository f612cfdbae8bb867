/*
 * Network message carrying an item number and a character id, both as packed unsigned 32-bit
 * values.
 */
using UnityEngine.Networking;

namespace dradelin.Game.Networking
{
    public class CharacterUnlockItemMessage : dradelin.Engine.Networking.NetMessageBase
    {
        public int item;
        public int characterId;

        /// <summary>
        /// Deserialize reads item first and characterId second; both sides must keep this order or
        /// the values swap.
        /// </summary>
        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32((uint)item);
            writer.WritePackedUInt32((uint)characterId);
        }

        public override void Deserialize(NetworkReader reader)
        {
            item = (int)reader.ReadPackedUInt32();
            characterId = (int)reader.ReadPackedUInt32();
        }
    }
}
