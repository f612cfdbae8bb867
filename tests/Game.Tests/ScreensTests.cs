/*
 * Tests the game's remaining GUI screens end to end. Each test builds the objects a screen needs
 * by hand, drives them through the static frame loop, button inputs, game-state events or submit
 * events, and then checks the widgets the screen changed. The static builders set things up in the
 * order the game's lifecycle expects: managers first, then players, then states, then the screen.
 * Most keep their holder objects inactive until every field is set, so components only wake up
 * fully wired. Time-dependent behaviour is driven by stepping frames with chosen deltas, so each
 * sequence adds up to a known number of seconds. Online screens poll the match server configured
 * in Config.json for up to ten seconds for each reply.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using dradelin.Engine.Actors.PC;
using dradelin.Game;
using dradelin.Game.ExternalFiles;
using dradelin.Game.GUI;
using dradelin.Game.Networking;
using dradelin.Game.Progression;
using dradelin.Game.Skills;
using dradelin.Game.Utility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Scenes;

namespace Game.Tests
{
    // The screens of src/dradelin/Game/GUI that GuiTests and MenuTests leave out: the end screen, the
    // character screens, the dialogs, the minigame and status HUDs, friends and leaderboard. Engine
    // state is static, so these run one at a time.
    [Collection("Engine")]
    public class ScreensTests : EngineTests
    {
        /// <summary>
        /// The steps from the main menu to a started game, in the order GameStates fires them.
        /// GameStates asserts that each change is accepted, so the order must be a chain the state
        /// manager allows. Reordering the entries would fail a test during setup rather than in the
        /// screen under test.
        /// </summary>
        static readonly GameStateManager.EGameState[] ToGameStart =
        {
            GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart, GameStateManager.EGameState.eLobbyEnd,
            GameStateManager.EGameState.eGameLoad, GameStateManager.EGameState.eGameInitialize, GameStateManager.EGameState.eGameStart
        };

        // A host whose local player (tagged Player, as the game finds it) plays the role; the game is
        // not started yet.
        static PCController HostedPlayer(NetPlayer.PCRole role)
        {
            // Only one GameStateManager is created. A test that already built a Managers object
            // keeps its own, so HostedPlayer can be called either before or after one exists
            // without adding a second instance.
            if (!GameStateManager.instance)
                new GameObject("Managers").AddComponent<GameStateManager>();
            GameObject go = new GameObject(role.ToString());
            go.tag = "Player";
            // UNet's AddPlayerForConnection needs a NetworkIdentity on the player object.
            // PCNetwork, PCAction and PCController are then added to the same object, which Host
            // later seats.
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<PCNetwork>();
            // The role is written to PCAction as soon as the component exists, so it is already in
            // place when Host seats the object as the connection's player.
            go.AddComponent<PCAction>().role = role;
            PCController pc = go.AddComponent<PCController>();
            // The InputHandler reference is wired by hand. Tests later call SetKeyboard or
            // SetJoystick1 on it and read button names such as useSkill, commOk or forceUse from
            // it to feed Press.
            pc.inputHandler = go.AddComponent<InputHandler>();
            // Seats the object as the host connection's player at controller id 0. Further players
            // on that same connection therefore need other ids, as LocalMissionPlayer's 1 and 2
            // show.
            Host(go);
            return pc;
        }

        // --- Front end ---------------------------------------------------------------------------

        // LAN discovery heard a host; the direct-IP screen then opens with that address filled in.
        [Fact]
        public void Direct_ip_field_is_prefilled_with_the_host_found_on_the_network()
        {
            GameObject netGo = new GameObject("Net");
            netGo.AddComponent<NetConnector>();
            netGo.AddComponent<NetManager>();
            // OnReceivedBroadcast is called directly with a host string and a data string, as if
            // discovery had heard a broadcast. NetConnector and NetManager sit beside it on the
            // same object, which is where the address screen then looks.
            netGo.AddComponent<NetDiscovery>().OnReceivedBroadcast("127.0.0.1", "game");
            GameObject screen = new GameObject("DirectIp");
            // The screen starts inactive so the input field can be assigned before the component's
            // enable-time code runs. Activating it later is what reads the discovered host into
            // the field.
            screen.SetActive(false);
            GUIAddressIP ip = screen.AddComponent<GUIAddressIP>();
            ip.targetIpTxt = Add<InputField>(screen, "Address");

            screen.SetActive(true);
            // One frame after activation is enough. The expected field text is exactly the host
            // string handed to OnReceivedBroadcast.
            FrameLoop.Step();

            Assert.Equal("127.0.0.1", ip.targetIpTxt.text);
        }

        // The selection panel's title names the player choosing.
        [Fact]
        public void Selection_panel_title_names_the_player_who_is_choosing()
        {
            // EngineTests.Dispose sets isPlayer1 back to true, so setting it to false here affects
            // only this test.
            PlayerData.isPlayer1 = false;
            Text title = new GameObject("Title").AddComponent<Text>();
            // The panel is added to the same object as the Text it writes. A single step is
            // expected to turn the false flag into the title Player 2.
            title.gameObject.AddComponent<CharacterSelectionPanel>();
            FrameLoop.Step();

            Assert.Equal("Player 2", title.text);
        }

        // --- In-game HUD -------------------------------------------------------------------------

        // A mail picked up in the mission: the notification lights up; its button shows the mail,
        // which closes itself after 10 s.
        [Fact]
        public void Mail_notification_opens_the_mail_which_closes_after_ten_seconds()
        {
            GameObject controller = new GameObject("GameController");
            // The mail manager sits on an object with the GameController tag, the same tag the
            // jail test gives its JailManager.
            controller.tag = "GameController";
            controller.AddComponent<EmailItemManager>();
            GameObject hudGo = new GameObject("HudMail");
            HudMail mail = hudGo.AddComponent<HudMail>();
            mail.mailPanel = Child(hudGo, "Mail");
            mail.mailSubjectLabel = Add<Text>(mail.mailPanel, "Subject");
            mail.mailBodyLabel = Add<Text>(mail.mailPanel, "Body");
            mail.notificationPanel = Add<Image>(hudGo, "Notification");
            // The notification image starts disabled, so its later enabled state can only come
            // from the generated mail.
            mail.notificationPanel.enabled = false;
            Button open = Add<Button>(hudGo, "Open");
            // The open button's click is wired to printMail here, as a scene's button binding
            // would be.
            open.onClick.AddListener(mail.printMail);
            // Before any mail exists, one step must leave the mail panel hidden.
            FrameLoop.Step();
            Assert.False(mail.mailPanel.activeSelf);

            // Mail is generated through the static entry point; one step later the notification
            // image must be lit.
            EmailItemManager.GlobalGenerateEmail();
            FrameLoop.Step();
            Assert.True(mail.notificationPanel.enabled);
            // Clicking shows the mail. The subject label carries the prefix "Subject : " and the
            // body is copied as is, both read back from the EmailItemManager instance. The
            // notification image goes dark.
            open.onClick.Invoke();

            Assert.True(mail.mailPanel.activeSelf);
            Assert.Equal("Subject : " + EmailItemManager.instance.mailSubject, mail.mailSubjectLabel.text);
            Assert.Equal(EmailItemManager.instance.mailBody, mail.mailBodyLabel.text);
            Assert.False(mail.notificationPanel.enabled);
            // Thirty-one steps of a third of a second add up to about 10.33 s, just past the ten
            // seconds after which the panel must have closed. Thirty steps would land exactly on
            // 10 s and leave the boundary to float rounding.
            for (int i = 0; i < 31; i++)
                FrameLoop.Step(1f / 3f);
            Assert.False(mail.mailPanel.activeSelf);
        }

        // An achievement request from the level (a scene event) counts one secret, once.
        [Fact]
        public void Achievement_counts_one_secret_once()
        {
            HostedPlayer(NetPlayer.PCRole.Stealth);
            // Only the states up to eGameLoad are pushed, so the achievement is requested while
            // the game is loading rather than after it has started.
            GameStates(GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
                GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad);
            ScoreManager score = new GameObject("Score").AddComponent<ScoreManager>();
            // A trimmed GUI built inline instead of by Gui(): just a camera and a HUD with its
            // component, with no splash, menu or dialog. The root is inactive while its fields are
            // set, and GUIManager is disabled before the root is activated.
            GameObject gui = new GameObject("GUI");
            gui.SetActive(false);
            GUIManager manager = gui.AddComponent<GUIManager>();
            manager.guiCamera = Add<Camera>(gui, "GUICamera");
            manager.HUD = Child(gui, "HUD").transform;
            manager.HUD.gameObject.AddComponent<HUD>();
            manager.enabled = false;
            gui.SetActive(true);
            HudAchievementRequest request = new GameObject("PieceOfCake").AddComponent<HudAchievementRequest>();
            Button trigger = Add<Button>(request.gameObject, "Trigger");
            // The trigger's listener calls AchievementPieceOfCake with the request's own
            // transform; that is how the test raises the level's event.
            trigger.onClick.AddListener(() => request.AchievementPieceOfCake(request.transform));
            FrameLoop.Step();

            // Two invocations come back to back with no frame between them, then one step.
            // Expecting exactly one secret means the second request must be ignored even though it
            // arrives before any update runs.
            trigger.onClick.Invoke();
            trigger.onClick.Invoke();
            FrameLoop.Step();

            Assert.Equal(1, score.secretValue);
        }

        // A character of the mission, loaded with the game: not the local player.
        static PCController Character(string name, NetPlayer.PCRole role)
        {
            GameObject go = new GameObject(name);
            // A plain character of the mission: no NetworkIdentity, and not seated on any
            // connection, unlike HostedPlayer and LocalMissionPlayer.
            go.AddComponent<BoxCollider>();
            go.AddComponent<PCAction>().role = role;
            PCController pc = go.AddComponent<PCController>();
            pc.inputHandler = go.AddComponent<InputHandler>();
            // Registers the character for its role with PlayerData. EngineTests.Dispose sets both
            // the Stealth and the Hacker slot back to null, so a registration never carries into
            // the next test.
            PlayerData.SetPlayerController(role, pc);
            return pc;
        }

        // The hacker's jail icon: caught, then the jail countdown shows, then freed.
        [Fact]
        public void Jail_icon_shows_the_hackers_jail_and_its_countdown_until_freed()
        {
            new GameObject("Managers").AddComponent<GameStateManager>();
            GameObject controller = new GameObject("GameController");
            controller.tag = "GameController";
            JailManager jail = controller.AddComponent<JailManager>();
            PCController hacker = Character("Hacker", NetPlayer.PCRole.Hacker);
            // The hacker is tagged Player only after Character has built him, so in this test he
            // is the one found as the player. The state chain then stops at eGameLoad.
            hacker.tag = "Player";
            GameStates(GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
                GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad);
            GameObject iconGo = new GameObject("HackerJailIcon");
            Animator anim = iconGo.AddComponent<Animator>();
            // HudTarget points the icon at the hacker's transform, the same transform that
            // JailManager's calls below receive.
            iconGo.AddComponent<HudTarget>().target = hacker.transform;
            HudJailIcon icon = iconGo.AddComponent<HudJailIcon>();
            icon.timerText = Add<Text>(iconGo, "Timer");
            // After one step with the hacker free, the timer text is hidden.
            FrameLoop.Step();
            Assert.False(icon.timerText.enabled);

            // The calls go HackerCaught, then StartHackerTimer, with no step between them. The
            // inJail bool and the visible timer are checked before any frame runs, so both must
            // change inside these calls or the events they raise.
            jail.HackerCaught(hacker.transform);
            jail.StartHackerTimer();
            Assert.True(anim.GetBool("inJail"));
            Assert.True(icon.timerText.enabled);
            // Six steps of 0.25 s make 1.5 s. The expected 8.5 is what a countdown starting at 10
            // s shows after that time, printed with one decimal.
            for (int i = 0; i < 6; i++)
                FrameLoop.Step(0.25f);
            Assert.Equal("8.5", icon.timerText.text);

            // Freeing the hacker with the same transform hides the timer at once, with no step.
            jail.HackerUncaught(hacker.transform);
            Assert.False(icon.timerText.enabled);
        }

        // A pad player's help button shows his role's controls, the right button pages them, and
        // the help button hides them again.
        [Fact]
        public void Help_button_shows_the_players_controls_and_pages_them()
        {
            // InputInterface exists before any press. SetJoystick1 then switches the hacker's
            // handler to the first pad's button names, and those names are what Press drives.
            new GameObject("Input").AddComponent<dradelin.Game.Inputs.InputInterface>();
            PCController hacker = Character("Hacker", NetPlayer.PCRole.Hacker);
            hacker.inputHandler.SetJoystick1();
            GameObject helpGo = new GameObject("Help");
            HudHelpMenu help = helpGo.AddComponent<HudHelpMenu>();
            // The help menu and its controls page each get their own Animator. The page's animator
            // is where the right-button press shows up, as the ControllerRight bool.
            help.anim = helpGo.AddComponent<Animator>();
            help.HackerControl = Child(helpGo, "HackerControls");
            HudHelpMenuAnim pages = help.HackerControl.AddComponent<HudHelpMenuAnim>();
            pages.anim = help.HackerControl.AddComponent<Animator>();
            // pcCtrl is set by hand to the hacker, whose handler supplies the helpController and
            // helpRight button names.
            help.pcCtrl = hacker;
            FrameLoop.Step();
            Assert.False(help.HackerControl.activeSelf);

            // helpController acts as a toggle. The first press shows the hacker's controls and the
            // second hides them; the helpRight press between them sets ControllerRight on the
            // page's animator.
            Press(hacker.inputHandler.helpController);
            Assert.True(help.HackerControl.activeSelf);
            Press(hacker.inputHandler.helpRight);
            Assert.True(pages.anim.GetBool("ControllerRight"));
            Press(hacker.inputHandler.helpController);
            Assert.False(help.HackerControl.activeSelf);
        }

        // The marker over the partner turns on when the partner is off screen (clamped to its edge).
        [Fact]
        public void Partner_marker_turns_on_when_the_partner_leaves_the_screen()
        {
            // The main camera is tagged MainCamera and sits at the origin with the default
            // orientation, looking along +z, so a partner at z = 10 is straight ahead.
            Camera main = new GameObject("MainCamera").AddComponent<Camera>();
            main.tag = "MainCamera";
            // Gui() builds the GUI whose HUD the marker is expected to join.
            GUIManager manager = Gui();
            manager.HUD.gameObject.SetActive(true); // as at game start
            GameObject partner = new GameObject("Partner");
            // At depth 10, the default 60° vertical field of view covers about ±5.8 units up and
            // down. So x = 0 is centred, and the later x = 100 is far beyond the edge for any
            // usual aspect ratio.
            partner.transform.position = new Vector3(0f, 0f, 10f);
            GameObject markerGo = Child(partner, "PartnerMarker");
            markerGo.AddComponent<RectTransform>();
            HudCommunicationTarget marker = markerGo.AddComponent<HudCommunicationTarget>();
            marker.anim = markerGo.AddComponent<Animator>();
            // Clamping is switched on, but the test checks only the animator's ON bool, not where
            // the marker is placed.
            marker.mustClamp = true;
            FrameLoop.Step();
            // After the first step, the marker has been moved from under the partner to under the
            // GUI's HUD transform.
            Assert.Same(manager.HUD, markerGo.transform.parent);
            Assert.False(marker.anim.GetBool("ON"));

            // Moving the partner and then stepping once is enough for the marker to find it off
            // screen.
            partner.transform.position = new Vector3(100f, 0f, 10f);
            FrameLoop.Step();

            Assert.True(marker.anim.GetBool("ON"));
        }

        // Presses a menu button as the event system's submit does: nothing happens if it is not
        // interactable.
        internal static void Submit(Button button)
        {
            ExecuteEvents.Execute(button.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        }

        // The HUD's anchors, which it empties when the game unloads (its panels are not under test).
        static void HudAnchors(HUD hud)
        {
            // Six anchors, all empty RectTransforms. Only their presence matters, since the HUD
            // empties them when the game unloads.
            hud.HudSharedParent = Add<RectTransform>(hud.gameObject, "Shared");
            hud.HudPlayer1Parent = Add<RectTransform>(hud.gameObject, "Player1");
            hud.HudPlayer2Parent = Add<RectTransform>(hud.gameObject, "Player2");
            hud.HudPlayer1MedalParent = Add<RectTransform>(hud.gameObject, "Medals1");
            hud.HudPlayer2MedalParent = Add<RectTransform>(hud.gameObject, "Medals2");
            hud.UIElementsParent = Add<RectTransform>(hud.gameObject, "Icons");
        }

        // Account with a progression (level 0 -> 1 at 100 XP, then 1000) whose level-0 pool holds
        // one passive skill, and its roster; of two characters the first plays locally.
        static ProgressionSettings Account(params PlayerAccount.Character[] roster)
        {
            GameObject account = new GameObject("Account");
            // CharacterSaveAndLoad is added beside PlayerAccount on the same Account object.
            account.AddComponent<CharacterSaveAndLoad>();
            PlayerAccount playerAccount = account.AddComponent<PlayerAccount>();
            playerAccount.progressionGO = new GameObject("Progression");
            ProgressionSettings settings = playerAccount.progressionGO.AddComponent<ProgressionSettings>();
            // Thresholds per level: 100 XP to go from level 0 to 1, then 1000. A character at 95
            // XP who gains 7 ends at 102 and so reaches level 1, which is what the end-screen test
            // expects.
            settings.XPToLevelUp = new[] { 100, 1000 };
            GameObject skill = Child(playerAccount.progressionGO, "FastHands");
            skill.AddComponent<PassiveSkill>().actorType = PassiveSkill.ActorType.Stealth;
            // levels[0] holds the single stealth passive skill and levels[1] an empty pool. The
            // end-screen test shows that skill after a rise from level 0 to level 1.
            settings.levels.Add(new UnlockablePool { unlockablesGO = new List<GameObject> { skill } });
            settings.levels.Add(new UnlockablePool());
            // The roster is copied into a new list for the account's character data. A call with
            // no characters, as made by SignedIn and the second-pad test, leaves that list empty.
            PlayerAccount.SetCharData(new PlayerAccount.CharacterData { characters = new List<PlayerAccount.Character>(roster) });
            // Local and other selections are set only for a roster of exactly two, with the first
            // character local. Any other count leaves the selection untouched.
            if (roster.Length == 2)
            {
                PlayerAccount.SetSelectedCharacterLocal(roster[0]);
                PlayerAccount.SetSelectedCharacterOther(roster[1]);
            }
            return settings;
        }

        static UIXPBar XPBar(GameObject parent, string name, ProgressionSettings settings, GameObject notify)
        {
            // Each bar reads its levels from the progression object, fills one foreground Image at
            // speed 20, and tells the notify object on level up. EndScreenPrefab passes the screen
            // root as that object.
            UIXPBar bar = Add<UIXPBar>(parent, name);
            bar.progressPrefab = settings.gameObject;
            bar.progressSpeed = 20f;
            bar.foregroundBars = new[] { Add<Image>(bar.gameObject, "Fill") };
            bar.notifyOnLevelUp = notify;
            return bar;
        }

        static Text[] Texts(GameObject parent, string name, int count)
        {
            // Each label is named with its index (Local0, Local1 and so on), so sibling labels
            // stay distinct.
            Text[] texts = new Text[count];
            for (int i = 0; i < count; i++)
                texts[i] = Add<Text>(parent, name + i);
            return texts;
        }

        // --- End of mission ----------------------------------------------------------------------

        // The end screen prefab as ObjectiveManager instantiates it, with its XP bars and reward menu.
        static GameObject EndScreenPrefab(ProgressionSettings settings)
        {
            GameObject prefabs = new GameObject("Prefabs");
            // Built under an inactive Prefabs root, so the screen's components do not wake up as
            // part of the scene. ObjectiveManager instantiates it, and the copy later found under
            // the HUD is the one the tests drive.
            prefabs.SetActive(false);
            GameObject root = Child(prefabs, "EndScreen");
            root.AddComponent<RectTransform>();
            EndMenu menu = root.AddComponent<EndMenu>();
            menu.endAnim = root.AddComponent<Animator>();
            menu.otherPlayerAnim = Add<Animator>(root, "OtherPlayer"); // this screen has no local player animator
            // Four value labels each for the local and the other player, plus one label for each
            // total and for the local level. The won test reads totalScoreText[0] and
            // localLevelText[0].
            menu.localValuesText = Texts(root, "Local", 4);
            menu.otherValuesText = Texts(root, "Other", 4);
            menu.totalScoreText = Texts(root, "Total", 1);
            menu.localTotalScoreText = Texts(root, "LocalTotal", 1);
            menu.otherTotalScoreText = Texts(root, "OtherTotal", 1);
            menu.localLevelText = Texts(root, "LocalLevel", 1);
            menu.player1Name = Add<Text>(root, "Player1");
            // Both XP bars share the progression settings and notify the screen root on level up.
            menu.localXPBar = XPBar(root, "LocalXP", settings, root);
            menu.otherXPBar = XPBar(root, "OtherXP", settings, root);
            // None of the four buttons has a listener yet. WonMission wires them on the
            // instantiated copy.
            menu.AButton = Add<Button>(root, "End");
            menu.LeaderBoardButton = Add<Button>(root, "LeaderBoard");
            menu.RetryButton = Add<Button>(root, "Retry");
            menu.BackButton = Add<Button>(root, "Back");
            GameObject rewardGo = Child(root, "Rewards");
            // The reward menu starts inactive and is expected to open only when something unlocks.
            // Both of its player parents also start inactive.
            rewardGo.SetActive(false);
            menu.rewardMenu = rewardGo.AddComponent<RewardMenu>();
            menu.rewardMenu.ProgressionPrefab = settings.gameObject;
            menu.rewardMenu.parentGOP1 = Child(rewardGo, "Player1");
            // Player 1 gets one icon with a background Image. Because stealthSkillColorBG is blue,
            // a stealth skill shown there is expected to tint that background blue.
            RewardMenuButton icon = Add<RewardMenuButton>(menu.rewardMenu.parentGOP1, "Skill");
            icon.background = Add<Image>(icon.gameObject, "Background");
            menu.rewardMenu.stealthSkillColorBG = Color.blue;
            menu.rewardMenu.m_skillIconsP1 = new List<RewardMenuButton> { icon };
            menu.rewardMenu.parentGOP1.SetActive(false);
            menu.rewardMenu.parentGOP2 = Child(rewardGo, "Player2");
            menu.rewardMenu.parentGOP2.SetActive(false);
            // Player 2's single icon has no background. The co-op test checks only that it becomes
            // active.
            menu.rewardMenu.m_skillIconsP2 = new List<RewardMenuButton> { Add<RewardMenuButton>(menu.rewardMenu.parentGOP2, "Skill") };
            return root;
        }

        // A mission player of this machine (the lobby player is controller 0).
        static PCController LocalMissionPlayer(string name, NetPlayer.PCRole role, short controllerId)
        {
            GameObject go = new GameObject(name);
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<PCNetwork>();
            go.AddComponent<PCAction>().role = role;
            PCController pc = go.AddComponent<PCController>();
            pc.inputHandler = go.AddComponent<InputHandler>();
            // Seated on the host connection with controller id 1 or 2, because the lobby player
            // already holds 0 there. Assert.True fails the setup if the seat is refused.
            Assert.True(NetworkServer.AddPlayerForConnection(NetworkServer.connections[0], go, controllerId));
            return pc;
        }

        // The 3D stage behind the menus, with the players' models the lobby gave it.
        static MainMenu3D Stage3D()
        {
            MainMenu3D stage = new GameObject("Stage3D").AddComponent<MainMenu3D>();
            // The end set is one object and nothing is listed to disable. It starts inactive and
            // must be active once the mission is won.
            stage.endMenuState = new MainMenu3D.EndMenuState { enabledGO = new[] { Child(stage.gameObject, "EndSet") }, disabledGO = new GameObject[0] };
            stage.endMenuState.enabledGO[0].SetActive(false);
            // currentPlayerParent is the spot for the winner's model; the won test checks that the
            // model ends up as its child.
            stage.endMenuState.currentPlayerParent = Child(stage.gameObject, "WinnerSpot");
            stage.P1LvlUp = Child(stage.gameObject, "P1LevelUp");
            // The level-up effect starts hidden, so its being shown later must come from a level
            // gained on the end screen.
            stage.P1LvlUp.SetActive(false);
            GameObject model = new GameObject("Nova3D");
            MenuCharAnimReady poses = model.AddComponent<MenuCharAnimReady>();
            poses.anim = model.AddComponent<Animator>();
            // The model's only win animation label is Dance, which the won test later reads back
            // as an Animator bool. SetPlayersModels gets this model for player 1 and null for
            // player 2.
            poses.WinAnimLabels = new[] { "Dance" };
            stage.SetPlayersModels(model, null);
            return stage;
        }

        // A mission won on this machine's host (player 1 the stealth agent with 400 points, 300 s
        // left; in local co-op player 2 is the hacker here too), up to the end screen that
        // ObjectiveManager shows after its delay, with the prefab's button wiring.
        static EndMenu WonMission(PlayerAccount.Character p1, PlayerAccount.Character p2, bool localCoop, out GUIManager gui)
        {
            GameObject managers = new GameObject("Managers");
            // GameStateManager and SpawnManager share one Managers object. Only the first two
            // states are pushed before the GUI and the lobby exist.
            managers.AddComponent<GameStateManager>();
            managers.AddComponent<SpawnManager>();
            GameStates(GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart);
            new GameObject("PlayerData").AddComponent<PlayerData>();
            // PlayerData and an EventSystem are created before Gui(). With the EventSystem
            // enabled, EventSystem.current is set, and Submit uses it when it sends submit events
            // to the end screen's buttons.
            new GameObject("EventSystem").AddComponent<EventSystem>();
            gui = Gui();
            // LocalLobby loads the lobby scene and returns once one local player exists. That
            // lobby player holds controller 0 on the host connection.
            NetManager net = LocalLobby();
            ProgressionSettings settings = Account(p1, p2);
            // The stealth agent is seated on this machine at controller 1. In local co-op the
            // hacker is seated too, at 2; otherwise he is only registered as the hacker character,
            // without a seat.
            LocalMissionPlayer("Stealth", NetPlayer.PCRole.Stealth, 1);
            if (localCoop)
                LocalMissionPlayer("Hacker", NetPlayer.PCRole.Hacker, 2);
            else
                Character("Hacker", NetPlayer.PCRole.Hacker);
            ScoreManager score = new GameObject("Score").AddComponent<ScoreManager>();
            // Three hundred seconds left are what the end score adds to the stealth score: 400 +
            // 300 gives the 700 total the won test asserts.
            score.timerBase = 300;
            // ObjectiveManager gets the prefab built above, which shares the progression settings
            // made by Account.
            new GameObject("GameController").AddComponent<ObjectiveManager>().endScreen = EndScreenPrefab(settings);
            // One step lets the new components start before the remaining four states, up to
            // eGameStart, are pushed.
            FrameLoop.Step();
            GameStates(GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad,
                GameStateManager.EGameState.eGameInitialize, GameStateManager.EGameState.eGameStart);
            net.SetMatchHost("127.0.0.1", 8011, dradelin.Engine.Networking.NetMatch.Protocol.ws); // unlocks are sent to it
            // The HUD anchors and the 3D stage are attached after the game-start states and before
            // the mission ends.
            HudAnchors(gui.HUD.GetComponent<HUD>());
            gui.HUD.GetComponent<HUD>().menu3D = Stage3D();
            // The score is set after eGameStart, so it is 400 at the moment the mission ends.
            score.StealthScore = 400;

            // eGameEnd is pushed first, then the mission-ended event reports a win.
            GameEvents.TriggerChangeGameState(GameStateManager.EGameState.eGameEnd);
            GameEvents.TriggerMissionEnded(true);
            // Ten steps of 0.33 s make 3.3 s, the time given to ObjectiveManager's delay before
            // the end screen appears under the HUD, where it is looked up right after.
            for (int i = 0; i < 10; i++)
                FrameLoop.Step(0.33f);
            EndMenu end = gui.HUD.GetComponentInChildren<EndMenu>();
            // The listeners a scene prefab would carry are added to the instantiated copy. Closing
            // the rewards calls EndReward, Back calls BackToLobby, Retry calls
            // OnRetryButtonPressed, and the end button calls Disconnect.
            end.rewardMenu.onMenuEnd.AddListener(end.EndReward);
            end.BackButton.onClick.AddListener(end.BackToLobby);
            end.RetryButton.onClick.AddListener(end.OnRetryButtonPressed);
            end.AButton.onClick.AddListener(end.Disconnect);
            return end;
        }

        // The end screen's animation events, in order, and the XP bars filling.
        static void PlayEndScreen(EndMenu end)
        {
            // The three animation events fire in their order: scores, then time, then end. They
            // are followed by 1.5 s, 1 s and 6 s of steps, and the last span gives the XP bars,
            // filling at speed 20, time to finish.
            end.EventCharScore();
            for (int i = 0; i < 15; i++)
                FrameLoop.Step(0.1f);
            end.EventTime();
            for (int i = 0; i < 10; i++)
                FrameLoop.Step(0.1f);
            end.EventEnd();
            for (int i = 0; i < 60; i++)
                FrameLoop.Step(0.1f);
        }

        // The mission is won: the 3D stage shows the end set; the end screen counts the scores, the
        // XP bars fill and the local character levels up (with the stage's level-up effect and win
        // pose), which unlocks a skill shown on the reward menu. Once the reward menu
        // is closed the host's buttons open, and Back takes everybody to the lobby.
        [Fact]
        public void End_screen_counts_levels_up_shows_the_reward_then_the_host_goes_back_to_the_lobby()
        {
            // Nova starts at 95 XP, five short of the first threshold of 100.
            PlayerAccount.Character nova = new PlayerAccount.Character { name = "Nova", slotId = 0, xp = 95 };
            GUIManager gui;
            // Rex has no XP set, and this run is not local co-op, so the hacker is only a
            // registered character.
            EndMenu end = WonMission(nova, new PlayerAccount.Character { name = "Rex", slotId = 1 }, false, out gui);
            Assert.True(end.gameWon);
            // Back stays locked while the end screen is still playing.
            Assert.False(end.BackButton.interactable);
            MainMenu3D stage = gui.HUD.GetComponent<HUD>().menu3D;
            Assert.True(stage.endMenuState.enabledGO[0].activeSelf);
            // The winner's model has been parented under the stage's current-player spot.
            Assert.Same(stage.endMenuState.currentPlayerParent.transform, stage.currentPlayerGO.transform.parent);

            PlayEndScreen(end);

            // The total is checked as text on the first total label once all three events and the
            // bar fill have run.
            Assert.Equal("700", end.totalScoreText[0].text); // 400 + 300 s left
            Assert.Equal("Level 1", end.localLevelText[0].text);
            Assert.True(stage.P1LvlUp.activeSelf);
            Assert.False(end.otherPlayerAnim.GetBool("Level Up")); // only the local player levelled
            Assert.True(stage.currentPlayerGO.GetComponent<Animator>().GetBool("Dance"));
            // The test reads the Character object it created itself, so the account is expected to
            // update that same instance in place: 95 + 7 = 102 XP and one win as stealth.
            Assert.Equal(102, nova.xp);
            Assert.Equal(1, nova.missionsWonAsStealth);
            Assert.True(end.rewardMenu.gameObject.activeSelf);
            // Player 1's single icon shows because the level-0 pool's skill belongs to the stealth
            // actor type.
            RewardMenuButton icon = end.rewardMenu.m_skillIconsP1[0];
            Assert.True(icon.gameObject.activeSelf);
            Assert.Equal(Color.blue, icon.background.color); // a stealth skill
            // OnMenuEndEvent fires onMenuEnd, which WonMission wired to EndReward. Two steps later
            // Back must be interactable.
            end.rewardMenu.OnMenuEndEvent();
            FrameLoop.Step();
            FrameLoop.Step();
            Assert.True(end.BackButton.interactable);

            // Back is pressed through a submit event. Twenty steps of 0.25 s give it 5 s to bring
            // the state back to eLobbyStart.
            Submit(end.BackButton);
            for (int i = 0; i < 20; i++)
                FrameLoop.Step(0.25f);
            Assert.Equal(GameStateManager.EGameState.eLobbyStart, GameStateManager.instance.state);
        }

        // With nothing unlocked the buttons open as soon as the bars are full; Retry reloads the
        // mission for both players.
        [Fact]
        public void End_screen_retry_reloads_the_mission()
        {
            // Both characters start at zero XP, so neither can cross 100. The reward menu stays
            // closed after the bars fill.
            GUIManager gui;
            EndMenu end = WonMission(new PlayerAccount.Character { name = "Nova", slotId = 0 },
                new PlayerAccount.Character { name = "Rex", slotId = 1 }, false, out gui);
            PlayEndScreen(end);
            Assert.False(end.rewardMenu.gameObject.activeSelf);

            // Retry through a submit event, then 5 s of steps. The game goes to eLobbyEnd with
            // PlayerData.isRestarting set, rather than back to the start of the lobby.
            Submit(end.RetryButton);
            for (int i = 0; i < 20; i++)
                FrameLoop.Step(0.25f);

            Assert.Equal(GameStateManager.EGameState.eLobbyEnd, GameStateManager.instance.state);
            Assert.True(PlayerData.isRestarting);
        }

        // The end button disconnects: the game is unloaded and the main menu comes back.
        [Fact]
        public void End_screen_disconnect_returns_to_the_main_menu()
        {
            GUIManager gui;
            EndMenu end = WonMission(new PlayerAccount.Character { name = "Nova", slotId = 0 },
                new PlayerAccount.Character { name = "Rex", slotId = 1 }, false, out gui);
            bool disconnected = false;
            // The handler sets the flag only for a disconnect without an error. It is removed in
            // finally so the static event keeps no handler from this test, even after a failed
            // assertion.
            GameEvents.GameDisconnectedEvent onDisconnect = error => disconnected = !error;
            GameEvents.GameDisconnected += onDisconnect;
            try
            {
                // The end button is pressed only after the whole end screen has played out.
                PlayEndScreen(end);
                Submit(end.AButton);
            }
            finally { GameEvents.GameDisconnected -= onDisconnect; }

            // After the disconnect the state is eGameUnload, the main menu is shown and the HUD is
            // hidden.
            Assert.True(disconnected);
            Assert.Equal(GameStateManager.EGameState.eGameUnload, GameStateManager.instance.state);
            Assert.True(gui.mainMenu.gameObject.activeSelf);
            Assert.False(gui.HUD.gameObject.activeSelf);
        }

        // Local co-op: only player 2 (the hacker) levels up; the reward menu opens and must show
        // player 2's skill.
        [Fact]
        public void Reward_menu_shows_player_twos_unlock_when_player_one_has_none()
        {
            GUIManager gui;
            // In local co-op the hacker is seated on this machine. Rex starts two XP short of the
            // 100 threshold and Nova at zero, so only player 2 is set up to level.
            EndMenu end = WonMission(new PlayerAccount.Character { name = "Nova", slotId = 0 },
                new PlayerAccount.Character { name = "Rex", slotId = 1, xp = 98 }, true, out gui);

            PlayEndScreen(end);

            // The reward menu, player 2's parent and player 2's single icon must all be active.
            Assert.True(end.rewardMenu.gameObject.activeSelf);
            Assert.True(end.rewardMenu.parentGOP2.activeSelf);
            Assert.True(end.rewardMenu.m_skillIconsP2[0].gameObject.activeSelf);
        }

        // The mission end is reached twice (the tutorial's end, then the mission-ended event); the match's
        // result then puts the team on the end screen's leaderboard once.
        [Fact]
        public void Mission_ended_twice_puts_the_match_result_on_the_leaderboard_once()
        {
            // Only a GameStateManager is created here, without SpawnManager or players, and the
            // states are pushed later, after the end screen is set up.
            new GameObject("Managers").AddComponent<GameStateManager>();
            GUIManager gui = Gui();
            new GameObject("Score").AddComponent<ScoreManager>().timerBase = 300;
            GameObject prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            // A minimal end screen under an inactive Prefabs root: an EndMenu with none of its
            // fields set and a LeaderBoard child, which is all this test reads.
            GameObject endScreen = Child(prefabs, "EndScreen");
            endScreen.AddComponent<RectTransform>();
            endScreen.AddComponent<EndMenu>();
            Add<LeaderBoard>(endScreen, "LeaderBoard");
            ObjectiveManager objective = new GameObject("GameController").AddComponent<ObjectiveManager>();
            objective.endScreen = endScreen;
            FrameLoop.Step();
            // The full chain to eGameStart is pushed only after one step, so ObjectiveManager has
            // started by then.
            GameStates(ToGameStart);
            // One result line with score 750 and two character names, handed over below as the
            // server's reply.
            var line = new dradelin.Engine.Networking.Match.StopNetMatchResponse.Line { score = 750, characters = new[] {
                new dradelin.Engine.Networking.Match.StopNetMatchResponse.Character { name = "Vex" },
                new dradelin.Engine.Networking.Match.StopNetMatchResponse.Character { name = "Rex" } } };
            try
            {
                // The mission end is reached twice in a row, first through HackerTutorialEnd and
                // then through the mission-ended event, with a single step after both.
                objective.HackerTutorialEnd();
                GameEvents.TriggerMissionEnded(true);
                FrameLoop.Step();
                dradelin.Engine.Networking.NetMatch.onStopNetMatch(new dradelin.Engine.Networking.Match.StopNetMatchResponse { lines = new[] { line } }); // the server's reply
            }
            finally
            {
                // onStopNetMatch is a static delegate. Clearing it in finally means no later test
                // invokes a handler left over from this one.
                dradelin.Engine.Networking.NetMatch.onStopNetMatch = null;
            }

            // The true argument makes the lookup include inactive objects. Assert.Single then
            // requires exactly one entry, with the score text 750.
            LeaderBoard board = gui.HUD.GetComponentInChildren<LeaderBoard>(true);
            LeaderBoard.ScoreEntry entry = Assert.Single(board.leaderBoardEntries.ScoreEntry);
            Assert.Equal("750", entry.Score);
        }

        // --- Character screens -------------------------------------------------------------------

        // A character model dressed from the saved data: two cloth styles, one race.
        static GameObject CharacterModel(GameObject holder)
        {
            GameObject model = Child(holder, "Model");
            UICharCreationFromData dress = model.AddComponent<UICharCreationFromData>();
            // Two cloth-style children and one race child, so a character record with style 0 or 1
            // and race 0 has an object to show.
            dress.clothStyle = new[] { Child(model, "Style0"), Child(model, "Style1") };
            dress.raceGO = new[] { Child(model, "Race0") };
            return model;
        }

        // The main menu with the local co-op character screen (offline, pad and keyboard inputs)
        // and the character creation screen.
        static CharacterSelectMenuLocalCoop LocalCoopScreen(out MainMenu menu)
        {
            // Input, PlayerData, an offline NetManager and the GUI all exist before the menu is
            // built.
            new GameObject("Input").AddComponent<dradelin.Game.Inputs.InputInterface>();
            new GameObject("PlayerData").AddComponent<PlayerData>();
            GameObject net = new GameObject("Net");
            net.AddComponent<NetConnector>();
            net.AddComponent<NetManager>().offline = true;
            Gui();
            GameObject prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            GameObject menuGo = new GameObject("MainMenu");
            // The main menu stays inactive while every screen and field is assigned. It is
            // activated before OpenLocalCharacterSelection.
            menuGo.SetActive(false);
            menu = menuGo.AddComponent<MainMenu>();
            menu.menuPressStart = Child(menuGo, "PressStart").transform;
            menu.menuSelection = Child(menuGo, "Selection").transform;
            GameObject screen = Child(menuGo, "LocalCoop");
            menu.menuSelectCharacterLocalCoop = screen.transform;
            CharacterSelectMenuLocalCoop coop = screen.AddComponent<CharacterSelectMenuLocalCoop>();
            coop.mainMenu = menu;
            coop.player1CharacterName = Add<Text>(screen, "P1Name");
            // Name labels start as {0} and level labels as P1 level {0} or P2 level {0}. The later
            // expected texts P1 level 3 and P2 level 5 show the level put in place of {0}.
            coop.player1CharacterName.text = "{0}";
            coop.player1CharacterLevel = Add<Text>(screen, "P1Level");
            coop.player1CharacterLevel.text = "P1 level {0}";
            coop.player1CharacterLevelObj = coop.player1CharacterLevel.gameObject;
            coop.player2CharacterName = Add<Text>(screen, "P2Name");
            coop.player2CharacterName.text = "{0}";
            coop.player2CharacterLevel = Add<Text>(screen, "P2Level");
            coop.player2CharacterLevel.text = "P2 level {0}";
            coop.player2CharacterLevelObj = coop.player2CharacterLevel.gameObject;
            coop.p1Anim = Add<Animator>(screen, "P1Stand");
            coop.p2Anim = Add<Animator>(screen, "P2Stand");
            coop.p1PlayLabel = Child(screen, "P1Play");
            coop.p2PlayLabel = Child(screen, "P2Play");
            coop.p1Arrows = Child(screen, "P1Arrows");
            coop.p2Arrows = Child(screen, "P2Arrows");
            coop.P1CreateKeyimage = Add<Image>(screen, "P1CreateKey");
            coop.P2CreateKeyimage = Add<Image>(screen, "P2CreateKey");
            coop.charSlot1 = Child(screen, "P1Podium");
            coop.charSlot2 = Child(screen, "P2Podium");
            // The male and female prefabs are the same dressed model, so a character's gender does
            // not change what is spawned here.
            coop.malePrefab = coop.femalePrefab = CharacterModel(prefabs);
            coop.nextButton = Add<Button>(screen, "Next");
            coop.createButton = Add<Button>(screen, "Create");
            // Create is wired to player 1's character creation.
            coop.createButton.onClick.AddListener(coop.P1CharCreationPressed);
            // The keyboard and the first pad get the full button-name sets that Press drives.
            // joystick2 has no names, so the second pad does nothing unless a test replaces it, as
            // the second-pad test does.
            coop.keyboard = new CharacterSelectMenuLocalCoop.SelectionInput { validate = "Use_Keyboard", back = "Cancel_Keyboard", horizontal = "Horizontal_Keyboard", delete = "Delete_Keyboard" };
            coop.joystick1 = new CharacterSelectMenuLocalCoop.SelectionInput { validate = "Use_P1", back = "Cancel_P1", horizontal = "Horizontal_P1", delete = "Delete_P1" };
            coop.joystick2 = new CharacterSelectMenuLocalCoop.SelectionInput();
            GameObject creation = Child(menuGo, "Creation");
            menu.menuCharacterCreation = creation.transform;
            // The creation screen is a sibling under the main menu, with its own MenuInputSetter
            // for its controls.
            coop.charCreationMenu = creation.AddComponent<UIMenuCharacterCreation>();
            coop.charCreationMenu.mainMenu = menu;
            coop.charCreationInputs = creation.AddComponent<MenuInputSetter>();
            menuGo.SetActive(true);
            // The local co-op selection is opened only after the menu object is active.
            menu.OpenLocalCharacterSelection();
            return coop;
        }

        // Two players join on the local co-op screen, one with the keyboard, one with a pad; the
        // first to get ready pushes the other off his character; both ready go on, with their
        // characters and devices recorded.
        [Fact]
        public void Local_coop_players_join_pick_different_characters_and_go_on_when_both_ready()
        {
            // Nova is at slot 0 with level 3; Rex is at slot 1 with level 5 and gender 1. Account
            // selects Nova as local and Rex as other.
            PlayerAccount.Character nova = new PlayerAccount.Character { name = "Nova", slotId = 0, level = 3 };
            PlayerAccount.Character rex = new PlayerAccount.Character { name = "Rex", slotId = 1, level = 5, gender = 1 };
            Account(nova, rex);
            MainMenu menu;
            CharacterSelectMenuLocalCoop coop = LocalCoopScreen(out menu);
            int next = 0;
            // Counts clicks on Next; the screen is expected to press it once, when both players
            // are ready.
            coop.nextButton.onClick.AddListener(() => next++);
            FrameLoop.Step();

            // The keyboard joins player 1, then the first pad joins player 2, who is offered Nova
            // first.
            Press("Use_Keyboard");
            Press("Use_P1");
            Assert.Equal("Nova", coop.player2CharacterName.text);
            // Player 1 readies on Nova, which moves player 2 onto Rex. The level labels then show
            // 3 and 5.
            Press("Use_Keyboard");
            Assert.Equal("Rex", coop.player2CharacterName.text);
            Assert.Equal("P1 level 3", coop.player1CharacterLevel.text);
            Assert.Equal("P2 level 5", coop.player2CharacterLevel.text);
            // Player 2 readies. With both players ready, Next is clicked once and PlayerData
            // records slots 0 and 1, Rex's key for player 2, Rex as the other character, and the
            // keyboard and the first pad as the two inputs.
            Press("Use_P1");

            Assert.Equal(1, next);
            Assert.Equal(0, PlayerData.instance.player1SlotId);
            Assert.Equal(1, PlayerData.instance.player2SlotId);
            Assert.Equal(1, PlayerData.instance.characterKeyP2);
            Assert.Same(rex, PlayerAccount.GetSelectedCharacterOther());
            Assert.Equal(PlayerData.InputType.Keyboard, PlayerData.instance.player1Input);
            Assert.Equal(PlayerData.InputType.Joystick1, PlayerData.instance.player2Input);
        }

        // Player 2 is ready and player 1 leaves: player 2's back button still takes his ready back.
        [Fact]
        public void Local_coop_ready_player_two_can_unready_after_player_one_left()
        {
            // Two characters, so both players have someone to stand on from the start.
            Account(new PlayerAccount.Character { name = "Nova", slotId = 0 }, new PlayerAccount.Character { name = "Rex", slotId = 1 });
            MainMenu menu;
            CharacterSelectMenuLocalCoop coop = LocalCoopScreen(out menu);
            FrameLoop.Step();
            // The keyboard joins player 1; the first pad joins player 2 and then readies him.
            Press("Use_Keyboard");
            Press("Use_P1");
            Press("Use_P1");
            Assert.True(coop.p2Anim.GetBool("Ready"));

            // Player 1 leaves through the keyboard's cancel. Player 2's cancel must still clear
            // his Ready bool afterwards.
            Press("Cancel_Keyboard");
            Press("Cancel_P1");

            Assert.False(coop.p2Anim.GetBool("Ready"));
        }

        // Player 2 joins on the second pad while player 1 is on the keyboard, and opens character
        // creation on his empty slot: the menu's controls go to his pad, so his A presses the
        // creation screen's buttons, which are player 1's menu as its setters are by default.
        [Fact]
        public void Local_coop_player_two_on_the_second_pad_drives_character_creation()
        {
            // An empty roster, so every slot is empty and player 2 can open creation on his.
            Account();
            MainMenu menu;
            CharacterSelectMenuLocalCoop coop = LocalCoopScreen(out menu);
            // The second pad gets its button names here, unlike the helper's default of none.
            coop.joystick2 = new CharacterSelectMenuLocalCoop.SelectionInput { validate = "Use_P2", back = "Cancel_P2", horizontal = "Horizontal_P2", delete = "Delete_P2" };
            MenuInputHandler handler = MenuInput("MenuInput");
            GameObject inputs = handler.gameObject;
            // The menu input handler is handed to the co-op screen, which is expected to route the
            // creation screen's controls to player 2's pad.
            coop.menuInputHandler = handler;
            FrameLoop.Step();
            // Player 1 joins on the keyboard and player 2 on the second pad.
            Press("Use_Keyboard");
            Press("Use_P2");

            // Creation is opened for player 2 directly; one step later the creation screen is
            // active.
            coop.P2CharCreationPressed();
            FrameLoop.Step();
            Assert.True(coop.charCreationMenu.gameObject.activeSelf);
            int clicks = 0;
            Button validate = Add<Button>(coop.charCreationMenu.gameObject, "Validate");
            validate.onClick.AddListener(() => clicks++);
            // The validate button is bound through a MenuInputSetter left on the default player-1
            // side. The test expects player 2's pad to reach it anyway, because the menu's
            // controls were handed to that pad.
            ButtonSet(inputs, "NameStep", validate);
            FrameLoop.Step();
            // Only the second pad's A is pressed; a single click shows it reached the creation
            // screen's button.
            Press("Use_P2");

            Assert.Equal(1, clicks);
        }

        // From an empty slot of the local co-op screen, player 1 creates a character: he names it,
        // picks a cloth colour (the preview model takes it) and saves; back on the local co-op
        // screen his new character stands on that slot with its name.
        [Fact]
        public void Local_coop_player_creates_a_named_character_on_an_empty_slot()
        {
            Account(new PlayerAccount.Character { name = "Nova", slotId = 0 }, new PlayerAccount.Character { name = "Rex", slotId = 1 });
            MainMenu menu;
            CharacterSelectMenuLocalCoop coop = LocalCoopScreen(out menu);
            UIMenuCharacterCreation creation = coop.charCreationMenu;
            // The creation screen gets a name field and two steps: a plain name selector and a
            // cloth colour selector.
            creation.characterName = Add<InputField>(creation.gameObject, "Name");
            UICharSelector nameStep = Add<UICharSelector>(creation.gameObject, "NameStep");
            UICharColorSelector colour = Add<UICharColorSelector>(creation.gameObject, "ClothColour");
            colour.menuCharacterCreation = creation;
            colour.attributeType = UIMenuCharacterCreation.CharacterAttribute.clothColor;
            // Two schemes: index 0 is white on white, index 1 is red and black. One right press
            // moves from the first to the second, so the saved clothColor is 1.
            colour.maleColorScheme = new[]
            {
                new UICharColorSelector.ColorScheme { color1 = Color.white, color2 = Color.white },
                new UICharColorSelector.ColorScheme { color1 = Color.red, color2 = Color.black }
            };
            SkinnedMeshRenderer preview = Add<SkinnedMeshRenderer>(creation.gameObject, "Preview");
            Material cloth = (Material)Activator.CreateInstance(typeof(Material), true); // the cloth shader's material
            // Both cloth colours start white, so the red read later can only come from the
            // selector.
            cloth.SetColor("_ColorCloth1", Color.white);
            cloth.SetColor("_ColorCloth2", Color.white);
            preview.sharedMaterials = new[] { cloth };
            // The preview renderer carries the material modifier that the colour selector drives.
            colour.maleMaterials = new List<CharSelectionMaterialModifier> { preview.gameObject.AddComponent<CharSelectionMaterialModifier>() };
            creation.creationSelectors = new List<UICharSelector> { nameStep, colour };
            creation.characterSkins = new List<UICharCreationFromData>();
            Button right = Add<Button>(creation.gameObject, "Right");
            // Right and Validate are wired to the colour selector and the creation screen, as
            // their scene buttons would be.
            right.onClick.AddListener(colour.OnRightPressed);
            Button validate = Add<Button>(creation.gameObject, "Validate");
            validate.onClick.AddListener(creation.OnValidate);
            FrameLoop.Step();
            // Player 1 joins on the keyboard, then two left-arrow moves take him to an empty slot,
            // whose name label is empty.
            Press("Use_Keyboard");
            coop.LeftArrow(true);
            coop.LeftArrow(true);
            FrameLoop.Step();
            Assert.Equal(string.Empty, coop.player1CharacterName.text);

            // Create opens the creation screen and hides the co-op screen.
            coop.createButton.onClick.Invoke();
            FrameLoop.Step();
            Assert.True(creation.gameObject.activeSelf);
            Assert.False(coop.gameObject.activeSelf);
            // Validate is pressed once before the name Kit is typed and once after, moving on
            // through the name step.
            validate.onClick.Invoke();
            creation.characterName.text = "Kit";
            validate.onClick.Invoke();
            // The right press picks the red scheme. The preview's material is read through
            // Renderer.material, which gives the renderer's own instance.
            right.onClick.Invoke();
            Assert.Equal(Color.red, preview.material.GetColor("_ColorCloth1"));
            // The last validate saves. One step later the co-op screen is back.
            validate.onClick.Invoke();
            FrameLoop.Step();

            Assert.True(coop.gameObject.activeSelf);
            // The new character is fetched by id 2, the first id after the roster's slots 0 and 1.
            // It carries clothColor 1 and the name Kit, which also shows on player 1's label.
            PlayerAccount.Character kit = PlayerAccount.GetCharactersByID(2);
            Assert.Equal(1, kit.clothColor);
            Assert.Equal("Kit", kit.name);
            Assert.Equal("Kit", coop.player1CharacterName.text);
        }

        // --- Online menus ------------------------------------------------------------------------

        static dradelin.Engine.Networking.NetMatch MatchClient(GameObject holder)
        {
            NetManager.Config config = new NetManager.Config();
            // The match host and port come from Config.json in the streaming-assets folder, read
            // into a fresh NetManager.Config by JsonUtility.FromJsonOverwrite.
            JsonUtility.FromJsonOverwrite(System.IO.File.ReadAllText(System.IO.Path.Combine(Application.streamingAssetsPath, "Config.json")), config);
            // The static flag is raised only around AddComponent, during which Unity runs Awake
            // for a component on an active object. It is lowered right after so it does not carry
            // into later instances. The client is enabled only once baseUri is set.
            dradelin.Engine.Networking.NetMatch.kDisabledInAwake = true;
            dradelin.Engine.Networking.NetMatch match = holder.AddComponent<dradelin.Engine.Networking.NetMatch>();
            dradelin.Engine.Networking.NetMatch.kDisabledInAwake = false;
            match.baseUri = new Uri("ws://" + config.matchHost + ":" + config.matchPort);
            match.enabled = true;
            return match;
        }

        static dradelin.Engine.Networking.Match.LoginNetResponse SignIn(dradelin.Engine.Networking.NetMatch match, string id)
        {
            // Two round trips: a salt request carrying the id, then a login request carrying only
            // the password. Each one waits up to ten seconds for its reply and asserts success
            // before the next is sent.
            dradelin.Engine.Networking.Match.SaltNetResponse salt = null;
            match.GetSaltKey(new dradelin.Engine.Networking.Match.SaltRequest { id = id }, r => salt = r);
            Assert.True(Wait(() => salt).success);
            dradelin.Engine.Networking.Match.LoginNetResponse login = null;
            match.Login(new dradelin.Engine.Networking.Match.LoginRequest { password = "secret" }, r => login = r);
            Assert.True(Wait(() => login).success);
            return login;
        }

        // This machine signed in to the match server (the stand-in at Config.json's address) with a
        // new account, as the login screen leaves it: the match client is NetManager's and
        // PlayerAccount has the login.
        static NetManager SignedIn(string id)
        {
            new GameObject("PlayerData").AddComponent<PlayerData>();
            Account();
            GameObject go = new GameObject("Net");
            go.AddComponent<NetConnector>();
            NetManager net = go.AddComponent<NetManager>();
            // The match client lives on the NetManager's own object and is set as its
            // netMatchMaker before the first step.
            net.netMatchMaker = MatchClient(go);
            FrameLoop.Step();
            // The login reply goes to PlayerAccount.OnLogin, where the login screen would pass it.
            PlayerAccount.OnLogin(SignIn(net.netMatchMaker, id));
            return net;
        }

        // The online character selection screen beside the creation screen, as the main menu holds
        // them, with the scene's button wiring.
        static UIMenuCharacterSelection OnlineCharacterScreens(out MainMenu menu)
        {
            GameObject menuGo = new GameObject("MainMenu");
            menuGo.SetActive(false);
            menu = menuGo.AddComponent<MainMenu>();
            // The main menu holds a game-choice screen and an awaiting-connection screen. The
            // selection's validate leads to the latter.
            menu.menuSelection = Child(menuGo, "ChooseGame").transform;
            menu.menuAwaitingCon = Child(menuGo, "AwaitingConnection").transform;
            UIMenuCharacterSelection selection = OnlineCharacterScreens(menu, menu.menuAwaitingCon);
            menuGo.SetActive(true);
            // The selection screen is enabled only after the menu object is active.
            menu.EnableScreen(menu.menuSelectCharacter);
            return selection;
        }

        // The character selection and creation screens of the main menu (not yet active), whose
        // validate button goes on to the given screen.
        internal static UIMenuCharacterSelection OnlineCharacterScreens(MainMenu menu, Transform next)
        {
            GameObject prefabs = new GameObject("Prefabs");
            // Character models come from an inactive Prefabs root.
            prefabs.SetActive(false);
            GameObject menuGo = menu.gameObject;
            GameObject screen = Child(menuGo, "Selection");
            menu.menuSelectCharacter = screen.transform;
            UIMenuCharacterSelection selection = screen.AddComponent<UIMenuCharacterSelection>();
            selection.mainMenu = menu;
            // A loading animation and text. The tests wait on button visibility and slot children,
            // not on these.
            selection.loadingV2 = Child(screen, "Loading");
            selection.loadingV2.AddComponent<Animator>();
            selection.loadingText = Add<Text>(screen, "LoadingText");
            selection.arrows = Child(screen, "Arrows");
            selection.playerName = Add<Text>(screen, "Name");
            // Three character slots. The tests expect one model under charSlot1 after creating a
            // character, and one under charSlot2 when two exist.
            selection.charSlot1 = Child(screen, "Slot1");
            selection.charSlot2 = Child(screen, "Slot2");
            selection.charSlot3 = Child(screen, "Slot3");
            selection.malePrefab = selection.femalePrefab = CharacterModel(prefabs);
            selection.createButton = Add<Button>(screen, "Create");
            selection.deleteButton = Add<Button>(screen, "Delete");
            selection.validateButton = Add<Button>(screen, "Validate");
            selection.backButton = Add<Button>(screen, "Back");
            GameObject creationGo = Child(menuGo, "Creation");
            menu.menuCharacterCreation = creationGo.transform;
            UIMenuCharacterCreation creation = creationGo.AddComponent<UIMenuCharacterCreation>();
            creation.mainMenu = menu;
            creation.characterName = Add<InputField>(creationGo, "Name");
            // Two creation steps, name then style, both driven by the single Validate button.
            creation.creationSelectors = new List<UICharSelector> { Add<UICharSelector>(creationGo, "NameStep"), Add<UICharSelector>(creationGo, "StyleStep") };
            creation.characterSkins = new List<UICharCreationFromData>();
            Add<Button>(creationGo, "Validate").onClick.AddListener(creation.OnValidate);
            // Create first sets the creation screen's slot id from the online selection, then
            // opens that screen. UnityEvent runs listeners in the order they were added, so the
            // slot id is in place before the screen enables.
            selection.createButton.onClick.AddListener(creation.SetSlotIDFromOnline);
            selection.createButton.onClick.AddListener(() => menu.EnableScreen(menu.menuCharacterCreation));
            selection.deleteButton.onClick.AddListener(selection.DeleteSelectedCharacter);
            // Validate first confirms the selection, then moves on to the screen passed in as
            // next.
            selection.validateButton.onClick.AddListener(selection.OnMenuValidation);
            selection.validateButton.onClick.AddListener(() => selection.OnValidateButton(next));
            return selection;
        }

        // Online, on an empty slot: Create opens the creation screen; the named character is saved on
        // the server, the tutorial is declined, and the selection screen lists it; choosing it goes
        // on to the match search.
        [Fact]
        public void Online_character_is_created_declines_the_tutorial_and_is_chosen()
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            GUIManager gui = Gui();
            // A fresh id for each run, from a GUID in N format (32 hex digits, no hyphens), so the
            // server starts this test with no characters.
            SignedIn("player-" + Guid.NewGuid().ToString("N"));
            MainMenu menu;
            UIMenuCharacterSelection selection = OnlineCharacterScreens(out menu);
            WaitFor(() => !selection.validateButton.gameObject.activeSelf); // the empty list came
            Assert.True(selection.createButton.gameObject.activeSelf);

            // Create is submitted, then save is submitted once before any name is typed and twice
            // after Vex is typed.
            Submit(selection.createButton);
            FrameLoop.Step();
            Button save = menu.menuCharacterCreation.Find("Validate").GetComponent<Button>();
            Submit(save);
            menu.menuCharacterCreation.GetComponent<UIMenuCharacterCreation>().characterName.text = "Vex";
            Submit(save);
            Submit(save);
            // Saving ends in the GUI's yes/no dialog. Its cancel button declines the tutorial, and
            // the selection screen is shown again.
            WaitFor(() => gui.errorWindow.window.activeSelf);
            Submit(gui.errorWindow.cancelButton);
            Assert.True(selection.gameObject.activeSelf);
            // Validate reappears once the server's list holds the new character, whose name and
            // model then show.
            WaitFor(() => selection.validateButton.gameObject.activeSelf);

            Assert.Equal("Vex", selection.playerName.text);
            Assert.Equal(1, selection.charSlot1.transform.childCount);
            // Submitting validate makes Vex the local character at slot 0 and opens the
            // awaiting-connection screen.
            Submit(selection.validateButton);
            Assert.Equal("Vex", PlayerAccount.GetSelectedCharacterLocal().name);
            Assert.Equal(0, PlayerData.instance.player1SlotId);
            Assert.True(menu.menuAwaitingCon.gameObject.activeSelf);
        }

        // Online, with two characters saved: the next-slot arrow shows the second one's record; Delete
        // asks, and Yes deletes it on the server, leaving an empty slot to create on.
        [Fact]
        public void Online_selection_browses_the_slots_and_deletes_the_selected_character()
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            GUIManager gui = Gui();
            NetManager net = SignedIn("player-" + Guid.NewGuid().ToString("N"));
            // Two characters are added through the match client before any screen exists: Vex at
            // slot 0, and Kat at slot 1 with gender 1. Each AddChar waits for success.
            foreach (var request in new[] { new dradelin.Engine.Networking.Match.AddCharRequest { slotId = 0, name = "Vex" },
                new dradelin.Engine.Networking.Match.AddCharRequest { slotId = 1, name = "Kat", gender = 1 } })
            {
                dradelin.Engine.Networking.Match.AddCharResponse added = null;
                net.netMatchMaker.AddChar(request, r => added = r);
                Assert.True(Wait(() => added).success);
            }
            MainMenu menu;
            UIMenuCharacterSelection selection = OnlineCharacterScreens(out menu);
            WaitFor(() => selection.charSlot2.transform.childCount == 1); // the server's list came
            Assert.Equal("Vex", selection.playerName.text);

            // SelectNextSlot moves from the first slot to the second, after which PlayerPrefs
            // holds 2 under SelectedSlot.
            selection.SelectNextSlot();
            Assert.Equal("Kat", selection.playerName.text);
            Assert.Equal(2, PlayerPrefs.GetInt("SelectedSlot"));
            // Delete opens the confirmation and locks validate on the selection screen. The
            // dialog's validate button then carries out the deletion.
            Submit(selection.deleteButton);
            Assert.False(selection.validateButton.interactable);
            Submit(gui.errorWindow.validateButton);

            // The slot is now empty: no name, Create shown, Delete hidden.
            Assert.Equal(string.Empty, selection.playerName.text);
            Assert.True(selection.createButton.gameObject.activeSelf);
            Assert.False(selection.deleteButton.gameObject.activeSelf);
            dradelin.Engine.Networking.Match.CharListResponse list = null;
            // The list is requested again on every poll, with a step and a 20 ms pause, until the
            // server reports a single character. A reply sent before the deletion went through
            // could still hold two.
            WaitFor(() => { net.netMatchMaker.GetCharList(r => list = r); FrameLoop.Step(); Thread.Sleep(20); return list != null && list.characters.Count == 1; });
            Assert.Equal("Vex", list.characters[0].name);
        }

        // The friend list panel of the main menu, with its sections and row prefab.
        static MenuFriendList FriendList()
        {
            GameObject prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            GameObject panel = new GameObject("Friends");
            // The panel stays inactive until all sections, labels and the row prefab are set, and
            // is activated at the end.
            panel.SetActive(false);
            MenuFriendList friends = panel.AddComponent<MenuFriendList>();
            friends.friendListAnim = panel.AddComponent<Animator>();
            friends.gameListGO = Child(panel, "List");
            friends.hacktagSection = Child(friends.gameListGO, "Game");
            friends.onlineSection = Child(friends.gameListGO, "Online");
            friends.offlineSection = Child(friends.gameListGO, "Offline");
            friends.invitationSection = Child(friends.gameListGO, "Invitations");
            friends.pendingSection = Child(friends.gameListGO, "Pending");
            friends.onlineFriendsLabel = Child(friends.gameListGO, "OnlineLabel");
            friends.online = Add<Text>(panel, "OnlineCount");
            friends.invitations = Add<Text>(panel, "InvitationCount");
            friends.buttonInvite = Child(panel, "Add");
            friends.emailOrUsername = Add<InputField>(panel, "Email");
            friends.waitingAnimator = Add<Animator>(panel, "Waiting");
            // The row prefab lives under the inactive Prefabs root, with a name Text and an
            // Animator. Rows made from it land in the sections below.
            friends.gameListElement = Child(prefabs, "Row");
            UIFriendsList row = friends.gameListElement.AddComponent<UIFriendsList>();
            row.nameField = Add<Text>(friends.gameListElement, "Name");
            row.animator = friends.gameListElement.AddComponent<Animator>();
            panel.SetActive(true);
            return friends;
        }

        // A adds B by name from the friend list; B accepts on his side; A's list then shows B among
        // the online friends.
        [Fact]
        public void Friend_added_by_name_shows_in_the_online_friends_once_accepted()
        {
            // Two fresh ids, one for each machine: A signs in through NetManager, B through a
            // second match client on its own object.
            string a = "player-" + Guid.NewGuid().ToString("N"), b = "player-" + Guid.NewGuid().ToString("N");
            SignedIn(a);
            dradelin.Engine.Networking.NetMatch other = MatchClient(new GameObject("OtherMachine"));
            SignIn(other, b);
            // Waits for A's friend data to arrive after sign-in before the panel is built.
            WaitFor(() => PlayerAccount.instance.friends != null);
            MenuFriendList friends = FriendList();
            FrameLoop.Step();
            // With no friends yet, the online label is hidden.
            Assert.False(friends.onlineFriendsLabel.activeSelf);
            Button add = Add<Button>(friends.gameObject, "AddButton");
            add.onClick.AddListener(friends.AddFriend);

            // The panel is opened, B's id is typed into the email-or-username field, and the add
            // button is clicked.
            friends.SwitchOpen();
            friends.emailOrUsername.text = b;
            add.onClick.Invoke();
            // The ValidEmail bool comes first, then a row in the pending section while B has not
            // yet accepted.
            WaitFor(() => friends.friendListAnim.GetBool("ValidEmail"));
            WaitFor(() => friends.pendingSection.GetComponentInChildren<UIFriendsList>() != null); // sent, waiting for B
            dradelin.Engine.Networking.Match.BasicNetResponse accepted = null;
            // B accepts A's invitation from the other client.
            other.AcceptInvitation(a, r => accepted = r);
            Assert.True(Wait(() => accepted).success);
            WaitFor(() => friends.onlineSection.GetComponentInChildren<UIFriendsList>() != null);

            UIFriendsList bob = friends.onlineSection.GetComponentInChildren<UIFriendsList>();
            Assert.Equal(b, bob.nameField.text);
            // One of one friends online shows as 1/1, and the online label is now visible.
            Assert.Equal("1/1", friends.online.text);
            Assert.True(friends.onlineFriendsLabel.activeSelf);
            // The second match client is turned off at the end of the test.
            other.enabled = false;
        }

        static GameObject LeaderboardLine(GameObject parent, string name)
        {
            GameObject line = Child(parent, name);
            // Each line has rank, score, two player names, difficulty and corporation images, and
            // a seed label. The tests read the score, the names and the seed.
            LeaderBoardEntryUI entry = line.AddComponent<LeaderBoardEntryUI>();
            entry.labelRank = Add<Text>(line, "Rank");
            entry.labelScore = Add<Text>(line, "Score");
            entry.labelLocalPlayerName = Add<Text>(line, "Player1");
            entry.labelOtherPlayerName = Add<Text>(line, "Player2");
            entry.missionDifficulty = Add<Image>(line, "Difficulty");
            entry.missionCorpo = Add<Image>(line, "Corpo");
            entry.labelSeed = Add<Text>(line, "Seed");
            return line;
        }

        static GameObject LeaderboardTab(GameObject parent, string name)
        {
            GameObject tab = Child(parent, name);
            // Each tab carries an Animator and a Button.
            tab.AddComponent<Animator>();
            tab.AddComponent<Button>();
            return tab;
        }

        // The leaderboard screen (held inactive) with its map and personal tabs, as the main menu holds it.
        static LeaderBoard LeaderboardScreen(GameObject screen)
        {
            GameObject prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(prefabs); // assets outlive the scene loads
            LeaderBoard board = screen.AddComponent<LeaderBoard>();
            // Both the map board and the personal board are switched on; the leaderboard test
            // moves from the map tab to the personal one.
            board.mapScores = board.personalScores = true;
            board.worldPage = LeaderboardTab(screen, "WorldTab");
            board.mapPage = LeaderboardTab(screen, "MapTab");
            board.bestByMapPage = LeaderboardTab(screen, "BestTab");
            board.personalPage = LeaderboardTab(screen, "PersonalTab");
            // Each board has a header object and a bottom line built like an entry; the bottom
            // line is where the team's own result shows.
            board.worldFirstLine = Child(screen, "WorldHeader");
            board.worldBottomLine = LeaderboardLine(screen, "WorldSelf");
            board.mapFirstLine = Child(screen, "MapHeader");
            board.mapBottomLine = LeaderboardLine(screen, "MapSelf");
            board.bestByMapFirstLine = Child(screen, "BestHeader");
            board.bestByMapBottomLine = LeaderboardLine(screen, "BestSelf");
            board.personalFirstLine = Child(screen, "PersonalHeader");
            board.personalBottomLine = LeaderboardLine(screen, "PersonalSelf");
            board.l1 = Child(screen, "L1");
            board.r1 = Child(screen, "R1");
            // The tests watch refresher: its going inactive marks the end of a load.
            board.refresher = Child(screen, "Refreshing");
            board.contentGO = Child(screen, "Content");
            // The entry prefabs live under the Prefabs root that is kept across scene loads.
            board.WorldEntryLinePrefab = LeaderboardLine(prefabs, "WorldLine");
            board.MapEntryLinePrefab = LeaderboardLine(prefabs, "MapLine");
            board.personalEntryLinePrefab = LeaderboardLine(prefabs, "PersonalLine");
            return board;
        }

        // A team's finished mission is on the leaderboard: the map tab (the current mission's seed)
        // lists it with its score and two names; the next tab is the player's own results.
        [Fact]
        public void Leaderboard_lists_a_finished_mission_on_its_map_and_in_the_players_own_results()
        {
            NetManager net = SignedIn("player-" + Guid.NewGuid().ToString("N"));
            // Random.Next(1, int.MaxValue) gives a seed from 1 to int.MaxValue − 1, so this run's
            // map board is unlikely to hold rows from earlier runs.
            int seed = new System.Random().Next(1, int.MaxValue);
            // StartMatch is sent with no callback. StopMatch follows with a win, score 1234 and
            // 300 s, and only its reply is awaited.
            net.netMatchMaker.StartMatch(new dradelin.Engine.Networking.Match.StartNetMatchRequest { seed = seed, hostCharName = "Vex", guestCharName = "Kat", difficulty = 2, corpo = "LEXYK" }, null);
            dradelin.Engine.Networking.Match.StopNetMatchResponse stopped = null;
            net.netMatchMaker.StopMatch(new dradelin.Engine.Networking.Match.StopNetMatchRequest { win = true, score = 1234, time = 300 }, r => stopped = r);
            Wait(() => stopped);
            // The current procedural seed picks which map the map tab lists.
            PlayerData.instance.currentProceduralSeed = seed;
            GameObject screen = new GameObject("Leaderboard");
            screen.SetActive(false);
            LeaderBoard board = LeaderboardScreen(screen);
            Button next = Add<Button>(screen, "NextTab");
            next.onClick.AddListener(board.NextBoard);

            // Activating the screen starts a load; the test waits until refresher is hidden, then
            // expects exactly one row.
            screen.SetActive(true);
            WaitFor(() => !board.refresher.activeSelf);
            LeaderBoardEntryUI row = Assert.Single(board.contentGO.GetComponentsInChildren<LeaderBoardEntryUI>());
            Assert.Equal("1234", row.labelScore.text);
            Assert.Equal("Vex", row.labelLocalPlayerName.text);
            Assert.Equal("Kat", row.labelOtherPlayerName.text);
            Assert.True(board.mapBottomLine.activeSelf); // the team's own line

            // Next moves to the personal tab. Its header shows after one step, and the board loads
            // again.
            next.onClick.Invoke();
            FrameLoop.Step();
            Assert.True(board.personalFirstLine.activeSelf);
            WaitFor(() => !board.refresher.activeSelf);
            row = Assert.Single(board.contentGO.GetComponentsInChildren<LeaderBoardEntryUI>());
            Assert.Equal("1234", row.labelScore.text);
            // The seed label is # followed by the seed as eight upper-case hex digits, so a seed
            // of 255 would read #000000FF.
            Assert.Equal("#" + seed.ToString("X8"), row.labelSeed.text);
        }

        // --- Sign-in -----------------------------------------------------------------------------

        // The boot scene as the start builds it, past the splash to the main menu, whose screens sit
        // under the GUI root as the scene holds them (inactive until shown): the login screen, the game
        // choice screen and the leaderboard, with their buttons' wiring, and the dialog.
        static MainMenu BootMenu(out UIMenuLogin login, out UIMenuChooseGame choose, out LeaderBoard board)
        {
            // The boot scene is registered with Program.BuildBoot and loaded. One step builds it,
            // and GUIManager.instance is used right after.
            FrameLoop.AddScene("boot", Program.BuildBoot);
            FrameLoop.AddScene("_lobby", () => { });
            SceneManager.LoadScene("boot");
            FrameLoop.Step();
            new GameObject("EventSystem").AddComponent<EventSystem>();
            // The boot scene's GUI gets the yes/no dialog that shows sign-in errors.
            GUIManager.instance.errorWindow = Dialog(GUIManager.instance.gameObject);
            GameObject menuGo = GUIManager.instance.mainMenu.gameObject;
            // MainMenu is added to the GUI's own mainMenu object. The login, game-choice and
            // leaderboard screens are then built as its inactive children.
            MainMenu menu = menuGo.AddComponent<MainMenu>();
            menu.menuPressStart = Child(menuGo, "PressStart").transform;
            GameObject loginGo = Child(menuGo, "Login");
            loginGo.SetActive(false);
            menu.menuLogin = loginGo.transform;
            login = loginGo.AddComponent<UIMenuLogin>();
            login.mainMenu = menu;
            login.email = Add<InputField>(loginGo, "Email");
            login.password = Add<InputField>(loginGo, "Password");
            Add<Button>(loginGo, "SignIn").onClick.AddListener(login.OnLoginButton);
            Add<Button>(loginGo, "Offline").onClick.AddListener(login.OnOfflineButton);
            GameObject chooseGo = Child(menuGo, "ChooseGame");
            chooseGo.SetActive(false);
            menu.menuSelection = chooseGo.transform;
            // The game-choice screen's two buttons are held by MenuButtonListNavigation: the first
            // is Play Online, the second opens the leaderboard.
            MenuButtonListNavigation buttons = chooseGo.AddComponent<MenuButtonListNavigation>();
            buttons.buttonList = new List<Button> { Add<Button>(chooseGo, "PlayOnline"), Add<Button>(chooseGo, "Leaderboard") };
            choose = chooseGo.AddComponent<UIMenuChooseGame>();
            choose.mainMenu = menu;
            choose.playOnlineButton = buttons.buttonList[0];
            Add<Button>(chooseGo, "Back").onClick.AddListener(choose.OnBackButton);
            GameObject boardGo = Child(menuGo, "Leaderboard");
            boardGo.SetActive(false);
            menu.menuLeaderboard = boardGo.transform;
            board = LeaderboardScreen(boardGo);
            buttons.buttonList[1].onClick.AddListener(() => menu.EnableScreen(menu.menuLeaderboard));
            // Waits up to ten seconds for the boot flow to pass the splash and activate the main
            // menu.
            WaitFor(() => menuGo.activeSelf);
            menu.EnableScreen(menu.menuLogin); // past the press-start screen
            return menu;
        }

        // A new id signs in and reaches the game choice signed in; back on the login screen, a wrong
        // password for that id is refused with the server's reason and the login screen stays.
        [Fact]
        public void Sign_in_reaches_the_game_choice_and_a_wrong_password_stays_on_the_login_screen()
        {
            UIMenuLogin login;
            UIMenuChooseGame choose;
            LeaderBoard board;
            MainMenu menu = BootMenu(out login, out choose, out board);
            // A fresh id with the password secret signs in through the SignIn button.
            string id = "player-" + Guid.NewGuid().ToString("N");
            login.email.text = id;
            login.password.text = "secret";
            Submit(login.transform.Find("SignIn").GetComponent<Button>());
            WaitFor(() => menu.menuSelection.gameObject.activeSelf);

            // The id is stored as local username, account name and email.
            Assert.Equal(id, PlayerAccount.instance.localUsername);
            Assert.Equal(id, PlayerAccount.instance.accountName);
            Assert.Equal(id, PlayerData.instance.email);
            dradelin.Engine.Networking.Match.CharListResponse list = null;
            // A new account's character list on the server is empty.
            NetManager.instance.netMatchMaker.GetCharList(r => list = r);
            Assert.True(Wait(() => list).success);
            Assert.Empty(list.characters);
            FrameLoop.Step();
            Assert.True(choose.playOnlineButton.interactable);

            // Back returns to the login screen, where the same id is submitted with another
            // password.
            Submit(choose.transform.Find("Back").GetComponent<Button>());
            login.password.text = "not the secret";
            Submit(login.transform.Find("SignIn").GetComponent<Button>());
            UIErrorWindow dialog = GUIManager.instance.errorWindow;
            WaitFor(() => dialog.window.activeSelf);
            // The dialog title reads Sign-in failed and the message carries the server's reason,
            // wrong password. The login screen stays and the game choice stays hidden.
            Assert.Equal("Sign-in failed", dialog.titleLabel.text);
            Assert.Equal("wrong password", dialog.messageLabel.text);
            Assert.True(menu.menuLogin.gameObject.activeSelf);
            Assert.False(menu.menuSelection.gameObject.activeSelf);
        }

        // Offline play opens the game choice with Play Online disabled; the leaderboard then shows the
        // scores kept on this machine, best first, without asking a server.
        [Fact]
        public void Offline_play_disables_play_online_and_the_leaderboard_shows_the_local_scores()
        {
            // Two local scores are stored in PlayerPrefs under LeaderBoard as JSON, 800 first and
            // 1200 second. The best-first order shown later therefore has to come from sorting,
            // not from storage order.
            LeaderBoard.LeaderBoardEntries kept = new LeaderBoard.LeaderBoardEntries();
            kept.ScoreEntry.Add(new LeaderBoard.ScoreEntry("800", "Vex", "Kat"));
            kept.ScoreEntry.Add(new LeaderBoard.ScoreEntry("1200", "Kit", "Nova"));
            PlayerPrefs.SetString("LeaderBoard", JsonUtility.ToJson(kept));
            UIMenuLogin login;
            UIMenuChooseGame choose;
            LeaderBoard board;
            MainMenu menu = BootMenu(out login, out choose, out board);

            // Offline is a button on the login screen. The game choice is checked right after
            // pressing it, with no step between.
            Submit(login.transform.Find("Offline").GetComponent<Button>());
            Assert.True(menu.menuSelection.gameObject.activeSelf);
            Assert.NotNull(PlayerAccount.GetCharData()); // what the local co-op screen lists
            FrameLoop.Step();
            Assert.False(choose.playOnlineButton.interactable);
            Submit(choose.transform.Find("Leaderboard").GetComponent<Button>());
            FrameLoop.Step();

            Assert.False(board.refresher.activeSelf);
            LeaderBoardEntryUI[] rows = board.contentGO.GetComponentsInChildren<LeaderBoardEntryUI>();
            Assert.Equal(2, rows.Length);
            Assert.Equal("1200", rows[0].labelScore.text);
            Assert.Equal("Kit", rows[0].labelLocalPlayerName.text);
            Assert.Equal("800", rows[1].labelScore.text);
            // Offline play leaves NetManager without a match client.
            Assert.Null(NetManager.instance.netMatchMaker);
        }

        // --- Dialogs -----------------------------------------------------------------------------

        static GameObject ChatBubblePrefab(GameObject holder, string name)
        {
            GameObject bubble = Child(holder, name);
            // A bubble prefab is a RectTransform with a MissionChatMessageFiller and its Text.
            bubble.AddComponent<RectTransform>();
            dradelin.Game.Narrative.MissionChatMessageFiller filler = bubble.AddComponent<dradelin.Game.Narrative.MissionChatMessageFiller>();
            filler.entryText = Add<Text>(bubble, "Text");
            return bubble;
        }

        static Button Answer(HudEndDialog dialog, string name, out Text label)
        {
            // Each answer button sits in its own slot object under the answer panel, with a Label
            // Text child passed back out.
            Button button = Add<Button>(Child(dialog.answerPanel.gameObject, name + "Slot"), name);
            label = Add<Text>(button.gameObject, "Label");
            return button;
        }

        // A tutorial trigger opens the guide's chat: the guide speaks, the player's three answers are
        // offered; the second is typed out and posted, the guide replies; the use button then closes
        // the chat and tells the tutorial which dialog ended.
        [Fact]
        public void Tutorial_dialog_offers_answers_posts_the_chosen_one_and_ends_on_use()
        {
            PCController player = HostedPlayer(NetPlayer.PCRole.Stealth);
            // The stealth player uses the keyboard, so Use_Keyboard is the use press at the end.
            player.inputHandler.SetKeyboard();
            GameStates(GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
                GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad);
            new GameObject("Input").AddComponent<dradelin.Game.Inputs.InputInterface>();
            new GameObject("ExternalFiles").AddComponent<ExternalFilesManager>();
            Account();
            // A narrative character for player 1 is set before any dialog opens.
            PlayerAccount.SetNarrativeCharacterP1(new dradelin.Game.Narrative.NarrativeCharacter());
            dradelin.Game.Narrative.MainStoryDatabase story = new GameObject("Story").AddComponent<dradelin.Game.Narrative.MainStoryDatabase>();
            // One plot with one mission: a guide line at step 0, three player lines sharing step 1
            // that become the A, X and Y answers in that order, and a guide reply at step 2.
            story.tutorialPlot = new[] { JsonUtility.FromJson<dradelin.Game.Narrative.MainStoryDatabase.MainStoryPlot>(@"{""plotName"":""TutorialData"",""mission"":[{""missionID"":""Tuto3"",""dialogSequence"":[
                {""sequenceNumber"":""0"",""interlocutor"":""Guide"",""dialog"":""The door is locked.""},
                {""sequenceNumber"":""1"",""interlocutor"":""PlayerName"",""dialog"":""I'll hack it.""},
                {""sequenceNumber"":""1"",""interlocutor"":""PlayerName"",""dialog"":""Find me a key.""},
                {""sequenceNumber"":""1"",""interlocutor"":""PlayerName"",""dialog"":""Wait for me.""},
                {""sequenceNumber"":""2"",""interlocutor"":""Guide"",""dialog"":""Try the office.""}]}]}") };
            GameObject prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            GameObject panel = new GameObject("EndDialog");
            HudEndDialog dialog = panel.AddComponent<HudEndDialog>();
            // Half a second of typing for the chosen answer.
            dialog.writingDuration = 0.5f;
            dialog.endPanelAnim = panel.AddComponent<Animator>();
            dialog.writingZone = Add<Text>(panel, "Typing");
            dialog.NPCNameZone = Add<Text>(panel, "Speaker");
            dialog.textContent = Add<RectTransform>(panel, "Chat");
            dialog.playerChatPrefab = ChatBubblePrefab(prefabs, "PlayerBubble");
            dialog.npcChatPrefab = ChatBubblePrefab(prefabs, "GuideBubble");
            dialog.portraitGenerator = Add<dradelin.Game.Narrative.NPCPortraitGenerator>(panel, "Portrait");
            HudEndDialogAnswerPanel answers = dialog.answerPanel = Add<HudEndDialogAnswerPanel>(panel, "Answers");
            // The answer panel's A, X and Y buttons are also the dialog's answer1 to answer3.
            // Their labels go straight into the panel's text fields.
            answers.AButton = dialog.answer1 = Answer(dialog, "A", out answers.AText);
            answers.XButton = dialog.answer2 = Answer(dialog, "X", out answers.XText);
            answers.YButton = dialog.answer3 = Answer(dialog, "Y", out answers.YText);
            // Only answer2 is wired, choosing index 1, the second answer.
            dialog.answer2.onClick.AddListener(() => dialog.OnChooseAnswer(1));
            int ended = -1;
            GameEvents.EndDialogEvent onEnd = id => ended = id;
            // Subscribed inside try/finally, so the static event is left clean.
            GameEvents.TutoDialogEventEnd += onEnd;
            try
            {
                FrameLoop.Step();
                // Dialog 3 is triggered. One step later the panel is open, with the guide's name,
                // the guide's opening line as the first bubble, and the second player line on the
                // X answer.
                GameEvents.TriggerTutoDialogEvent(3);
                FrameLoop.Step();
                Assert.True(dialog.endPanelAnim.GetBool("Open"));
                Assert.Equal("Guide", dialog.NPCNameZone.text);
                Assert.Equal("The door is locked.", dialog.textContent.GetChild(0).GetComponentInChildren<Text>().text);
                Assert.True(answers.gameObject.activeSelf);
                Assert.Equal("Find me a key.", answers.XText.text);

                // After the choice, one 0.1 s step shows the first letter, F, in the typing zone.
                // Fifteen more steps (1.5 s) finish typing and posting.
                dialog.answer2.onClick.Invoke();
                FrameLoop.Step(0.1f);
                Assert.Equal("F", dialog.writingZone.text.Substring(0, 1));
                for (int i = 0; i < 15; i++)
                    FrameLoop.Step(0.1f);
                // Three bubbles: the guide line, the posted answer and the guide's reply. The
                // tutorial has not ended yet.
                Assert.Equal(3, dialog.textContent.childCount);
                Assert.Equal("Find me a key.", dialog.textContent.GetChild(1).GetComponentInChildren<Text>().text);
                Assert.Equal("Try the office.", dialog.textContent.GetChild(2).GetComponentInChildren<Text>().text);
                Assert.Equal(-1, ended);

                // The use press closes the chat. The end event then reports 3 and the panel's Open
                // bool is cleared.
                Press("Use_Keyboard");
            }
            finally { GameEvents.TutoDialogEventEnd -= onEnd; }

            Assert.Equal(3, ended);
            Assert.False(dialog.endPanelAnim.GetBool("Open"));
        }

        // --- Quick chat --------------------------------------------------------------------------

        static GameObject BubblePrefab()
        {
            GameObject prefabs = new GameObject("Prefabs");
            // A bubble prefab under an inactive Prefabs root: a RectTransform with
            // HudMessageBubble and its Text.
            prefabs.SetActive(false);
            GameObject bubble = Child(prefabs, "Bubble");
            bubble.AddComponent<RectTransform>();
            bubble.AddComponent<dradelin.Game.Narrative.HudMessageBubble>().messageText = Add<Text>(bubble, "Text");
            return bubble;
        }

        // In the mission the stealth agent holds the chat key, picks "here" and lets go: his line
        // goes over the network and comes back as his own bubble; the partner's line arrives in the
        // partner's bubble. Letting the chat key go gives the wheel back.
        [Fact]
        public void Ingame_quick_chat_sends_the_picked_line_and_shows_both_players_lines()
        {
            PCController agent = HostedPlayer(NetPlayer.PCRole.Stealth);
            agent.inputHandler.SetKeyboard();
            // Each player has four lines. Index 2 of the agent's is Over here! and index 1 of the
            // hacker's is Negative.
            agent.gameObject.AddComponent<PCDialog>().communicationDialogs = new[] { "OK!", "No.", "Over here!", "Careful!" };
            PCController hacker = Character("Hacker", NetPlayer.PCRole.Hacker);
            hacker.gameObject.AddComponent<PCDialog>().communicationDialogs = new[] { "Copy.", "Negative.", "Here.", "Watch out." };
            GameStates(GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
                GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad);
            new GameObject("Input").AddComponent<dradelin.Game.Inputs.InputInterface>();
            new GameObject("ExternalFiles").AddComponent<ExternalFilesManager>();
            GUIManager gui = Gui();
            HUD hud = gui.HUD.GetComponent<HUD>();
            hud.HudPlayer1Parent = Add<RectTransform>(hud.gameObject, "Player1");
            // The wheel sits under player 1's HUD parent. The chat is expected to disable it while
            // open and enable it again afterwards.
            hudCommunicationWheel wheel = Add<hudCommunicationWheel>(hud.HudPlayer1Parent.gameObject, "Wheel");
            GameObject panel = new GameObject("Player1Panels");
            // The chat panel is a separate object, not under the HUD; both bubbles are later found
            // under it.
            HudIngameInteractionMessage chat = Add<HudIngameInteractionMessage>(panel, "QuickChat");
            chat.messageGO = BubblePrefab();
            chat.panelAnim = chat.gameObject.AddComponent<Animator>();
            chat.commTexts = Texts(chat.gameObject, "Line", 4);
            chat.pcCtrl = agent;
            // Two steps, after which the third text slot holds the agent's index-2 line.
            FrameLoop.Step();
            FrameLoop.Step();
            Assert.Equal("Over here!", chat.commTexts[2].text);

            // The tab button is held across a step, the here line is pressed and released while it
            // is held, then tab is let go and one step runs.
            Input.SetButton(agent.inputHandler.tab, true);
            FrameLoop.Step();
            Assert.True(chat.panelAnim.GetBool("Idle"));
            Assert.False(wheel.enabled);
            Press(agent.inputHandler.commHere);
            Input.SetButton(agent.inputHandler.tab, false);
            FrameLoop.Step();

            // The bubbles are searched including inactive ones; the agent's own line must show in
            // an active one of the two.
            dradelin.Game.Narrative.HudMessageBubble[] bubbles = panel.GetComponentsInChildren<dradelin.Game.Narrative.HudMessageBubble>(true);
            Assert.Equal(2, bubbles.Length);
            Assert.Contains(bubbles, b => b.gameObject.activeSelf && b.messageText.text == "Over here!");
            GameEvents.TriggerInteractionMessage(1, false); // the hacker's line, come back from the server
            // The hacker's index-1 line shows in an active bubble, and the wheel is enabled again.
            Assert.Contains(bubbles, b => b.gameObject.activeSelf && b.messageText.text == "Negative.");
            Assert.True(wheel.enabled);
        }

        // The chat-line widget (current player's line and partner's line, four preset texts).
        static HudInteractionMessage ChatLines(GameObject parent, bool isLobby)
        {
            HudInteractionMessage chat = Add<HudInteractionMessage>(parent, "ChatLines");
            // Four preset texts with indices 0 to 3; isLobby chooses lobby or mission handling.
            chat.isLobby = isLobby;
            chat.texts = new List<string> { "Ready.", "Wait.", "This one!", "Hurry up." };
            chat.messagePanelAnim = chat.gameObject.AddComponent<Animator>();
            // The current and other lines each have a MissionChatMessageFiller with its Text,
            // which Line reads back.
            chat.currentPlayerMessageGO = Child(chat.gameObject, "CurrentLine");
            chat.currentPlayerMessageGO.AddComponent<RectTransform>();
            chat.currentPlayerMessageGO.AddComponent<dradelin.Game.Narrative.MissionChatMessageFiller>().entryText = Add<Text>(chat.currentPlayerMessageGO, "Text");
            chat.otherPlayerMessageGO = Child(chat.gameObject, "OtherLine");
            chat.otherPlayerMessageGO.AddComponent<RectTransform>();
            chat.otherPlayerMessageGO.AddComponent<dradelin.Game.Narrative.MissionChatMessageFiller>().entryText = Add<Text>(chat.otherPlayerMessageGO, "Text");
            return chat;
        }

        static string Line(GameObject messageGO)
        {
            return messageGO.GetComponent<dradelin.Game.Narrative.MissionChatMessageFiller>().entryText.text;
        }

        // In a local co-op lobby the host's first player opens the chat lines and picks one, then
        // the second player does: each line goes through his lobby player and lands on his side.
        [Fact]
        public void Lobby_chat_lines_go_through_each_players_lobby_player_to_his_side()
        {
            new GameObject("Managers").AddComponent<GameStateManager>();
            new GameObject("PlayerData").AddComponent<PlayerData>();
            new GameObject("ExternalFiles").AddComponent<ExternalFilesManager>();
            Gui();
            NetManager net = LocalLobby();
            // A second local player is added, and the test steps until there are two, so
            // net.players holds both lobby players.
            net.TryToAddLocalPlayer();
            StepUntil(() => ClientScene.localPlayers.Count == 2);
            GUIPlayer host = net.players[0].GetComponent<GUIPlayer>();
            host.UpdatePlayerInfos(true, 1234, "MainPlot", 0, 99); // as the lobby makes its host
            UILobby lobby = new GameObject("Lobby").AddComponent<UILobby>();
            // Marks the lobby as local co-op.
            lobby.SetLocalLobby(true);
            HudInteractionMessage chat = ChatLines(lobby.gameObject, true);
            // Player 1's button picks index 2, This one!, and player 2's picks index 3, Hurry up.
            Button p1Line = Add<Button>(chat.gameObject, "P1ThisOne");
            p1Line.onClick.AddListener(() => chat.SelectInputP1(2));
            Button p2Line = Add<Button>(chat.gameObject, "P2Hurry");
            p2Line.onClick.AddListener(() => chat.SelectInputP2(3));
            // Five steps let the new objects start before any click.
            for (int i = 0; i < 5; i++)
                FrameLoop.Step();

            // Each button is clicked twice: the first click opens the panel and sets Idle, the
            // second sends. The test steps up to 500 frames until each line's text is no longer
            // empty.
            p1Line.onClick.Invoke();
            Assert.True(chat.messagePanelAnim.GetBool("Idle"));
            p1Line.onClick.Invoke();
            StepUntil(() => Line(chat.currentPlayerMessageGO) != string.Empty);
            p2Line.onClick.Invoke();
            p2Line.onClick.Invoke();
            StepUntil(() => Line(chat.otherPlayerMessageGO) != string.Empty);

            Assert.Equal("This one!", Line(chat.currentPlayerMessageGO));
            Assert.Equal("Hurry up.", Line(chat.otherPlayerMessageGO));
        }

        // In the mission the host plays the hacker: his own line (pressed twice: open, then send)
        // goes to the hacker's slot, and the stealth partner's line to the stealth slot.
        [Fact]
        public void Ingame_chat_lines_follow_the_senders_role_when_the_host_plays_the_hacker()
        {
            PCController hacker = HostedPlayer(NetPlayer.PCRole.Hacker);
            hacker.inputHandler.SetKeyboard();
            Character("Stealth", NetPlayer.PCRole.Stealth);
            GameStates(GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
                GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad);
            new GameObject("Input").AddComponent<dradelin.Game.Inputs.InputInterface>();
            new GameObject("PlayerData").AddComponent<PlayerData>();
            new GameObject("ExternalFiles").AddComponent<ExternalFilesManager>();
            // isLobby is false, so the widget runs in mission mode.
            HudInteractionMessage chat = ChatLines(new GameObject("Hud"), false);
            FrameLoop.Step();

            // commOk is pressed twice, first opening and then sending index 0, Ready.
            Press(hacker.inputHandler.commOk);
            Press(hacker.inputHandler.commOk);
            Assert.Equal("Ready.", Line(chat.otherPlayerMessageGO));
            GameEvents.TriggerInteractionMessage(3, true); // the stealth partner's line, from the server

            Assert.Equal("Hurry up.", Line(chat.currentPlayerMessageGO));
        }

        // --- Minigame HUDs -----------------------------------------------------------------------

        // The local stealth agent carries the minigame; his HUD (player 1's panels, whose own setup
        // is not under test) holds the minigame's prompt. The game is started.
        static T MinigameWithHud<T, THud>(out THud prompt, out HudActionPanelMinigames panel) where T : dradelin.Game.Objects.Minigame where THud : MonoBehaviour
        {
            // SpawnManager is created before the hosted player.
            new GameObject("Spawns").AddComponent<SpawnManager>();
            PCController agent = HostedPlayer(NetPlayer.PCRole.Stealth);
            agent.inputHandler.SetKeyboard();
            // The minigame is a child of the agent, so GetComponentInParent<PCController> on it
            // finds him.
            T minigame = Add<T>(agent.gameObject, typeof(T).Name);
            new GameObject("Input").AddComponent<dradelin.Game.Inputs.InputInterface>();
            GUIManager gui = Gui();
            HUD hud = gui.HUD.GetComponent<HUD>();
            // The HUD component is disabled. Only player 1's parent and the minigame panel with
            // its prompt are built under it.
            hud.enabled = false;
            hud.HudPlayer1Parent = Add<RectTransform>(hud.gameObject, "Player1");
            panel = Add<HudActionPanelMinigames>(hud.HudPlayer1Parent.gameObject, "MinigamePanel");
            prompt = Add<THud>(panel.gameObject, typeof(THud).Name);
            prompt.gameObject.AddComponent<RectTransform>();
            // One step, then the full chain to eGameStart, then the agent is switched to keyboard
            // controls.
            FrameLoop.Step();
            GameStates(ToGameStart);
            agent.ChangeControls(PCController.ControlType.Keyboard); // he plays on the keyboard
            return minigame;
        }

        // Button mash: the prompt's time bar runs and its progress bar follows the presses; the
        // third press wins and the prompt closes.
        [Fact]
        public void Button_mash_prompt_follows_the_presses_and_closes_on_success()
        {
            HudInputSpam prompt;
            HudActionPanelMinigames panel;
            dradelin.Game.Objects.InputSpam spam = MinigameWithHud<dradelin.Game.Objects.InputSpam, HudInputSpam>(out prompt, out panel);
            prompt.SpamAnim = prompt.gameObject.AddComponent<Animator>();
            prompt.ProgressBar = Add<Image>(prompt.gameObject, "Progress");
            prompt.TimeRemainingBar = Add<Image>(prompt.gameObject, "Time");
            prompt.MGPanel = panel;
            // Three presses are needed, and with an empty rate of zero the bar does not drain
            // between them.
            spam.normalInputNumber = 3;
            spam.emptyRatePerSec = 0f;
            // forceUse from the agent's handler is the button the minigame counts.
            string hack = spam.GetComponentInParent<PCController>().inputHandler.forceUse;
            FrameLoop.Step();

            // A 4 s run. Thirty steps of 1/30 s pass 1 s, a quarter of it, and the time bar is
            // expected at 0.25 to one decimal place.
            spam.StartMinigame(dradelin.Game.Objects.MinigameSelection.MinigameDifficulty.Normal, 4f);
            for (int i = 0; i < 30; i++)
                FrameLoop.Step(1f / 30f);
            Assert.Equal(0.25f, prompt.TimeRemainingBar.fillAmount, 1);
            // One press fills a third of the progress bar, checked to three decimals.
            Press(hack);
            FrameLoop.Step();
            Assert.Equal(1f / 3f, prompt.ProgressBar.fillAmount, 3);
            // Two more presses complete the run. The prompt's Empty bool is set and the panel
            // closes.
            Press(hack);
            Press(hack);
            FrameLoop.Step();

            Assert.True(spam.minigameCompleted);
            Assert.True(prompt.SpamAnim.GetBool("Empty"));
            Assert.False(panel.gameObject.activeSelf);
        }

        // Arrow combo: the prompt lays out one arrow per key; a right key turns its arrow green and
        // fills the completion bar; the last one wins and the prompt closes.
        [Fact]
        public void Arrow_combo_prompt_marks_each_right_key_and_closes_on_success()
        {
            HudInputCombo prompt;
            HudActionPanelMinigames panel;
            dradelin.Game.Objects.InputCombo combo = MinigameWithHud<dradelin.Game.Objects.InputCombo, HudInputCombo>(out prompt, out panel);
            prompt.ProgressBar = Add<Image>(prompt.gameObject, "Progress");
            prompt.TimeRemainingBar = Add<Image>(prompt.gameObject, "Time");
            prompt.MGPanel = panel;
            // A combo of two keys drawn from a set that holds only UpArrow, so MinigameUp is the
            // right key both times.
            combo.normalComboLenght = 2;
            combo.m_possibleInputs = new[] { new dradelin.Game.Objects.InputCombo.PossibleInputs { inputs = new[] { KeyCode.UpArrow } } };
            // One sprite slot and an arrow prefab with an Image under an inactive root; the prompt
            // makes one arrow per key.
            combo.spr = new Sprite[1];
            GameObject prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            combo.m_ImageGO = Child(prefabs, "Arrow");
            combo.m_ImageGO.AddComponent<RectTransform>();
            combo.m_ImageGO.AddComponent<Image>();
            string up = combo.GetComponentInParent<PCController>().inputHandler.MinigameUp;
            FrameLoop.Step();

            // Two steps after a 5 s start, the prompt holds two Arrow images, counted including
            // inactive ones.
            combo.StartMinigame(dradelin.Game.Objects.MinigameSelection.MinigameDifficulty.Normal, 5f);
            FrameLoop.Step();
            FrameLoop.Step();
            Image[] arrows = prompt.GetComponentsInChildren<Image>(true);
            Assert.Equal(2, Array.FindAll(arrows, a => a.name.StartsWith("Arrow")).Length);
            // The first right key turns the first arrow to the prompt's success colour and fills
            // half of the progress bar, one key of two.
            Press(up);
            Image first = Array.Find(arrows, a => a.name.StartsWith("Arrow"));
            Assert.Equal(prompt.succesColor, first.color);
            Assert.Equal(0.5f, prompt.ProgressBar.fillAmount, 3);
            Press(up);

            Assert.True(combo.minigameCompleted);
            Assert.False(panel.gameObject.activeSelf);
        }

        // Arrow combo on a HUD that has only the button-mash prompt: when the combo's time runs out
        // without a key pressed, the run ends as failed (not completed) instead of aborting.
        [Fact]
        public void Arrow_combo_without_its_prompt_ends_failed_when_the_time_runs_out()
        {
            HudInputSpam otherPrompt;
            HudActionPanelMinigames panel;
            // The HUD holds the button-mash prompt, so the combo has no prompt of its own.
            dradelin.Game.Objects.InputCombo combo = MinigameWithHud<dradelin.Game.Objects.InputCombo, HudInputSpam>(out otherPrompt, out panel);
            combo.normalComboLenght = 2;
            combo.m_possibleInputs = new[] { new dradelin.Game.Objects.InputCombo.PossibleInputs { inputs = new[] { KeyCode.UpArrow } } };
            FrameLoop.Step();

            // A 1 s run with no key pressed. Fifteen steps of 0.1 s pass 1.5 s, beyond its end.
            combo.StartMinigame(dradelin.Game.Objects.MinigameSelection.MinigameDifficulty.Normal, 1f);
            for (int i = 0; i < 15; i++)
                FrameLoop.Step(0.1f);

            Assert.True(combo.minigameFailed);
            Assert.False(combo.minigameCompleted);
        }

        // --- Menu input --------------------------------------------------------------------------

        // The menu input of the keyboard and both pads, each with its A button.
        static MenuInputHandler MenuInput(string name)
        {
            GameObject go = new GameObject(name);
            // Built inactive so all three controllers are set before the handler wakes. Each
            // controller has only an A button name.
            go.SetActive(false);
            MenuInputHandler handler = go.AddComponent<MenuInputHandler>();
            handler.keyboardController = new MenuInputHandler.Controller { AButton = "Use_Keyboard" };
            handler.firstController = new MenuInputHandler.Controller { AButton = "Use_P1" };
            handler.secondController = new MenuInputHandler.Controller { AButton = "Use_P2" };
            go.SetActive(true);
            return handler;
        }

        static MenuInputSetter ButtonSet(GameObject parent, string name, Button a, bool player1 = true)
        {
            GameObject go = Child(parent, name);
            // The setter is inactive while its button and side are set, and is enabled afterwards.
            // isPlayer1 and isPlayer2 are always opposites here.
            go.SetActive(false);
            MenuInputSetter setter = go.AddComponent<MenuInputSetter>();
            setter.buttons = new MenuInputHandler.ButtonSet { AButton = a };
            setter.isPlayer1 = player1;
            setter.isPlayer2 = !player1;
            go.SetActive(true);
            return setter;
        }

        // The menu's A input clicks the A button of the screen shown last (a popup over a screen),
        // and the screen's again once the popup closes; once the local co-op screen gives player 2
        // his pad, that pad's A reaches player 2's buttons.
        [Fact]
        public void Menu_input_clicks_the_top_screens_button_and_each_players_own()
        {
            new GameObject("Input").AddComponent<dradelin.Game.Inputs.InputInterface>();
            MenuInputHandler handler = MenuInput("Menu");
            GameObject menu = handler.gameObject;
            List<string> clicks = new List<string>();
            Button play = Add<Button>(menu, "Play");
            play.onClick.AddListener(() => clicks.Add("play"));
            Button ok = Add<Button>(menu, "Ok");
            ok.onClick.AddListener(() => clicks.Add("ok"));
            Button p2Ready = Add<Button>(menu, "P2Ready");
            p2Ready.onClick.AddListener(() => clicks.Add("p2"));
            // The screen's set binds Play on player 1's side.
            ButtonSet(menu, "Screen", play);
            FrameLoop.Step();

            // Keyboard A clicks Play.
            Press("Use_Keyboard");
            // The popup's set, enabled last, takes the A input, so keyboard A clicks Ok.
            MenuInputSetter popup = ButtonSet(menu, "Popup", ok);
            FrameLoop.Step();
            Press("Use_Keyboard");
            // With the popup inactive, A goes back to Play.
            popup.gameObject.SetActive(false);
            FrameLoop.Step();
            Press("Use_Keyboard");
            // The keyboard is given to player 1 and the first pad to player 2. Player 2's set
            // binds P2Ready, and the first pad's A clicks it.
            handler.AssignControls(MenuInputHandler.ControllerType.keyboard, true);
            handler.AssignControls(MenuInputHandler.ControllerType.Joystick1, false);
            ButtonSet(menu, "Player2", p2Ready, false);
            FrameLoop.Step();
            Press("Use_P1");

            // The clicks in order: play, ok, play, p2.
            Assert.Equal(new[] { "play", "ok", "play", "p2" }, clicks);
        }

        // A popup over a menu takes the menu's A input while it is shown, and gives it back.
        [Fact]
        public void Popup_takes_the_menus_A_input_while_shown()
        {
            new GameObject("Input").AddComponent<dradelin.Game.Inputs.InputInterface>();
            UIMenuInput input = new GameObject("MenuInput").AddComponent<UIMenuInput>();
            int plays = 0, oks = 0;
            // UIMenuInput holds Play; the popup, a child that starts inactive, holds Ok.
            input.AButton = Add<Button>(input.gameObject, "Play");
            input.AButton.onClick.AddListener(() => plays++);
            GameObject popupGo = Child(input.gameObject, "Popup");
            popupGo.SetActive(false);
            UIMenuPopupInput popup = popupGo.AddComponent<UIMenuPopupInput>();
            popup.AButton = Add<Button>(popupGo, "Ok");
            popup.AButton.onClick.AddListener(() => oks++);
            FrameLoop.Step();

            // With the popup shown, A clicks Ok; once it is hidden, A clicks Play. Each counter
            // ends at one.
            popupGo.SetActive(true);
            FrameLoop.Step();
            Press("Use_Keyboard");
            popupGo.SetActive(false);
            Press("Use_Keyboard");

            Assert.Equal(1, oks);
            Assert.Equal(1, plays);
        }

        // The "plug a gamepad" hint stays until a pad is connected, then never comes back.
        [Fact]
        public void Gamepad_hint_hides_for_good_once_a_pad_is_plugged()
        {
            new GameObject("Input").AddComponent<dradelin.Game.Inputs.InputInterface>();
            GameObject hint = new GameObject("PadHint");
            hint.AddComponent<MenuPopUpController>();
            FrameLoop.Step();
            Assert.True(hint.activeSelf);

            // Reporting a connected pad hides the hint on the next step.
            Input.SetJoystickNames("Controller (XBOX 360 For Windows)");
            FrameLoop.Step();
            Assert.False(hint.activeSelf);
            // The pad list is emptied and the hint reactivated. SetActive(true) runs its enable
            // code at once, and the hint must switch itself off again without a step.
            Input.SetJoystickNames();
            hint.SetActive(true);
            Assert.False(hint.activeSelf);
        }

        // Online, a friend invites the player to a party: the menu asks; OK joins the party, whose
        // start takes the player to the character selection.
        [Fact]
        public void Party_invitation_is_asked_and_accepting_opens_the_character_selection()
        {
            string me = "player-" + Guid.NewGuid().ToString("N"), friend = "player-" + Guid.NewGuid().ToString("N");
            GUIManager gui = Gui();
            NetManager net = SignedIn(me);
            dradelin.Engine.Networking.NetMatch other = MatchClient(new GameObject("FriendsMachine"));
            SignIn(other, friend);
            dradelin.Engine.Networking.Match.BasicNetResponse reply = null;
            other.Invite(me, r => reply = r);
            Assert.True(Wait(() => reply).success);
            reply = null;
            net.netMatchMaker.AcceptInvitation(friend, r => reply = r);
            Assert.True(Wait(() => reply).success);
            // A main menu with a game-choice screen and a character screen, with the game choice
            // shown.
            GameObject menuGo = new GameObject("MainMenu");
            menuGo.SetActive(false);
            MainMenu menu = menuGo.AddComponent<MainMenu>();
            menu.menuSelection = Child(menuGo, "ChooseGame").transform;
            menu.menuSelectCharacter = Child(menuGo, "Characters").transform;
            menuGo.SetActive(true);
            menu.EnableScreen(menu.menuSelection);
            WaitFor(() => PlayerAccount.instance.friends != null);

            reply = null;
            // The friend's party invite brings up the GUI dialog with a message naming the
            // friend's id.
            other.PartyInvite(me, r => reply = r);
            WaitFor(() => gui.errorWindow.window.activeSelf);
            Assert.Equal("Would you like to play with " + friend, gui.errorWindow.messageLabel.text);
            // Accepting opens the character selection and sets PlayerData.party.
            Submit(gui.errorWindow.validateButton);
            WaitFor(() => menu.menuSelectCharacter.gameObject.activeSelf);

            Assert.True(PlayerData.instance.party);
            other.enabled = false;
        }

        // In the stealth tutorial the tutorial panel shows the first step; when a tutorial dialog
        // ends, the panel opens on the next step's text and video; the skill button folds it, and the
        // next dialog closes it.
        [Fact]
        public void Tutorial_panel_opens_on_the_next_step_when_a_tutorial_dialog_ends()
        {
            PCController agent = HostedPlayer(NetPlayer.PCRole.Stealth);
            agent.inputHandler.SetKeyboard();
            GameStates(GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
                GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad);
            new GameObject("Input").AddComponent<dradelin.Game.Inputs.InputInterface>();
            new GameObject("ExternalFiles").AddComponent<ExternalFilesManager>();
            // Nova has isStealthTuto set and is selected as the local character.
            Account(new PlayerAccount.Character { name = "Nova", isStealthTuto = true }, new PlayerAccount.Character { name = "Rex", slotId = 1 });
            GameObject panelGo = new GameObject("TutorialPanel");
            HudTutorialDialogPanel panel = panelGo.AddComponent<HudTutorialDialogPanel>();
            panel.anim = panelGo.AddComponent<Animator>();
            panel.labelGO = Child(panelGo, "Label");
            panel.tutoText = Add<Text>(panel.labelGO, "Text");
            panel.tutoTitle = Add<Text>(panel.labelGO, "Title");
            // Three steps, each with a text, a title and a video. The video object carries an
            // AudioSource, a RawImage and a PlayVideo player.
            panel.tutoTagLabel = new List<string> { "Stay in the shadows.", "Open the door.", "Reach the exit." };
            panel.tutoTagTitle = new List<string> { "Hide", "Doors", "Exit" };
            panel.tutoVideos = new[] { new MovieTexture(), new MovieTexture(), new MovieTexture() };
            panel.videoGO = Child(panelGo, "Video");
            panel.videoGO.AddComponent<AudioSource>();
            panel.videoGO.AddComponent<RawImage>();
            panel.videoContener = panel.videoGO.AddComponent<PlayVideo>();
            FrameLoop.Step();
            // After one step the first title, Hide, is shown.
            Assert.Equal("Hide", panel.tutoTitle.text);

            // When dialog 2 ends, the panel moves to the second entry of each list, Doors with its
            // text and video, and opens.
            GameEvents.TriggerTutoDialogEventEnd(2);
            Assert.Equal("Doors", panel.tutoTitle.text);
            Assert.Equal("Open the door.", panel.tutoText.text);
            Assert.Same(panel.tutoVideos[1], panel.videoGO.GetComponent<RawImage>().texture);
            Assert.True(panel.anim.GetBool("Open"));
            // useSkill toggles the open state: the first press folds the panel and the second
            // opens it again.
            Press(agent.inputHandler.useSkill);
            Assert.False(panel.anim.GetBool("Open"));
            Press(agent.inputHandler.useSkill);
            Assert.True(panel.anim.GetBool("Open"));
            // A new tutorial dialog, number 3, closes the panel.
            GameEvents.TriggerTutoDialogEvent(3);

            Assert.False(panel.anim.GetBool("Open"));
        }

        // In the lobby the host's character panel makes him the stealth agent (the role toggle's
        // callback on GUIManager): his lobby player takes the role.
        [Fact]
        public void Lobby_role_choice_reaches_the_local_lobby_player()
        {
            new GameObject("Managers").AddComponent<GameStateManager>();
            new GameObject("PlayerData").AddComponent<PlayerData>();
            GUIManager gui = Gui();
            NetManager net = LocalLobby();
            // The lobby player starts with no role.
            Assert.Equal(NetPlayer.PCRole.None, net.players[0].role);

            // GUIManager's stealth toggle callback is called with true. The test steps until the
            // lobby player's role changes, then expects Stealth.
            gui.TriggerChangeStealthRoleValue(true);
            StepUntil(() => net.players[0].role != NetPlayer.PCRole.None);

            Assert.Equal(NetPlayer.PCRole.Stealth, net.players[0].role);
        }

        // Two devices of a node put their action on the hacker's node button, the second last; when
        // the first device withdraws its action, the button keeps the second one.
        [Fact]
        public void Node_button_keeps_the_current_action_when_an_earlier_one_is_withdrawn()
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            GameObject go = new GameObject("NodeActions");
            // Built inactive with its button and label, then activated.
            go.SetActive(false);
            GUINetNodeActions actions = go.AddComponent<GUINetNodeActions>();
            actions.actionButton = Add<Button>(go, "Action");
            Add<Text>(actions.actionButton.gameObject, "Label");
            go.SetActive(true);
            List<string> ran = new List<string>();
            // Open is added first, then Alarm off, which makes Alarm off the current action.
            dradelin.Engine.Objects.TriggerAction open = new dradelin.Engine.Objects.TriggerAction("Open", () => ran.Add("open"), null);
            dradelin.Engine.Objects.TriggerAction alarm = new dradelin.Engine.Objects.TriggerAction("Alarm off", () => ran.Add("alarm"), null);
            actions.ChangeActions(open, null, null);
            actions.ChangeActions(alarm, null, null);

            // Withdrawing Open leaves Alarm off on the button: submitting runs only alarm, and the
            // label still reads Alarm off.
            actions.RemoveActions(open, null, null);
            Submit(actions.actionButton);

            Assert.Equal(new[] { "alarm" }, ran);
            Assert.Equal("Alarm off", actions.actionButton.GetComponentInChildren<Text>().text);
            actions.RemoveActions(alarm, null, null);
            Assert.False(actions.actionButton.interactable); // nothing to fall back to
        }
    }
}
