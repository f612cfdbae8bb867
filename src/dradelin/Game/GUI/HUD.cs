/*
 * Builds and tears down the in-game heads-up display for one or two local players, and manages
 * world-space UI icons attached to game objects. When enabled, it instantiates shared panels under
 * one parent and a set of per-player panels under each player's canvas, with player 1's set in
 * slot 0 and player 2's in slot 1 of two-element arrays. Game start shows them; disabling or game
 * unloading destroys them. Icons added through AddUIElementByPrefab get a swapped sprite queued in
 * dirtyImages, which a coroutine drains by switching each image off for a frame and back on. Hover
 * and selection share overElement and selectedElement, so each restores the other's colour when it
 * moves.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

using dradelin.Core;
using dradelin.Engine;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Objects;
using dradelin.Game.Utility;

namespace dradelin.Game.GUI
{
    /// <summary>
    /// Exposes the HUD under the xlDev/UI/HUD entry of the component menu; every panel reference it
    /// holds is created at runtime from the prefab fields below, not assigned in the inspector.
    /// </summary>
    [AddComponentMenu("xlDev/UI/HUD")]
    public class HUD : MonoBehaviour
    {
        #region Private Attributes
        /// <summary>
        /// Shared panels exist once no matter how many players there are; each is created only
        /// while its field is empty or refers to a destroyed object, because Unity's bool test
        /// treats destroyed objects as false.
        /// </summary>
        private HudShared           m_hudShared             = null;
        private HudAlarmChrono      m_hudAlarmChrono        = null;
        private HudAchievement      m_hudAchievement        = null;
        private HudTutorial         m_hudTutorialPanel      = null;
        private HudEndDialog        m_hudEndDialog          = null;

        /// <summary>
        /// Each per-player array has two slots: index 0 belongs to whichever controller PlayerData
        /// reports as player 1, and index 1 to player 2. Slot 1 stays empty unless local
        /// multiplayer is on.
        /// </summary>
        private HudNotificationText[]       m_hudNotificationText = new HudNotificationText[2];
        private HudAlert[]                  m_hudAlert = new HudAlert[2];
        private HudHelpMenu[]               m_hudHelp = new HudHelpMenu[2];
        private hudCommunicationWheel[]     m_hudCommunicationWheel = new hudCommunicationWheel[2];
        private HudIngameInteractionMessage[]   m_hudInteractionWindow = new HudIngameInteractionMessage[2];
        private HudActionPanel[]            m_hudActionPanel = new HudActionPanel[2];
        private HudSkillBar[]               m_hudSkillBar = new HudSkillBar[2];
        private HudPauseMenu[]              m_hudPauseMenu = new HudPauseMenu[2];
        private HudPopUpMessage[]           m_hudPopUpMessage = new HudPopUpMessage[2];

        /// <summary>
        /// Current hover and selection targets; OverUIElement and SelectUIElement read both so that
        /// a restored element gets the colour of the state it still has.
        /// </summary>
        Transform overElement, selectedElement;
        /// <summary>
        /// Registry of icons added through AddUIElement; only elements in this list can become
        /// hovered or selected. List.Add allows duplicates, and RemoveUIElement drops one
        /// occurrence per call.
        /// </summary>
        List<Transform> elementList = new List<Transform> (128);
        /// <summary>
        /// Images whose sprite was swapped and which still need a forced redraw; an entry stays
        /// here, and is retried every frame, until the image is active and enabled.
        /// </summary>
        List<Image> dirtyImages = new List<Image> (128);
        /// <summary>
        /// Images switched off by PostStartCheckCleaning and waiting to be switched back on at the
        /// start of the next coroutine iteration.
        /// </summary>
        List<Image> dirtyImagesToEnable = new List<Image> (128);
        #endregion

        #region Public Attributes

        public HudShared    hudShared { get { return m_hudShared; } }
        public HudAlarmChrono   hudAlarmChrono { get { return m_hudAlarmChrono; } }
        public HudAchievement   hudAchievement { get { return m_hudAchievement; } }
        public HudTutorial      hudTutorialPanel { get { return m_hudTutorialPanel; } }
        public HudEndDialog     hudEndDialog { get { return m_hudEndDialog; } }

        /// <summary>
        /// These properties return the arrays themselves, which OnEnable replaces and OnDisable
        /// sets to null, so a caller should read the property again after a disable/enable cycle
        /// instead of holding the old array.
        /// </summary>
        public HudNotificationText[]    hudNotificationText     { get { return m_hudNotificationText; } }
        public HudAlert[]               hudAlert                { get { return m_hudAlert; } }
        public HudHelpMenu[]            hudHelp                 { get { return m_hudHelp; } }
        public hudCommunicationWheel[]  hudCommunicationWheel   { get { return m_hudCommunicationWheel; } }
        public HudIngameInteractionMessage[]    hudInteractionWindow    { get { return m_hudInteractionWindow; } }
        public HudActionPanel[]         hudActionPanel          { get { return m_hudActionPanel; } }
        public HudSkillBar[]            hudSkillBar             { get { return m_hudSkillBar; } }
        public HudPauseMenu[]           hudPauseMenu            { get { return m_hudPauseMenu; } }
        public HudPopUpMessage[]        hudPopUpMessage         { get { return m_hudPopUpMessage; } }

        public MainMenu3D   menu3D;
        /// <summary>
        /// Besides being the default icon template, this transform is in the list
        /// AvoidDestroyGameObjects spares, so it survives HandleGameUnloading.
        /// </summary>
        public Transform    prefabIcon;                     // Prefab for icon management in the GUI
        public Transform    HudSharedParent;
        public Transform    HudPlayer1Parent;
        /// <summary>
        /// The medal parents and UIElementsParent are scene anchors that InstantiatePlayerHUD moves
        /// under a player's canvas; HandleGameUnloading moves them back under this transform so the
        /// next setup can move them again.
        /// </summary>
        public RectTransform    HudPlayer1MedalParent;
        public Transform    HudPlayer2Parent;
        public RectTransform    HudPlayer2MedalParent;
        public RectTransform    UIElementsParent;

        // HUD Prefabs
        [Header("HUD Shared Prefabs")]
        public GameObject   hudSharedPrefab;
        /// <summary>
        /// Shared panel prefabs; each root must carry the matching Hud component, or GetComponent
        /// returns null and that panel is skipped.
        /// </summary>
        public GameObject   hudAlarmChronoPrefab;
        public GameObject   hudTutorialPanelPrefab;
        public GameObject   hudAchievementPrefab;
        public GameObject   hudEndDialogPrefab;

        [Header("HUD Specific Prefabs")]
        public GameObject   hudNotificationTextPrefab;
        /// <summary>
        /// Per-player prefabs are instantiated once per player slot, so in local multiplayer each
        /// one appears twice, on different layers and canvases.
        /// </summary>
        public GameObject   hudAlertPrefab;
        public GameObject   hudHelpPrefab;
        public GameObject   hudCommunicationWheelPrefab;
        public GameObject   hudInteractionWindowPrefab;
        public GameObject   hudActionPanelPrefab;
        public GameObject   hudSkillsPrefab;
        public GameObject   hudPauseMenuPrefab;
        public GameObject   hudPopUpMessagePrefab;

        [Header ("HUD Normalized colors")]
        [Space (10)]
        public Color    normalColor = Color.blue;           // Color defined for element in normal state
        public Color    overColor = Color.white;            // Color defined for element that mouse overs
        public Color    selectedColor = Color.green;        // Color defined for element that is selected
        public Color    disabledColor = Color.grey;         // Color defined for element that is disabled
        public Color    dangerColor = Color.red;            // Color defined for element that is danger or error

        /// <summary>
        /// AddUIElement applies this uniformly, so the default of 0.25 gives every added icon a
        /// local scale of (0.25, 0.25, 0.25).
        /// </summary>
        [Space (10)]
        public float    UIScale = 0.25f;    // Value for scaling 3D UI in immersive space
        #endregion

        /// <summary>
        /// Handle of the running CleaningDirtyImages coroutine; null means no pass is running,
        /// which StartCleaningIfIdle relies on to avoid starting a second one.
        /// </summary>
        protected Coroutine       coCleaning;

        #region Unity methods

        /// <summary>
        /// Subscribes to the static game events; OnDestroy removes the same handlers, because a
        /// static event keeps a delegate to this instance after the component is destroyed.
        /// </summary>
        void Awake ()
        {
            GameEvents.OverObject       += HandleOverObject;
            GameEvents.ObjectSelected   += HandleObjectSelected;

            GameEvents.GameUnloading    += HandleGameUnloading;
            GameEvents.GameStarted      += HandleGameStart;
        }

        void OnDestroy() {
            GameEvents.GameStarted      -= HandleGameStart;
            GameEvents.GameUnloading    -= HandleGameUnloading;

            GameEvents.ObjectSelected   -= HandleObjectSelected;
            GameEvents.OverObject       -= HandleOverObject;
        }

        /// <summary>
        /// Always shows player 1's panels and shows player 2's only in local multiplayer, which is
        /// the same condition OnEnable uses to build the slot 1 set.
        /// </summary>
        private void HandleGameStart () {
            ShowHudElements (0);
            if (PlayerData.IsLocalMultiplayer ())
                ShowHudElements (1);
        }

        /// <summary>
        /// Precondition: every array slot for playerID must hold a live component, since each line
        /// dereferences it directly; with null arrays or empty slots this throws.
        /// </summary>
        private void ShowHudElements (int playerID) {
            m_hudNotificationText[playerID].gameObject.SetActive (true);
            m_hudAlert[playerID].gameObject.SetActive (true);
            m_hudHelp[playerID].gameObject.SetActive(true);
            m_hudCommunicationWheel[playerID].gameObject.SetActive (true);
            m_hudInteractionWindow[playerID].gameObject.SetActive (true);
            m_hudActionPanel[playerID].gameObject.SetActive (true);
            m_hudSkillBar[playerID].gameObject.SetActive (true);
            m_hudPauseMenu[playerID].gameObject.SetActive (true);
            m_hudPopUpMessage[playerID].gameObject.SetActive(true);
        }

        /// <summary>
        /// Mirror of ShowHudElements with the same precondition on the slot being filled.
        /// </summary>
        private void HideHudElements (int playerID) {
            m_hudNotificationText[playerID].gameObject.SetActive(false);
            m_hudAlert[playerID].gameObject.SetActive(false);
            m_hudHelp[playerID].gameObject.SetActive(false);
            m_hudCommunicationWheel[playerID].gameObject.SetActive(false);
            m_hudInteractionWindow[playerID].gameObject.SetActive(false);
            m_hudActionPanel[playerID].gameObject.SetActive(false);
            m_hudSkillBar[playerID].gameObject.SetActive(false);
            m_hudPauseMenu[playerID].gameObject.SetActive(false);
            m_hudPopUpMessage[playerID].gameObject.SetActive(false);
        }

        /// <summary>
        /// Starts from fresh empty arrays so that the creation guards in the Instantiate methods
        /// build a new set each time the component is enabled.
        /// </summary>
        protected void OnEnable()
        {
            m_hudShared = null;
            m_hudAlarmChrono = null;
            m_hudAchievement = null;
            m_hudTutorialPanel = null;
            m_hudEndDialog = null;

            m_hudNotificationText = new HudNotificationText[2];
            m_hudAlert = new HudAlert[2];
            m_hudHelp = new HudHelpMenu[2];
            m_hudCommunicationWheel = new hudCommunicationWheel[2];
            m_hudInteractionWindow = new HudIngameInteractionMessage[2];
            m_hudActionPanel = new HudActionPanel[2];
            m_hudSkillBar = new HudSkillBar[2];
            m_hudPauseMenu = new HudPauseMenu[2];
            m_hudPopUpMessage = new HudPopUpMessage[2];

            // HUD variables for Player 1
            InstantiateSharedHUD(HudSharedParent);
            
            // Player 1's canvas gets the stealth controller if PlayerData says stealth is player
            // 1, otherwise the hacker; the same test on player 2 picks player 2's controller.
            InstantiatePlayerHUD(HudPlayer1Parent, PlayerData.IsPlayer1(PlayerData.stealth) ? PlayerData.stealth : PlayerData.hacker);
            if (PlayerData.IsLocalMultiplayer ()) {
                InstantiatePlayerHUD (HudPlayer2Parent, PlayerData.IsPlayer2 (PlayerData.stealth) ? PlayerData.stealth : PlayerData.hacker);
            }

            // Start Coroutine for Cleaning Hud Canvases
            StartCleaningIfIdle();
        }

        /// <summary>
        /// Returns without creating anything when no parent is given. Each panel is instantiated,
        /// reparented under parentTr and resized; the end dialog is also set closed so it starts
        /// hidden.
        /// </summary>
        protected void InstantiateSharedHUD(Transform parentTr) {
            if (!parentTr)
                return;

            if(!m_hudShared)
            {
                GameObject go = Instantiate(hudSharedPrefab);
                // Instantiate returns a live object for a non-null prefab, so this ternary only
                // protects against a null result; a prefab lacking the component leaves the field
                // null.
                m_hudShared = go ? go.GetComponent<HudShared>() : null;

                if (m_hudShared) {
                    m_hudShared.transform.SetParent(parentTr);
                    m_hudShared.Resize();
                }
            }

            if (!m_hudAlarmChrono) {
                GameObject go = Instantiate(hudAlarmChronoPrefab);
                m_hudAlarmChrono = go ? go.GetComponent<HudAlarmChrono>() : null;

                if (m_hudAlarmChrono) {
                    m_hudAlarmChrono.transform.SetParent(parentTr);
                    m_hudAlarmChrono.Resize();
                }
            }

            if (!m_hudAchievement)
            {
                GameObject go = Instantiate(hudAchievementPrefab);
                m_hudAchievement = go ? go.GetComponent<HudAchievement>() : null;

                if (m_hudAchievement) {
                    m_hudAchievement.transform.SetParent(parentTr);
                    m_hudAchievement.Resize();
                }
            }

            if (!m_hudTutorialPanel)
            {
                GameObject go = Instantiate(hudTutorialPanelPrefab);
                m_hudTutorialPanel = go ? go.GetComponent<HudTutorial>() : null;

                if (m_hudTutorialPanel)
                {
                    m_hudTutorialPanel.transform.SetParent(parentTr);
                    m_hudTutorialPanel.Resize();
                }
            }

            if (!m_hudEndDialog)
            {
                GameObject go = Instantiate(hudEndDialogPrefab);
                m_hudEndDialog = go ? go.GetComponent<HudEndDialog>() : null;

                if (m_hudEndDialog) {
                    m_hudEndDialog.transform.SetParent(parentTr);
                    m_hudEndDialog.Resize();
                    m_hudEndDialog.SetAnimOpen(false);
                }
            }
        }


        /// <summary>
        /// Creates the full per-player panel set under one player canvas. The slot comes from
        /// whether pcCtrl is player 1, and the render layer from whether it is the stealth
        /// controller (HUDReality) or otherwise HUDVirtual. Each panel is parented, layered,
        /// resized and given pcCtrl. The final pass relayers every descendant and wires input icons
        /// to this controller.
        /// </summary>
        protected void InstantiatePlayerHUD(Transform parentTr, PCController pcCtrl)
        {
            if (!parentTr || !pcCtrl)
                return;

            // Example: in single player the local controller is player 1, so playerClassID is 0
            // and everything fills slot 0; in local multiplayer the second call resolves to 1.
            int playerClassID = PlayerData.IsPlayer1(pcCtrl) ? 0 : 1;
            int layerInt = pcCtrl == PlayerData.stealth ? Layers.instance.HUDReality : Layers.instance.HUDVirtual;

            // The canvas object itself goes on the player's HUD layer so the player's HUD camera,
            // assigned as the canvas world camera just below, can render it.
            parentTr.gameObject.layer = layerInt;

            Canvas parentCanvas     = parentTr.GetComponent<Canvas>();
            Camera mainCamera       = pcCtrl.MainCamera;
            Camera hudCamera        = pcCtrl.HudCamera;                       // Each PlayerClass has its own layer, including debug layers for eclipsing per UI

            // Assigned only when both exist; without a canvas or HUD camera the canvas keeps its
            // previous world camera.
            if (parentCanvas && hudCamera) parentCanvas.worldCamera = hudCamera;

            if (!m_hudAlert[playerClassID]) {
                GameObject go = Instantiate(hudAlertPrefab);
                m_hudAlert[playerClassID] = go ? go.GetComponent<HudAlert>() : null;

                if (m_hudAlert[playerClassID]) {
                    m_hudAlert[playerClassID].transform.SetParent(parentTr);
                    // A layer value of -1 is not written to individual panels, which then keep the
                    // prefab layer until the descendant pass at the end of this method.
                    if (layerInt != -1) { m_hudAlert[playerClassID].gameObject.layer = layerInt; }
                    m_hudAlert[playerClassID].Resize();
                    m_hudAlert[playerClassID].pcCtrl = pcCtrl;
                }
            }

            // Medal anchors follow their player: slot 0 takes player 1's, slot 1 takes player 2's.
            // Resetting scale, position and size delta after SetParent makes the anchor sit at the
            // origin of the new parent with no size offset.
            if (playerClassID == 0 && HudPlayer1MedalParent) {
                HudPlayer1MedalParent.SetParent (parentTr);
                HudPlayer1MedalParent.localScale = Vector3.one;
                HudPlayer1MedalParent.localPosition = new Vector3 (0,0,0);
                HudPlayer1MedalParent.anchoredPosition3D = new Vector3 (0,0,0);
                HudPlayer1MedalParent.sizeDelta = new Vector3 (0,0,0);
            } else if (playerClassID == 1 && HudPlayer2MedalParent) {
                HudPlayer2MedalParent.SetParent (parentTr);
                HudPlayer2MedalParent.localScale = Vector3.one;
                HudPlayer2MedalParent.localPosition = new Vector3 (0,0,0);
                HudPlayer2MedalParent.anchoredPosition3D = new Vector3 (0,0,0);
                HudPlayer2MedalParent.sizeDelta = new Vector3 (0,0,0);
            }

            // The shared UI-elements anchor always goes to the hacker's canvas, so icons later
            // added without an override parent land in the hacker's HUD.
            if (pcCtrl == PlayerData.hacker) {
                UIElementsParent.SetParent (parentTr);
                UIElementsParent.localScale = Vector3.one;
                UIElementsParent.localPosition = new Vector3 (0,0,0);
                UIElementsParent.anchoredPosition3D = new Vector3 (0,0,0);
                UIElementsParent.sizeDelta = new Vector3 (0,0,0);
            }

            // The communication wheel is created before the interaction window because the window
            // receives a reference to this slot's wheel.
            if (!m_hudCommunicationWheel[playerClassID]) {
                GameObject go = Instantiate(hudCommunicationWheelPrefab);
                m_hudCommunicationWheel[playerClassID] = go ? go.GetComponent<hudCommunicationWheel>() : null;

                if (m_hudCommunicationWheel[playerClassID]) {
                    m_hudCommunicationWheel[playerClassID].transform.SetParent(parentTr);
                    if (layerInt != -1) { m_hudCommunicationWheel[playerClassID].gameObject.layer = layerInt; }
                    m_hudCommunicationWheel[playerClassID].Resize();
                    m_hudCommunicationWheel[playerClassID].pcCtrl = pcCtrl;
                }
            }

            if (!m_hudInteractionWindow[playerClassID]) {
                GameObject go = Instantiate(hudInteractionWindowPrefab);
                m_hudInteractionWindow[playerClassID] = go ? go.GetComponent<HudIngameInteractionMessage>() : null;

                if (m_hudInteractionWindow[playerClassID]) {
                    m_hudInteractionWindow[playerClassID].transform.SetParent(parentTr);
                    if (layerInt != -1) { m_hudInteractionWindow[playerClassID].gameObject.layer = layerInt; }
                    m_hudInteractionWindow[playerClassID].Resize();
                    m_hudInteractionWindow[playerClassID].m_hudComWheel = m_hudCommunicationWheel[playerClassID];
                    m_hudInteractionWindow[playerClassID].pcCtrl = pcCtrl;
                }
            }

            if (!m_hudActionPanel[playerClassID]) {
                GameObject go = Instantiate(hudActionPanelPrefab);
                m_hudActionPanel[playerClassID] = go ? go.GetComponent<HudActionPanel>() : null;

                if (m_hudActionPanel[playerClassID]) {
                    m_hudActionPanel[playerClassID].transform.SetParent(parentTr);
                    if (layerInt != -1) { m_hudActionPanel[playerClassID].gameObject.layer = layerInt; }
                    m_hudActionPanel[playerClassID].Resize();
                    // Action panel and skill bar take both the player's main camera and HUD
                    // camera.
                    m_hudActionPanel[playerClassID].SetCameras(mainCamera, hudCamera);
                    m_hudActionPanel[playerClassID].pcCtrl = pcCtrl;
                }
            }

            if (!m_hudSkillBar[playerClassID]) {
                GameObject go = Instantiate(hudSkillsPrefab);
                m_hudSkillBar[playerClassID] = go ? go.GetComponent<HudSkillBar>() : null;

                if (m_hudSkillBar[playerClassID]) {
                    m_hudSkillBar[playerClassID].transform.SetParent(parentTr);
                    if (layerInt != -1) { m_hudSkillBar[playerClassID].gameObject.layer = layerInt; }
                    m_hudSkillBar[playerClassID].Resize();
                    m_hudSkillBar[playerClassID].SetCameras(mainCamera, hudCamera);
                    m_hudSkillBar[playerClassID].pcCtrl = pcCtrl;
                }
            }
            
            if (!m_hudNotificationText[playerClassID])
            {
                GameObject go = Instantiate(hudNotificationTextPrefab);
                m_hudNotificationText[playerClassID] = go ? go.GetComponent<HudNotificationText>() : null;

                if (m_hudNotificationText[playerClassID])
                {
                    m_hudNotificationText[playerClassID].transform.SetParent(parentTr);
                    if (layerInt != -1) { m_hudNotificationText[playerClassID].gameObject.layer = layerInt; }
                    m_hudNotificationText[playerClassID].Resize();
                    m_hudNotificationText[playerClassID].pcCtrl = pcCtrl;
                }
            }

            if (!m_hudHelp[playerClassID]) {
                GameObject go = Instantiate(hudHelpPrefab);
                m_hudHelp[playerClassID] = go ? go.GetComponent<HudHelpMenu>() : null;

                if (m_hudHelp[playerClassID]) {
                    m_hudHelp[playerClassID].transform.SetParent(parentTr);
                    if (layerInt != -1) { m_hudHelp[playerClassID].gameObject.layer = layerInt; }
                    m_hudHelp[playerClassID].Resize();
                    m_hudHelp[playerClassID].pcCtrl = pcCtrl;
                }
            }

            if (!m_hudPauseMenu[playerClassID]) {
                GameObject go = Instantiate(hudPauseMenuPrefab);
                m_hudPauseMenu[playerClassID] = go ? go.GetComponent<HudPauseMenu>() : null;

                if (m_hudPauseMenu[playerClassID]) {
                    m_hudPauseMenu[playerClassID].transform.SetParent(parentTr);
                    if (layerInt != -1) { m_hudPauseMenu[playerClassID].gameObject.layer = layerInt; }
                    m_hudPauseMenu[playerClassID].Resize();
                    m_hudPauseMenu[playerClassID].pcCtrl = pcCtrl;
                }
            }

            if (!m_hudPopUpMessage[playerClassID])
            {
                GameObject go = Instantiate(hudPopUpMessagePrefab);
                m_hudPopUpMessage[playerClassID] = go ? go.GetComponent<HudPopUpMessage>() : null;

                if (m_hudPopUpMessage[playerClassID])
                {
                    m_hudPopUpMessage[playerClassID].transform.SetParent(parentTr);
                    if (layerInt != -1) { m_hudPopUpMessage[playerClassID].gameObject.layer = layerInt; }
                    m_hudPopUpMessage[playerClassID].Resize();
                    m_hudPopUpMessage[playerClassID].pcCtrl = pcCtrl;
                }
            }

            // Set layer to all children in InstantiateHUD
            var children = parentTr.GetComponentsInChildren<Transform> (true);
            // GetComponentsInChildren with true includes inactive children and parentTr itself,
            // and every one is set to layerInt, also overriding the per-panel layers set above.
            // Any InputIcons found is bound to this player's controller.
            foreach (Transform child in children) {
                if (child) {
                    child.gameObject.layer = layerInt;
                    if (child.GetComponent<InputIcons>()) {
                        child.GetComponent<InputIcons>().pcctrl = pcCtrl;
                    }
                }
            }
        }

        /// <summary>
        /// Stops the cleaning coroutine and empties both queues before destroying the panels, so no
        /// pass later touches images that are being destroyed.
        /// </summary>
        protected void OnDisable() {

            if (coCleaning != null) {
                StopCoroutine(coCleaning);
                coCleaning = null;
            }
            dirtyImages.Clear();
            dirtyImagesToEnable.Clear();

            // Shared
            if (m_hudShared) Destroy(m_hudShared.gameObject);
            if (m_hudAlarmChrono) Destroy(m_hudAlarmChrono.gameObject);
            if (m_hudAchievement) Destroy(m_hudAchievement.gameObject);
            if (m_hudTutorialPanel) Destroy(m_hudTutorialPanel.gameObject);
            if (m_hudEndDialog) Destroy(m_hudEndDialog.gameObject);
            // Only m_hudShared is reset here; the other shared fields point at destroyed objects,
            // which the guards in InstantiateSharedHUD treat as missing.
            m_hudShared = null;

            // Notification texts
            for (int i = m_hudNotificationText.Length-1; i >= 0; --i)
            {
                // Slots left empty, such as slot 1 in single player, are skipped by the null
                // check.
                if (m_hudNotificationText[i] != null) Destroy(m_hudNotificationText[i].gameObject);
            }
            // Arrays are set to null after their contents are destroyed; OnEnable allocates new
            // ones.
            m_hudNotificationText = null;

            // Help
            for (int i = m_hudHelp.Length-1; i >= 0; --i)
            {
                if (m_hudHelp[i] != null) Destroy(m_hudHelp[i].gameObject);
            }
            m_hudHelp = null;

            // CommunicationWheel
            for (int i = m_hudCommunicationWheel.Length-1; i >= 0; --i)
            {
                if (m_hudCommunicationWheel[i] != null) Destroy(m_hudCommunicationWheel[i].gameObject);
            }
            m_hudCommunicationWheel = null;

            // Alert
            for (int i = m_hudAlert.Length-1; i >= 0; --i)
            {
                if (m_hudAlert[i] != null) Destroy(m_hudAlert[i].gameObject);
            }
            m_hudAlert = null;

            // Interaction
            for (int i = m_hudInteractionWindow.Length-1; i >= 0; --i)
            {
                if (m_hudInteractionWindow[i] != null) Destroy(m_hudInteractionWindow[i].gameObject);
            }
            m_hudInteractionWindow = null;

            // Action Panel
            for (int i = m_hudActionPanel.Length-1; i >= 0; --i) {
                if (m_hudActionPanel[i] != null) Destroy(m_hudActionPanel[i].gameObject);
            }
            m_hudActionPanel = null;


            // Bar Skills
            for (int i = m_hudSkillBar.Length-1; i >= 0; --i) {
                if (m_hudSkillBar[i] != null) Destroy(m_hudSkillBar[i].gameObject);
            }
            m_hudSkillBar = null;

            // Pause Menu
            for (int i = m_hudPauseMenu.Length-1; i >= 0; --i) {
                if (m_hudPauseMenu[i] != null) Destroy(m_hudPauseMenu[i].gameObject);
            }
            m_hudPauseMenu = null;

            // Pop Up Message
            for (int i = m_hudPopUpMessage.Length - 1; i >= 0; --i) {
                if (m_hudPopUpMessage[i] != null) Destroy(m_hudPopUpMessage[i].gameObject);
            }
            m_hudPopUpMessage = null;
        }

        /// <summary>
        /// Runs while either queue has entries. Each iteration first re-enables images switched off
        /// in the previous iteration, waits one frame, then marks every active queued image dirty
        /// and switches it off. Example: one image queued goes dirty and off after the first frame,
        /// comes back on at the start of the second iteration, and the loop ends after that frame
        /// because both lists are empty.
        /// </summary>
        protected IEnumerator CleaningDirtyImages() {

            while (dirtyImages.Count > 0 || dirtyImagesToEnable.Count > 0) {

                PostStartCleaning ();
                yield return null;
                PostStartCheckCleaning ();
            }

            // Clearing the handle on exit lets the next StartCleaningIfIdle call start a fresh
            // pass.
            coCleaning = null;
        }

        /// <summary>
        /// Starts a pass only if none is running, the component is active and enabled
        /// (StartCoroutine cannot run on an inactive object), and some work is queued.
        /// </summary>
        private void StartCleaningIfIdle() {
            if (coCleaning == null && isActiveAndEnabled && (dirtyImages.Count > 0 || dirtyImagesToEnable.Count > 0))
                coCleaning = StartCoroutine(CleaningDirtyImages());
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift unvisited entries. Inactive or disabled
        /// images stay queued for a later frame; active ones are marked fully dirty, switched off
        /// and moved to the re-enable queue.
        /// </summary>
        protected void PostStartCheckCleaning() {

            for (int i=dirtyImages.Count-1; i>= 0; --i) {

                Image imgComp = dirtyImages[i];
                if (imgComp != null && imgComp.isActiveAndEnabled) {

                    imgComp.SetAllDirty();

                    imgComp.gameObject.SetActive(false);
                    dirtyImagesToEnable.Add(imgComp);

                    dirtyImages.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Reactivates each image switched off last iteration and removes it; a null entry is left
        /// in the list.
        /// </summary>
        protected void PostStartCleaning () {

            for (int i=dirtyImagesToEnable.Count-1; i>=0; --i) {

                Image imgComp = dirtyImagesToEnable[i];
                if (imgComp != null) {

                    imgComp.gameObject.SetActive(true);
                    dirtyImagesToEnable.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Clears everything spawned under this HUD and its anchors while keeping the anchors
        /// themselves, then moves the anchors back under this transform.
        /// </summary>
        private void HandleGameUnloading()
        {
            Debug.Log("Destroying " + this.transform.name);

            // Destroy all elements so they won't appear in next game
            DestroyChildHudElements (this.transform);
            DestroyChildHudElements (HudSharedParent);
            DestroyChildHudElements (HudPlayer1Parent);
            DestroyChildHudElements (HudPlayer2Parent);
            DestroyChildHudElements (HudPlayer1MedalParent);
            DestroyChildHudElements (HudPlayer2MedalParent);
            DestroyChildHudElements (UIElementsParent);

            // Reset parent transforms
            UIElementsParent.SetParent (this.transform);
            HudSharedParent.SetParent (this.transform);
            HudPlayer1MedalParent.SetParent (this.transform);
            HudPlayer2MedalParent.SetParent (this.transform);
        }


        /// <summary>
        /// Walks children from last to first. Destroy is deferred to the end of the frame, so the
        /// child indices read here stay valid throughout the loop.
        /// </summary>
        private void DestroyChildHudElements (Transform go) {
            
            // Destroy all elements so they won't appear in next game
            for (int i = go.childCount - 1; i >= 0; --i) {

                GameObject go_i = go.GetChild (i).gameObject;
                if (go_i != null && !AvoidDestroyGameObjects (go_i))
                    Destroy (go_i);
            }
        }

        /// <summary>
        /// True for the icon template and for every anchor transform, which must outlive a game
        /// unload because InstantiatePlayerHUD reparents them for the next game.
        /// </summary>
        private bool AvoidDestroyGameObjects (GameObject go) {

            if (go.transform == prefabIcon ||
                go.transform == HudSharedParent ||
                go.transform == HudPlayer1Parent ||
                go.transform == HudPlayer1MedalParent ||
                go.transform == HudPlayer2Parent ||
                go.transform == HudPlayer2MedalParent ||
                go.transform == UIElementsParent)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Method to handle events when over an object
        /// </summary>
        /// <param name="go">The go.</param>
        void HandleOverObject( GameObject go )
        {
        }

        /// <summary>
        /// Method to handle events when select an object
        /// </summary>
        /// <param name="go">The go.</param>
        void HandleObjectSelected( GameObject go )
        {
        }

        /// <summary>
        /// Update this instance.
        /// </summary>
        void Update( )
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Builds an icon for owner. If the owner's ObjectHudIcon allows override and a template
        /// exists (its background icon, otherwise prefabIcon), the template is cloned and its child
        /// tagged DynamicContent takes the sprite of the first Image in prefabUIElement; otherwise
        /// prefabUIElement is cloned as is. The result gets button colours, a HudTarget pointing at
        /// owner, and registration through AddUIElement.
        /// </summary>
        public Transform AddUIElementByPrefab ( GameObject   prefabUIElement,
                                                GameObject   owner = null,
                                                Transform    overrideParent = null,
                                                PCController viewer = null )
        {
            // Defaults to true; it can only be turned off by an owner whose ObjectHudIcon has
            // allowHudOverride false.
            bool allowOverride = true;

            ObjectHudIcon hudIconOwner = null;
            if (owner != null) {
                hudIconOwner = owner.GetComponent<ObjectHudIcon>();
                if (hudIconOwner)
                    allowOverride = hudIconOwner.allowHudOverride;
            }

            Transform newUIElement;
            // Example: an owner with a background icon prefab uses that prefab; an owner with
            // none, or no owner at all, falls back to the shared prefabIcon.
            Transform iconForPrefabPass = hudIconOwner != null && hudIconOwner.prefabBackgroundIcon != null ?
                                          hudIconOwner.prefabBackgroundIcon.transform : prefabIcon;

            // Let method instantiate new UI element
            if (allowOverride && iconForPrefabPass != null) {

                newUIElement =
                    Instantiate(iconForPrefabPass).transform;
            }
            else {
                newUIElement =
                    Instantiate(prefabUIElement).transform;
            }

            if (prefabUIElement == null) {

                return null;
            }

            // -- Begin Preparing UI --- //
            Image imgComp = null;  // ViewerMode Icon
            // First we must find the Dynamic Content Tag
            foreach (Transform child in newUIElement.transform.GetComponentsInChildren<Transform>(true)) {

                if (child == null) continue;
                // The first tagged child in depth-first order, inactive ones included, receives
                // the sprite; any later tagged children are ignored.
                if (child.CompareTag("DynamicContent")) {

                    imgComp     = child.GetComponent<Image>();
                    break;
                }
            }

            // Override Image if found Dynamic Content Tag
            if (imgComp != null) {
                Image img   = prefabUIElement.gameObject.GetComponentInChildren<Image>();

                imgComp.sprite  = img.sprite;
                // The sprite swap is queued for the one-frame off/on toggle, which makes the UI
                // rebuild the image with its new sprite.
                dirtyImages.Add (imgComp);
                StartCleaningIfIdle();
            }


            GUINetNodeActions hudNetCtrl    = newUIElement.GetComponent<GUINetNodeActions> ();
            // With a disabled-state image present, the owner's disabled icon sprite replaces it
            // and it is queued for a redraw; without an owner disabled icon, only the Image
            // component is destroyed and its GameObject stays.
            if (hudNetCtrl != null && hudNetCtrl.disabledImage != null) {  // ViewerMode Disabled Image
                
                if (hudIconOwner != null && hudIconOwner.prefabDisabledIcon != null) {
                    Image disImg = hudIconOwner.prefabDisabledIcon.GetComponentInChildren<Image>();
                    if (disImg != null) {
                        Image img = disImg;

                        hudNetCtrl.disabledImage.sprite = img.sprite;    
                    }

                    dirtyImages.Add (hudNetCtrl.disabledImage);
                    StartCleaningIfIdle();

                } else {
                    Destroy (hudNetCtrl.disabledImage);
                }
            }


            // Colours are applied only to Button components on the root of the new element,
            // starting from Unity's default block so fields not set here keep their defaults.
            if (allowOverride) {    // Button Events

                Button[] buttons    = newUIElement.GetComponents<Button>();
                foreach (Button btn in buttons) {

                    ColorBlock cb   = ColorBlock.defaultColorBlock;
                    cb.normalColor      = normalColor;
                    cb.pressedColor     = selectedColor;
                    cb.disabledColor    = disabledColor;
                    cb.highlightedColor = overColor;

                    btn.colors = cb;
                }
            }

            // Every element ends up with a HudTarget; target, viewer and button callbacks are
            // filled only when an owner is given, and viewer only when non-null.
            HudTarget       hudTarget   = newUIElement.GetComponent<HudTarget>();
            if (hudTarget == null)
                hudTarget = newUIElement.gameObject.AddComponent<HudTarget>();

            if (owner != null && hudTarget != null) {
                hudTarget.target    = owner.transform;
                if (viewer) {
                    hudTarget.viewer    = viewer;
                }

                // Unlike the colour pass, callbacks go to buttons anywhere in the hierarchy,
                // inactive ones included.
                Button[] buttons2 = newUIElement.GetComponentsInChildren<Button> (true);
                foreach (Button btn2 in buttons2) {
                    hudTarget.AttachCallback (btn2);
                }
            }

            // -- End Preparing UI -- //

            // Specifically add Dynamic content to manage Dirty Canvases
            AddUIElement (newUIElement, (hudIconOwner != null && hudIconOwner.prefabBackgroundIcon != null ? imgComp : null), overrideParent);

            return newUIElement;
        }

        /// <summary>
        /// Registers the element for hover and selection, parents it under the first available of
        /// overrideParent, UIElementsParent or this transform, scales it by UIScale and moves it to
        /// the ui2D layer. A null transform is ignored.
        /// </summary>
        public void AddUIElement (Transform sprite, Image spriteImg, Transform overrideParent = null) {

            if (sprite == null)  return;

            elementList.Add (sprite);

            if (overrideParent != null) {
                sprite.transform.SetParent (overrideParent);

            } else if (UIElementsParent) {
                sprite.transform.SetParent (UIElementsParent);

            } else {
                sprite.transform.SetParent (this.transform);
            }

            sprite.transform.localScale     = new Vector3 (UIScale, UIScale, UIScale);
            sprite.gameObject.layer    = Layers.instance.ui2D;

            // Reading Renderer.material gives this renderer its own material instance, so the
            // colour change does not affect other objects sharing the original material.
            if (sprite.GetComponent<Renderer>())
                sprite.GetComponent<Renderer>().material.color = normalColor;
        }

        /// <summary>
        /// Unregisters one occurrence of obj and moves it to layer 0; the object itself is neither
        /// destroyed nor reparented.
        /// </summary>
        public void RemoveUIElement ( Transform obj )
        {
            if ( obj == null )
                return ;

            elementList.Remove ( obj );
            
            obj.gameObject.layer = 0 ;
        }

        /// <summary>
        /// Restores the previous hover target to selectedColor if it is also selected, else
        /// normalColor, then highlights obj only if it is registered. Passing null or an
        /// unregistered transform just clears the hover. Example: with A selected, hovering A then
        /// B turns A back to selectedColor and B to overColor.
        /// </summary>
        public void OverUIElement ( Transform obj )
        {
            // Restore last over element
            if ( overElement != null )
            {
                if ( overElement.GetComponent<Renderer>() )
                {
                    if( overElement == selectedElement )
                        overElement.GetComponent<Renderer>().material.color = this.selectedColor;
                    else
                        overElement.GetComponent<Renderer>().material.color = this.normalColor ;
                }

                overElement = null ;
            }

            // If the element is on the list, proceed
            if ( elementList.Contains(obj) )
            {
                // Change the element color to show that is over.
                overElement = obj ;
                if ( overElement.GetComponent<Renderer>() )
                    overElement.GetComponent<Renderer>().material.color = this.overColor ;
            }
        }

        /// <summary>
        /// Mirror of OverUIElement for selection: the previous selection returns to overColor if
        /// still hovered, else normalColor. The new selection shows selectedColor even when it is
        /// also hovered, because this colour is written last.
        /// </summary>
        public void SelectUIElement ( Transform obj )
        {
            // Restore last over element
            if ( selectedElement != null )
            {
                if ( selectedElement.GetComponent<Renderer>() )
                {
                    if( selectedElement == overElement )
                        selectedElement.GetComponent<Renderer>().material.color = this.overColor;
                    else
                        selectedElement.GetComponent<Renderer>().material.color = this.normalColor ;
                }
                
                selectedElement = null ;
            }

            // If the element is on the list, proceed
            if ( elementList.Contains(obj) )
            {
                // Change the element color to show that is over.
                selectedElement = obj ;
                if ( selectedElement.GetComponent<Renderer>() )
                    selectedElement.GetComponent<Renderer>().material.color = this.selectedColor ;
            }
        }

        #endregion
    }
}
