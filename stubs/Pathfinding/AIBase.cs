// Stand-in for the A* Pathfinding Project (the part AILerp and AIPath share, as A* later had in AIBase; global namespace as in A* 3.x):
// asks the Seeker for a path to target every repathRate seconds and keeps the path it returns.
using System.Collections;
using UnityEngine;
using Pathfinding;

public abstract class AIBase : MonoBehaviour
{
	public float repathRate = 0.5f;
	public Transform target;
	public bool canSearch = true;
	public bool canMove = true;
	public float speed = 3f;

	protected Seeker seeker;
	protected Transform tr;
	protected Path path;
	protected int currentWaypointIndex;
	protected bool targetReached;
	protected bool canSearchAgain = true;
	protected float lastRepath = -9999f;

	bool startHasRun;
	Coroutine repeatSearch;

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

	public virtual void OnPathComplete(Path p)
	{
		canSearchAgain = true;
		if (p.error)
			return;
		path = p;
		currentWaypointIndex = 1;
		targetReached = false;
	}

	public virtual Vector3 GetFeetPosition()
	{
		return tr.position;
	}
}
