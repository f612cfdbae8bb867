/*
 * On each received broadcast, stores the sender's address as NetManager's network address and sets
 * its foundHost flag; the payload is ignored.
 */
using UnityEngine;
using System.Net.Sockets;
using UnityEngine.Networking;

namespace dradelin.Game.Networking {
    [AddComponentMenu("xlDev/Networking/NetDiscovery")]
    public class NetDiscovery : NetworkDiscovery {
        public override void OnReceivedBroadcast(string fromAddress, string data) {
            NetManager.instance.networkAddress = fromAddress;
            NetManager.instance.foundHost = true;
        }
    }
}
