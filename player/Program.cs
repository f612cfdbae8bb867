// The start: what the engine does at launch. It registers the game's scenes (the boot scene at build index 0,
// whose objects are the managers that the game's code finds through Singleton<T>.instance and FindObjectOfType,
// then the lobby), loads the boot scene, and runs frames until Application.Quit. Scenes hold no art here: the
// lobby scene holds only the layer table, as the menus live under the boot scene's GUI root.
using UnityEngine;
using UnityEngine.SceneManagement;
using dradelin.Engine;
using dradelin.Engine.Audio;
using dradelin.Engine.Scene;
using dradelin.Game;
using dradelin.Game.ExternalFiles;
using dradelin.Game.GUI;
using dradelin.Game.Inputs;
using dradelin.Game.Narrative;
using dradelin.Game.Networking;
using dradelin.Game.Skills;
using dradelin.Game.Utility;

public static class Program
{
	static void Main(string[] args)
	{
		FrameLoop.AddScene("boot", BuildBoot);
		FrameLoop.AddScene("_lobby", () => new GameObject("Layers").AddComponent<Layers>());	// Layers goes when a game unloads
		SceneManager.LoadScene(0);
		FrameLoop.Run();
	}

	// the boot scene's objects, built inactive so that the fields the scene sets are in place before Awake and OnEnable
	public static void BuildBoot()
	{
		GameObject managers = new GameObject("Managers");
		managers.SetActive(false);
		managers.AddComponent<GameStateManager>();
		managers.AddComponent<InputMap>().fileName = "InputManager";
		managers.AddComponent<InputInterface>();		// the keyboard's; no pad answers here for XInputInterface
		managers.AddComponent<SpawnManager>();
		managers.AddComponent<PlayerData>();
		managers.AddComponent<dradelin.Game.Progression.ProgressionSettings>();
		managers.AddComponent<CharacterSaveAndLoad>();
		managers.AddComponent<PlayerAccount>().progressionGO = managers;
		managers.AddComponent<LocalizationKey>();
		managers.AddComponent<CommunicationBubbleFile>();
		managers.AddComponent<MainStoryDatabase>();
		managers.AddComponent<NarrativeCharacterHandler>();
		RandomNameGenerator names = managers.AddComponent<RandomNameGenerator>();
		foreach (NarrativeNPC.RaceEnum race in System.Enum.GetValues(typeof(NarrativeNPC.RaceEnum)))	// one pair of name lists for every species
			names.generationData.species.Add(new RandomNameGenerator.SpeciesName { race = race,
				prefixes = Resources.Load<TextAsset>("Names/NameStart"), suffixes = Resources.Load<TextAsset>("Names/NameExt") });
		managers.AddComponent<AudioManager>();
		managers.AddComponent<DebugManager>();
		managers.AddComponent<ScoreManager>();
		managers.AddComponent<ObjectiveManager>();
		managers.AddComponent<CommunicationManager>();
		managers.AddComponent<EmailItemManager>();
		managers.AddComponent<NoiseVolumeSpawner>();
		managers.AddComponent<ImprintVolumeSpawer>();
		managers.AddComponent<SkillFXSpawner>();
		managers.AddComponent<PortalSceneManager>();
		managers.AddComponent<Platform>();
		managers.AddComponent<NetDiscovery>();
		managers.AddComponent<NetConnector>();
		managers.AddComponent<SocketIO.SocketIOComponent>();
		NetManager net = managers.AddComponent<NetManager>();
		net.lobbyScene = "_lobby";
		net.netMatchMaker = managers.AddComponent<dradelin.Engine.Networking.NetMatch>();
		net.netMatchMaker.enabled = false;	// until StartMatchMaker gives it the match server's address

		GameObject gui = new GameObject("GUI");
		gui.SetActive(false);
		GUIManager guiManager = gui.AddComponent<GUIManager>();
		Transform guiCamera = Child(gui, "GUICamera");
		guiCamera.tag = "GUICamera";
		guiManager.guiCamera = guiCamera.gameObject.AddComponent<Camera>();
		guiManager.splashScreen = Child(gui, "Splash");
		guiManager.mainMenu = Child(gui, "MainMenu");
		guiManager.HUD = Child(gui, "HUD");

		// the text files of the chosen language, read by the manager beside them
		GameObject texts = new GameObject("ExternalFiles");
		texts.SetActive(false);
		ExternalFilesManager files = texts.AddComponent<ExternalFilesManager>();
		files.languages = new[] { Language("english", "en_US"), Language("french", "fr_FR") };
		files.chosenLanguage = "english";
		files.fileFolder = "en_US";
		texts.AddComponent<ExternalFile>().fileName = "IngameActions";
		texts.AddComponent<ExternalFile>().fileName = "Narrative";
		texts.AddComponent<TxtFile_MainMenu>().fileName = "MainMenu";

		texts.SetActive(true);
		managers.SetActive(true);
		gui.SetActive(true);
	}

	static ExternalFilesManager.Language Language(string name, string folder)
	{
		ExternalFilesManager.Language language = new ExternalFilesManager.Language();
		language.name = name;
		language.folder = folder;
		return language;
	}

	static Transform Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go.transform;
	}
}
