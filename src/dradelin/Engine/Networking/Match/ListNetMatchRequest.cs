using System;

namespace dradelin.Engine.Networking.Match
{
    /// <summary>
    /// The "list" request: one page of the advertised matches whose name holds nameFilter.
    /// </summary>
    [Serializable]
    public class ListNetMatchRequest : NetRequest
    {
        // Members
        public int pageNum;

        public int pageSize;

        public string nameFilter;

        /// <summary>
        /// Constructor
        /// </summary>
        public ListNetMatchRequest()
        { }
    }
}
