/*
 * Describes one listed match as received from the server and converts it into Unity's MatchDesc.
 * Parse fills the fields from JSON, and ToString logs them, giving counts in place of the
 * attribute and connection collections. The implicit operator copies every field across and builds
 * fresh collections, so the result does not share the source's dictionary or list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking.Match;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public class NetMatchDesc : NetResponseBase
    {
        // Members

        public ulong networkId;

        public string name;

        public int averageEloScore = 0;

        public int maxSize = 0;

        public int currentSize = 0;

        public bool isPrivate = false;

        public Dictionary<string, long> matchAttributes = null;

        public ushort hostNodeId;

        public List<NetMatchDirectConnectInfo> directConnectInfos = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public NetMatchDesc()
        { }

        /// <summary>
        /// Info string
        /// </summary>
        /// <returns>Info string</returns>
        public override string ToString()
        {
            // Null collections count as 0, so logging a match with no attributes or connection
            // data does not dereference null.
            return string.Format("[{0}]-networkId:0x{1},name:{2},averageEloScore:{3},maxSize:{4},currentSize:{5},isPrivate:{6},matchAttributes.Count:{7},directConnectInfos.Count:{8}",
                base.ToString(), networkId.ToString("X"), name, averageEloScore, maxSize, currentSize, isPrivate, matchAttributes != null ? matchAttributes.Count : 0, directConnectInfos != null ? directConnectInfos.Count : 0);
        }

        /// <summary>
        /// Parse UTF8 json to convert it to class data
        /// </summary>
        /// <param name="obj">Utf8 stream as json</param>
        public override void Parse(object obj)
        {
            // JSON fields that are absent leave the current values in place.
            JsonUtility.FromJsonOverwrite(obj.ToString(), this);
        }

        public static implicit operator MatchDesc(NetMatchDesc netMatchDesc)
        {
            var desc = new MatchDesc();
            // The ulong id is cast through long; in an unchecked context the same 64 bits reach
            // the NetworkID.
            desc.networkId = (UnityEngine.Networking.Types.NetworkID) (long)netMatchDesc.networkId;
            desc.name = netMatchDesc.name;
            desc.averageEloScore = netMatchDesc.averageEloScore;
            desc.maxSize = netMatchDesc.maxSize;
            desc.currentSize = netMatchDesc.currentSize;
            desc.isPrivate = netMatchDesc.isPrivate;

            // Match Attr
            if (netMatchDesc.matchAttributes != null)
                desc.matchAttributes = new Dictionary<string, long>(netMatchDesc.matchAttributes);

            // hostNodeId widens from ushort to NodeID without loss.
            desc.hostNodeId = (UnityEngine.Networking.Types.NodeID) netMatchDesc.hostNodeId;
            // Direct connection cache
            if (netMatchDesc.directConnectInfos != null)
            {
                // A new list is made only when the source has one; otherwise
                // desc.directConnectInfos is left untouched.
                desc.directConnectInfos = new List<MatchDirectConnectInfo>();
                foreach (NetMatchDirectConnectInfo directConnectInfo in netMatchDesc.directConnectInfos)
                {
                    // Each element passes through NetMatchDirectConnectInfo's implicit conversion,
                    // which copies nodeId and both addresses into a new MatchDirectConnectInfo.
                    desc.directConnectInfos.Add(directConnectInfo);
                }
            }
            return desc;
        }
    }
}
