/*
 * Runs a countdown timer on the HUD, optionally pinned over a world position. It coordinates
 * several Animators (the panel, the feedback and the stealth and hacker icons) through opening,
 * win or loss, and closing. StartChrono sets the remaining time and enables the component, and
 * Update then counts down and formats the label. Either expiry or an external StopChrono launches
 * StopChronoCoroutine, which plays the ending, waits endAnimDelay and resets the icons. A non-null
 * m_stopChronoCoroutine marks an ending in progress, so only one ending is started. The component
 * also labels the two players by role and fills per-player minigame progress bars.
 */
using UnityEngine;
using System.Collections;
using dradelin.Engine.GUI;
using UnityEngine.UI;
using UnityEngine.Serialization;
using dradelin.Game.ExternalFiles;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/HUD/HudAlarmChrono")]
    public class HudAlarmChrono : HUDElement
    {
        public Text chronoLabel;
        public Text player1Label;
        public Text player2Label;
        public Animator anim;

        public Animator stealthAnim;
        public Animator hackerAnim;

        /// <summary>
        /// Feedback animator driven by the "Chrono", "Deploy" and "Idle" triggers and the two bar
        /// booleans.
        /// </summary>
        public Animator animFeedbackAnim;

        /// <summary>
        /// World-space offset added after m_position is projected into the GUI camera's space.
        /// </summary>
        public Vector3 positionOffset = Vector3.zero;
        private Vector3 m_position;

        #region minigame_progress_bar
        [FormerlySerializedAs("hackerProgressBar")]
        public Image Player1ProgressBar;
        [FormerlySerializedAs("stealthProgressBar")]
        public Image Player2ProgressBar;
        #endregion minigame_progress_bar
        

        private bool updatePosition = false;

        private Coroutine m_stopChronoCoroutine;

        #region Timer_Management
        /// <summary>
        /// Seconds between the Win or Loose trigger and the Close trigger.
        /// </summary>
        public float endAnimDelay = 2;
        /// <summary>
        /// Remaining time in seconds, set by StartChrono and reduced each frame.
        /// </summary>
        private float m_currentTime;
        private int seconds;
        private int miliseconds;
        #endregion timer management

        // Use this for initialization
        void Start()
        {
            InitLabels();

            // Starts disabled so Update does not count down until StartChrono enables the
            // component.
            enabled = false;
        }

        // Update is called once per frame
        void Update()
        {
            if (!enabled)
            {
                return;
            }

            // While the ending coroutine runs, the timer neither moves nor updates its label.
            if (m_stopChronoCoroutine != null)
            {
                return;
            }

            if (updatePosition)
            {
                // Projects the world point through the inherited main camera into viewport
                // coordinates, then back out through the GUI camera, so the chrono follows that
                // point on screen.
                this.transform.position = guiCamera.ViewportToWorldPoint(mainCamera.WorldToViewportPoint(m_position)) + positionOffset;
            }

            m_currentTime -= Time.deltaTime;
            if (m_currentTime < 0 && m_stopChronoCoroutine == null)
            {
                // Time ran out; this is the loss path, handled the same way as StopChrono(false).
                m_stopChronoCoroutine = StartCoroutine(StopChronoCoroutine(false));
            }
            else
            {
                // The label shows whole seconds and the last two digits of the millisecond count.
                // For example, 12.345 gives seconds 12 and milliseconds 12345 % 100 = 45, so the
                // label reads "12:45".
                seconds = ((int)m_currentTime % 60);
                miliseconds = ((int)(m_currentTime * 1000));
                miliseconds = (miliseconds % 100);
                chronoLabel.text = string.Format("{0:00}:{1:00}", seconds, miliseconds);
            }
        }

        public void StartChrono(float duration)
        {
            updatePosition = false;
            m_currentTime = duration;
            if (anim)
            {
                anim.SetTrigger("Open");
            }
            if (animFeedbackAnim)
            {
                animFeedbackAnim.SetTrigger("Chrono");
            }
            if (stealthAnim)
            {
                stealthAnim.SetTrigger("Highlighted");
            }
            if (hackerAnim)
            {
                hackerAnim.SetTrigger("Highlighted");
            }
            enabled = true;
        }

        /// <summary>
        /// Same as the other overload, but keeps the chrono over the world position pos each frame
        /// and adds the "ChronoSize" trigger.
        /// </summary>
        public void StartChrono(Vector3 pos, float duration)
        {
            updatePosition = true;
            m_currentTime = duration;
            if (anim)
            {
                anim.SetTrigger("Open");
                anim.SetTrigger("ChronoSize");
            }
            if (animFeedbackAnim)
            {
                animFeedbackAnim.SetTrigger("Chrono");
            }
            m_position = pos;
            if (stealthAnim)
            {
                stealthAnim.SetTrigger("Highlighted");
            }
            if (hackerAnim)
            {
                hackerAnim.SetTrigger("Highlighted");
            }
            enabled = true;
        }


        public void StopChrono(bool win)
        {
            // Does nothing unless a countdown is running, because the component is disabled before
            // StartChrono and again once an ending begins.
            if (!isActiveAndEnabled)
            {
                return;
            }
            if (m_stopChronoCoroutine == null)
            {
                m_stopChronoCoroutine = StartCoroutine(StopChronoCoroutine(win));
            }
        }

        private IEnumerator StopChronoCoroutine(bool win)
        {
            // Guards against ending twice; in the normal flow enabled is still true here.
            if (!enabled)
            {
                yield break;
            }
            updatePosition = false;
            // Disabling stops Update but not this coroutine, which keeps running while the
            // GameObject stays active.
            enabled = false;
            if (anim && win)
            {
                anim.SetTrigger("Win");
            }
            if (anim && !win)
            {
                // On loss the label is set to zero whatever time remained, since Update stops
                // writing it once time drops below zero.
                chronoLabel.text = "00:00";
                anim.SetTrigger("Loose");
            }

            yield return new WaitForSeconds(endAnimDelay);
            if (anim)
            {
                anim.SetTrigger("Close");
            }
            if (stealthAnim)
            {
                stealthAnim.SetTrigger("Normal");
            }
            if (hackerAnim)
            {
                hackerAnim.SetTrigger("Normal");
            }
            if (animFeedbackAnim)
            {
                animFeedbackAnim.SetTrigger("Idle");
            }
            // The stealth and hacker icons get "Normal" and then "Disabled" in the same frame.
            if (stealthAnim)
            {
                stealthAnim.SetTrigger("Disabled");
            }
            if (hackerAnim)
            {
                hackerAnim.SetTrigger("Disabled");
            }
            // Clearing the handle lets a later StartChrono and StopChrono cycle start a new
            // ending.
            m_stopChronoCoroutine = null;
        }

        public void InitLabels()
        {
            if (!player1Label || !player2Label)
            {
                return;
            }

            // Label order follows which role is player 1, and the texts come from the external tag
            // lookup.
            if (PlayerData.IsPlayer1(PlayerData.stealth))
            {
                player1Label.text = ExternalFilesManager.FindTextFromTag("MAIN_MENU_STEALTH_AGENT");
                player2Label.text = ExternalFilesManager.FindTextFromTag("MAIN_MENU_HACKER");
            }
            else
            {
                player1Label.text = ExternalFilesManager.FindTextFromTag("MAIN_MENU_HACKER");
                player2Label.text = ExternalFilesManager.FindTextFromTag("MAIN_MENU_STEALTH_AGENT");
            }
        }

        public void StealthActivation()
        {
            if (stealthAnim)
            {
                stealthAnim.SetTrigger("Pressed");

            }
        }

        public void HackerActivation()
        {
            if (hackerAnim)
            {
                hackerAnim.SetTrigger("Pressed");
            }
        }

        public void StartMinigame(bool isPlayer1)
        {
            if (!animFeedbackAnim)
            {
                return;
            }

            animFeedbackAnim.SetTrigger("Deploy");

            // The player 1 flag drives the "BarHacker" bool and player 2 drives "BarStealthAgent";
            // StopMinigame clears the same bool.
            if (isPlayer1)
            {
                animFeedbackAnim.SetBool("BarHacker", true);
            }
            else
            {
                animFeedbackAnim.SetBool("BarStealthAgent", true);
            }
        }

        public void StopMinigame(bool isPlayer1)
        {
            if (!animFeedbackAnim)
            {
                return;
            }

            animFeedbackAnim.SetTrigger("Idle");

            if (isPlayer1)
            {
                animFeedbackAnim.SetBool("BarHacker", false);
            }
            else
            {
                animFeedbackAnim.SetBool("BarStealthAgent", false);
            }
        }


        public void SetProgressBar(float value, bool isPlayer1)
        {
            // Clamps to the 0–1 range used by Image.fillAmount, so 1.3 becomes 1 and -0.2 becomes
            // 0.
            if (value < 0)
                value = 0;
            if (value > 1)
                value = 1;

            if (isPlayer1 && Player1ProgressBar)
            {
                Player1ProgressBar.fillAmount = value;

            }
            else if (!isPlayer1 && Player2ProgressBar)
            {
                Player2ProgressBar.fillAmount = value;
            }
        }
    }
}
