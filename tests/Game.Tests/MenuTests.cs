/*
 * Builds the menu, lobby, loading, reward and XP-bar screens from bare GameObjects that carry only
 * the fields each component reads. It then drives them through button clicks, GUI and game events,
 * simulated key presses and FrameLoop steps, and checks which screens are active and what colour,
 * text or fill they show. Screens are mostly built inactive and wired before being switched on, so
 * their start-up code sees the fields already set. XPBarListener is the receiver the XP-bar test
 * hands to UIXPBar to count its messages.
 */
using dradelin.Game.ExternalFiles;
using dradelin.Game.GUI;
using dradelin.Game.GUI.Menu;
using dradelin.Game.Networking;
using dradelin.Game.Progression;
using dradelin.Game.Skills;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Scenes;

namespace Game.Tests
{
    // Receives what UIXPBar sends to notifyOnLevelUp.
    public class XPBarListener : MonoBehaviour
    {
        /// <summary>
        /// Counts OnLevelUp calls; the XP test expects exactly one for crossing a single threshold.
        /// </summary>
        public int levelUps;
        public bool over;
        /// <summary>
        /// These methods are private, so they can only be reached by message name, and each name
        /// must match the one UIXPBar sends.
        /// </summary>
        void OnLevelUp(UIXPBar bar) { levelUps++; }
        void OnProgressBarOver(UIXPBar bar) { over = true; }
    }

    // The menus, lobby and end screens. Engine state is static, so these run one at a time.
    [Collection("Engine")]
    public class MenuTests : EngineTests
    {
        /// <summary>
        /// Makes an empty child of the menu and returns its Transform, since MainMenu's screen
        /// fields hold Transforms; passing false keeps the child's local position.
        /// </summary>
        static Transform Screen(GameObject menu, string name)
        {
            GameObject screen = new GameObject(name);
            screen.transform.SetParent(menu.transform, false);
            return screen.transform;
        }

        // The main menu opens on press-start; a button takes it to the options and entering the lobby
        // shows the lobby alone.
        [Fact]
        public void Main_menu_switches_screens_on_a_button_and_on_entering_the_lobby()
        {
            GameObject guiCamera = new GameObject("GUICamera");
            guiCamera.tag = "GUICamera";
            guiCamera.AddComponent<Camera>();
            new GameObject("GUI").AddComponent<GUIManager>();
            GameObject net = new GameObject("Net");
            net.AddComponent<NetConnector>();
            net.AddComponent<NetManager>();

            GameObject menuGo = new GameObject("MainMenu");
            // Kept inactive so that all three screen fields are assigned before MainMenu starts;
            // switching it on at the end of the setup then shows press-start.
            menuGo.SetActive(false);
            MainMenu menu = menuGo.AddComponent<MainMenu>();
            menu.menuPressStart = Screen(menuGo, "PressStart");
            menu.menuOptions = Screen(menuGo, "Options");
            menu.menuLobby = Screen(menuGo, "Lobby");
            Button options = new GameObject("OptionsButton").AddComponent<Button>();
            // Calls EnableScreen directly in place of a click handler wired in the scene.
            options.onClick.AddListener(() => menu.EnableScreen(menu.menuOptions));
            menuGo.SetActive(true);

            Assert.True(menu.menuPressStart.gameObject.activeSelf);
            Assert.False(menu.menuLobby.gameObject.activeSelf);

            options.onClick.Invoke();
            Assert.True(menu.menuOptions.gameObject.activeSelf);
            Assert.False(menu.menuPressStart.gameObject.activeSelf);

            // The switch to the lobby comes from the GUIEvents event, not from a button, so
            // MainMenu must be listening for EnterLobby.
            GUIEvents.TriggerEnterLobby();
            Assert.True(menu.menuLobby.gameObject.activeSelf);
            Assert.False(menu.menuOptions.gameObject.activeSelf);
        }

        // On a host, the second local player's pick of a lobby mission goes through the lobby host's
        // GUIPlayer (command, then RPC to the clients) and marks that button as the guest's choice
        // only: it is not the host's selection.
        [Fact]
        public void Lobby_mission_pick_goes_through_GUIPlayer_to_every_mission_button()
        {
            GameObject lobbyPlayer = new GameObject("LobbyPlayer");
            lobbyPlayer.AddComponent<NetworkIdentity>();
            lobbyPlayer.AddComponent<GUIPlayer>();
            NetworkManager manager = new GameObject("Network").AddComponent<NetworkManager>();
            manager.playerPrefab = lobbyPlayer;
            // With GUIPlayer as the player prefab, StartHost spawns the host's local player; the
            // five steps let that spawn finish before the search for it.
            manager.StartHost();
            for (int i = 0; i < 5; i++) FrameLoop.Step();
            GUIPlayer host = System.Array.Find(Object.FindObjectsOfType<GUIPlayer>(), p => p.isLocalPlayer);
            Assert.NotNull(host);
            host.UpdatePlayerInfos(true, 1234, "MainPlot", 0, 99);

            UILobby lobby = new GameObject("Lobby").AddComponent<UILobby>();
            lobby.lobbyHost = host;
            LobbyMissionButton[] buttons = new LobbyMissionButton[2];
            for (int i = 0; i < 2; i++)
            {
                GameObject go = new GameObject("Mission" + i);
                go.transform.SetParent(lobby.transform, false);
                // Each button's state is read back through Animator bools named Guest and Host, so
                // every button needs an Animator.
                go.AddComponent<Animator>();
                buttons[i] = go.AddComponent<LobbyMissionButton>();
                buttons[i].index = i;
                buttons[i].isActive = true;
            }

            buttons[1].OnClick(true);
            // Ten 0.05 s steps give the command and its RPC time to make the round trip back to
            // the buttons.
            for (int i = 0; i < 10; i++) FrameLoop.Step(0.05f);

            Animator picked = buttons[1].GetComponent<Animator>();
            Assert.True(picked.GetBool("Guest"));
            Assert.False(picked.GetBool("Host"));
            Assert.False(buttons[0].GetComponent<Animator>().GetBool("Guest"));
            Assert.True(host.isLobbyHost);
            // The guest's pick leaves the host's own selection at panel 0.
            Assert.Equal(0, host.lobbyPanelSelected);
        }

        // The lobby tutorial's last panel: while shown, menu input reaches only its continue button
        // (Cancel does nothing); closing it gives the menu all its buttons back.
        [Fact]
        public void Lobby_tutorial_panel_locks_menu_input_to_its_continue_button()
        {
            // Created before the menu input so the simulated key presses below have an input
            // object to go through.
            new GameObject("Input").AddComponent<dradelin.Game.Inputs.InputInterface>();
            UIMenuInput menuInput = new GameObject("MenuInput").AddComponent<UIMenuInput>();
            menuInput.AButton = new GameObject("A").AddComponent<Button>();
            menuInput.BButton = new GameObject("B").AddComponent<Button>();
            int backs = 0;
            // backs counts B-button clicks, which is where Cancel lands once the menu has its
            // buttons back.
            menuInput.BButton.onClick.AddListener(() => backs++);

            GameObject panelGo = new GameObject("TutorialPanel");
            panelGo.SetActive(false);
            LobbyTutorialPanel panel = panelGo.AddComponent<LobbyTutorialPanel>();
            panel.uiMenuInput = menuInput;
            panel.continueButton = new GameObject("Continue").AddComponent<Button>();
            // The continue button hides the panel, which stands in for closing it.
            panel.continueButton.onClick.AddListener(() => panelGo.SetActive(false));
            panel.isLastPanel = true;
            // One step before activation and two after give the panel time to enable and take over
            // menu input before any key is pressed.
            FrameLoop.Step();
            panelGo.SetActive(true);
            FrameLoop.Step();
            FrameLoop.Step();

            Press("Cancel_Keyboard");
            Assert.Equal(0, backs);
            Press("Use_Keyboard");
            Assert.False(panelGo.activeSelf);
            Press("Cancel_Keyboard");
            Assert.Equal(1, backs);
            // isLastPanel set earlier is what makes closing store LobbyTutorial as 1.
            Assert.Equal(1, PlayerPrefs.GetInt("LobbyTutorial"));
        }

        // The loading screen shows a tip and "Loading", then asks for a key once the player is ready.
        [Fact]
        public void Loading_screen_shows_a_tip_then_asks_for_a_key_when_ready_to_play()
        {
            TaggedTextCollection tips = new GameObject("Tips").AddComponent<TaggedTextCollection>();
            // With only one tip, the text shown is known whichever tip the screen picks.
            tips.translatedText = new System.Collections.Generic.List<string> { "Stay out of the cameras' sight." };
            GameObject screenGo = new GameObject("LoadingStealth");
            screenGo.SetActive(false);
            LoadingScreen screen = screenGo.AddComponent<LoadingScreen>();
            screen.TipsCollection = tips;
            screen.tipsText = new GameObject("Tip").AddComponent<Text>();
            screen.loadingText = new GameObject("Status").AddComponent<Text>();
            screen.loadingIcon = new GameObject("Spinner");
            screenGo.SetActive(true);

            Assert.Equal("Stay out of the cameras' sight.", screen.tipsText.text);
            Assert.Equal("Loading", screen.loadingText.text);

            // The ready event replaces "Loading" with the key prompt and hides the spinner.
            dradelin.Game.GameEvents.TriggerPlayerReadyToPlay();
            Assert.Equal("Press any key...", screen.loadingText.text);
            Assert.False(screen.loadingIcon.activeSelf);
        }

        // The reward menu opened again after showing a first reward and closing shows only the new
        // reward: its first icon takes the new skill (an active one) and the second stays hidden.
        [Fact]
        public void Reward_menu_opened_again_shows_only_the_new_reward()
        {
            GameObject progression = new GameObject("Progression");
            GameObject stealthSkill = Child(progression, "FastHands");
            // Background colours follow skill type: the stealth passive skill gets
            // stealthSkillColorBG (blue) and the active skill gets activeSkillColorBG (red).
            stealthSkill.AddComponent<PassiveSkill>().actorType = PassiveSkill.ActorType.Stealth;
            GameObject activeSkill = Child(progression, "Decoy");
            activeSkill.AddComponent<ActiveSkill>();
            // One level whose pool lists FastHands, then Decoy; the colour asserts show that
            // AddToP1(0) picks FastHands (blue) and AddToP1(1) picks Decoy (red).
            progression.AddComponent<ProgressionSettings>().levels.Add(
                new UnlockablePool { unlockablesGO = new System.Collections.Generic.List<GameObject> { stealthSkill, activeSkill } });
            GameObject menu = new GameObject("Rewards");
            menu.SetActive(false);
            RewardMenu rewards = menu.AddComponent<RewardMenu>();
            rewards.ProgressionPrefab = progression;
            rewards.stealthSkillColorBG = Color.blue;
            rewards.activeSkillColorBG = Color.red;
            rewards.parentGOP1 = Child(menu, "Player1");
            rewards.m_skillIconsP1 = new System.Collections.Generic.List<RewardMenuButton>();
            for (int i = 0; i < 2; i++)
            {
                RewardMenuButton icon = Add<RewardMenuButton>(rewards.parentGOP1, "Skill" + i);
                icon.background = Add<Image>(icon.gameObject, "Background");
                rewards.m_skillIconsP1.Add(icon);
            }
            // Player 2 has no icons, but the list must still exist, even if empty.
            rewards.m_skillIconsP2 = new System.Collections.Generic.List<RewardMenuButton>();

            rewards.AddToP1(0);
            menu.SetActive(true);
            // Three 1 s steps let the menu finish laying out the reward before the colour is
            // checked.
            for (int i = 0; i < 3; i++) FrameLoop.Step(1f);
            Assert.Equal(Color.blue, rewards.m_skillIconsP1[0].background.color);
            // Closing between the two rewards means the second opening must drop the first reward
            // instead of adding to it.
            menu.SetActive(false);

            rewards.AddToP1(1);
            menu.SetActive(true);
            for (int i = 0; i < 3; i++) FrameLoop.Step(1f);

            Assert.Equal(Color.red, rewards.m_skillIconsP1[0].background.color);
            Assert.False(rewards.m_skillIconsP1[1].gameObject.activeSelf);
        }

        // The end-of-mission XP bar: 80 of 100 XP, then 40 more gives one level up and the bar
        // shows 20 of the next level's 200.
        [Fact]
        public void XP_bar_levels_up_and_shows_the_rest_on_the_next_level()
        {
            GameObject progression = new GameObject("Progression");
            progression.AddComponent<ProgressionSettings>().XPToLevelUp = new[] { 100, 200, 300 };
            UIXPBar bar = new GameObject("XPBar").AddComponent<UIXPBar>();
            bar.progressPrefab = progression;
            // At 100 XP per second, ten 0.1 s steps allow up to 100 XP of progress, more than the
            // 40 added.
            bar.progressSpeed = 100f;
            bar.foregroundBars = new[] { new GameObject("Fill").AddComponent<Image>() };
            XPBarListener listener = new GameObject("EndMenu").AddComponent<XPBarListener>();
            bar.notifyOnLevelUp = listener.gameObject;

            // 80 XP at level 0, whose threshold is 100, gives a fill of 80 / 100 = 0.8.
            bar.SetDefaultValue(80f, 0);
            Assert.Equal(0.8f, bar.foregroundBars[0].fillAmount, 3);

            // 80 + 40 = 120 passes the 100 threshold once, which leaves 20 of level 1's 200, so
            // the fill is 20 / 200 = 0.1.
            bar.AddXP(40f);
            for (int i = 0; i < 10; i++) FrameLoop.Step(0.1f);

            Assert.Equal(1, listener.levelUps);
            Assert.True(listener.over);
            Assert.Equal(0.1f, bar.foregroundBars[0].fillAmount, 2);
        }
    }
}
