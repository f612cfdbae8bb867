using System;
using UnityEngine;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public class Notification : NetResponseBase
    {
        public string name;
        public string value;

        public Notification()
        { }

        /// <summary>
        /// Parse UTF8 json to convert it to class data
        /// </summary>
        /// <param name="obj">Utf8 stream as json</param>
        public override void Parse(object obj)
        {
            // name and value stay null on a fresh instance when the JSON lacks them.
            JsonUtility.FromJsonOverwrite(obj.ToString(), this);
        }
    }
}
