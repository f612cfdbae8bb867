/*
 * Drives a gear icon, a timed fill bar and an alert animation on one player's HUD marker. It
 * registers itself as the hudMedalProgress of that player's hacker or stealth action object, so
 * that object can call it. Start decides whether the marked player has the stealth role. That flag
 * then filters the calls: NotifyAction and the three state setters act only on this bar's own
 * role, while the escort and escape events act only on the other role. NotifyAction keeps the
 * handle of its latest coroutine, which either fills the bar or hides the gear after a delay.
 * Alert states reach the animator as the "Feedback" integer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using dradelin.Engine.Actors.PC;
using dradelin.Game.Actors.PC;
using dradelin.Game.GUI;
using dradelin.Game.Networking;
using dradelin.Game;

namespace dradelin.Engine.Objects
{

    [AddComponentMenu("xlDev/Objects/HudMedalProgressBar")]
    public class HudMedalProgressBar : MonoBehaviour
    {
        public GameObject progressBarGO;
        public GameObject GearGO;
        public Image progressBar;
        public Text deviceText;

        public Color backgroundColor;
        public Color borderColor;
        public Color itemColor;

        public Image[] backgroundElements;
        public Image[] borderElements;
        public Image[] itemElements;

        public Animator MedalProgressAnim;

        /// <summary>
        /// Start sets at most one of these two, when it registers the bar as that action's
        /// hudMedalProgress.
        /// </summary>
        private PCHackerAction m_hackerAction;
        private PCStealthAction m_stealthAction;
        /// <summary>
        /// Handle of the latest coroutine NotifyAction started, either FillProgressCR or
        /// PrintGearCR, so a later call can stop it.
        /// </summary>
        private Coroutine m_fillProgressCR;
        private HudTarget m_hudTarget;
        /// <summary>
        /// True when the marked player's role is Stealth. It stays false if the target has no
        /// PCController or actions.
        /// </summary>
        private bool m_isStealth;
        private PCController pcController;

        #region Unity callbacks
        /// <summary>
        /// The handlers are subscribed before the early return, so they stay attached even when no
        /// HudTarget is found; OnDestroy removes them.
        /// </summary>
        void Start()
        {
            GameEvents.PlayerEscorted += HandlePlayerEscorted;
            GameEvents.PlayerEscaped += HandlePlayerEscaped;
            SetColors();


            m_hudTarget = GetComponentInParent<HudTarget>();
            if (m_hudTarget == null || m_hudTarget.target == null)
                return;

            pcController = m_hudTarget.target.GetComponent<PCController>();
            if (pcController && pcController.actions)
            {
                if (pcController.actions.role == NetPlayer.PCRole.Stealth)
                    m_isStealth = true;
                else
                    m_isStealth = false;
            }

            // Outside local multiplayer, a bar for a non-stealth player attaches to the hacker's
            // action, and a bar for a stealth player attaches to the stealth action.
            if (!PlayerData.IsLocalMultiplayer())
            {
                if (PlayerData.hacker && PlayerData.hacker.actions && !m_isStealth)
                {
                    m_hackerAction = PlayerData.hacker.actions as PCHackerAction;
                    m_hackerAction.hudMedalProgress = this;
                }
                else if (PlayerData.stealth && PlayerData.stealth.actions && m_isStealth)
                {
                    m_stealthAction = PlayerData.stealth.actions as PCStealthAction;
                    m_stealthAction.hudMedalProgress = this;
                }
                else
                {
                    Debug.LogWarning("PLAYER ACTION COULDN'T BE FOUND");
                }
            }
            else
            {
                // In local multiplayer the bar attaches only when it marks the other player: the
                // stealth viewer's bar on the hacker, or the hacker viewer's bar on the stealth
                // player. Any other combination leaves both action fields null.
                if (m_hudTarget.viewer == PlayerData.stealth && pcController == PlayerData.hacker)
                {
                    m_hackerAction = PlayerData.hacker.actions as PCHackerAction;
                    m_hackerAction.hudMedalProgress = this;
                }
                else if (m_hudTarget.viewer == PlayerData.hacker && pcController == PlayerData.stealth)
                {
                    m_stealthAction = PlayerData.stealth.actions as PCStealthAction;
                    m_stealthAction.hudMedalProgress = this;
                }
            }
        }
        private void OnDestroy()
        {
            GameEvents.PlayerEscorted -= HandlePlayerEscorted;
            GameEvents.PlayerEscaped -= HandlePlayerEscaped;
        }

        void Update()
        {

        }

        /// <summary>
        /// Stops the running coroutine; the bar and gear objects keep whatever active state they
        /// had.
        /// </summary>
        private void OnDisable()
        {
            StopAllCoroutines();
        }
        #endregion


        /// <summary>
        /// isStealth names the caller's role, so a call meant for the other player's bar is
        /// ignored. With doEnable the gear shows, and then either the bar fills over delay seconds
        /// or the gear hides after delay seconds. Without doEnable the bar is emptied and both
        /// objects are hidden.
        /// </summary>
        public void NotifyAction(bool doEnable, bool progressNeeded, float delay, bool isStealth)
        {
            if (isStealth != m_isStealth)
                return;

            if (doEnable)
            {
                if (GearGO)
                    GearGO.SetActive(true);

                if (progressNeeded)
                {
                    m_fillProgressCR = StartCoroutine(FillProgressCR(delay));
                }
                else
                {
                    // The gear-only path hides the bar and stops any running fill first, so a
                    // half-filled bar does not stay on screen.
                    progressBarGO.SetActive(false);
                    if (m_fillProgressCR != null)
                        StopCoroutine(m_fillProgressCR);

                    m_fillProgressCR = StartCoroutine(PrintGearCR(delay));
                }
            }
            else
            {
                if (progressBar)
                {
                    progressBar.fillAmount = 0;
                }

                progressBarGO.SetActive(false);
                if (m_fillProgressCR != null)
                    StopCoroutine(m_fillProgressCR);
                m_fillProgressCR = null;

                if (GearGO)
                    GearGO.SetActive(false);
            }
        }


        public void SetAlert(PCController player)
        {
            if (!player)
                return;


            // Only events for this bar's own role pass, in this method and the setters below;
            // the escort and escape handlers pass only the other role's events.
            if (player.actions.role == NetPlayer.PCRole.Stealth && !m_isStealth)
                return;

            if (player.actions.role == NetPlayer.PCRole.Hacker && m_isStealth)
                return;

            // Feedback 1 is the same value the escort handler sends; SetSuspicious sends 2, and
            // SetNormalState and the escape handler send 0.
            SetAnimAlert(1);
        }
        public void SetSuspicious(PCController player)
        {
            if (!player)
                return;


            if (player.actions.role == NetPlayer.PCRole.Stealth && !m_isStealth)
                return;

            if (player.actions.role == NetPlayer.PCRole.Hacker && m_isStealth)
                return;

            SetAnimAlert(2);
        }
        public void SetNormalState(PCController player)
        {
            if (!player)
                return;

            if (player.actions.role == NetPlayer.PCRole.Stealth && !m_isStealth)
                return;

            if (player.actions.role == NetPlayer.PCRole.Hacker && m_isStealth)
                return;

            SetAnimAlert(0);
        }

        /// <summary>
        /// Called from Start to tint each listed image with its group's color; null array entries
        /// are skipped.
        /// </summary>
        private void SetColors()
        {
            foreach (Image i in backgroundElements)
            {
                if (i)
                    i.color = backgroundColor;
            }

            foreach (Image i in borderElements)
            {
                if (i)
                    i.color = borderColor;
            }

            foreach (Image i in itemElements)
            {
                if (i)
                    i.color = itemColor;
            }
        }

        private IEnumerator FillProgressCR(float delay)
        {

            // A zero or negative delay would divide by zero in the fill ratio, so in that case the
            // bar is never shown.
            if (delay <= 0 || !progressBar || !progressBarGO)
                yield break;

            progressBarGO.SetActive(true);

            float timer = 0;
            while (timer < delay)
            {
                // Fill is elapsed time over delay: with delay 2 and 0.5 s elapsed, the bar is at
                // 0.25. The ratio is written before the timer advances, so it stays below 1, and
                // the bar remains visible when the loop ends.
                progressBar.fillAmount = timer / delay;
                timer += Time.deltaTime;
                yield return null;
            }

        }

        private IEnumerator PrintGearCR(float delay)
        {
            if (delay <= 0)
            {
                if (GearGO)
                {
                    GearGO.SetActive(false);
                }
                yield break;
            }

            float timer = 0;
            while (timer < delay)
            {
                timer += Time.deltaTime;
                yield return null;
            }

            if (GearGO)
            {
                GearGO.SetActive(false);
            }
        }

        private void SetAnimAlert(int state)
        {
            if (!MedalProgressAnim)
                return;

            MedalProgressAnim.SetInteger("Feedback", state);
        }

        #region Gameevents
        private void HandlePlayerEscorted(PCController player, Engine.Actors.ActorController actor)
        {
            if (!player)
                return;

            if (player.actions.role == NetPlayer.PCRole.Stealth && m_isStealth)
                return;

            if (player.actions.role == NetPlayer.PCRole.Hacker && !m_isStealth)
                return;

            //ALERT FEEDBACK | OTHER PLAYER ESCORTED HIS TRAGET
            if (pcController != player)
            {
                // Example: on a stealth player's bar, a hacker's escort event sets Feedback 1
                // unless that hacker is the bar's own target.
                SetAnimAlert(1);
            }
        }

        private void HandlePlayerEscaped(PCController player)
        {
            if (!player)
                return;

            if (player.actions.role == NetPlayer.PCRole.Stealth && m_isStealth)
                return;

            if (player.actions.role == NetPlayer.PCRole.Hacker && !m_isStealth)
                return;


            if (pcController != player)
            {
                // An escape by the other-role player puts Feedback back to 0.
                SetAnimAlert(0);
            }
        }
        #endregion
    }
}
