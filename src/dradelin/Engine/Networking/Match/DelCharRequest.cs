/*
 * Serializable request that adds an integer id, defaulting to zero, to the common NetRequest
 * fields and appends it to the base ToString text for logging.
 */
using System;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public class DelCharRequest : NetRequest
    {
        // Members
        public int id = 0;

        /// <summary>
        /// Constructor
        /// </summary>
        public DelCharRequest()
        { }

        /// <summary>
        /// Info string
        /// </summary>
        /// <returns>Info string</returns>
        public override string ToString()
        {
            return string.Format("[{0}]-id:0x{1}", base.ToString(), id.ToString());
        }
    }
}
