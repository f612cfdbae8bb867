/*
 * Base for HUD blocs with an animator and a main label. Hiding takes two steps: DisableBloc only
 * fires the Close trigger, and CloseBloc deactivates the object. With no label assigned,
 * SetMainLabel does nothing.
 */
using UnityEngine;

using UnityEngine.UI;


namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/HUD/HudPanelBloc")]
    public class HudPanelBloc : MonoBehaviour {

        public Animator anim;

        public Text mainLabel;

        void Awake()
        {
            if (!anim)
            {
                // Falls back to an Animator on the same object when none is assigned.
                anim = GetComponent<Animator>();
            }
        }

        void OnDisable()
        {
        }

        public void DisableBloc()
        {
            if (anim)
            {
               anim.SetTrigger("Close");
            }
        }

        public void CloseBloc()
        {
            gameObject.SetActive(false);
        }

        public void SetMainLabel(string text)
        {
            if (!mainLabel)
            {
                return;
            }

            mainLabel.text = text;
        }
    }
}
