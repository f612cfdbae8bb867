using System;
using UnityEngine;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public class LaunchSearchResponse : BasicNetResponse
    {
        // Members

        public int nbPlayers = 0;

        /// <summary>
        /// Constructor
        /// </summary>
        public LaunchSearchResponse()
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
            // nbPlayers keeps its previous value when the reply does not include it; that value is
            // 0 on a fresh instance.
            JsonUtility.FromJsonOverwrite(obj.ToString(), this);
        }
    }
}
