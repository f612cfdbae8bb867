using System;
using UnityEngine;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public class SaltNetResponse : BasicNetResponse
    {
        // Members
        public bool first;

        public string salt;

        public SaltNetResponse()
        { }

        /// <summary>
        /// Info string
        /// </summary>
        /// <returns>Info string</returns>
        public override string ToString()
        {
            return string.Format("[{0}]-salt:{1}", base.ToString(), first ? "YES" : "NO", salt);
        }

        /// <summary>
        /// Parse UTF8 json to convert it to class data
        /// </summary>
        /// <param name="obj">Utf8 stream as json</param>
        public override void Parse(object obj)
        {
            // first stays false and salt stays null on a fresh instance when the JSON omits them.
            JsonUtility.FromJsonOverwrite(obj.ToString(), this);
        }
    }
}
