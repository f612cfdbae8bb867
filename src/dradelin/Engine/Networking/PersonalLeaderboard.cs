/*
 * Serializable data holder for a leaderboard: an array of ranked lines plus a separate personal
 * line, each carrying rank, team, score and mission details.
 */
namespace dradelin.Engine.Networking
{
    [System.Serializable]
    public class PersonalLeaderboard
    {
        [System.Serializable]
        public class PersonalLine
        {
            /// <summary>
            /// Field initializers give rank 0, empty strings and difficulty 1 to any line built
            /// with the default constructor.
            /// </summary>
            public int rank = 0;
            public string team = string.Empty;
            public int score = 0;

            public int seed;
            public float objective;
            public string missionType = string.Empty;
            public string corpo = string.Empty;
            public int difficulty = 1;
            public int secret;
            public int time;
        }

        public PersonalLine[] lines;
        public PersonalLine personal;

        public PersonalLeaderboard()
        {
               
        }

        /// <summary>
        /// The array and the nested line are formatted with their own ToString, so their contents
        /// are not listed.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0}]-lines:{1}-personal:{2}",base.ToString(),lines,personal);
        }

    }

}
