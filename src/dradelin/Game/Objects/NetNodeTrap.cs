using UnityEngine;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Objects;
using dradelin.Game.Actors.PC;
using dradelin.Game.Utility;

namespace dradelin.Game.Objects
{
	/// <summary>Netlink to become trapped when a Hacker can target him.</summary>
	[AddComponentMenu("evlaVex/Objects/NetNodeTrap")]
	public class NetNodeTrap : MonoBehaviour
	{
		/// <summary>Meshrenderer of Netnode.</summary>
		public MeshRenderer meshRend;
		/// <summary>LineRenderer of Netnode.</summary>
		public LineRenderer lineRend;

		/// <summary>Default material of net interface.</summary>
		public Material normalMat;
		/// <summary>Alert material of net interface.</summary>
		public Material trapMaterial;

		/// <summary>Target in range of the node.</summary>
		private PCHackerAI m_hackerAI;
		/// <summary>Alert icon on map.</summary>
		public HudIcon3D icon3D;

		/// <summary>Awake method of the NetNodeTrap class.</summary>
		private void Awake()
		{
			// Traps start disabled at game start and become active only through SetTrap(true).
			GameEvents.GameStarted += HandleGameStarted;			
		}

		/// <summary>OnDestroy method of the NetNodeTrap class.</summary>
		private void OnDestroy()
		{
            GameEvents.GameStarted -= HandleGameStarted;
		}

        /// <summary>Disable components when app started.</summary>
        private void HandleGameStarted()
        {
            // The enabled flag doubles as the armed state. OnTriggerEnter checks for danger only
            // while it is set.
            enabled = false;
        }

        /// <summary>Start method of the NetNodeTrap class.</summary>
        private void Start()
        {
            if (!meshRend)
            {
                meshRend = GetComponent<MeshRenderer>();
            }
            if (!lineRend)
            {
                lineRend = GetComponent<LineRenderer>();
            }
            if (!icon3D)
            {
                icon3D = GetComponentInChildren<HudIcon3D>();
            }
        }

        /// <summary>Actualise warnings when activated.</summary>
        private void OnEnable()
        {
            // Unity calls this only on a change from disabled to enabled, so a hacker already
            // inside the trigger is caught when the trap arms.
            CheckDanger();
        }

		/// <summary>Set the trapped state of the prefab.</summary>
		public void SetTrap(bool trapped)
		{
			// The enabled flag follows trapped even when SetTrapMaterial skips the visuals.
			enabled = trapped;
			SetTrapMaterial(trapped);
		}

		/// <summary>Set the trap material and visual informations.</summary>
		private void SetTrapMaterial(bool trapped)
		{
			// All five references are needed. If any is missing, the materials and icon color stay
			// as they are.
			if (!meshRend || !lineRend || !trapMaterial || !normalMat || !icon3D)
			{
				return;
			}

			if (trapped)
			{
				meshRend.material = trapMaterial;
				lineRend.material = trapMaterial;
				icon3D.SetDangerColor();
			}
			else
			{
				lineRend.material = normalMat;
				meshRend.material = normalMat;
				icon3D.StopDangerColor();
			}
		}

		/// <summary>Call scanner.</summary>
		private void CallScanner()
		{
			PCController _hacker = PlayerData.hacker;
			if (!_hacker || !(_hacker.Ai as PCHackerAI))
			{
				return;
			}
			// Only a walking hacker is exposed. Every other action state passes unseen.
			if ((_hacker.Ai as PCHackerAI).ActionState != PCHackerAI.AIState.Controlled)
			{
				return;
			}
			if (!_hacker.GetComponent<LastPlayerSighting>())
			{
				return;
			}

			// The sighting position is set before the event is raised, so listeners read the
			// hacker's current feet position.
			_hacker.GetComponent<LastPlayerSighting>().Position = _hacker.Ai.GetFeetPosition();
			GameEvents.TriggerPlayerInSight(PlayerData.hacker);
		}

		/// <summary>Is the player invisible?</summary>
		private bool IsInvisible(PCAction pcAct)
		{
			if (pcAct && pcAct.invisibilityRoutine != null)
			{
				return true;
			}
			return false;
		}

		/// <summary>Message when a collider is entering the collider.</summary>
		private void OnTriggerEnter(Collider other)
		{
			// An invisible hacker who enters is never stored, so becoming visible again inside the
			// trigger does not expose them.
			if (!other || IsInvisible(other.GetComponent<PCAction>()))
			{
				return;
			}

			if (other.GetComponent<PCHackerAI>())
			{
				m_hackerAI = other.GetComponent<PCHackerAI>();

				if (enabled)
				{
					CheckDanger();
				}
			}
		}

		/// <summary>Message when a collider is leaving the collider.</summary>
		private void OnTriggerExit(Collider other)
		{
			if (!other)
			{
				return;
			}
			if (other.GetComponent<PCHackerAI>())
			{
				// Any hacker leaving clears the reference.
				m_hackerAI = null;
			}
		}

		/// <summary>Check if hacker can be detected.</summary>
		private void CheckDanger()
		{
			// The scan runs only on the machine where the hacker is the local player.
			if (!m_hackerAI || !m_hackerAI.isLocalPlayer)
			{
				return;
			}
			CallScanner();
		}
	}
}
