/*
 * Serializable body carrying a ticket, a name and a steamID, each starting as an empty string.
 */
using System;

namespace dradelin.Engine.Networking
{
    [Serializable]
    public class SteamRequest
    {
        public string ticket = string.Empty;
        public string name = string.Empty;
        public string steamID = string.Empty;
        public SteamRequest()
        { }
    }
}
