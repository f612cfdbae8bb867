/*
 * Turns a camera obstacle off for a while and back on by itself. Deactivate freezes the animator,
 * hides both sight objects and zeroes a timer; Update advances that timer only while deactivated
 * and calls Activate once it exceeds reactivationTime.
 */
using UnityEngine;
using dradelin.Engine.Networking;
using UnityEngine.Networking;

namespace dradelin.Game.Actors.Obstacle
{
	[AddComponentMenu("evlaVex/Actors/Obstacle/CCTV Control")]
	public class CCTVControl : NetBehaviour
	{
		public Animator anim;

		/// <summary>
		/// Camera sight mesh
		/// </summary>
		public GameObject cameraSight;
		public GameObject cameraSightMat;

		/// <summary>
		/// deactivation flag
		/// </summary>
		protected bool deactivation;

		/// <summary>
		/// Seconds after Deactivate before reactivation.
		/// </summary>
		public float reactivationTime       = 10;
		/// <summary>
		/// Timer to reset the sensor
		/// </summary>
		protected float                     m_ResetTimer = float.MaxValue;

	    protected void OnEnable()
		{
			// If re-enabled while still deactivated, Update sees this above reactivationTime and
			// reactivates on the next frame.
			m_ResetTimer = float.MaxValue;
			if(cameraSight!=null)
			{
				cameraSight.SetActive(true);
			}
			if(cameraSightMat!=null)
			{
				cameraSightMat.SetActive(true);
			}
		}
		
		public void Deactivate()
		{
			if(anim) anim.speed = 0f;
			deactivation = true;
			// Restarts the countdown even if already deactivated.
			m_ResetTimer = 0;
			if(cameraSight!=null)
			{
				cameraSight.SetActive(false);
			}
			if (cameraSightMat != null)
			{
				cameraSightMat.SetActive(false);
			}
		}

		public void Activate()
		{
			if(anim) anim.speed = 1f;
			deactivation = false;
			m_ResetTimer = float.MaxValue;
			if(cameraSight!=null)
			{
				cameraSight.SetActive(true);
			}
			if (cameraSightMat != null)
			{
				cameraSightMat.SetActive(true);
			}
		}
		
		public void Update()
		{
			if(!deactivation)
			{
				return;
			}
			
			m_ResetTimer += Time.deltaTime;
			
			if (m_ResetTimer > reactivationTime)
			{
				Activate();
			}
		}
	}
}
