/*
 * Animates an experience bar. SetDefaultValue loads the level thresholds from progressPrefab and
 * shows the starting fill. Each AddXP then runs UpdateProgressBar, which raises the fill at
 * progressSpeed XP per second, carries it over level thresholds, and messages notifyOnLevelUp on
 * each level gained and when it is done. FullFillProgressBar fills the bar from empty to full over
 * a given time without touching the XP state. SetDefaultValue must run before AddXP, since
 * UpdateProgressBar exits at once while progressSettings is unset.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using dradelin.Game;
using dradelin.Game.Progression;
using UnityEngine.UI;


namespace dradelin.Game.GUI 
{
    [AddComponentMenu("xlDev/UI/Menu/UIXPBar")]
    public class UIXPBar : MonoBehaviour
    {
        public TriggerOnAction soundOnXPBar;
        public TriggerOnStop soundOnXPBarEnd;
        public Image[] previewBars;
        public Image[] foregroundBars;
        public GameObject progressPrefab;
        public GameObject notifyOnLevelUp;

        public float progressSpeed = 0.5f;

        int m_currentLevel = 0;
        float m_defaultValue = 0;
        /// <summary>
        /// XP needed to leave the current level; it is the divisor for every fill value.
        /// </summary>
        float m_ToNextLevel = 0;
        Progression.ProgressionSettings progressSettings = null;

        bool FindProgressionSettings()
        {
            // Reports success whenever progressPrefab is set, even when it has no
            // ProgressionSettings component.
            if (progressPrefab)
            {
                progressSettings = progressPrefab.GetComponent<Progression.ProgressionSettings>();
                return true;
            }

            return false;
        }

		public void SetDefaultValue(float currentXP, int currentLevel)
		{
            m_currentLevel = currentLevel;
			m_defaultValue = currentXP;

            if (!FindProgressionSettings())
                return;

            // At maxLevel the threshold is the fixed 999999 instead of a table entry; below it,
            // XPToLevelUp is indexed by the current level.
            if (currentLevel == progressSettings.maxLevel)
                m_ToNextLevel = 999999;
            else
                m_ToNextLevel = progressSettings.XPToLevelUp[currentLevel];

            UpdateFillAmount(previewBars, 0);
            // Example: 30 XP toward a 120 XP threshold gives a fill of 0.25.
            UpdateFillAmount(foregroundBars, m_defaultValue / m_ToNextLevel);
        }

        public void AddXP(float xPvalue)
        {
            StartCoroutine(UpdateProgressBar(xPvalue));
        }

        public IEnumerator UpdateProgressBar(float gainedXP)
        {
            if (progressSettings == false)
                yield break;

            float xpProgress = 0f;
            // Starts from m_defaultValue, which each finished gain updates, so consecutive calls
            // continue from where the previous one ended.
            float xpValue = m_defaultValue;

            //sound
            if (soundOnXPBar)
                soundOnXPBar.Play(soundOnXPBar.gameObject);

            // A gain of zero or less skips the animation but still plays the end sound and sends
            // OnProgressBarOver.
            if (gainedXP > 0f)
            {
                // Each frame adds the same step to both counters, so a gain takes about gainedXP /
                // progressSpeed seconds; for example, 10 XP at 0.5 takes 20 s. The last step can
                // run slightly past the gain.
                while (xpProgress < gainedXP)
                {
                    xpProgress += Time.deltaTime * progressSpeed;
                    xpValue += Time.deltaTime * progressSpeed;
                    // Example: with threshold 100 and xpValue 100.4 after a step, the level rises,
                    // 0.4 carries over, and the next threshold comes from XPToLevelUp. At most one
                    // level is gained per frame.
                    if (xpValue >= m_ToNextLevel)
                    {
                        m_currentLevel++;
                        xpValue -= m_ToNextLevel;
                        if (m_currentLevel == progressSettings.maxLevel)
                            m_ToNextLevel = 999999;
                        else
                            m_ToNextLevel = progressSettings.XPToLevelUp[m_currentLevel];

                        if (notifyOnLevelUp)
                            notifyOnLevelUp.SendMessage("OnLevelUp", this, SendMessageOptions.DontRequireReceiver);
                    }

                    UpdateFillAmount(foregroundBars, xpValue / m_ToNextLevel);
                    yield return null;
                }

                UpdateFillAmount(foregroundBars, xpValue / m_ToNextLevel);
                m_defaultValue = xpValue;
            }

            //stop sound
            if (soundOnXPBarEnd)
                soundOnXPBarEnd.Play(soundOnXPBarEnd.gameObject);

            // Notify that the progress bar is over
            if (notifyOnLevelUp)
                notifyOnLevelUp.SendMessage("OnProgressBarOver", this, SendMessageOptions.DontRequireReceiver);
            
            yield return null;
        }

        void UpdateFillAmount(Image[] imgs, float value)
        {
            if (imgs == null || imgs.Length < 1)
                return;

            foreach (var item in imgs)
            {
                // Image.fillAmount clamps to 0..1, so ratios above 1 show a full bar.
                item.fillAmount = value;
            }
        }

        public void FullFillProgressBar(float _duration)
        {
            StartCoroutine(FullFillProgressBarRoutine(_duration));
        }

        public IEnumerator FullFillProgressBarRoutine(float _duration)
        {
            float timer = 0f;
            // A duration of zero or less skips the loop and sends the notification at once. Unlike
            // UpdateProgressBar, this routine plays no sounds.
            while (timer < _duration)
            {
                timer += Time.deltaTime;
                UpdateFillAmount(foregroundBars, timer/_duration);
                yield return null;
            }

            // Notify that the progress bar is over
            if (notifyOnLevelUp)
                notifyOnLevelUp.SendMessage("OnProgressBarOver", this, SendMessageOptions.DontRequireReceiver);
        }
    }
}
