using UnityEngine;
using dradelin.Core;
using dradelin.Game.Actors.PC;
using dradelin.Game.Utility;

namespace dradelin.Game.Objects
{
	/// <summary>Trigger that call stealth method when agent get in is sphere</summary>
	[AddComponentMenu("evlaVex/Objects/Stealth Trigger")]
	public class StealthTrigger : MonoBehaviour
	{
		/// <summary>Awake method of the StealthTrigger class.</summary>
		private void Awake()
		{
            // Both end events disable the trigger. Both are unsubscribed in OnDestroy.
            GameEvents.GameEnded += HandleGameEnd;
            GameEvents.EndMissionDialog += HandleGameEnd;
		}

		/// <summary>OnDestroy method of the StealthTrigger class.</summary>
		private void OnDestroy()
		{
            GameEvents.EndMissionDialog -= HandleGameEnd;
            GameEvents.GameEnded -= HandleGameEnd;
		}

        /// <summary>Disable components in "end mission" or at "game end".</summary>
        private void HandleGameEnd()
        {
            enabled = false;
        }

        /// <summary>Trigger stay on entered object</summary>
        private void OnTriggerStay(Collider other)
		{
			// Unity still sends trigger messages to disabled components, so this check is what
			// stops crouching after the game ends.
			if (!enabled)
			{
				return;
			}
			//Exit if not Player
			if (other.gameObject.layer != Singleton<Layers>.instance.player)
			{
				return;
			}

			//Exit if player is running.
			PCStealthAction _playerStlth = other.GetComponent<PCStealthAction>();
			if (_playerStlth == null || _playerStlth.isRunning)
			{
				return;
			}
			// This is sent every physics step while the agent stays inside, so the agent crouches
			// again after it stops running. If no receiver exists, nothing is reported.
			other.gameObject.SendMessage("DoActionCrouch", true, SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>Trigger exit on exited object</summary>
		private void OnTriggerExit(Collider other)
		{
			if (!enabled)
			{
				return;
			}
			//Exit if not Player
			if (other.gameObject.layer != Singleton<Layers>.instance.player)
			{
				return;
			}

			//Exit if not a stealth player.
			PCStealthAction _playerStlth = other.GetComponent<PCStealthAction>();
			// The agent stands up on exit even when running.
			if (_playerStlth == null)
			{
				return;
			}
			other.gameObject.SendMessage("DoActionCrouch", false, SendMessageOptions.DontRequireReceiver);
		}
	}
}
