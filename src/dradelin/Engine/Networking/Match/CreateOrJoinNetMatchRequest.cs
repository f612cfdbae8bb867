/*
 * Request type that adds nothing to CreateNetMatchRequest, so it serializes exactly the same
 * fields.
 */
using System;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public class CreateOrJoinNetMatchRequest : CreateNetMatchRequest
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CreateOrJoinNetMatchRequest()
        { }
    }
}
