/*
 * Serializable data holder for an aggregate leaderboard: ranked lines plus a personal line, each
 * with rank, team, average score, games played and total time played.
 */
using System;
using dradelin.Game;

namespace dradelin.Engine.Networking
{
    [System.Serializable]
     public class WorldLeaderboard
    {
         [System.Serializable]
        public class WorldLine
        {
            public int rank = 0;
            public string team = string.Empty;

            public int averageScore = 0;
            public int gamePlayed = 0;
            public int totalTimePlayed = 0;
        }

        public WorldLine[] lines;
        public WorldLine personal;

        public WorldLeaderboard()
        {

        }
        /// <summary>
        /// Formats the same way as PersonalLeaderboard.ToString, so the array and the line print
        /// only through their default ToString.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0}]-lines:{1}-personal:{2}", base.ToString(), lines, personal);
        }
    }
}
