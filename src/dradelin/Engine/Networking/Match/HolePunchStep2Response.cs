using System;
using UnityEngine;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public class HolePunchStep2Response : BasicNetResponse
    {
        // Members

        public string guid;

        public bool holeServer = false;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public HolePunchStep2Response()
        { }

        /// <summary>
        /// Info string
        /// </summary>
        /// <returns>Info string</returns>
        public override string ToString()
        {
            return string.Format("[{0}]-guid:{1},holeServer:{2}",
                base.ToString(), guid, holeServer);
        }

        /// <summary>
        /// Parse UTF8 json to convert it to class data
        /// </summary>
        /// <param name="obj">Utf8 stream as json</param>
        public override void Parse(object obj)
        {
            // Overwrites only fields present in the JSON. A reused instance keeps an earlier guid
            // or holeServer when the next reply omits them.
            JsonUtility.FromJsonOverwrite(obj.ToString(), this);
        }
    }
}
