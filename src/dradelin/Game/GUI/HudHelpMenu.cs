/*
 * Toggles a per-player controls help panel on a button press, and pages it left or right while it
 * is shown. Start picks the hacker or the stealth panel by comparing pcCtrl with PlayerData, hides
 * both panels, and sets the animator to Disabled. Update then reads the help, right and left
 * inputs every frame. While the panel is shown, the player's actions are flagged as disabled, and
 * they are re-enabled when it closes.
 */
using UnityEngine;


namespace dradelin.Game.GUI
{
    [AddComponentMenu("evlaVex/UI/HudHelpMenu")]
    public class HudHelpMenu : dradelin.Engine.GUI.HUDElement
    {
        public GameObject HackerControl;
        public GameObject StealthControl;
        public Animator anim;

        GameObject currentPlayerControlGO;
        HudHelpMenuAnim currentPlayerHelpAnim;


        bool m_inputHelp = false;
        bool m_helpPrinted = false;



        void Start()
        {
            // Without pcCtrl, no panel is chosen, so Update returns at its first check on every
            // frame.
            if (!pcCtrl)
                return;

            if (HackerControl != null)
                HackerControl.SetActive(false);

            if (StealthControl != null)
                StealthControl.SetActive(false);

            // If pcCtrl is neither the hacker nor the stealth player, currentPlayerHelpAnim stays
            // null and Update does nothing.
            if (pcCtrl == PlayerData.hacker)
            {
                if (HackerControl != null)
                {
                    currentPlayerControlGO = HackerControl;
                    currentPlayerHelpAnim = HackerControl.GetComponent<HudHelpMenuAnim>();
                    currentPlayerControlGO.SetActive(false);
                }
            }
            else if (pcCtrl == PlayerData.stealth)
            {
                if (StealthControl != null)
                {
                    currentPlayerControlGO = StealthControl;
                    currentPlayerHelpAnim = StealthControl.GetComponent<HudHelpMenuAnim>();
                    currentPlayerControlGO.SetActive(false);
                }
            }

            // If no Animator is assigned, the one on this object is used.
            if (anim == null)
                anim = GetComponent<Animator>();
            if (anim != null)
                anim.SetTrigger("Disabled");
        }

        void Update()
        {
            if (currentPlayerHelpAnim == null)
                return;

            if (currentPlayerControlGO == null)
                return;

            if (!pcCtrl || !pcCtrl.inputHandler)
                return;

            string inputNameUsed = pcCtrl.inputHandler.helpController;

            if (!string.IsNullOrEmpty(inputNameUsed) && dradelin.Core.Singleton<Game.Inputs.InputInterface>.instance.GetButtonDown(inputNameUsed))
            {
                // m_inputHelp is true only on the frame the button goes down, so holding the
                // button toggles the panel once. isController is set here and is never cleared in
                // this class.
                m_inputHelp = true;
                currentPlayerHelpAnim.isController = true;
            }
            else
                m_inputHelp = false;

            //Gestion de l'affichage des touches 
            if (m_inputHelp)
            {
                //desactive l'affichage des touches
                if (m_helpPrinted)
                {
                    // A press while the panel is shown closes it. The animator returns to
                    // Disabled, the actions flag is cleared and the panel is deactivated.
                    if (anim != null)
                        anim.SetTrigger("Disabled");

                    if (pcCtrl.actions)
                        pcCtrl.actions.disabled = false;

                    m_helpPrinted = false;

                    currentPlayerControlGO.SetActive(false);
                }
                //active l'affichage des touches
                else
                {
                    // A press while the panel is hidden opens it and sets the player's actions to
                    // disabled.
                    if (anim != null)
                        anim.SetTrigger("Normal");

                    if (pcCtrl.actions)
                        pcCtrl.actions.disabled = true;

                    m_helpPrinted = true;

                    currentPlayerControlGO.SetActive(true);

                }
            }

            inputNameUsed = pcCtrl.inputHandler.helpRight;
            // Paging only happens while the panel is shown. If right and left are pressed on the
            // same frame, right wins.
            if (m_helpPrinted && !string.IsNullOrEmpty(inputNameUsed) && dradelin.Core.Singleton<Game.Inputs.InputInterface>.instance.GetButtonDown(inputNameUsed))
                currentPlayerHelpAnim.MovePanelRight();
            else if (m_helpPrinted && !string.IsNullOrEmpty(pcCtrl.inputHandler.helpLeft) && dradelin.Core.Singleton<Game.Inputs.InputInterface>.instance.GetButtonDown(pcCtrl.inputHandler.helpLeft))
                currentPlayerHelpAnim.MovePanelLeft();
        }
    }
}
