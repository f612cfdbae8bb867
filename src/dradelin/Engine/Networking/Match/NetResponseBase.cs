/*
 * Abstract root for server replies; each subclass fills itself through Parse.
 */
using System;

namespace dradelin.Engine.Networking.Match
{
    [Serializable]
    public abstract class NetResponseBase
    {
        public abstract void Parse(System.Object obj);
    }
}
