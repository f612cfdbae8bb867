using System;
using System.Collections.Generic;
using UnityEngine;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public class SeedConsumeRequest : NetRequest
    {
        public int slotId;
        public int seedCount;

        /// <summary>
        /// The only constructor takes both values, so the request cannot be built without them.
        /// </summary>
        public SeedConsumeRequest(int aSlotId, int aSeedCount)
        {
            slotId = aSlotId;
            seedCount = aSeedCount;
        }

        public override string ToString()
        {
            return string.Format("[{0}]-slotId:0x{1}-seedCount:0x{2}", base.ToString(), slotId.ToString(), seedCount.ToString());
        }
    }

    [Serializable]
    public class SeedConsumeResponse : NetResponse
    {
        // Membres

        // Numbers of seed consumed
        public List<int> seeds;

        /// <summary>
        /// Constructor
        /// </summary>
        public SeedConsumeResponse()
        { }

        public override string ToString()
        {
            // List<T>.ToString prints the type name, not the seed values.
            return string.Format("[{0}]-Seed:{1}", base.ToString(), seeds);
        }

        /// <summary>
        /// Parse UTF8 json to convert it to class data
        /// </summary>
        /// <param name="obj">Utf8 stream as json</param>
        public override void Parse(object obj)
        {
            // seeds stays null on a fresh instance when the reply has no seeds.
            JsonUtility.FromJsonOverwrite(obj.ToString(), this);
        }
    }
}
