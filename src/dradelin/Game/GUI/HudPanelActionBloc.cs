/*
 * A button bloc with a progress bar. FillProgressBar runs a coroutine that fills the bar from 0 to
 * 1 over a given duration. StopProgressBar either empties the bar at once, or shows the normal or
 * fail image for stopProgressDuration and then empties it. The two coroutine handles keep at most
 * one fill and one feedback running, and disabling the object resets the bar.
 */
using UnityEngine;
using System.Collections;

using UnityEngine.UI;

using dradelin.Game.Objects;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/HUD/HudPanelActionBloc")]
    public class HudPanelActionBloc : HudPanelBloc
    {
        public Image ProgressBar;
        public Image barImage;
        public Image barImageFail;
        public float stopProgressDuration = 0.2f;
        public Color normalColor = Color.green;
        public Color failColor = Color.red;
        public Color successColor = Color.blue;
        /// <summary>
        /// Taken from barImage on enable; SetMaterialColor does nothing while it is missing.
        /// </summary>
        Material barMaterial;

        Coroutine m_fillCoroutine;
        Coroutine m_stopFillCoroutine;

        public void OnEnable()
        {
            if (barImage)
            {
                barMaterial = barImage.material;
            }

            // Every enable starts from the normal bar image.
            SetProgressBarState(true);
        }

        public void OnDisable()
        {
            StopProgressBar();
        }

        public void StopProgressBar(int feedback = -1)
        {
            if (m_fillCoroutine != null)
            {
                StopCoroutine(m_fillCoroutine);
                m_fillCoroutine = null;
            }

            // With feedback -1 (the default, used by OnDisable), any pending feedback delay is
            // cancelled too and the bar is emptied immediately.
            if(feedback == -1)
            {
                SetMaterialColor(0);
                if(m_stopFillCoroutine != null)
                {
                    StopCoroutine(m_stopFillCoroutine);
                    m_stopFillCoroutine = null;
                }

                if(ProgressBar)
                {
                    ProgressBar.fillAmount = 0;
                }
            }
            else if(gameObject.activeInHierarchy)
            {
                // Coroutines cannot start on an inactive object, so feedback for a hidden bloc
                // only stops the fill.
                m_stopFillCoroutine = StartCoroutine(StopProgressBarCR(feedback));

            }
        }

        IEnumerator StopProgressBarCR(int feedback = -1)
        {
            if(feedback != -1)
            {
                SetMaterialColor(feedback);
            }
            yield return new WaitForSeconds(stopProgressDuration);
            ResetAnim();
            // This final call uses feedback -1, which empties the bar and clears the handle.
            StopProgressBar();

        }

        /// <summary>
        /// Restarts from an empty bar after stopping any running fill or feedback. Example: with
        /// duration 2 at 60 fps, each frame adds about 0.0167 s, so the bar is half full after one
        /// second. A duration of 0 or less skips the loop and empties the bar at once.
        /// </summary>
        public void FillProgressBar(float duration)
        {
            if(!gameObject.activeInHierarchy)
            {
                return;
            }

            if(m_stopFillCoroutine != null)
            {
                StopCoroutine(m_stopFillCoroutine);
                m_stopFillCoroutine = null;
            }
            
            if (m_fillCoroutine != null)
            {
                StopCoroutine(m_fillCoroutine);
                m_fillCoroutine = null;              
            }



            if (m_fillCoroutine == null)
            {
                m_fillCoroutine = StartCoroutine(FillNormalAction(duration));              
            }
            SetMaterialColor(0);
        }

        public void SetMaterialColor(int color)
        {
            if (!barMaterial)
            {
                return;
            }

            // 0 and 2 show the normal image and 1 the fail image; other values change nothing.
            switch (color)
            {
                case 0: SetProgressBarState(true); break;
                case 1: SetProgressBarState(false); break;
                case 2: SetProgressBarState(true); break;
            }
        }

        public void SetColor(Color color, Material mat)
        {
            if (mat && mat.HasProperty("_Color"))
            {
                mat.SetColor("_Color", color);
            }
        }

        public void ResetAnim()
        {
            if (anim)
            {
            }
        }

        #region private

        void SetProgressBarState(bool normal)
        {
            // Both images are needed; with either one missing, neither is toggled.
            if(!barImage || !barImageFail)
            {
                return;
            }

            if(normal)
            {
                barImage.gameObject.SetActive(true);
                barImageFail.gameObject.SetActive(false);
            }
            else
            {
                barImageFail.gameObject.SetActive(true);
                barImage.gameObject.SetActive(false);
            }
        }

        IEnumerator FillNormalAction(float duration)
        {
            float timer = 0.0f;
            while (timer < duration)
            {
                timer += Time.deltaTime;
                if (!ProgressBar)
                {
                    yield break;
                }
                ProgressBar.fillAmount = (timer / duration);
                yield return null;
            }
            // A completed fill does not stay full: the bar is emptied and the handle cleared.
            SetMaterialColor(0);
            ProgressBar.fillAmount = 0;
            m_fillCoroutine = null;
        }



        #endregion
    }
}
