/*
 * While a tutorial panel is shown, menu input is limited to its continue button. When the panel
 * hides, that button is removed from the A-button list. The last panel also restores all input and
 * stores 1 under "LobbyTutorial" in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace dradelin.Game.GUI
{
	[AddComponentMenu("xlDev/UI/HUD/LobbyTutorialPanel")]
	public class LobbyTutorialPanel : MonoBehaviour
	{
        public UIMenuInput uiMenuInput;
        public Button continueButton;
        public bool isLastPanel;

        private void OnEnable()
        {
            StartCoroutine(OnEnableCR());
        }

        IEnumerator OnEnableCR()
        {
            // Waiting one frame applies the restriction after the other OnEnable and Start calls
            // of the frame in which the panel appeared.
            yield return null;
            if (uiMenuInput && continueButton)
            {
                uiMenuInput.EnableOnly(continueButton, null, null, null, null);
            }
        }

        private void OnDisable()
        {
            if (uiMenuInput)
            {
                uiMenuInput.AButtonList.Remove(continueButton);
            }
            if (isLastPanel && uiMenuInput)
            {
                uiMenuInput.EnableAll();
                PlayerPrefs.SetInt("LobbyTutorial", 1);
            }
        }
    }
}
