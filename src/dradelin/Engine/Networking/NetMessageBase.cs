using UnityEngine;
using UnityEngine.Networking;

namespace dradelin.Engine.Networking
{
    public class NetMessageBase : MessageBase
    {
        protected NetMessageBase()
        { }

        /// <summary>
        /// obj must carry a NetworkIdentity; a missing one is logged with the object's name.
        /// </summary>
        protected static NetworkInstanceId GetNetId(GameObject obj)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                Debug.LogError(obj.name + " has no NetworkIdentity");
            }
            return identity.netId;
        }
    }
}
