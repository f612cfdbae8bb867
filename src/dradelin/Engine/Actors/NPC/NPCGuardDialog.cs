/*
 * Shows a guard's speech bubbles on each local player's HUD. HandleGameStart instantiates one
 * bubble for player 1 and, in local multiplayer, a second bubble that renders with the other
 * character's cameras. When this guard catches a player, a random line is shown locally in every
 * bubble. A chase alert goes through the network instead: the client with authority sends a
 * command carrying a random alert id, and the server relays it by RPC so every client shows the
 * same line. Both paths are skipped while CommunicationManager.CanTalk is false.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;

using dradelin.Core;
using dradelin.Game;
using dradelin.Game.GUI;
using dradelin.Game.Narrative;

using dradelin.Engine.Actors.PC;

using dradelin.Game.ExternalFiles;

namespace dradelin.Engine.Actors.NPC
{
	[AddComponentMenu("xlDev/Actors/NPC/NPCGuardDialog")]
	public class NPCGuardDialog : ActorDialog
	{
		public Transform charHead;
		public GameObject messageGO;

		public float bubbleDuration = 3.0f;

		private List<GameObject> m_message;
		private List<HudMessageBubble> m_messageBubble;

		private ActorController m_actor;
		private HUD m_Hud;

		protected override void Start()
		{
			// The lists and the HUD are set up in Start, so HandleGameStart depends on Start
			// having run before GameStarted fires.
			m_message = new List<GameObject>();
			m_messageBubble = new List<HudMessageBubble>();

			if( !charHead )
			{
				// Without a head transform, bubbles anchor to the guard's own transform.
				charHead = transform;
			}
			
			m_actor = GetComponent<ActorController>();

			m_Hud = Singleton<GUIManager>.instance.HUD.GetComponent<HUD>();
		}

		private void Awake()
		{
			GameEvents.PlayerCaught += HandlePlayerCaught;
			GameEvents.GameStarted += HandleGameStart;
		}

		private void OnDestroy()
		{
			GameEvents.GameStarted -= HandleGameStart;
			GameEvents.PlayerCaught -= HandlePlayerCaught;
		}

		private void HandleGameStart()
		{
			InstantiateBubble( m_Hud.HudPlayer1Parent );
			// Index 0 exists only if messageGO is set and the instance was created.
			m_messageBubble[0].SetCameras( PlayerData.GetPlayer1().MainCamera, PlayerData.GetPlayer1().HudCamera );

			if ( PlayerData.IsLocalMultiplayer () ) 
			{
				InstantiateBubble( m_Hud.HudPlayer2Parent );
				if( m_messageBubble.Count > 1 )
				{
					// If player 1 is the stealth character, the second bubble uses the hacker's
					// cameras; otherwise it uses the stealth character's.
					m_messageBubble[1].SetCameras( PlayerData.GetPlayer1() == PlayerData.stealth ? PlayerData.hacker.MainCamera : PlayerData.stealth.MainCamera,
					                               PlayerData.GetPlayer1() == PlayerData.stealth ? PlayerData.hacker.HudCamera : PlayerData.stealth.HudCamera );
				}
			}
		}

		private void InstantiateBubble( Transform parent )
		{
			if( messageGO )
			{
				GameObject newObject = Instantiate (messageGO) as GameObject;
				if( newObject )
				{
					// Falls back to the guard's transform when the HUD parent is null, and
					// prefixes the instance name with the guard's name.
					newObject.transform.SetParent( parent ? parent : transform );
					newObject.name = transform.name + " " + newObject.name;

					m_message.Add( newObject );
					// A null component can be added here; the display loops skip null entries.
					m_messageBubble.Add( newObject.GetComponent<HudMessageBubble>() );
				}
			}
		}

		public void OnChasing()
		{
			if (!CommunicationManager.CanTalk ())
				return;
			
			if( m_messageBubble != null && m_messageBubble.Count > 0 )
			{
				// Only the client with authority over this guard sends the alert, so it is raised
				// once rather than by every client.
				if( !hasAuthority )
					return;

				// NETWORK
				CallCmdHandleGuardAlert( CommunicationBubbleFile.GetGuardAlertRandomID() );
			}
		}

		private void HandlePlayerCaught( PCController player, ActorController actor )
		{
			// PlayerCaught is global; only the guard that made the catch speaks.
			if( actor != m_actor )
				return;

			if (!CommunicationManager.CanTalk ())
				return;

			if( m_messageBubble != null && m_messageBubble.Count > 0 )
			{
				// randomize sentences
				int randomID = CommunicationBubbleFile.GetGuardPlayerCaughtRandomID ();
				// Only the first string of the chosen entry is shown.
				string message = CommunicationBubbleFile.GetGuardPlayerCaught (randomID)[0];
				if( message != null)
				{
					foreach( HudMessageBubble messageBubble in m_messageBubble )
					{
						if( messageBubble )
						{
							messageBubble.SpawnBubble( charHead, message, false, bubbleDuration );
						}
					}
				}
			}
		}

		private void OnTriggerEnter( Collider other )
		{
		}

		#region NETWORK
		
		[Command]
		private void CmdHandleGuardAlert( int id )
		{
			// Negative ids are dropped. A missing authority is only logged, and the RPC still goes
			// out.
			if( id < 0)
				return;
			
			if( !hasAuthority )
				Debug.Log("NO AUTHORITY" );
			
			CallRpcHandleGuardAlert( id );
		}
		
		[ClientRpc]
		private void RpcHandleGuardAlert( int id )
		{
			string message = CommunicationBubbleFile.GetGuardAlert(id)[0];
			if( message != null )
			{
				foreach( HudMessageBubble messageBubble in m_messageBubble )
				{
					if( messageBubble )
					{
						messageBubble.SpawnBubble( charHead, message, false, bubbleDuration );
					}
				}
			}
		}
		
		#endregion

		protected static void InvokeCmdCmdHandleGuardAlert(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("Command CmdHandleGuardAlert called on client.");
				return;
			}
			((NPCGuardDialog)obj).CmdHandleGuardAlert((int)reader.ReadPackedUInt32());
		}

		public void CallCmdHandleGuardAlert(int id)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("Command function CmdHandleGuardAlert called on server.");
				return;
			}
			// On a host, the command runs directly instead of being serialized.
			if (isServer)
			{
				CmdHandleGuardAlert(id);
				return;
			}
			NetworkWriter networkWriter = new NetworkWriter();
			// Message layout: a zero short, the Command type, the registered command id, this
			// object's netId and the packed alert id, sent on channel 0.
			networkWriter.Write((short)0);
			networkWriter.Write((short)MsgType.Command);
			networkWriter.WritePackedUInt32((uint)kCmdCmdHandleGuardAlert);
			networkWriter.Write(GetComponent<NetworkIdentity>().netId);
			networkWriter.WritePackedUInt32((uint)id);
			SendCommandInternal(networkWriter, 0, "CmdHandleGuardAlert");
		}

		protected static void InvokeRpcRpcHandleGuardAlert(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcHandleGuardAlert called on server.");
				return;
			}
			((NPCGuardDialog)obj).RpcHandleGuardAlert((int)reader.ReadPackedUInt32());
		}

		public void CallRpcHandleGuardAlert(int id)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcHandleGuardAlert called on client.");
				return;
			}
			NetworkWriter networkWriter = new NetworkWriter();
			networkWriter.Write((short)0);
			networkWriter.Write((short)MsgType.Rpc);
			networkWriter.WritePackedUInt32((uint)kRpcRpcHandleGuardAlert);
			networkWriter.Write(GetComponent<NetworkIdentity>().netId);
			networkWriter.WritePackedUInt32((uint)id);
			SendRPCInternal(networkWriter, 0, "RpcHandleGuardAlert");
		}

		static int kCmdCmdHandleGuardAlert = -1088336341;
		static int kRpcRpcHandleGuardAlert = -1459026431;
		/// <summary>
		/// Registers both ids so that incoming command and RPC messages for this class reach the
		/// Invoke methods, which unpack the id and call the real handler.
		/// </summary>
		static NPCGuardDialog()
		{
			NetworkBehaviour.RegisterCommandDelegate(typeof(NPCGuardDialog), kCmdCmdHandleGuardAlert, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdHandleGuardAlert));
			NetworkBehaviour.RegisterRpcDelegate(typeof(NPCGuardDialog), kRpcRpcHandleGuardAlert, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcHandleGuardAlert));
			NetworkCRC.RegisterBehaviour("NPCGuardDialog", 0);
		}
	}
}
