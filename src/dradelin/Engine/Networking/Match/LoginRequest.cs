/*
 * Login body with an auth type and a password; ToString shows the auth type in hex and masks any
 * non-empty password as four asterisks.
 */
using System;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public class LoginRequest
    {
        public int authType=0;
        public string password = string.Empty;
        public LoginRequest()
        { }

        public override string ToString()
        {
            return string.Format("[{0}]-authType:0x{1},password:{2}", base.ToString(), authType.ToString("X"), string.IsNullOrEmpty(password) ? string.Empty : "****");
        }
    }
}
