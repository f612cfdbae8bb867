/*
 * Drives a lobby panel where a player picks skills into a fixed set of slots, either for the local
 * player or for the other player, depending on isLocalPlayerPanel. On enable it builds one grid
 * button per skill from the SkillCollection on skillPrefab, and keyboard-style navigation moves a
 * single highlighted index through that list, updating the title and description text. Choosing a
 * skill does not fill a slot directly: it sends the choice through NetPlayer.SetSkillID, and slots
 * are filled or cleared only when GUIEvents.OnLobbySkillSelection reports a change for the
 * matching host flag. CheckAvailable, OnSelectActiveSkill and OnUnselectActiveSkill set each
 * button's state from progression unlocks, the player's role and the rule that at most one active
 * skill may sit in the slots.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using dradelin.Game.Skills;
using dradelin.Game.Networking;
using dradelin.Game.ExternalFiles;
using dradelin.Game.Audio;
using dradelin.Game.Progression;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("evlaVex/UI/HUD/LobbySkillSelectionPanel")]
    public class LobbySkillSelectionPanel : LobbyElement
    {
        // HEADERS
        [Header("GameObject references")]
        public Animator panelAnim;
        /// <summary>
        /// The index of each entry is the slot number passed to SetSkillID and received back in
        /// AddInSkillSlot and RemoveInSkillSlot.
        /// </summary>
        public IconSlot[] skillSlots; //all the slots panel
        public Text SkillTitleText; //Title of the skill
        public Text SkillDescriptionText; //Description of the skill
        public GameObject skillPrefab; // Prefab of All Skills
        public GameObject skillIconPrefab; // Prefab of Skill Icon
        public GameObject iconParent; // Parent of Skill Icon
        public GameObject progressionGO;

        // Audio
        public TriggerOnAction onSelectAudio;
        public TriggerOnAction onUnselectAudio;
        public TriggerOnAction onMoveAudio;
        public TriggerOnAction closePanelAudio;
        
        // Visuals
        public bool isLocalPlayerPanel = true;
        public Vector3 iconScale = Vector3.zero;
        /// <summary>
        /// Column count used by SelectUp, SelectBottom, SelectNext and SelectPrevious to treat the
        /// flat icon list as rows; it must be positive or the modulo steps divide by zero.
        /// </summary>
        public int skillNbOnLine = 6; //nbr of skills icon on a line
        [Header("Icon colors")]
        public Color passiveSkillColor = Color.green; // color of icon background by default they are passive
        public Color passiveStealthColor = Color.blue; // color of icon background by default they are passive
        public Color passiveHackerColor = Color.magenta; // color of icon background by default they are passive
        public Color activeSkillColor = Color.red; // color of icon background

        [Header("Gradiant colors")]
        public Color gradiantPassiveSkillColor = Color.green; // color of gradiant by default they are passive
        public Color gradiantPassiveStealthColor = Color.blue; // color of gradiant by default they are passive
        public Color gradiantPassiveHackerColor = Color.magenta; // color of gradiant by default they are passive
        public Color gradiantActiveSkillColor = Color.red; // color of gradiant


        // PRIVATES

        List<LobbySkillButton> m_IconList; // List of all skill icons in the scene
        /// <summary>
        /// Index into m_IconList, not a skill ID; reset to 0 in OnEnable.
        /// </summary>
        int m_currentlySelected = 0; // ID of the icon seleted
        NetPlayer m_player; // player who open the panel
        /// <summary>
        /// Filled by GetPlayer and sent with every SetSkillID call so the receiving side can tell
        /// which player's slots changed.
        /// </summary>
        bool m_isLobbyHost; // is player the host of the Lobby
        /// <summary>
        /// Stays null when progressionGO is unset, yet CheckAvailable and the active-skill methods
        /// call it through GetUnlockableID.
        /// </summary>
        ProgressionSettings m_progressionSettings; // reference to the progression settings to find unlockables

        #region LIFE CYCLE

        // Use this for initialization
        void Start()
        {
            if (progressionGO)
            {
                m_progressionSettings = progressionGO.GetComponent<ProgressionSettings>();
            }
        }

        /// <summary>
        /// Subscribing in Awake and unsubscribing in OnDestroy keeps the handlers attached while
        /// the panel is disabled, so slot updates still arrive when it is hidden.
        /// </summary>
        void Awake()
        {
            GUIEvents.OnLobbySkillSelection += HandleLobbySkillSelection;
            GameEvents.ChangeRole += HandleChangeRole;
        }

        private void OnDestroy()
        {
            GameEvents.ChangeRole -= HandleChangeRole;
            GUIEvents.OnLobbySkillSelection -= HandleLobbySkillSelection;

        }

        /// <summary>
        /// Handles a slot change broadcast for either player; GetPlayer refreshes m_player first,
        /// and the host flag filter makes each panel apply only its own player's changes.
        /// </summary>
        void HandleLobbySkillSelection(int skillID, int slot, bool isLobbyHost)
        {
            if (!GetPlayer())
            {
                return;
            }
            if (!m_player || !m_player.GetComponent<GUIPlayer>()
                || m_player.GetComponent<GUIPlayer>().isLobbyHost != isLobbyHost)
                return;

            // A skill ID of -1 is the removal marker that OnSelect sends when a skill is taken
            // back out of a slot.
            if (skillID == -1)
            {
                RemoveInSkillSlot(skillID, slot);
            }
            else
            {
                AddInSkillSlot(skillID, slot);
            }
        }

        /// <summary>
        /// Any role change closes the panel; the role value itself is not used, and reopening runs
        /// CheckAvailable again with the new role.
        /// </summary>
        void HandleChangeRole(NetPlayer.PCRole role)
        {
            OpenPanel(false);
            return;
        }

        /// <summary>
        /// Same filter as HandleLobbySkillSelection, plus it only acts on the local player's panel.
        /// </summary>
        void HandleLobbySkillRemove(int skillID, int slot, bool isLobbyHost)
        {
            if (!m_player || !m_player.GetComponent<GUIPlayer>()
                || m_player.GetComponent<GUIPlayer>().isLobbyHost != isLobbyHost
                || !isLocalPlayerPanel)
            {
                return;
            }
            RemoveInSkillSlot(skillID, slot);
        }

        /// <summary>
        /// Rebuilds the grid from scratch on every enable: slots are emptied, the buttons are
        /// spawned again in SpawnSkillIcons order, and the highlight returns to the first icon.
        /// </summary>
        void OnEnable()
        {
            if (!skillPrefab || !skillIconPrefab || !iconParent)
                return;

            foreach (IconSlot slot in skillSlots)
            {
                if (slot == null)
                    continue;
                slot.Clear();
            }
            m_IconList = new List<LobbySkillButton>();
            SpawnSkillIcons(); // Spawn all The Skill Icons
            m_currentlySelected = 0;
            StartCoroutine(OnHighlightCoroutine());
        }

        /// <summary>
        /// The highlight is applied after a 0.3 second wait instead of right away; OpenPanel and
        /// AnimsOnOpenPanel start this same coroutine.
        /// </summary>
        public IEnumerator OnHighlightCoroutine()
        {
            yield return new WaitForSeconds(0.3f);
            OnHighlight(m_currentlySelected, true);
        }

        /// <summary>
        /// Destroys the buttons spawned by OnEnable so the next enable does not add duplicates to
        /// iconParent.
        /// </summary>
        void OnDisable()
        {
            if (m_IconList == null)
                return;

            foreach (LobbySkillButton sb in m_IconList)
            {
                if (sb == null)
                    continue;

                Destroy(sb.gameObject);
            }
            m_IconList.Clear();
        }

        #endregion

        #region SPAWN

        // Instantiate all Skill Icons needed in the panel
        void SpawnSkillIcons()
        {
            // Icons are spawned group by group, so list indices run shared passives, then stealth
            // passives, then hacker passives, then actives; grid navigation and SelectAtID rely on
            // this order.
            if (!skillPrefab) return;

            SkillCollection skills = skillPrefab.GetComponent<SkillCollection>();
            if (!skills) return;

            // for all Passive shared By all skills
            foreach (SkillBase sk in skills.GetSharedPassiveSkills())
            {
                if (sk == null)
                    continue;

                SpawnIcon(sk);
            }
            // for all Passive only for the stealth role
            foreach (SkillBase sk in skills.GetStealthPassiveSkills())
            {
                if (sk == null)
                    continue;

                SpawnIcon(sk);
            }
            // for all Passive only for the hacker role
            foreach (SkillBase sk in skills.GetHackerPassiveSkills())
            {
                if (sk == null)
                    continue;

                SpawnIcon(sk);
            }
            // for all Active Skills
            foreach (SkillBase sk in skills.GetActiveSkills())
            {
                if (sk == null)
                    continue;

                SpawnIcon(sk);
            }
        }

        // Initiate the skill Icon
        void SpawnIcon(SkillBase skill) //Instantiate the skill icon prefab
        {
            if (!skillIconPrefab || !iconParent)
                return;

            // Local position, rotation and scale are set first; SetParent with false then keeps
            // those local values relative to iconParent.
            GameObject newSkillIcon = Object.Instantiate(skillIconPrefab) as GameObject;

            newSkillIcon.transform.localPosition = Vector3.zero;
            newSkillIcon.transform.localEulerAngles = Vector3.zero;
            newSkillIcon.transform.localScale = iconScale;
            newSkillIcon.transform.SetParent(iconParent.transform, false);

            LobbySkillButton skillButton = newSkillIcon.GetComponent<LobbySkillButton>();

            // A prefab without LobbySkillButton leaves the spawned object in the scene but outside
            // m_IconList, so OnDisable will not destroy it.
            if (!skillButton)
                return;

            m_IconList.Add(skillButton);

            skillButton.skill = skill;
            SetIconSprite(skillButton.icon, skill);
            SetBackgroundColor(skillButton.background, ChooseBackGroundColor(skill));
            SetBackgroundColor(skillButton.gradiant, ChooseGradiantColor(skill));
        }

        // Set the sprite of the icon
        void SetIconSprite(Image img, SkillBase skill)
        {
            if (img && skill)
                img.sprite = (skill.skillIcon != null) ? skill.skillIcon : null;
        }

        // Set the color of the background and the gradiant
        void SetBackgroundColor(Image img, Color c)
        {
            if (img == null)
                return;

            img.color = c;
        }

        // Choose the background color of the icon
        Color ChooseBackGroundColor(SkillBase skill)
        {
            // Passive skills are colored by actorType (Stealth, Hacker or Both); active skills get
            // activeSkillColor, and any other type or actor value falls back to white.
            if (skill is PassiveSkill)
            {
                switch ((skill as PassiveSkill).actorType)
                {
                    case PassiveSkill.ActorType.Stealth:
                        return passiveStealthColor;
                    case PassiveSkill.ActorType.Hacker:
                        return passiveHackerColor;
                    case PassiveSkill.ActorType.Both:
                        return passiveSkillColor;
                    default:
                        break;
                }

            }
            else if (skill is ActiveSkill)
            {
                return activeSkillColor;
            }

            return Color.white;
        }

        // Choose the Gradiant color of the icon
        Color ChooseGradiantColor(SkillBase skill)
        {
            // Same mapping as ChooseBackGroundColor, but using the gradient color set.
            if (skill is PassiveSkill)
            {
                switch ((skill as PassiveSkill).actorType)
                {
                    case PassiveSkill.ActorType.Stealth:
                        return gradiantPassiveStealthColor;
                    case PassiveSkill.ActorType.Hacker:
                        return gradiantPassiveHackerColor;
                    case PassiveSkill.ActorType.Both:
                        return gradiantPassiveSkillColor;
                    default:
                        break;
                }
            }
            else if (skill is ActiveSkill)
            {
                return gradiantActiveSkillColor;
            }
            return Color.white;
        }

        // Set the title and the description of the Skill
        void SetTitleAndDescription(string title, string desc)
        {
            if (!SkillTitleText || !SkillDescriptionText)
                return;

            // The skill stores localization tags, and the displayed text is looked up through
            // ExternalFilesManager.
            SkillTitleText.text = ExternalFilesManager.FindTextFromTag(title);
            SkillDescriptionText.text = ExternalFilesManager.FindTextFromTag(desc);
        }

        #endregion

        #region PLAYER INPUTS

        // OnPlayerInput
        public void OpenPanel(bool on)
        {
            // The animator's "Open" bool is the only open/closed state; SwitchOpen reads it back
            // to toggle.
            if (!panelAnim)
                return;
            panelAnim.SetBool("Open", on);
            if (on)
            {
                // Availability is recomputed on each open, since unlocks, role and selected
                // character may have changed while the panel was closed.
                CheckAvailable();
                StartCoroutine(OnHighlightCoroutine());
            }
            else if (closePanelAudio)
            {
                closePanelAudio.Play(null);
            }
        }

        /// <summary>
        /// Searches every GUIPlayer in the scene on each call and stores the match in m_player and
        /// m_isLobbyHost; it returns false when lobbyRoot or its localPlayer is missing or when no
        /// match has a NetPlayer.
        /// </summary>
        bool GetPlayer()
        {
            if (!lobbyRoot || !lobbyRoot.localPlayer)
                return false;

            GUIPlayer[] players = (GUIPlayer[])FindObjectsOfType(typeof(GUIPlayer)); // if it's not to heavy

            // Get player in scene
            foreach (GUIPlayer gp in players)
            {
                if (gp == null)
                    continue;

                if (isLocalPlayerPanel && gp == lobbyRoot.localPlayer)
                {
                    m_player = gp.GetComponent<NetPlayer>();
                    m_isLobbyHost = gp.isLobbyHost;
                    return m_player != null;
                }
                else if (!isLocalPlayerPanel && gp != lobbyRoot.localPlayer)
                {
                    m_player = gp.GetComponent<NetPlayer>();
                    m_isLobbyHost = gp.isLobbyHost;
                    return m_player != null;
                }
            }
            return false;
        }

        public void SwitchOpen()
        {
            // Needs a resolved player before opening, because opening runs CheckAvailable, which
            // reads m_player's role.
            if (!panelAnim || !GetPlayer()) // try to get the player
                return;

            OpenPanel(!panelAnim.GetBool("Open"));
        }
        #endregion

        #region SELECTION

        // On click on Icon
        public void OnClick(int id)
        {
            for (int i = 0; i < m_IconList.Count; i++)
            {
                if (m_IconList[i] == null || m_IconList[i].skill == null)
                    continue;
                if (m_IconList[i].skill.skillID == id)
                {
                    Debug.Log("SKILL ICON ID : " + i);
                    SelectAtID(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Moves there one step at a time, so each intermediate icon is briefly highlighted and the
        /// text ends on the target; clicking the icon already highlighted calls OnSelect instead,
        /// which plays its own audio.
        /// </summary>
        public void SelectAtID(int id)
        {
            if (m_currentlySelected == id)
            {
                OnSelect();
                return;
            }
            if (m_currentlySelected < id)
            {
                while (m_currentlySelected < id)
                {
                    SelectNextIcon();
                }
            }
            if (m_currentlySelected > id)
            {
                while (m_currentlySelected > id)
                {
                    SelectPreviousIcon();
                }
            }
            if (onSelectAudio)
            {
                onSelectAudio.Play(null);
            }
        }

        // Select upper Icon
        public void SelectUp()
        {
            if ((m_currentlySelected - skillNbOnLine) < 0)
            {
                int modulo = m_currentlySelected % skillNbOnLine;
                do
                {
                    SelectPreviousIcon();
                }
                while ((m_currentlySelected % skillNbOnLine) != modulo);
            }
            else
            {
                for (int i = 0; i < skillNbOnLine; i++)
                {
                    SelectPreviousIcon();
                }
            }
            if (onSelectAudio)
            {
                onSelectAudio.Play(null);
            }
        }

        // Select Bottom Icon
        public void SelectBottom()
        {
            if ((m_currentlySelected + skillNbOnLine) >= m_IconList.Count)
            {
                OnHighlight(m_currentlySelected, false);
                m_currentlySelected = m_currentlySelected % skillNbOnLine;
                OnHighlight(m_currentlySelected, true);
            }
            else
            {
                for (int i = 0; i < skillNbOnLine; i++)
                {
                    SelectNextIcon();
                }
            }
            if (onSelectAudio)
            {
                onSelectAudio.Play(null);
            }
        }

        // Select Next Icon
        public void SelectNext()
        {
            int modulo = m_currentlySelected % skillNbOnLine;
            if (modulo == (skillNbOnLine - 1) || m_currentlySelected == (m_IconList.Count - 1))
            {
                do
                {
                    SelectPreviousIcon();
                }
                while ((m_currentlySelected % skillNbOnLine) != 0);
            }
            else
            {
                SelectNextIcon();
            }
            if (onSelectAudio)
            {
                onSelectAudio.Play(null);
            }
        }

        // Selection of the previous Icon
        public void SelectPrevious()
        {
            int modulo = m_currentlySelected % skillNbOnLine;
            if (modulo == 0)
            {
                do
                {
                    SelectNextIcon();
                    // force at the first icon ( for ligne that have less than skillNbOnLine icons )
                    if (m_currentlySelected == 0)
                    {
                        SelectPreviousIcon();
                        break;
                    }
                }
                while ((m_currentlySelected % skillNbOnLine) != (skillNbOnLine - 1));
            }
            else
            {
                SelectPreviousIcon();
            }
            if (onSelectAudio)
            {
                onSelectAudio.Play(null);
            }
        }

        // Select the next skill icon
        public void SelectNextIcon()
        {
            if (m_IconList == null || m_IconList.Count < 1)
                return;

            OnHighlight(m_currentlySelected, false);
            if (m_currentlySelected == (m_IconList.Count - 1))
            {
                m_currentlySelected = 0;
            }
            else
            {
                ++m_currentlySelected;
            }
            OnHighlight(m_currentlySelected, true);
        }

        // select the previous skill icon
        public void SelectPreviousIcon()
        {
            if (m_IconList == null || m_IconList.Count < 1)
                return;

            OnHighlight(m_currentlySelected, false);
            if (m_currentlySelected == 0)
            {
                m_currentlySelected = m_IconList.Count - 1;
            }
            else
            {
                --m_currentlySelected;
            }
            OnHighlight(m_currentlySelected, true);
        }

        // Put up or back in "normal" state the icon currently selected
        public void OnHighlight(int id, bool activated)
        {
            if (m_IconList == null || m_IconList.Count <= id || m_IconList[id] == null)
                return;

            m_IconList[id].OnHighlight(activated);

            if (activated)
            {
                SetTitleAndDescription(m_IconList[m_currentlySelected].skill.titleLocTag, m_IconList[m_currentlySelected].skill.descriptionLocTag);
            }
        }

        #endregion

        #region MANAGE SKILL SELECTION IN LIGNE

        // OnClick
        public void OnSelect()
        {
            LobbySkillButton currentSkill = m_IconList[m_currentlySelected];
            if (!currentSkill || !currentSkill.skill) return;

            // Locked and NotAvailable buttons ignore selection, including removal.
            if (currentSkill.skillState != LobbySkillButton.state.Available)
                return;

            for (int i = 0; i < skillSlots.Length; i++)
            {
                if (skillSlots[i] == null || !skillSlots[i].skillIcon)
                    continue;

                // Slots are matched by skill reference, set through IconSlot.SelectSkill.
                if (skillSlots[i].skillIcon.skill == currentSkill.skill)
                {
                    if (currentSkill.skill is ActiveSkill)
                    {
                        // Removing an active skill frees up the other active skills again.
                        OnUnselectActiveSkill(currentSkill.skill.skillID);
                    }
                    currentSkill.OnUnselect();
                    m_player.SetSkillID(-1, i, m_isLobbyHost); // Remote call to unselect
                    if (onUnselectAudio)
                    {
                        onUnselectAudio.Play(null);
                    }
                    return;
                }
            }

            Debug.Log(m_IconList[m_currentlySelected].skill.titleLocTag);

            for (int i = 0; i < skillSlots.Length; i++)
            {
                if (skillSlots[i] == null || !skillSlots[i].skillIcon)
                    continue;

                // An active skill is offered a slot only while no slot holds an active skill, so
                // at most one active skill can be slotted; this is checked again for each slot.
                if (currentSkill.skill is ActiveSkill)
                {
                    if (!CanPickActiveSkill())
                    {
                        continue;
                    }
                }
                if (skillSlots[i].skillSelected == false)
                {
                    if (currentSkill.skill is ActiveSkill)
                    {
                        OnSelectActiveSkill(currentSkill.skill.skillID);
                    }
                    currentSkill.OnSelect();
                    m_player.SetSkillID(currentSkill.skill.skillID, i, m_isLobbyHost); // Remote call
                    if (onSelectAudio)
                    {
                        onSelectAudio.Play(null);
                    }
                    break;
                }
                
            }
        }

        /// <summary>
        /// Resolves the skill ID through the spawned buttons; if several buttons share the ID, the
        /// last one wins, and an unknown ID leaves the slot unchanged.
        /// </summary>
        void AddInSkillSlot(int skillID, int slotID)
        {
            LobbySkillButton tmpSkillButton = null;
            foreach (LobbySkillButton lsb in m_IconList)
            {
                if (lsb == null)
                    continue;

                if (lsb.skill != null && lsb.skill.skillID == skillID)
                {
                    tmpSkillButton = lsb;
                }
            }
            if (!tmpSkillButton)
            {
                return;
            }
            // populate slot with skill
            skillSlots[slotID].SelectSkill(tmpSkillButton.skill);
            skillSlots[slotID].SetColorAndIcon(ChooseBackGroundColor(tmpSkillButton.skill), ChooseGradiantColor(tmpSkillButton.skill), tmpSkillButton.skill.skillIcon);

        }

        /// <summary>
        /// Only the slot index matters; the skill ID argument is not read.
        /// </summary>
        void RemoveInSkillSlot(int skillID, int slotID)
        {
            if (skillSlots == null || skillSlots.Length <= slotID)
                return;

            skillSlots[slotID].Clear();
        }

        /// <summary>
        /// Runs each time the panel opens and sets every button to Locked, NotAvailable or
        /// Available.
        /// </summary>
        void CheckAvailable()
        {
            foreach (LobbySkillButton lsb in m_IconList)
            {
                if (lsb == null)
                    continue;
                if (lsb.skill != null)
                {
                    // NotAvailable on an active skill is kept as it is, so a state set earlier (for
                    // example by OnSelectActiveSkill) is not overwritten on reopen; Locked and
                    // Available are both re-evaluated.
                    if (lsb.skillState == LobbySkillButton.state.NotAvailable && lsb.skill is ActiveSkill) // Active Skill
                        continue;

                    // In the tutorial every skill is locked; continue skips the rest of this
                    // button, including the active-skill block below.
                    if (PlayerAccount.IsTutorial())
                    {
                        lsb.SetState(LobbySkillButton.state.Locked);
                        continue;
                    }

                    // Skills not unlocked by progression for the character shown in this panel are
                    // Locked first.
                    if (!PlayerAccount.SkillIsUnlocked(isLocalPlayerPanel ? PlayerAccount.GetSelectedCharacterLocal() : PlayerAccount.GetSelectedCharacterOther(), m_progressionSettings.GetUnlockableID(lsb.skill)))
                    {
                        lsb.SetState(LobbySkillButton.state.Locked);
                    }
                    else if ((lsb.skill is PassiveSkill) &&
                        (lsb.skill as PassiveSkill).actorType != PassiveSkill.ActorType.Both &&
                        (int)(lsb.skill as PassiveSkill).actorType != (int)m_player.GetComponent<NetPlayer>().role)
                    {
                        lsb.SetState(LobbySkillButton.state.NotAvailable);
                    }
                    else
                    {
                        lsb.SetState(LobbySkillButton.state.Available);
                    }
                }
                // For active skills this second block sets the final state, replacing the one set
                // above: unlock first, then the skill's own locked flag.
                if (lsb.skill is ActiveSkill)
                {
                    if (!PlayerAccount.SkillIsUnlocked(isLocalPlayerPanel ? PlayerAccount.GetSelectedCharacterLocal() : PlayerAccount.GetSelectedCharacterOther(), m_progressionSettings.GetUnlockableID(lsb.skill)))
                    {
                        lsb.SetState(LobbySkillButton.state.Locked);
                    }
                    else if (lsb.skill.locked)
                    {
                        lsb.SetState(LobbySkillButton.state.NotAvailable);
                    }
                    else
                    {
                        lsb.SetState(LobbySkillButton.state.Available);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when there are no slots, or when any slot's button already holds an
        /// ActiveSkill.
        /// </summary>
        bool CanPickActiveSkill()
        {
            if (skillSlots == null || skillSlots.Length < 1)
                return false;

            foreach (IconSlot slot in skillSlots)
            {
                if (slot == null || slot.skillIcon == null)
                    continue;
                if (slot.skillIcon.skill is ActiveSkill)
                {
                    return false;
                }
            }
            return true;
        }

        // Set to Not Available all of the active skill expect the one of id index
        void OnSelectActiveSkill(int index)
        {
            if (m_IconList == null || m_IconList.Count < 1)
                return;
            for (int i = 0; i < m_IconList.Count; i++)
            {
                if (m_IconList[i] == null || m_IconList[i].skill == null)
                    continue;

                if (!(m_IconList[i].skill is ActiveSkill) || m_IconList[i].skill.skillID == index || m_IconList[i].skill.locked)
                    continue;
                
                if (!PlayerAccount.SkillIsUnlocked(isLocalPlayerPanel ? PlayerAccount.GetSelectedCharacterLocal() : PlayerAccount.GetSelectedCharacterOther(), m_progressionSettings.GetUnlockableID(m_IconList[i].skill)))
                {
                    m_IconList[i].SetState(LobbySkillButton.state.Locked);
                }
                else
                {
                    m_IconList[i].SetState(LobbySkillButton.state.NotAvailable);
                }
            }
        }

        // Set in "Available mode" all the active skills
        void OnUnselectActiveSkill(int index)
        {
            if (m_IconList == null || m_IconList.Count < 1)
                return;
            for (int i = 0; i < m_IconList.Count; i++)
            {
                if (m_IconList[i] == null || m_IconList[i].skill == null)
                    continue;

                if (!(m_IconList[i].skill is ActiveSkill) || m_IconList[i].skill.skillID == index || m_IconList[i].skill.locked)
                    continue;

                if (!PlayerAccount.SkillIsUnlocked(isLocalPlayerPanel ? PlayerAccount.GetSelectedCharacterLocal() : PlayerAccount.GetSelectedCharacterOther(), m_progressionSettings.GetUnlockableID(m_IconList[i].skill)))
                {
                    m_IconList[i].SetState(LobbySkillButton.state.Locked);
                }
                else if (m_IconList[i].skill.locked)
                {
                    m_IconList[i].SetState(LobbySkillButton.state.NotAvailable);
                }
                else
                {
                    m_IconList[i].SetState(LobbySkillButton.state.Available);
                }
            }
        }

        #endregion

        #region SKILLSELECTED

        /// <summary>
        /// Marks as selected any grid button whose skill is already in a slot, so the grid shows
        /// current picks after opening, and restarts the delayed highlight.
        /// </summary>
        public void AnimsOnOpenPanel()
        {
            StartCoroutine(OnHighlightCoroutine());

            if (skillSlots == null || skillSlots.Length < 1)
                return;

            foreach (IconSlot slot in skillSlots)
            {
                if (slot == null || slot.skillIcon == null || slot.skillIcon.skill == null)
                    continue;
                foreach (LobbySkillButton skillSelect in m_IconList)
                {
                    if (skillSelect == null || skillSelect.skill == null || skillSelect.skill != slot.skillIcon.skill)
                        continue;

                    skillSelect.OnSelect();
                }
            }
        }

        /// <summary>
        /// One selectable slot, serializable so its button can be assigned in the inspector;
        /// skillSelected is what OnSelect tests to find a free slot.
        /// </summary>
        [System.Serializable]
        public class IconSlot
        {
            public LobbySkillButton skillIcon; // icon for a skill selected

            [HideInInspector]
            public bool skillSelected = false; // if a skill is in the icon

            /// <summary>
            /// Assumes skillIcon and its background are assigned, since neither is null-checked
            /// here.
            /// </summary>
            public void SelectSkill(SkillBase skill)
            {
                skillSelected = true;
                skillIcon.skill = skill;
                skillIcon.background.gameObject.SetActive(true);
            }

            public void SetColorAndIcon(Color backgroundC, Color gradiantC, Sprite sprite)
            {
                if (!skillIcon)
                    return;
                if (skillIcon.background)
                    skillIcon.background.color = backgroundC;
                if (skillIcon.gradiant)
                    skillIcon.gradiant.color = gradiantC;
                if (skillIcon.icon)
                    skillIcon.icon.sprite = sprite;
            }

            /// <summary>
            /// Resets the slot to empty: hides the background, clears the sprite and drops the
            /// skill reference, so OnSelect and CanPickActiveSkill stop seeing it.
            /// </summary>
            public void Clear()
            {
                skillSelected = false;
                if (skillIcon)
                {
                    skillIcon.background.gameObject.SetActive(false);
                    skillIcon.background.color = Color.white;
                    skillIcon.icon.sprite = null;
                    skillIcon.skill = null;
                }
            }
        }
        #endregion
    }
}
