/*
 * Request that starts a match. It carries a seed, the host and guest characters (id, name and role
 * each), difficulty, corpo, mission type, type and two tutorial flags. IsValid extends the
 * NetRequest check by requiring both character names.
 */
using System;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public class StartNetMatchRequest : NetRequest
    {
        // Members

        public int seed = 0;

        public int hostCharId = 0;

        public string hostCharName;

        public int hostCharRole = 0;

        public int guestCharId = 0;

        public string guestCharName;

        public int guestCharRole = 0;

        public int difficulty = 0;

        public string corpo;

        public string missionType;

        public string type = string.Empty;

        public bool isTutorialHacker = false;
        public bool isTutorialStealth = false;

        public StartNetMatchRequest()
        { }

        /// <summary>
        /// Info string
        /// </summary>
        /// <returns>Info string</returns>
        public override string ToString()
        {
            // The seed, ids and roles log in hex, so a seed of 255 shows as 0xFF.
            return string.Format("[{0}]-seed:0x{1},hostCharId:0x{2},hostCharName:{3},hostCharRole:0x{4},guestCharId:0x{5},guestCharName:{6},guestCharRole:0x{7},type:0x{8}",
                base.ToString(), seed.ToString("X"), hostCharId.ToString("X"), hostCharName, hostCharRole.ToString("X"), guestCharId.ToString("X"),
                guestCharName, guestCharRole.ToString("X"), type, difficulty, corpo);
        }

        /// <summary>
        /// Validity check for upload
        /// </summary>
        /// <returns>True if valid, false otherwise</returns>
        public override bool IsValid()
        {
            // Both names must be non-null and non-empty; for example, a guestCharName of "" fails
            // even when every id is set.
            return base.IsValid() && !string.IsNullOrEmpty(hostCharName) && !string.IsNullOrEmpty(guestCharName);
        }
    }
}
