using UnityEngine;
using UnityEngine.Networking;

namespace dradelin.Engine.Networking
{
    public class NetMessageBase : MessageBase
    {
        protected NetMessageBase()
        { }

        /// <summary>
        /// obj must carry a NetworkIdentity; a missing one is logged with the object's name. A null
        /// obj (no user) is sent as Invalid.
        /// </summary>
        protected static NetworkInstanceId GetNetId(GameObject obj)
        {
            if (obj == null)
                return NetworkInstanceId.Invalid;
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                Debug.LogError(obj.name + " has no NetworkIdentity");
            }
            return identity.netId;
        }
    }
}
