// Stand-in for the A* Pathfinding Project (namespace Pathfinding): the funnel path modifier and the TargetMover example script.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public class FunnelModifier : MonoBehaviour, IPathModifier
	{
		public int Order
		{
			get { return 10; }
		}

		public void PreProcess(Path p)
		{
			// The funnel works on the finished path only.
		}

		// Pulls the path taut through its corridor. With no navmesh, nothing walls the corridor in,
		// so the taut path runs straight from the first point to the last.
		public void Apply(Path p)
		{
			List<Vector3> v = p.vectorPath;
			if (v.Count <= 2)
				return;
			Vector3 first = v[0], last = v[v.Count - 1];
			v.Clear();
			v.Add(first);
			v.Add(last);
		}
	}

	// Moves target to the point of the scene under the mouse when the left button is pressed.
	public class TargetMover : MonoBehaviour
	{
		public LayerMask mask;
		public Transform target;

		Camera cam;

		void Start()
		{
			cam = GetComponent<Camera>();
		}

		void Update()
		{
			if (cam == null || target == null || !Input.GetMouseButtonDown(0))
				return;
			RaycastHit hit;
			if (Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, mask))
				target.position = hit.point;
		}
	}
}
