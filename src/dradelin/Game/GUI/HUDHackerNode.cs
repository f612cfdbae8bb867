/*
 * Drives one HUD panel that shows a network node. Assigning Node fills the label and icon and
 * shows the panel, and assigning null blanks them. Showing and hiding act on transform.parent, so
 * the component expects to sit on a child of the panel root, which HUDHackerNodeHandler moves and
 * pools. The other methods set Animator triggers, the Capture bool and the playback speed, and
 * each skips the Animator when none is assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using dradelin.Engine.Objects;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/HUD/HUDHackerNode")]
    public class HUDHackerNode : MonoBehaviour
    {
        public Animator animator;

        /// <summary>
        /// The handler assigns these from its own colors. Within this class only defaultColor is
        /// read, to tint the icon when Node is cleared.
        /// </summary>
        public Color defaultColor { get; set; }
        public Color idleColor { get; set; }
        public Color selectedColor { get; set; }
        public Color hackedColor { get; set; }

        public Text nodeText;
        public Image nodeIcon;
        public Sprite defaultIcon;

        private NetNode m_Node;
        public NetNode Node
        {
            get { return m_Node; }
            set { 
                // A non-null node makes the parent active and copies the node's name. The icon
                // changes only when both nodeIcon and the node's hudIcon exist, and its color is
                // not restored, so it keeps its last tint.
                m_Node = value;

                if(m_Node != null)
                {
                    transform.parent.gameObject.SetActive(true);
                    if (nodeText != null)
                        nodeText.text = m_Node.name;
                    if (nodeIcon != null && m_Node.hudIcon != null)
                    {
                        nodeIcon.enabled = true;

                        // Walks the icon hierarchy, including inactive children and the root
                        // itself. It copies the sprite of the first Transform tagged
                        // DynamicContent that carries an Image; if none matches, the previous
                        // sprite stays.
                        foreach (var tr in m_Node.hudIcon.icon.GetComponentsInChildren<Transform>(true))
                        {
                            if (tr == null)
                                continue;
                            
                            if (tr.CompareTag("DynamicContent") && tr.GetComponent<Image>())
                            {
                                nodeIcon.sprite = tr.GetComponent<Image>().sprite;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    if (nodeText != null)
                        nodeText.text = " ";
                    if (nodeIcon != null)
                    {
                        // Clearing tints and hides the icon but leaves the parent active, so
                        // callers hide the panel themselves.
                        nodeIcon.color = defaultColor;
                        nodeIcon.enabled = false;
                    }
                }
            }
        }

        // Use this for initialization
        void Start()
        {
            // Writes the field directly and bypasses the setter, so the label and icon are left
            // untouched.
            m_Node = null;
        }

        public void SetSelected()
        {
            if (animator != null)
            {
                animator.speed = 1f;
                animator.SetTrigger("Selected");
            }
        }

        public void SetIdle()
        {
            if (animator != null)
            {
                animator.speed = 1f;
                animator.SetTrigger("Idle");
            }
        }

        public void SetRemove()
        {
            if (animator != null)
                animator.speed = 1f;
            // Ends any running grab (Capture off, speed 1) and makes the panel visible before
            // Remove fires.
            StopGrabbAnim();
            transform.parent.gameObject.SetActive(true);

            if (animator != null)
                animator.SetTrigger("Remove");

            // Hides the panel one second later. With no Animator the coroutine ends at once and
            // the panel stays visible.
            StartCoroutine(RemoveAnim(animator));
        }

        System.Collections.IEnumerator RemoveAnim(Animator anim)
        {
            if (anim == null)
                yield break;
            yield return new WaitForSeconds(1);
            nodeText.text = string.Empty;
            transform.parent.gameObject.SetActive(false);
        }

        /// <summary>
        /// Unlike SetRemove, this starts no timer; HUDHackerNodeHandler frees and hides the panel
        /// 1.5 seconds after calling it.
        /// </summary>
        public void SetRelease()
        {
            if (animator != null)
                animator.speed = 1f;
            StopGrabbAnim();
            transform.parent.gameObject.SetActive(true);

            if (animator != null)
                animator.SetTrigger("Releasing");
        }

        /// <summary>
        /// Waits 1.5 seconds, the same span as the handler's release wait, then clears the label
        /// and hides the panel.
        /// </summary>
        System.Collections.IEnumerator ReleaseAnim(Animator anim)
        {
            if (anim == null)
                yield break;
            yield return new WaitForSeconds(1.5f);
            nodeText.text = string.Empty;
            transform.parent.gameObject.SetActive(false);
        }

        

        public void GrabbAnim(float duration)
        {
            if (animator != null)
            {
                // A zero duration becomes 0.1 so the division below is never by zero.
                if(duration == 0)
                    duration = 0.1f;

                animator.SetBool("Capture", true);
                // Speed is 1 / (0.85 × duration): a 2 second grab gives about 0.59, and the 0.1
                // fallback gives about 11.8.
                animator.speed = 1f / (duration * 0.85f);
            }
        }

        /// <summary>
        /// Fires Captured and returns to normal speed after a GrabbAnim speed change. The Capture
        /// bool stays set until StopGrabbAnim clears it.
        /// </summary>
        public void CaptureTrigger()
        {
            if (animator != null)
            {
                animator.SetTrigger("Captured");

                animator.speed = 1f;
            }
        }

        public void StopGrabbAnim()
        {
            if (animator != null)
            {
                animator.speed = 1f;
                animator.SetBool("Capture", false);
            }
        }

        public void Notifydanger()
        {
            if (animator != null)
            {
                animator.speed = 1f;
                animator.SetTrigger("Alert");
            }
        }

        /// <summary>
        /// Changes only the label; the next Node assignment overwrites it.
        /// </summary>
        public void SetText(string s)
        {
            if (nodeText != null)
            {
                nodeText.text = s; 
            }
        }
    }
}
