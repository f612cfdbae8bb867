/*
 * Lets a popup or local menu take over the actions of the nearest UIMenuInput above it. When the
 * popup is enabled, its buttons are pushed on top of that parent's action stacks. When it is
 * disabled they are removed, so the parent falls back to whatever lay beneath.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.Events;
using UnityEngine.UI;
using dradelin.Game.Networking;

namespace dradelin.Game.GUI 
{
    ///<summary>
    /// Use this script for popups/localMenus
    ///</summary>
    public class UIMenuPopupInput : MonoBehaviour
    {
        public Button AButton;
        public Button BButton;
        public Button XButton;
        public Button YButton;
        public Button StartButton;

        protected UIMenuInput parent;

        protected void Awake()
        {
            parent = GetComponentInParent<UIMenuInput>();
        }

        protected void OnEnable()
        {
            StartCoroutine(OnEnableRoutine());
            
        }

        protected IEnumerator OnEnableRoutine()
        {
            // Registration waits for the end of the frame, so the popup's buttons join the stacks
            // only after this frame's Update calls have run.
            yield return new WaitForEndOfFrame();

            if (!parent) parent = GetComponentInParent<UIMenuInput>();
            if (!parent) yield break;

            if (AButton != null) parent.AButtonList.Add(AButton);
            if (BButton != null) parent.BButtonList.Add(BButton);
            if (XButton != null) parent.XButtonList.Add(XButton);
            if (YButton != null) parent.YButtonList.Add(YButton);
            if (StartButton != null) parent.StartButtonList.Add(StartButton);
        }
        
        protected void OnDisable()
        {

            if (!parent) parent = GetComponentInParent<UIMenuInput>();
            if (!parent) return;

            // List.Remove drops the first match and leaves the list unchanged when the button is
            // absent, so disabling before registration happened changes nothing.
            if (AButton != null) parent.AButtonList.Remove(AButton);
            if (BButton != null) parent.BButtonList.Remove(BButton);
            if (XButton != null) parent.XButtonList.Remove(XButton);
            if (YButton != null) parent.YButtonList.Remove(YButton);
            if (StartButton != null) parent.StartButtonList.Remove(StartButton);

        }
        
    }

}
