/*
 * Serializable request body carrying one email string, null by default.
 */
using System;

namespace dradelin.Engine.Networking
{
    [Serializable]
    public class PartyRequest
    {
        public string email = null;
        public PartyRequest()
        { }
    }
}
