/*
 * Keeps a selection index over a list of buttons for step-by-step navigation. SelectNext and
 * SelectPrevious move the index with wrap-around, skip buttons that are not interactable and
 * highlight the result, while Select clicks the current button. The index resets to
 * defaultSelectedID on Start and on each enable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("evlaVex/UI/HUD/MenuButtonListNavigation")]
    public class MenuButtonListNavigation : MonoBehaviour
    {
        public List<Button> buttonList = new List<Button>();
        public int defaultSelectedID;
        private int m_selectedID;

        private void Start()
        {
            m_selectedID = defaultSelectedID;
        }

        private void OnEnable()
        {
            m_selectedID = defaultSelectedID;
        }

        public void SelectNext()
        {
            if (buttonList == null || buttonList.Count < 1) return;

            int tries = 0;
            do
            {
                // Wraps to the start: with three buttons, index 2 becomes 3 % 3 = 0. tries caps
                // the search, so when no button is interactable the loop stops after Count steps,
                // back on the starting index.
                m_selectedID = ++m_selectedID % buttonList.Count;
            } while (!buttonList[m_selectedID].interactable && ++tries < buttonList.Count);

            OnHighlight(true);
        }

        public void SelectPrevious()
        {
            if (buttonList == null || buttonList.Count < 1) return;

            int tries = 0;
            do
            {
                // Wraps from 0 to the last index; the same tries cap applies.
                if (m_selectedID == 0) m_selectedID = buttonList.Count - 1;
                else m_selectedID--;
            } while (!buttonList[m_selectedID].interactable && ++tries < buttonList.Count);

            OnHighlight(true);
        }

        public void SetIndex(int selectID)
        {
            // An index at or beyond Count is ignored; a valid one is stored and its button
            // selected at once.
            if (selectID < buttonList.Count)
            {
                m_selectedID = selectID;
                buttonList[m_selectedID].Select();
            }
        }

        public void Select()
        {
            if (buttonList == null || buttonList.Count <= m_selectedID) return;

            // Runs the button's click handlers directly, whatever its interactable state.
            buttonList[m_selectedID].onClick.Invoke();
        }

        public void OnHighlight(bool active)
        {
            if (active)
            {
                buttonList[m_selectedID].Select();
            }
        }

        public void SetIndexFromButton(Button button)
        {
            int index = buttonList.FindIndex(a => a == button);
            if (buttonList == null || index < 0 || index >= buttonList.Count) return;

            // Only stores the index; the button is not selected here.
            m_selectedID = index;
        }
    }
}
