using System;
using UnityEngine;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public class MatchingNbPlayersResponse : BasicNetResponse
    {
        // Members

        public int nbPlayers = 0;

        /// <summary>
        /// Constructor
        /// </summary>
        public MatchingNbPlayersResponse()
        { }

        /// <summary>
        /// Info string
        /// </summary>
        /// <returns>Info string</returns>
        public override string ToString()
        {
            return string.Format("[{0}]-nbPlayers:{1}", base.ToString(), nbPlayers);
        }

        /// <summary>
        /// Parse UTF8 json to convert it to class data
        /// </summary>
        /// <param name="obj">Utf8 stream as json</param>
        public override void Parse(object obj)
        {
            // When the JSON has no nbPlayers, a fresh instance keeps 0, the same as a reply
            // reporting no players.
            JsonUtility.FromJsonOverwrite(obj.ToString(), this);
        }
    }
}
