using System;
using UnityEngine;
using UnityEngine.Networking.Match;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public class NetMatchDirectConnectInfo : NetResponseBase
    {
        // Members
        public ushort nodeId;

        public string publicAddress;

        public string privateAddress;

        /// <summary>
        /// Constructor
        /// </summary>
        public NetMatchDirectConnectInfo()
        { }

        /// <summary>
        /// Info string
        /// </summary>
        /// <returns>Info string</returns>
        public override string ToString()
        {
            return string.Format("[{0}]-nodeId:{1},publicAddress:{2},privateAddress:{3}", base.ToString(), nodeId, publicAddress, privateAddress);
        }

        /// <summary>
        /// Parse UTF8 json to convert it to class data
        /// </summary>
        /// <param name="obj">Utf8 stream as json</param>
        public override void Parse(object obj)
        {
            // Fills one entry; fields missing from the JSON keep their current values.
            JsonUtility.FromJsonOverwrite(obj.ToString(), this);
        }

        /// <summary>
        /// Builds a new engine entry per call. nodeId is cast to NodeID, where 0 is NodeID.Invalid.
        /// Addresses are copied as given, null included.
        /// </summary>
        public static implicit operator MatchDirectConnectInfo(NetMatchDirectConnectInfo netConn)
        {
            return new MatchDirectConnectInfo { nodeId = (UnityEngine.Networking.Types.NodeID) netConn.nodeId, publicAddress = netConn.publicAddress, privateAddress = netConn.privateAddress };
        }
    }
}
