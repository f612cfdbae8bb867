/*
 * Drives a HUD panel that shows up to three actions (simple, special and stop). It writes the
 * action names into Text labels and fires Animator triggers for the capture, minigame, win and
 * idle states. SetLabels fills the labels from a GUINetNodeActions and picks a "1Node", "2Node" or
 * "3Node" layout from how many entries carry an action. Each other method fires one trigger or
 * sets one label. Every method does nothing when its label or Animator is missing, and Start falls
 * back to the Animator on the same GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/HUD/HudActionPanelStealth")]
    public class HudActionPanelStealth : MonoBehaviour
    {
        void Start()
        {
            // Only fills Anim when nothing was assigned in the inspector, so an Animator wired in
            // explicitly is kept.
            if (Anim == null)
            {
                Anim = GetComponent<Animator>();
            }
        }

        void Update()
        {

        }

        public void SetSimpleActionLabel(string s)
        {
            if (SimpleActionLabel != null)
            {
                SimpleActionLabel.text = s;
            }
        }

        public void SetSpecialActionLabel(string s)
        {
            if (SpecialActionLabel != null)
            {
                SpecialActionLabel.text = s;
            }
        }

        public void SetStopActionLabel(string s)
        {
            if (StopActionLabel != null)
            {
                StopActionLabel.text = s;
            }
        }

        public void SetMinigame()
        {
            if (Anim != null)
            {
                Anim.SetTrigger("Minigame");
            }
        }

        public void SetAnimACapture(float duration)
        {
            if (Anim != null)
            {
                // A zero duration becomes 0.1 so the speed division below cannot divide by zero.
                if (duration == 0)
                { duration = 0.1f; }
                Anim.SetTrigger("ACapture");
                // Playback speed scales inversely with duration: 2 seconds gives 1 / 1.7 ≈ 0.59,
                // and 0 (now 0.1) gives about 11.8. This speed stays on the Animator until
                // SetAnimIdle resets it to 1.
                Anim.speed = 1 / (duration * 0.85f);
            }
        }

        public void SetAnimBCapture()
        {
            if (Anim != null)
            {
                Anim.SetTrigger("BCapture");
            }
        }

        public void SetAnimXCapture()
        {
            if (Anim != null)
            {
                Anim.SetTrigger("XCapture");
            }
        }

        public void SetAnimWin()
        {
            if (Anim != null)
            {
                Anim.SetTrigger("Win");
            }
        }

        public void SetAnimSnapPressA()
        {
            if (Anim != null)
            {
                Anim.SetTrigger("SnapPressA");
            }
        }

        public void SetAnimStopSnapPressA()
        {
            if (Anim != null)
            {
                Anim.SetTrigger("NoSnapPressA");
            }
        }

        public void SetAnimIdle()
        {
            if (Anim != null)
            {
                // Restores normal playback speed after SetAnimACapture changed it.
                Anim.speed = 1;
                Anim.SetTrigger("IdleButton");
            }
        }

        public void SetLabels(GUINetNodeActions nodeActions)
        {
            if (nodeActions == null)
            {
                return;
            }

            // Counts only entries whose action is non-null; a named entry without an action still
            // gets its label text but adds nothing to the count.
            int nbActions = 0;

            // Slots with no label or no entry keep whatever text they showed before, since nothing
            // is cleared here.
            if (SimpleActionLabel != null && nodeActions != null && nodeActions.SimpleAction != null)
            {
                SimpleActionLabel.text = nodeActions.SimpleAction.name;
                if (nodeActions.SimpleAction.action != null)
                {
                    nbActions++;
                }
                
            }
            if (SpecialActionLabel != null && nodeActions != null && nodeActions.SpecialAction != null)
            {
                SpecialActionLabel.text = nodeActions.SpecialAction.name;
                if (nodeActions.SpecialAction.action != null)
                {
                    nbActions++;
                }
            }
            if (StopActionLabel != null && nodeActions != null && nodeActions.StopAction != null)
            {
                StopActionLabel.text = nodeActions.StopAction.name;
                if (nodeActions.StopAction.action != null)
                {
                    nbActions++;
                }
            }
            if (Anim != null)
            {
                // With zero counted actions no layout trigger fires; the count cannot exceed 3
                // because only three slots are checked.
                if (nbActions < 1 || nbActions > 3)
                {
                    return;
                }

                if (nbActions == 1)
                {
                    Anim.SetTrigger("1Node");
                }
                else if (nbActions == 2)
                {
                    Anim.SetTrigger("2Node");
                }
                else if (nbActions == 3)
                {
                    Anim.SetTrigger("3Node");
                }
            }
        }

        //inspector fields

        public Text SimpleActionLabel;
        public Text SpecialActionLabel;
        public Text StopActionLabel;

        public Image SimpleActionImage;
        public Image SpecialActionImage;
        public Image StopActionImage;

        public Color disabledColor = Color.gray;
        public Color enabledColor = Color.green;

        /// <summary>
        /// Receives all the triggers; if left empty, Start looks it up on this GameObject.
        /// </summary>
        public Animator Anim;

    }
}
