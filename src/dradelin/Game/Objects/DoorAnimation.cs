using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using dradelin.Engine.Networking;
using dradelin.Game.Utility;

namespace dradelin.Game.Objects
{
	//! DoorAnimation class
	/*! Animation hold by a Door
	 * Has two animation states: Open/Close
	 * An Animator with perspective parameters
	 */
	[AddComponentMenu("xlDev/Objects/DoorAnimation")]
	public class DoorAnimation : NetBehaviour
	{
		public			Animator			anim;						//!< Door Animator
		public bool 	locked 					= true;				//!< Animator Lock parameter
		public bool 	opened					= false;					//!< Animator Open parameter
        public  Color   unlockedColor           = Color.green;      //!< Color displayed on the device when unlocking it
        public  Color   lockedColor             = Color.red;        //!< Color displayed on the device when locking it

        public  GameObject  forceUnlockFX       = null;             //!< Object fo the effect prefab to activate when opening the door
        public  float       forceOpenFXDuration = 2f;               //!< Duration during which the force unlock effect stays active

        /// <summary>
        /// Parameter hashes come from a shared HashIDs on the object tagged GameController, so that
        /// object must exist when Awake runs.
        /// </summary>
        HashIDs				hash;										//!< HashID component references for improving memory allocation

        public  void    Enable()
        {
            this.enabled = true;
        }

        public  void    Disable()
        {
            this.enabled = false;
        }

        protected	void	Awake()
		{
            if (anim == null)
            {
                anim = GetComponent<Animator>();
            }

            if (anim == null)
            {
                // With no Animator the component disables itself, and the anim checks below make
                // every call do nothing.
                this.enabled = false;
            }

			hash = GameObject.FindGameObjectWithTag("GameController").GetComponent<HashIDs>();
		}
		
		
		public	void	SwitchDoor()
		{
			if (opened == true)
				opened = false;
			else
				opened = true;
			
			SwitchAnimOpen();
		}

        public  void    Open()
        {
            opened = true;
            SwitchAnimOpen();
        }

        public  void    Close()
        {
            opened = false;
            SwitchAnimOpen();
        }
		
		protected void SwitchAnimOpen()
		{
            if (!anim)
            {
                return;
            }

			// The bool is only set when it differs from the Animator's, so calling again does
			// nothing.
			if (opened != anim.GetBool(hash.openBool))
			{
				anim.SetBool(hash.openBool, opened);
			}		
		}
		
		protected void SwitchAnimLock()
		{
            if (!anim)
            {
                return;
            }

            if (locked != anim.GetBool(hash.lockBool))
			{
				anim.SetBool(hash.lockBool, locked);
			}
		}

        public  void    DoorLock()
        {
            locked = true;
            SwitchAnimLock();
        }

        public  void    DoorUnlock()
        {
            locked = false;
            SwitchAnimLock();
        }

        /// <summary>
        /// The effect shows for forceOpenFXDuration seconds while the door unlocks at once; the
        /// door is not opened here.
        /// </summary>
        public      void    ForceOpen()
        {
            StartCoroutine( ForceOpenRoutine());
            DoorUnlock();
        }

        public      IEnumerator ForceOpenRoutine()
        {
            if (!forceUnlockFX)
            {
                yield break;
            }

            forceUnlockFX.SetActive(true);
            yield return new WaitForSeconds(forceOpenFXDuration);
            forceUnlockFX.SetActive(false);
        }

        protected       void    OnEnable()
        {
            // Re-enabling pushes the stored lock and open flags back into the Animator.
            SwitchAnimLock();
            SwitchAnimOpen();
        }
    }
}
