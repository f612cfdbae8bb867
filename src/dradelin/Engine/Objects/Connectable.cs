/*
 * Runs a Trigger's on and off coroutines when something connects or disconnects, and keeps a
 * Cyber-dimension Grabbable in step when the trigger is enabled or disabled. When no network is
 * running, or in debug mode, Connect and Disconnect apply the change at once. On a server they
 * send a ClientRpc so that every client applies it. The static constructor registers the two RPC
 * hashes with their static invoke delegates. Each delegate reads the user GameObject from the
 * message and calls the matching Rpc method.
 */
using dradelin.Core;
using dradelin.Game;
using dradelin.Game.Level;
using UnityEngine;
using UnityEngine.Networking;

namespace dradelin.Engine.Objects
{
	[AddComponentMenu("xlDev/Objects/Connectable")]
	public class Connectable : Trigger
	{
		/// <summary>
		/// Each hash is written into its outgoing message and maps, through the static
		/// constructor's registration, to the delegate that handles that message on the receiving
		/// side.
		/// </summary>
		private static int kRpcRpcConnect;
		private static int kRpcRpcDisconnect;

		public enum ETriggerState
		{
			Disconnected,
			Connected
		}

		protected override void Awake()
		{
			base.Awake();

			GameEvents.GameStarted += HandleGameStart;
		}

		protected override void OnDestroy()
		{
			GameEvents.GameStarted -= HandleGameStart;
			base.OnDestroy();
		}

		void HandleGameStart()
		{
		}

		public override void Enable()
		{
			// An already enabled trigger returns early, so the Grabbable and the HUD colour are
			// not touched twice.
			if(enabled)
				return;

			base.Enable();

			NetNode netNode = GetComponent<NetNode>();
			// Firewall nodes are left out: their Grabbable stays as it is and their HUD colour is
			// not reset.
			if(!netNode || netNode.deviceType != NetDeviceType.Firewall)
			{
				Grabbable grab = GetComponent<Grabbable>();
				// Only a Grabbable whose dimension flags include Cyber follows the trigger.
				if(grab != null && (grab.dimension & GameTypes.GameSpaceEnum.Cyber) == GameTypes.GameSpaceEnum.Cyber)
				{
					grab.Enable();
				}
				if(netNode)
					objHudLink.SetNormalNodeColor();
			}
		}

		public override void Disable()
		{
			if(!enabled)
				return;

			// Unlike Enable, this runs for firewall nodes too, and before base.Disable.
			Grabbable grab = GetComponent<Grabbable>();
			if(grab != null)
				if((grab.dimension & GameTypes.GameSpaceEnum.Cyber) == GameTypes.GameSpaceEnum.Cyber)
					grab.Disable();

			base.Disable();
		}

		public void Connect(GameObject user)
		{
			// A pure client falls through both branches and changes nothing itself; it waits for
			// the server's RPC.
			if((!NetworkClient.active && !NetworkServer.active) || isDebug)
			{
				_Connect(user);
			}
			else if(isServer)
			{
				// A server without a client applies the change itself; a host gets it through the
				// RPC, like every client.
				if(!isClient)
					_Connect(user);
				CallRpcConnect(user);
			}
		}

		public void Disconnect(GameObject user)
		{
			if((!NetworkClient.active && !NetworkServer.active) || isDebug)
			{
				_Disconnect(user);
			}
			else if(isServer)
			{
				if(!isClient)
					_Disconnect(user);
				CallRpcDisconnect(user);
			}
		}

		[ClientRpc]
		protected void RpcConnect(GameObject user)
		{
			_Connect(user);
		}

		[ClientRpc]
		protected void RpcDisconnect(GameObject user)
		{
			_Disconnect(user);
		}

		public void _Connect(GameObject user)
		{
			// The object is activated first because Unity cannot start a coroutine on an inactive
			// GameObject.
			gameObject.SetActive(true);
			StartCoroutine(TriggerOn(user));
		}

		public void _Disconnect(GameObject user)
		{
			gameObject.SetActive(true);
			StartCoroutine(TriggerOff(user));
		}

		#region UNET Commands

		private void UNetVersion() { }

		protected static void InvokeRpcRpcConnect(NetworkBehaviour obj, NetworkReader reader)
		{
			// Rejects the message when no client is active, because only clients apply these RPCs.
			if(NetworkClient.active == false)
			{
				UnityEngine.Debug.LogError("RPC RpcConnect called on server.");
				return;
			}
			((Connectable)obj).RpcConnect(reader.ReadGameObject());
		}

		protected static void InvokeRpcRpcDisconnect(NetworkBehaviour obj, NetworkReader reader)
		{
			if(NetworkClient.active == false)
			{
				UnityEngine.Debug.LogError("RPC RpcDisconnect called on server.");
				return;
			}
			((Connectable)obj).RpcDisconnect(reader.ReadGameObject());
		}

		public void CallRpcConnect(GameObject user)
		{
			if(NetworkServer.active == false)
			{
				UnityEngine.Debug.LogError("RPC Function RpcConnect called on client.");
				return;
			}
			// The message holds a header, the RPC hash, this object's netId and then the user
			// GameObject, which the invoke delegate reads back.
			NetworkWriter writer = new NetworkWriter();
			writer.Write((short)0);
			writer.Write((short)2);
			writer.WritePackedUInt32((uint)kRpcRpcConnect);
			writer.Write(GetComponent<NetworkIdentity>().netId);
			writer.Write(user);
			SendRPCInternal(writer, 0, "RpcConnect");
		}

		public void CallRpcDisconnect(GameObject user)
		{
			if(NetworkServer.active == false)
			{
				UnityEngine.Debug.LogError("RPC Function RpcDisconnect called on client.");
				return;
			}
			NetworkWriter writer = new NetworkWriter();
			writer.Write((short)0);
			writer.Write((short)2);
			writer.WritePackedUInt32((uint)kRpcRpcDisconnect);
			writer.Write(GetComponent<NetworkIdentity>().netId);
			writer.Write(user);
			SendRPCInternal(writer, 0, "RpcDisconnect");
		}

		static Connectable()
		{
			kRpcRpcConnect = -1162277552;
			NetworkBehaviour.RegisterRpcDelegate(typeof(Connectable), kRpcRpcConnect, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcConnect));
			kRpcRpcDisconnect = 1921950326;
			NetworkBehaviour.RegisterRpcDelegate(typeof(Connectable), kRpcRpcDisconnect, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcDisconnect));
			NetworkCRC.RegisterBehaviour("Connectable", 0);
		}

		/// <summary>
		/// Adds no synced state of its own, so the result is whatever the base reports as changed.
		/// </summary>
		public override bool OnSerialize(NetworkWriter writer, bool forceAll)
		{
			bool flag = false;
			return base.OnSerialize(writer, forceAll) || (flag);
		}

		public override void OnDeserialize(NetworkReader reader, bool initialState)
		{
			base.OnDeserialize(reader, initialState);
		}

		#endregion
	}
}
