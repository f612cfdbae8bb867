// Stand-in for the A* Pathfinding Project (AILerp, global namespace as in A* 3.x): the movement script that asks its Seeker for a path
// to target every repathRate seconds and moves along it at speed by interpolating between the waypoints.
using UnityEngine;
using Pathfinding;

[RequireComponent(typeof(Seeker))]
public class AILerp : AIBase
{
	public bool enableRotation = true;
	public bool rotationIn2D = false;
	public float rotationSpeed = 10f;

	// The segment being walked runs from waypoint currentWaypointIndex - 1 to currentWaypointIndex.
	protected float distanceAlongSegment;

	bool hasPosition;
	Vector3 lastPosition;

	public new void OnDisable()
	{
		base.OnDisable();
		hasPosition = false;
	}

	// A path that arrives while the agent is under way is joined from where the agent is, so it does not jump.
	public override void OnPathComplete(Path p)
	{
		if (!p.error)
		{
			if (p.vectorPath.Count == 1)
				p.vectorPath.Add(p.vectorPath[0]);
			if (hasPosition && path != null && !targetReached && p.vectorPath.Count > 0 && p.vectorPath[0] != lastPosition)
				p.vectorPath.Insert(0, lastPosition);
			distanceAlongSegment = 0f;
		}
		base.OnPathComplete(p);
	}

	protected virtual void Update()
	{
		if (!canMove)
			return;
		Vector3 direction;
		Vector3 nextPosition = CalculateNextPosition(out direction);
		if (enableRotation && direction != Vector3.zero)
			tr.rotation = Quaternion.Slerp(tr.rotation, Quaternion.LookRotation(direction), Time.deltaTime * rotationSpeed);
		tr.position = nextPosition;
	}

	// Advances speed * deltaTime along the path; direction is the way along the current segment, zero when not moving.
	protected virtual Vector3 CalculateNextPosition(out Vector3 direction)
	{
		if (path == null || path.vectorPath.Count < 2)
		{
			direction = Vector3.zero;
			return hasPosition ? lastPosition : GetFeetPosition();
		}

		var vPath = path.vectorPath;
		int last = vPath.Count - 1;
		if (currentWaypointIndex < 1)
			currentWaypointIndex = 1;
		if (currentWaypointIndex > last)
			currentWaypointIndex = last;

		if (!targetReached)
			distanceAlongSegment += Time.deltaTime * speed;
		float segment = Vector3.Distance(vPath[currentWaypointIndex - 1], vPath[currentWaypointIndex]);
		while (distanceAlongSegment > segment && currentWaypointIndex < last)
		{
			distanceAlongSegment -= segment;
			currentWaypointIndex++;
			segment = Vector3.Distance(vPath[currentWaypointIndex - 1], vPath[currentWaypointIndex]);
		}

		Vector3 a = vPath[currentWaypointIndex - 1], b = vPath[currentWaypointIndex];
		direction = segment > 0f ? (b - a) / segment : Vector3.zero;
		if (distanceAlongSegment >= segment && currentWaypointIndex == last)
		{
			distanceAlongSegment = segment;
			direction = Vector3.zero;
			if (!targetReached)
			{
				targetReached = true;
				OnTargetReached();
			}
		}

		lastPosition = segment > 0f ? Vector3.Lerp(a, b, distanceAlongSegment / segment) : b;
		hasPosition = true;
		return lastPosition;
	}
}
