using System;
using UnityEngine;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public class FoundGameResponse : BasicNetResponse
    {
        // Members

        public string publicAddress;

        public int publicPort;

        public string privateAddress;

        public int privatePort;

        public string guid;

        /// <summary>
        /// holeServer is only true when the JSON sets it.
        /// </summary>
        public bool holeServer = false;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public FoundGameResponse()
        { }

        /// <summary>
        /// Info string
        /// </summary>
        /// <returns>Info string</returns>
        public override string ToString()
        {
            return string.Format("[{0}]-publicAddress:{1},publicPort:{2},privateAddress:{3},privatePort:{4},guid:{5},holeServer:{6}",
                base.ToString(), publicAddress, publicPort, privateAddress, privatePort, guid, holeServer);
        }

        /// <summary>
        /// Parse UTF8 json to convert it to class data
        /// </summary>
        /// <param name="obj">Utf8 stream as json</param>
        public override void Parse(object obj)
        {
            // On a fresh instance, fields missing from the JSON stay at their initial values: null
            // strings, zero ports and holeServer false.
            JsonUtility.FromJsonOverwrite(obj.ToString(), this);
        }
    }
}
