/*
 * Maps controller and keyboard actions to UI buttons. Each frame, Update polls the shared input
 * singleton and invokes the onClick of the button bound to the first pressed action that passes
 * its checks, then returns, so at most one handler fires per frame. Each action has a default
 * button set in the Inspector and a list used as a stack; the last entry, pushed by EnableOnly or
 * by UIMenuPopupInput, overrides the default. Per-action enabled flags gate the actions: Start
 * turns all seven on, and EnableOnly and EnableAll change five of them.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;
using dradelin.Game.Networking;

namespace dradelin.Game.GUI 
{
	[AddComponentMenu("xlDev/UI/HUD/UIMenuInput")]
	public class UIMenuInput : MonoBehaviour
	{
		public Button AButton;
		public Button BButton;
		public Button XButton;
		public Button YButton;
        public Button LBButton;
        public Button RBButton;
        public Button StartButton;

        /// <summary>
        /// Override stacks, one per action, where the last element is the one invoked. This class
        /// only adds entries; removal is left to outside code such as UIMenuPopupInput.OnDisable.
        /// </summary>
        List<Button> m_AButtonList = new List<Button>(8);
		List<Button> m_BButtonList = new List<Button>(8);
		List<Button> m_XButtonList = new List<Button>(8);
		List<Button> m_YButtonList = new List<Button>(8);
        List<Button> m_StartButtonList = new List<Button>(8);
        List<Button> m_LBButtonList = new List<Button>(8);
        List<Button> m_RBButtonList = new List<Button>(8);
        
        // External properties
        // ##################################################
        public bool AButtonEnabled { get; set; }
        public bool BButtonEnabled { get; set; }
        public bool XButtonEnabled { get; set; }
        public bool YButtonEnabled { get; set; }
        public bool StartButtonEnabled { get; set; }
        public bool LBButtonEnabled { get; set; }
        public bool RBButtonEnabled { get; set; }

        public List<Button> AButtonList
        {
            get { return m_AButtonList; }
            protected set { m_AButtonList = value; }
        }

        public List<Button> BButtonList
        {
            get { return m_BButtonList; }
            protected set { m_BButtonList = value; }
        }

        public List<Button> XButtonList
        {
            get { return m_XButtonList; }
            protected set { m_XButtonList = value; }
        }

        public List<Button> YButtonList
        {
            get { return m_YButtonList; }
            protected set { m_YButtonList = value; }
        }

        public List<Button> StartButtonList
        {
            get { return m_StartButtonList; }
            protected set { m_StartButtonList = value; }
        }

        public List<Button> LBButtonList
        {
            get { return m_LBButtonList; }
            protected set { m_LBButtonList = value; }
        }

        public List<Button> RBButtonList
        {
            get { return m_RBButtonList; }
            protected set { m_RBButtonList = value; }
        }
        // ##################################################
        // End of external properties

        private void Start()
        {
            AButtonEnabled = true;
            BButtonEnabled = true;
            XButtonEnabled = true;
            YButtonEnabled = true;
            StartButtonEnabled = true;
            LBButtonEnabled = true;
            RBButtonEnabled = true;
        }

        private void Update()
		{
			// "Help_Keyboard" is also read by the start branch below. Because this branch returns
			// after firing, the start branch only receives it when the A button is missing,
			// disabled or not interactable.
			if(Core.Singleton<Game.Inputs.InputInterface>.instance.GetButtonDown("Use_P1") ||
                Core.Singleton<Game.Inputs.InputInterface>.instance.GetButtonDown("Use_Keyboard") ||
                Core.Singleton<Game.Inputs.InputInterface>.instance.GetButtonDown("Help_Keyboard"))
			{
				// The default button must pass these checks even when a stacked button is the one
				// invoked. The stacked button's own interactable state is not checked.
				if(AButton != null && AButton.onClick != null && AButtonEnabled && AButton.interactable)
                {
                    // Example: after EnableOnly(popupA, ...) the list holds one button, so
                    // pressing "Use_P1" invokes popupA rather than AButton. Once that entry is
                    // removed, AButton answers again.
                    if (AButtonList.Count != 0)
						AButtonList[AButtonList.Count-1].onClick.Invoke();
                    else
						AButton.onClick.Invoke();
                    return;
				}
			}
			if(Core.Singleton<Game.Inputs.InputInterface>.instance.GetButtonDown("Cancel_P1") ||
                Core.Singleton<Game.Inputs.InputInterface>.instance.GetButtonDown("Cancel_Keyboard"))
			{
				if(BButton != null && BButton.onClick != null && BButtonEnabled && BButton.interactable)
                {
                    if (BButtonList.Count != 0)
						BButtonList[BButtonList.Count-1].onClick.Invoke();
                    else
						BButton.onClick.Invoke();
                    return;
				}
			}
			if(Core.Singleton<Game.Inputs.InputInterface>.instance.GetButtonDown("Hack_P1") ||
                Core.Singleton<Game.Inputs.InputInterface>.instance.GetButtonDown("Hack_Keyboard"))
			{
                // Unlike the other actions, only the flag gates this one. A stacked button fires
                // even when XButton is unset, and the branch returns, consuming the press, even
                // when nothing was invoked.
                if (XButtonEnabled)
                {
                    if (XButtonList.Count != 0)
						XButtonList[XButtonList.Count-1].onClick.Invoke();
                    else if (XButton != null && XButton.onClick != null && XButton.interactable)
						XButton.onClick.Invoke();
                    return;
				}
			}
			if(Core.Singleton<Game.Inputs.InputInterface>.instance.GetButtonDown("Skill_P1") ||
                Core.Singleton<Game.Inputs.InputInterface>.instance.GetButtonDown("Skill_Keyboard"))
			{
				if(YButton != null && YButton.onClick != null && YButtonEnabled && YButton.interactable)
                {
                    if (YButtonList.Count != 0)
						YButtonList[YButtonList.Count-1].onClick.Invoke();
                    else
						YButton.onClick.Invoke();
                    return;
				}
			}
            if (Core.Singleton<Game.Inputs.InputInterface>.instance.GetButtonDown("Start_P1") ||
                Core.Singleton<Game.Inputs.InputInterface>.instance.GetButtonDown("Help_Keyboard"))
            {
                if (StartButton != null && StartButton.onClick != null && StartButtonEnabled && StartButton.interactable)
                {
                    if (StartButtonList.Count != 0)
						StartButtonList[StartButtonList.Count-1].onClick.Invoke();
                    else
						StartButton.onClick.Invoke();
                    return;
				}
			}
            if (Core.Singleton<Game.Inputs.InputInterface>.instance.GetButtonDown("FastTravel_Left_P1") ||
                Core.Singleton<Game.Inputs.InputInterface>.instance.GetButtonDown("FastTravel_Left_Keyboard"))
            {
                // EnableOnly never fills the LB and RB lists, and neither it nor EnableAll changes
                // their flags, so they stay on after Start.
                if (LBButton != null && LBButton.onClick != null && LBButtonEnabled && LBButton.interactable)
                {
                    if (LBButtonList.Count != 0)
						LBButtonList[LBButtonList.Count-1].onClick.Invoke();
                    else
						LBButton.onClick.Invoke();
                    return;
				}
			}
            if (Core.Singleton<Game.Inputs.InputInterface>.instance.GetButtonDown("FastTravel_Right_P1") ||
                Core.Singleton<Game.Inputs.InputInterface>.instance.GetButtonDown("FastTravel_Right_Keyboard"))
            {
                if (RBButton != null && RBButton.onClick != null && RBButtonEnabled && RBButton.interactable)
                {
                    if (RBButtonList.Count != 0)
						RBButtonList[RBButtonList.Count-1].onClick.Invoke();
                    else
						RBButton.onClick.Invoke();
				}
			}
		}

        private void OnEnable()
        {
            // Only the five face and start buttons are toggled; LB and RB are left as they are.
            if (AButton != null) AButton.enabled = true;
            if (BButton != null) BButton.enabled = true;
            if (XButton != null) XButton.enabled = true;
            if (YButton != null) YButton.enabled = true;
            if (StartButton != null) StartButton.enabled = true;
        }

        private void OnDisable()
        {
            if (AButton != null) AButton.enabled = false;
            if (BButton != null) BButton.enabled = false;
            if (XButton != null) XButton.enabled = false;
            if (YButton != null) YButton.enabled = false;
            if (StartButton != null) StartButton.enabled = false;
        }

        public void EnableOnly(Button A, Button B, Button X, Button Y, Button start)
        {
            // `A` uses Unity's object test, so a destroyed button counts as null. A null argument
            // turns the action off entirely instead of falling back to the default button.
            if (A && AButtonList != null)
            {
                AButtonList.Add(A);
                AButtonEnabled = true;
            }
            else AButtonEnabled = false;

            if (B && BButtonList != null)
            {
                BButtonList.Add(B);
                BButtonEnabled = true;
            }
            else BButtonEnabled = false;

            if (X && XButtonList != null)
            {
                XButtonList.Add(X);
                XButtonEnabled = true;
            }
            else XButtonEnabled = false;

            if (Y && YButtonList != null)
            {
                YButtonList.Add(Y);
                YButtonEnabled = true;
            }
            else YButtonEnabled = false;

            if (start && StartButtonList != null)
            {
                StartButtonList.Add(start);
                StartButtonEnabled = true;
            }
            else StartButtonEnabled = false;
        }

        /// <summary>
        /// Only the flags are reset. Buttons pushed by EnableOnly stay on their stacks and keep
        /// overriding the defaults.
        /// </summary>
        public void EnableAll()
        {
            AButtonEnabled = true;
            BButtonEnabled = true;
            XButtonEnabled = true;
            YButtonEnabled = true;
            StartButtonEnabled = true;
        }


    }
}
