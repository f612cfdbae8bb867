/*
 * Payloads for creating a dedicated network match: the request carries the match settings and an
 * optional attribute map, and the response carries the network and node ids, address, port and
 * access token, parsed from JSON.
 */
using System.Collections.Generic;

namespace dradelin.Engine.Networking.Match
{

    [System.Serializable]
    public class CreateDedicatedNetMatchRequest : NetRequest
    {
        public string name;
        public uint size;
        public bool advertise;
        public string password;
        public string publicAddress;
        public string privateAddress;
        public int eloScore;
        public Dictionary<string, long> matchAttributes;

        public CreateDedicatedNetMatchRequest() { }

        public override bool IsValid()
        {
            // Valid with no map or at most ten attributes: 10 passes, 11 fails.
            return matchAttributes == null || !(matchAttributes.Count > 10);
        }
    }

    [System.Serializable]
    public class CreateDedicatedNetMatchResponse : BasicNetResponse
    {
        public ulong networkId;
        public ushort nodeId;
        public string address;
        public int port;
        public string accessTokenString;

        public CreateDedicatedNetMatchResponse(){ }

        public override void Parse(object obj)
        {
            UnityEngine.JsonUtility.FromJsonOverwrite(obj.ToString(), this);
        }
    }


}
