/*
 * Tests the front end and HUD against a stepped frame loop. Each test builds only the game objects
 * and components a panel needs and fills its serialized fields by hand. It then drives the panel
 * by frame steps, simulated buttons or direct calls, and checks visible state and raised game
 * events. Several builders keep objects inactive while fields are filled, so Unity runs Awake and
 * OnEnable only on a complete setup. Handlers on the static GameEvents are removed in finally
 * blocks, so a failing assertion does not leave a handler attached for later tests.
 */
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Objects;
using dradelin.Game;
using dradelin.Game.GUI;
using dradelin.Game.Networking;
using dradelin.Game.Skills;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Scenes;

namespace Game.Tests
{
    // GUI, front end and HUD (src/dradelin/Game/GUI, CharSelectionMaterialModifier … HudSkillBar):
    // the GUI manager and its dialog, the HUD panels, the character selection helpers. Engine state
    // is static, so these run one at a time.
    [Collection("Engine")]
    public class GuiTests : EngineTests
    {
        // GUIManager with its three roots and a dialog as children, so they outlive scene loads.
        static GUIManager NewGuiManager(out UIErrorWindow dialog)
        {
            // The state manager and a camera tagged GUICamera exist before the GUI root is
            // activated, so they are already there when its components wake.
            new GameObject("Managers").AddComponent<GameStateManager>();
            GameObject cam = new GameObject("GUICamera");
            cam.tag = "GUICamera";
            cam.AddComponent<Camera>();

            GameObject go = new GameObject("GUI");
            // Unity delays Awake and OnEnable for components on an inactive object until it is
            // activated at the end of this method, so GUIManager first runs with its three roots
            // and error window assigned.
            go.SetActive(false);
            GUIManager gui = go.AddComponent<GUIManager>();
            gui.splashScreen = Child(go, "Splash").transform;
            gui.mainMenu = Child(go, "MainMenu").transform;
            gui.HUD = Child(go, "HUD").transform;

            // The dialog object is inactive and its UIErrorWindow disabled while its window,
            // labels and buttons are wired.
            GameObject dialogGo = Child(go, "Dialog");
            dialogGo.SetActive(false);
            dialog = dialogGo.AddComponent<UIErrorWindow>();
            dialog.enabled = false;
            dialog.window = Child(dialogGo, "Window");
            dialog.titleLabel = Child(dialog.window, "Title").AddComponent<Text>();
            dialog.messageLabel = Child(dialog.window, "Message").AddComponent<Text>();
            dialog.validateButton = Child(dialog.window, "Yes").AddComponent<Button>();
            dialog.validateLabel = Child(dialog.validateButton.gameObject, "Label").AddComponent<Text>();
            dialog.cancelButton = Child(dialog.window, "No").AddComponent<Button>();
            dialog.cancelLabel = Child(dialog.cancelButton.gameObject, "Label").AddComponent<Text>();
            // The window starts hidden. The dialog test expects TriggerErrorMessage and Ask to
            // show it and a button click to hide it again.
            dialog.window.SetActive(false);
            dialogGo.SetActive(true);
            gui.errorWindow = dialog;

            go.SetActive(true);
            return gui;
        }

        [Fact]
        public void Splash_fades_in_and_out_then_the_main_menu_opens_in_the_lobby_scene()
        {
            // Registers the lobby scene so that leaving the splash can load it. The last assertion
            // checks that "_lobby" became the active scene.
            FrameLoop.AddScene("_lobby", () => { });
            UIErrorWindow dialog;
            GUIManager gui = NewGuiManager(out dialog);
            Assert.True(gui.splashScreen.gameObject.activeSelf);
            Assert.False(gui.mainMenu.gameObject.activeSelf);

            // The loop is capped at 1000 steps, so a splash that never ends fails the assertions
            // below instead of hanging the run. One more step is taken after the state leaves
            // eSplashScreen before the panels and scene are checked.
            for (int i = 0; i < 1000 && GameStateManager.instance.state == GameStateManager.EGameState.eSplashScreen; i++)
                FrameLoop.Step();
            FrameLoop.Step();

            Assert.Equal(GameStateManager.EGameState.eMainMenu, GameStateManager.instance.state);
            // More than two seconds of stepped time must have passed, so the splash cannot have
            // ended at once.
            Assert.True(Time.time > 2f);
            Assert.False(gui.splashScreen.gameObject.activeSelf);
            Assert.True(gui.mainMenu.gameObject.activeSelf);
            Assert.Equal("_lobby", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void Dialog_shows_an_error_and_answers_a_question_through_its_buttons()
        {
            UIErrorWindow dialog;
            GUIManager gui = NewGuiManager(out dialog);

            // With a single button label, the cancel button must stay hidden, and the validate
            // click alone closes the window.
            gui.TriggerErrorMessage("Disconnected", "The server closed the match.", "OK");
            Assert.True(dialog.window.activeSelf);
            Assert.Equal("The server closed the match.", dialog.messageLabel.text);
            Assert.False(dialog.cancelButton.gameObject.activeSelf);
            dialog.validateButton.onClick.Invoke();
            Assert.False(dialog.window.activeSelf);

            string answer = null;
            // With two labels and two callbacks, the cancel label reads "Cancel". Clicking cancel
            // runs the second callback, which sets answer to "no", and closes the window.
            gui.Ask("Warning", "Delete character?", "OK", "Cancel", false, () => answer = "yes", () => answer = "no");
            Assert.True(dialog.window.activeSelf);
            Assert.Equal("Cancel", dialog.cancelLabel.text);
            dialog.cancelButton.onClick.Invoke();
            Assert.Equal("no", answer);
            Assert.False(dialog.window.activeSelf);
        }

        /// <summary>
        /// Builds a child of holder named after T, with a RectTransform and T. It is given scale 2
        /// and a 300 by 80 size so the HUD test can tell that instantiated panels are reset to unit
        /// scale, zero size delta and zero anchored position.
        /// </summary>
        static GameObject Prefab<T>(GameObject holder) where T : Component
        {
            GameObject go = Child(holder, typeof(T).Name);
            go.AddComponent<RectTransform>();
            go.AddComponent<T>();
            go.transform.localScale = new Vector3(2f, 2f, 2f);
            ((RectTransform)go.transform).sizeDelta = new Vector2(300f, 80f);
            return go;
        }

        // A HUD (still off) with the prefabs of its shared panels.
        static HUD SharedHud()
        {
            // The prefab holder stays inactive, so the prefab components do not run. The HUD stays
            // inactive until a test turns it on.
            GameObject prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            GameObject hudGo = new GameObject("HUD");
            hudGo.SetActive(false);
            HUD hud = hudGo.AddComponent<HUD>();
            hud.HudSharedParent = new GameObject("Shared").AddComponent<RectTransform>();
            hud.hudSharedPrefab = Prefab<HudShared>(prefabs);
            hud.hudAlarmChronoPrefab = Prefab<HudAlarmChrono>(prefabs);
            hud.hudAchievementPrefab = Prefab<HudAchievement>(prefabs);
            hud.hudTutorialPanelPrefab = Prefab<HudTutorial>(prefabs);
            hud.hudTutorialPanelPrefab.GetComponent<HudTutorial>().pageNumber = 0;
            hud.hudEndDialogPrefab = Prefab<HudEndDialog>(prefabs);
            return hud;
        }

        [Fact]
        public void Hud_builds_the_shared_panels_fitted_to_their_parent()
        {
            HUD hud = SharedHud();

            // Activating the HUD creates the shared panels under HudSharedParent. The checks below
            // show that each panel's layout is reset to fill its parent.
            hud.gameObject.SetActive(true);

            Assert.Same(hud.HudSharedParent, hud.hudShared.transform.parent);
            Assert.Same(hud.HudSharedParent, hud.hudAlarmChrono.transform.parent);
            RectTransform panel = (RectTransform)hud.hudShared.transform;
            Assert.Equal(Vector3.one, panel.localScale);
            Assert.Equal(Vector2.zero, panel.sizeDelta);
            Assert.Equal(Vector2.zero, panel.anchoredPosition);
        }

        // Turning the HUD off and on again leaves one of each shared panel, the end dialog among them.
        [Fact]
        public void Hud_turned_off_and_on_keeps_one_of_each_shared_panel()
        {
            HUD hud = SharedHud();
            hud.gameObject.SetActive(true);

            // Disabling and re-enabling the HUD repeats its disable and enable handling. The count
            // of 5 matches the five prefabs SharedHud assigns (shared, alarm chrono, achievement,
            // tutorial, end dialog), so nothing was duplicated or lost.
            hud.enabled = false;
            hud.enabled = true;
            FrameLoop.Step();

            Assert.Equal(5, hud.HudSharedParent.childCount);
            // Inactive children are included in this search, so a hidden second end dialog would
            // still fail the check.
            Assert.Single(hud.HudSharedParent.GetComponentsInChildren<HudEndDialog>(true));
            Assert.Same(hud.HudSharedParent, hud.hudEndDialog.transform.parent);
        }

        [Fact]
        public void Mission_end_hides_the_player_panels_but_keeps_the_end_banner()
        {
            // The banner needs an Animator. After TriggerMissionEnded(false) the alert must be
            // hidden and the banner left active.
            HudAlert alert = new GameObject("Alert").AddComponent<HudAlert>();
            HudNotificationText banner = new GameObject("Banner").AddComponent<HudNotificationText>();
            banner.animator = banner.gameObject.AddComponent<Animator>();

            GameEvents.TriggerMissionEnded(false);

            Assert.False(alert.gameObject.activeSelf);
            Assert.True(banner.gameObject.activeSelf);
        }

        [Fact]
        public void Shared_hud_shows_the_objective_and_the_mission_time()
        {
            GameObject controller = new GameObject("GameController");
            controller.tag = "GameController";
            ObjectiveManager objective = controller.AddComponent<ObjectiveManager>();
            // The objective of 12 is set before the first step and the score of 3 after it. The
            // completion label "3 / 12" therefore shows the label is refreshed while running, not
            // only at start.
            objective.dataObjective = 12;
            HudShared shared = new GameObject("Shared").AddComponent<HudShared>();
            shared.completionLabel = new GameObject("Completion").AddComponent<Text>();
            shared.timerText = new GameObject("Timer").AddComponent<Text>();
            shared.scoreLabels = new[] { new GameObject("Score").AddComponent<Text>() };

            FrameLoop.Step();
            objective.dataScore = 3;
            for (int i = 0; i < 70; i++)
                FrameLoop.Step();

            Assert.Equal("3 / 12", shared.completionLabel.text);
            Assert.Equal("00:01", shared.timerText.text);
            // The score label still reads "0" although dataScore is 3, so score labels are not
            // filled from dataScore here.
            Assert.Equal("0", shared.scoreLabels[0].text);
        }

        [Fact]
        public void Shared_hud_without_a_completion_label_still_shows_the_mission_time()
        {
            GameObject controller = new GameObject("GameController");
            controller.tag = "GameController";
            controller.AddComponent<ObjectiveManager>().dataObjective = 12;
            HudShared shared = new GameObject("Shared").AddComponent<HudShared>();
            // With no completion label and an empty score-label array, the timer must still
            // advance to "00:01".
            shared.timerText = new GameObject("Timer").AddComponent<Text>();
            shared.scoreLabels = new Text[0];

            for (int i = 0; i < 70; i++)
                FrameLoop.Step();

            Assert.Equal("00:01", shared.timerText.text);
        }

        [Fact]
        public void Alarm_chrono_counts_down_and_running_out_is_a_loss()
        {
            HudAlarmChrono chrono = new GameObject("Chrono").AddComponent<HudAlarmChrono>();
            chrono.chronoLabel = new GameObject("Label").AddComponent<Text>();
            chrono.anim = chrono.gameObject.AddComponent<Animator>();
            FrameLoop.Step();

            // After 45 steps the label must begin with "01:". After 80 more it must read "00:00",
            // the animator's Loose bool must be set and the chrono must have disabled itself.
            chrono.StartChrono(2f);
            for (int i = 0; i < 45; i++)
                FrameLoop.Step();
            Assert.StartsWith("01:", chrono.chronoLabel.text);
            for (int i = 0; i < 80; i++)
                FrameLoop.Step();

            Assert.Equal("00:00", chrono.chronoLabel.text);
            Assert.True(chrono.anim.GetBool("Loose"));
            Assert.False(chrono.enabled);
        }

        [Fact]
        public void Node_buttons_run_the_bound_actions_and_fall_back_when_one_is_removed()
        {
            // The object stays inactive while the button and its label child are added, so
            // GUINetNodeActions wakes with its button set.
            GameObject go = new GameObject("NodeActions");
            go.SetActive(false);
            GUINetNodeActions actions = go.AddComponent<GUINetNodeActions>();
            actions.actionButton = Child(go, "Action").AddComponent<Button>();
            Child(actions.actionButton.gameObject, "Label").AddComponent<Text>();
            go.SetActive(true);
            string ran = null;
            TriggerAction hack = new TriggerAction("Hack", () => ran = "hack", null);
            TriggerAction capture = new TriggerAction("Capture", () => ran = "capture", null);

            // Two ChangeActions calls stack, and the button runs the latest one (capture).
            // RemoveActions of capture falls back to hack and relabels the button "Hack".
            actions.ChangeActions(hack, null, null);
            actions.ChangeActions(capture, null, null);
            actions.actionButton.onClick.Invoke();
            Assert.Equal("capture", ran);

            actions.RemoveActions(capture, null, null);
            actions.actionButton.onClick.Invoke();
            Assert.Equal("hack", ran);
            Assert.Equal("Hack", actions.actionButton.GetComponentInChildren<Text>().text);
        }

        [Fact]
        public void Pop_up_answer_is_sent_with_its_type()
        {
            HudPopUpMessage popUp = new GameObject("PopUp").AddComponent<HudPopUpMessage>();
            popUp.popUpMessageGO = Child(popUp.gameObject, "Window");
            popUp.popUpMessageGO.SetActive(false);
            int answeredType = -1;
            bool answer = false;
            // The PopUpAnswer event carries the type as an int. The test checks it equals
            // PopUpType.Retry and that the validate flag passed through.
            GameEvents.PopUpEvent handler = (type, validate, pc) => { answeredType = type; answer = validate; };
            GameEvents.PopUpAnswer += handler;
            try
            {
                popUp.ShowsPopUp(HudPopUpMessage.PopUpType.Retry);
                Assert.True(popUp.popUpMessageGO.activeSelf);
                popUp.PopUpAnswer(true);
            }
            finally { GameEvents.PopUpAnswer -= handler; }

            Assert.False(popUp.popUpMessageGO.activeSelf);
            Assert.Equal((int)HudPopUpMessage.PopUpType.Retry, answeredType);
            Assert.True(answer);
        }

        [Fact]
        public void Character_menu_reruns_the_remembered_buttons_methods_when_reopened()
        {
            PlayerData data = new GameObject("PlayerData").AddComponent<PlayerData>();
            GameObject menuGo = new GameObject("CharacterMenu");
            CharacterSelectionMenu menu = menuGo.AddComponent<CharacterSelectionMenu>();
            EventTriggerScript female = new GameObject("Female").AddComponent<EventTriggerScript>();
            // Selecting the female button makes the menu remember it. characterKey is reset to 0
            // while the menu is inactive. Reactivating the menu must rerun SelectFemale, which
            // sets characterKey to 1.
            female.methods.AddListener(menu.SelectFemale);
            menu.SelectButton(female);

            menuGo.SetActive(false);
            data.characterKey = 0;
            menuGo.SetActive(true);

            Assert.Equal(1, data.characterKey);
        }

        static PCController NewPlayer(string name)
        {
            // Creates a GameStateManager only if none exists, so a test that builds two players
            // shares one manager.
            if (!GameStateManager.instance)
                new GameObject("Managers").AddComponent<GameStateManager>();
            GameObject go = new GameObject(name);
            PCController pc = go.AddComponent<PCController>();
            pc.inputHandler = go.AddComponent<dradelin.Game.Utility.InputHandler>();
            return pc;
        }

        /// <summary>
        /// Gives the icon a background Image and an Animator, since the skill bar test reads
        /// background.color and the "Glow" bool.
        /// </summary>
        static IngameSkillIcon NewSkillIcon(string name)
        {
            IngameSkillIcon icon = new GameObject(name).AddComponent<IngameSkillIcon>();
            icon.background = Child(icon.gameObject, "Background").AddComponent<Image>();
            icon.iconAnim = icon.gameObject.AddComponent<Animator>();
            return icon;
        }

        [Fact]
        public void Skill_bar_shows_an_icon_per_skill_of_its_player_and_glows_on_use()
        {
            PCController player = NewPlayer("Hacker");
            // The player has one active skill and one hacker passive skill as children. After
            // OnSkillActivation the active icon shows activeSkillColor, the first passive icon
            // shows the hacker color, and the second passive icon stays hidden because there is
            // only one passive skill.
            ActiveSkill superHack = Child(player.gameObject, "SuperHack").AddComponent<ActiveSkill>();
            Child(player.gameObject, "FastMove").AddComponent<PassiveSkill>().actorType = PassiveSkill.ActorType.Hacker;
            HudSkillBar bar = new GameObject("SkillBar").AddComponent<HudSkillBar>();
            bar.activeSkillIcon = NewSkillIcon("Active");
            bar.passiveSkillIcon1 = NewSkillIcon("Passive1");
            bar.passiveSkillIcon2 = NewSkillIcon("Passive2");
            bar.passiveSkillIcon3 = NewSkillIcon("Passive3");

            bar.pcCtrl = player;
            bar.OnSkillActivation(superHack);

            Assert.True(bar.activeSkillIcon.gameObject.activeSelf);
            Assert.Equal(bar.activeSkillColor, bar.activeSkillIcon.background.color);
            Assert.Equal(bar.passiveHackerColor, bar.passiveSkillIcon1.background.color);
            Assert.False(bar.passiveSkillIcon2.gameObject.activeSelf);
            Assert.True(bar.activeSkillIcon.iconAnim.GetBool("Glow"));
        }

        [Fact]
        public void Action_panel_is_placed_over_the_world_point_through_the_players_cameras()
        {
            // Both cameras use default settings, and the HUD camera is only moved 100 units along
            // x. The world point (0, 0, 10) seen by the main camera must land at (100, 0, 10), the
            // same spot in front of the HUD camera. Checks allow three decimal places.
            Camera main = new GameObject("MainCamera").AddComponent<Camera>();
            Camera hud = new GameObject("HudCamera").AddComponent<Camera>();
            hud.transform.position = new Vector3(100f, 0f, 0f);
            HudActionPanel panel = new GameObject("ActionPanel").AddComponent<HudActionPanel>();
            panel.SetCameras(main, hud);

            panel.SetPosition(new Vector3(0f, 0f, 10f));

            Vector3 placed = panel.transform.position;
            Assert.Equal(100f, placed.x, 3);
            Assert.Equal(0f, placed.y, 3);
            Assert.Equal(10f, placed.z, 3);
        }

        [Fact]
        public void Hacker_node_stack_fills_a_panel_per_captured_node_and_selects_the_node_moved_to()
        {
            // Two panels are drawn from a pool of three. NotifyMovement to the camera node selects
            // it, and SelectNextNodePanel must then return the door.
            HUDHackerNodeHandler stack = NodeStack(2, 3);
            GameObject stackGo = stack.gameObject;
            NetNode camera = new GameObject("Camera 1").AddComponent<NetNode>();
            NetNode door = new GameObject("Door 2").AddComponent<NetNode>();
            FrameLoop.Step();

            stack.HUDAddNode(camera);
            stack.HUDAddNode(door);
            stack.NotifyMovement(null, camera);

            Assert.Same(camera, stack.GetSelectedNode());
            Assert.Contains(stackGo.GetComponentsInChildren<HUDHackerNode>(), n => n.Node == door && n.nodeText.text == "Door 2");
            Assert.Same(door, stack.SelectNextNodePanel());
        }

        // A hacker node stack of panelNumber panels drawn from a pool of poolSize, started.
        static HUDHackerNodeHandler NodeStack(int panelNumber, int poolSize)
        {
            // The prefab holder is inactive. Each panel prefab holds a Node child with
            // HUDHackerNode, its Animator and the Text the test reads.
            GameObject prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            GameObject panel = Child(prefabs, "Panel");
            panel.AddComponent<RectTransform>();
            GameObject nodeGo = Child(panel, "Node");
            nodeGo.AddComponent<RectTransform>();
            HUDHackerNode node = nodeGo.AddComponent<HUDHackerNode>();
            node.animator = nodeGo.AddComponent<Animator>();
            node.nodeText = nodeGo.AddComponent<Text>();
            GameObject stackGo = new GameObject("NodeStack");
            stackGo.AddComponent<RectTransform>();
            HUDHackerNodeHandler stack = stackGo.AddComponent<HUDHackerNodeHandler>();
            stack.hudNodePrefab = panel;
            stack.panelNumber = panelNumber;
            stack.maxNodeInPool = poolSize;
            // Two frames are stepped so the stack's start-up has run before a test adds nodes.
            FrameLoop.Step();
            FrameLoop.Step();
            return stack;
        }

        static bool Shows(HUDHackerNodeHandler stack, NetNode netNode)
        {
            // GetComponentsInChildren skips inactive objects by default, so a node counts as shown
            // only on an active panel.
            foreach (HUDHackerNode n in stack.GetComponentsInChildren<HUDHackerNode>())
                if (n.Node == netNode) return true;
            return false;
        }

        [Fact]
        public void Hacker_node_stack_grown_by_a_slot_shows_a_panel_for_each_captured_node()
        {
            HUDHackerNodeHandler stack = NodeStack(2, 4);
            NetNode[] nodes = { new GameObject("Camera 1").AddComponent<NetNode>(), new GameObject("Door 2").AddComponent<NetNode>(), new GameObject("Terminal 3").AddComponent<NetNode>() };

            // The stack grows from two panels to three before three nodes are added. The pool of
            // four is larger than three, and each node must appear on an active panel.
            stack.ChangePanelNumber(3);
            FrameLoop.Step();
            foreach (NetNode n in nodes)
                stack.HUDAddNode(n);

            Assert.All(nodes, n => Assert.True(Shows(stack, n)));
        }

        [Fact]
        public void Hacker_node_stack_when_full_takes_a_new_capture_in_place_of_the_oldest()
        {
            HUDHackerNodeHandler stack = NodeStack(2, 3);
            NetNode camera = new GameObject("Camera 1").AddComponent<NetNode>();
            NetNode door = new GameObject("Door 2").AddComponent<NetNode>();
            NetNode terminal = new GameObject("Terminal 3").AddComponent<NetNode>();
            // The two panels fill with camera and door, and door is selected. Adding terminal must
            // drop camera, the earliest added, while door stays shown.
            stack.HUDAddNode(camera);
            stack.HUDAddNode(door);
            stack.NotifyMovement(null, door);

            stack.HUDAddNode(terminal);

            Assert.True(Shows(stack, terminal));
            Assert.True(Shows(stack, door));
            Assert.False(Shows(stack, camera));
        }

        [Fact]
        public void Pause_menu_opens_and_closes_on_the_players_start_button()
        {
            // An InputInterface is created before the player, so the player's input handler can
            // read the simulated Start_Keyboard button.
            new GameObject("Input").AddComponent<dradelin.Game.Inputs.InputInterface>();
            PCController player = NewPlayer("Stealth");
            player.inputHandler.start = "Start_Keyboard";
            HudPauseMenu pause = new GameObject("PauseMenu").AddComponent<HudPauseMenu>();
            pause.pauseMenuGO = Child(pause.gameObject, "Menu");
            pause.pauseMenuGO.SetActive(false);
            pause.pcCtrl = player;
            bool paused = false;
            GameEvents.PauseEvent handler = (p, pc) => paused = p;
            GameEvents.GamePaused += handler;
            try
            {
                // The first press opens the menu and raises GamePaused with true. The button is
                // released for a frame so the next press counts as a new one, which must close the
                // menu and raise false.
                Input.SetButton("Start_Keyboard", true);
                FrameLoop.Step();
                Assert.True(pause.pauseMenuGO.activeSelf);
                Assert.True(paused);
                Input.SetButton("Start_Keyboard", false);
                FrameLoop.Step();
                Input.SetButton("Start_Keyboard", true);
                FrameLoop.Step();
            }
            finally { GameEvents.GamePaused -= handler; }

            Assert.False(pause.pauseMenuGO.activeSelf);
            Assert.False(paused);
        }

        [Fact]
        public void Comm_button_pings_the_point_under_the_players_cursor()
        {
            new GameObject("Input").AddComponent<dradelin.Game.Inputs.InputInterface>();
            PCController player = NewPlayer("Stealth");
            player.gameObject.AddComponent<UnityEngine.Networking.NetworkIdentity>();
            PCNetwork net = player.gameObject.AddComponent<PCNetwork>();
            Host(player.gameObject);
            // comm_here is the object to be copied on a ping. Unity names a copy with "(Clone)",
            // which is how the test finds it below.
            net.comm_here = new GameObject("PingHere");
            player.inputHandler.commHere = "Comm_Here_Keyboard";
            foreach (var state in new[] { GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
                GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad })
                GameEvents.TriggerChangeGameState(state);
            hudCommunicationWheel wheel = new GameObject("ComWheel").AddComponent<hudCommunicationWheel>();
            wheel.pcCtrl = player;
            // The hit position is set directly instead of being raycast, and the ping copy must be
            // placed exactly there.
            wheel.hitPosition = new Vector3(4f, 0f, 7f);

            Input.SetButton("Comm_Here_Keyboard", true);
            FrameLoop.Step();

            GameObject ping = GameObject.Find("PingHere(Clone)");
            Assert.NotNull(ping);
            Assert.Equal(new Vector3(4f, 0f, 7f), ping.transform.position);
        }

        // Player 1's help button opens the closed tutorial popup on its first page.
        [Fact]
        public void Help_button_opens_the_tutorial_popup_on_its_first_page()
        {
            new GameObject("Input").AddComponent<dradelin.Game.Inputs.InputInterface>();
            PCController stealth = NewPlayer("Stealth");
            stealth.gameObject.AddComponent<PCAction>().role = NetPlayer.PCRole.Stealth;
            stealth.gameObject.AddComponent<PCNetwork>();
            stealth.inputHandler.SetJoystick1();
            Host(stealth.gameObject);
            // States are stepped up to eGameLoad, and both roles get a player controller before
            // the popup starts.
            GameStates(GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
                GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad);
            PlayerData.SetPlayerController(NetPlayer.PCRole.Stealth, stealth);
            PlayerData.SetPlayerController(NetPlayer.PCRole.Hacker, NewPlayer("Hacker"));
            GameObject popupGo = new GameObject("Tutorial");
            popupGo.SetActive(false);
            var pages = popupGo.AddComponent<dradelin.Game.ExternalFiles.TaggedTextCollection>();
            pages.textTags = new System.Collections.Generic.List<string> { "Sneak past the guards" };
            HudTutorial popup = popupGo.AddComponent<HudTutorial>();
            // Page number 1 before opening. Pressing help must show the first page's text, "Sneak
            // past the guards", in the stealth text zone.
            popup.pageNumber = 1;
            popup.hackerTitlesCollection = popup.hackerTextCollection = pages;
            popup.stealthTitlesCollection = popup.stealthTextCollection = pages;
            popup.tutoAnim = popupGo.AddComponent<Animator>();
            popup.stealthTextZone = Add<Text>(popupGo, "StealthText");
            popupGo.SetActive(true);
            FrameLoop.Step(); // its Start hides it; shown again, it finds the players in a frame
            popupGo.SetActive(true);
            FrameLoop.Step();

            // Uses the help binding that SetJoystick1 gave the stealth player.
            Press(stealth.inputHandler.helpController);

            Assert.True(popupGo.activeSelf);
            Assert.True(popup.tutoAnim.GetBool("Open"));
            Assert.Equal("Sneak past the guards", popup.stealthTextZone.text);
        }
    }
}
