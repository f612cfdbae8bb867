/*
 * Request carrying a graphics device description on top of the common NetRequest fields: id, name,
 * type, vendor and vendor id, driver, memory size, a threading flag and a shader level. IsValid
 * adds no rule of its own and returns the NetRequest result.
 */
using System;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public class GraphicsInfoRequest : NetRequest
    {
        // Members

        public int id = 0;

        public string name;

        public string type;

        public string vendor;

        public int vendorId = 0;

        public string driver;

        public int memSize = 0;

        public bool multiThreaded = false;

        public int shader = 0;

        /// <summary>
        /// Constructor
        /// </summary>
        public GraphicsInfoRequest()
        { }

        /// <summary>
        /// Info string
        /// </summary>
        /// <returns>Info string</returns>
        public override string ToString()
        {
            // vendorId, memSize and shader print in hex while id prints in decimal, and
            // multiThreaded shows as YES or NO; for example, a memSize of 2048 logs as 800.
            return string.Format("[{0}]-id:{1},name:{2},type:{3},vendor:{4}, vendorId:{5}, driver:{6}, memSize:{7}, multiThreaded:{8}, shader:{9}",
                base.ToString(), id, name, type, vendor, vendorId.ToString("X"), driver, memSize.ToString("X"), multiThreaded ? "YES" : "NO",
                shader.ToString("X"));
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
