using System;
using UnityEngine.Networking.Types;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public class DropNetConnectionRequest : NetRequest
    {
        // Members

        public NetworkID networkId;

        public NodeID nodeId;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public DropNetConnectionRequest()
        { }

        /// <summary>
        /// Info string
        /// </summary>
        /// <returns>Info string</returns>
        public override string ToString()
        {
            return string.Format("[{0}]-networkId:0x{1},nodeId:0x{2}", base.ToString(), networkId.ToString("X"), nodeId.ToString("X"));
        }

        /// <summary>
        /// Validity check for upload
        /// </summary>
        /// <returns>True if valid, false otherwise</returns>
        public override bool IsValid()
        {
            // Both sentinels are rejected: the NetworkID built from ulong.MaxValue, and node id 0.
            // A freshly built request fails until nodeId is assigned.
            return base.IsValid() && networkId != (NetworkID) ulong.MaxValue && nodeId != 0;
        }
    }
}
