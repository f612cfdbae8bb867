/*
 * Holds the server's reply to a match-creation call and turns it into Unity's MatchInfo. Parse
 * overwrites the public fields from a JSON string through JsonUtility, and ToString prints them
 * for logs. The implicit conversion copies only the fields that Unity's CreateMatchResponse
 * carries, so holePunch and seeds are not passed on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking.Match;

/// <summary>
/// Container holding a Match info created response from server
/// </summary>
namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public class CreateNetMatchResponse : BasicNetResponse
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

        public CreateNetMatchResponse()
        { }

        /// <summary>
        /// Info string
        /// </summary>
        /// <returns>Info string</returns>
        public override string ToString()
        {
            // networkId and nodeId print in hex, so a nodeId of 26 logs as 0x1A; seeds prints the
            // List type name rather than its items.
            return string.Format("[{0}]-address:{1},port:{2},networkId:0x{3},nodeId:0x{4},usingRelay:{5},holePunch:{6},seeds:{7}", 
                base.ToString(), address, port, networkId.ToString("X"), nodeId.ToString("X"), usingRelay, holePunch, seeds);
        }

        /// <summary>
        /// Parse UTF8 json to convert it to class data
        /// </summary>
        /// <param name="obj">Utf8 stream as json</param>
        public override void Parse(object obj)
        {
            // FromJsonOverwrite changes only the fields present in the JSON, so a reused instance
            // keeps values for any field the reply omits.
            JsonUtility.FromJsonOverwrite(obj.ToString(), this);
        }

        public static implicit operator MatchInfo(CreateNetMatchResponse matchResponse)
        {
            var resp = new CreateMatchResponse();
            if (matchResponse.success)
            {
                resp.SetSuccess();
            }
            else
            {
                // On failure the server's extendedInfo becomes the failure text that MatchInfo's
                // source carries.
                resp.SetFailure(matchResponse.extendedInfo);
            }
            resp.address = matchResponse.address;
            resp.port = matchResponse.port;
            // The ulong id goes through long before the NetworkID cast; in an unchecked context
            // the 64 bits pass through unchanged.
            resp.networkId = (UnityEngine.Networking.Types.NetworkID) (long) matchResponse.networkId;
            resp.accessTokenString = matchResponse.accessTokenString;
            resp.nodeId = (UnityEngine.Networking.Types.NodeID) matchResponse.nodeId;
            resp.usingRelay = matchResponse.usingRelay;

            return new MatchInfo(resp);
        }
    }
}
