/*
 * Fills a UI Image over time as a progress bar: the value setter copies each value into the
 * image's fillAmount, and the ProcessTimeProgress coroutine raises it from 0 toward 1.
 * StopProgress ends that coroutine and resets the fill to 0.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/GUIProgressBar")]
    public class GUIProgressBar : MonoBehaviour 
	{
		protected float m_fValue;
		public UnityEngine.UI.Image progressBar;
		bool execute = true;
		
		public float value
		{
			get{
				return this.m_fValue;
			}
			set
			{
				this.m_fValue = value;
				if(progressBar!=null)
				{
                    progressBar.fillAmount = value;
				}
			}
		}
		
		public void Start()
		{
		}

        public void OnEnable()
        {
            if (!this.progressBar.enabled)
            {
                this.progressBar.enabled = true;
            }
        }

        public void OnDisable()
        {
            if (this.progressBar.enabled)
            {
                this.progressBar.enabled = false;
            }
        }
		
		public void StopProgress()
		{
			execute = false;
			value = 0;
		}
		
		public IEnumerator ProcessTimeProgress(float time)
		{
			this.enabled = true;
			execute = true;
			value = 0;
			float endTime = time;
			float currentTime = 0.0f;
			// The loop ends once the elapsed time reaches time, or once StopProgress clears
			// execute. With time 2, the value is 0.5 after 1 second.
			while((currentTime += Time.deltaTime) < endTime && execute)
			{
				value = currentTime/time;
				yield return null;
			}
			// Disabling the component runs OnDisable, which hides the image.
			this.enabled = false;
		}

        public void SetProgressBarColor(Color c)
        {
            if ((bool)this.progressBar)
            {
                this.progressBar.color = c;
            }
        }
	}
}
