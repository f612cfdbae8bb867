/*
 * Builds and drives the lobby's vertical list of mission buttons and the panel that shows the
 * chosen mission's corporation and type. When the lobby starts, one generic button is created per
 * lobby mission; once both players and their narrative characters are known, a coroutine appends
 * story buttons for P1 and, outside the tutorial, P2. Keyboard or pad navigation moves one of two
 * cursors: the host or local side uses m_Selected and the non-host online side uses m_SelectedP2,
 * skipping inactive buttons. Each LateUpdate restacks the buttons under parentGO, and a host
 * selection event refreshes the corporation and mission-type display.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/HUD/LobbyMissionSelection")]
    public class LobbyMissionSelection : LobbyElement
    {
        [HeaderAttribute("Prefab and GameObject references")]
        public GameObject buttonPrefab;
        public GameObject parentGO;
        public Image corpoIcon;
        public Sprite clawMediaIcon;
        public Sprite lexykIcon;
        public Sprite genethicsIcon;
        public Text corpoText;
        public Text missionTypeText;

        /// <summary>
        /// Display order of the buttons: generic missions first, then any story buttons; null while
        /// no lobby is running.
        /// </summary>
        private List<LobbyMissionButton> missionButtons;
        /// <summary>
        /// Cursor index into missionButtons for the host or local side; m_SelectedP2 is the
        /// non-host online player's cursor.
        /// </summary>
        private int m_Selected;
        private int m_SelectedP2;
        /// <summary>
        /// Count of buttons created so far, and the index the next story button takes; -1 while no
        /// lobby is running.
        /// </summary>
        private int m_buttonNumber = -1;
        /// <summary>
        /// Only set in the tutorial, where OnDisable destroys it.
        /// </summary>
        private GameObject m_tutoButton = null;

        private void Start()
        {
            GUIEvents.LobbySelectMission += HandleSelectMission;
        }

        private void OnDestroy()
        {
            GUIEvents.LobbySelectMission -= HandleSelectMission;
        }

        /// <summary>
        /// Only the host's selection is applied; id indexes missionButtons directly.
        /// </summary>
        private void HandleSelectMission(int id, bool isHost)
        {
            if (isHost)
            {
                m_Selected = id;
                if(missionButtons != null && missionButtons.Count > 0 && missionButtons[id].mission != null)
                {

                    dradelin.Game.Narrative.NarrativeMission mission = missionButtons[id].mission;
                    switch (mission.missionDifficulty)
                    {
                        case Narrative.NarrativeMission.Missiondifficulty.veryEasy:
                            break;
                        case Narrative.NarrativeMission.Missiondifficulty.easy:
                            break;
                        case Narrative.NarrativeMission.Missiondifficulty.normal:
                            break;
                        case Narrative.NarrativeMission.Missiondifficulty.hard:
                            break;
                        case Narrative.NarrativeMission.Missiondifficulty.veryHard:
                            break;
                        default:
                            break;
                    }
                    // An unmatched corporation name leaves the previous icon and text in place.
                    if (mission.TargetCorpo != null)
                    {
                        switch (mission.TargetCorpo.name)
                        {
                            case "C.L.A.W. Media":
                                SetIcon(corpoIcon, clawMediaIcon);
                                SetText(corpoText, "C.L.A.W.Media");
                                break;
                            case "Genethics":
                                SetIcon(corpoIcon, genethicsIcon);
                                SetText(corpoText, "Genethics");
                                break;
                            case "LEXYK":
                                SetIcon(corpoIcon, lexykIcon);
                                SetText(corpoText, "LEXYK");
                                break;
                            default:
                                break;
                        }
                    }

                    // SetText ignores an empty value, so an empty mission-type string keeps the
                    // old text.
                    SetText(missionTypeText, mission.missionType.ToString());
                }

            }
        }

        void OnEnable()
        {
            // During a restart the existing buttons are kept, so no new story buttons are
            // appended.
            if (PlayerData.isRestarting) { return; }
            StartCoroutine(WaitForBothPlayers());
        }

        void OnDisable()
        {
            // The matching skip means a restart keeps the built buttons instead of tearing them
            // down.
            if (PlayerData.isRestarting) { return; }
            if (m_tutoButton)
            {
                Destroy(m_tutoButton);
            }
            OnLobbyStop();
        }

        public override void OnLobbyStart()
        {
            // Generic buttons are built here, and story buttons are appended later by
            // WaitForBothPlayers.
            if (PlayerData.isRestarting) { return; }
            base.OnLobbyStart();
            GenerateButtons();
            m_Selected = 0;
            m_SelectedP2 = 0;
        }

        public override void OnLobbyStop()
        {
            base.OnLobbyStop();
            m_buttonNumber = -1;
            if (missionButtons == null)
            {
                return;
            }
            // Walks backwards so each Remove only shifts entries that were already handled.
            for (int i = missionButtons.Count - 1; i >= 0; --i)
            {
                GameObject go = missionButtons[i].gameObject;
                missionButtons.Remove(missionButtons[i]);
                Destroy(go);
            }
            missionButtons.Clear();
            missionButtons = null;
        }

        public void SelectDown()
        {
            // In an online lobby the non-host player steers its own cursor, so the call goes to
            // the P2 variant.
            if (lobbyRoot && !lobbyRoot.localCoopLobby && !lobbyRoot.localPlayer.isLobbyHost)
            {
                SelectDownP2();
                return;
            }

            if (missionButtons == null || missionButtons.Count < 1)
            {
                return;
            }
            // With a single active button the wrap below lands on index 0 again, so it gets
            // clicked twice.
            if (missionButtons.Count == 1 && missionButtons[0].isActive)
            {
                missionButtons[0].OnClick(false);
            }
            // Wraps to the top: with 3 buttons, index 2 moves to 0.
            if (m_Selected == missionButtons.Count - 1)
            {
                m_Selected = 0;
            }
            else
            {
                m_Selected++;
            }

            if (missionButtons[m_Selected].isActive)
            {
                missionButtons[m_Selected].OnClick(false);
            }
            else
            {
                // An inactive target is skipped by stepping once more. Each step only moves one
                // place, so an inactive story button is passed over.
                SelectDown();
            }
        }

        public void SelectUp()
        {
            if (lobbyRoot && !lobbyRoot.localCoopLobby && !lobbyRoot.localPlayer.isLobbyHost)
            {
                SelectUpP2();
                return;
            }

            if (missionButtons == null || missionButtons.Count < 1)
            {
                return;
            }
            if (missionButtons.Count == 1 && missionButtons[0].isActive)
            {
                missionButtons[0].OnClick(false);
            }
            if (m_Selected == 0)
            {
                // Wraps to the bottom: with 3 buttons, index 0 moves to 2.
                m_Selected = missionButtons.Count - 1;
            }
            else
            {
                m_Selected--;
            }
            if (missionButtons[m_Selected].isActive)
            {
                missionButtons[m_Selected].OnClick(false);
            }
            else
            {
                SelectUp();
            }
        }

        /// <summary>
        /// Mirrors SelectDown on m_SelectedP2 and passes true to OnClick, where the host side
        /// passes false.
        /// </summary>
        public void SelectDownP2()
        {
            if (missionButtons == null || missionButtons.Count < 1)
            {
                return;
            }
            if (missionButtons.Count == 1 && missionButtons[0].isActive)
            {
                missionButtons[0].OnClick(true);
            }

            if (m_SelectedP2 == missionButtons.Count - 1)
            {
                m_SelectedP2 = 0;
            }
            else
            {
                m_SelectedP2++;
            }

            if (missionButtons[m_SelectedP2].isActive)
            {
                missionButtons[m_SelectedP2].OnClick(true);
            }
            else
            {
                SelectDownP2();
            }
        }

        /// <summary>
        /// Mirrors SelectUp on m_SelectedP2, passing true to OnClick.
        /// </summary>
        public void SelectUpP2()
        {
            if (missionButtons == null || missionButtons.Count < 1)
            {
                return;
            }
            if (missionButtons.Count == 1 && missionButtons[0].isActive)
            {
                missionButtons[0].OnClick(true);
            }
            if (m_SelectedP2 == 0)
            {
                m_SelectedP2 = missionButtons.Count - 1;
            }
            else
            {
                m_SelectedP2--;
            }
            if (missionButtons[m_SelectedP2].isActive)
            {
                missionButtons[m_SelectedP2].OnClick(true);
            }
            else
            {
                SelectUpP2();
            }
        }

        private void GenerateButtons() {
            if (!lobbyRoot)
            {
                Debug.LogError("UI LOBBY NOT SET !");
                return;
            }

            if (!parentGO || !buttonPrefab)
            {
                return;
            }
            // Button count comes from the lobby, not from narrativeMissions; buttons past the end
            // of that list are built with a null mission.
            m_buttonNumber = lobbyRoot.genericMissionNumber;
                missionButtons = new List<LobbyMissionButton>();
                missionButtons.Clear();


            for (int i = 0; i < m_buttonNumber; i++)
                {
                    var newButton = InstantiateButton();
                    newButton.name = newButton.name + " " + i;

                    if (!newButton) continue;

                    var buttonScript = newButton.GetComponent<LobbyMissionButton>();

                    if (!buttonScript) continue;

                    buttonScript.index = i;
                    buttonScript.isActive = true;
                    buttonScript.Init((lobbyRoot.narrativeMissions.Count > i ? lobbyRoot.narrativeMissions[i] : null), m_buttonNumber);
                    buttonScript.missionType = LobbyMissionButton.MissionType.NormalMission;

                    // The first generic button starts selected.
                    if (i == 0 && buttonScript.button)
                    {
                        buttonScript.OnSelect(null);
                        buttonScript.OnButtonSelect(buttonScript.index, true);
                    }

                    missionButtons.Add(buttonScript);
                }
        }

        /// <summary>
        /// Adds one story button after the generic ones. Its index is the count before the
        /// increment, so with 3 generic buttons P1's gets index 3, P2's gets 4, and m_buttonNumber
        /// ends at 5.
        /// </summary>
        void InstantiateStoryButton(bool isP1, bool isActive)
        {
            var newButton = InstantiateButton();
            var buttonScript = newButton.GetComponent<LobbyMissionButton>();
            // In the tutorial there are no generic buttons to follow, so the story button takes
            // index 0.
            if (PlayerAccount.IsTutorial()) {
                buttonScript.index = 0;
               m_tutoButton = newButton;
            } else
            {
                buttonScript.index = m_buttonNumber;
            }
               

            m_buttonNumber++;
            // Passes the new total, counting this button.
            buttonScript.InitButtonNumber(m_buttonNumber);
            if (isP1)
            {
                buttonScript.missionType = LobbyMissionButton.MissionType.StoryMissionP1;
                buttonScript.name += " IS P1";
            }
            else
            {
                buttonScript.missionType = LobbyMissionButton.MissionType.StoryMissionP2;
                buttonScript.name += " IS P2";
            }
            buttonScript.SetPlayerStartLabel(isP1);

            if (missionButtons == null)
            {
                missionButtons = new List<LobbyMissionButton>();
                missionButtons.Clear();
            }
            missionButtons.Add(buttonScript ? buttonScript.GetComponent<LobbyMissionButton>() : null);
            // An active button carries the slot's narrative character. An inactive one is disabled
            // and shows the next story count of the character that owns the slot.
            if (isActive)
            {
                buttonScript.isActive = true;
                buttonScript.InitStory(isP1 ? lobbyRoot.narrativeCharacterP1 : lobbyRoot.narrativeCharacterP2);

            } else
            {
                buttonScript.isActive = false;
                buttonScript.SetAnimDisabled(true);
                int count = 0;
                // P1 slot belongs to the host's character: if the local player hosts that is the
                // local selection, otherwise the other player's. The P2 slot is the reverse.
                if (isP1 && LocalPlayerIsLobbyHost())
                {
                    count = PlayerAccount.GetNextStoryCount(PlayerAccount.GetSelectedCharacterLocal());

                } else if (isP1 && !LocalPlayerIsLobbyHost())
                {
                    count = PlayerAccount.GetNextStoryCount(PlayerAccount.GetSelectedCharacterOther());

                }
                else if (!isP1 && LocalPlayerIsLobbyHost())
                {
                    count = PlayerAccount.GetNextStoryCount(PlayerAccount.GetSelectedCharacterOther());

                }
                else if (!isP1 && !LocalPlayerIsLobbyHost())
                {
                    count = PlayerAccount.GetNextStoryCount(PlayerAccount.GetSelectedCharacterLocal());
                }


                buttonScript.SetNextMissiontext(count);
            }
        }

        GameObject InstantiateButton()
        {
            // worldPositionStays false keeps the prefab's local layout under parentGO; the scale
            // is then reset to 1.
            var newButton = Instantiate(buttonPrefab);
                newButton.transform.SetParent(parentGO.transform, false);
                newButton.transform.localScale = Vector3.one;

            return newButton;
        }

        void LateUpdate()
        {
            // Skipped until m_started is set.
            if (!m_started)
            {
                return;
            }

            // Running vertical offset: with buttons 50 high at scale 1, they sit at parent y, y-50
            // and y-100.
            float yBtn = 0.0f;

            for(int i = 0; i < missionButtons.Count; i++)
            {
                // A null entry is skipped without moving the offset, so the next button takes its
                // slot.
                if (missionButtons[i] == null)
                {
                    continue;
                }
                // Index 0 is tested first, so a single button gets the Top look.
                if (i == 0) {
                    missionButtons[i].SetPositionAnim(LobbyMissionButton.ButtonPosition.Top);
                }
                else if (i == missionButtons.Count -1)
                {
                    missionButtons[i].SetPositionAnim(LobbyMissionButton.ButtonPosition.Bottom);

                } else
                {
                    missionButtons[i].SetPositionAnim(LobbyMissionButton.ButtonPosition.Middle);

                }

                RectTransform rect = missionButtons[i].transform as RectTransform;
                // Each button copies parentGO's anchored position, not its own, and is offset
                // downward from it.
                rect.anchoredPosition = new Vector2((parentGO.transform as RectTransform).anchoredPosition.x, (parentGO.transform as RectTransform).anchoredPosition.y - yBtn);

                yBtn += rect.rect.height * rect.localScale.y;
            }
        }


        void SetIcon(Image img, Sprite spr)
        {
            if (!img || !spr) return;

            img.sprite = spr;
        }
        void SetText(Text txt, string value)
        {
            if (!txt || string.IsNullOrEmpty(value)) return;

            txt.text = value;
        }

        /// <summary>
        /// Started from OnEnable; it polls every frame until the data needed to build story buttons
        /// exists.
        /// </summary>
        IEnumerator WaitForBothPlayers()
        {
            if (PlayerAccount.IsTutorial())
            {
                // The tutorial only needs P1's narrative character.
                while (!lobbyRoot || lobbyRoot.narrativeCharacterP1 == null)
                {
                    yield return null;
                }
                yield return new WaitForSeconds(0.2f);
                OnBothPlayersReady();
                yield return new WaitForSeconds(0.2f);
                // Fires a host selection of index 0 so the mission display is filled in without
                // player input.
                GUIEvents.TriggerLobbySelectMission(0, true);
            }
            else
            {
                // Waits for both selected characters, a ready lobby and the generic buttons, so
                // the story buttons land after them in the list.
                while (PlayerAccount.GetSelectedCharacterLocal() == null || PlayerAccount.GetSelectedCharacterOther() == null ||
                    !lobbyRoot || !lobbyRoot.lobbyReady || missionButtons == null || missionButtons.Count == 0)
                {
                    yield return null;
                }
                while (!lobbyRoot || lobbyRoot.narrativeCharacterP1 == null || lobbyRoot.narrativeCharacterP2 == null)
                {
                    yield return null;
                }
                OnBothPlayersReady();
            }
        }

        void OnBothPlayersReady(){
            // Outside the tutorial, disabled story missions mean no story buttons are created.
            if (lobbyRoot.disableStoryMission && !PlayerAccount.IsTutorial()) // case the button should not be disable at init
            { return; }

             InstantiateStoryButton(true, StoryMissionNeeded(true));
            if (!PlayerAccount.IsTutorial())
            {
                InstantiateStoryButton(false, StoryMissionNeeded(false));
            }
            else
            {
                // Set tuto On by default
                if (PlayerAccount.IsTutorial() && missionButtons[0].isActive)
                {
                    missionButtons[0].OnClick(false);
                }
            }
        }

        /// <summary>
        /// True when the character that owns the slot has a next story count of 0; e.g. a hosting
        /// local player whose character's count is 0 gets an active P1 story button.
        /// </summary>
        bool StoryMissionNeeded(bool isP1)
        {
            if (isP1)
            {
                if (LocalPlayerIsLobbyHost()
                    && PlayerAccount.GetNextStoryCount(PlayerAccount.GetSelectedCharacterLocal()) == 0)
                {
                    return true;
                }
                else if (!LocalPlayerIsLobbyHost()
                    && PlayerAccount.GetNextStoryCount(PlayerAccount.GetSelectedCharacterOther()) == 0)
                {
                    return true;
                }
            }
            else
            {
                if (LocalPlayerIsLobbyHost() && PlayerAccount.GetNextStoryCount(PlayerAccount.GetSelectedCharacterOther()) == 0)
                {
                    return true;
                }
                else if (!LocalPlayerIsLobbyHost() && PlayerAccount.GetNextStoryCount(PlayerAccount.GetSelectedCharacterLocal()) == 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
