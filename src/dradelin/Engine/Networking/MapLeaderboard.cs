/*
 * Serializable leaderboard payload for a map: an array of ranked lines plus a separate personal
 * line, each carrying rank, score, objective, time, difficulty and four string fields that start
 * empty.
 */
using dradelin.Core;

namespace dradelin.Engine.Networking
{
    [System.Serializable]
    public class MapLeaderboard
    {
        [System.Serializable]
        public class MapLine
        {
            public int rank=0;
            public int score=0;
            public float objective=0;
            public int time=0;
            public int difficulty=0;
            public string team=string.Empty;
            public string secret=string.Empty;
            public string missionType=string.Empty;
            public string corpo=string.Empty;
        }

        public MapLine[] lines;
        public MapLine personal;

        /// <summary>
        /// Arrays and MapLine use the default ToString, so type names are printed, not entries.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0}]-lines:{1}-personal:{2}",
                base.ToString(),
                lines,
                personal);
        }

    }

}
