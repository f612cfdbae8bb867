// Stand-in for the A* Pathfinding Project (AIPath, global namespace as in A* 3.x): the movement script that asks its Seeker for a path
// to target every repathRate seconds and steers along the returned waypoints.
using UnityEngine;
using Pathfinding.RVO;
using Pathfinding;

[RequireComponent(typeof(Seeker))]
public class AIPath : AIBase
{
	public float turningSpeed = 5f;
	// Within this distance of the end the agent slows down.
	public float slowdownDistance = 0.6f;
	// A waypoint this close counts as passed.
	public float pickNextWaypointDist = 2f;
	public float endReachedDistance = 0.2f;
	// How far ahead along the path, from the point of the path nearest the agent, targetPoint is put.
	public float forwardLook = 1f;

	protected CharacterController controller;
	protected RVOController rvoController;
	// Filled in by CalculateVelocity: the point forwardLook ahead on the path that is steered to, and the way to it.
	protected Vector3 targetPoint;
	protected Vector3 targetDirection;

	protected override void Awake()
	{
		base.Awake();
		controller = GetComponent<CharacterController>();
		rvoController = GetComponent<RVOController>();
	}

	public override Vector3 GetFeetPosition()
	{
		if (rvoController != null)
			return tr.position - Vector3.up * rvoController.height * 0.5f;
		if (controller != null)
			return tr.position - Vector3.up * controller.height * 0.5f;
		return tr.position;
	}

	public virtual void Update()
	{
		if (!canMove)
			return;
		Vector3 dir = CalculateVelocity(GetFeetPosition());
		RotateTowards(targetDirection);
		if (rvoController != null)
			rvoController.Move(dir);
		else if (controller != null)
			controller.SimpleMove(dir);
		else
			tr.position += dir * Time.deltaTime;
	}

	static float XZSqrDistance(Vector3 a, Vector3 b)
	{
		float dx = b.x - a.x, dz = b.z - a.z;
		return dx * dx + dz * dz;
	}

	// The velocity (units per second, in the XZ plane) toward the point forwardLook ahead on the path from currentPosition; zero once
	// the end is reached.
	protected Vector3 CalculateVelocity(Vector3 currentPosition)
	{
		if (path == null || path.vectorPath == null || path.vectorPath.Count == 0)
			return Vector3.zero;
		var vPath = path.vectorPath;
		int last = vPath.Count - 1;
		if (currentWaypointIndex > last)
			currentWaypointIndex = last;
		while (currentWaypointIndex < last && XZSqrDistance(vPath[currentWaypointIndex], currentPosition) < pickNextWaypointDist * pickNextWaypointDist)
			currentWaypointIndex++;

		targetPoint = currentWaypointIndex > 0 ? CalculateTargetPoint(currentPosition, vPath[currentWaypointIndex - 1], vPath[currentWaypointIndex]) : vPath[0];
		Vector3 dir = targetPoint - currentPosition;
		dir.y = 0f;
		targetDirection = dir;

		float toEnd = Mathf.Sqrt(XZSqrDistance(vPath[last], currentPosition));
		if (currentWaypointIndex == last && toEnd <= endReachedDistance)
		{
			if (!targetReached)
			{
				targetReached = true;
				OnTargetReached();
			}
			return Vector3.zero;
		}

		float slow = (currentWaypointIndex == last && slowdownDistance > 0f) ? Mathf.Clamp01(toEnd / slowdownDistance) : 1f;
		return dir.normalized * speed * slow;
	}

	// The point of the segment a-b forwardLook ahead of the point of it nearest p, less the distance from p to that nearest point.
	protected Vector3 CalculateTargetPoint(Vector3 p, Vector3 a, Vector3 b)
	{
		a.y = p.y;
		b.y = p.y;
		float magn = (a - b).magnitude;
		if (magn == 0f)
			return a;
		float closest = Mathf.Clamp01(Vector3.Dot(p - a, b - a) / (magn * magn));
		Vector3 point = (b - a) * closest + a;
		float lookAhead = Mathf.Clamp(forwardLook - (point - p).magnitude, 0f, forwardLook);
		return (b - a) * Mathf.Clamp01(closest + lookAhead / magn) + a;
	}

	// Turns toward dir around the vertical axis, at turningSpeed.
	protected virtual void RotateTowards(Vector3 dir)
	{
		dir.y = 0f;
		if (dir == Vector3.zero)
			return;
		Quaternion rot = Quaternion.Slerp(tr.rotation, Quaternion.LookRotation(dir), turningSpeed * Time.deltaTime);
		Vector3 euler = rot.eulerAngles;
		euler.x = 0f;
		euler.z = 0f;
		tr.rotation = Quaternion.Euler(euler);
	}
}
