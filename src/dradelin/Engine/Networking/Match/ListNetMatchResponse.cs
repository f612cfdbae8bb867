using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking.Match;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public class ListNetMatchResponse : BasicNetResponse
    {
        // Members

        public List<NetMatchDesc> matches;

        /// <summary>
        /// Constructor
        /// </summary>
        public ListNetMatchResponse()
        { }

        /// <summary>
        /// Stores the given list itself, not a copy, so later changes to it show here.
        /// </summary>
        public ListNetMatchResponse(List<NetMatchDesc> otherMatches)
        {
            matches = otherMatches;
        }

        /// <summary>
        /// Info string
        /// </summary>
        /// <returns>Info string</returns>
        public override string ToString()
        {
            return string.Format("[{0}]-matches.Count:{1}", base.ToString(), matches == null ? 0 : matches.Count);
        }

        /// <summary>
        /// Parse UTF8 json to convert it to class data
        /// </summary>
        /// <param name="obj">Utf8 stream as json</param>
        public override void Parse(object obj)
        {
            // Each entry is filled as a NetMatchDesc; its matchAttributes dictionary is not read
            // by JsonUtility.
            JsonUtility.FromJsonOverwrite(obj.ToString(), this);
        }
    }
}
