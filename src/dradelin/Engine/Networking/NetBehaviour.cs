/*
 * NetworkBehaviour subclass that re-exposes the base authority, client, local-player and server
 * flags through its own properties. It adds an isDebug flag read from the DebugManager singleton's
 * state. Its serialization overrides write and read nothing.
 */
using UnityEngine;
using UnityEngine.Networking;
using dradelin.Core;

namespace dradelin.Engine.Networking
{
    // Network behaviour
    public class NetBehaviour : NetworkBehaviour
    {
        public bool hasAuthority
        {
            get { return base.hasAuthority; }
        }

        public bool isClient
        {
            get { return base.isClient; }
        }

        public bool isLocalPlayer
        {
            get { return base.isLocalPlayer; }
        }

        public bool isServer
        {
            get { return base.isServer; }
        }

        public bool isDebug
        {
            // True only while the DebugManager singleton's state is eDebug.
            get { return Singleton<DebugManager>.instance.state == DebugManager.EDebugState.eDebug; }
        }

        protected virtual void Start()
        { }

        private void UNetVersion()
        { }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            // Returning false reports that nothing was written, so this behaviour contributes no
            // synced state.
            return false;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
        }
    }
}
