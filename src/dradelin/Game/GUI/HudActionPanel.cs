/*
 * Drives a HUD action panel placed over a world point that shows a chosen set of child blocs:
 * button prompts with progress bars, a device name, minigame blocs and a text bloc. SetPanelState
 * maps a PanelState to one of the inspector-set ActivatedPanels presets. ActivatePanels then
 * switches each bloc through SetBlocState, and the animator's Open bool plays the open or close
 * animation. Showing a bloc activates it at once, while hiding one only fires its Close trigger.
 * Labels go through the external translation lookup.
 */
using UnityEngine;

using dradelin.Engine.Actors.PC;
using dradelin.Game.Networking;
using dradelin.Game.Objects;
using dradelin.Game.ExternalFiles;
using static dradelin.Game.Objects.MinigameSelection;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/HUD/HudActionPanel")]
    public class HudActionPanel : dradelin.Engine.GUI.HUDElement
    {
        public enum VRPosition
        {
            noVR,
            test1,
            test2,
            test3,
            test4,
            test5,
            test6
        }

        public Animator panelAnim;
        public HudPanelBloc blocDeviceName;
        public HudPanelActionBloc blocAButton;
        public HudPanelActionBloc blocADownLoad;
        public HudPanelActionBloc blocXButton;
        public HudPanelBloc blocMGInstruction;
        public HudPanelMinigameBloc blocMG;
        public HudPanelBloc blocMGControls;
        public HudPanelActionBloc blocBButton;
        public HudPanelBloc blocText;

        /// <summary>
        /// Inspector presets, one per panel state; MinigameEnd reuses ButtonState, and Close uses
        /// ClosesState.
        /// </summary>
        public ActivatedPanels ButtonState;
        public ActivatedPanels MinigameState;
        public ActivatedPanels MinigameNoControls;
        public ActivatedPanels ClosesState;
        public ActivatedPanels TextOnly;


        public VRPosition vrPosition;

        public enum LabelledPanel
        {
            AButton,
            XButton,
            BButton,
            DeviceName,
            MinigameInstruction,
            TextBloc,
            ADownload
        }

        public PCController m_pcCtrl
        {
            get;
            set;
        }

        /// <summary>
        /// Added after projection by the SetPosition overloads when useOffset is set; the stealth
        /// offset wins when useStealthOffset is also true.
        /// </summary>
        public Vector3 hackerOffset = Vector3.zero;
        public Vector3 stealthOffset = Vector3.zero;

        /// <summary>
        /// When true, an A prompt uses the download bloc instead of the plain A bloc; Start resets
        /// it to false.
        /// </summary>
        public bool alternativeABloc
        {
            get;
            set;
        }

        /// <summary>
        /// Written by SetPanelState after the blocs and animation have been updated.
        /// </summary>
        public PanelState currentState
        {
            get;
            set;
        }

        public void Start()
        {
            alternativeABloc = false;
        }


        /// <summary>
        /// The main camera gives viewport coordinates (x and y from 0 to 1, z as the distance in
        /// front of it). The GUI camera turns them back into a world point at that same distance,
        /// so the panel overlays the target on screen.
        /// </summary>
        public void SetPosition(Transform tr, bool useOffset = false, bool useStealthOffset = false)
        {
            if (useOffset)
            {
                if (useStealthOffset)
                {
                    transform.position = guiCamera.ViewportToWorldPoint(mainCamera.WorldToViewportPoint(tr.position)) + stealthOffset;
                }
                else
                {
                    transform.position = guiCamera.ViewportToWorldPoint(mainCamera.WorldToViewportPoint(tr.position)) + hackerOffset;
                }

            }
            else
            {
                transform.position = guiCamera.ViewportToWorldPoint(mainCamera.WorldToViewportPoint(tr.position));
            }
        }

        /// <summary>
        /// Same projection as the Transform overload, except that with an offset the panel moves
        /// only when the PlayerData singleton exists and VR is off; otherwise the transform stays
        /// where it was.
        /// </summary>
        public void SetPosition(Vector3 pos, bool useOffset = false, bool useStealthOffset = false)
        {
            if (useOffset)
            {
                if (useStealthOffset)
                {
                    if (dradelin.Core.Singleton<PlayerData>.instance && !dradelin.Core.Singleton<PlayerData>.instance.useVR)
                    {
                        transform.position = guiCamera.ViewportToWorldPoint(mainCamera.WorldToViewportPoint(pos)) + stealthOffset;
                    }

                }
                else
                {
                    if (dradelin.Core.Singleton<PlayerData>.instance && !dradelin.Core.Singleton<PlayerData>.instance.useVR)
                    {
                        transform.position = guiCamera.ViewportToWorldPoint(mainCamera.WorldToViewportPoint(pos)) + hackerOffset;
                    }
                        
                }

            }
            else
            {
                transform.position = guiCamera.ViewportToWorldPoint(mainCamera.WorldToViewportPoint(pos));
            }
        }

        /// <summary>
        /// Only the four button blocs have progress bars; other labels are ignored.
        /// </summary>
        public void FillProgressBar(LabelledPanel panel, float duration)
        {
            switch (panel)
            {
                case LabelledPanel.AButton:
                    blocAButton.FillProgressBar(duration);
                    break;

                case LabelledPanel.ADownload:
                    // The download bloc is activated first because its FillProgressBar does
                    // nothing while the object is inactive.
                    blocADownLoad.gameObject.SetActive(true);
                    blocADownLoad.FillProgressBar(duration);
                    break;

                case LabelledPanel.BButton:
                    blocBButton.FillProgressBar(duration);
                    break;

                case LabelledPanel.XButton:
                    blocXButton.FillProgressBar(duration);
                    break;

            }
        }

        /// <summary>
        /// feedback -1 clears the bar at once. A value of 1 shows the fail image and 0 or 2 the
        /// normal one, each for the bloc's stopProgressDuration, before the bar is cleared.
        /// </summary>
        public void StopProgressBar(LabelledPanel panel, int feedback)
        {
            switch (panel)
            {
                case LabelledPanel.AButton:
                    blocAButton.StopProgressBar(feedback);
                    break;

                case LabelledPanel.ADownload:
                    blocADownLoad.StopProgressBar(feedback);
                    break;

                case LabelledPanel.BButton:
                    blocBButton.StopProgressBar(feedback);
                    break;

                case LabelledPanel.XButton:
                    blocXButton.StopProgressBar(feedback);
                    break;
            }
        }

        public void SetPanelText(LabelledPanel panel, string text)
        {
            // The text is first tried as a translation tag; if the lookup returns null or empty,
            // the raw text is shown, so a plain string passes through unchanged.
            string translate = ExternalFilesManager.FindTextFromTag(text);

            if (!string.IsNullOrEmpty(translate))
            {
                text = translate;
            }

            switch (panel)
            {
                case LabelledPanel.AButton:
                    blocAButton.SetMainLabel(text);
                    break;

                case LabelledPanel.ADownload:
                    blocADownLoad.SetMainLabel(text);
                    break;

                case LabelledPanel.BButton:
                    blocBButton.SetMainLabel(text);
                    break;

                case LabelledPanel.XButton:
                    blocXButton.SetMainLabel(text);
                    break;

                case LabelledPanel.DeviceName:
                    blocDeviceName.SetMainLabel(text);
                    break;

                case LabelledPanel.MinigameInstruction:
                    blocMGInstruction.SetMainLabel(text);
                    break;

                case LabelledPanel.TextBloc:
                    blocText.SetMainLabel(text);
                    break;

            }
        }

        /// <summary>
        /// The button flags are used only for ButtonState and MinigameEnd; the other states show
        /// their preset blocs and ignore them.
        /// </summary>
        public void SetPanelState(PanelState state, bool AButton = false, bool XButton = false, bool BButton = false)
        {
            switch (state)
            {
                case PanelState.ButtonState:
                    if (state == PanelState.MinigameState)
                    {
                        break;
                    }
                    ActivatePanels(ButtonState, AButton, XButton, BButton);
                    AnimOpen();
                    currentState = PanelState.ButtonState;

                    break;

                // Shows the same blocs as ButtonState but records MinigameEnd, so callers can tell
                // the two apart through currentState.
                case PanelState.MinigameEnd:

                    ActivatePanels(ButtonState, AButton, XButton, BButton);
                    AnimOpen();
                    currentState = PanelState.MinigameEnd;

                    break;

                case PanelState.MinigameState:
                    ActivatePanels(MinigameState);
                    AnimOpen();
                    currentState = PanelState.MinigameState;

                    break;

                case PanelState.TextOnly:
                    ActivatePanels(TextOnly);
                    AnimOpen();
                    currentState = PanelState.TextOnly;
                    break;

                // Hides blocs per the ClosesState preset and clears the animator's Open bool.
                case PanelState.Close:
                    ActivatePanels(ClosesState);
                    AnimClose();
                    currentState = PanelState.Close;
                    break;
            }
        }

        /// <summary>
        /// Minigame types without a case here leave the bloc untouched.
        /// </summary>
        public void ActivateMinigame(MinigameType MGType)
        {
            if (!blocMG)
            {
                return;
            }

            switch (MGType)
            {
                case MinigameType.InputCombo:
                    blocMG.StartInputcombo();
                    break;

                case MinigameType.InputSpam:
                    blocMG.StartInputspam();
                    break;

                case MinigameType.CoopDoor:
                    blocMG.StartCoopDoor();
                    break;

                case MinigameType.CoopAlarm:
                    blocMG.StartCoopAlarm();
                    break;
            }
        }

        [System.Serializable]
        public class ActivatedPanels
        {
            public bool blocDeviceName;
            public bool blocButtonsAX;
            public bool blocMGInstruction;
            public bool blocMG;
            public bool blocMGControls;
            public bool blocBackButton;
            public bool blocText;
        }

        public enum PanelState
        {
            ButtonState,
            MinigameState,
            MinigameEnd,
            Close,
            TextOnly
        }

        /// <summary>
        /// Each flag of the preset switches its blocs on or off, and a null preset leaves every
        /// bloc as it is. Order matters: the minigame and text sections run after the button
        /// section and hide the B bloc again, so B never stays visible alongside them, even when
        /// Bbutton is true.
        /// </summary>
        void ActivatePanels(ActivatedPanels activePanels, bool Abutton = false, bool Xbutton = false, bool Bbutton = false)
        {
            if (activePanels == null)
            {
                return;
            }

            if (activePanels.blocDeviceName)
            {
                SetBlocState(blocDeviceName, true);
            }
            else if (!activePanels.blocDeviceName)
            {
                SetBlocState(blocDeviceName, false);
            }
            // Example: with the A/X section on, Abutton true and alternativeABloc true, the
            // download bloc shows and the plain A bloc hides; with Abutton false, both hide.
            if (activePanels.blocButtonsAX)
            {
                if (Abutton)
                {
                    if (alternativeABloc)
                    {
                        SetBlocState(blocADownLoad, true);
                        SetBlocState(blocAButton, false);
                    }
                    else
                    {
                        SetBlocState(blocADownLoad, false);
                        SetBlocState(blocAButton, true);
                    }
                }
                else
                {
                    SetBlocState(blocADownLoad, false);
                    SetBlocState(blocAButton, false);
                }



                if (Xbutton)
                {
                    SetBlocState(blocXButton, true);
                }
                else
                {
                    SetBlocState(blocXButton, false);
                }

                if (Bbutton)
                {
                    SetBlocState(blocBButton, true);
                }
                else
                {
                    SetBlocState(blocBButton, false);
                }
            }
            else if (!activePanels.blocButtonsAX)
            {
                // With the A/X section off, the A, download and X blocs hide, but the B bloc keeps
                // its current state unless a later section hides it.
                SetBlocState(blocAButton, false);
                SetBlocState(blocADownLoad, false);
                SetBlocState(blocXButton, false);
            }

            if (activePanels.blocMGInstruction)
            {
                SetBlocState(blocMGInstruction, true);
            }
            else if (!activePanels.blocMGInstruction)
            {
                SetBlocState(blocMGInstruction, false);
            }

            if (activePanels.blocMG)
            {
                SetBlocState(blocMG, true);
                SetBlocState(blocBButton, false);
            }
            else if (!activePanels.blocMG)
            {
                SetBlocState(blocMG, false);
            }

            if (activePanels.blocMGControls)
            {
                SetBlocState(blocMGControls, true);
            }
            else if (!activePanels.blocMGControls)
            {
                SetBlocState(blocMGControls, false);
            }

            if (activePanels.blocText)
            {
                SetBlocState(blocText, true);
                SetBlocState(blocBButton, false);
            }
            else if (!activePanels.blocText)
            {
                SetBlocState(blocText, false);
            }

        }

        /// <summary>
        /// Acts only when the object's own active flag differs from the request, so repeated calls
        /// are no-ops. Showing activates the object directly. Hiding calls DisableBloc, which only
        /// fires the Close trigger and leaves the object active.
        /// </summary>
        public void SetBlocState(HudPanelBloc bloc, bool activate)
        {
            if(!bloc)
            {
                return;
            }

            if (activate && bloc && !bloc.gameObject.activeSelf)
            {
                bloc.gameObject.SetActive(true);
            }
            else if (!activate && bloc && bloc.gameObject.activeSelf)
            {
                bloc.DisableBloc();
            }
        }

        public void AnimOpen()
        {
            if (!panelAnim)
            {
                return;
            }

            // The animator needs a bool parameter named Open; AnimClose sets the same parameter to
            // false.
            panelAnim.SetBool("Open", true);
        }

        public void AnimClose()
        {
            if (!panelAnim)
            {
                return;
            }

            panelAnim.SetBool("Open", false);
        }
    }
}
