/*
 * Shows and hides a lobby answer row with up to three answer buttons (A, X, Y). OnOpen finds the
 * parent LobbyMissionPanel and opens the row only if that panel allows answers. OnOpen and OnClose
 * toggle answerGo and drive the X-button animator. SetButtonText fills the labels from text tags,
 * shows or hides each button's parent, and records how many labels it filled. Update then passes
 * that count to the line animator every frame while the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using dradelin.Game.ExternalFiles;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/HUD/LobbyAnswerPanel")]
    public class LobbyAnswerPanel : MonoBehaviour
    {
        /// <summary>
        /// Set true only by a successful OnOpen, and cleared by OnClose, OnDisable and start;
        /// nothing in this class reads it.
        /// </summary>
        public bool opened
        {
            get; set;
        }

        public GameObject answerGo;

        public Animator xbuttonAnim;
        public Animator lineAnim;
        public LobbyMissionPanel missionPanel;

        public Button openButton;
        public Button AButton;
        public Button XButton;
        public Button YButton;
        public Text AText;
        public Text XText;
        public Text YText;

        /// <summary>
        /// Number of labels filled by the last SetButtonText call, from 0 to 3; Update reads it.
        /// </summary>
        private int answerNumber;

        /// <summary>
        /// Clears the open flag and resolves the mission panel; its name is lowercase, so it is not
        /// Unity's Start message and runs only when called.
        /// </summary>
        public void start()
        {
            opened = false;
            GetMissionPanel();
        }

        public void Update()
        {
            // Sends the count every frame so the animator follows the latest SetButtonText call;
            // skipped while disabled or when no line animator is assigned.
            if (isActiveAndEnabled && lineAnim)
                lineAnim.SetInteger("Answers", answerNumber);
        }

        public void OnDisable()
        {
            // Disabling counts as closing, so opened is false again when the object returns;
            // answerGo and the X-button animator are left as they are.
            opened = false;
        }

        public void OnOpen()
        {
            GetMissionPanel();

            // With no panel found, or a panel that forbids answers, the call does nothing and
            // opened stays false.
            if (!missionPanel || !missionPanel.canOpenAnswer)
                return;

            opened = true;
            if (answerGo)
                answerGo.SetActive(true);

            if (xbuttonAnim)
                xbuttonAnim.SetTrigger("Normal");
        }

        public void OnClose()
        {
            opened = false;
            if (answerGo)
                answerGo.SetActive(false);

            if (xbuttonAnim)
                xbuttonAnim.SetTrigger("Disabled");
        }

        /// <summary>
        /// Each slot follows the same rule: a non-empty tag is translated, its button's parent is
        /// shown and the count goes up, while a null or empty tag hides the parent. A slot whose
        /// Text is unassigned is skipped, so it is neither shown, hidden nor counted. For example,
        /// ("tagA", "", "tagY") shows A and Y, hides X and sets answerNumber to 2.
        /// </summary>
        public void SetButtonText(string a = "", string x = "", string y = "")
        {
            int number = 0;

            if (AText)
            {
                if (!string.IsNullOrEmpty(a))
                {
                    number = number + 1;
                    AText.text = ExternalFilesManager.FindTextFromTag(a);

                    if (AButton && AButton.transform.parent)
                        AButton.transform.parent.gameObject.SetActive(true);
                }
                else
                {
                    if (AButton && AButton.transform.parent)
                        AButton.transform.parent.gameObject.SetActive(false);
                }
            }

            if (XText)
            {
                if (!string.IsNullOrEmpty(x))
                {
                    number = number + 1;
                    XText.text = ExternalFilesManager.FindTextFromTag(x);

                    if (XButton && XButton.transform.parent)
                        XButton.transform.parent.gameObject.SetActive(true);
                }
                else
                {
                    if (XButton && XButton.transform.parent)
                        XButton.transform.parent.gameObject.SetActive(false);
                }
            }

            if (YText)
            {
                if (!string.IsNullOrEmpty(y))
                {
                    number = number + 1;
                    YText.text = ExternalFilesManager.FindTextFromTag(y);

                    if (YButton && YButton.transform.parent)
                        YButton.transform.parent.gameObject.SetActive(true);
                }
                else
                {
                    if (YButton && YButton.transform.parent)
                        YButton.transform.parent.gameObject.SetActive(false);
                }
            }

            // Replaces the previous count instead of adding to it.
            answerNumber = number;
        }

        /// <summary>
        /// Keeps a panel that is already assigned. Otherwise it searches this object and its
        /// ancestors, which can leave missionPanel null.
        /// </summary>
        void GetMissionPanel()
        {
            if (missionPanel)
                return;

            missionPanel = GetComponentInParent<LobbyMissionPanel>();
        }
    }
}
