/*
 * Shows the stealth player's context action panel: a prompt, a progress bar and the device name
 * near the device the player stands by. Trigger-zone calls and scanner toggles only record state:
 * the current device, the action label, the screen position and two flags. LateUpdate turns that
 * state into panel changes each frame. HandleGameStarted must run first to find the action panel.
 * Until then, every method that touches the panel returns early.
 */
using dradelin.Core;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Objects;
using dradelin.Game.Skills;
using UnityEngine;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/HudStealthAgent")]
    public class HudStealthAgent : HudPC
    {
        /// <summary>
        /// The panel, chosen in HandleGameStarted by whether the stealth role is player 1. It is
        /// used for index 0 or 1 into the HUD's action panels.
        /// </summary>
        protected bool alreadyInTriggerZone;
        protected HudActionPanel ActionPanel;
        protected bool m_inTrigger;
        protected bool m_onScanner;
        protected bool m_previousbool;
        private Transform m_previousDevice;
        private Transform m_currentDevice;

        /// <summary>
        /// Label placed on the X button while a device is current.
        /// </summary>
        public string m_stopScannerActionName = string.Empty;

        protected Vector3 m_pos = Vector3.zero;
        private string m_actionName = string.Empty;


        protected override void HandleGameInit()
        {
            base.HandleGameInit();
            if (PlayerData.IsLocalMultiplayer() == false)
            {
                // In single-player, the panel is hidden when the hacker is player 1.
                // HandleGameStarted switches it back on.
                if (PlayerData.IsPlayer1(playerHacker))
                    gameObject.SetActive(false);
            }
            m_inTrigger = false;
            m_onScanner = false;
            m_pos = Vector3.one;
        }

        public override void HandleGameStarted()
        {
            if (Singleton<GUIManager>.instance 
                && Singleton<GUIManager>.instance.HUD
                && Singleton<GUIManager>.instance.HUD.GetComponent<HUD>()
                )
            {
                int id = PlayerData.IsPlayer1(PlayerData.stealth) ? 0 : 1;
                ActionPanel = Singleton<GUIManager>.instance.HUD.GetComponent<HUD>().hudActionPanel[id];
            }

            gameObject.SetActive(true);
        }

        /// <summary>
        /// Enter and Stay record identical state, so either call alone is enough to show the
        /// prompt.
        /// </summary>
        public void EnterInTriggerZone(Vector3 pos, Transform node, string actionName)
        {
            m_currentDevice = node;
            m_actionName = actionName;
            m_inTrigger = true;
            m_pos = pos;
        }

        public void StayInTriggerZone(Vector3 pos, Transform node, string actionName)
        {
            m_currentDevice = node;
            m_actionName = actionName;
            m_inTrigger = true;
            m_pos = pos;
        }

        /// <summary>
        /// The device is kept after exit, so LateUpdate still refreshes its labels while the panel
        /// closes.
        /// </summary>
        public void ExitTriggerZone(Vector3 pos, Transform node, string actionName = "")
        {
            m_currentDevice = node;
            m_actionName = actionName;
            m_pos = pos;
            m_inTrigger = false;
        }

        /// <summary>
        /// The flag is only recorded once the action panel exists.
        /// </summary>
        public void HudDisableScanner(bool active)
        {
            if (!ActionPanel)
                return;
            if (active)
            {
                m_onScanner = true;
            }
            else
            {
                m_onScanner = false;
            }
        }

        public void LateUpdate()
        {
            if (!ActionPanel)
                return;

            if (!playerStealth || !playerStealth.actions)
                return;

            // Only the local player's instance drives this panel.
            if (!playerStealth.actions.isLocalPlayer)
                return;
            if (playerStealth && playerStealth.actions && playerStealth.actions.caught)
            {
                // Being caught overrides both triggers and scanner and closes the panel.
                ActionPanel.SetPanelState(HudActionPanel.PanelState.Close, false, false, false);
                return;
            }
            if (m_inTrigger || m_onScanner)
            {
                // A running minigame keeps control of the panel. Neither the button state nor
                // closing interrupts it.
                if (ActionPanel.currentState == HudActionPanel.PanelState.MinigameState)
                    return;
                // A NetNode whose device type is PC switches the A prompt to its alternative
                // layout.
                if (IsComputer(m_currentDevice))
                    ActionPanel.alternativeABloc = true;
                else
                    ActionPanel.alternativeABloc = false;
                ActionPanel.SetPanelState(HudActionPanel.PanelState.ButtonState, m_inTrigger, m_onScanner, false);
            }
            else if (!m_inTrigger && !m_onScanner)
            {
                if (ActionPanel.currentState == HudActionPanel.PanelState.MinigameState)
                    return;
                ActionPanel.SetPanelState(HudActionPanel.PanelState.Close, false, false, false);
            }

            if (m_inTrigger || m_onScanner)
                ActionPanel.SetPosition(m_pos, true, true);
            
            // Labels are rewritten every frame while a device is known, including right after
            // leaving its zone.
            if (m_currentDevice)
            {
                ActionPanel.SetPanelText(HudActionPanel.LabelledPanel.ADownload, m_actionName);
                ActionPanel.SetPanelText(HudActionPanel.LabelledPanel.AButton, m_actionName);
                ActionPanel.SetPanelText(HudActionPanel.LabelledPanel.XButton, m_stopScannerActionName);
                ActionPanel.SetPanelText(HudActionPanel.LabelledPanel.DeviceName, m_currentDevice.name);
            }
        }

        public void SetProgressBar(float delay)
        {
            if (!ActionPanel)
                return;
            // The same delay fills both the A button and download bars, since either layout may be
            // showing.
            ActionPanel.FillProgressBar(HudActionPanel.LabelledPanel.AButton, delay);
            ActionPanel.FillProgressBar(HudActionPanel.LabelledPanel.ADownload, delay);
        }

        public void StopProgressBar(int feedback = -1)
        {
            if (!ActionPanel)
                return;
            ActionPanel.StopProgressBar(HudActionPanel.LabelledPanel.AButton, feedback);
            ActionPanel.StopProgressBar(HudActionPanel.LabelledPanel.ADownload, feedback);
        }
        private bool IsComputer(Transform tr)
        {
            // Null, a missing NetNode or a non-PC device type all count as not a computer.
            if (!tr)
                return false;

            if(tr.GetComponent<NetNode>() && tr.GetComponent<NetNode>().deviceType == NetDeviceType.PC)
                return true;

            return false;
        }
    }
}
