/*
 * Network message linking a triggered object, the object that used it and a trigger id.
 */
using UnityEngine;
using UnityEngine.Networking;


namespace dradelin.Game.Networking
{
    public class TriggerMessage : dradelin.Engine.Networking.NetMessageBase
    {
        public NetworkInstanceId netId;
        public NetworkInstanceId userNetId;
        public int triggerId;


        public TriggerMessage(){ }

        /// <summary>
        /// Both objects are turned into network ids through GetNetId; trigId defaults to 0.
        /// </summary>
        public TriggerMessage(GameObject gameObject, GameObject user, int trigId = 0)
        {
            netId = GetNetId(gameObject);
            userNetId = GetNetId(user);
            triggerId = trigId;
        }

        /// <summary>
        /// Two network ids come first, then the packed trigger id; Deserialize reads them back in
        /// this exact order.
        /// </summary>
        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(netId);
            writer.Write(userNetId);
            writer.WritePackedUInt32((uint)triggerId);
        }

        public override void Deserialize(NetworkReader reader)
        {
            netId = reader.ReadNetworkId();
            userNetId = reader.ReadNetworkId();
            triggerId = (int)reader.ReadPackedUInt32();
        }
    }
}
