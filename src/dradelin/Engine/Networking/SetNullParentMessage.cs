using UnityEngine;
using UnityEngine.Networking;

namespace dradelin.Engine.Networking
{
    public class SetNullParentMessage : NetMessageBase
    {
        public NetworkInstanceId netId;

        /// <summary>
        /// UNET builds incoming messages with a parameterless constructor before calling
        /// Deserialize.
        /// </summary>
        public SetNullParentMessage()
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="gameObject">GameObject which the parent is set to null</param>
        public SetNullParentMessage(GameObject gameObject)
        {
            // gameObject must have a NetworkIdentity.
            netId = GetNetId(gameObject);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="objectNetInstanceId">GameObject's networkInstanceId which the parent is set to null</param>
        public SetNullParentMessage(NetworkInstanceId objectNetInstanceId)
        {
            netId = objectNetInstanceId;
        }

        /// <summary>
        /// Serialize
        /// </summary>
        /// <param name="writer">Network writer</param>
        public override void Serialize(NetworkWriter writer)
        {
            // Writes only netId. SetParentMessage appends parentNetId after it, so this write must
            // stay first.
            writer.Write(netId);
        }

        /// <summary>
        /// DeSerialize
        /// </summary>
        /// <param name="reader">Network reader</param>
        public override void Deserialize(NetworkReader reader)
        {
            // Must read exactly what Serialize wrote.
            netId = reader.ReadNetworkId();
        }
    }
}
