/*
 * Serializable request body with one log string, empty by default.
 */
using System;

namespace dradelin.Engine.Networking
{
    [Serializable]
    public class NatDiscovererRequest
    {
        public string log = string.Empty;
        public NatDiscovererRequest()
        { }
    }
}
