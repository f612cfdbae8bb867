/*
 * Link contract over net pins: a validity check, a hull flag, a midpoint, and a point sampled at a
 * ratio along the link.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace dradelin.Engine.Objects
{
	public interface INetLink
	{
		string name { get; set; }
		IEnumerable<NetPin> Nodes { get; }
        bool IsHull { get; }

		bool IsValid();
		Vector3 MidPoint();
		Vector3 GetPointAlong( float ratio );
	}
}
