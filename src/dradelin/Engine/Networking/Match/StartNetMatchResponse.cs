using System;
using UnityEngine;

namespace dradelin.Engine.Networking.Match
{
    /// <summary>
    /// Adds no fields of its own; Parse fills only what the base type declares.
    /// </summary>
    [Serializable]
    public class StartNetMatchResponse : BasicNetResponse
    {
        // Members
        
        /// <summary>
        /// Constructor
        /// </summary>
        public StartNetMatchResponse()
        { }

        /// <summary>
        /// Info string
        /// </summary>
        /// <returns>Info string</returns>
        public override string ToString()
        {
            return string.Format("[{0}]", base.ToString());
        }

        /// <summary>
        /// Parse UTF8 json to convert it to class data
        /// </summary>
        /// <param name="obj">Utf8 stream as json</param>
        public override void Parse(object obj)
        {
            // Fields missing from the JSON keep their current values.
            JsonUtility.FromJsonOverwrite(obj.ToString(), this);
        }
    }
}
