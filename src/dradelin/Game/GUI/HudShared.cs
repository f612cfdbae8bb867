/*
 * Drives the shared HUD: an objective counter, progress bars, a running mm:ss timer and score
 * pop-ups. Each frame, Update reads the tag-found ObjectiveManager's score and target and turns
 * them into a fill ratio. When that ratio changes, the main and reversed bars snap to it at once,
 * while a coroutine eases the late bar toward it. PlayScoreAnim takes a free pooled pop-up object
 * for the fixed score display. When given a world position, it also shows a pop-up anchored there,
 * or in local multiplayer hands that position to each role's own HUD widget.
 */
using System.Collections;
using dradelin.Core;
using dradelin.Engine.Actors.PC;
using dradelin.Game.Skills;
using UnityEngine;
using UnityEngine.UI;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/HUD/HudShared")]
    public class HudShared : Engine.GUI.HUDElement
    {
        #region inspector

        /// <summary>
        /// Found in Start through the object tagged "GameController". Update does nothing while it
        /// is null.
        /// </summary>
        ObjectiveManager objective;

        [Space(7)]
        [Header("Progress Bar")]
        public Image[] progressionBar;
        public Image[] lateProgressionBar;
        public Image[] reversedProgressionBar;
        /// <summary>
        /// Seconds the late bar takes to ease from the previous ratio to the new one.
        /// </summary>
        public float progressBarUpDuration = 1f;

        public Text completionLabel;

        public Text[] scoreLabels;
        [Header("Score up")]
        [Space(7)]
        public float scoreUpDuration = 1f;
        public GameObject[] scoreUpObjects;
        public float snapScoreUpDuration = 1.5f;
        /// <summary>
        /// Pool for pop-ups pinned over a world position. The first inactive entry is used, so if
        /// all are active no pinned pop-up is shown.
        /// </summary>
        public GameObject[] SnappedScoreUpObjects;

        /// <summary>
        /// World-space offset added to a pinned pop-up's position, and passed on to the per-role
        /// widgets.
        /// </summary>
        public Vector3 offset = Vector3.zero;

        public Color defaultColor = Color.white;
        public Color negativeColor = Color.red;

        public Text timerText;

        public HudJailIcon hudJailIcon;

        public Animator scoreBarAnim;

        public Animator scoreUpAnim;
        #endregion inspector

        public float time { get; set; }

        /// <summary>
        /// Holds the last fill ratio applied to the bars, not a raw score. Update compares against
        /// it to detect a change.
        /// </summary>
        float m_dataScore;
        int minutes;
        int seconds;

        /// <summary>
        /// Handle to the running late-bar coroutine. It is kept so a new change can stop the old
        /// easing before starting another.
        /// </summary>
        Coroutine m_updateLateScoreBar;

        void Start()
        {
            m_updateLateScoreBar = null;
            m_dataScore = 0f;
            // Assumes an object tagged "GameController" with an ObjectiveManager exists. Otherwise
            // this line throws before the rest of Start runs.
            objective = GameObject.FindGameObjectWithTag("GameController").GetComponent<ObjectiveManager>();
            if (!pcCtrl)
                pcCtrl = PlayerData.GetPlayerControllerById(PCController.PlayerId.Player1);
            if (progressionBar == null)
                Debug.Log("progressionBar is null");
            else
            {
                foreach (Image bar in progressionBar)
                    bar.fillAmount = 0f;
            }

            if (timerText == null)
                Debug.Log("timerText is null");
            else
            {
                timerText.text = "00:00";
                time = 0;
            }

            if (completionLabel == null)
                Debug.Log("completionLabel is null");
            else
                completionLabel.text = objective.dataScore + " / " + objective.dataObjective;

            if (hudJailIcon == null)
                hudJailIcon = GetComponentInChildren<HudJailIcon>();

            UpdateScore(0);

            SetProgressBars(progressionBar, 0f);
            SetProgressBars(lateProgressionBar, 0f);
            // Reversed bars take 1 - value, so at start they show full while the other bars show
            // empty.
            SetProgressBars(reversedProgressionBar, 0f, true);
        }

        void Update()
        {
            if (objective == null)
                return;

            if (completionLabel != null)
                completionLabel.text = objective.dataScore + " / " + objective.dataObjective;

            // Ratio of collected to required, e.g. 3 of 4 gives 0.75. The reversed bar then fills
            // to 0.25.
            float forProgress = ((float)objective.dataScore / (float)objective.dataObjective);
            if (m_dataScore != forProgress)
            {
                SetProgressBars(progressionBar, forProgress);
                SetProgressBars(reversedProgressionBar, forProgress, true);
                if (m_updateLateScoreBar != null)
                {
                    StopCoroutine(m_updateLateScoreBar);
                    m_updateLateScoreBar = null;
                }
                // The easing starts from the previous target ratio, not from wherever a stopped
                // coroutine had left the late bar.
                m_updateLateScoreBar = StartCoroutine(UpdateLateScoreBar(m_dataScore, forProgress));
                m_dataScore = forProgress;
            }
            Timer();
        }

        IEnumerator UpdateLateScoreBar(float from, float to)
        {
            float timer = 0f;
            // Lerp parameter runs from 0 up to just under 1. The line after the loop sets the
            // exact final value.
            while (timer < progressBarUpDuration)
            {
                SetProgressBars(lateProgressionBar, Mathf.Lerp(from, to, timer / progressBarUpDuration));
                timer += Time.deltaTime;
                yield return null;
            }
            SetProgressBars(lateProgressionBar, to);
            m_updateLateScoreBar = null;
        }

        void SetProgressBars(Image[] bars, float value, bool reversed = false)
        {
            // Only the first image's type is checked. Null entries later in the array are skipped.
            if (bars != null && bars.Length > 0 && bars[0].type == Image.Type.Filled)
            {
                foreach (var bar in bars)
                    if (bar != null)
                        bar.fillAmount = (reversed ? (1f - value) : value);
            }
        }
		
        void Timer()
        {
            time += Time.deltaTime;
            // Example: time 125.7 gives minutes 2 and seconds 5, shown as "02:05". Minutes are not
            // capped at 59.
            minutes = (int)(time / 60);
            seconds = ((int)time) % 60;
            if (timerText != null)
                timerText.text = string.Format("{0:00}", minutes) + ":" + string.Format("{0:00}", seconds);
        }

        public void UpdateScore(int score)
        {
            foreach (Text lbl in scoreLabels)
                if (lbl != null)
                    lbl.text = score.ToString();
        }

        public void PlayScoreBarAnimation()
        {
            if (scoreBarAnim)
                scoreBarAnim.SetTrigger("ScoreUp");
        }

        public void PlayScoreAnim(int scoreUp, int totalScore, Vector3 targetPos)
        {
            if (scoreUpObjects == null)
                return;
            foreach (GameObject go in scoreUpObjects)
            {
                // Coroutines need an active, enabled behaviour, so no pop-up starts while this HUD
                // is disabled.
                if (go != null && !go.activeSelf && isActiveAndEnabled)
                {
                    StartCoroutine(ScoreUpCoroutine(go, scoreUp, totalScore));
                    break;
                }
            }
            // A zero vector means "no world position", so only the fixed pop-up runs.
            if (targetPos != Vector3.zero)
            {
                if ((PlayerData.IsLocalMultiplayer()) == false)
                {
                    if (pcCtrl)
                    {
                        // Camera pair taken from the player controller. SnappedScoreUpCoroutine
                        // reads both fields every frame.
                        mainCamera = pcCtrl.MainCamera;
                        guiCamera = pcCtrl.HudCamera;

                        foreach (GameObject go in SnappedScoreUpObjects)
                        {
                            if (go != null && go.activeSelf == false && isActiveAndEnabled)
                            {
                                StartCoroutine(SnappedScoreUpCoroutine(go, targetPos, scoreUp, totalScore));
                                break;
                            }
                        }
                    }
                }
                else
                {
                    if (PlayerData.stealth && PlayerData.stealth.hud && PlayerData.stealth.hud.widget)
                        PlayerData.stealth.hud.widget.ScoreUp(targetPos, offset, scoreUp, totalScore);
                    if (PlayerData.hacker && PlayerData.hacker.hud && PlayerData.hacker.hud.widget)
                        PlayerData.hacker.hud.widget.ScoreUp(targetPos, offset, scoreUp, totalScore);
                }
            }
        }

        public IEnumerator ScoreUpCoroutine(GameObject go, int scoreUp, int totalScore)
        {
            if (!go)
                yield break;
            go.SetActive(true);
            if (go.GetComponent<ChildTextUpdate>())
                go.GetComponent<ChildTextUpdate>().UpdateText(scoreUp.ToString(), scoreUp > 0 ? defaultColor : negativeColor);
            yield return new WaitForSeconds(scoreUpDuration);
            go.SetActive(false);
            // The first branch also catches zero, so "ScoreRemov" fires only for negative values.
            if (scoreUpAnim && scoreUp >= 0)
                scoreUpAnim.SetTrigger("ScoreAdd");
            else if (scoreUpAnim && scoreUp <= 0)
                scoreUpAnim.SetTrigger("ScoreRemov");
            // The displayed total updates only after the pop-up has finished its scoreUpDuration
            // wait.
            UpdateScore(totalScore);
        }


        public IEnumerator SnappedScoreUpCoroutine(GameObject go, Vector3 targetPos, int scoreUp, int totalScore)
        {
            if (!go)
                yield break;
            go.SetActive(true);
            RectTransform rect = go.transform as RectTransform;
            // Projects the world point to viewport coordinates with the game camera, then back to
            // world space with the HUD camera. This puts the UI element over the target on screen.
            rect.position = guiCamera.ViewportToWorldPoint(mainCamera.WorldToViewportPoint(targetPos));
            if (go.GetComponent<ChildTextUpdate>())
                go.GetComponent<ChildTextUpdate>().UpdateText(scoreUp.ToString(), scoreUp > 0 ? defaultColor : negativeColor);
            float timer = 0f;
            while (timer < snapScoreUpDuration)
            {
                timer += Time.deltaTime;
                // Re-projected every frame so the pop-up follows the target as the camera moves.
                // The offset is applied here but not at the first placement.
                rect.position = guiCamera.ViewportToWorldPoint(mainCamera.WorldToViewportPoint(targetPos)) + offset;
                yield return null;
            }
            go.SetActive(false);
        }

			
    }
}
