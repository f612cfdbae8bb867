using System;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public abstract class NetRequest
    {
        // Members

        public ulong sourceId;

        public string projectId;

        public ulong appId;

        public string accessTokenString;

        public int domain = 0; // 0 : release, 1 : beta
        public int version = 2;

        protected NetRequest()
        { }

        /// <summary>
        /// Validity check for upload
        /// </summary>
        /// <returns>True if valid, false otherwise</returns>
        public virtual bool IsValid()
        {
            // ulong.MaxValue marks an unset id. The default 0 passes, so a request whose ids were
            // never assigned is still valid here.
            return appId != ulong.MaxValue && sourceId != ulong.MaxValue;
        }

        /// <summary>
        /// Info string
        /// </summary>
        /// <returns>Info string</returns>
        public override string ToString()
        {
            // projectId and the access token are left out of the info string.
            return string.Format("[{0}]-SourceID:0x{1},AppID:0x{2},domain:{3}", base.ToString(), sourceId.ToString("X"), appId.ToString("X"), domain);
        }
    }
}
