/*
 * Holds a fixed set of spawned NoiseVolume objects and lends them out. The instances are tracked
 * in two synced lists of handlers, one for free volumes and one for used ones. GetFreeNoiseVolume
 * moves the last free entry to the used list, and the volume's own OnDisable calls
 * ReleaseNoiseVolume to move it back; both steps act only where this object has authority. The
 * pool is filled by CmdSpawnNoiseVolumes, which OnStartLocalPlayer requests with client authority
 * and the game-start event requests without it. Awake must bind both lists before they sync.
 */
namespace dradelin.Engine.Actors.Sense {
using UnityEngine;
using UnityEngine.Networking;

using dradelin.Core;
using dradelin.Engine.Actors;

[AddComponentMenu("evlaVex/Actors/Sense/NoiseVolumePool")]
public class NoiseVolumePool : dradelin.Engine.Networking.NetBehaviour {
#region "Public Members"
	public GameObject	prefabNoiseVolume;		// Instance to duplicate.
	
	[Range(1, 64)]
	public int	poolSize = 16;		// Number of instances. Will be allocated once.
#endregion


#region "Private Members"
	/// <summary>
	/// Its null noiseVolume serves as the not-found marker in ReleaseNoiseVolume.
	/// </summary>
	private NoiseVolumeHandler	nullNoiseVolumeHandler = new NoiseVolumeHandler();
	
	/// <summary>
	/// SyncListStruct contents are sent to clients over the list ids bound in Awake.
	/// </summary>
	private NoiseVolumeSyncList	freeVolumes = new NoiseVolumeSyncList();
	private NoiseVolumeSyncList	usedVolumes = new NoiseVolumeSyncList();
#endregion


	/// <summary>
	/// Wraps the GameObject reference so it can be stored in a SyncListStruct.
	/// </summary>
	public struct NoiseVolumeHandler {
		public GameObject	noiseVolume;

		public NoiseVolumeHandler(GameObject goNoiseVolume) {
			this.noiseVolume = goNoiseVolume;
		}
	}

	/// <summary>
	/// Each item goes over the network only as its GameObject reference.
	/// </summary>
	public class	NoiseVolumeSyncList : SyncListStruct<NoiseVolumeHandler> {
		public override void SerializeItem(NetworkWriter writer, NoiseVolumeHandler item) {
			writer.Write(item.noiseVolume);
		}

		public override NoiseVolumeHandler DeserializeItem(NetworkReader reader) {
			NoiseVolumeHandler	handler = new NoiseVolumeHandler();
			handler.noiseVolume = reader.ReadGameObject();
			return handler;
		}
	}



	/// <summary>
	/// Takes from the end of the list, so with three free entries it takes index 2. An entry whose
	/// object is gone or has no NoiseVolume is still removed from the free list but is not added to
	/// the used list, and null is returned.
	/// </summary>
	public NoiseVolume GetFreeNoiseVolume() {
		if( ! hasAuthority)
			return null;

		if(freeVolumes.Count == 0)
			return null;

		int	lastIndex = freeVolumes.Count-1;
		NoiseVolumeHandler	handler = freeVolumes.GetItem(lastIndex);
		
		NoiseVolume	noiseVolume = (handler.noiseVolume == null) ? null : handler.noiseVolume.GetComponent<NoiseVolume>();
		if(noiseVolume != null)
			usedVolumes.Add(handler);
		
		freeVolumes.RemoveAt(lastIndex);
		
		return noiseVolume;
	}



	/// <summary>
	/// Searches the used list for the matching GameObject and removes the first match.
	/// </summary>
	public void ReleaseNoiseVolume(NoiseVolume releasedNoiseVolume) {
		if( ! hasAuthority)
			return;

		if(releasedNoiseVolume == null)
			return;

		NoiseVolumeHandler	handler = nullNoiseVolumeHandler;
		for(int i=0 ; i < usedVolumes.Count ; ++i) {
			if(usedVolumes[i].noiseVolume == releasedNoiseVolume.gameObject) {
				handler = usedVolumes[i];
				usedVolumes.RemoveAt(i);
				break;
			}
		}

		// No match leaves the marker in place; the volume is logged and still returned to the free
		// list under a new handler.
		if(handler.noiseVolume == nullNoiseVolumeHandler.noiseVolume) {
			Debug.LogError("NoiseVolume handler not found in usedlist!");
			handler = new NoiseVolumeHandler(releasedNoiseVolume.gameObject);
		}

		freeVolumes.Add(handler);
	}



	#region "Network"
	/// <summary>
	/// Runs on the server and creates poolSize instances. The pool is set through Networkpool
	/// before spawning so the reference is part of each volume's spawn state. Objects that lack a
	/// NoiseVolume are neither spawned nor listed.
	/// </summary>
	[Command]
	private void CmdSpawnNoiseVolumes(bool withClientAuthority) {
		if( ! prefabNoiseVolume)
			return;

		// This only logs; creation continues and appends more entries.
		if(freeVolumes.Count > 0)
			Debug.LogError("SyncList of NoiseVolume already populated!");

		// Create pool.
		for(int i=0 ; i < poolSize ; ++i) {
			GameObject	goNoiseVolume = (GameObject)Instantiate(prefabNoiseVolume);
			
			if(goNoiseVolume) {
				NoiseVolume	impNoiseVolume = goNoiseVolume.GetComponent<NoiseVolume>();

				if(impNoiseVolume != null) {
					impNoiseVolume.Networkpool = gameObject;

					if(withClientAuthority) {
						NetworkServer.SpawnWithClientAuthority(goNoiseVolume, this.connectionToClient);
					} else {
						NetworkServer.Spawn(goNoiseVolume);
					}

					freeVolumes.Add(new NoiseVolumeHandler(impNoiseVolume.gameObject));
				}
			}
		}
	}
	#endregion
	
	
	
#region "MonoBehaviour API"
    /// <summary>
    /// Binding the lists to this behaviour with their ids is what lets list change messages reach
    /// them.
    /// </summary>
    protected virtual void Awake() {
		dradelin.Game.GameEvents.GameStarted += HandleGameStart;

		freeVolumes.InitializeBehaviour(this, kListfreeVolumes);
		usedVolumes.InitializeBehaviour(this, kListusedVolumes);
	}
	
	/// <summary>
	/// Unsubscribing from the static event stops it from calling into a destroyed pool.
	/// </summary>
	protected virtual void OnDestroy() {
		dradelin.Game.GameEvents.GameStarted -= HandleGameStart;
	}

	/// <summary>
	/// A server copy with authority fills an empty pool without client authority.
	/// </summary>
	private void HandleGameStart() {
		if( ! hasAuthority)
			return;

		if(isServer && freeVolumes.Count != poolSize && freeVolumes.Count == 0)
			CallCmdSpawnNoiseVolumes(false);
	}

	/// <summary>
	/// The local player's pool asks the server for volumes owned by this client's connection.
	/// </summary>
	public override void OnStartLocalPlayer() {
		base.OnStartLocalPlayer();

		if(isLocalPlayer && hasAuthority)
			CallCmdSpawnNoiseVolumes(true);
	}
#endregion

	protected static void InvokeCmdCmdSpawnNoiseVolumes(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdSpawnNoiseVolumes called on client.");
			return;
		}
		((NoiseVolumePool)obj).CmdSpawnNoiseVolumes(reader.ReadBoolean());
	}

	public void CallCmdSpawnNoiseVolumes(bool withClientAuthority)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("Command function CmdSpawnNoiseVolumes called on server.");
			return;
		}
		if (isServer)
		{
			CmdSpawnNoiseVolumes(withClientAuthority);
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)MsgType.Command);
		networkWriter.WritePackedUInt32((uint)kCmdCmdSpawnNoiseVolumes);
		networkWriter.Write(GetComponent<NetworkIdentity>().netId);
		networkWriter.Write(withClientAuthority);
		SendCommandInternal(networkWriter, 0, "CmdSpawnNoiseVolumes");
	}

	/// <summary>
	/// Routes an incoming list message to freeVolumes on clients.
	/// </summary>
	protected static void InvokeSyncListfreeVolumes(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("SyncList freeVolumes called on server.");
			return;
		}
		((NoiseVolumePool)obj).freeVolumes.HandleMsg(reader);
	}

	/// <summary>
	/// Routes an incoming list message to usedVolumes on clients.
	/// </summary>
	protected static void InvokeSyncListusedVolumes(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("SyncList usedVolumes called on server.");
			return;
		}
		((NoiseVolumePool)obj).usedVolumes.HandleMsg(reader);
	}

	static int kCmdCmdSpawnNoiseVolumes = 1202316010;
	static int kListfreeVolumes = "freeVolumes".GetStableHashCode();
	static int kListusedVolumes = "usedVolumes".GetStableHashCode();
	/// <summary>
	/// Registers the command handler and both list handlers under the ids above.
	/// </summary>
	static NoiseVolumePool()
	{
		NetworkBehaviour.RegisterCommandDelegate(typeof(NoiseVolumePool), kCmdCmdSpawnNoiseVolumes, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSpawnNoiseVolumes));
		NetworkBehaviour.RegisterSyncListDelegate(typeof(NoiseVolumePool), kListfreeVolumes, new NetworkBehaviour.CmdDelegate(InvokeSyncListfreeVolumes));
		NetworkBehaviour.RegisterSyncListDelegate(typeof(NoiseVolumePool), kListusedVolumes, new NetworkBehaviour.CmdDelegate(InvokeSyncListusedVolumes));
		NetworkCRC.RegisterBehaviour("NoiseVolumePool", 0);
	}
}
}
