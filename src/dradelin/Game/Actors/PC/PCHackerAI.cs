/*
 * Drives the hacker player's avatar through three networked states (player control, caught,
 * escorted by an NPC) and keeps that state and the escorting NPC's network id in step between
 * server and clients. Global game events call SetActionState, which on the owning client writes
 * the value locally and sends a command so the server stores it too. Each synced field runs a hook
 * on change: one resolves the NPC component, the other broadcasts OnCaught, OnControlled or
 * OnEscorted. While not controlled, Update pins the avatar to that NPC. The lower half serializes
 * both fields by dirty bit and routes commands from client to server.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;
using dradelin.Core;
using dradelin.Engine.Actors.NPC;
using dradelin.Engine.Actors.PC;
using dradelin.Game.Utility;
using dradelin.Engine.Objects;

namespace dradelin.Game.Actors.PC
{
	[AddComponentMenu("xlDev/Actors/PC/Hacker AI")]
	[RequireComponent(typeof(ActorNetPath))]
	public class PCHackerAI : dradelin.Engine.Actors.ActorAI
	{
		public enum AIState
		{
			Controlled = 0,
			Caught,
			Escorted,
		}
		
		[SyncVar(hook="OnChangeActionState")]
		protected AIState actionState = AIState.Controlled;
		
		/// <summary>
		/// Set only in HandleGameStart; Update and the On* state handlers dereference it, so they
		/// expect the game to have started.
		/// </summary>
		protected PCController m_hackerCtrl = null;
		/// <summary>
		/// Resolved from m_attachedToNetId by OnChangeAttachedTo; null when the id is Invalid or no
		/// object with that id is known on this side.
		/// </summary>
		protected NPCAI m_attachedToAI = null;
		
		[HideInInspector]
		[SyncVar(hook="OnChangeAttachedTo")]
		protected NetworkInstanceId m_attachedToNetId;
		
		// Properties ================================================
		
		public AIState ActionState
		{
			get { return actionState; }
		}
		
		// Command & Hook functions ==================================
		
		// setup npc the hacker is attached to
		
		[Command]
		protected void CmdChangeAttachedTo (NetworkInstanceId netId)
		{
			// Assigning through the property marks the dirty bit for clients and, on a host, runs
			// the hook at once.
			Networkm_attachedToNetId = netId;
		}
		
		protected void OnChangeAttachedTo (NetworkInstanceId netId)
		{
			// When the hook runs from deserialization the field still holds the old id, so this
			// stores the new one; when it runs from the property setter the hook guard is already
			// set, so the nested assignment only stores the value.
			if (m_attachedToNetId != netId)
				Networkm_attachedToNetId = netId;
			
			if (netId == NetworkInstanceId.Invalid)
			{
				m_attachedToAI = null;
				return;
			}
			
			NetworkIdentity ident = null;
			bool status = false;
			
			// The lookup table depends on the side; a host finds the object in the server table.
			if (isServer)
				status = NetworkServer.objects.TryGetValue(netId, out ident);
			else if (isClient)
				status = ClientScene.objects.TryGetValue(netId, out ident);
			
			if (!status || ident == null)
			{
				m_attachedToAI = null;
				return;
			}
			
			m_attachedToAI = ident.GetComponent<NPCAI>();
		}
		
		// change hacker action state
		
		protected void SetActionState (AIState newState)
		{
			// On the first game start the field is already Controlled, so this returns and
			// OnControlled does not run; HandleGameStart sets speed directly for that reason.
			if (newState == actionState)
				return;
			
			// locally change state for authority player on clients
			if (hasAuthority)
			{
				NetworkactionState = newState;
				CallCmdChangeActionState(newState);
			}
		}
		
		[Command]
		protected void CmdChangeActionState (AIState newState)
		{
			NetworkactionState = newState;
		}
		
		// hook to actionState
		
		protected void OnChangeActionState (AIState newState)
		{
			if (actionState != newState)
				NetworkactionState = newState;
			
			// Reads the field, not the argument; by this point the nested property assignment has
			// stored the new value. SendMessage reaches the handlers below and any same-named
			// method on other components of this object.
			switch (actionState)
			{
				case AIState.Caught:
					SendMessage("OnCaught", SendMessageOptions.DontRequireReceiver);
					break;
				case AIState.Controlled:
					SendMessage("OnControlled", SendMessageOptions.DontRequireReceiver);
					break;
				case AIState.Escorted:
					SendMessage("OnEscorted", SendMessageOptions.DontRequireReceiver);
					break;
				
				default:
					break;
			}
		}
		
		protected void OnControlled ()
		{
			speed = m_hackerCtrl.walkSpeed;
			
			// Only the owner sends this; clearing the id nulls m_attachedToAI everywhere, so
			// Update stops following the NPC.
			if (hasAuthority)
				CallCmdChangeAttachedTo (NetworkInstanceId.Invalid);
		}
		
		protected void OnCaught ()
		{
			speed = m_hackerCtrl.walkSpeed;
		}
		
		protected void OnEscorted ()
		{
			speed = m_hackerCtrl.walkSpeed;
		}
		
		// functions =================================================
		
		protected override void Awake()
		{
			base.Awake ();
			
			GameEvents.GameStarted += HandleGameStart;
			GameEvents.PlayerCaught += HandlePlayerCaught;
			GameEvents.PlayerEscorted += HandlePlayerEscorted;
			GameEvents.PlayerEscaped += HandlePlayerEscaped;
			GameEvents.PlayerInJail += HandlePlayerInJail;
		}
		
		protected override void OnDestroy()
		{
			GameEvents.PlayerInJail -= HandlePlayerInJail;
			GameEvents.PlayerEscaped -= HandlePlayerEscaped;
			GameEvents.PlayerEscorted -= HandlePlayerEscorted;
			GameEvents.PlayerCaught -= HandlePlayerCaught;
			GameEvents.GameStarted -= HandleGameStart;
			
			base.OnDestroy();
		}
		
		protected void Update()
		{
			// Escorted or caught avatars follow the attached NPC and push its feet position as
			// their movement target.
			if (ActionState != AIState.Controlled && m_attachedToAI != null)
			{
				if (m_attachedToAI.enabled)
				{
					transform.position = m_attachedToAI.transform.position;
					SyncChangeTargetPosition(m_attachedToAI.GetFeetPosition());
				}
				else
				{
					// A disabled escorting NPC raises the jail trigger and then the escape trigger
					// for this player.
					m_hackerCtrl.actions.SetPlayerTrigger(PlayerTrigger.PlayerInJail, NetworkInstanceId.Invalid);
					m_hackerCtrl.actions.SetPlayerTrigger(PlayerTrigger.PlayerEscaped, NetworkInstanceId.Invalid);
				}
			}
		}
		
		void HandleGameStart()
		{
			m_hackerCtrl = PlayerData.hacker;
			speed = m_hackerCtrl.walkSpeed;
			escortedBy = null;
			
			// On a restart after being caught or escorted this returns the avatar to player
			// control.
			SetActionState(AIState.Controlled);
		}
		
		void HandlePlayerCaught(PCController pcCtrl, dradelin.Engine.Actors.ActorController npcCtrl)
		{
			// Every hacker instance hears the global events, so Stealth-role players are
			// filtered out here and in the other handlers.
			if (pcCtrl == null || pcCtrl.actions.role == Networking.NetPlayer.PCRole.Stealth)
				return;
			
			SetActionState(AIState.Caught);
		}
		
		void HandlePlayerEscorted(PCController player, dradelin.Engine.Actors.ActorController npc)
		{
			if (player == null || player.actions.role == Networking.NetPlayer.PCRole.Stealth)
				return;
			
			if (npc == null)
				return;
			
			// Only the owner can send the command, so only it records the escorting NPC; an NPC
			// without a NetworkIdentity leaves the state unchanged.
			if (hasAuthority)
			{
				NetworkIdentity ident = npc.GetComponent<NetworkIdentity>();
				if (ident == null)
					return;
				
				escortedBy = npc;
				// The owner writes the id locally first, as SetActionState does, so the field is
				// set even before the command has round-tripped on a remote client.
				Networkm_attachedToNetId = ident.netId;
				CallCmdChangeAttachedTo(ident.netId);
				
				// The state change is skipped only if the id could not be set.
				if (NetworkInstanceId.Invalid == m_attachedToNetId)
					return;
			}
			
			// On instances without authority SetActionState changes nothing; those instances
			// receive the state through sync.
			SetActionState(AIState.Escorted);
		}
		
		void HandlePlayerEscaped(PCController player)
		{
			if (player == null || player.actions.role == Networking.NetPlayer.PCRole.Stealth)
				return;
			
			escortedBy = null;
			SetActionState(AIState.Controlled);
		}
		
		void HandlePlayerInJail(PCController player)
		{
			if (player == null || player.actions.role == Networking.NetPlayer.PCRole.Stealth)
				return;
			
			escortedBy = null;
			SetActionState(AIState.Controlled);
		}
		
		protected void OnTriggerEnter(Collider other)
		{
			// Only colliders on the network-grid layer count.
			if (other == null || other.gameObject.layer != Singleton<Layers>.instance.netgrid)
				return;
			
			NetNode node = other.GetComponentInParent<NetNode>();
			
			// Touching an IDS node while caught or escorted sends the player to jail.
			if (actionState != AIState.Controlled && node != null && node.deviceType == NetDeviceType.IDS)
				m_hackerCtrl.actions.SetPlayerTrigger(PlayerTrigger.PlayerInJail, NetworkInstanceId.Invalid);
		}
		
		// Unity networking manager-like code ========================
		private void UNetVersion() {}
		
		public AIState NetworkactionState
		{
			get { return actionState; }
			[param: In]
			set {
				AIState new___Value = value;
				// This index is the dirty-bit mask: 1 for the action state, 2 for the attached id,
				// matching the masks OnSerialize and OnDeserialize test.
				int _nbIdx = 1;
				// On a host no deserialization runs locally, so the hook is called here before the
				// value is stored; the guard stops the hook's own assignment from calling it
				// again.
				if (NetworkServer.localClientActive && !base.syncVarHookGuard)
				{
					base.syncVarHookGuard = true;
					OnChangeActionState(value);
					base.syncVarHookGuard = false;
				}
				SetSyncVar<AIState>(new___Value, ref actionState, (uint)_nbIdx);
			}
		}
		
		public NetworkInstanceId Networkm_attachedToNetId
		{
			get { return m_attachedToNetId; }
			[param: In]
			set {
				NetworkInstanceId new___Value = value;
				int _nbIdx = 2;
				if (NetworkServer.localClientActive && !base.syncVarHookGuard)
				{
					base.syncVarHookGuard = true;
					OnChangeAttachedTo(value);
					base.syncVarHookGuard = false;
				}
				SetSyncVar<NetworkInstanceId>(new___Value, ref m_attachedToNetId, (uint)_nbIdx);
			}
		}
		
		protected static void InvokeCmdCmdChangeAttachedTo (NetworkBehaviour obj, NetworkReader reader)
		{
			// Commands run only on the server; on any other side this logs and drops the call.
			if (!NetworkServer.active) {
				Debug.LogError ("Command CmdChangeAttachedTo called on client.");
				return;
			}
			((PCHackerAI)obj).CmdChangeAttachedTo (reader.ReadNetworkId());
		}
		
		protected static void InvokeCmdCmdChangeActionState (NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active) {
				Debug.LogError ("Command CmdChangeActionState called on client.");
				return;
			}
			((PCHackerAI)obj).CmdChangeActionState ((AIState)reader.ReadInt32());
		}
		
		public void CallCmdChangeAttachedTo (NetworkInstanceId netId)
		{
			if (!NetworkClient.active) {
				Debug.LogError ("Command function CmdChangeAttachedTo called on server.");
				return;
			}
			// A host runs the command in place instead of sending it.
			if (base.isServer) {
				CmdChangeAttachedTo (netId);
				return;
			}
			NetworkWriter writer = new NetworkWriter ();
			writer.Write ((short)0);
			writer.Write ((short)5);
			writer.WritePackedUInt32 ((uint)kCmdCmdChangeAttachedTo);
			// The object's net id goes first so the server can find this component, then the
			// argument, in the order InvokeCmdCmdChangeAttachedTo reads it.
			writer.Write (GetComponent<NetworkIdentity>().netId);
			
			writer.Write (netId);
			SendCommandInternal (writer, 0, "CmdChangeAttachedTo");
		}
		
		public void CallCmdChangeActionState (AIState newState)
		{
			if (!NetworkClient.active) {
				Debug.LogError ("Command function CmdChangeActionState called on server.");
				return;
			}
			if (base.isServer) {
				CmdChangeActionState (newState);
				return;
			}
			NetworkWriter writer = new NetworkWriter ();
			writer.Write ((short)0);
			writer.Write ((short)5);
			writer.WritePackedUInt32 ((uint)kCmdCmdChangeActionState);
			writer.Write (GetComponent<NetworkIdentity>().netId);
			
			writer.Write ((int)newState);
			SendCommandInternal (writer, 0, "CmdChangeActionState");
		}
		
		static int kCmdCmdChangeAttachedTo = 700033208;
		static int kCmdCmdChangeActionState = -1749680734;
		/// <summary>
		/// Maps each command hash to its invoker; the hashes written by the CallCmd methods must
		/// match these registrations.
		/// </summary>
		static PCHackerAI ()
		{
			NetworkBehaviour.RegisterCommandDelegate (typeof (PCHackerAI), kCmdCmdChangeAttachedTo, new NetworkBehaviour.CmdDelegate (InvokeCmdCmdChangeAttachedTo));
			NetworkBehaviour.RegisterCommandDelegate (typeof (PCHackerAI), kCmdCmdChangeActionState, new NetworkBehaviour.CmdDelegate (InvokeCmdCmdChangeActionState));
			NetworkCRC.RegisterBehaviour ("PCHackerAI", 0);
		}
		
		public override bool OnSerialize (NetworkWriter writer, bool forceAll)
		{
			bool wroteSyncVar = false;
			bool retVal = base.OnSerialize (writer, forceAll);
			// A full snapshot writes both fields unconditionally, in the order OnDeserialize reads
			// them for the initial state.
			if (forceAll) {
				writer.Write ((int)actionState);
				writer.Write (m_attachedToNetId);
				return true;
			}
			wroteSyncVar = false;
			// Example: with both fields dirty the mask is 3, so the stream holds 3, then the
			// state, then the id, and the mask is written only once.
			if ((base.syncVarDirtyBits & 1u) != 0u) {
				if (!wroteSyncVar) {
					writer.WritePackedUInt32 (base.syncVarDirtyBits);
					wroteSyncVar = true;
				}
				writer.Write ((int)actionState);
			}
			if ((base.syncVarDirtyBits & 2u) != 0u) {
				if (!wroteSyncVar) {
					writer.WritePackedUInt32 (base.syncVarDirtyBits);
					wroteSyncVar = true;
				}
				writer.Write (m_attachedToNetId);
			}
			// The mask is written even when nothing is dirty, so the reader's ReadPackedUInt32
			// always lines up; a mask of 0 makes the reader skip both fields.
			if (!wroteSyncVar) {
				writer.WritePackedUInt32 (base.syncVarDirtyBits);
			}
			return wroteSyncVar || retVal;
		}
		
		public override void OnDeserialize (NetworkReader reader, bool initialState)
		{
			base.OnDeserialize (reader, initialState);
			// The initial snapshot sets the fields directly without running the hooks.
			if (initialState) {
				actionState = (AIState)reader.ReadInt32();
				m_attachedToNetId = reader.ReadNetworkId();
				return;
			}
			// Each set bit routes its value through the matching hook, which stores the value and
			// reacts to it.
			int num = (int)reader.ReadPackedUInt32();
			if ((num & 1) != 0) {
				OnChangeActionState ((AIState)reader.ReadInt32());
			}
			if ((num & 2) != 0) {
				OnChangeAttachedTo (reader.ReadNetworkId());
			}
		}
	}
}
