/*
 * Builds a list of mission buttons with matching chat panels each time the object is enabled,
 * stacks them vertically every frame, and reacts to mission selections from both the host and the
 * guest. Selecting a button through the event system reports to the GUI manager. Selections and
 * pings come back through GameEvents handlers that stay subscribed for the object's whole
 * lifetime. The host's choice opens that mission's chat panel, marks its button and swaps the
 * corporation background, while the guest's choice only marks a button. OnEnable and OnDisable
 * must stay paired, since OnEnable appends to the lists and relies on OnDisable having emptied
 * them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using dradelin.Core;
using dradelin.Game.GUI;
using dradelin.Game.Networking;

namespace dradelin.Game.Narrative
{
    [AddComponentMenu("xlDev/Narrative/MissionSelectionHandler")]
    public class MissionSelectionHandler : MonoBehaviour
    {
        // Private Fields

        #region Fields

        private const float joystickSensibilityThreshold = 0.5f;

        /// <summary>
        /// Holds the generated button components, one for each instantiated prefab that has a
        /// Button. Positions in this list are the indices used for selection and for LateUpdate
        /// stacking.
        /// </summary>
        List<Button> buttons = new List<Button>();
        List<GameObject> ChatPanels = new List<GameObject>();
        /// <summary>
        /// Holds the animators of generated buttons that have one. Its indices line up with the
        /// button indices only when every button carries an Animator, which AnimSelectButton and
        /// HandlePingMission rely on.
        /// </summary>
        List<Animator> ChatButtonAnims = new List<Animator>();

        private NetPlayer currentPlayer;
        private MissionChatHandler[] missionChats;
        private NarrativeMission[] narrativeMission;

        /// <summary>
        /// Index of the mission the host has selected, or -1 before the host picks any. It is reset
        /// on every enable.
        /// </summary>
        private int currentSelectedPanel = -1;
        /// <summary>
        /// Index of the guest's last selection. It starts at 0, so a ping before any guest
        /// selection flashes the first button.
        /// </summary>
        private int GuestSelectedPanel = 0;

        /// <summary>
        /// Cached in OnEnable and read in LateUpdate as the anchor the buttons are stacked under.
        /// </summary>
        private RectTransform parentRect = null;

        #endregion Fields

        // Exposed Fields

        #region Exposed

        [Header("REFERENCES")]
        public GUIManager gui;

        public GameObject buttonParentGO;
        public GameObject buttonPrefab;

        public GameObject chatParentGO;
        public GameObject chatPrefab;

        public Image CorpoBackground;

        public Sprite clawMediaBG;
        public Sprite lexykBG;
        public Sprite GenethicsBG;

        /// <summary>
        /// These objects are hidden in Awake and again on every disable.
        /// </summary>
        public GameObject[] objectsToActivate;

        [Header("PARAMETERS")]
        public uint buttonNumber = 4;

        /// <summary>
        /// Set by HandleLobbyPlayerReady and polled by the WaitTime coroutine on the host. It is
        /// cleared on each enable.
        /// </summary>
        private bool otherPlayerReady = false;

        #endregion Exposed

        // Monobehaviour Methods
        #region MonoBehaviour

        void Awake()
        {
            // These handlers are subscribed in Awake and removed in OnDestroy rather than in
            // OnEnable and OnDisable, so selection, ping and ready events still reach this
            // component while it is disabled.
            GameEvents.SelectMission += HandleSelectMission;
            GameEvents.PingMission += HandlePingMission;
            GameEvents.LobbyPlayerReady += HandleLobbyPlayerReady;


            foreach (GameObject go in objectsToActivate)
            {
                if (go)
                    go.SetActive(false);
            }

        }

        void OnDestroy()
        {
            GameEvents.LobbyPlayerReady -= HandleLobbyPlayerReady;
            GameEvents.SelectMission -= HandleSelectMission;
            GameEvents.PingMission -= HandlePingMission;
        }

        void OnEnable()
        {
            // If any of these four references is missing, nothing is built and the state fields
            // keep their previous values.
            if (buttonParentGO == null || buttonPrefab == null || chatParentGO == null || chatPrefab == null)
                return;

            otherPlayerReady = false;
            currentSelectedPanel = -1;
            GuestSelectedPanel = 0;

            #region Instantiate Objects
            // Each pass creates one button and one chat panel. A prefab instance lacking a Button
            // gets no panel either, so panels and buttons stay in step.
            for (int i = 0; i < buttonNumber; i++)
            {
                GameObject button = Instantiate(buttonPrefab);

                if (button.GetComponent<Button>() == null)
                {
                    continue;
                }

                button.transform.SetParent(buttonParentGO.transform, false);
                buttons.Add(button.GetComponent<Button>());

                if (button.GetComponent<Animator>() != null)
                {
                    ChatButtonAnims.Add(button.GetComponent<Animator>());
                }

                // Copy of the loop counter for the lambda below. C# shares one i across all
                // iterations of a for loop, so capturing i directly would make every button report
                // buttonNumber (4 by default) instead of its own index.
                int temp = i;

                if (buttons[i] != null)
                {
                    if (buttons[i].GetComponent<EventTrigger>() != null)
                    {
                        EventTrigger trigger = buttons[i].GetComponent<EventTrigger>();
                        EventTrigger.Entry entry = new EventTrigger.Entry();
                        entry.eventID = EventTriggerType.Select;
                        entry.callback = new EventTrigger.TriggerEvent();
                        // Selecting a button, by pointer or by navigation, reports its index to
                        // the GUI manager instead of changing the selection here. The change
                        // arrives back through HandleSelectMission.
                        entry.callback.AddListener((eventData) =>
                        {
                            gui.TriggerChangeMissionSelected(temp);
                        });
                        trigger.triggers.Add(entry);
                    }
                }

                GameObject chatPanel = Instantiate(chatPrefab);
                chatPanel.transform.SetParent(chatParentGO.transform, false);
                chatPanel.transform.localScale = Vector3.one;
                ChatPanels.Add(chatPanel);

            }
            #endregion

            parentRect = this.transform as RectTransform;

            // Places every button at the parent's anchored position as a starting point, and
            // LateUpdate then spreads them out. A null entry stops the loop early.
            for (int i = 0; i < buttons.Count; i++)
            {
                if (buttons[i] == null) return;

                RectTransform rect = buttons[i].transform as RectTransform;
                rect.transform.localScale = Vector3.one;
                rect.anchoredPosition3D = new Vector3(parentRect.anchoredPosition.x,
                                                      parentRect.anchoredPosition.y,
                                                      parentRect.anchoredPosition3D.z);
            }


            // The first button gets the top-end style and starts pressed, and the last gets the
            // bottom-end style. With a single button, both apply to the same one.
            if (buttons[0] != null)
            {
                if (buttons[0].GetComponent<Animator>() != null)
                {
                    buttons[0].GetComponent<Animator>().SetTrigger("TopButton");

                    buttons[0].GetComponent<Animator>().SetTrigger("Pressed");
                }
            }

            if (buttons[buttons.Count - 1] != null)
            {
                if (buttons[buttons.Count - 1].GetComponent<Animator>() != null)
                {
                    buttons[buttons.Count - 1].GetComponent<Animator>().SetTrigger("BottomButton");
                }

            }

            if (NetManager.instance == null)
                return;

            // The local player decides the role: a client tells the lobby it is ready and returns,
            // while the host waits for that signal.
            currentPlayer = NetManager.instance.localPlayer;

            if (currentPlayer)
            {
                if (!currentPlayer.isServer)
                {
                    GUIEvents.TriggerLobbyPlayerReady();
                }
            }

            if (currentPlayer)
            {
                if (!currentPlayer.isServer)
                    return;

                StartCoroutine(WaitTime());
            }


        }

        void OnDisable()
        {
            foreach (GameObject go in objectsToActivate)
            {
                if (go)
                    go.SetActive(false);
            }

            // Destroying the generated buttons and panels and clearing all three lists lets the
            // next OnEnable rebuild them from index 0.
            foreach (Button btn in buttons)
            {
                if (btn != null)
                    Destroy(btn.gameObject);
            }

            buttons.Clear();

            foreach (GameObject pan in ChatPanels)
            {
                if (pan != null)
                    Destroy(pan);
            }

            ChatPanels.Clear();
            ChatButtonAnims.Clear();
        }
        #endregion MonoBehaviour

        // Private Methods


        void HandleLobbyPlayerReady(int playerID)
        {
            // The player ID is ignored, so any ready signal counts as the other player being
            // ready.
            otherPlayerReady = true;
        }


        #region Coroutines

        /// <summary>
        /// Yields once per frame until HandleLobbyPlayerReady sets otherPlayerReady.
        /// </summary>
        IEnumerator WaitTime()
        {
            while (!otherPlayerReady)
            {
                yield return null;
            }
        }
        #endregion Coroutines

        /// <summary>
        /// Stacks the buttons downward from the parent's anchored position, each starting where the
        /// previous one's scaled height ends. Example: three buttons 60 high at scale 1 under a
        /// parent at y 0 land at y 0, -60 and -120. Because this runs in LateUpdate, any
        /// animator-driven scale changes from the same frame are already applied. With no buttons,
        /// the loop never reads parentRect.
        /// </summary>
        void LateUpdate()
        {
            float offset = 0;
            for (int i = 0; i < buttons.Count; i++)
            {
                if (buttons[i] == null) continue;

                RectTransform rect = buttons[i].transform as RectTransform;
                rect.anchoredPosition = new Vector2(parentRect.anchoredPosition.x,
                                                    parentRect.anchoredPosition.y - offset);
                offset += rect.rect.height * rect.localScale.y;
            }
        }

        /// <summary>
        /// isServ tells whether the selection came from the host. Host selections switch the open
        /// chat panel and drive the Pressed and Normal animations and the background, while guest
        /// selections only move the guest marker. Re-selecting the host's current index does
        /// nothing.
        /// </summary>
        private void HandleSelectMission(int missionIndex, bool isServ)
        {
            if (isServ)
            {
                if (missionIndex == currentSelectedPanel) return;

                // This is the host's first selection, so there is no panel to close yet.
                if (currentSelectedPanel == -1)
                {
                    if (ChatPanels[missionIndex] != null)
                    {
                        currentSelectedPanel = missionIndex;
                        missionChats[missionIndex].EnablePanel();
                        AnimSelectButton(missionIndex, true);
                    }
                }
                else
                {

                    // When switching, for example from 2 to 0, the chat for 2 is disabled before
                    // the chat for 0 is enabled.
                    if (missionChats[currentSelectedPanel] != null)
                        missionChats[currentSelectedPanel].DisablePanel();

                    missionChats[missionIndex].EnablePanel();
                    currentSelectedPanel = missionIndex;
                    AnimSelectButton(missionIndex, true);
                }

            }
            else
            {

                GuestSelectedPanel = missionIndex;
                AnimSelectButton(missionIndex, false);
            }

        }

        /// <summary>
        /// Fires the Bip trigger on the button at GuestSelectedPanel.
        /// </summary>
        void HandlePingMission(int index, bool isServ)
        {
            ChatButtonAnims[GuestSelectedPanel].SetTrigger("Bip");
        }


        /// <summary>
        /// Sets the Host or Guest bool to true on the button at index and false on every other
        /// button, so each role marks exactly one. For the host, it also fires Pressed on the
        /// chosen button and Normal on the rest, and updates the background for the chosen index.
        /// </summary>
        void AnimSelectButton(int index, bool isHost)
        {
            string anim = string.Empty;
            if (isHost)
            {
                anim = "Host";
            }
            else
            {
                anim = "Guest";
            }

            for (int i = 0; i < ChatButtonAnims.Count; i++)
            {
                if (ChatButtonAnims[i] != null && i == index)
                {
                    ChatButtonAnims[i].SetBool(anim, true);
                    if (isHost)
                    {
                        ChatButtonAnims[i].SetTrigger("Pressed");
                        SetCorpoBackground(i);
                    }
                }
                else if (ChatButtonAnims[i] != null && i != index)
                {
                    ChatButtonAnims[i].SetBool(anim, false);
                    if (isHost)
                    {
                        ChatButtonAnims[i].SetTrigger("Normal");
                    }
                }

            }
        }

        /// <summary>
        /// Chooses the background sprite by comparing the mission's target corporation name with
        /// three fixed names. An unmatched name or an unassigned sprite leaves the current sprite
        /// in place.
        /// </summary>
        public void SetCorpoBackground(int index)
        {

            if (CorpoBackground == null) return;

            if (narrativeMission[index] != null)
            {
                if (narrativeMission[index].TargetCorpo != null)
                {
                    if (narrativeMission[index].TargetCorpo.name == "C.L.A.W. Media")
                    {
                        if (clawMediaBG != null)
                            CorpoBackground.sprite = clawMediaBG;
                    }

                    if (narrativeMission[index].TargetCorpo.name == "Genethics")
                    {
                        if (GenethicsBG != null)
                            CorpoBackground.sprite = GenethicsBG;
                    }

                    if (narrativeMission[index].TargetCorpo.name == "LEXYK")
                    {
                        if (lexykBG != null)
                            CorpoBackground.sprite = lexykBG;
                    }


                }

            }


        }
    }
}
