/*
 * A networked noise volume that stays inert until a spawn request arrives, and then exists for a
 * set number of seconds. While it is enabled it switches on its child colliders at once and its
 * renderers a frame later, plays a "SoundWave" animation timed to the duration, and can widen
 * itself over time. SpawnNoiseVolume sends a command to the server, and the server relays it to
 * every client as an RPC. Each client places the volume at the source object and enables it. When
 * the duration runs out the component disables itself, and OnDisable hands it back to the
 * NoiseVolumePool cached from the synced pool reference.
 */
namespace dradelin.Engine.Actors.Sense {
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

using dradelin.Core;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Objects;
using dradelin.Game.Actors.PC;

[AddComponentMenu("evlaVex/Actors/Sense/NoiseVolume")]
public class NoiseVolume : dradelin.Engine.Networking.NetBehaviour, IPCImprint {
#region "Members"
	/// <summary>
	/// When true, LateUpdate calls Expand each frame, so the XZ scale grows with elapsed time
	/// instead of staying at maxSize.
	/// </summary>
	public bool useScriptExpand = false;
#endregion



#region "Public Properties"
	public PCController	Owner { get; set; }

	public Vector3		startPosition	{ get { return Vector3.zero; } }
	public GameObject	startGameObject	{ get { return null; } }
#endregion



#region "Public Members"
	/// <summary>
	/// The hook routes incoming values through OnChangePool, which both stores the GameObject and
	/// caches its NoiseVolumePool in m_pool so OnDisable can release this volume.
	/// </summary>
	[HideInInspector]
	[SyncVar(hook="OnChangePool")]
	public GameObject	pool;

	public Vector3	maxSize = Vector3.one;
	/// <summary>
	/// Seconds the volume stays enabled; OnEnable also sets the animator speed to 1/duration, so a
	/// duration of 0.5 plays the clip at speed 2.
	/// </summary>
	public float	duration = 1f;

	public bool		showRenderer = true;
	protected Animator	m_anim = null;
#endregion



#region "Private Members"
	private Renderer[]		rdrs = new Renderer[0];
	private Collider[]		cols = new Collider[0];
	/// <summary>
	/// Seconds since the last OnEnable; LateUpdate compares it with duration and Expand reads it.
	/// </summary>
	private float 			timer = 0;

	private NoiseVolumePool	m_pool = null;
#endregion



#region "MonoBehaviour API"
	/// <summary>
	/// Starts disabled so nothing runs until RpcSpawnNoiseVolume enables it;
	/// GetComponentsInChildren also returns components on this object itself.
	/// </summary>
	protected void Awake() {
		enabled = false;

		m_anim = GetComponent<Animator>();

		cols = GetComponentsInChildren<Collider>();
		rdrs = GetComponentsInChildren<Renderer>();

		DisableColliders();
		DisableRenderers();
	}

	/// <summary>
	/// Colliders come on right away, while renderers wait one frame because of the coroutine's
	/// first yield. Play from normalized time 0 restarts the clip even if it is already in that
	/// state. The full maxSize scale set here is overwritten by Expand when useScriptExpand is set.
	/// </summary>
	protected void OnEnable() {
		timer = 0f;

		EnableColliders();
		if(showRenderer)
			StartCoroutine(EnableRenderers());

		if(m_anim) {
			m_anim.speed = 1f/duration;
			m_anim.Play("SoundWave",0,0);
			m_anim.SetTrigger("SoundWave");
		}

		this.transform.localScale = this.maxSize;
	}

	/// <summary>
	/// Resetting the trigger keeps a pending "SoundWave" trigger from carrying over into the next
	/// activation; release happens only if the pool hook has resolved m_pool.
	/// </summary>
	protected void OnDisable() {
		if(m_anim != null)
			m_anim.ResetTrigger("SoundWave");

		DisableColliders();
		DisableRenderers();

		if(m_pool)
			m_pool.ReleaseNoiseVolume(this);
	}

	/// <summary>
	/// The first frame on which the accumulated time exceeds duration disables the component, which
	/// in turn triggers the pool release in OnDisable.
	/// </summary>
	public void LateUpdate() {
		if(useScriptExpand)
			Expand();

		timer += Time.deltaTime;
		if(timer > duration)
			enabled = false;
	}
#endregion



	#region "Network"
	/// <summary>
	/// The field is assigned here because the hook path, including OnDeserialize, relies on this
	/// method to update pool.
	/// </summary>
	protected void OnChangePool(GameObject goPool) {
		if(goPool != pool)
			pool = goPool;

		if(pool)
			m_pool = pool.GetComponent<NoiseVolumePool>();
	}

	/// <summary>
	/// Holds the pool's network id from the initial state until PreStartClient resolves it to a
	/// local object.
	/// </summary>
	private NetworkInstanceId ___poolNetId;

	/// <summary>
	/// On a host, the setter runs the hook directly and uses syncVarHookGuard to stop re-entry;
	/// SetSyncVarGameObject then stores the value and marks dirty bit 1.
	/// </summary>
	public GameObject Networkpool
	{
		get { return pool; }
		[param: System.Runtime.InteropServices.In]
		set
		{
			if (NetworkServer.localClientActive && !syncVarHookGuard)
			{
				syncVarHookGuard = true;
				OnChangePool(value);
				syncVarHookGuard = false;
			}
			SetSyncVarGameObject(value, ref pool, 1u, ref ___poolNetId);
		}
	}

	/// <summary>
	/// Initial state (forceAll) writes pool with no mask. Otherwise the dirty mask is always
	/// written, followed by pool only when bit 1 is set, so OnDeserialize can always read a mask
	/// first.
	/// </summary>
	public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
		bool wroteBase = base.OnSerialize(writer, forceAll);
		if(forceAll) {
			writer.Write(pool);
			return true;
		}
		bool wroteSyncVar = false;
		if((base.syncVarDirtyBits & 1u) != 0u) {
			if(!wroteSyncVar) {
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				wroteSyncVar = true;
			}
			writer.Write(pool);
		}
		if(!wroteSyncVar)
			writer.WritePackedUInt32(base.syncVarDirtyBits);
		return wroteSyncVar || wroteBase;
	}

	/// <summary>
	/// Mirrors OnSerialize: the initial state yields only a net id to resolve later, and a delta
	/// yields a mask whose bit 1 means a pool object follows.
	/// </summary>
	public override void OnDeserialize(NetworkReader reader, bool initialState) {
		base.OnDeserialize(reader, initialState);
		if(initialState) {
			___poolNetId = reader.ReadNetworkId();
			return;
		}
		int num = (int)reader.ReadPackedUInt32();
		if((num & 1) != 0)
			OnChangePool(reader.ReadGameObject());
	}

	/// <summary>
	/// An empty id means no pool was assigned when the object was serialized, so there is nothing
	/// to look up.
	/// </summary>
	public override void PreStartClient() {
		if(!___poolNetId.IsEmpty())
			Networkpool = ClientScene.FindLocalObject(___poolNetId);
	}
	#endregion



#region "Public Methods"
	protected void EnableColliders() {
		foreach(Collider col in cols)
			col.enabled = true;
	}

	protected void DisableColliders() {
		foreach(Collider col in cols)
			col.enabled = false;
	}

	/// <summary>
	/// The single yield delays enabling the renderers by one frame relative to the colliders.
	/// </summary>
	protected IEnumerator EnableRenderers() {
		yield return null;
		foreach(Renderer rdr in rdrs)
			rdr.enabled = true;
	}

	protected void DisableRenderers() {
		foreach(Renderer rdr in rdrs)
			rdr.enabled = false;
	}

	/// <summary>
	/// Example: with maxSize.x 4, duration 2 and timer 0.5, progress is 25, so X and Z scale are
	/// both 1, while Y stays at maxSize.y.
	/// </summary>
	private void Expand() {
		float	progress = (100f*this.timer) / this.duration;
		float	scale = 1f*(this.maxSize.x * progress/100f);
		this.transform.localScale = new Vector3(scale, this.maxSize.y, scale);
	}
#endregion



#region "Networking"
	/// <summary>
	/// A missing source or one without a NetworkIdentity sends Invalid, and RpcSpawnNoiseVolume
	/// then returns without enabling anything.
	/// </summary>
	public void SpawnNoiseVolume(Transform tr, Vector3 mSize) {
		NetworkInstanceId	netId = NetworkInstanceId.Invalid;
		if(tr && tr.GetComponent<NetworkIdentity>())
			netId = tr.GetComponent<NetworkIdentity>().netId;

		if(isClient)
			CallCmdSpawnNoiseVolume(netId, mSize);
	}


	/// <summary>
	/// Runs on the server and only relays the arguments to all clients.
	/// </summary>
	[Command]
	private void CmdSpawnNoiseVolume(NetworkInstanceId netId, Vector3 mSize) {
		CallRpcSpawnNoiseVolume(netId, mSize);
	}

	/// <summary>
	/// The position defaults to the current XZ at height 0. A PCAction source with a head uses the
	/// head position, and a NetNode source uses its first trigger SphereCollider's world center, or
	/// else the node position. maxSize is set before enabling because OnEnable applies it.
	/// </summary>
	[ClientRpc]
	private void RpcSpawnNoiseVolume(NetworkInstanceId netId, Vector3 mSize) {
		GameObject	go = (netId != NetworkInstanceId.Invalid) ? ClientScene.FindLocalObject(netId) : null;
		if(go == null)
			return;

		this.showRenderer = true;

		Vector3	pos = new Vector3(this.transform.position.x, 0f, this.transform.position.z);
		if(go.GetComponent<PCAction>()) {
			PCAction	action = go.GetComponent<PCAction>();
			if(action && action.charHead != null)
				pos = (Vector3)new Vector2XZ(action.charHead.transform.position);
		}
		else if(go.GetComponent<NetNode>()) {
			NetNode	node = go.GetComponent<NetNode>();
			pos = (Vector3)new Vector2XZ(node.transform.position);

			SphereCollider[]	sphCols = node.GetComponents<SphereCollider>();
			foreach(SphereCollider sphCol in sphCols) {
				if(sphCol && sphCol.isTrigger) {
					pos = (Vector3)new Vector2XZ(node.transform.localToWorldMatrix.MultiplyPoint(sphCol.center));
					break;
				}
			}
		}

		this.maxSize = mSize;
		this.transform.position = pos;
		enabled = true;
	}
#endregion



#region "IPCImprint"
	/// <summary>
	/// Explicit implementations forward the interface's transform and gameObject to the component's
	/// own.
	/// </summary>
	Transform	IPCImprint.transform	{ get { return base.transform; } }
	GameObject	IPCImprint.gameObject	{ get { return base.gameObject; } }
#endregion

	/// <summary>
	/// Server-side entry point; it reads the arguments in the same order CallCmdSpawnNoiseVolume
	/// writes them.
	/// </summary>
	protected static void InvokeCmdCmdSpawnNoiseVolume(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdSpawnNoiseVolume called on client.");
			return;
		}
		((NoiseVolume)obj).CmdSpawnNoiseVolume(reader.ReadNetworkId(), reader.ReadVector3());
	}

	/// <summary>
	/// On a host the command runs in place. A remote client writes a header, the command id, this
	/// object's netId, and then the arguments, and the order must match the Invoke reader.
	/// </summary>
	public void CallCmdSpawnNoiseVolume(NetworkInstanceId netId, Vector3 mSize)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("Command function CmdSpawnNoiseVolume called on server.");
			return;
		}
		if (isServer)
		{
			CmdSpawnNoiseVolume(netId, mSize);
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)MsgType.Command);
		networkWriter.WritePackedUInt32((uint)kCmdCmdSpawnNoiseVolume);
		networkWriter.Write(GetComponent<NetworkIdentity>().netId);
		networkWriter.Write(netId);
		networkWriter.Write(mSize);
		SendCommandInternal(networkWriter, 0, "CmdSpawnNoiseVolume");
	}

	/// <summary>
	/// Client-side entry point for the RPC; the read order matches CallRpcSpawnNoiseVolume.
	/// </summary>
	protected static void InvokeRpcRpcSpawnNoiseVolume(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcSpawnNoiseVolume called on server.");
			return;
		}
		((NoiseVolume)obj).RpcSpawnNoiseVolume(reader.ReadNetworkId(), reader.ReadVector3());
	}

	/// <summary>
	/// Builds the RPC message in the same layout as the command, tagged with the RPC id, and sends
	/// it to clients.
	/// </summary>
	public void CallRpcSpawnNoiseVolume(NetworkInstanceId netId, Vector3 mSize)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcSpawnNoiseVolume called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)MsgType.Rpc);
		networkWriter.WritePackedUInt32((uint)kRpcRpcSpawnNoiseVolume);
		networkWriter.Write(GetComponent<NetworkIdentity>().netId);
		networkWriter.Write(netId);
		networkWriter.Write(mSize);
		SendRPCInternal(networkWriter, 0, "RpcSpawnNoiseVolume");
	}

	/// <summary>
	/// These ids are written into outgoing messages and used by the static constructor to register
	/// handlers, so both ends must hold the same values.
	/// </summary>
	static int kCmdCmdSpawnNoiseVolume = 1765594221;
	static int kRpcRpcSpawnNoiseVolume = 1394904131;
	static NoiseVolume()
	{
		NetworkBehaviour.RegisterCommandDelegate(typeof(NoiseVolume), kCmdCmdSpawnNoiseVolume, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSpawnNoiseVolume));
		NetworkBehaviour.RegisterRpcDelegate(typeof(NoiseVolume), kRpcRpcSpawnNoiseVolume, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcSpawnNoiseVolume));
		NetworkCRC.RegisterBehaviour("NoiseVolume", 0);
	}
}
}
