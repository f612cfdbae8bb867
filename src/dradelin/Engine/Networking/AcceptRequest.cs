/*
 * Serializable request body carrying a single email string, null by default.
 */
using System;

namespace dradelin.Engine.Networking
{
    [Serializable]
    public class AcceptRequest
    {
        public string email = null;
        public AcceptRequest()
        { }
    }
}
