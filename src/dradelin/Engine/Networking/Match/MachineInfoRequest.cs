/*
 * Request describing the client machine on top of the common NetRequest fields: model, name, type,
 * uid, CPU count, frequency and type, and memory size. IsValid only repeats the NetRequest check.
 */
using System;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public class MachineInfoRequest : NetRequest
    {
        // Members
        public string model;

        public string name;

        public string type;

        public string uid;

        public int cpuCount = 0;

        public int cpuFreq = 0;

        public string cpuType;

        public int memSize = 0;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public MachineInfoRequest()
        { }

        /// <summary>
        /// Info string
        /// </summary>
        /// <returns>Info string</returns>
        public override string ToString()
        {
            // The three numeric fields log in hex with no prefix, so a cpuCount of 8 logs as 8 but
            // a memSize of 16384 logs as 4000.
            return string.Format("[{0}]-model:{1},name:{2},type:{3},uid:{4}, cpuCount:{5}, cpuFreq:{6}, cpuType:{7}, memSize:{8}",
                base.ToString(), model, name, type, uid, cpuCount.ToString("X"), cpuFreq.ToString("X"), cpuType,
                memSize.ToString("X"));
        }

        /// <summary>
        /// Validity check for upload
        /// </summary>
        /// <returns>True if valid, false otherwise</returns>
        public override bool IsValid()
        {
            return base.IsValid();
        }
    }
}
