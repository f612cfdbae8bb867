/*
 * Request reporting a finished match. It carries the outcome, time, score, grade and bonuses,
 * per-character XP arrays, score modifiers, and paired stealth and hacker counters. ToString logs
 * the main numbers in hex and shows the XP arrays only when each has exactly two entries. IsValid
 * rejects a report with a non-positive score, or with XP arrays that are missing or not two long.
 */
using System;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public class StopNetMatchRequest : NetRequest
    {
        // Members

        public bool win = false;

        public int time = 0;

        public int score = 0;

        public int notation = 0;

        public int timeBonus = 0;

        public int secretBonus = 0;

        /// <summary>
        /// Expected to hold exactly two entries, as both IsValid and ToString assume.
        /// </summary>
        public int[] charXP;

        public int[] charTotalXP;

        /* Score Stats */
        public int secretValue;
        public int secretModifier;
        public int timeValue;
        public int timerModifier;
        public int timerBase;
        public int dataModifier;
        public int doorModifier;

        /* Raw Stats */
        public int stealthScore;
        public int hackerScore;

        public int dataScore;
        public int dataObjective;

        public int nbSecret;
        public int secretFound;

        public int stealthData;
        public int hackerData;

        public int stealthJailtime;
        public int hackerJailtime;

        public int stealthAlert;
        public int hackerAlert;

        public int stealthHackFailed;
        public int hackerHackFailed;

        public int stealthHackSucceed;
        public int hackerHackSucceed;

        public int stealthOpenDoor;
        public int hackerOpenDoor;

        public int stealthMiniGameDone;
        public int hackerMiniGameDone;

        public int stealthAlertDisabled;
        public int hackerAlertDisabled;

        public StopNetMatchRequest()
        { }

        /// <summary>
        /// Info string
        /// </summary>
        /// <returns>Info string</returns>
        public override string ToString()
        {
            // win prints as YES or NO; an XP array that is null or not two long prints as empty
            // brackets, while {10, 300} prints as [0xA,0x12C].
            return string.Format("[{0}]-win:0x{1},time:0x{2},score:0x{3},notation:0x{4},timeBonus:0x{5},secretBonus:0x{6},charXP:[{7}],charTotalXP:[{8}]",
                base.ToString(), win ? "YES" : "NO", time.ToString("X"), score.ToString("X"), notation.ToString("X"),
                timeBonus.ToString("X"), secretBonus.ToString("X") ,
                charXP == null || charXP.Length != 2 ? string.Empty :string.Format("0x{0},0x{1}", charXP[0].ToString("X"), charXP[1].ToString("X")), 
                charTotalXP == null || charTotalXP.Length != 2 ? string.Empty : string.Format("0x{0},0x{1}", charTotalXP[0].ToString("X"), charTotalXP[1].ToString("X")));
        }

        /// <summary>
        /// Validity check for upload
        /// </summary>
        /// <returns>True if valid, false otherwise</returns>
        public override bool IsValid()
        {
            // For example, a score of 0, a null charTotalXP or a charXP of length 3 each fail; the
            // base check on appId and sourceId runs first.
            return base.IsValid() && score > 0 && charXP != null && charXP.Length == 2 && charTotalXP != null && charTotalXP.Length == 2;
        }
    }
}
