/*
 * Makes a scene object something a player can pick up into an inventory and drop back out. It
 * builds on the Trigger base: a grab is the trigger-on cycle and a drop is the trigger-off cycle.
 * Clicks go through SendTrigger*Message, which runs the action locally when no networking is
 * active (or in debug mode) and otherwise sends a message to the server. The server handlers call
 * Grab or Drop, which broadcast an RPC so each client runs the same coroutine. The bound inventory
 * is shared state: it is set in BeginTriggerOn, filled in TriggerOnSuccess, emptied in
 * BeginTriggerOff and cleared in EndTriggerOff.
 */
using UnityEngine;
using GameTypes;
using UnityEngine.Networking;
using UnityEngine.Events;

using dradelin.Core;

using dradelin.Game;
using dradelin.Game.Loot;
using dradelin.Game.GUI;
using dradelin.Game.Networking;
using dradelin.Game.Actors.PC;

using dradelin.Engine.Actors.PC;

namespace dradelin.Engine.Objects
{
	[AddComponentMenu("xlDev/Objects/Grabbable")]
	public class Grabbable : Trigger
	{
		public enum ETriggerState {
			Drop,
			Grab
		};

		/// <summary>
		/// Inventory the item is held in or being grabbed into, or null when it is not held; while
		/// this is non-null, BeginTriggerOn refuses a new grab.
		/// </summary>
		private IInventory inventory;
		/// <summary>
		/// Set when a drop begins and cleared at the end of EndTriggerOff; while it is true,
		/// BeginTriggerOff returns false, so a second drop cannot start.
		/// </summary>
		private bool isUngrabbing;

		public Grabbable() : base() {}

		protected override void Awake()
		{
			base.Awake();
			// Subscribed here and removed in OnDestroy, so the static GameEvents stop calling this
			// component once it is destroyed.
			GameEvents.GameInitializing += HandleGameInit;
			GameEvents.GameStarted += HandleGameStart;
		}

		protected override void OnDestroy()
		{
			GameEvents.GameStarted -= HandleGameStart;
			GameEvents.GameInitializing -= HandleGameInit;
			base.OnDestroy();
		}

		protected void HandleGameInit() {
			// Removes the plain on action and adds forced on and off actions. Both always use the
			// local hacker as the user and go through the send methods, so a click follows the
			// network path instead of triggering directly.
			clickTriggerOn = null;
			clickForceTriggerOn = new TriggerAction (triggerOnLabel, 
                delegate {
					SendTriggerGrabMessage(PlayerData.hacker.gameObject);
                }, 
                delegate {
                    return CanTriggerOn(null);
                });
			clickTriggerOff = new TriggerAction (triggerOffLabel, 
                delegate {
					SendTriggerDropMessage(PlayerData.hacker.gameObject);
                }, 
                delegate {
                    return CanTriggerOff(null);
                });
		}

		protected void HandleGameStart(){
			// Items parented under an Openable start hidden; _Grab and _Drop reactivate the object
			// before starting their coroutine.
			if (transform.parent != null && transform.parent.GetComponent<Openable>() != null) {
				gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// The user is ignored. A grab is allowed unless the trigger is already on, or it is
		/// one-shot and has already changed once.
		/// </summary>
		public override bool CanTriggerOn(GameObject user = null) {
			if (triggerState == Trigger.ETriggerState.TriggerOn || 
				(changeOnce && changedOnceAlready))
				return false;
			
			return true;
		}


		protected override bool BeginTriggerOn(GameObject user)
		{
			if (!base.BeginTriggerOn(user))
				return false;

			// Only a user with a PCController can grab; a null user or any other object fails.
			var ply = user ? user.GetComponent<PCController>() : null;
			if (ply == null)
				return false;
			
			//if already have item in inventory, don't grab
			if (inventory != null) {
				Debug.LogWarning("Already in inventory, cannot grab.", this);
				return false;
			}


			//if no available inventory
			if ((inventory = ply.GetInventory((int)dimension)) == null) {
				Debug.LogWarning("Inventory not found, cannot grab.", this);
				return false;
			}

			//if inventory is not of same type than item
			if (inventory.Dimension.CompareTo(dimension) != 0) {
				Debug.LogWarning("Inventory not compatible, cannot grab.", this);
				inventory = null;
				return false;
			}

			//if inventory full, don't grab
			if (!inventory.CanAddItem(this)) {
				// When the inventory cannot take the item and the item has no Hackable, the loot
				// manager (if one exists) returns the loot to the player instead.
				if (!GetComponent<Hackable> () && LootManager.HasInstance ()) { //if no hackable link, loot something
					Debug.LogWarning ("Not enough power available to grab?");
					LootManager.instance.ReturnLoot (ply, this);
				}
				inventory = null;
				return false;
			}

			// On a client whose player is a Hacker, a NetNode item also starts the hacker's
			// net-node grab, using the trigger-on delay.
			var nn = GetComponent<NetNode>();
            if( nn != null && 
                isClient && 
                ply.actions.role == NetPlayer.PCRole.Hacker) 
            {
                ((PCHackerAction)ply.actions).StartGrabNetNode(nn, triggerOnDelay);
			}
			return true;
		}

		protected override bool EndTriggerOn(GameObject user)
		{
			if (!base.EndTriggerOn(user))
				return false;
				
			var ply = user ? user.GetComponent<PCController>() : null;
			if (ply == null)
				return false;
			
			//check relative dimension
			var sameDimension = (dimension & ply.actions.dimension) == GameSpaceEnum.Real;
			var otherDimension = (dimension & ply.actions.dimension) == GameSpaceEnum.Cyber;

			
			//if itemPin, server already manages it
			bool NetPinControlled = GetComponent<NetPin>() != null;

			// A NetPin item in Cyber is left to the server, so only Real items, or Cyber items
			// without a NetPin, are moved here.
			if (sameDimension || (otherDimension && !NetPinControlled)) {
				//remove object from the scene
				transform.parent = inventory.InvTransform != null ? inventory.InvTransform : inventory.transform;
				transform.localPosition = Vector3.zero;
				if (GetComponent<Collider>() && sameDimension)
					GetComponent<Collider>().enabled = false;
				foreach (Transform child in transform)
					child.gameObject.SetActive(false);

				//change player inventory HUD
				if (objHudLink != null && objHudLink.icon != null) {
					var target = objHudLink.icon.GetComponent<HudTarget>();
					if (target != null)
						target.enabled = false;
					objHudLink.icon.transform.parent = ply.inv.Widget;
					objHudLink.Show();
				}
			}
			return true;
		}

		protected override void RemoveTriggerUser(GameObject user)
		{
			base.RemoveTriggerUser(user);
			// inventory is cleared only when the base class reports StopTrigger after removing the
			// user.
			if (StopTrigger)
				inventory = null;
		}

		protected override void TriggerOnSuccess()
		{
            base.TriggerOnSuccess();
			// Relies on inventory having been bound by BeginTriggerOn; AddItem's result decides
			// whether the hacker's net-node grab completes.
			var success = inventory.AddItem(this);

            var nn = GetComponent<NetNode>();
            if (success && nn != null &&
                isClient && currentActor && 
                currentActor.actions.role == NetPlayer.PCRole.Hacker) 
            {
                ((PCHackerAction)currentActor.actions).GrabNetNode(nn);
            }
		}
			
		protected override bool BeginTriggerOff(GameObject user)
		{
			if (isUngrabbing)
				return false;

			if ( !base.BeginTriggerOff(user) )
				return false;

			var ply = user ? user.GetComponent<PCController>() : null;
			// Set before the inventory check, so a drop that reaches this point counts as in
			// progress.
			isUngrabbing = true;
			if (inventory == null) {
				Debug.LogWarning("Tried to drop but no inventory is bound");
				return false;
			}

            var nn = GetComponent<NetNode>();
            if (nn != null && 
                isClient && ply && 
                ply.actions.role == NetPlayer.PCRole.Hacker) 
            {
                ((PCHackerAction)ply.actions).StartDropNetNode(nn);
            }
            // The item leaves the inventory at the start of the drop. Each Hackable that shares a
            // dimension flag with the item is then marked as triggering; a zero AND means no
            // shared dimension, so that Hackable is skipped. TriggerOffSuccess clears the mark.
            inventory.RemoveItem(this);
            Hackable[] hackables = GetComponents<Hackable>();
            foreach( Hackable h in hackables )
            {
                if (!h || (h.dimension & dimension) == (GameSpaceEnum) 0)
                    continue;
                h.currentyTriggering = true;
            }
            return true;
		}

		protected override bool EndTriggerOff(GameObject user)
		{
			if (!base.EndTriggerOff(user))
				return false;
				
			var ply = user ? user.GetComponent<PCController>() : null;
			if (ply == null)
				return false;
			// Unbound before the scene changes, so a later grab can bind a new inventory.
			inventory = null;

			//check relative dimension
			var sameDimension = (dimension & ply.actions.dimension) == GameSpaceEnum.Real;
			var otherDimension = (dimension & ply.actions.dimension) == GameSpaceEnum.Cyber;
			
			//if itemPin, server already manages it
			bool NetPinControlled = GetComponent<NetPin>() != null;
			if (sameDimension || (otherDimension && !NetPinControlled)) {
				// Detaching the parent puts the item back at the scene root. The collider and
				// children are restored under the same dimension rule as EndTriggerOn.
				transform.parent = null;
				if (GetComponent<Collider>() && sameDimension) 
					GetComponent<Collider>().enabled = true;
				foreach (Transform child in transform)
					child.gameObject.SetActive(true);

				//change HUD link / icon
				if (objHudLink != null && objHudLink.icon != null) {
					var target = objHudLink.icon.GetComponent<HudTarget>();
					if (target != null)
						target.enabled = true;
					// Returns the icon to the GUIManager HUD and re-enables its HudTarget.
					objHudLink.icon.transform.parent = Singleton<GUIManager>.instance.HUD;
					objHudLink.Show();
				}
			}
			// Cleared only on this successful path, which reopens BeginTriggerOff.
			isUngrabbing = false;
			return true;
		}

		protected override void TriggerOffSuccess()
		{
            base.TriggerOffSuccess();
            Hackable[] hackables = GetComponents<Hackable>();
            foreach (Hackable h in hackables)
            {
                // Undoes the triggering mark set in BeginTriggerOff, on the same dimension-matched
                // Hackables.
                if (!h || (h.dimension & dimension) == (GameSpaceEnum)0)
                    continue;
                h.currentyTriggering = false;
            }

            var nn = GetComponent<NetNode>();
            if (nn != null &&
                isClient && currentActor &&
                currentActor.actions.role == NetPlayer.PCRole.Hacker)
            {
                ((PCHackerAction)currentActor.actions).DropNetNode(nn);
            }
			if (objHudLink) {
					// Removes the three click actions from the HUD link after a completed drop.
					objHudLink.RemoveAllActions(clickTriggerOn, clickForceTriggerOn, clickTriggerOff);
			}
		}


		#region network grab
		/// <summary>
		/// Server handler. It finds the Grabbable and the user in the server's object table by the
		/// ids in the TriggerMessage, then grabs for that player.
		/// </summary>
		[Server]
        public static void OnTriggerGrabMessage(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<TriggerMessage>();
			var trigger = NetworkServer.objects[msg.netId].GetComponent<Grabbable>();
            var user = NetworkServer.objects[msg.userNetId].gameObject;
			Debug.Log(user != null ? user.name : "null user");
			
			var ID = NetworkServer.objects[msg.userNetId];
			var player = ID ? ID.gameObject : null;
			trigger.Grab(player);
        }

		[Server]
		public static void OnTriggerDropMessage(NetworkMessage netMsg)
		{
			var msg = netMsg.ReadMessage<TriggerMessage>();
			var trigger = NetworkServer.objects[msg.netId].GetComponent<Grabbable>();

			// A missing user NetworkIdentity gives a null player.
			var ID = NetworkServer.objects[msg.userNetId];
			var player = ID ? ID.gameObject : null;
			trigger.Drop(player);
		}
		

        #region ui request handlers
        protected void SendTriggerGrabMessage(GameObject user)
        {
            // With neither client nor server running, or in debug mode, the grab runs directly;
            // otherwise only a client sends the Grab message carrying this object, the user and
            // triggerId.
            if( (!NetworkClient.active && !NetworkServer.active) || isDebug)
            {
				Grab(user);
                return;
            }

            if( isClient )
            {
                NetworkManager.singleton.client.Send((short)MessageNet.Grab, new TriggerMessage(gameObject, user, triggerId));
            }
		}

		protected void SendTriggerDropMessage(GameObject user)
		{
			if( (!NetworkClient.active && !NetworkServer.active) || isDebug )
			{
				Drop(user);
				return;
			}

			if( isClient )
			{
				NetworkManager.singleton.client.Send((short)MessageNet.Drop, new TriggerMessage(gameObject, user, triggerId));
			}
		}
        #endregion

		public virtual void Grab(GameObject user)
		{
			// Only the server starts a grab. On a host, which is both server and client, the
			// direct call is skipped because the RPC also reaches the local client, so the
			// coroutine still runs once there.
			if (!isServer) 
				return;
			if (!isClient)
				_Grab (user);
			CallRpcGrab (user.GetComponent<NetworkIdentity>().netId);
		}

		protected void _Grab(GameObject user)
		{
			gameObject.SetActive (true);
			StartCoroutine (TriggerOn (user));
		}

		[ClientRpc]
		protected void RpcGrab(NetworkInstanceId netId) {
			// Each client finds the user in its own scene by netId.
			_Grab (ClientScene.FindLocalObject(netId));
		}


		public virtual void Drop(GameObject user)
		{
			if (!isServer) 
				return;
			if (!isClient)
				_Drop (user);
			CallRpcDrop (user.GetComponent<NetworkIdentity>().netId);
		}

		protected void _Drop(GameObject user)
		{
			gameObject.SetActive (true);
			StartCoroutine (TriggerOff (user));
		}

		[ClientRpc]
		protected void RpcDrop(NetworkInstanceId netId) {
			_Drop (ClientScene.FindLocalObject(netId));
		}
		#endregion




		/// <summary>
		/// Receives the RPC, reads the user's netId and calls RpcGrab; on a process without an
		/// active client it logs an error and does nothing.
		/// </summary>
		protected static void InvokeRpcRpcGrab(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcGrab called on server.");
				return;
			}
			((Grabbable)obj).RpcGrab(reader.ReadNetworkId());
		}

		public void CallRpcGrab(NetworkInstanceId netId)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcGrab called on client.");
				return;
			}
			// Packet layout: a zero short, the Rpc message type, the packed kRpcRpcGrab key, this
			// object's netId, then the user's netId, which InvokeRpcRpcGrab reads back. It is sent
			// on channel 0.
			NetworkWriter networkWriter = new NetworkWriter();
			networkWriter.Write((short)0);
			networkWriter.Write((short)MsgType.Rpc);
			networkWriter.WritePackedUInt32((uint)kRpcRpcGrab);
			networkWriter.Write(GetComponent<NetworkIdentity>().netId);
			networkWriter.Write(netId);
			SendRPCInternal(networkWriter, 0, "RpcGrab");
		}

		protected static void InvokeRpcRpcDrop(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcDrop called on server.");
				return;
			}
			((Grabbable)obj).RpcDrop(reader.ReadNetworkId());
		}

		public void CallRpcDrop(NetworkInstanceId netId)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcDrop called on client.");
				return;
			}
			// Same layout as CallRpcGrab, keyed with kRpcRpcDrop.
			NetworkWriter networkWriter = new NetworkWriter();
			networkWriter.Write((short)0);
			networkWriter.Write((short)MsgType.Rpc);
			networkWriter.WritePackedUInt32((uint)kRpcRpcDrop);
			networkWriter.Write(GetComponent<NetworkIdentity>().netId);
			networkWriter.Write(netId);
			SendRPCInternal(networkWriter, 0, "RpcDrop");
		}

		/// <summary>
		/// Keys linking each RPC to its invoke delegate. The Call methods write the same value that
		/// the static constructor registers; if the two differ, received RPCs never reach their
		/// handlers.
		/// </summary>
		static int kRpcRpcGrab = -637360558;
		static int kRpcRpcDrop = -637449483;
		/// <summary>
		/// Runs once for the type and registers both RPC delegates before any RPC can be received.
		/// </summary>
		static Grabbable()
		{
			NetworkBehaviour.RegisterRpcDelegate(typeof(Grabbable), kRpcRpcGrab, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcGrab));
			NetworkBehaviour.RegisterRpcDelegate(typeof(Grabbable), kRpcRpcDrop, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcDrop));
			NetworkCRC.RegisterBehaviour("Grabbable", 0);
		}
	}

}
