using UnityEngine;

using dradelin.Engine.Actors.PC;
using dradelin.Game.GUI;

namespace dradelin.Game.Skills
{
	/// <summary>
	/// A skill the player fires: OnActivate is the player's use, OnNetActivation runs on every peer
	/// when the activation comes back through PCAction.ActivateSkill, OnSkillEnd when its effect is
	/// over. The player's skill bar follows both.
	/// </summary>
	[AddComponentMenu("xlDev/Skills/ActiveSkill")]
	public class ActiveSkill : SkillBase
	{
		protected PCController m_pcCtrl = null;
		protected PCAction m_pcAction = null;

		public virtual void Awake()
		{
			GameEvents.GameStarted += HandleGameStarted;
		}

		public virtual void OnDestroy()
		{
			GameEvents.GameStarted -= HandleGameStarted;
		}

		/// <summary>
		/// The skill must sit under the player's PCController, as for PassiveSkill.
		/// </summary>
		protected virtual void HandleGameStarted()
		{
			m_pcCtrl = GetComponentInParent<PCController>();

			if (m_pcCtrl)
			{
				m_pcAction = m_pcCtrl.actions;
			}
		}

		/// <summary>
		/// The use of the skill: the skill bar shows it.
		/// </summary>
		public virtual void OnActivate()
		{
			HudSkillBar skillBar = SkillBar;
			if (skillBar)
			{
				skillBar.OnSkillActivation(this);
			}
		}

		/// <summary>
		/// Where a skill starts its effect on every peer; the base has none.
		/// </summary>
		public virtual void OnNetActivation()
		{
		}

		/// <summary>
		/// The effect is over: the skill bar greys the skill out.
		/// </summary>
		protected void OnSkillEnd()
		{
			HudSkillBar skillBar = SkillBar;
			if (skillBar)
			{
				skillBar.OnSkillEnd(this);
			}
		}

		private HudSkillBar SkillBar
		{
			get
			{
				if (!m_pcAction || m_pcAction.passiveSkillUpgrade == null)
				{
					return null;
				}
				return m_pcAction.passiveSkillUpgrade.skillHud;
			}
		}
	}
}
