/*
 * Body asking for a salt, with an auth type, id and machine id; ToString logs the auth type in hex
 * and the id but not machineId.
 */
using System;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public class SaltRequest
    {
        public int authType = 0;
        public string id = string.Empty;

        public string machineId = string.Empty;

        public SaltRequest()
        { }

        public override string ToString()
        {
            return string.Format("[{0}]-authType:0x{1},id:{2}", base.ToString(), authType.ToString("X"), id);
        }
    }
}
