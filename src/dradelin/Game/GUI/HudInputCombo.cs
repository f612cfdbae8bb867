/*
 * Runs the HUD for a button-sequence minigame held in an InputCombo, whose m_ImageArray supplies
 * one arrow image per step and whose actualCount marks the current step. Init stores that object,
 * then ResizeHUDElements lays the arrows out in a row and shows only those near the current step.
 * Each accepted input tints the last arrow and slides the whole row left by one image width.
 * Separate coroutines fill the time bar from m_minigameDuration and the progress bar from
 * actualCount. Every frame, Update forces each arrow back to unit scale, a square of imageSize and
 * a y of zero.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.UI;
using System.Collections.Generic;
using dradelin.Game.Objects;
using System;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/HUD/HudInputCombo")]
    public class HudInputCombo : MonoBehaviour
    {
        /// <summary>
        /// Picks the time bar's fill origin and direction in TimerCoroutine. Progress types start
        /// at 0 and fill up, Regress types start at 1 and drain; L_Progress and R_Regress use the
        /// left origin, and L_Regress and R_Progress use the right.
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
        public Image ProgressBar;
        public Image TimeRemainingBar;
        public HudActionPanelMinigames MGPanel;
        public GameObject awaitingGO;
        /// <summary>
        /// Number of arrows kept visible on each side of the current one in PrintNearArrow.
        /// </summary>
        public int sideArrowNumber = 2;

        InputCombo m_inputCombo;

        public Color succesColor = Color.green;
        public Color currentColor = Color.white;
        public Color failColor = Color.red;
        public float m_shiftduration = 0.1f;
        public float falseMistakeDuration = 0.2f;
        [Range(0,1f)]
        public float arrowOpacity = 0.5f;

        [Range(0, 1f)]
        public float arrowHeightPercent = 0.8f;
        /// <summary>
        /// Side length of each arrow and the distance of one shift. It stays 30 until
        /// ResizeHUDElementsCR sets it from the panel width.
        /// </summary>
        float imageSize =30;

        RectTransform[] m_arrowPositions;

        /// <summary>
        /// Target x of each arrow for the shift now running, or null when no shift is in progress.
        /// A newly started shift reads it so it continues from where the previous one was heading.
        /// </summary>
        float[] m_shiftEndX;
        /// <summary>
        /// Token for shifts: each ShiftArrowCR takes a new value, and an older shift stops once it
        /// sees the token has changed.
        /// </summary>
        int m_shiftId;

        Coroutine timerCoroutine;
        Coroutine completionCoroutine;

        /// <summary>
        /// A null minigame is ignored and leaves any previous one in place. Every other method
        /// reads m_inputCombo, so Init must run before them.
        /// </summary>
        public void Init(InputCombo minigame)
        {
            if (minigame == null)
                return;

            m_inputCombo = minigame;
            if (rect == null)
                rect = transform as RectTransform;
        }

        void Start()
        {
            if (rect == null)
                rect = transform as RectTransform;
        }


        /// <summary>
        /// Size and y position are forced here every frame, which overrides other layout changes.
        /// The size comes from imageSize, so a later resize holds because it updates that field.
        /// </summary>
        void Update()
        {
            
            if (awaitingGO)            
                awaitingGO.SetActive(false);
            

            if (m_inputCombo == null || m_inputCombo.m_ImageArray == null)
                return;
            for (int i = 0; i < m_inputCombo.m_ImageArray.Count; i++)
            {
                RectTransform rt = m_inputCombo.m_ImageArray[i].transform as RectTransform;
                if (rt == null)
                    continue;
                rt.localScale = Vector3.one;
                rt.sizeDelta = new Vector2(imageSize, imageSize);
                rt.localPosition = new Vector3(rt.localPosition.x, 0f, 0f);
            }
        }


        public void ResizeHUDElements()
        {
            StartCoroutine(ResizeHUDElementsCR());
        }

        public IEnumerator ResizeHUDElementsCR()
        {
            if (m_inputCombo == null || m_inputCombo.m_ImageArray == null || rect == null)
                yield break;
            // Waits one frame so the RectTransform has a computed width before it is read.
            yield return null;

            // Width times the height percent, over five. For example, a 500-wide panel with 0.8
            // gives 500 × 0.8 / 5 = 80.
            imageSize = rect.rect.width * arrowHeightPercent / 5f;

            for (int i = 0; i < m_inputCombo.m_ImageArray.Count; i++)
            {
                RectTransform rt = m_inputCombo.m_ImageArray[i].transform as RectTransform;
                if (rt == null)
                    continue;
                rt.localScale = Vector3.one;
                rt.sizeDelta = new Vector2(rect.rect.width * arrowHeightPercent / 5f , rect.rect.width * arrowHeightPercent / 5f);
                // Arrows start at half the panel width and step by imageSize. With width 500 and
                // size 80, arrow 0 sits at x 250 and arrow 2 at 410.
                rt.anchoredPosition = new Vector3((rect.rect.width / 2f) + (i * imageSize), 0f, 0f);
            }
            // Positions were just reset, so any pending shift target no longer applies.
            m_shiftEndX = null;

            PrintNearArrow();
        }
        void ShiftArrow()
        {
            for (int i = 0; i < m_inputCombo.m_ImageArray.Count; i++)
            {
                RectTransform rt = m_inputCombo.m_ImageArray[i].transform as RectTransform;
                if (rt == null)
                    continue;            
                rt.localPosition = new Vector3(rt.localPosition.x - imageSize, 0f, 0f);
            }
        }

        /// <summary>
        /// Tweens every arrow left by imageSize over m_shiftduration, then snaps each one to its
        /// exact end position and refreshes which arrows are visible.
        /// </summary>
        IEnumerator ShiftArrowCR()
        {
            int shiftId = ++m_shiftId;
            float timer = 0;
            float[] baseX = new float[m_inputCombo.m_ImageArray.Count];
            for (int i = 0; i < m_inputCombo.m_ImageArray.Count; i++)
            {
                RectTransform rt = m_inputCombo.m_ImageArray[i].transform as RectTransform;
                if (rt == null)
                    continue;
                // Starting from the running shift's target avoids drift. If the first shift is
                // heading from 250 to 170, a second one starts at 170 and ends at 90, not at a
                // halfway x.
                baseX[i] = (m_shiftEndX != null && i < m_shiftEndX.Length) ? m_shiftEndX[i] : rt.localPosition.x;
            }
            m_shiftEndX = new float[baseX.Length];
            for (int i = 0; i < baseX.Length; i++)
                m_shiftEndX[i] = baseX[i] - imageSize;
            while (timer < m_shiftduration)
            {
                timer += Time.deltaTime;
                for (int i = 0; i < m_inputCombo.m_ImageArray.Count; i++)
                {
                    RectTransform rt = m_inputCombo.m_ImageArray[i].transform as RectTransform;
                    if (rt == null)
                        continue;
                    // Mathf.Lerp clamps t, so a frame that pushes the timer past the duration
                    // lands on the end value.
                    rt.localPosition = new Vector3(Mathf.Lerp(baseX[i], baseX[i] - imageSize, timer / m_shiftduration), 0f, 0f);
               }
                yield return null;
                // The token is checked after each frame, so a newer shift takes over and this one
                // ends without snapping or clearing m_shiftEndX.
                if (shiftId != m_shiftId)
                    yield break;
            }
            for (int i = 0; i < m_inputCombo.m_ImageArray.Count; i++)
            {
                RectTransform rt = m_inputCombo.m_ImageArray[i].transform as RectTransform;
                if (rt == null)
                    continue;
                rt.localPosition = new Vector3(baseX[i] - imageSize, 0f, 0f);
            }
            m_shiftEndX = null;

            PrintNearArrow();
        }

        /// <summary>
        /// Hides every arrow, then enables the window around actualCount. The current arrow gets
        /// currentColor; its neighbours keep their RGB, including any success or fail tint, but use
        /// arrowOpacity as alpha.
        /// </summary>
        void PrintNearArrow()
        {
            for (int i = 0; i < m_inputCombo.m_ImageArray.Count; i++)
            {
                m_inputCombo.m_ImageArray[i].GetComponent<Image>().enabled = false;
            }
            // With actualCount 3 and sideArrowNumber 2, indices 1 to 5 are shown, and any index
            // outside the list is skipped.
            for (int i = m_inputCombo.actualCount - sideArrowNumber; i <= m_inputCombo.actualCount + sideArrowNumber; i++)
            {
                if (i < 0 || i >= m_inputCombo.m_ImageArray.Count)
                    continue;
                Image img = m_inputCombo.m_ImageArray[i].GetComponent<Image>();
                if (img == null)
                    continue;
                img.enabled = true;
                if (i != m_inputCombo.actualCount)
                {
                    Color c = img.color;
                    c.a = arrowOpacity;
                    img.color = c;
                }
                else
                {
                    img.color = currentColor;
                }
            }
        }


        void OnInputComboGoodInput()
        {
            // Reads index actualCount − 1, so actualCount must already have moved past the
            // accepted step and be at least 1.
            if (m_inputCombo.m_ImageArray[m_inputCombo.actualCount - 1] != null && m_inputCombo.m_ImageArray[m_inputCombo.actualCount - 1].GetComponent<Image>() != null)
                m_inputCombo.m_ImageArray[m_inputCombo.actualCount - 1].GetComponent<Image>().color = succesColor;

            StartCoroutine(ShiftArrowCR());
        }

        public void OnInputComboSuccess()
        {
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);
            if (completionCoroutine != null)
                StopCoroutine(completionCoroutine);
            completionCoroutine = null;
            if (timerCoroutine != null)
                StopCoroutine(timerCoroutine);
            timerCoroutine = null;
            if (MGPanel)
                MGPanel.CloseMGAnim();

        }

        /// <summary>
        /// Tints the arrow at actualCount, so it must be below the image count. It also stops both
        /// bar coroutines, but unlike success it leaves the panel open.
        /// </summary>
        public void OnInputComboFail()
        {
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);
            if (m_inputCombo.m_ImageArray[m_inputCombo.actualCount] != null && m_inputCombo.m_ImageArray[m_inputCombo.actualCount].GetComponent<Image>() != null)
                m_inputCombo.m_ImageArray[m_inputCombo.actualCount].GetComponent<Image>().color = failColor;
            if (completionCoroutine != null)
                StopCoroutine(completionCoroutine);
            completionCoroutine = null;
            if (timerCoroutine != null)
                StopCoroutine(timerCoroutine);
            timerCoroutine = null;
        }

        public void OnFasleMistake()
        {
            StartCoroutine(FalseMistake());
        }

        /// <summary>
        /// Flashes the last accepted arrow in failColor for three frames, then sets it to
        /// succesColor and shifts the row as a good input would.
        /// </summary>
        public IEnumerator FalseMistake()
        {
            if (m_inputCombo.m_ImageArray[m_inputCombo.actualCount - 1] != null && m_inputCombo.m_ImageArray[m_inputCombo.actualCount - 1].GetComponent<Image>() != null)
                m_inputCombo.m_ImageArray[m_inputCombo.actualCount - 1].GetComponent<Image>().color = failColor;

            yield return null;
            yield return null;
            yield return null;

            if (m_inputCombo.m_ImageArray[m_inputCombo.actualCount - 1] != null && m_inputCombo.m_ImageArray[m_inputCombo.actualCount - 1].GetComponent<Image>() != null)
                m_inputCombo.m_ImageArray[m_inputCombo.actualCount - 1].GetComponent<Image>().color = succesColor;

            StartCoroutine(ShiftArrowCR());
        }

        public void ClosePanel()
        {
            if (MGPanel)
                MGPanel.CloseMGAnim();
        }
        #region Timer System

        public void StartTimer()
        {
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);
            timerCoroutine = StartCoroutine(TimerCoroutine());
        }

        public void StopTimer()
        {
            if (timerCoroutine != null)
                StopCoroutine(timerCoroutine);
            timerCoroutine = null;
        }
        #endregion

        #region Completion System
        public void StartCompletionBar()
        {
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);
            completionCoroutine = StartCoroutine(CompletionCoroutine());
        }
        public void StopCompletionBar()
        {
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);
            StopCoroutine(completionCoroutine);
            completionCoroutine = null;
        }
        /// <summary>
        /// Fills ProgressBar with the share of steps done, frame by frame. It stops early if
        /// m_comboList is null.
        /// </summary>
        public IEnumerator CompletionCoroutine()
        {
            if (ProgressBar == null)
                yield break;
            ProgressBar.fillAmount = 0;
            while (!m_inputCombo.minigameCompleted || !m_inputCombo.minigameFailed)
            {
                if (m_inputCombo.m_comboList == null)
                    yield break;
                // For example, 3 steps done out of 8 gives a fill of 0.375.
                ProgressBar.fillAmount = m_inputCombo.actualCount / (float)m_inputCombo.m_comboList.Count;
                yield return null;
            }
            completionCoroutine = null;
        }
        #endregion

        /// <summary>
        /// Sets the fill origin and start amount from barProgressionType, then counts
        /// m_minigameDuration down by frame time. It stops once the minigame reports completion or
        /// failure, and a zero duration skips the loop.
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
            float duration = m_inputCombo.m_minigameDuration;
            while (duration > 0)
            {
                if (m_inputCombo.minigameCompleted || m_inputCombo.minigameFailed)
                    yield break;
                duration -= Time.deltaTime;
                if (progress)
                {
                    // Elapsed over total. With 10 seconds and 7.5 left, a progress bar shows 0.25
                    // and a regress bar shows 0.75.
                    TimeRemainingBar.fillAmount = ((m_inputCombo.m_minigameDuration - duration) / m_inputCombo.m_minigameDuration);

                }
                else
                {
                    TimeRemainingBar.fillAmount = (duration / m_inputCombo.m_minigameDuration);
                }
                yield return null;
            }
            timerCoroutine = null;
        }
    }

}

//endOfFile
