using UnityEngine;
using System.Collections;
using dradelin.Engine.Actors;
using UnityEngine.Networking;
using dradelin.Engine.Objects;
using dradelin.Game.Actors.PC;
using dradelin.Engine.Networking;

namespace dradelin.Game.AI.NPC
{
	[AddComponentMenu ("evlaVex/Actors/NPC/NPC Scanner Deactivation")]
	public class NPCScannerDeactivation : NetworkBehaviour
	{
		/// <summary>
		/// Seconds the scanner stays switched off before sensors and movement come back.
		/// </summary>
		public float autoReactivationDelay = 8.0f;

		public float autoVisualRespawnDelay = 4.0f;

		public Renderer[] rendToDisable;

		public Transform[] goToDisable;

		/// <summary>
		/// Object shown for the whole disabled period; hidden again when the visuals come back.
		/// </summary>
		public Transform onVisualRespawnDelay;

		public bool deactivated
		{
			get;set;
		}

		protected ActorController m_npcController;

		/// <summary>
		/// Non-null while a reactivation is pending; DeactivateTemporarily refuses a second request
		/// until it clears.
		/// </summary>
		protected Coroutine disabledCoroutine;

		protected NPCScannerAI m_scannerAI;

		protected PCHackerAction hackerAction;

		public void Start()
		{
			m_npcController = GetComponent<ActorController> ();
			m_scannerAI = GetComponent<NPCScannerAI> ();
			deactivated = false;
		}

		/// <summary>
		/// Determines if the scanner can be deactivated
		/// Will be used in actions
		/// </summary>
		/// <returns>True or False</returns>
		public bool CanBeDeactivate()
		{
			if (PlayerAccount.IsTutorial())
			{
				return false;
			}
			
			if (m_npcController == null || m_npcController.Movement == null)
				return false;
			if (m_scannerAI == null || m_scannerAI.CurrentNetNode == null || m_scannerAI.CurrentNetNode.deviceType != NetDeviceType.PC)
				return false;

			// A scanner whose movement is already off counts as deactivated and cannot be switched
			// off again.
			if (!m_npcController.Movement.enabled)
				return false;
			return true;
		}

		/// <summary>
		/// Deactivates a scanner for a certain time
		/// </summary>
		public void InternDeactivateTemporarily()
		{
			// disable detection sensors (used in AI)
			m_scannerAI.DisableSensors();
			// disable actor movement
			m_npcController.Movement.enabled = false;
			// set flag for the visual aspect
			deactivated = true;

			// free the hacker
			FreeHacker ();

			// wait for reactivation
			disabledCoroutine = StartCoroutine (WaitForReactivation ());

			//echo to SignalMarker
			foreach (var echo in this.GetComponentsInChildren<Transform>())
			{
				if (echo && echo.gameObject)
				{
					// Every child transform, including this object, is told the countdown length;
					// objects without a StartCountdown handler are skipped silently.
					echo.gameObject.SendMessage("StartCountdown", autoReactivationDelay, SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		[Command]
		private void CmdDeactivateTemporarily()
		{
			// The command runs on the server and relays through the RPC, so every client, host
			// included, applies the deactivation.
			CallRpcDeactivateTemporarily ();
		}

		[ClientRpc]
		private void RpcDeactivateTemporarily()
		{
			InternDeactivateTemporarily ();
		}

		public void DeactivateTemporarily()
		{
			// Guards against stacking coroutines; a second call during the countdown is ignored on
			// this peer.
			if (m_npcController == null || disabledCoroutine != null)
				return;

			CallCmdDeactivateTemporarily ();
		}

		/// <summary>
		/// Waits a certain time before the scanner can move again
		/// </summary>
		/// <returns>The coroutine</returns>
		public IEnumerator WaitForReactivation()
		{
			if (m_npcController == null)
				yield break;

			// Elapsed time is summed from frame deltas, so the wait follows scaled game time.
			float timer = 0.0f;
			VisualActivation (false);

			while(timer < autoReactivationDelay)
			{
				if(onVisualRespawnDelay)
				{
					onVisualRespawnDelay.gameObject.SetActive(true);
				}
				
				timer += Time.deltaTime;
				yield return null;
			}

			// set flag for the visual aspect
			deactivated = false;
			VisualActivation (true);

			// Cleared before the sensors come back so a new deactivation may be requested right
			// after.
			disabledCoroutine = null;

			// enable detection sensors (used in AI)
			m_scannerAI.EnableSensors();
			// Reset AI Worldstate
			m_scannerAI.ResetWorldState();
			// enable actor movement
			m_npcController.Movement.enabled = true;
		}

		/// <summary>
		/// Frees the hacker from being caught by this scanner
		/// </summary>
		private void FreeHacker()
		{
			if (PlayerData.hacker)
			{
				hackerAction = PlayerData.hacker.actions as PCHackerAction;
			}

			//if we can get a target
			if (m_scannerAI)
			{
				//if the target isn't the hacker
				if(m_scannerAI.AcquiredTarget == null || !hackerAction || m_scannerAI.AcquiredTarget != hackerAction.gameObject)
				{
					return;
				}
			}
			
			// check that there is an hacker
			if (!hackerAction)
				return;
			
			// check state of the hacker
			if (!hackerAction.caught)
				return;
			
			// deactivate the caught state
			hackerAction.disabled = false;
			
			// To refresh highlight
			if (hackerAction.CurrentNode != null) 
			{
				// Reselecting the same node refreshes its highlight after the caught state ends.
				hackerAction.SelectNetNode (hackerAction.CurrentNode);
			}
			
			// Send hacker caught event
			hackerAction.NotifyHackerFree ();
		}

		/// <summary>
		/// Disables the visual for the scanner when taken down
		/// </summary>
		/// <param name="active">Activation flag</param>
		private void VisualActivation(bool active)
		{
			if (active && onVisualRespawnDelay)
			{
				onVisualRespawnDelay.gameObject.SetActive(false);
			}

			// disable child gameobjects (for backup scanner)
			GoActivation (active);

			// deactivate scanner visual
			RendererActivation (active);
		}

		/// <summary>
		/// Disables members in goArray
		/// </summary>
		/// <param name="active">Visibility</param>
		private void GoActivation( bool active)
		{
			if (goToDisable == null || goToDisable.Length<1)
				return;
			
			foreach (var go in goToDisable)
			{
				// A null entry stops the loop, so later entries keep their previous state.
				if (go == null) return;
				go.gameObject.SetActive(active);
			}
		}

		/// <summary>
		/// Disables members in rendArray
		/// </summary>
		/// <param name="active">Visibility</param>
		private void RendererActivation( bool active )
		{
			if (rendToDisable == null || rendToDisable.Length < 1)
				return;
			
			foreach (var rend in rendToDisable)
			{
				// As with the objects, a null renderer ends the loop rather than being skipped.
				if ( rend == null) return;
				rend.enabled = active;
			}
		}

		protected static void InvokeCmdCmdDeactivateTemporarily(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("Command CmdDeactivateTemporarily called on client.");
				return;
			}
			((NPCScannerDeactivation)obj).CmdDeactivateTemporarily();
		}

		public void CallCmdDeactivateTemporarily()
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("Command function CmdDeactivateTemporarily called on server.");
				return;
			}
			if (isServer)
			{
				CmdDeactivateTemporarily();
				return;
			}
			NetworkWriter networkWriter = new NetworkWriter();
			networkWriter.Write((short)0);
			networkWriter.Write((short)MsgType.Command);
			networkWriter.WritePackedUInt32((uint)kCmdCmdDeactivateTemporarily);
			networkWriter.Write(GetComponent<NetworkIdentity>().netId);
			SendCommandInternal(networkWriter, 0, "CmdDeactivateTemporarily");
		}

		protected static void InvokeRpcRpcDeactivateTemporarily(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcDeactivateTemporarily called on server.");
				return;
			}
			((NPCScannerDeactivation)obj).RpcDeactivateTemporarily();
		}

		public void CallRpcDeactivateTemporarily()
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcDeactivateTemporarily called on client.");
				return;
			}
			NetworkWriter networkWriter = new NetworkWriter();
			networkWriter.Write((short)0);
			networkWriter.Write((short)MsgType.Rpc);
			networkWriter.WritePackedUInt32((uint)kRpcRpcDeactivateTemporarily);
			networkWriter.Write(GetComponent<NetworkIdentity>().netId);
			SendRPCInternal(networkWriter, 0, "RpcDeactivateTemporarily");
		}

		static int kCmdCmdDeactivateTemporarily = 920068262;
		static int kRpcRpcDeactivateTemporarily = 425123472;
		static NPCScannerDeactivation()
		{
			NetworkBehaviour.RegisterCommandDelegate(typeof(NPCScannerDeactivation), kCmdCmdDeactivateTemporarily, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdDeactivateTemporarily));
			NetworkBehaviour.RegisterRpcDelegate(typeof(NPCScannerDeactivation), kRpcRpcDeactivateTemporarily, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcDeactivateTemporarily));
			NetworkCRC.RegisterBehaviour("NPCScannerDeactivation", 0);
		}
	}
}
