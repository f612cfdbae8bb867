// Stand-in for the A* Pathfinding Project (AILerp, global namespace as in A* 3.x): the movement script that asks its Seeker for a path
// to target every repathRate seconds and moves along it at speed by interpolating between the waypoints.
using System.Collections;
using UnityEngine;
using Pathfinding;

[RequireComponent(typeof(Seeker))]
public class AILerp : MonoBehaviour
{
	public float repathRate = 0.5f;
	public Transform target;
	public bool canSearch = true;
	public bool canMove = true;
	public float speed = 3f;
	public bool enableRotation = true;
	public bool rotationIn2D = false;
	public float rotationSpeed = 10f;

	protected Seeker seeker;
	protected Transform tr;
	protected Path path;
	// The segment being walked runs from waypoint currentWaypointIndex - 1 to currentWaypointIndex.
	protected int currentWaypointIndex;
	protected float distanceAlongSegment;
	protected bool targetReached;
	protected bool canSearchAgain = true;
	protected float lastRepath = -9999f;

	bool startHasRun;
	bool hasPosition;
	Vector3 lastPosition;
	Coroutine repeatSearch;

	public bool TargetReached
	{
		get { return targetReached; }
	}

	protected virtual void Awake()
	{
		tr = transform;
		seeker = GetComponent<Seeker>();
	}

	protected virtual void Start()
	{
		startHasRun = true;
		OnEnable();
	}

	protected virtual void OnEnable()
	{
		lastRepath = -9999f;
		canSearchAgain = true;
		if (startHasRun)
		{
			seeker.pathCallback += OnPathComplete;
			repeatSearch = StartCoroutine(RepeatTrySearchPath());
		}
	}

	public void OnDisable()
	{
		if (repeatSearch != null)
		{
			StopCoroutine(repeatSearch);
			repeatSearch = null;
		}
		if (seeker != null)
		{
			if (!seeker.IsDone())
				seeker.GetCurrentPath().Error();
			seeker.pathCallback -= OnPathComplete;
		}
		path = null;
		hasPosition = false;
	}

	IEnumerator RepeatTrySearchPath()
	{
		while (true)
			yield return new WaitForSeconds(TrySearchPath());
	}

	// Searches when repathRate has passed since the last search and no search is running; returns the wait until the next try.
	public float TrySearchPath()
	{
		float since = Time.time - lastRepath;
		if (since >= repathRate && canSearchAgain && canSearch && target != null)
		{
			SearchPath();
			return repathRate;
		}
		return Mathf.Max(0f, repathRate - since);
	}

	public virtual void SearchPath()
	{
		ForceSearchPath();
	}

	public virtual void ForceSearchPath()
	{
		if (target == null)
			throw new System.InvalidOperationException("Target is null");
		lastRepath = Time.time;
		canSearchAgain = false;
		seeker.StartPath(GetFeetPosition(), target.position);
	}

	// Called once when the end of the path is reached.
	public virtual void OnTargetReached()
	{
	}

	// A path that arrives while the agent is under way is joined from where the agent is, so it does not jump.
	public virtual void OnPathComplete(Path p)
	{
		canSearchAgain = true;
		if (p.error)
			return;
		if (p.vectorPath.Count == 1)
			p.vectorPath.Add(p.vectorPath[0]);
		if (hasPosition && path != null && !targetReached && p.vectorPath.Count > 0 && p.vectorPath[0] != lastPosition)
			p.vectorPath.Insert(0, lastPosition);
		path = p;
		currentWaypointIndex = 1;
		distanceAlongSegment = 0f;
		targetReached = false;
	}

	public virtual Vector3 GetFeetPosition()
	{
		return tr.position;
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
