using UnityEngine;
using dradelin.Core;
using dradelin.Game.Inputs;
using dradelin.Engine.Utility;

namespace dradelin.Game.Utility
{
    /// <summary>
    /// Maps logical actions to Input Manager axis names for keyboard or a gamepad slot.
    /// </summary>
    [AddComponentMenu("evlaVex/Utility/InputHandler")]
    public class InputHandler : MonoBehaviour
    {
        /// <summary>
        /// The keyboard suffix is never used; AssignKeyboard uses literal names.
        /// </summary>
        public string keyboard = "_Keyboard";
        /// <summary>
        /// The joystick suffix is appended to each base name, e.g. "Use" + "_P1" gives "Use_P1",
        /// which must exist in the Input Manager.
        /// </summary>
        public string joystick1 = "_P1";
        public string joystick2 = "_P2";

        /// <summary>
        /// The Horizontal input axis.
        /// </summary>
        public string horizontal { get; set; }

        /// <summary>
        /// The Vertical input axis.
        /// </summary>
        public string vertical { get; set; }

        /// <summary>
        /// The Horizontal input axis for the camera.
        /// </summary>
        public string rightHorizontal { get; set; }

        /// <summary>
        /// The Vertical input axis for the camera.
        /// </summary>
        public string rightVertical { get; set; }

        /// <summary>
        /// The use (interact) button;
        /// </summary>
        public string use { get; set; }

        /// <summary>
        /// The cancel/close button;
        /// </summary>
        public string cancel { get; set; }

        /// <summary>
        /// The force use (interact) button;
        /// </summary>
        public string forceUse { get; set; }

        /// <summary>
        /// The special skill:
        /// Targeting or Trip Fungus or Targeting JAR
        /// </summary>
        public string useSkill { get; set; }

        /// <summary>
        /// The shift/fastravel left cycle button;
        /// </summary>
        public string leftButton { get; set; }

        /// <summary>
        /// The shift/fastravel right cycle button;
        /// </summary>
        public string rightButton { get; set; }

        /// <summary>
        /// The run button;
        /// </summary>
        public string rightTrigger { get; set; }
        
        /// <summary>
        /// The dialog button;
        /// </summary>
        public string leftTrigger { get; set; }

        /// <summary>
        /// The minigame up axis.
        /// </summary>
        public string MinigameUp { get; set; }

        /// <summary>
        /// The minigame down axis.
        /// </summary>
        public string MinigameDown { get; set; }

        /// <summary>
        /// The minigame left axis.
        /// </summary>
        public string MinigameLeft { get; set; }

        /// <summary>
        /// The minigame right axis.
        /// </summary>
        public string MinigameRight { get; set; }

        /// <summary>
        /// The minigame up axis.
        /// </summary>
        public string MinigameUp2 { get; set; }

        /// <summary>
        /// The minigame down axis.
        /// </summary>
        public string MinigameDown2 { get; set; }

        /// <summary>
        /// The minigame left axis.
        /// </summary>
        public string MinigameLeft2 { get; set; }

        /// <summary>
        /// The minigame right axis.
        /// </summary>
        public string MinigameRight2 { get; set; }
        
        /// <summary>
        /// The start button.
        /// </summary>
        public string start { get; set; }

        /// <summary>
        /// The select button.
        /// </summary>
        public string select { get; set; }

        /// <summary>
        /// The tab button for dialog.
        /// </summary>
        public string tab { get; set; }

        /// <summary>
        /// The comm beware button.
        /// </summary>
        public string commBeware { get; set; }

        /// <summary>
        /// The comm heare button.
        /// </summary>
        public string commHere { get; set; }

        /// <summary>
        /// The comm ok button.
        /// </summary>
        public string commOk { get; set; }

        /// <summary>
        /// The comm no button.
        /// </summary>
        public string commNo { get; set; }


        /// <summary>
        /// The comm what button.
        /// </summary>
        public string commWhat { get; set; }

        /// <summary>
        /// The start validate button.
        /// </summary>
        public string startValidate { get; set; }

        /// <summary>
        /// The help button.
        /// </summary>
        public string helpController { get; set; }

        /// <summary>
        /// The left help button.
        /// </summary>
        public string helpLeft { get; set; }

        /// <summary>
        /// The right help button.
        /// </summary>
        public string helpRight { get; set; }

        /// <summary>
        /// The setters below must run before the properties are read; until then every name is
        /// null.
        /// </summary>
        public void SetKeyboard()
        {
            AssignKeyboard();
        }

        public void SetJoystick1()
        {
            AssignJoystick(joystick1);
        }

        public void SetJoystick2()
        {
            AssignJoystick(joystick2);
        }

        private void AssignKeyboard()
        {
            horizontal = "Move_Horizontal_Keyboard";
            vertical = "Move_Vertical_Keyboard";

            // Empty strings mark actions with no binding on keyboard; callers must handle an empty
            // axis name.
            rightHorizontal = string.Empty;
            rightVertical = string.Empty;

            use = "Use_Keyboard";
            cancel = "Cancel_Keyboard";
            forceUse = "Hack_Keyboard";
            useSkill = "Skill_Keyboard";

            rightButton = "FastTravel_Right_Keyboard";
            leftButton = "FastTravel_Left_Keyboard";
            rightTrigger = "Run_Keyboard";
            leftTrigger = string.Empty;

            tab = "Dialog_Keyboard";

            MinigameUp = "Minigame_Up_Keyboard";
            MinigameDown = "Minigame_Down_Keyboard";
            MinigameLeft = "Minigame_Left_Keyboard";
            MinigameRight = "Minigame_Right_Keyboard";

            MinigameUp2 = "Minigame_Up2_Keyboard";
            MinigameDown2 = "Minigame_Down2_Keyboard";
            MinigameLeft2 = "Minigame_Left2_Keyboard";
            MinigameRight2 = "Minigame_Right2_Keyboard";

            // startValidate is mapped on keyboard only; AssignJoystick never sets it, so it keeps
            // its previous value.
            startValidate = "Help_Keyboard";
            start = "Start_Keyboard";
            select = string.Empty;

            commBeware = "Comm_Beware_Keyboard";
            commHere = "Comm_Here_Keyboard";
            commOk = "Comm_OK_Keyboard";
            commNo = "Comm_No_Keyboard";
            commWhat = "Comm_What_Keyboard";


            helpController = string.Empty;
            helpLeft = "HelpLeft_Keyboard";
            helpRight = "HelpRight_Keyboard";
        }

        /// <summary>
        /// Overwrites nearly every mapping, so switching devices does not leave stale keyboard
        /// names, except startValidate.
        /// </summary>
        private void AssignJoystick(string joystickName)
        {
            horizontal = "Move_Horizontal" + joystickName;
            vertical = "Move_Vertical" + joystickName;

            rightHorizontal = "Camera_Horizontal" + joystickName;
            rightVertical = "Camera_Vertical" + joystickName;

            use = "Use" + joystickName;
            cancel = "Cancel" + joystickName;
            forceUse = "Hack" + joystickName;
            useSkill = "Skill" + joystickName;

            rightButton = "FastTravel_Right" + joystickName;
            leftButton = "FastTravel_Left" + joystickName;
            rightTrigger = "Run" + joystickName;
            leftTrigger = "Dialog" + joystickName;

            // With XInput each D-pad direction has its own axis; other interfaces share one axis
            // per direction pair.
            if (Singleton<InputInterface>.instance as XInputInterface != null)
            {
                MinigameUp = "Minigame_Up" + joystickName;
                MinigameDown = "Minigame_Down" + joystickName;
                MinigameLeft = "Minigame_Left" + joystickName;
                MinigameRight = "Minigame_Right" + joystickName;
            }
            else
            {
                // Up and Down share the same axis name, so callers must tell the directions apart
                // by the sign of the value.
                MinigameUp = "Minigame_Vertical" + joystickName;
                MinigameDown = "Minigame_Vertical" + joystickName;
                MinigameLeft = "Minigame_Horizontal" + joystickName;
                MinigameRight = "Minigame_Horizontal" + joystickName;
            }



            start = "Start" + joystickName;
            select = string.Empty;
            tab = string.Empty;

            // Comm messages reuse the minigame D-pad axes, so they share buttons with the
            // minigames on gamepads.
            if (Singleton<InputInterface>.instance as XInputInterface != null)
            {
                commBeware = "Minigame_Up" + joystickName;
                commHere = "Minigame_Down" + joystickName;
                commOk = "Minigame_Left" + joystickName;
                commNo = "Minigame_Right" + joystickName;
            }
            else
            {
                commBeware = "Minigame_Vertical" + joystickName;
                commHere = "Minigame_Vertical" + joystickName;
                commOk = "Minigame_Horizontal" + joystickName;
                commNo = "Minigame_Horizontal" + joystickName;
            }

            // commWhat has no gamepad binding.
            commWhat = string.Empty;

            helpController = "Help" + joystickName;
            helpLeft = "HelpLeft" + joystickName;
            helpRight = "HelpRight" + joystickName;
        }
    }
}
