/*
 * Network message naming one networked object by its NetworkInstanceId.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace dradelin.Game.Networking
{
    public class SelectNetNodeMessage : dradelin.Engine.Networking.NetMessageBase
    {
        public NetworkInstanceId netId;


        /// <summary>
        /// Gives an empty instance for Deserialize to fill.
        /// </summary>
        public SelectNetNodeMessage() { }

        /// <summary>
        /// Resolves the object's network id through the base class's GetNetId.
        /// </summary>
        public SelectNetNodeMessage(GameObject gameObject)
        {
            netId = GetNetId(gameObject);
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(netId);
        }

        public override void Deserialize(NetworkReader reader)
        {
            netId = reader.ReadNetworkId();
        }
    }
}
