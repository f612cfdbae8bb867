/*
 * Shows up to three answer buttons for a dialog choice, labelled A, X and Y. SetButtonText
 * receives one text tag per slot: a non-empty tag is resolved to display text and its slot is
 * revealed, and an empty tag hides its slot.
 */
using UnityEngine;
using dradelin.Game.ExternalFiles;
using UnityEngine.UI;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("evlaVex/UI/HudEndDialogAnswerPanel")]
    public class HudEndDialogAnswerPanel : MonoBehaviour
    {
        public Button AButton;
        public Button XButton;
        public Button YButton;

        public Text AText;
        public Text XText;
        public Text YText;

        /// <summary>
        /// Entry for set button text
        /// </summary>
        /// <param name="a"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void SetButtonText(string a = "", string x = "", string y = "")
        {
            int answerActive = 0;
            // A slot is only updated when its Text is assigned. Without a Text, that button keeps
            // its current visibility, even if its tag is empty.
            if (AText)
            {
                if (!string.IsNullOrEmpty(a))
                {
                    answerActive++;
                    // The argument is a tag, not display text. The label shows whatever
                    // FindTextFromTag returns for that tag.
                    AText.text = ExternalFilesManager.FindTextFromTag(a);
                    if (AButton && AButton.transform.parent)
                    {
                        // Visibility is toggled on the button's parent object, not on the button
                        // itself. If the button has no parent, its visibility is never changed.
                        AButton.transform.parent.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (AButton && AButton.transform.parent)
                    {
                        AButton.transform.parent.gameObject.SetActive(false);
                    }
                }
            }
            // The X slot follows the same rule as the A slot, for the second answer.
            if (XText)
            {
                if (!string.IsNullOrEmpty(x))
                {
                    answerActive++;
                    XText.text = ExternalFilesManager.FindTextFromTag(x);
                    if (XButton && XButton.transform.parent)
                    {
                        XButton.transform.parent.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (XButton && XButton.transform.parent)
                    {
                        XButton.transform.parent.gameObject.SetActive(false);
                    }
                }
            }
            // The Y slot handles the third answer. For example, SetButtonText("t1", "", "") with
            // all three Text fields set shows only A and hides X and Y.
            if (YText)
            {
                if (!string.IsNullOrEmpty(y))
                {
                    answerActive++;
                    YText.text = ExternalFilesManager.FindTextFromTag(y);
                    if (YButton && YButton.transform.parent)
                    {
                        YButton.transform.parent.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (YButton && YButton.transform.parent)
                    {
                        YButton.transform.parent.gameObject.SetActive(false);
                    }
                }
            }
        }
    }
}
