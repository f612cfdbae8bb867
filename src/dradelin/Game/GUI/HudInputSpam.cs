/*
 * Runs the HUD for a button-mashing minigame held in an InputSpam. Init starts the prompt
 * animation for the button the minigame uses, and the PressTrigger property gives that trigger
 * again wherever the prompt restarts. StartTimer and StartCompletionBar set flags and starting
 * values that Update then advances every frame: the timer counts m_MGDuration down, and the
 * progress bar shows actualCount over inputNeeded. Success and failure both switch the prompt to
 * its "Empty" trigger and close the minigame panel.
 */
using UnityEngine;
using System.Collections;
using dradelin.Game.Objects;
using UnityEngine.UI;
using DG.Tweening;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/HUD/HudInputSpam")]
    public class HudInputSpam : MonoBehaviour
    {
        /// <summary>
        /// Same origin and direction mapping as in the timer setup of StartTimer: Progress types
        /// fill up from 0 and Regress types drain from 1.
        /// </summary>
        public enum barProgression
        {
            L_Progress,
            L_Regress,
            R_Progress,
            R_Regress
        }

        public barProgression barProgressionType;

        public RectTransform rect;
        public Animator SpamAnim;
        public Image ProgressBar;
        public Image TimeRemainingBar;
        public HudActionPanelMinigames MGPanel;
        public GameObject awaitingGO;

        InputSpam m_inputSpam;

        Coroutine timerCoroutine;
        Coroutine completionCoroutine;

        /// <summary>
        /// Makes sure Update sends the button trigger only once after each start call.
        /// </summary>
        bool m_triggerSet = false;
        /// <summary>
        /// Set by StartTimer only after TimeRemainingBar has been checked for null, so Update can
        /// use the bar whenever this flag is true.
        /// </summary>
        bool m_startTimer;
        bool m_startCompletionBar;
        bool m_progress = true;
        /// <summary>
        /// Seconds left on the running timer, reset from m_minigameDuration by StartTimer.
        /// </summary>
        float m_MGDuration;

        /// <summary>
        /// Rebind resets the animator before the trigger, so the prompt starts clean. Nothing is
        /// triggered when the animator is inactive or the button is neither A nor X, although
        /// PressTrigger treats every non-A button as X.
        /// </summary>
        public void Init(InputSpam minigame)
        {
            if (minigame == null)
                return;

            m_inputSpam = minigame;
            if (rect == null)
                rect = transform as RectTransform;

            if (m_inputSpam.usedButton == InputSpam.UsedButton.A)
            {
                if (SpamAnim != null)
                {
                    if (SpamAnim.isActiveAndEnabled)
                    {
                        SpamAnim.Rebind();
                        SpamAnim.SetTrigger("PressA");
                    }
                }
            }
            else
            {
                if (m_inputSpam.usedButton == InputSpam.UsedButton.X)
                {
                    if(SpamAnim != null)
                    {
                        if (SpamAnim.isActiveAndEnabled)
                        {
                            SpamAnim.Rebind();
                            SpamAnim.SetTrigger("PressX");
                        }
                    }
                }
            }
        }

        void Start()
        {
            if (rect == null)
                rect = transform as RectTransform;
        }

        /// <summary>
        /// The prompt animation's trigger for the button Init chose.
        /// </summary>
        string PressTrigger
        {
            get { return m_inputSpam != null && m_inputSpam.usedButton == InputSpam.UsedButton.A ? "PressA" : "PressX"; }
        }

        /// <summary>
        /// Each time the object is enabled the prompt restarts on the animation of the button
        /// Init chose.
        /// </summary>
        void OnEnable()
        {
            if (SpamAnim)
            {
                if (SpamAnim.isActiveAndEnabled)
                {
                    SpamAnim.Rebind();
                    SpamAnim.SetTrigger(PressTrigger);
                }
            }
        }

        public void Update()
        {
            if (awaitingGO)
                awaitingGO.SetActive(false);
            // The timer advances only while the flag is set and time remains. Once m_MGDuration
            // drops to zero or below, the bar stays at its last fill.
            if(m_startTimer && m_MGDuration > 0)
            {
                // This return leaves Update entirely, so once the minigame ends with the timer
                // flag still set, the progress bar also stops updating.
                if (m_inputSpam.minigameCompleted || m_inputSpam.minigameFailed)
                    return;
                m_MGDuration -= Time.deltaTime;
                if (m_progress)
                {
                    TimeRemainingBar.fillAmount = ((m_inputSpam.m_minigameDuration - m_MGDuration) / m_inputSpam.m_minigameDuration);

                }
                else
                {
                    TimeRemainingBar.fillAmount = (m_MGDuration / m_inputSpam.m_minigameDuration);
                }
            }
            if (m_startCompletionBar)
            {
                // A zero inputNeeded leaves the fill unchanged. Otherwise 5 presses out of 20
                // gives 0.25.
                if (m_inputSpam.inputNeeded != 0)
                    ProgressBar.fillAmount = (float)m_inputSpam.actualCount / m_inputSpam.inputNeeded;
                if (!m_triggerSet && SpamAnim)
                {
                    SpamAnim.SetTrigger(PressTrigger);
                    m_triggerSet = true;
                }
                    
            }
        }

        void OnInputSpamGoodInput()
        {

        }

        /// <summary>
        /// Does the same as OnInputSpamFail. Neither one clears the timer or completion flags, and
        /// Update's timer branch stops through the minigame's own completed or failed state.
        /// </summary>
        public void OnInputSpamSuccess()
        {
            if (SpamAnim != null)
                SpamAnim.SetTrigger("Empty");
            if (completionCoroutine != null)
                StopCoroutine(completionCoroutine);
            if (timerCoroutine != null)
                StopCoroutine(timerCoroutine);
            if (MGPanel)
                MGPanel.CloseMGAnim();
        }

        public void OnInputSpamFail()
        {
            if (SpamAnim != null)
                SpamAnim.SetTrigger("Empty");
            if (completionCoroutine != null)
                StopCoroutine(completionCoroutine);
            if (timerCoroutine != null)
                StopCoroutine(timerCoroutine);
            if (MGPanel)
                MGPanel.CloseMGAnim();
        }

        public void StartTimer()
        {
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);
            if (TimeRemainingBar == null)
                return;
            if (SpamAnim)
                SpamAnim.SetTrigger(PressTrigger);
            // Clearing m_triggerSet lets Update send the button trigger once more after this start.
            m_triggerSet = false;
            m_startTimer = true;
            m_progress = true;
            if (barProgressionType == barProgression.L_Progress)
            {
                TimeRemainingBar.fillOrigin = (int)Image.OriginHorizontal.Left;
                TimeRemainingBar.fillAmount = 0;
                m_progress = true;
            }
            else if (barProgressionType == barProgression.L_Regress)
            {
                TimeRemainingBar.fillOrigin = (int)Image.OriginHorizontal.Right;
                TimeRemainingBar.fillAmount = 1;
                m_progress = false;
            }
            else if (barProgressionType == barProgression.R_Progress)
            {
                TimeRemainingBar.fillOrigin = (int)Image.OriginHorizontal.Right;
                TimeRemainingBar.fillAmount = 0;
                m_progress = true;
            }
            else if (barProgressionType == barProgression.R_Regress)
            {
                TimeRemainingBar.fillOrigin = (int)Image.OriginHorizontal.Left;
                TimeRemainingBar.fillAmount = 1;
                m_progress = false;
            }
            // With a duration of 10 and the bar in a progress mode, the fill reaches 0.5 after 5
            // seconds in Update.
            m_MGDuration = m_inputSpam.m_minigameDuration;
        }

        /// <summary>
        /// Only clears the flag, so the bar keeps its current fill and StartTimer later resets the
        /// remaining time.
        /// </summary>
        public void StopTimer()
        {
            m_startTimer = false;
        }

        /// <summary>
        /// Resets the fill to 0 and restarts the prompt; Update then shows the ratio on each frame
        /// after this.
        /// </summary>
        public void StartCompletionBar()
        {
            if(!gameObject.activeSelf)
                gameObject.SetActive(true);
            m_triggerSet = false;
            m_startCompletionBar = true;
            if (SpamAnim)
                SpamAnim.SetTrigger(PressTrigger);
            if (ProgressBar)
                ProgressBar.fillAmount = 0;
        }
        public void StopCompletionBar()
        {
            
            m_startCompletionBar = false;
            
        }
        /// <summary>
        /// Coroutine form of the progress fill that Update also computes. It uses the same guard
        /// against a zero inputNeeded.
        /// </summary>
        public IEnumerator CompletionCoroutine()
        {
            if (ProgressBar == null)
                yield break;
            ProgressBar.fillAmount = 0;
            while (!m_inputSpam.minigameCompleted || !m_inputSpam.minigameFailed)
            {
                if(m_inputSpam.inputNeeded != 0)
                    ProgressBar.fillAmount = (float)m_inputSpam.actualCount / m_inputSpam.inputNeeded;
                yield return null;
            }
        } 

        /// <summary>
        /// Coroutine form of the countdown that StartTimer sets up for Update: same origin setup,
        /// ending when time runs out or the minigame reports completion or failure.
        /// </summary>
        IEnumerator TimerCoroutine()
        {
            if (TimeRemainingBar == null)
                yield break;

            bool progress = true;
            if (barProgressionType == barProgression.L_Progress)
            {
                TimeRemainingBar.fillOrigin = (int)Image.OriginHorizontal.Left;
                TimeRemainingBar.fillAmount = 0;
                progress = true;
            }
            else if (barProgressionType == barProgression.L_Regress)
            {
                TimeRemainingBar.fillOrigin = (int)Image.OriginHorizontal.Right;
                TimeRemainingBar.fillAmount = 1;
                progress = false;
            }
            else if (barProgressionType == barProgression.R_Progress)
            {
                TimeRemainingBar.fillOrigin = (int)Image.OriginHorizontal.Right;
                TimeRemainingBar.fillAmount = 0;
                progress = true;
            }
            else if (barProgressionType == barProgression.R_Regress)
            {
                TimeRemainingBar.fillOrigin = (int)Image.OriginHorizontal.Left;
                TimeRemainingBar.fillAmount = 1;
                progress = false;
            }
            float duration = m_inputSpam.m_minigameDuration;
            while (duration > 0)
            {
                if (m_inputSpam.minigameCompleted || m_inputSpam.minigameFailed)
                    yield break;
                duration -= Time.deltaTime;
                if (progress)
                {
                    TimeRemainingBar.fillAmount = ((m_inputSpam.m_minigameDuration - duration) / m_inputSpam.m_minigameDuration);

                }
                else
                {
                    TimeRemainingBar.fillAmount = (duration / m_inputSpam.m_minigameDuration);
                }
                yield return null;
            }
        }
    }

}
