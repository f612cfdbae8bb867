// The start: what the engine does at launch. It registers the boot scene (build index 0), whose objects are the
// managers that the game's code finds through Singleton<T>.instance and FindObjectOfType, loads it, and runs
// frames until Application.Quit.
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
	static void Main(string[] args)
	{
		FrameLoop.AddScene("boot", BuildBoot);
		SceneManager.LoadScene(0);
		FrameLoop.Run();
	}

	// the boot scene's objects
	static void BuildBoot()
	{
		// built inactive, so that the fields the scene sets are in place before Awake and OnEnable
		GameObject managers = new GameObject("Managers");
		managers.SetActive(false);
		managers.AddComponent<dradelin.Game.Inputs.InputMap>().fileName = "InputManager";
		managers.AddComponent<dradelin.Game.Inputs.XInputInterface>();
		managers.AddComponent<Platform>();
		managers.SetActive(true);
	}
}
