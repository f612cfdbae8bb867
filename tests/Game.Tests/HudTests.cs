/*
 * These tests build small Unity scenes by hand, push them forward with button presses, game state
 * changes and FrameLoop.Step frames, and then check component state. Components are usually wired
 * while their GameObject is inactive and turned on only once every field is set, so their start-up
 * code sees a complete setup. Game state changes are walked one at a time from eMainMenu onward,
 * and each one must be accepted. Model, Bloc and GameHud build the preview models and the HUD
 * prefabs that the creation, marker and agent tests depend on.
 */
using System.Collections.Generic;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Objects;
using dradelin.Game;
using dradelin.Game.Actors.PC;
using dradelin.Game.GUI;
using dradelin.Game.Networking;
using dradelin.Game.Utility;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Scenes;

namespace Game.Tests
{
    // The HUD parts and character creation steps of src/dradelin/Game/GUI that the other GUI test
    // files leave out. Engine state is static, so these run one at a time.
    [Collection("Engine")]
    public class HudTests : EngineTests
    {
        // A preview model of the 3D creation menu with its cloth styles.
        static UICharCreationFromData Model(string name, int styles)
        {
            GameObject model = new GameObject(name);
            UICharCreationFromData dress = model.AddComponent<UICharCreationFromData>();
            // The array is exactly as long as the style count, with one child per slot named
            // Style0, Style1 and so on; a count of 0 gives an empty array and no children.
            dress.clothStyle = new GameObject[styles];
            for (int i = 0; i < styles; i++)
                dress.clothStyle[i] = Child(model, "Style" + i);
            return dress;
        }

        // --- Character creation ----------------------------------------------------------------

        // On the first step (name and gender) the right arrow turns the preview into the female
        // model; Validate twice moves to the style step, whose right arrow then browses the female
        // styles (2, wrapping) and dresses the female model; the gender step no longer reacts.
        [Fact]
        public void Creation_gender_step_switches_the_model_and_the_style_step_follows_it()
        {
            Gui();
            UICharCreationFromData male = Model("Male", 3);
            UICharCreationFromData female = Model("Female", 2);
            GameObject screen = new GameObject("Creation");
            // The screen stays inactive while the selectors and menu are wired, so none of them
            // wakes up before its references are set; SetActive(true) below starts them all at
            // once.
            screen.SetActive(false);
            UIMenuCharacterCreation creation = screen.AddComponent<UIMenuCharacterCreation>();
            creation.characterName = Add<InputField>(screen, "Name");
            UICharGenderSelector gender = Add<UICharGenderSelector>(screen, "GenderStep");
            gender.menuCharacterCreation = creation;
            gender.characters = new[]
            {
                new UICharGenderSelector.CharacterBase { goReference = male.gameObject, gender = 0, race = 0 },
                new UICharGenderSelector.CharacterBase { goReference = female.gameObject, gender = 1, race = 1 }
            };
            UICharCreationSelector style = Add<UICharCreationSelector>(screen, "StyleStep");
            style.menuCharacterCreation = creation;
            style.attributeType = UIMenuCharacterCreation.CharacterAttribute.clothStyle;
            style.handleGender = true;
            style.maleElementNumber = 3;
            style.femaleElementNumber = 2;
            // The style step starts disabled, and the test expects the two Validate presses below
            // to bring it into play.
            style.enabled = false;
            creation.creationSelectors = new List<UICharSelector> { gender, style };
            creation.characterSkins = new List<UICharCreationFromData> { male, female };
            Button right = Add<Button>(screen, "Right");
            // Both steps listen to the same right button, so every press reaches both of them; the
            // asserts show that only the step in play changes anything.
            right.onClick.AddListener(gender.OnRightPressed);
            right.onClick.AddListener(style.OnRightPressed);
            Button validate = Add<Button>(screen, "Validate");
            validate.onClick.AddListener(creation.OnValidate);
            screen.SetActive(true);
            // Right after activation the first character entry (the male model) is the one shown.
            Assert.True(male.gameObject.activeSelf);
            Assert.False(female.gameObject.activeSelf);

            right.onClick.Invoke();
            Assert.False(male.gameObject.activeSelf);
            Assert.True(female.gameObject.activeSelf);
            // Gender and race come from the second CharacterBase entry (1 and 1), and the cloth
            // style resets to 0 for the new model.
            Assert.Equal(1, creation.createdCharacter.gender);
            Assert.Equal(1, creation.createdCharacter.race);
            Assert.Equal(0, creation.createdCharacter.clothStyle);

            validate.onClick.Invoke();
            validate.onClick.Invoke();
            right.onClick.Invoke();
            Assert.True(female.gameObject.activeSelf);
            // The female model has 2 styles, so one press takes the style index from 0 to 1 and
            // shows Style1 only.
            Assert.Equal(1, creation.createdCharacter.clothStyle);
            Assert.True(female.clothStyle[1].activeSelf);
            Assert.False(female.clothStyle[0].activeSelf);
            // A second press goes past the last of the 2 styles and wraps back to 0.
            right.onClick.Invoke();

            Assert.Equal(0, creation.createdCharacter.clothStyle);
            // Gender is still 1 after these presses, which shows the gender step no longer answers
            // the right arrow.
            Assert.Equal(1, creation.createdCharacter.gender);
        }

        // --- In-game HUD -----------------------------------------------------------------------

        // A marker over a device (as the HUD makes for world icons): when the game initialises it
        // takes the scene's cameras; with the device on screen it sits over it and hides its arrow,
        // with the device off to the right it stays at the screen's edge and its arrow points right.
        [Fact]
        public void Marker_sits_over_its_target_and_points_to_it_from_the_edge_when_off_screen()
        {
            // The tag lets Camera.main find this camera; it sits at the origin looking down +z, so
            // a device at z = 10 is in front of it.
            Camera main = new GameObject("MainCamera").AddComponent<Camera>();
            main.tag = "MainCamera";
            Gui();
            GameObject device = new GameObject("Terminal");
            device.AddComponent<BoxCollider>();
            // At x = 1 and z = 10 the device is well inside the view, so the marker is expected
            // unclamped.
            device.transform.position = new Vector3(1f, 0f, 10f);
            GameObject markerGo = new GameObject("Marker");
            markerGo.AddComponent<RectTransform>();
            HudTarget marker = markerGo.AddComponent<HudTarget>();
            marker.mustClamp = true;
            marker.keepZPosition = false;
            // Because keepZPosition is off, the marker's z is forced to 5, as asserted below,
            // instead of following the device's depth.
            marker.forcedZPosition = 5f;
            Image arrow = Add<Image>(markerGo, "Arrow");
            arrow.gameObject.AddComponent<HudTargetOrientedElement>();
            marker.target = device.transform;

            new GameObject("Managers").AddComponent<GameStateManager>();
            foreach (GameStateManager.EGameState state in new[] { GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
                GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad, GameStateManager.EGameState.eGameInitialize })
                Assert.True(GameEvents.TriggerChangeGameState(state));
            FrameLoop.Step();
            Assert.False(marker.isClamped);
            Assert.False(arrow.enabled);
            // The marker keeps the device's x of 1, which shows it sits over its target.
            Assert.Equal(1f, markerGo.transform.position.x, 3);
            Assert.Equal(5f, markerGo.transform.position.z, 3);

            // At x = 100 and depth 10 the device lies far outside the camera's horizontal field of
            // view, to its right.
            device.transform.position = new Vector3(100f, 0f, 10f);
            FrameLoop.Step();

            Assert.True(marker.isClamped);
            Assert.True(arrow.enabled);
            // Rotating the arrow's up vector gives the direction it points; (1, 0) means straight
            // right.
            Vector3 pointing = arrow.transform.rotation * Vector3.up;
            Assert.Equal(1f, pointing.x, 3);
            Assert.Equal(0f, pointing.y, 3);
        }

        /// <summary>
        /// This adds a bloc of the given type as a named child of the panel, with a Text child as
        /// its main label, and sets nothing else.
        /// </summary>
        static T Bloc<T>(GameObject panel, string name) where T : HudPanelBloc
        {
            T bloc = Add<T>(panel, name);
            bloc.mainLabel = Add<Text>(bloc.gameObject, "Label");
            return bloc;
        }

        // The game's GUI with a HUD that builds player 1's panels (the action panel among them) when the game starts.
        static HUD GameHud()
        {
            GUIManager gui = Gui();
            HUD hud = gui.HUD.GetComponent<HUD>();
            // The HUD is switched off while its prefab fields are filled in and switched back on
            // at the end, so it starts with all of them set.
            hud.gameObject.SetActive(false);
            GameObject prefabs = Child(gui.gameObject, "Prefabs");
            // The prefab holder stays inactive, so none of the prefab components runs on its own.
            prefabs.SetActive(false);
            GameObject panelGo = Child(prefabs, "ActionPanel");
            panelGo.AddComponent<RectTransform>();
            HudActionPanel panel = panelGo.AddComponent<HudActionPanel>();
            panel.blocDeviceName = Bloc<HudPanelBloc>(panelGo, "DeviceName");
            panel.blocAButton = Bloc<HudPanelActionBloc>(panelGo, "A");
            panel.blocADownLoad = Bloc<HudPanelActionBloc>(panelGo, "ADownload");
            panel.blocXButton = Bloc<HudPanelActionBloc>(panelGo, "X");
            panel.blocBButton = Bloc<HudPanelActionBloc>(panelGo, "B");
            panel.blocMGInstruction = Bloc<HudPanelBloc>(panelGo, "Instruction");
            panel.blocText = Bloc<HudPanelBloc>(panelGo, "Text");
            // The action panel prefab carries all seven blocs; the agent test reads the A and
            // device-name labels from the copy the HUD makes.
            hud.hudActionPanelPrefab = panelGo;
            hud.hudNotificationTextPrefab = Panel<HudNotificationText>(prefabs);
            hud.hudAlertPrefab = Panel<HudAlert>(prefabs);
            hud.hudAlertPrefab.AddComponent<Animator>();
            hud.hudHelpPrefab = Panel<HudHelpMenu>(prefabs);
            hud.hudCommunicationWheelPrefab = Panel<hudCommunicationWheel>(prefabs);
            hud.hudInteractionWindowPrefab = Panel<HudIngameInteractionMessage>(prefabs);
            hud.hudSkillsPrefab = Panel<HudSkillBar>(prefabs);
            hud.hudPauseMenuPrefab = Panel<HudPauseMenu>(prefabs);
            hud.hudPopUpMessagePrefab = Panel<HudPopUpMessage>(prefabs);
            hud.gameObject.SetActive(true);
            return hud;
        }

        // The agent's own prompt: walking into a computer's reach (a hackable on the interactive
        // layer) opens his action panel on the A button with the hack's label and the device's name;
        // walking out closes it.
        [Fact]
        public void Agent_hud_prompts_the_hack_of_a_computer_in_reach_and_closes_when_he_leaves()
        {
            GameObject managers = new GameObject("Managers");
            managers.AddComponent<GameStateManager>();
            managers.AddComponent<Layers>();
            managers.AddComponent<dradelin.Game.Inputs.InputInterface>();
            managers.AddComponent<dradelin.Engine.DebugManager>();
            managers.AddComponent<PlayerData>();
            managers.AddComponent<SpawnManager>();
            NetworkManager net = new GameObject("Net").AddComponent<NetworkManager>();
            // Automatic player creation is off because the agent is added to the host connection
            // by hand further down.
            net.autoCreatePlayer = false;
            // StartHost returns the host's local client, and a null here means hosting failed.
            Assert.NotNull(net.StartHost());
            // This frame lets the network and the managers start before the HUD and the players
            // are built.
            FrameLoop.Step();
            HUD hud = GameHud();
            GameObject prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            GameObject hudPrefab = Child(prefabs, "AgentHud");
            hudPrefab.AddComponent<RectTransform>();
            hudPrefab.AddComponent<HudStealthAgent>();

            GameObject agentGo = new GameObject("Stealth");
            agentGo.AddComponent<NetworkIdentity>();
            agentGo.AddComponent<Rigidbody>();
            agentGo.AddComponent<CapsuleCollider>();
            PCStealthAction action = agentGo.AddComponent<PCStealthAction>();
            action.role = NetPlayer.PCRole.Stealth;
            action.dimension = GameTypes.GameSpaceEnum.Real;
            PCController agent = agentGo.AddComponent<PCController>();
            agent.inputHandler = agentGo.AddComponent<InputHandler>();
            GameObject view = Child(agentGo, "Camera"); // the player's cameras, as in his prefab
            view.tag = "MainCamera";
            view.AddComponent<Camera>();
            GameObject hudView = Child(agentGo, "HudCamera");
            hudView.tag = "GUICamera";
            hudView.AddComponent<Camera>();
            agentGo.AddComponent<PCNetwork>();
            Add<Inventory>(agentGo, "Inventory").dimension = GameTypes.GameSpaceEnum.Real;
            agentGo.AddComponent<PCHud>().panelPrefab = hudPrefab;
            // The agent is registered as the Stealth controller before he is added to the
            // connection.
            PlayerData.SetPlayerController(NetPlayer.PCRole.Stealth, agent);
            // Connection 0 is the host's local connection, and 0 is the controller id used for
            // player 1.
            Assert.True(NetworkServer.AddPlayerForConnection(NetworkServer.connections[0], agentGo, 0));

            GameObject computer = new GameObject("Computer");
            computer.transform.position = new Vector3(5f, 0f, 0f);
            // The computer is put on the interactive layer, which makes it a target the agent's
            // prompt reacts to.
            computer.layer = Layers.instance.interactive;
            computer.AddComponent<NetworkIdentity>();
            computer.AddComponent<NetNode>().deviceType = NetDeviceType.PC;
            SphereCollider reach = computer.AddComponent<SphereCollider>();
            reach.isTrigger = true;
            // With a 1.5 radius around x = 5, the agent at x = 4 (1 away) is inside reach and at
            // the origin (5 away) is outside it.
            reach.radius = 1.5f;
            Hackable hackable = computer.AddComponent<Hackable>();
            hackable.dimension = GameTypes.GameSpaceEnum.Real;
            hackable.triggerOnLabel = "Download";
            NetworkServer.Spawn(computer);
            FrameLoop.Step();
            // Unlike the marker test, this chain goes on to eGameStart, which is where the HUD
            // builds player 1's panels.
            foreach (GameStateManager.EGameState state in new[] { GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
                GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad, GameStateManager.EGameState.eGameInitialize,
                GameStateManager.EGameState.eGameStart })
                Assert.True(GameEvents.TriggerChangeGameState(state));
            FrameLoop.Step(); // no spawn point: the agent starts at the origin, out of reach
            // Index 0 is player 1's action panel, which is the agent's.
            HudActionPanel panel = hud.hudActionPanel[0];
            Assert.Equal(HudActionPanel.PanelState.Close, panel.currentState);

            // Moving the agent into reach, then stepping two frames, is expected to open the panel
            // on the A button state.
            agentGo.transform.position = new Vector3(4f, 0f, 0f);
            FrameLoop.Step();
            FrameLoop.Step();
            Assert.Equal(HudActionPanel.PanelState.ButtonState, panel.currentState);
            Assert.Equal("Download", panel.blocAButton.mainLabel.text);
            // The device name shown is the computer's GameObject name, and the A label is its
            // triggerOnLabel.
            Assert.Equal("Computer", panel.blocDeviceName.mainLabel.text);
            Assert.True(panel.alternativeABloc);

            // Putting the agent back at the origin takes him out of the 1.5 radius again.
            agentGo.transform.position = Vector3.zero;
            FrameLoop.Step();
            FrameLoop.Step();

            Assert.Equal(HudActionPanel.PanelState.Close, panel.currentState);
        }
    }
}
