/*
 * Pairs a request that names a match by NetworkID, for stopping a dedicated match, with a response
 * type that adds no fields to BasicNetResponse.
 */
using System;
using UnityEngine.Networking.Types;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public class StopDedicatedNetMatchRequest : NetRequest
    {
        // Members
        public NetworkID  networkId;
        /// <summary>
        /// Constructor
        /// </summary>
        public StopDedicatedNetMatchRequest()
        { }
    }
    [Serializable]
    public class StopDedicatedMatchResponse : BasicNetResponse
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public StopDedicatedMatchResponse()
        { }
    }
}
