/*
 * Holds a result table of lines, each pairing a score with the characters credited; a Character's
 * name starts as Anonymous until overwritten.
 */
using System;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public class StopNetMatchResponse
    {
        // Members
        [Serializable]
        public class Character
        {
            public string name = "Anonymous";
        }
        [Serializable]
        public class Line
        {
            public int score;
            public Character[] characters;
        }

        public Line[] lines;

        /// <summary>
        /// Constructor
        /// </summary>
        public StopNetMatchResponse()
        { }
    }
}
