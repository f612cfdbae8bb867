/*
 * Floating jail icon over a player's HUD marker that shows whether that player is free or jailed
 * and, while jailed, a countdown text. Start reads the marked player's role, colors the border,
 * background and arrow for it, and registers the icon on the JailManager of the
 * GameController-tagged object as its hacker or stealth icon. Callers then drive the Animator
 * through the "Free" and "inJail" triggers and set the timer text. The methods named for one role
 * return early unless the icon's role matches, except StealthCaught and StealthUncaught, which
 * have no role check.
 */
using UnityEngine;
using dradelin.Game;
using dradelin.Game.Actors.PC;
using dradelin.Game.GUI;
using dradelin.Game.Networking;
using UnityEngine.UI;
using dradelin.Engine.Actors.PC;

namespace dradelin.Game.GUI
{	
	/// <summary>
	/// Jail floating icon.
	/// </summary>
	[AddComponentMenu("xlDev/UI/HUD/HudJailIcon")]
	public class HudJailIcon : MonoBehaviour
	{
		public Text timerText;
		public Text playerName;
		public Image playerIcon;
		public Image border;
		public Image backGround;
		public Image Arrow;

        public Color hackerBorderColor;
        public Color hackerBGColor;
        public Color stealthBorderColor;
        public Color stealthBGColor;

		protected Animator anim;
		protected HudTarget m_hudTarget;
        protected JailManager m_JailMgr;

        /// <summary>
        /// True when the marker's viewer is the marked player itself.
        /// </summary>
        protected bool m_isSelf;

        public string player1Label = "Player 1";
        public string player2Label = "Player 2";

        /// <summary>
        /// Stays None when the target has no PCController or actions, and then every role-checked
        /// method does nothing.
        /// </summary>
        protected NetPlayer.PCRole role = NetPlayer.PCRole.None;
		// Use this for initialization
		void Start()
		{
			m_hudTarget = GetComponent<HudTarget>();
			// Nothing can be set up without a marked target, so the component disables itself.
			if(m_hudTarget == null || m_hudTarget.target == null)
			{
				this.enabled = false;
				return;
			}

            GameObject controller = GameObject.FindGameObjectWithTag("GameController");
            if (controller)
            {
                m_JailMgr = controller.GetComponent<JailManager>();
            }

            var PC = m_hudTarget.target.GetComponent<PCController>();
            // Returning here also skips the Animator lookup, so anim stays null, later triggers do
            // nothing and the timer text is not hidden.
            if (!PC) return;

            if (PC && PC.actions)
            {
                m_isSelf = (m_hudTarget.viewer == PC);
                role = PC.actions.role;

                if (role == NetPlayer.PCRole.Hacker)
                {
                    if (m_JailMgr)
                        m_JailMgr.hudHackerJailIcon = this;

                    if (playerIcon)
                        playerIcon.enabled = true;

                    if (border)
                        border.color = hackerBorderColor;

                    if (backGround)
                        backGround.color = hackerBGColor;

                    if (Arrow)
                        Arrow.color = hackerBorderColor;
                }
                if (role == NetPlayer.PCRole.Stealth)
                {
                    if (m_JailMgr)
                        m_JailMgr.hudStealthJailIcon = this;

                    if (playerIcon)
                        playerIcon.enabled = true;

                    // A stealth player's own icon starts hidden; StealthCaught shows it and
                    // StealthUncaught hides it again.
                    if (m_isSelf)
                        m_hudTarget.Hide();

                    if (border)
                        border.color = stealthBorderColor;

                    if (backGround)
                        backGround.color = stealthBGColor;

                    if (Arrow)
                        Arrow.color = stealthBorderColor;
                }
            }
            anim = GetComponent<Animator>();
            if (anim && anim.isActiveAndEnabled)
            {
                // Rebind resets the Animator's bindings and state, and then the "Free" trigger
                // sets the starting look.
                anim.Rebind();
                anim.SetTrigger("Free");
            }

            if (timerText != null)
				timerText.enabled = false;
		}
			
		/// <summary>
		/// With no role check, this triggers "Free" on whichever icon it is called on.
		/// </summary>
		public void StealthUncaught()
		{
			if(anim)
			{
				anim.SetTrigger("Free");
			}
			if(timerText != null)
				timerText.enabled = false;
            if (m_isSelf && m_hudTarget)
                m_hudTarget.Hide();

        }

        public void StealthCaught()
		{
            if (m_isSelf && m_hudTarget)
                m_hudTarget.Show();

            if (anim)
			{
				anim.SetTrigger("inJail");
			}
		}

        public void HideTimer()
        {
            if (timerText != null)
                timerText.enabled = false;
        }

        /// <summary>
        /// Start hides the timer text, and it stays hidden until the matching role's timer starts.
        /// </summary>
        public void StartStealthTimer()
		{
            if (role != NetPlayer.PCRole.Stealth)
                return;

            if (timerText != null)
                timerText.enabled = true;
		}

        public void UpdateStealthTimer(float timer)
        {
            if (role != NetPlayer.PCRole.Stealth)
                return;

            UpdateTimer(timer);
        }

        public void HackerUncaught()
        {
            if (role != NetPlayer.PCRole.Hacker)
                return;

            if (anim)
            {
                anim.SetTrigger("Free");
            }
            if (timerText != null)
                timerText.enabled = false;
        }

        public void HackerCaught()
        {
            if (role != NetPlayer.PCRole.Hacker)
                return;

            if (anim)
            {
                anim.SetTrigger("inJail");
            }
        }

        public void StartHackerTimer()
        {
            if (role != NetPlayer.PCRole.Hacker)
                return;

            if (timerText != null)
                timerText.enabled = true;
        }

        public void UpdateHackerTimer(float timer)
        {
            if (role != NetPlayer.PCRole.Hacker)
                return;

            UpdateTimer(timer);
        }

        public void UpdateTimer(float timer)
        {
            if (timerText == null)
                return;

            // One decimal place: 4.27 becomes "4.3". The decimal separator follows the current
            // culture.
            timerText.text = string.Format("{0:F1}", timer);
        }
    }	
}
