using UnityEngine;
using UnityEngine.UI;

namespace dradelin.Game.Actors.NPC
{
	[AddComponentMenu("evlaVex/NPC/NPC Scanner Trail")]
	public class NPCScannerTrail : MonoBehaviour
	{
		/// <summary>
		/// Get or set the previous net pin position
		/// </summary>
		public Vector3 PreviousNetPin
		{
			get;
			set;
		}
		/// <summary>
		/// Get or set the target net pin position
		/// </summary>
		public Vector3 TargetNetPin
		{
			get;
			set;
		}


		/// <summary>
		/// The particle array that will compose the trail
		/// </summary>
		public ParticleSystem[] m_trailParticles;
		/// <summary>
		/// Radius on which we print the trail
		/// </summary>
		[Tooltip ("Radius on which we print the trail")]
		public float alphaRadius = 1.0f;
		
		/// <summary>
		/// Initializes the <see cref="NPCScannerTrail"/>
		/// </summary>
		private void Start()
		{
			PreviousNetPin = Vector3.zero;
			TargetNetPin = Vector3.zero;
		}
		
		/// <summary>
		/// Updates the <see cref="NPCScannerTrail"/>
		/// </summary>
		private void Update()
		{
			// The trail is brightest next to either pin and fades with distance from the nearer
			// one.
			float distanceBehind = Vector3.Distance (transform.position, PreviousNetPin);
			float distanceAhead = Vector3.Distance (transform.position, TargetNetPin);
			float minDist = Mathf.Min (distanceBehind, distanceAhead);
			// Example: alphaRadius 1 and nearest pin 0.25 away give alpha 0.75; beyond the radius
			// the alpha is 0.
			if (minDist <= alphaRadius)
			{
				SetColorAlpha(1.0f-((minDist)/alphaRadius));
			}
			else
			{
				SetColorAlpha(0);
			}
		}
		
		/// <summary>
		/// Set the color alpha for the particles
		/// </summary>
		/// <param name="alpha">The alpha channel</param>
		private void SetColorAlpha( float alpha )
		{
			foreach ( var particle in m_trailParticles )
			{
				if  ( !particle )
					continue;
				
				// Only alpha changes; the particle start colour keeps its RGB.
				particle.startColor = new Color( particle.startColor.r, particle.startColor.g, particle.startColor.b, alpha );
			}	
		}
	}
}
