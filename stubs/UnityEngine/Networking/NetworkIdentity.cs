// Stand-in for the Unity engine (UnityEngine.Networking, UNet HLAPI): NetworkIdentity — the netId, roles and authority of a networked object; routes commands, RPCs, sync lists and state updates to its NetworkBehaviours.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	[DisallowMultipleComponent]
	public sealed class NetworkIdentity : MonoBehaviour
	{
		[SerializeField] bool m_ServerOnly;
		[SerializeField] bool m_LocalPlayerAuthority;

		// Key the clients use to find the prefab to instantiate (the registered prefab's name).
		[SerializeField] internal string m_AssetId;

		// Set on objects that were in a scene when it loaded; the same scene gives the same ids in
		// every process.
		internal uint m_SceneId;

		NetworkInstanceId m_NetId;
		bool m_IsServer;
		bool m_IsClient;
		bool m_HasAuthority;
		bool m_IsLocalPlayer;
		short m_PlayerId = -1;
		NetworkConnection m_ConnectionToServer;
		NetworkConnection m_ConnectionToClient;
		NetworkConnection m_ClientAuthorityOwner;
		NetworkBehaviour[] m_Behaviours;
		bool m_StartedClient;
		float m_LastSendTime = float.MinValue;

		public bool isClient { get { return m_IsClient; } }
		public bool isServer { get { return m_IsServer && NetworkServer.active; } }
		public bool hasAuthority { get { return m_HasAuthority; } }
		public NetworkInstanceId netId { get { return m_NetId; } }
		public bool serverOnly { get { return m_ServerOnly; } set { m_ServerOnly = value; } }
		public bool localPlayerAuthority { get { return m_LocalPlayerAuthority; } set { m_LocalPlayerAuthority = value; } }
		public NetworkConnection clientAuthorityOwner { get { return m_ClientAuthorityOwner; } }
		public bool isLocalPlayer { get { return m_IsLocalPlayer; } }
		public short playerControllerId { get { return m_PlayerId; } }
		public NetworkConnection connectionToServer { get { return m_ConnectionToServer; } }
		public NetworkConnection connectionToClient { get { return m_ConnectionToClient; } }

		// Instance id of the object the runtime state below belongs to.
		int m_StateOwner;

		// A copy made with Instantiate starts unspawned, whatever the original was.
		void Awake()
		{
			if (m_StateOwner == GetInstanceID()) return;
			m_StateOwner = GetInstanceID();
			m_NetId = NetworkInstanceId.Zero;
			m_SceneId = 0;
			m_IsServer = m_IsClient = m_HasAuthority = m_IsLocalPlayer = m_StartedClient = false;
			m_PlayerId = -1;
			m_ConnectionToServer = m_ConnectionToClient = m_ClientAuthorityOwner = null;
			m_Behaviours = null;
			m_LastSendTime = float.MinValue;
		}

		// Called before an object is spawned or matched to a scene id: a copy that never woke up
		// drops the state it copied from its original.
		internal void ClaimState()
		{
			if (m_StateOwner != GetInstanceID()) Awake();
		}

		void OnDestroy()
		{
			if (m_IsServer && NetworkServer.active && !m_NetId.IsEmpty())
				NetworkServer.DestroyObject(this, false);
			if (!m_NetId.IsEmpty()) ClientScene.ForgetObject(this);
		}

		internal NetworkBehaviour[] behaviours
		{
			get
			{
				if (this == null) return m_Behaviours ?? new NetworkBehaviour[0];
				if (m_Behaviours == null || (m_Behaviours.Length > 0 && m_Behaviours[0].gameObject != gameObject))
					m_Behaviours = GetComponents<NetworkBehaviour>();
				return m_Behaviours;
			}
		}

		internal string assetKey
		{
			get
			{
				// Without an asset id the key is the object's name with every trailing "(Clone)"
				// removed, so "Bullet(Clone)(Clone)" gives "Bullet" after two passes; Unity keys
				// spawnable prefabs by a 128-bit asset hash.
				if (!string.IsNullOrEmpty(m_AssetId)) return m_AssetId;
				string n = gameObject.name;
				while (n.EndsWith("(Clone)")) n = n.Substring(0, n.Length - 7).TrimEnd();
				return n;
			}
		}

		internal void SetNetworkInstanceId(NetworkInstanceId newNetId) { m_NetId = newNetId; }

		internal void SetConnectionToServer(NetworkConnection conn) { m_ConnectionToServer = conn; }

		internal void SetConnectionToClient(NetworkConnection conn, short newPlayerControllerId)
		{
			m_PlayerId = newPlayerControllerId;
			m_ConnectionToClient = conn;
		}

		internal void SetNotLocalPlayer()
		{
			m_IsLocalPlayer = false;
			if (NetworkServer.active && NetworkServer.localClientActive) return;
			m_HasAuthority = false;
		}

		internal void SetClientOwner(NetworkConnection conn)
		{
			m_ClientAuthorityOwner = conn;
			if (conn != null) conn.clientOwnedObjects.Add(m_NetId);
		}

		internal void ClearClientOwner()
		{
			if (m_ClientAuthorityOwner != null) m_ClientAuthorityOwner.clientOwnedObjects.Remove(m_NetId);
			m_ClientAuthorityOwner = null;
		}

		public bool AssignClientAuthority(NetworkConnection conn)
		{
			if (!isServer) { Debug.LogError("AssignClientAuthority can only be call on the server for spawned objects."); return false; }
			if (!localPlayerAuthority) { Debug.LogError("AssignClientAuthority can only be used for NetworkIdentity component with LocalPlayerAuthority set."); return false; }
			if (m_ClientAuthorityOwner != null && conn != m_ClientAuthorityOwner)
			{
				Debug.LogError("AssignClientAuthority for " + gameObject + " already has an owner. Use RemoveClientAuthority() first.");
				return false;
			}
			if (conn == null) { Debug.LogError("AssignClientAuthority for " + gameObject + " owner cannot be null. Use RemoveClientAuthority() instead."); return false; }
			SetClientOwner(conn);
			// The server-side copy loses authority to the client, except the host's own client.
			ForceAuthority(conn is LocalConnectionToClient);
			// Unity clears the server-side authority here for every new owner, the host's own
			// client included.
			NetworkServer.SendAuthority(conn, this, true);
			return true;
		}

		internal void ForceAuthority(bool authority)
		{
			if (m_HasAuthority == authority) return;
			m_HasAuthority = authority;
			foreach (NetworkBehaviour b in behaviours)
			{
				if (authority) b.OnStartAuthority();
				else b.OnStopAuthority();
			}
		}

		// --- life cycle ----------------------------------------------------------------------------
		internal void OnStartServer(bool allowNonZeroNetId)
		{
			if (m_IsServer) return;
			m_IsServer = true;
			// Without a local-player or client-authority owner, the server holds authority.
			if (m_LocalPlayerAuthority) m_HasAuthority = false;
			else m_HasAuthority = true;
			// An object that already has a netId when that is not allowed gets a fresh id here;
			// Unity logs an error that the object has a non-zero netId and stops starting it.
			if (m_NetId.IsEmpty() || !allowNonZeroNetId) m_NetId = NetworkServer.NextNetId();
			NetworkServer.SetLocalObjectOnServer(m_NetId, gameObject);
			foreach (NetworkBehaviour b in behaviours)
			{
				try { b.OnStartServer(); }
				catch (Exception e) { Debug.LogError("Exception in OnStartServer:" + e.Message + " " + e.StackTrace); }
			}
			if (NetworkClient.active && NetworkServer.localClientActive)
			{
				// The host's client sees the very same object.
				ClientScene.SetLocalObject(m_NetId, gameObject);
				OnStartClient();
			}
			if (m_HasAuthority) OnStartAuthority();
		}

		internal void OnStartClient()
		{
			if (m_StartedClient) return;
			m_StartedClient = true;
			m_IsClient = true;
			foreach (NetworkBehaviour b in behaviours)
			{
				try
				{
					b.PreStartClient();
					b.OnStartClient();
				}
				catch (Exception e) { Debug.LogError("Exception in OnStartClient:" + e.Message + " " + e.StackTrace); }
			}
		}

		internal void OnStartAuthority()
		{
			foreach (NetworkBehaviour b in behaviours)
			{
				try { b.OnStartAuthority(); }
				catch (Exception e) { Debug.LogError("Exception in OnStartAuthority:" + e.Message + " " + e.StackTrace); }
			}
		}

		internal void SetLocalPlayer(short localPlayerControllerId)
		{
			m_IsLocalPlayer = true;
			m_PlayerId = localPlayerControllerId;
			bool hadAuthority = m_HasAuthority;
			if (localPlayerAuthority) m_HasAuthority = true;
			foreach (NetworkBehaviour b in behaviours)
			{
				b.OnStartLocalPlayer();
				if (localPlayerAuthority && !hadAuthority) b.OnStartAuthority();
			}
		}

		internal void OnNetworkDestroy()
		{
			foreach (NetworkBehaviour b in behaviours)
				if (b != null) b.OnNetworkDestroy();
			m_IsServer = false;
		}

		// The server stopped: the object is no longer spawned and may be spawned again.
		internal void ClearServerState()
		{
			m_IsServer = false;
			m_NetId = NetworkInstanceId.Zero;
			m_ConnectionToClient = null;
			m_ClientAuthorityOwner = null;
		}

		internal void ClearClientState()
		{
			m_IsClient = false;
			m_StartedClient = false;
			m_IsLocalPlayer = false;
			m_ConnectionToServer = null;
		}

		// --- state -----------------------------------------------------------------------------------
		internal void OnSerializeAll(NetworkWriter writer, bool initialState)
		{
			foreach (NetworkBehaviour b in behaviours) b.OnSerialize(writer, initialState);
		}

		internal void OnDeserializeAll(NetworkReader reader, bool initialState)
		{
			foreach (NetworkBehaviour b in behaviours) b.OnDeserialize(reader, initialState);
		}

		// On the server each frame: sends the behaviours' dirty state to the clients.
		internal void UNetUpdate(NetworkWriter writer)
		{
			bool due = false;
			foreach (NetworkBehaviour b in behaviours)
				if (b != null && b.syncVarDirtyBitsInternal != 0 && Time.time - m_LastSendTime >= b.GetNetworkSendInterval())
					due = true;
			if (!due) return;
			// All behaviours go into one message on the default reliable channel, and every dirty
			// mask is cleared together; Unity sends a message per channel from each behaviour's
			// GetNetworkChannel and times the send interval for each behaviour on its own.
			writer.StartMessage(MsgType.UpdateVars);
			writer.Write(m_NetId);
			OnSerializeAll(writer, false);
			writer.FinishMessage();
			foreach (NetworkBehaviour b in behaviours) b.ClearAllDirtyBits();
			m_LastSendTime = Time.time;
			NetworkServer.SendWriterToReady(this, writer, Channels.DefaultReliable, false);
		}

		internal void HandleCommand(int cmdHash, NetworkReader reader) { Invoke(NetworkBehaviour.InvokeKind.Command, cmdHash, reader); }

		internal void HandleRPC(int cmdHash, NetworkReader reader) { Invoke(NetworkBehaviour.InvokeKind.Rpc, cmdHash, reader); }

		internal void HandleSyncList(int cmdHash, NetworkReader reader) { Invoke(NetworkBehaviour.InvokeKind.SyncList, cmdHash, reader); }

		void Invoke(NetworkBehaviour.InvokeKind kind, int cmdHash, NetworkReader reader)
		{
			Type invokeClass;
			NetworkBehaviour.CmdDelegate func;
			if (!NetworkBehaviour.GetInvoker(kind, cmdHash, out invokeClass, out func))
			{
				Debug.LogError("Found no receiver for incoming " + kind + " [" + cmdHash + "] on " + gameObject + ", the server and client should have the same NetworkBehaviour instances [netId=" + netId + "].");
				return;
			}
			foreach (NetworkBehaviour b in behaviours)
			{
				if (invokeClass.IsInstanceOfType(b))
				{
					func(b, reader);
					return;
				}
			}
			Debug.LogError("Found no behaviour for incoming " + kind + " [" + cmdHash + "] on " + gameObject + ", the server and client should have the same NetworkBehaviour instances [netId=" + netId + "].");
		}
	}
}
