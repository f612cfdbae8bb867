using UnityEngine;
using UnityEngine.Networking;

namespace dradelin.Engine.Networking
{
    public class SetParentMessage : SetNullParentMessage
    {
        public NetworkInstanceId parentNetId;

        /// <summary>
        /// Needed so UNET can create the message before Deserialize fills both ids.
        /// </summary>
        public SetParentMessage() : base()
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="gameObject">GameObject's which the parent is set</param>
        /// <param name="parent">Parent which is set to gameObject</param>
        public SetParentMessage(GameObject gameObject, GameObject parent)
        {
            netId = GetNetId(gameObject);
            // Both objects must carry a NetworkIdentity.
            parentNetId = GetNetId(parent);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="gameObject">GameObject's which the parent is set</param>
        /// <param name="parentNetInstanceId">Parent's netInstanceId which is set to gameObject</param>
        public SetParentMessage(GameObject gameObject, NetworkInstanceId parentNetInstanceId)
        {
            netId = GetNetId(gameObject);
            // Only the child is looked up; the parent id is used as given.
            parentNetId = parentNetInstanceId;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="childNetInstanceId">Child's NetInstanceId whichthe parent is set</param>
        /// <param name="parentNetInstanceId">Parent's NetInstanceId which is set to child</param>
        public SetParentMessage(NetworkInstanceId childNetInstanceId, NetworkInstanceId parentNetInstanceId)
        {
            netId = childNetInstanceId;
            parentNetId = parentNetInstanceId;
        }

        /// <summary>
        /// Serialize
        /// </summary>
        /// <param name="writer">Network writer</param>
        public override void Serialize(NetworkWriter writer)
        {
            // The child id goes first through the base, then the parent id. Deserialize reads them
            // in the same order, and changing one side alone misreads the message.
            base.Serialize(writer);
            writer.Write(parentNetId);
        }

        /// <summary>
        /// DeSerialize
        /// </summary>
        /// <param name="reader">Network reader</param>
        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            parentNetId = reader.ReadNetworkId();
        }
    }
}
