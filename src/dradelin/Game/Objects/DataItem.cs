using System.Collections;
using UnityEngine;
using dradelin.Core;
using dradelin.Engine.Actors.PC;

namespace dradelin.Game.Objects
{
    //! Data Item
    /*! A script holding a data amount item which gauges a player's collect ratio increase.
     *
     */
    [AddComponentMenu("xlDev/Objects/DataItem")]
    public class DataItem : MonoBehaviour
    {
        /// <summary>
        /// Starts at zero in Awake.
        /// </summary>
        public Vector3 lootPosition { get; set; }
        public GameObject objectiveHUD;    //!< A reference to objective HUD element

        public int m_DataAmount = 10;             //!< Amount of gained data

		const float timerMax = 5.0f;
		
        protected void Awake()
        {
            GameEvents.GameInitializing += HandleGameInit;
            lootPosition = Vector3.zero;
        }

		protected void OnDestroy()
		{
            GameEvents.GameInitializing -= HandleGameInit;
        }
		
		void HandleGameInit()
		{
        }

		public void AcquireData(PCController player)
		{
			if (player == null)
			{
				return;
			}
			
			// Pickup waits until the item has a position before it is reported.
			StartCoroutine(WaitforPosition(player));
		}
		
		IEnumerator WaitforPosition(PCController player)
		{
			float timer = 0.0f;
			// Waits up to 5 seconds for the item to leave the origin, then reports whatever
			// position it has, even zero.
			while (timer < timerMax)
			{
				if (transform.position != Vector3.zero)
				{
					break;
				}
				timer   += Time.deltaTime;
				
				yield return null;
			}
			
			// Update objective data for local multiplayer or for P1
			if (PlayerData.IsLocalMultiplayer() || player == PlayerData.player)
			{
				player.Objective.AcquireData(m_DataAmount, transform.position);
			}            
        }
	}
}
