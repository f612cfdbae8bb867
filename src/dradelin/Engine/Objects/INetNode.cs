/*
 * Net node contract. A node belongs to a settable grid and holds link connections with count and
 * presence checks. It also carries a device type, a HUD icon and a grid position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace dradelin.Engine.Objects
{
	public interface INetNode
	{
		string name { get; set; }
		Transform transform { get; }
		ObjectHudIcon hudIcon { get; }
        NetDeviceType Device { get; }
		INetGrid Grid { get; set; }
		IEnumerable<INetLink> Connections { get; }

		bool HasConnection();
		int GetConnectionCount();

		Vector3 GetNetGridPosition();
		void RegisterLink( INetLink link );
		void UnregisterLink( NetLink netLink );
	}
}
