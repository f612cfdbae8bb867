/*
 * Manages the three-slot character screen of the online menu. On enable it asks the matchmaker for
 * the character list. OnCharList stores that list, spawns a model in each filled slot and sets the
 * create, delete and validate buttons for the current slot. Arrow handlers move the slot through
 * SelectedSlot, which saves the choice and refreshes stats, animation and buttons, but ignores
 * changes while searching, confirming a deletion or party-ready. Validating marks the party ready,
 * starts automatic matchmaking, or opens another screen, and network callbacks drive the loading
 * panel.
 */
namespace dradelin.Game.GUI {
    using UnityEngine;
    using UnityEngine.UI;
    using dradelin.Core;
    using dradelin.Game.Networking;
    using dradelin.Engine.Networking;
    using dradelin.Engine.Networking.Match;
    using dradelin.Game.ExternalFiles;
    using dradelin.Game.Audio;

    [AddComponentMenu("xlDev/UI/Menu/UIMenuCharacterSelection")]
    [ExecuteInEditMode]
    public class UIMenuCharacterSelection : MonoBehaviour {

        [Header("Helpers")]
        public MainMenu mainMenu = null;

        public GameObject loadingV2 = null;

        public GameObject arrows = null;

        public Text playerOnlineText = null;

        public Text loadingText = null;

        [Header("Helper Name")]
        public Text playerName = null;

        [Header("Helpers Status")]

        public Text playerLevel = null;

        public Image playerLevelBar = null;

        public Text nbMissions = null;

        public Text successRate = null;

        public Image successRateBar = null;

        public Text roleRate = null;

        public Image roleRateBar = null;

        [Header("Menu references")]
        public GameObject menu3D;
        public GameObject charSlot1;
        public GameObject charSlot2;
        public GameObject charSlot3;
        public GameObject[] podiums;
        public Button createButton;
        public Button deleteButton;
        public Button validateButton;
        public Button backButton;
        public MenuInputSetter charCreationInputs;
        [Header("Prefab References")]
        public GameObject malePrefab;
        public GameObject femalePrefab;

        [Header("Script / Anim References")]
        public Animator charSelectionAnim;

        /// <summary>
        /// Slots are numbered 1 to 3 while character IDs run 0 to 2, so each lookup uses (int)slot
        /// - 1; Slot2 reads character 1.
        /// </summary>
        private SlotEnum m_selectedSlot;
        private PlayerAccount m_account;

        /// <summary>
        /// Spawned models per slot; a null entry makes CheckButtonActivation treat that slot as
        /// empty.
        /// </summary>
        private GameObject instantiatedChar1;
        private GameObject instantiatedChar2;
        private GameObject instantiatedChar3;

        /// <summary>
        /// searching is true while an automatic matchmaking search runs, and deleteCharacterAsk
        /// while the delete prompt is open. Both make the SelectedSlot setter ignore writes.
        /// </summary>
        private bool searching;
        private bool deleteCharacterAsk;

        public SlotEnum SelectedSlot {
            get {
                return m_selectedSlot;
            }
            // Writes through this setter, unlike writes to m_selectedSlot, save the slot in
            // PlayerPrefs and refresh the view; a locked state drops the write without a refresh.
            set {
                if(searching || deleteCharacterAsk || Singleton<PlayerData>.instance.partyReady) {
                    return;
                }
                m_selectedSlot = value;
                PlayerPrefs.SetInt("SelectedSlot", (int) m_selectedSlot);
                OnSelectSlot();
            }
        }

        public enum SlotEnum {
            Slot1 = 1,
            Slot2 = 2,
            Slot3 = 3
        }

        void Awake() {
            // GetInt returns 0 when the key was never saved, so a first run, or any stored value
            // outside 1 to 3, falls back to Slot1. The field is set directly, so no save or
            // refresh happens until OnCharList reassigns it.
            int selectedSlot = PlayerPrefs.GetInt("SelectedSlot");
            if(selectedSlot > 0 && selectedSlot < 4) {
                m_selectedSlot = (SlotEnum)selectedSlot;
            } else {
                m_selectedSlot = SlotEnum.Slot1;
            }
        }

        void Start() {
            m_account = PlayerAccount.instance;

            // A party start opens the loading panel with the connecting text.
            NetManager.instance.NotificationPartyStart += OnPartyStart;
        }


        /// <summary>
        /// Polled every frame, so the stats always match the account data for the current slot.
        /// </summary>
        void Update() {
            UpdatePlayerStatus();
        }

        void OnEnable() {
            searching = false;

            if(menu3D) {
                menu3D.SetActive(true);
            }

            // Forces the character-creation input setter to player 1 only.
            if(charCreationInputs) {
                charCreationInputs.isPlayer1 = true;
                charCreationInputs.isPlayer2 = false;
            }

            // Because of ExecuteInEditMode this also runs in the editor; the 3D menu toggles
            // there, but network requests are made only in play mode.
            if(!Application.isPlaying) {
                return;
            }

            m_account = PlayerAccount.instance;
            NetManager netManager = NetManager.instance;
            // The list arrives later through OnCharList.
            netManager.netMatchMaker.GetCharList(OnCharList);
            // Added here and removed in OnDisable, so found-game updates reach only an enabled
            // screen.
            netManager.EventOnFoundGame += OnFoundGame;

            UpdatePlayerStatus();
        }

        void OnPartyStart(string name, string value) {
            Animator anim = loadingV2.GetComponent<Animator>();
            anim.SetInteger("Open", 1);
            loadingText.text = ExternalFilesManager.FindTextFromTag("MAIN_MENU_SELECTION_CONNECTING");
        }

        void UpdatePlayerStatus() {
            // When the current slot has no character, every field is cleared and the bars emptied,
            // while the mission line still shows a count of 0.
            PlayerAccount.Character charData = PlayerAccount.GetCharactersByID((int)SelectedSlot - 1);
            if(charData != null) {
                if(playerName) {
                    playerName.text = charData.name;
                }

                if(playerLevel) {
                    playerLevel.text = "Level " + charData.level;
                }

                if(playerLevelBar) {
                    playerLevelBar.fillAmount = PlayerAccount.GetCurrentLevelProgression(charData.xp);
                }

                if(nbMissions) {
                    nbMissions.text = string.Format(ExternalFilesManager.FindTextFromTag("MAIN_MENU_SELECTION_SUCCESSRATE"), charData.nbMissions);
                }

                if(successRate) {
                    // Rates are fractions from 0 to 1: 0.756 shows as 75% because the cast
                    // truncates, and the same value fills the bar to about three quarters.
                    successRate.text = (int)(charData.successRate * 100f) + "%";
                }

                if(successRateBar) {
                    successRateBar.fillAmount = charData.successRate;
                }

                if(roleRate) {
                    roleRate.text = (int)(charData.roleRate * 100f) + "%";
                }

                if(roleRateBar) {
                    roleRateBar.fillAmount = charData.roleRate;
                }
            } else {
                if(playerName) {
                    playerName.text = string.Empty;
                }

                if(playerLevel) {
                    playerLevel.text = string.Empty;
                }

                if(playerLevelBar) {
                    playerLevelBar.fillAmount = 0f;
                }

                if(nbMissions) {
                    nbMissions.text = string.Format(ExternalFilesManager.FindTextFromTag("MAIN_MENU_SELECTION_SUCCESSRATE"), 0);
                }

                if(successRate) {
                    successRate.text = string.Empty;
                }

                if(successRateBar) {
                    successRateBar.fillAmount = 0f;
                }

                if(roleRate) {
                    roleRate.text = string.Empty;
                }

                if(roleRateBar) {
                    roleRateBar.fillAmount = 0f;
                }
            }
        }

        /////////
        /// LISTCHAR
        /////////
        protected void OnCharList(CharListResponse listRes) {
            // A failed response leaves the previous character list and models untouched.
            if(!listRes.success){
                return;
            }

            NetManager nm = NetManager.instance;
            if(!nm || !nm.netMatchMaker){
                return;
            }

            PlayerAccount.GetCharData().characters = listRes.characters;
            // Reassigning the current slot runs the setter, so the slot is saved and the view
            // refreshed, unless a locked state blocks it.
            SelectedSlot = m_selectedSlot;
			// Spawns a model for each existing character; a missing character comes back null and
			// is skipped.
			CheckCharacterData(PlayerAccount.GetCharactersByID(0));
			CheckCharacterData(PlayerAccount.GetCharactersByID(1));
			CheckCharacterData(PlayerAccount.GetCharactersByID(2));
            // Runs again because the setter's refresh happened before the models were spawned, so
            // the button states must be recomputed now.
            CheckButtonActivation();
        }

        void OnDisable() {
            if(NetManager.instance != null) {
                // Removed before the edit-mode return so the handler is detached in every case.
                NetManager.instance.EventOnFoundGame -= OnFoundGame;
            }

            if(menu3D) {
                menu3D.SetActive(false);
            }

            if(!Application.isPlaying) {
                return;
            }

            // Spawned models are destroyed on every play-mode disable and rebuilt from the next
            // character list.
            DestroyCharacterInstance(instantiatedChar1);
            DestroyCharacterInstance(instantiatedChar2);
            DestroyCharacterInstance(instantiatedChar3);
        }

        public void OnBackButton(Transform screen) {
            // Back does nothing while the delete prompt is open.
            if(deleteCharacterAsk) {
                return;
            }

            NetManager nm = NetManager.instance;
            // During an automatic search, back cancels the search and restores the arrows and
            // buttons instead of leaving the screen.
            if(nm && nm.automaticMatching && searching) {
                searching = false;
                nm.CancelSearch();

                Animator anim = loadingV2.GetComponent<Animator>();
                anim.SetInteger("Open", 0);
                arrows.SetActive(true);

                CheckButtonActivation();

                // The bounds check guards the podium lookup; Slot3 needs at least three podiums.
                if(podiums != null && podiums.Length > (int)SelectedSlot - 1 && podiums[(int)SelectedSlot - 1] != null) {
                    SetAnimReady(podiums[(int)SelectedSlot - 1], false);
                }
            } else {
                // Leaving while in a party also quits the party before the screen switch.
                if(Singleton<PlayerData>.instance.party) {
                    NetManager.instance.netMatchMaker.PartyQuit();
                    mainMenu.EnableScreen(screen);
                } else {
                    mainMenu.EnableScreen(screen);
                }
            }
        }

        /// <summary>
        /// Search progress moves the loading panel to its second position and shows the online
        /// player count.
        /// </summary>
        private void onSearchResponse(int nbPlayers) {
            Animator anim = loadingV2.GetComponent<Animator>();
            anim.SetTrigger("Position 2");

            if(playerOnlineText) {
                playerOnlineText.text = string.Format(ExternalFilesManager.FindTextFromTag("MAIN_MENU_SELECTION_PLAYER_ONLINE"), nbPlayers);
            }
        }

        private void onSearchNBPlayers(int nbPlayers) {
            Animator anim = loadingV2.GetComponent<Animator>();
            anim.SetTrigger("Position 2");
            if(playerOnlineText) {
                playerOnlineText.text = string.Format(ExternalFilesManager.FindTextFromTag("MAIN_MENU_SELECTION_PLAYER_ONLINE"), nbPlayers);
            }
        }

        /// <summary>
        /// Undoes a failed party-ready: closes the panel, clears partyReady so slots can change
        /// again, and restores the arrows and buttons.
        /// </summary>
        private void onPartyReadyFail() {
            Animator anim = loadingV2.GetComponent<Animator>();
            anim.SetInteger("Open", 0);
            anim.SetTrigger("Position 1");

            searching = false;
            Singleton<PlayerData>.instance.partyReady = false;

            arrows.SetActive(true);

            CheckButtonActivation();
        }

        /// <summary>
        /// On search failure the UI is put back into its searching state, and a new search for the
        /// same slot starts with the same callbacks.
        /// </summary>
        private void onSearchFail() {
            searching = true;

            Animator anim = loadingV2.GetComponent<Animator>();
            anim.SetInteger("Open", 1);
            loadingText.text = ExternalFilesManager.FindTextFromTag("MAIN_MENU_SELECTION_SEARCHING");

            ActivateButtons(validateButton, false);
            ActivateButtons(deleteButton, false);
            arrows.SetActive(false);

            StartCoroutine(NetManager.instance.SearchGame((int)m_selectedSlot - 1, onSearchResponse, onSearchFail, onSearchNBPlayers));
        }

        /// <summary>
        /// A found game switches the text to connecting and moves the loading panel back to its
        /// first position.
        /// </summary>
        private void OnFoundGame() {
            loadingText.text = ExternalFilesManager.FindTextFromTag("MAIN_MENU_SELECTION_CONNECTING");
            Animator anim = loadingV2.GetComponent<Animator>();
            anim.SetTrigger("Position 1");
        }

        /// <summary>
        /// There are three paths. In a party, it sends ready once for the current character. With
        /// automatic matching, it starts one search. Otherwise it just switches to screen.
        /// </summary>
        public void OnValidateButton(Transform screen) {
            NetManager nm = NetManager.instance;

            // Party is started
            if(Singleton<PlayerData>.instance.party) {
                if(!Singleton<PlayerData>.instance.partyReady) {
                    ActivateButtons(validateButton, false);
                    ActivateButtons(deleteButton, false);
                    arrows.SetActive(false);
                    // Set before the coroutine so the slot setter rejects changes while ready;
                    // onPartyReadyFail clears it and restores the buttons.
                    Singleton<PlayerData>.instance.partyReady = true;
                    StartCoroutine(nm.PartyReady((int)m_selectedSlot - 1, onPartyReadyFail));
                }

                // Automatic matching was activated
            } else if(nm && nm.automaticMatching) {
                if(!searching) {
                    Animator anim = loadingV2.GetComponent<Animator>();
                    anim.SetInteger("Open", 1);
                    loadingText.text = ExternalFilesManager.FindTextFromTag("MAIN_MENU_SELECTION_SEARCHING");
                    ActivateButtons(validateButton, false);
                    ActivateButtons(deleteButton, false);
                    arrows.SetActive(false);
                    StartCoroutine(nm.SearchGame((int)m_selectedSlot - 1, onSearchResponse, onSearchFail, onSearchNBPlayers));
                    // Once this is true, further validate presses do nothing until the search is
                    // cancelled or readiness fails.
                    searching = true;
                }
            } else {
                mainMenu.EnableScreen(screen);
            }
        }

        /// <summary>
        /// Cycles forward with wraparound, Slot3 to Slot1; going through SelectedSlot means a
        /// locked state ignores the press.
        /// </summary>
        public void SelectNextSlot() {
            switch(m_selectedSlot) {
                case SlotEnum.Slot1: {
                        SelectedSlot = SlotEnum.Slot2;
                        break;
                    }
                case SlotEnum.Slot2: {
                        SelectedSlot = SlotEnum.Slot3;
                        break;
                    }
                case SlotEnum.Slot3: {
                        SelectedSlot = SlotEnum.Slot1;
                        break;
                    }
                default: {
                        break;
                    }
            }
        }

        /// <summary>
        /// Cycles backward with wraparound, Slot1 to Slot3.
        /// </summary>
        public void SelectPreviousSlot() {
            switch(m_selectedSlot) {
                case SlotEnum.Slot1: {
                        SelectedSlot = SlotEnum.Slot3;
                        break;
                    }
                case SlotEnum.Slot2: {
                        SelectedSlot = SlotEnum.Slot1;
                        break;
                    }
                case SlotEnum.Slot3: {
                        SelectedSlot = SlotEnum.Slot2;
                        break;
                    }
                default: {
                        break;
                    }
            }
        }

        public void CheckCharacterData(PlayerAccount.Character characterData) {
            if(characterData == null) {
                return;
            }

            // slotId picks the anchor and gender 0 the male prefab, any other gender the female
            // one; slot IDs outside 0 to 2 spawn nothing.
            switch(characterData.slotId) {
                case 0:
					instantiatedChar1 = InstantiateCharacter(characterData, characterData.gender == 0 ? malePrefab : femalePrefab, charSlot1);
                    break;
                case 1:
					instantiatedChar2 = InstantiateCharacter(characterData, characterData.gender == 0 ? malePrefab : femalePrefab, charSlot2);
                    break;
                case 2:
					instantiatedChar3 = InstantiateCharacter(characterData, characterData.gender == 0 ? malePrefab : femalePrefab, charSlot3);
                    break;
            }
        }



        /// <summary>
        /// Removes the character locally first, then sends the delete request for the same ID and
        /// destroys the model. The slot therefore reads as empty without waiting for the server
        /// reply.
        /// </summary>
        private void OnDeleteCharacterOk() {
            deleteCharacterAsk = false;

            PlayerAccount.RemoveCharacterByID((int)m_selectedSlot - 1);
            DelCharRequest request = new DelCharRequest();
            request.id = (int)m_selectedSlot - 1;
            NetManager nm = NetManager.instance;
            nm.netMatchMaker.DelChar(request, OnCharDel);

            switch(m_selectedSlot) {
                case SlotEnum.Slot1: {
                        DestroyCharacterInstance(instantiatedChar1);
                        instantiatedChar1 = null;
                        break;
                    }
                case SlotEnum.Slot2: {
                        DestroyCharacterInstance(instantiatedChar2);
                        instantiatedChar2 = null;
                        break;
                    }
                case SlotEnum.Slot3: {
                        DestroyCharacterInstance(instantiatedChar3);
                        instantiatedChar3 = null;
                        break;
                    }
            }

            // All four buttons are unlocked, then CheckButtonActivation hides delete and validate
            // again because the slot is now empty, leaving create and back.
            createButton.interactable = true;
            deleteButton.interactable = true;
            validateButton.interactable = true;
            backButton.interactable = true;

            CheckButtonActivation();
            UpdatePlayerStatus();
        }

        private void OnDeleteCharacterCancel() {
            deleteCharacterAsk = false;

            createButton.interactable = true;
            deleteButton.interactable = true;
            validateButton.interactable = true;
            backButton.interactable = true;

            CheckButtonActivation();
        }

        /// <summary>
        /// Locks the four buttons and sets the flag, which blocks slot changes, back and menu
        /// validation until one of the prompt callbacks clears it.
        /// </summary>
        public void DeleteSelectedCharacter() {
            if(m_account == null || deleteCharacterAsk) {
                return;
            }

            createButton.interactable = false;
            deleteButton.interactable = false;
            validateButton.interactable = false;
            backButton.interactable = false;

            deleteCharacterAsk = true;

            Singleton<GUIManager>.instance.Ask("MAIN_MENU_SELECTION_TITLE_DELETE", "MAIN_MENU_SELECTION_DELETE",
                "MAIN_MENU_YES", "MAIN_MENU_NO",
                true, OnDeleteCharacterOk, OnDeleteCharacterCancel);
        }

        /////////
        /// DelChar
        /////////
        protected void OnCharDel(BasicNetResponse resp) {
            if(!resp.success){
                return;
            }

            NetManager nm = NetManager.instance;
            if(!nm || !nm.netMatchMaker){
                return;
            }
        }


        /// <summary>
        /// Returns null when the slot or prefab is missing, which ButtonActivation then treats as
        /// an empty slot.
        /// </summary>
        private GameObject InstantiateCharacter(PlayerAccount.Character charData, GameObject charPrefab, GameObject slot) {
            if(!slot || !charPrefab) { return null; }

            GameObject go = Instantiate(charPrefab);

            if(go == null) {
                return null;
            }

            // Parenting and then resetting the local transform puts the model at the slot anchor
            // with the anchor's orientation and unit scale.
            go.transform.SetParent(slot.transform);
            go.transform.localScale = Vector3.one;
            go.transform.localEulerAngles = Vector3.zero;
            go.transform.localPosition = Vector3.zero;

            // Builds the appearance from the character data when the prefab has this component.
            if(go.GetComponent<UICharCreationFromData>()) {
                go.GetComponent<UICharCreationFromData>().CreateCharacterFromData(charData);
            }

            return go;
        }

        private void DestroyCharacterInstance(GameObject toDestroy) {
            if(toDestroy) {
                Destroy(toDestroy);
                toDestroy = null;
            }
        }

        private void OnSelectSlot() {
            UpdatePlayerStatus();
            SetAnimState((int)m_selectedSlot);
            CheckButtonActivation();
        }

        /// <summary>
        /// The spawned model, not the account data, decides whether the current slot counts as
        /// filled.
        /// </summary>
        private void CheckButtonActivation() {
            switch(m_selectedSlot) {
                case SlotEnum.Slot1: {
                        ButtonActivation(instantiatedChar1);
                        break;
                    }
                case SlotEnum.Slot2: {
                        ButtonActivation(instantiatedChar2);
                        break;
                    }
                case SlotEnum.Slot3: {
                        ButtonActivation(instantiatedChar3);
                        break;
                    }
            }
        }

        /// <summary>
        /// An empty slot shows only create; a filled slot shows delete and validate and hides
        /// create.
        /// </summary>
        private void ButtonActivation(GameObject go) {
            if(go == null) {
                ActivateButtons(createButton, true);
                ActivateButtons(deleteButton, false);
                ActivateButtons(validateButton, false);
            } else {
                ActivateButtons(createButton, false);
                ActivateButtons(deleteButton, true);
                ActivateButtons(validateButton, true);
            }
        }

        /// <summary>
        /// Hides the button as well as disabling it, so an inactive button disappears.
        /// </summary>
        private void ActivateButtons(Button button, bool active) {
            if(button) {
                button.gameObject.SetActive(active);
                button.interactable = active;
            }
        }

        /// <summary>
        /// Records the current slot's character as the local selection and copies its gender into
        /// characterKey. It places this player in player1SlotId and clears player 2 with -1, then
        /// updates the podium's Ready state.
        /// </summary>
        public void OnMenuValidation() {
            if(deleteCharacterAsk) {
                return;
            }

            if(!m_account) {
                return;
            }

            PlayerAccount.SetSelectedCharacterLocal(PlayerAccount.GetCharData().FindCharacterByID((int)SelectedSlot - 1));

            if(PlayerData.instance) {
                PlayerData.instance.characterKey = PlayerAccount.GetSelectedCharacterLocal().gender;

                PlayerData.instance.player1SlotId = (int)SelectedSlot - 1;
                PlayerData.instance.player2SlotId = -1;
            }

            if(podiums != null && podiums.Length > (int)SelectedSlot - 1 && podiums[(int)SelectedSlot - 1] != null) {
                SetAnimReady(podiums[(int)SelectedSlot - 1], true);
            }
        }

        /// <summary>
        /// Inactive podiums are skipped. Ready receives the negation of active, so validation sets
        /// it false and cancelling a search sets it true.
        /// </summary>
        private void SetAnimReady(GameObject podium, bool active) {
            if(!podium || !podium.activeInHierarchy) {
                return;
            }

            if(podium.GetComponent<Animator>()) {
                podium.GetComponent<Animator>().SetBool("Ready", !active);
            }
        }

        /// <summary>
        /// Position receives the slot number, 1 to 3.
        /// </summary>
        private void SetAnimState(int i) {
            if(charSelectionAnim) {
                charSelectionAnim.SetInteger("Position", i);
            }
        }

        private void OnRightPressed() {
            SelectNextSlot();
        }

        private void OnLeftPressed() {
            SelectPreviousSlot();
        }
    }
}
