/*
 * Shows the icon of a player's input device on a UI Image. In single-player it follows the global
 * keyboard and joystick switch events, and on enable it reads the state of the MouseDetection
 * found on the PlayerData object. In local multiplayer it ignores which device raised the event
 * and uses the control type of the assigned pcctrl instead. Joystick icons pick the PlayStation or
 * Xbox sprite from PlayerData.instance.deviceIcons.
 */
using UnityEngine;
using dradelin.Engine.Utility;
using dradelin.Core;
using dradelin.Game.Inputs;
using UnityEngine.UI;

namespace dradelin.Game.Utility
{
    [AddComponentMenu("evlaVex/Utility/InputIcons")]
    public class InputIcons : MonoBehaviour
    {
        public Engine.Actors.PC.PCController pcctrl
        {
            get;
            set;
        }

        public Image image;
        public Sprite xbox;
        public Sprite playstation;
        public Sprite keyboard;

        private MouseDetection mouseDetection;
        void Awake()
        {
            GameEvents.SwitchToJoystick += HandleSwitchToJoystick;
            GameEvents.SwitchToKeyboard += HandleSwitchToKeyboard;
            // Looked up only once. If PlayerData does not exist at Awake, OnEnable in
            // single-player never sets an icon.
            if (PlayerData.instance)
            {
                mouseDetection = PlayerData.instance.GetComponent<MouseDetection>();
            }
        }

        void OnDestroy()
        {
            GameEvents.SwitchToKeyboard -= HandleSwitchToKeyboard;
            GameEvents.SwitchToJoystick -= HandleSwitchToJoystick;
        }

        private void HandleSwitchToKeyboard()
        {
            if (!PlayerData.IsLocalMultiplayer())
            {
                SetKeyboardIcon();
            }
            else
            {
                SetInputFromPlayer();
            }
        }

        private void HandleSwitchToJoystick()
        {
            if (!PlayerData.IsLocalMultiplayer())
            {
                SetJoystickIcon();
            }
            else
            {
                SetInputFromPlayer();
            }
        }

        void OnEnable()
        {
            if (!PlayerData.IsLocalMultiplayer())
            {
                if (!mouseDetection)
                    return;

                // Any other MouseDetection state leaves the sprite unchanged.
                if (mouseDetection.m_State == MouseDetection.eInputState.Controller)
                {
                    SetJoystickIcon();
                }
                else if (mouseDetection.m_State == MouseDetection.eInputState.KeyBoard)
                {
                    SetKeyboardIcon();
                }
            }
            else
            {
                SetInputFromPlayer();
            }
        }

        private void SetJoystickIcon()
        {
            // Falls back to an Image on the same GameObject when none was assigned in the
            // inspector.
            if (!image)
                image = GetComponent<Image>();
            if (!image || !PlayerData.instance)
                return;

            // A sprite is used only for its own device setting. For example, with deviceIcons set
            // to Xbox and only playstation assigned, the old sprite stays.
            if (playstation && PlayerData.instance.deviceIcons == PlayerData.DeviceIcons.Playstation)
                image.sprite = playstation;
            else if (xbox && PlayerData.instance.deviceIcons == PlayerData.DeviceIcons.Xbox)
                image.sprite = xbox;
        }

        private void SetKeyboardIcon()
        {
            if (!image)
                image = GetComponent<Image>();
            if (!image || !PlayerData.instance)
                return;

            if (keyboard)
                image.sprite = keyboard;
        }

        private void SetInputFromPlayer()
        {
            // In multiplayer, other code must set pcctrl; until then the icon is never updated.
            if (!pcctrl)
                return;

            // Both joystick slots share one icon, and any other control type leaves the sprite as
            // it is.
            if (pcctrl.controlType == Engine.Actors.PC.PCController.ControlType.Joystick1 || pcctrl.controlType == Engine.Actors.PC.PCController.ControlType.Joystick2)
            {
                SetJoystickIcon();
            }
            else if (pcctrl.controlType == Engine.Actors.PC.PCController.ControlType.Keyboard)
            {
                SetKeyboardIcon();
            }
        }
    }
}
