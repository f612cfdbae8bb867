using System;

namespace dradelin.Engine.Networking.Match
{
    /// <summary>
    /// The "create" request: the fields of CreateDedicatedNetMatchRequest, plus the slot of the
    /// character that hosts.
    /// </summary>
    [Serializable]
    public class CreateNetMatchRequest : CreateDedicatedNetMatchRequest
    {
        // Members
        public int slotId;

        /// <summary>
        /// Constructor
        /// </summary>
        public CreateNetMatchRequest()
        { }
    }
}
