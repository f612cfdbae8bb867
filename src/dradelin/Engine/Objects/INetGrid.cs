/*
 * Network grid contract. It keeps registries of pins, links and neighbouring pins, each with a
 * register and unregister pair, and exposes them as enumerables. It also provides a pivot point
 * and a step that creates the net links.
 */
using System.Collections;
using System.Collections.Generic;
using dradelin.Engine.Scene;
using dradelin.Engine.Utility;
using UnityEngine;

namespace dradelin.Engine.Objects
{
    public interface INetGrid
    {
        string name { get; set; }
		IEnumerable<NetPin> Nodes { get; }
		IEnumerable<INetLink> Links { get; }
        IEnumerable<NetPin> Neighbors { get; }
        void Register( NetPin pin );
        void Unregister( NetPin pin );
        void RegisterNeighbor( NetPin pin );
        void UnregisterNeighbor( NetPin pin );
        void Register( INetLink link );
        void Unregister( INetLink link );
		Vector3 GetPivot();
		void CreateNetLinks();
    }
}
