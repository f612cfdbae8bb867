/*
 * Holds the server's reply to a join call and converts it into Unity's MatchInfo. Parse fills the
 * public fields from JSON, and ToString logs them. The implicit operator builds a
 * JoinMatchResponse from the success flag, address, port, ids, token and relay flag; holePunch and
 * seeds are not passed on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking.Match;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public class JoinNetMatchResponse : BasicNetResponse
    {
        // Members

        public string address;

        public int port = 0;

        public ulong networkId;

        public string accessTokenString;

        public ushort nodeId;

        public bool usingRelay = false;

        public bool holePunch = false;

        public List<int> seeds;

        public JoinNetMatchResponse()
        { }

        /// <summary>
        /// Info string
        /// </summary>
        /// <returns>Info string</returns>
        public override string ToString()
        {
            // The ids log in hex, so a networkId of 4096 appears as 0x1000; the seeds list logs as
            // its type name.
            return string.Format("[{0}]-address:{1},port:{2},networkId:0x{3},nodeId:0x{4},usingRelay:{5},holePunch:{6},seeds:{7}",
                base.ToString(), address, port, networkId.ToString("X"), nodeId.ToString("X"), usingRelay, holePunch, seeds);
        }

        /// <summary>
        /// Parse UTF8 json to convert it to class data
        /// </summary>
        /// <param name="obj">Utf8 stream as json</param>
        public override void Parse(System.Object obj)
        {
            // Only fields present in the JSON are overwritten; the others keep what the instance
            // already held.
            JsonUtility.FromJsonOverwrite(obj.ToString(), this);
        }

        public static implicit operator MatchInfo(JoinNetMatchResponse matchResponse)
        {
            var resp = new JoinMatchResponse();
            if (matchResponse.success)
            {
                resp.SetSuccess();
            }
            else
            {
                // A failed reply hands its extendedInfo to SetFailure so the error text survives
                // the conversion.
                resp.SetFailure(matchResponse.extendedInfo);
            }
            resp.address = matchResponse.address;
            resp.port = matchResponse.port;
            // Casting through long keeps the 64-bit pattern in an unchecked context before it
            // becomes a NetworkID.
            resp.networkId = (UnityEngine.Networking.Types.NetworkID)(long)matchResponse.networkId;
            resp.accessTokenString = matchResponse.accessTokenString;
            resp.nodeId = (UnityEngine.Networking.Types.NodeID)matchResponse.nodeId;
            resp.usingRelay = matchResponse.usingRelay;

            return new MatchInfo(resp);
        }

    }
}
