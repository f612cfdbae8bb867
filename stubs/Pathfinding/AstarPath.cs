// Stand-in for the A* Pathfinding Project (AstarPath, global namespace as in A* 3.x): the scene object that holds the graphs.
// No navigation mesh is rebuilt, so there are no graphs to scan.
using UnityEngine;
using Pathfinding;

public class AstarPath : MonoBehaviour
{
	public static AstarPath active;

	public PathLog logPathResults = PathLog.Normal;

	protected virtual void Awake()
	{
		active = this;
	}

	protected virtual void OnDestroy()
	{
		if (active == this)
			active = null;
	}

	// No graph is built from the scene: paths are straight lines, so a scan has nothing to compute.
	public void Scan()
	{
		if (logPathResults != PathLog.None && logPathResults != PathLog.OnlyErrors)
			Debug.Log("Scanning - no graphs (paths are straight lines)");
	}
}
