/*
 * Points a DoorAnimation reference at one on this object or its parents when none is set, and
 * disables itself with a warning when none exists.
 */
using UnityEngine;

namespace dradelin.Game.Objects
{
	//! DoorAnimationProxy class
	/*! Proxy function for a DoorAnimation component
	 */
	[AddComponentMenu("xlDev/Objects/DoorAnimationProxy")]
	public class DoorAnimationProxy : MonoBehaviour
    {
        public	DoorAnimation		doorAnim = null;				//!< Door animation script component
		
        protected	void	Awake()
		{
            if (doorAnim == null)
            {
                // GetComponentInParent checks this object first, then walks up the hierarchy.
                doorAnim = GetComponentInParent<DoorAnimation>();
            }

            if (doorAnim == null)
            {
                Debug.LogWarning ("Cannot get DoorAnimation component to proxify");
                this.enabled = false;
            }
        }

        public  void    Close()
        {

        }
		
		public  void	Open()
		{

		}
	}
}
