using System;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public class DestroyNetMatchRequest : NetRequest
    {
        // Members

        public ulong networkId;

        /// <summary>
        /// Constructor
        /// </summary>
        public DestroyNetMatchRequest()
        { }

        /// <summary>
        /// Info string
        /// </summary>
        /// <returns>Info string</returns>
        public override string ToString()
        {
            return string.Format("[{0}]-networkId:0x{1}", base.ToString(), networkId.ToString("X"));
        }

        /// <summary>
        /// Validity check for upload
        /// </summary>
        /// <returns>True if valid, false otherwise</returns>
        public override bool IsValid()
        {
            // ulong.MaxValue marks an unset match id and is rejected. The default of 0 passes this
            // check, so networkId must be set explicitly.
            return base.IsValid() && networkId != ulong.MaxValue;
        }
    }
}
