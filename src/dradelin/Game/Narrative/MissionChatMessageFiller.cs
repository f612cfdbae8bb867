/*
 * Fills one chat bubble from a MissionChatEntry and keeps its text no wider than sizePercent of
 * the bubble's width. SetText with an entry sets the body and a sender line, then turns on the
 * per-frame width check in Update. SetText with a string sets only the body and runs a single
 * check one frame later. Both depend on the fields cached in Start.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using dradelin.Game.ExternalFiles;

namespace dradelin.Game.Narrative {

    [AddComponentMenu("xlDev/Narrative/MissionChatHandler")]
    public class MissionChatMessageFiller : MonoBehaviour
    {
        #region Var

        private MissionChatEntry m_entry;
        private bool m_resize = false;
        /// <summary>
        /// A value of -1 means not yet measured. The first Update after SetText stores the text's
        /// width here.
        /// </summary>
        private float m_defaultWidth = -1;

        private RectTransform mainRect;
        private RectTransform textRect;
        private LayoutElement layoutElement;

        /// <summary>
        /// Fraction of the bubble width the text may fill; 0.75 on a 400-wide bubble allows 300.
        /// </summary>
        [Range(0, 1)]
        public float sizePercent = 0.75f;
        public Text entryText;
        public Text fromText;

        #endregion

        private void Start()
        {
            mainRect = transform as RectTransform;
            textRect = entryText.transform as RectTransform;
            layoutElement = entryText.GetComponent<LayoutElement>();
        }

        /// <summary>
        /// If the text is wider than the cap, preferredWidth is set to the cap, so a 350-wide text
        /// in a 400-wide bubble at 0.75 becomes 300. When the text fits again and the first
        /// measured width is also under the cap, preferredWidth goes back to that width.
        /// </summary>
        private void Update()
        {
            if (m_resize == false)
                return;

            if(m_defaultWidth == -1)
            {
                m_defaultWidth = textRect.rect.width;
            }
            if(mainRect.rect.width * sizePercent < textRect.rect.width)
            {
                if(layoutElement != null)
                {
                    layoutElement.preferredWidth = mainRect.rect.width * sizePercent;
                }
            }
            else if(layoutElement != null && m_defaultWidth > 0 && layoutElement.preferredWidth != m_defaultWidth)
            {
                if(m_defaultWidth < mainRect.rect.width * sizePercent)
                {
                    layoutElement.preferredWidth = m_defaultWidth;
                }
            }
        }
        #region Public API

        public void SetText(MissionChatEntry entry, float width = 0)
        {
            m_resize = true;
            m_entry = entry;
            if (entryText != null)
            {
                // The body text is passed through ExternalFilesManager.FindTextFromTag before
                // display.
                entryText.text = ExternalFilesManager.FindTextFromTag(m_entry.textBody);
            }
            if (fromText != null)
            {
                // The line reads: the MAIN_MENU_FROM text, the name, an optional player number in
                // parentheses, the MAIN_MENU_AT text and the entry time. A null playerNumber, as
                // for NPC lines, leaves out the parentheses.
                fromText.text = ExternalFilesManager.FindTextFromTag("MAIN_MENU_FROM") 
                    + " " + m_entry.characterName + " ";
                if (m_entry.playerNumber != null)
                    fromText.text += ("(" + m_entry.playerNumber + ") ");
                fromText.text += ExternalFilesManager.FindTextFromTag("MAIN_MENU_AT") + " " + m_entry.time;
            }
        }

        public void SetText(string text, float width)
        {
            if (entryText != null)
            {
                entryText.text = ExternalFilesManager.FindTextFromTag(text);
            }
            //Set the window size
            StartCoroutine(SetWindowSize(width));
        }

        private IEnumerator SetWindowSize(float width)
        {
            if (entryText == null)
                yield break;
            // Waits one frame so the layout has sized the new text before measuring. This check
            // only narrows the text and never restores it.
            yield return null;
            RectTransform mainRect = transform as RectTransform;
            RectTransform textRect = entryText.transform as RectTransform;
            if(mainRect.rect.width * sizePercent < textRect.rect.width)
            {
                if(layoutElement != null)
                    layoutElement.preferredWidth = mainRect.rect.width * sizePercent;
            }
        }
        #endregion
    }
}
