using System;
using System.Collections.Generic;
using UnityEngine;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public class LoginNetResponse : BasicNetResponse
    {
        // Members

        public string id;

        public string name;

        public List<int> unlockedItems;

        public LoginNetResponse()
        { }

        /// <summary>
        /// Info string
        /// </summary>
        /// <returns>Info string</returns>
        public override string ToString()
        {
            // unlockedItems is left out of the info string.
            return string.Format("[{0}]-id:{1},name:{2}", base.ToString(), id, name);
        }

        /// <summary>
        /// Parse UTF8 json to convert it to class data
        /// </summary>
        /// <param name="obj">Utf8 stream as json</param>
        public override void Parse(object obj)
        {
            // id, name and unlockedItems stay null on a fresh instance when the JSON omits them.
            JsonUtility.FromJsonOverwrite(obj.ToString(), this);
        }
    }
}
