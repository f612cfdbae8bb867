/*
 * Each time the component is enabled, it waits one second and then activates up to two panels, but
 * only if the locally selected character is a stealth tutorial.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace dradelin.Game.GUI
{
	[AddComponentMenu("xlDev/UI/HUD/LobbyTutorial")]
	public class LobbyTutorial : MonoBehaviour
	{
        public GameObject firstPanel;
        public GameObject firstPanel2;

		private void Awake()
		{
		}

		//------------------------------------------------------------------
		// INITIALISATION
		//------------------------------------------------------------------
		private void OnEnable()
		{
            StartCoroutine(OnEnableroutine());
		}

        IEnumerator OnEnableroutine()
        {
            // Every enable starts its own delayed check, and nothing hides the panels again.
            yield return new WaitForSeconds(1);
            if (PlayerAccount.GetSelectedCharacterLocal() != null && PlayerAccount.GetSelectedCharacterLocal().isStealthTuto)
            {
                // Either panel may be left unassigned, and it is then skipped.
                if (firstPanel)
                    firstPanel.SetActive(true);
                if (firstPanel2)
                    firstPanel2.SetActive(true);
            }
        }
    }
}
