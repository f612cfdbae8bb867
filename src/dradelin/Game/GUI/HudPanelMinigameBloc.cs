/*
 * Minigame bloc holding one panel and one instruction object per minigame type. Each Start method
 * activates the matching panel and instruction, skipping any that are unassigned. The two input
 * minigames also fire an animator trigger, while the two coop ones leave the animator alone.
 * Disabling the bloc resets the animator and hides all four instructions, but leaves the panels
 * for HudActionPanelMinigames to close.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using dradelin.Game.GUI;

using Action = System.Action;
using dradelin.Game.Objects;
using Type = System.Type;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/HUD/HudPanelMinigameBloc")]
    public class HudPanelMinigameBloc : HudPanelBloc
    {
        public HudActionPanelMinigames InputComboPanel;
        public HudActionPanelMinigames InputSpamPanel;
        public HudActionPanelMinigames CoopDoorPanel;
        public HudActionPanelMinigames CoopAlarmPanel;

        public GameObject InputComboInstruction;
        public GameObject InputSpamInstruction;
        public GameObject CoopDoorInstruction;
        public GameObject CoopAlarmInstruction;

        public void StartInputcombo()
        {
            if (InputComboPanel)
            {
                InputComboPanel.gameObject.SetActive(true);
            }

            if (InputComboInstruction)
            {
                InputComboInstruction.SetActive(true);
            }

            if (anim)
            {
                // Rebind resets the animator to its default state, so the combo opening plays from
                // the start even if another animation was still running.
                anim.Rebind();
                anim.SetTrigger("Open_Konami");
            }
        }

        public void StartInputspam()
        {
            if (InputSpamPanel)
            {
                InputSpamPanel.gameObject.SetActive(true);
            }

            if (InputSpamInstruction)
            {
                InputSpamInstruction.SetActive(true);
            }

            if (anim)
            {
                // No rebind comes first here, so the trigger applies to whatever state the
                // animator is in.
                anim.SetTrigger("Open_Spam");
            }
        }

        public void StartCoopDoor()
        {
            if (CoopDoorPanel)
            {
                CoopDoorPanel.gameObject.SetActive(true);
            }

            if (CoopDoorInstruction)
            {
                CoopDoorInstruction.SetActive(true);
            }
        }

        public void StartCoopAlarm()
        {
            if (CoopAlarmPanel)
            {
                CoopAlarmPanel.gameObject.SetActive(true);
            }

            if (CoopAlarmInstruction)
            {
                CoopAlarmInstruction.SetActive(true);
            }
        }

        public void OnDisable()
        {
            if (anim)
            {
                // Resetting on disable means the next open, including the spam trigger, starts
                // from the default state.
                anim.Rebind();
            }

            if (InputComboInstruction)
            {
                InputComboInstruction.SetActive(false);
            }

            if (InputSpamInstruction)
            {
                InputSpamInstruction.SetActive(false);
            }

            if (CoopDoorInstruction)
            {
                CoopDoorInstruction.SetActive(false);
            }

            if (CoopAlarmInstruction)
            {
                CoopAlarmInstruction.SetActive(false);
            }
        }
    }
}
