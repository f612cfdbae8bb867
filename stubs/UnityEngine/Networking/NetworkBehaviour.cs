// Stand-in for the Unity engine (UnityEngine.Networking, UNet HLAPI): NetworkBehaviour — roles of the object, dirty bits of SyncVars, and the command / RPC / sync-list delegates that the weaver-generated code registers and calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	[RequireComponent(typeof(NetworkIdentity))]
	public class NetworkBehaviour : MonoBehaviour
	{
		uint m_SyncVarDirtyBits;
		bool m_SyncVarGuard;
		NetworkIdentity m_MyView;

		public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

		internal enum InvokeKind { Command, Rpc, SyncList }

		struct Invoker
		{
			public InvokeKind kind;
			public Type invokeClass;
			public CmdDelegate invokeFunction;
		}

		static readonly Dictionary<int, Invoker> s_Invokers = new Dictionary<int, Invoker>();

		NetworkIdentity myView
		{
			get
			{
				// The cached identity is fetched again whenever it belongs to another object, not
				// only when it is null; Unity fetches it once and keeps it.
				if (m_MyView == null || m_MyView.gameObject != gameObject)
				{
					m_MyView = GetComponent<NetworkIdentity>();
					if (m_MyView == null) Debug.LogError("There is no NetworkIdentity on this object. Please add one.");
				}
				return m_MyView;
			}
		}

		/// <summary>
		/// With no NetworkIdentity on the object these role and id properties give false, a zero
		/// id, null or -1; in Unity they read straight from the identity and throw
		/// NullReferenceException.
		/// </summary>
		public bool isServer { get { return myView != null && myView.isServer; } }
		public bool isClient { get { return myView != null && myView.isClient; } }
		public bool isLocalPlayer { get { return myView != null && myView.isLocalPlayer; } }
		public bool hasAuthority { get { return myView != null && myView.hasAuthority; } }
		public NetworkInstanceId netId { get { return myView != null ? myView.netId : NetworkInstanceId.Zero; } }
		public NetworkConnection connectionToServer { get { return myView != null ? myView.connectionToServer : null; } }
		public NetworkConnection connectionToClient { get { return myView != null ? myView.connectionToClient : null; } }
		public short playerControllerId { get { return myView != null ? myView.playerControllerId : (short)-1; } }

		protected uint syncVarDirtyBits { get { return m_SyncVarDirtyBits; } }
		internal uint syncVarDirtyBitsInternal { get { return m_SyncVarDirtyBits; } }

		protected bool syncVarHookGuard { get { return m_SyncVarGuard; } set { m_SyncVarGuard = value; } }

		// --- delegates registered by the generated code --------------------------------------------
		protected static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func) { Register(InvokeKind.Command, invokeClass, cmdHash, func); }

		protected static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func) { Register(InvokeKind.Rpc, invokeClass, cmdHash, func); }

		protected static void RegisterSyncListDelegate(Type invokeClass, int cmdHash, CmdDelegate func) { Register(InvokeKind.SyncList, invokeClass, cmdHash, func); }

		static void Register(InvokeKind kind, Type invokeClass, int cmdHash, CmdDelegate func)
		{
			if (s_Invokers.ContainsKey(cmdHash)) return;
			Invoker inv = new Invoker();
			inv.kind = kind;
			inv.invokeClass = invokeClass;
			inv.invokeFunction = func;
			s_Invokers[cmdHash] = inv;
		}

		internal static bool GetInvoker(InvokeKind kind, int cmdHash, out Type invokeClass, out CmdDelegate func)
		{
			Invoker inv;
			if (s_Invokers.TryGetValue(cmdHash, out inv) && inv.kind == kind)
			{
				invokeClass = inv.invokeClass;
				func = inv.invokeFunction;
				return true;
			}
			invokeClass = null;
			func = null;
			return false;
		}

		// The writer holds [size][msgType 5][packed hash][netId][args]; only the object's own
		// client (local player or client authority) may send it.
		protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName)
		{
			if (!isLocalPlayer && !hasAuthority)
			{
				Debug.LogWarning("Trying to send command for object without authority.");
				return;
			}
			if (ClientScene.readyConnection == null)
			{
				Debug.LogError("Send command attempted with no client running [client=" + connectionToServer + "].");
				return;
			}
			writer.FinishMessage();
			ClientScene.readyConnection.SendWriter(writer, channelId);
		}

		// The writer holds [size][msgType 2][packed hash][netId][args]; every ready client gets it,
		// the host's own client included.
		protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName)
		{
			if (!isServer)
			{
				Debug.LogWarning("ClientRpc call on un-spawned object");
				return;
			}
			writer.FinishMessage();
			NetworkServer.SendWriterToReady(myView, writer, channelId, true);
		}

		// --- SyncVars ------------------------------------------------------------------------------
		protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
		{
			bool changed = value == null ? fieldValue != null : !value.Equals(fieldValue);
			if (!changed) return;
			SetDirtyBit(dirtyBit);
			fieldValue = value;
		}

		protected void SetSyncVarGameObject(GameObject newGameObject, ref GameObject gameObjectField, uint dirtyBit, ref NetworkInstanceId netIdField)
		{
			if (m_SyncVarGuard) return;
			NetworkInstanceId newId = NetworkInstanceId.Zero;
			if (newGameObject != null)
			{
				NetworkIdentity uv = newGameObject.GetComponent<NetworkIdentity>();
				if (uv != null) newId = uv.netId;
			}
			if (newId != netIdField)
			{
				SetDirtyBit(dirtyBit);
				gameObjectField = newGameObject;
				netIdField = newId;
			}
		}

		public void SetDirtyBit(uint dirtyBit) { m_SyncVarDirtyBits |= dirtyBit; }

		/// <summary>
		/// This only clears the mask; in Unity it also records the behaviour's last send time,
		/// which the send interval counts from, while this stub keeps one send time per
		/// NetworkIdentity.
		/// </summary>
		public void ClearAllDirtyBits() { m_SyncVarDirtyBits = 0; }

		// --- virtuals ------------------------------------------------------------------------------
		// A behaviour without SyncVars writes an empty dirty mask in updates and nothing initially.
		public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
		{
			if (!initialState) writer.WritePackedUInt32(0);
			return false;
		}

		public virtual void OnDeserialize(NetworkReader reader, bool initialState)
		{
			if (!initialState) reader.ReadPackedUInt32();
		}

		public virtual void OnNetworkDestroy() { }
		public virtual void OnStartServer() { }
		public virtual void OnStartClient() { }
		public virtual void OnStartLocalPlayer() { }
		public virtual void OnStartAuthority() { }
		public virtual void OnStopAuthority() { }
		public virtual void PreStartClient() { }
		public virtual int GetNetworkChannel() { return Channels.DefaultReliable; }
		public virtual float GetNetworkSendInterval() { return 0.1f; }
	}
}
