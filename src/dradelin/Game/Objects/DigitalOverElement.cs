using System.Collections.Generic;
using UnityEngine;
using dradelin.Game.Actors.PC;
using dradelin.Game.AI.NPC;

namespace dradelin.Game.Objects
{
	//! DigitalOverElement class
	/*! A Digital Over element script is holding a reference the material of the element it is linked to.
	 *	Support display of Guard, Hacker and Heat player presence on the device
	 */
	[AddComponentMenu("xlDev/Objects/DigitalOverElement")]
	public class DigitalOverElement : MonoBehaviour
	{
        public GameObject FBX;									    //!< FBX Mesh of the device

        List<Material> materials                    = null;         //!< Materials attached to FBX Mesh


        // Automatic behaviours
        public NPCScannerDeactivation scannerOnElement { get; set; } //!< Scanner renderer in which this is contained

		void Start()
		{
            if (!FBX)
            {
                return;
            }

            materials = new List<Material>();
			// Only Renderers on the FBX object itself are read, not its children.
			Renderer[] renderers	= FBX.GetComponents<Renderer>();
			foreach (var render in renderers)
			{
                // renderer.materials returns per-instance copies, so changing them affects only
                // this device.
                foreach (var mat in render.materials)
					if(mat && mat.HasProperty("_OverActivation"))
                    {
						materials.Add(mat);
                    }
			}

            // Starts off and in the hacker colour.
            ChangeShader(false, true);

            scannerOnElement = null;
        }

		void ChangeShader(bool activated, bool isPlayer)
		{
            if (materials == null || materials.Count == 0)
            {
                return;
            }

            foreach (var mat in materials)
			{
                if (mat && mat.HasProperty("_OverActivation"))
                {
                    mat.SetFloat("_OverActivation", activated ? 1 : 0);
                }
				
                if (mat && mat.HasProperty("_HackerColor"))
                {
                    mat.SetFloat("_HackerColor", isPlayer ? 1 : 0);
                }
			}
		}

		void OnTriggerEnter(Collider other)
		{
			if (!other)
				return;

			// The hacker lights the device in the hacker colour; a scanner that isn't deactivated
			// lights it in the other colour.
			if(other.GetComponent<PCHackerAI>())
			{
				ChangeShader(true, true);
			}

            if (other.GetComponent<NPCScannerAI>())
            {
                // This reads scannerOnElement without a null check, unlike OnTriggerStay.
                scannerOnElement = other.GetComponent<NPCScannerDeactivation>();
                if (!scannerOnElement.deactivated)
                {
                    ChangeShader(true, false);
                }
            }

        }

        void OnTriggerStay(Collider other)
		{
            if (!other)
                return;

            if (other.GetComponent<PCHackerAI>()) //If enter in contact with the player
            {
                ChangeShader(true, true);
            }

            if (other.GetComponent<NPCScannerAI>()) //If enter in contact with a scanner
            {
				scannerOnElement = other.GetComponent<NPCScannerDeactivation>();
				// Stay re-checks every physics step, so a scanner deactivated while touching turns
				// the light off.
				if (scannerOnElement && !scannerOnElement.deactivated)
                {
					ChangeShader(true, false);
				}else if (scannerOnElement && scannerOnElement.deactivated)
                {
                    ChangeShader(false, false);
                }
            }
        }

        void OnTriggerExit(Collider other)
        {
            // Leaving turns the light off whoever else is still inside the trigger.
            if (other.GetComponent<PCHackerAI>()) //If leaving contact with the player
            {
                ChangeShader(false, true);
            }

            if (other.GetComponent<NPCScannerAI>()) //If leaving contact with a scanner
            {
                ChangeShader(false, false);
                scannerOnElement = null;
            }
        }
    }
}
