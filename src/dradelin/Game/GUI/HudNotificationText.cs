/*
 * Plays HUD notifications by setting named Animator triggers, and each Set method does nothing
 * without an animator. Start falls back to an Animator on the same object. PrintObjective stores a
 * value that Update formats into objectiveText every frame, using the label's first text as the
 * format string.
 */
using UnityEngine;
using UnityEngine.UI;
using dradelin.Game.ExternalFiles;
using dradelin.Game.Inputs;
using dradelin.Core;
using dradelin.Engine.GUI;
using dradelin.Engine.Actors.PC;
using dradelin.Game.Networking;

namespace dradelin.Game.GUI
{
	[AddComponentMenu("xlDev/UI/HUD/HudNotificationText")]
	public class HudNotificationText : HUDElement
	{

		public Animator animator;
		public Text objectiveText;
		
		private int m_objective;
		private string m_objectiveFormat;
		
		// Use this for initialization
		void Start ()
		{
			if (animator == null)
			{
				animator = GetComponent<Animator>();
			}
		}
		
		// Update is called once per frame
		void Update ()
		{
			if (objectiveText)
			{
				// The original text is kept as the format string, so its "{0}" placeholder
				// stays available for later objective values.
				objectiveText.text = string.Format(m_objectiveFormat ?? (m_objectiveFormat = objectiveText.text), m_objective);
			}
		}

		/// <summary>
		/// Left empty, so this element does nothing when the mission ends.
		/// </summary>
		protected override void HandleMissionEnd(bool win)
		{

		}

		public void SetCaught()
		{
			if (animator != null)
			{
				animator.SetTrigger("Caught");
			}
		}

		public void SetMateCaught()
		{
			if (animator != null)
			{
				animator.SetTrigger("SaveMate");
			}
		}

		public void SetFailed()
		{
			if (animator != null)
			{
				animator.SetTrigger("Failed");
			}
		}

		public void SetComplete()
		{
			if (animator != null)
			{
				animator.SetTrigger("Complete");
			}
		}
		
		public void SetAlert()
		{
			if (animator != null)
			{
				animator.SetTrigger("Alert");
			}
		}
		
		public void SetEmpty()
		{
			if (animator != null)
			{
				animator.SetTrigger("Empty");
			}
		}

		public void PrintObjective(int value)
		{
			if (animator != null)
			{
				animator.SetTrigger("Objectif");
				// The value is stored only when an animator exists, so without one the shown
				// number does not change.
				m_objective = value;
				
				if (objectiveText)
				{
					// Uses the same cached format as Update. A format with no {0} just shows its
					// text unchanged.
					objectiveText.text = string.Format(m_objectiveFormat ?? (m_objectiveFormat = objectiveText.text), m_objective.ToString());
				}
			}
		}
		
		public void SetAlarmTriggered()
		{
			if (animator != null)
			{
				animator.SetTrigger("AlarmTriggered");
			}
		}
	}
} //namespace
