using System;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public class JoinNetMatchRequest : NetRequest
    {
        // Members

        public ulong networkId;

        public int slotId = -1; // -1 = own get the good slotId

        public string publicAddress;

        public string privateAddress;

        public int eloScore;

        public string password;

        /// <summary>
        /// Constructor
        /// </summary>
        public JoinNetMatchRequest()
        { }

        /// <summary>
        /// Info string
        /// </summary>
        /// <returns>Info string</returns>
        public override string ToString()
        {
            // Prints only whether a password is given, never its text.
            return string.Format("[{0}]-networkId:0x{1},HasPassword:{2}", base.ToString(), networkId.ToString("X"), password != string.Empty ? "YES" : "NO");
        }

        /// <summary>
        /// Validity check for upload
        /// </summary>
        /// <returns>True if valid, false otherwise</returns>
        public override bool IsValid()
        {
            // ulong.MaxValue marks an unset match id. The default 0 passes, so networkId must be
            // assigned before sending.
            return base.IsValid() && networkId != ulong.MaxValue;
        }
    }
}
