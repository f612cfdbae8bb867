using dradelin.Game;
using dradelin.Game.GUI;
using dradelin.Game.Narrative;
using dradelin.Game.Networking;
using dradelin.Game.Progression;
using dradelin.Game.Skills;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Scenes;

namespace Game.Tests
{
    // The lobby's roles-and-models screen, skill loadout and start countdown, in a
    // local co-op lobby of two players. Engine state is static, so these run one at a time.
    [Collection("Engine")]
    public class LobbyTests : EngineTests
    {
        // A local co-op lobby hosted on this machine with its two lobby players; the first is the lobby host.
        static NetManager LocalLobbyOfTwo()
        {
            new GameObject("Managers").AddComponent<GameStateManager>();
            new GameObject("PlayerData").AddComponent<PlayerData>();
            GameObject guiCamera = new GameObject("GUICamera");
            guiCamera.tag = "GUICamera";
            guiCamera.AddComponent<Camera>();
            GameObject gui = new GameObject("GUI");
            gui.SetActive(false);
            GUIManager guiManager = gui.AddComponent<GUIManager>();
            guiManager.splashScreen = Child(gui, "Splash").transform;
            guiManager.mainMenu = Child(gui, "MainMenu").transform;
            guiManager.HUD = Child(gui, "HUD").transform;
            guiManager.enabled = false; // no scene fading
            gui.SetActive(true);
            Assert.True(GameEvents.TriggerChangeGameState(GameStateManager.EGameState.eMainMenu));
            NetManager manager = LocalLobby();
            manager.TryToAddLocalPlayer();
            StepUntil(() => ClientScene.localPlayers.Count == 2);
            manager.players[0].GetComponent<GUIPlayer>().UpdatePlayerInfos(true, 1234, "MainPlot", 0, 99);
            return manager;
        }

        // A character model prefab with its ready poses.
        static GameObject Model(GameObject prefabs, string name)
        {
            GameObject model = Child(prefabs, name);
            MenuCharAnimReady poses = model.AddComponent<MenuCharAnimReady>();
            poses.anim = model.AddComponent<Animator>();
            poses.ReadyAnimLabels = new[] { "Ready" };
            poses.idleLabel = "Idle";
            return model;
        }

        // The lobby's roles-and-models screen, opened on the lobby screen given.
        internal static UICharacterSelection RolesScreen(GameObject lobby)
        {
            GameObject prefabs = new GameObject("Models");
            prefabs.SetActive(false);
            GameObject go = Child(lobby, "Roles");
            go.SetActive(false);
            UICharacterSelection roles = go.AddComponent<UICharacterSelection>();
            roles.gui = GUIManager.instance;
            roles.charMaleGO = Model(prefabs, "Male");
            roles.charFemaleGo = Model(prefabs, "Female");
            roles.currentPlayerGameObject = Child(go, "Local");
            roles.otherPlayerGameObject = Child(go, "Other");
            roles.HaloTextAnim = Child(go, "Halo").AddComponent<Animator>();
            roles.SwitchRoleTextAnim = Child(go, "SwitchRole").AddComponent<Animator>();
            roles.WindowsInfo = Child(go, "Windows").AddComponent<Animator>();
            roles.askChangeRoleText = Child(go, "Question").AddComponent<Text>();
            go.SetActive(true);
            return roles;
        }

        // The roles screen of the local lobby, with the models placed for both players.
        static UICharacterSelection LocalRolesScreen(UILobby lobby)
        {
            UICharacterSelection roles = RolesScreen(lobby.gameObject);
            roles.InstantiateLocalCoopPlayerPrefab();
            StepUntil(() => roles.InstantiatedOtherChar != null && NetManager.instance.players[1].role != NetPlayer.PCRole.None);
            return roles;
        }

        // The start button with its countdown on the lobby screen given.
        internal static LobbyStartButton StartButton(GameObject lobby)
        {
            GameObject go = Child(lobby, "Start");
            go.SetActive(false);
            LobbyStartButton start = go.AddComponent<LobbyStartButton>();
            start.gui = GUIManager.instance;
            start.chronoStartAnim = go.AddComponent<Animator>();
            go.SetActive(true);
            return start;
        }

        static UILobby Lobby(NetManager net)
        {
            UILobby lobby = new GameObject("Lobby").AddComponent<UILobby>();
            lobby.SetLocalLobby(true);
            lobby.localPlayer = net.players[0].GetComponent<GUIPlayer>();
            return lobby;
        }

        // The roles screen opens with its system messages and makes the host the stealth agent and
        // player two the hacker; player two asks to switch, player one is asked in the screen's
        // words and accepts: the roles are swapped.
        [Fact]
        public void Roles_screen_swaps_roles_when_player_two_asks_and_player_one_accepts()
        {
            NetManager net = LocalLobbyOfTwo();
            UICharacterSelection roles = LocalRolesScreen(Lobby(net));
            Assert.Equal(NetPlayer.PCRole.Stealth, net.players[0].role);
            Assert.Equal(NetPlayer.PCRole.Hacker, net.players[1].role);
            Assert.True(roles.HaloTextAnim.GetBool("StealthAgent"));

            roles.AskForSwitch(false);
            StepUntil(() => roles.WindowsInfo.GetBool("Question"));
            Assert.Equal("Do you want to switch roles and play the Hacker? ", roles.askChangeRoleText.text);
            roles.AnswerSwitch(true);
            FrameLoop.Step();

            Assert.Equal(NetPlayer.PCRole.Hacker, net.players[0].role);
            Assert.Equal(NetPlayer.PCRole.Stealth, net.players[1].role);
            Assert.True(roles.SwitchRoleTextAnim.GetBool("Hacker"));
            Assert.True(roles.WindowsInfo.GetBool("Stop"));
        }

        // Both players press ready: each model takes its ready pose, the countdown starts, and five
        // seconds later the game is started.
        [Fact]
        public void Start_countdown_runs_when_both_players_are_ready_and_then_starts_the_game()
        {
            NetManager net = LocalLobbyOfTwo();
            UILobby lobby = Lobby(net);
            UICharacterSelection roles = LocalRolesScreen(lobby);
            LobbyStartButton start = StartButton(lobby.gameObject);
            for (int i = 0; i < 90; i++) FrameLoop.Step(); // it finds the local player after a second
            int started = 0;
            GUIEvents.GUIEvent onPlay = () => started++;
            GUIEvents.PlayGame += onPlay;
            try
            {
                start.ReadyButtonPressed(true);
                start.ReadyButtonPressed(false);
                StepUntil(() => start.chronoStartAnim.GetBool("Start"));
                Assert.True(roles.InstantiatedLocalChar.GetComponent<Animator>().GetBool("Ready"));
                Assert.True(roles.InstantiatedOtherChar.GetComponent<Animator>().GetBool("Ready"));
                Assert.Equal(0, started);

                for (int i = 0; i < 330; i++) FrameLoop.Step();
                Assert.Equal(1, started);
            }
            finally { GUIEvents.PlayGame -= onPlay; }
        }

        // Player one picks a story entry whose mission was never set: the lobby keeps the generic
        // mission scene.
        [Fact]
        public void Story_entry_without_a_mission_keeps_the_mission_scene()
        {
            NetManager net = LocalLobbyOfTwo();
            UILobby lobby = Lobby(net);
            LobbyMissionButton story = Child(lobby.gameObject, "Story").AddComponent<LobbyMissionButton>();
            net.playScene = "1077455";

            story.OnButtonSelect(0);

            Assert.Equal("mission", net.playScene);
        }

        // Online, the guest's shared character arrives while the host's has not yet: the guest's
        // story character is made all the same.
        [Fact]
        public void Skin_ready_before_the_hosts_character_arrives_makes_the_guests_story_character()
        {
            NetManager net = LocalLobbyOfTwo();
            UILobby lobby = Lobby(net);
            LocalRolesScreen(lobby);
            new GameObject("Story").AddComponent<MainStoryDatabase>();
            new GameObject("Narrative").AddComponent<NarrativeCharacterHandler>();
            new GameObject("Account").AddComponent<PlayerAccount>().progressionGO = new GameObject("Progression");
            GUIPlayer host = net.players[0].GetComponent<GUIPlayer>();
            GUIPlayer guest = net.players[1].GetComponent<GUIPlayer>();
            guest.UpdatePlayerInfos(false, 1234, "MainPlot", 0, 7);
            FrameLoop.Step();
            lobby.SetLocalLobby(false);
            lobby.GUIPlayers = new List<GUIPlayer> { host, guest };
            guest.playerCharData = new PlayerAccount.Character { name = "Rex", slotId = 1 };

            GUIEvents.TriggerOnCharacterSkinReady(false);
            FrameLoop.Step();

            Assert.NotNull(lobby.narrativeCharacterP2);
        }

        static Image Img(GameObject parent, string name)
        {
            return Child(parent, name).AddComponent<Image>();
        }

        // The host opens his skill panel (an unlocked stealth passive and a locked one, three slots)
        // and picks both icons: the unlocked skill goes through his lobby player into his first slot,
        // which the panel then shows; the locked one is refused.
        [Fact]
        public void Skill_loadout_puts_an_unlocked_skill_in_the_players_slot_and_refuses_a_locked_one()
        {
            NetManager net = LocalLobbyOfTwo();
            UILobby lobby = Lobby(net);
            LocalRolesScreen(lobby); // the host plays the stealth agent

            GameObject account = new GameObject("Account");
            account.SetActive(false);
            PlayerAccount playerAccount = account.AddComponent<PlayerAccount>();
            playerAccount.progressionGO = new GameObject("Progression");
            ProgressionSettings settings = playerAccount.progressionGO.AddComponent<ProgressionSettings>();
            settings.XPToLevelUp = new[] { 100 };
            PassiveSkill[] skills = new PassiveSkill[2];
            for (int i = 0; i < 2; i++)
            {
                skills[i] = Child(playerAccount.progressionGO, "Skill" + i).AddComponent<PassiveSkill>();
                skills[i].actorType = PassiveSkill.ActorType.Stealth;
                skills[i].skillID = 7 + i;
            }
            settings.levels.Add(new UnlockablePool { unlockablesGO = new List<GameObject> { skills[0].gameObject, skills[1].gameObject } });
            account.SetActive(true);
            PlayerAccount.Character hero = new PlayerAccount.Character { name = "Ada", unlockedItems = new List<int> { 0 } };
            PlayerAccount.SetCharData(new PlayerAccount.CharacterData { characters = new List<PlayerAccount.Character> { hero } });
            PlayerAccount.SetSelectedCharacterLocal(hero);

            GameObject prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            GameObject iconPrefab = Child(prefabs, "Icon");
            LobbySkillButton iconButton = iconPrefab.AddComponent<LobbySkillButton>();
            iconButton.background = Img(iconPrefab, "Background");
            iconButton.icon = Img(iconPrefab, "Picture");
            iconButton.gradiant = Img(iconPrefab, "Gradiant");
            Child(prefabs, "Skills").AddComponent<SkillCollection>().Skills = skills;

            GameObject go = Child(lobby.gameObject, "Skills");
            go.SetActive(false);
            LobbySkillSelectionPanel panel = go.AddComponent<LobbySkillSelectionPanel>();
            panel.lobbyRoot = lobby;
            panel.panelAnim = go.AddComponent<Animator>();
            panel.skillPrefab = prefabs.transform.Find("Skills").gameObject;
            panel.skillIconPrefab = iconPrefab;
            panel.iconParent = Child(go, "Icons");
            panel.progressionGO = playerAccount.progressionGO;
            panel.skillSlots = new LobbySkillSelectionPanel.IconSlot[3];
            for (int i = 0; i < 3; i++)
            {
                GameObject slot = Child(go, "Slot" + i);
                LobbySkillButton slotIcon = slot.AddComponent<LobbySkillButton>();
                slotIcon.background = Img(slot, "Background");
                slotIcon.icon = Img(slot, "Picture");
                panel.skillSlots[i] = new LobbySkillSelectionPanel.IconSlot { skillIcon = slotIcon };
            }
            go.SetActive(true);
            FrameLoop.Step();

            panel.SwitchOpen();
            LobbySkillButton[] icons = panel.iconParent.GetComponentsInChildren<LobbySkillButton>();
            icons[1].OnClick(); // the first click highlights, the second picks
            icons[1].OnClick();
            for (int i = 0; i < 5; i++) FrameLoop.Step();
            icons[0].OnClick();
            icons[0].OnClick();
            StepUntil(() => panel.skillSlots[0].skillSelected);
            for (int i = 0; i < 5; i++) FrameLoop.Step();

            Assert.True(panel.panelAnim.GetBool("Open"));
            Assert.Equal(new[] { 7, -1, -1 }, net.players[0].skillSlots);
            Assert.Same(skills[0], panel.skillSlots[0].skillIcon.skill);
            Assert.False(panel.skillSlots[1].skillSelected);
        }
    }
}
