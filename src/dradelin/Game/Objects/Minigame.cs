/*
 * Base component for per-player minigames. It subscribes to the game start and pause events, and
 * on game start it finds the owning PCController and that controller's MinigameHandler. It holds
 * the completed and failed flags, the duration and the pause state that subclasses read, and it
 * passes progress to the handler through ProgressionUpdate.
 */
using UnityEngine;
using dradelin.Game.Inputs;
using dradelin.Core;
using dradelin.Engine.Actors.PC;

namespace dradelin.Game.Objects
{
	[AddComponentMenu("xlDev/Objects/Minigame")]
	public class Minigame : MonoBehaviour
	{
		#region Defines
		public enum MinigameType{
			InputCombo,
			InputSpam
		}

		#endregion
		
		#region Public variables
		public MinigameType minigameType;
		public PCHud hud;
		public MinigameHandler minigameHandler;

		protected bool m_paused = false;
		protected PCController m_pcCtrl = null;
		/// <summary>
		/// Stays at 0 until SetModifier is called.
		/// </summary>
		protected float m_modifier = 0f;
		protected string instruction = "SOLO MINIGAME INSTRUCTION";
		#endregion

		#region Properties

		#region Private Vars 
		#endregion
		
		#region Public Vars
		#endregion
		
		#region Private Get Set
		#endregion

		#endregion 
		
		#region Private Vars
		bool m_minigameCompleted = false;
		bool m_minigameFailed = false;
		#endregion
		#region Public Get Set
		public bool minigameCompleted
		{
			get { return m_minigameCompleted; }
			set { m_minigameCompleted = value; }
		}
		public bool minigameFailed
		{
			get { return m_minigameFailed; }
			set { m_minigameFailed = value; }
		}
		public float m_minigameDuration
		{
			get;
			set;
		}
		#endregion
		// Use this for initialization
		protected virtual void Awake()
		{
			// Subscribed in Awake and removed in OnDestroy; subclasses that override either must
			// call base.
			GameEvents.GameStarted += HandleGameStarted;
			GameEvents.GamePaused += HandleGamePaused;
		}

		/// <summary>
		/// Ignores pause events meant for another player's controller.
		/// </summary>
		void HandleGamePaused (bool paused, PCController pcCtrl)
		{
			if (pcCtrl != m_pcCtrl)
				return;

			m_paused = paused;
		}

		protected virtual void OnDestroy()
		{
			GameEvents.GamePaused -= HandleGamePaused;
			GameEvents.GameStarted -= HandleGameStarted;
		}

		/// <summary>
		/// Subclasses call this first because their checks depend on m_pcCtrl being set here.
		/// </summary>
		protected virtual void HandleGameStarted()
		{
			m_pcCtrl = GetComponentInParent<PCController>();
			if (!m_pcCtrl)
				return;
			minigameHandler = m_pcCtrl.GetComponentInChildren<MinigameHandler>();
		}

		#region Properties Methods
		#endregion
		#region Methods
		public virtual string GetMinigameInstruction()
		{
			return instruction;
		}
		public virtual void StartMinigame(MinigameSelection.MinigameDifficulty minigameDifficulty, float duration)
		{

		}

		public void SetModifier(float modifier)
		{
			m_modifier = modifier;
		}

		/// <summary>
		/// Negative progress and calls made before a handler is found are dropped.
		/// </summary>
		protected void ProgressionUpdate(float progress)
		{
			if (!minigameHandler || progress < 0)
				return;
            
			minigameHandler.HandleMinigameInput(progress);
            
		}
		#endregion
		
		#region Private Methods
		#endregion 
	} 
}
