namespace dradelin.Engine.Actors.Sense {
using UnityEngine;

using dradelin.Engine.Actors.PC;
using dradelin.Engine.Objects;
using dradelin.Game;
using dradelin.Game.Actors.PC;

/// <summary>
/// The trace a hack leaves on the net: a pooled trigger volume that runs along a net link from the
/// hacked node to the next one at speed units a second. Scanners that see it learn where the
/// trace started. A propagating volume starts new ones at the far node (except back along its own
/// link), which do not propagate further. At the end it goes back to its pool.
/// </summary>
[AddComponentMenu("evlaVex/Actors/Sense/ImprintVolume")]
public class ImprintVolume : dradelin.Engine.Networking.NetBehaviour, IPCImprint {
#region "Public Members"
	[HideInInspector]
	public GameObject	pool;

	public float	speed = 5f;
#endregion



#region "Public Properties"
	public PCController	Owner { get; set; }

	public Vector3		startPosition	{ get { return m_startPosition; } }
	public GameObject	startGameObject	{ get { return m_startGameObject; } }
#endregion



#region "Private Members"
	private Vector3		m_startPosition = Vector3.zero;
	private GameObject	m_startGameObject = null;
	private NetNode		m_fromNode = null;
	private NetNode		m_toNode = null;
	private Vector3[]	m_path = new Vector3[0];
	private float		m_length = 0f;
	private float		m_travelled = 0f;
	private bool		m_propagate = false;

	private Renderer[]	rdrs = new Renderer[0];
	private Collider[]	cols = new Collider[0];
#endregion



#region "MonoBehaviour API"
	/// <summary>
	/// The volume stays dormant until SpawnImprintVolume enables it.
	/// </summary>
	protected void Awake() {
		enabled = false;

		cols = GetComponentsInChildren<Collider>();
		rdrs = GetComponentsInChildren<Renderer>();
		SetVisible(false);
	}

	protected void OnEnable() {
		m_travelled = 0f;
		SetVisible(true);
	}

	protected void OnDisable() {
		SetVisible(false);

		if(pool && pool.GetComponent<ImprintVolumePool>())
			pool.GetComponent<ImprintVolumePool>().ReleaseImprintVolume(this);
	}

	protected void Update() {
		m_travelled += speed * Time.deltaTime;
		transform.position = PointAlongPath(m_travelled);

		if(m_travelled < m_length)
			return;

		enabled = false;
		if(m_propagate && m_toNode)
			ImprintVolumeSpawer.SpawnImprintVolume(m_toNode, m_fromNode, false);
	}
#endregion



#region "Public Methods"
	/// <summary>
	/// The link's two ends: the volume leaves from and arrives at to.
	/// </summary>
	public void SetNodes(NetNode from, NetNode to) {
		m_fromNode = from;
		m_toNode = to;
	}

	/// <summary>
	/// Starts the run from start (seen at pos) along path, over length units; without a usable
	/// length the length of the path itself is run.
	/// </summary>
	public void SpawnImprintVolume(GameObject start, Vector3 pos, Vector3[] path, float length, bool propagate) {
		m_startGameObject = start;
		m_startPosition = pos;
		m_path = (path != null && path.Length > 0) ? path : new Vector3[] { pos };
		m_length = length > 0f ? length : PathLength();
		m_propagate = propagate;

		transform.position = m_path[0];
		if(enabled)
			m_travelled = 0f;
		enabled = true;
	}
#endregion



#region "Private Methods"
	private float PathLength() {
		float total = 0f;
		for(int i = 1 ; i < m_path.Length ; ++i)
			total += Vector3.Distance(m_path[i-1], m_path[i]);
		return total;
	}

	private Vector3 PointAlongPath(float distance) {
		for(int i = 1 ; i < m_path.Length ; ++i) {
			float segment = Vector3.Distance(m_path[i-1], m_path[i]);
			if(distance <= segment && segment > 0f)
				return Vector3.Lerp(m_path[i-1], m_path[i], distance / segment);
			distance -= segment;
		}
		return m_path[m_path.Length-1];
	}

	private void SetVisible(bool visible) {
		foreach(Collider col in cols)
			col.enabled = visible;
		foreach(Renderer rdr in rdrs)
			rdr.enabled = visible;
	}
#endregion



#region "IPCImprint"
	Transform	IPCImprint.transform	{ get { return base.transform; } }
	GameObject	IPCImprint.gameObject	{ get { return base.gameObject; } }
#endregion
}
}
