/*
 * Lends out ImprintVolume objects from a fixed set created when the game or the local player
 * starts. Its free and used lists are plain local lists, so each copy of the component keeps its
 * own. The server copy fills its list in CmdSpawnImprintVolumes. When the volumes are spawned with
 * client authority, RpcAddFreeImprintVolume adds each one to the client copies too.
 * GetFreeImprintVolume and ReleaseImprintVolume move GameObjects between the lists and act only
 * where this copy has authority.
 */
namespace dradelin.Game {
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;

using dradelin.Core;
using dradelin.Engine.Actors;
using dradelin.Engine.Actors.Sense;

[AddComponentMenu("evlaVex/Managers/ImprintVolumePool")]
public class ImprintVolumePool : dradelin.Engine.Networking.NetBehaviour {
#region "Public Members"
	public GameObject	prefabImprintVolume;		// Instance to duplicate.
	
	[Range(1, 64)]
	public int	poolSize = 16;		// Number of instances. Will be allocated once.
#endregion


#region "Private Members"
	/// <summary>
	/// Local to this copy; they are not synced, so only changes made here are visible here.
	/// </summary>
	private List<GameObject>	freeVolumes = new List<GameObject>();
	private List<GameObject>	usedVolumes = new List<GameObject>();
#endregion



	/// <summary>
	/// Takes the last free entry. The object moves to the used list even if it lacks an
	/// ImprintVolume, in which case null is returned.
	/// </summary>
	public ImprintVolume GetFreeImprintVolume() {
		if( ! hasAuthority)
			return null;

		if(freeVolumes.Count == 0)
			return null;

		int	lastIndex = freeVolumes.Count-1;
		GameObject	goImprintVolume = freeVolumes[lastIndex];

		freeVolumes.Remove(goImprintVolume);
		usedVolumes.Add(goImprintVolume);
			
		return goImprintVolume.GetComponent<ImprintVolume>() ? goImprintVolume.GetComponent<ImprintVolume>() : null;
	}



	/// <summary>
	/// The Remove call does nothing if the object is not in the used list, and the object is still
	/// added to the free list.
	/// </summary>
	public void ReleaseImprintVolume(ImprintVolume releasedImprintVolume) {
		if( ! hasAuthority)
			return;

		if( ! releasedImprintVolume)
			return;

		GameObject goImprintVolume = releasedImprintVolume.gameObject;
		usedVolumes.Remove(goImprintVolume);
		freeVolumes.Add(goImprintVolume);
	}



	#region "Network"
	/// <summary>
	/// freeVolumes is a plain List and is not synced, so the copy of this component that runs the
	/// command holds the pool, and owned pools pass each volume on to the client copies.
	/// </summary>
	[Command]
	private void CmdSpawnImprintVolumes(bool withClientAuthority) {
		if( ! prefabImprintVolume)
			return;

		if(freeVolumes.Count > 0)
			Debug.LogError("SyncList of ImprintVolume already populated!");

		// Create pool.
		for(int i=0 ; i < poolSize ; ++i) {
			GameObject	goImprintVolume = (GameObject)Instantiate(prefabImprintVolume);

			if(goImprintVolume) {
				ImprintVolume impImprintVolume = goImprintVolume.GetComponent<ImprintVolume>();
				// Unity names clones with a "(Clone)" suffix, so the third instance of a prefab
				// named Imprint becomes "Imprint(Clone)2".
				goImprintVolume.name += i.ToString();

				if(impImprintVolume != null) {
					impImprintVolume.pool = gameObject;

					if(withClientAuthority) {
						NetworkServer.SpawnWithClientAuthority(goImprintVolume, this.connectionToClient);
					} else {
						NetworkServer.Spawn(goImprintVolume);
					}

					freeVolumes.Add(goImprintVolume);

					// Only pools spawned for a client tell the clients about each volume, so their
					// local lists fill as well.
					if(withClientAuthority)
						CallRpcAddFreeImprintVolume(goImprintVolume);
				}
			}
		}
	}

	/// <summary>
	/// A host skips this because its server copy already added the volume during the command; other
	/// clients set the volume's pool and add it as free.
	/// </summary>
	[ClientRpc]
	private void RpcAddFreeImprintVolume(GameObject goImprintVolume) {
		if(isServer)
			return;

		if(goImprintVolume) {
			goImprintVolume.GetComponent<ImprintVolume>().pool = gameObject;
			freeVolumes.Add(goImprintVolume);
		}
	}
	#endregion



#region "MonoBehaviour API"
    /// <summary>
    /// Subscribes to the static game-start event; OnDestroy removes the handler so the event does
    /// not keep calling a destroyed pool.
    /// </summary>
    protected virtual void Awake() {
		GameEvents.GameStarted += HandleGameStart;
	}
	
	protected virtual void OnDestroy() {
		GameEvents.GameStarted -= HandleGameStart;
	}

	/// <summary>
	/// A server copy with authority fills an empty pool without client authority.
	/// </summary>
	private void HandleGameStart() {
		if( ! hasAuthority)
			return;

		if(isServer && freeVolumes.Count != poolSize && freeVolumes.Count == 0)
			CallCmdSpawnImprintVolumes(false);
	}

	/// <summary>
	/// The local player's pool asks for volumes owned by its own connection.
	/// </summary>
	public override void OnStartLocalPlayer() {
		base.OnStartLocalPlayer();

		if(isLocalPlayer && hasAuthority)
			CallCmdSpawnImprintVolumes(true);
	}
#endregion

	protected static void InvokeCmdCmdSpawnImprintVolumes(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdSpawnImprintVolumes called on client.");
			return;
		}
		((ImprintVolumePool)obj).CmdSpawnImprintVolumes(reader.ReadBoolean());
	}

	/// <summary>
	/// On a host the command runs in place; otherwise it is serialized with this object's netId and
	/// the flag, in the order the Invoke reader expects.
	/// </summary>
	public void CallCmdSpawnImprintVolumes(bool withClientAuthority)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("Command function CmdSpawnImprintVolumes called on server.");
			return;
		}
		if (isServer)
		{
			CmdSpawnImprintVolumes(withClientAuthority);
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)MsgType.Command);
		networkWriter.WritePackedUInt32((uint)kCmdCmdSpawnImprintVolumes);
		networkWriter.Write(GetComponent<NetworkIdentity>().netId);
		networkWriter.Write(withClientAuthority);
		SendCommandInternal(networkWriter, 0, "CmdSpawnImprintVolumes");
	}

	protected static void InvokeRpcRpcAddFreeImprintVolume(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcAddFreeImprintVolume called on server.");
			return;
		}
		((ImprintVolumePool)obj).RpcAddFreeImprintVolume(reader.ReadGameObject());
	}

	/// <summary>
	/// Runs only on the server and writes the volume reference after the RPC id and this object's
	/// netId.
	/// </summary>
	public void CallRpcAddFreeImprintVolume(GameObject goImprintVolume)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcAddFreeImprintVolume called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)MsgType.Rpc);
		networkWriter.WritePackedUInt32((uint)kRpcRpcAddFreeImprintVolume);
		networkWriter.Write(GetComponent<NetworkIdentity>().netId);
		networkWriter.Write(goImprintVolume);
		SendRPCInternal(networkWriter, 0, "RpcAddFreeImprintVolume");
	}

	static int kCmdCmdSpawnImprintVolumes = 581683404;
	static int kRpcRpcAddFreeImprintVolume = 1573044804;
	/// <summary>
	/// Registers the command and RPC handlers under the ids above so incoming messages reach this
	/// type.
	/// </summary>
	static ImprintVolumePool()
	{
		NetworkBehaviour.RegisterCommandDelegate(typeof(ImprintVolumePool), kCmdCmdSpawnImprintVolumes, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSpawnImprintVolumes));
		NetworkBehaviour.RegisterRpcDelegate(typeof(ImprintVolumePool), kRpcRpcAddFreeImprintVolume, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcAddFreeImprintVolume));
		NetworkCRC.RegisterBehaviour("ImprintVolumePool", 0);
	}
}
}
