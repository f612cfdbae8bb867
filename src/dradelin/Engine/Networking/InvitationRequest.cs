/*
 * Serializable request body holding one value string that starts out null.
 */
using System;

namespace dradelin.Engine.Networking
{
    [Serializable]
    public class InvitationRequest
    {
        public string value = null;
        public InvitationRequest()
        { }
    }
}
