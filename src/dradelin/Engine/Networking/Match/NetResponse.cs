using System;
using UnityEngine;
using IResponse = UnityEngine.Networking.Match.IResponse;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public abstract class NetResponse : NetResponseBase, IResponse
    {
        // Members

        public bool success;

        public string extendedInfo;

        public int errorCode = 0; // errorCode is the error number of the NetServer

        protected NetResponse()
        { }

        /// <summary>
        /// Success and ExtendedInfo serve IResponse and read the public fields JsonUtility fills.
        /// </summary>
        public bool Success
        {
            get { return success; }
            private set { success = value; }
        }

        public string ExtendedInfo
        {
            get { return extendedInfo; }
            private set { extendedInfo = value; }
        }

        /// <summary>
        /// Clears extendedInfo to empty. errorCode is left as it was, here and in SetFailure.
        /// </summary>
        public void SetSuccess()
        {
            success = true;
            extendedInfo = string.Empty;
        }

        public void SetFailure(string info)
        {
            success = false;
            extendedInfo = info;
        }

        /// <summary>
        /// Info string
        /// </summary>
        /// <returns>Info string</returns>
        public override string ToString()
        {
            return string.Format("[{0}]-success:{1}-extendedInfo:{2}-errorCode:{3}", base.ToString(), success, extendedInfo, errorCode);
        }

        /// <summary>
        /// Parse UTF8 json to convert it to class data
        /// </summary>
        /// <param name="obj">Utf8 stream as json</param>
        public override void Parse(object obj)
        {
            // Fields absent from the JSON keep their values, so a reused instance can keep a stale
            // errorCode.
            JsonUtility.FromJsonOverwrite(obj.ToString(), this);
        }
    }
}
