// Stand-in for the A* Pathfinding Project (Seeker, global namespace as in A* 3.x): takes path requests and returns them a frame
// later through its callbacks, after the enabled path modifiers on its object have run.
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public class Seeker : MonoBehaviour
{
	// For movement scripts: called with every path this seeker returns.
	public OnPathDelegate pathCallback;

	Path path;
	OnPathDelegate tmpPathCallback;

	public Path GetCurrentPath()
	{
		return path;
	}

	public bool IsDone()
	{
		return path == null || path.GetState() >= PathState.Returned;
	}

	// A new request drops the one still being computed; callback is called for this path only, before pathCallback.
	public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback = null, int graphMask = -1)
	{
		if (path != null && !IsDone())
			path.Error();
		ABPath p = new ABPath(start, end);
		p.SetState(PathState.PathQueue);
		path = p;
		tmpPathCallback = callback;
		return p;
	}

	void Update()
	{
		if (path == null || IsDone())
			return;
		Path p = path;
		p.SetState(PathState.Processing);
		p.Calculate();
		if (!p.error)
			RunModifiers(p);
		p.SetState(PathState.Returned);
		OnPathDelegate once = tmpPathCallback;
		tmpPathCallback = null;
		if (once != null)
			once(p);
		if (pathCallback != null)
			pathCallback(p);
	}

	void RunModifiers(Path p)
	{
		List<IPathModifier> modifiers = new List<IPathModifier>();
		foreach (MonoBehaviour b in GetComponents<MonoBehaviour>())
			if (b is IPathModifier && b.enabled)
				modifiers.Add((IPathModifier)b);
		modifiers.Sort((a, b) => a.Order.CompareTo(b.Order));
		foreach (IPathModifier m in modifiers)
			m.PreProcess(p);
		foreach (IPathModifier m in modifiers)
			m.Apply(p);
	}
}
