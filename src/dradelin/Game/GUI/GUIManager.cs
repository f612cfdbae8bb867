/*
 * Switches the interface between splash screen, main menu and HUD in response to game events, and
 * during the splash state fades a full-screen black overlay on the GUI camera. Awake subscribes
 * the handlers to GameEvents and sets up the overlay and camera clear flags, and OnDestroy
 * unsubscribes them. When a game starts, the cameras tagged MainCamera and GUICamera are
 * collected, so later clear-flag and background-colour changes reach them too. Update fades the
 * overlay out, then back to black, and then requests the main-menu state. The remaining public
 * methods forward UI callbacks to GUIEvents or GameEvents, or drive the error window and the
 * forced loading screen.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using dradelin.Core;
using dradelin.Engine;
using dradelin.Game.ExternalFiles;
using dradelin.Game.Networking;

namespace dradelin.Game.GUI
{
    /// <summary>
    /// Used through Singleton&lt;GUIManager&gt;.instance, which the static loading-screen methods
    /// and HandleGameDisconnected rely on.
    /// </summary>
    [AddComponentMenu("xlDev/UI/GUIManager")]
public class GUIManager : Singleton<GUIManager>
    {
        public Camera guiCamera;
        public Texture offTexture;
        public Transform splashScreen;
        public Transform mainMenu;
        public Transform HUD;
        public GameObject loadingScreen;
        public UIErrorWindow errorWindow;
        public Button tutorialLobbyButton;
        public float fadeSpeed = 1.5f;
        /// <summary>
        /// Stays null until the first game start, and AdjustCameraClearFlags uses that null to tell
        /// menu mode from in-game mode.
        /// </summary>
        private Camera[] mainCamera;
        /// <summary>
        /// Filled with the GUICamera-tagged cameras by InitGameCameras, and like mainCamera it is
        /// null before the first game start.
        /// </summary>
        private Camera[] gameGuiCameras;

        /// <summary>
        /// The overlay that StartScene and EndScene fade; it is reset to opaque black with
        /// offTexture each time FindGUICameraAndTexture runs.
        /// </summary>
        private GUITexture mainGUITexture;
        /// <summary>
        /// Starts true so the first frames in the eSplashScreen state fade the black overlay out before any
        /// end-of-scene fade can begin.
        /// </summary>
        private bool sceneStarting = true;
        /// <summary>
        /// Set by Update on the first splash frame after the fade-in ends, and cleared by EndScene
        /// once the overlay is fully black.
        /// </summary>
        private bool sceneEnding;
        /// <summary>
        /// While true, Update re-activates the loading screen every frame; only
        /// StopForcePrintLoading hides it again.
        /// </summary>
        private bool forceShowLoading;
        private TriggerOnStart triggerOnStart;

        /// <summary>
        /// Runs GetComponent on each access and returns null when no HUD transform is assigned.
        /// </summary>
        public HUD Hud { get { return HUD == null ? null : HUD.GetComponent<HUD>(); } }

        #region Unity methods

        /// <summary>
        /// FindGUICameraAndTexture must run first, because the clear-flag setup and the overlay
        /// enable below both use guiCamera and mainGUITexture; mainCamera is still null here, so
        /// the clear flags become SolidColor.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            GameEvents.MainMenu += HandleMainMenu;
            GameEvents.GameStarted += HandleGameStart;
            GameEvents.GameUnloading += HandleGameUnload;
            GameEvents.GameDisconnected += HandleGameDisconnected;
            GameEvents.Exiting += HandleExiting;
            FindGUICameraAndTexture();
            AdjustCameraClearFlags();

            SetBackgroundColor(Color.white);

            // The overlay starts opaque over the splash screen so that StartScene has something to
            // fade out.
            this.mainGUITexture.enabled = true;
            if (splashScreen) splashScreen.gameObject.SetActive(true);
            if (mainMenu) mainMenu.gameObject.SetActive(false);
            if (HUD) HUD.gameObject.SetActive(false);
        }

        /// <summary>
        /// Unsubscribing keeps the static events from calling into a destroyed component.
        /// </summary>
        protected override void OnDestroy()
        {
            GameEvents.Exiting -= HandleExiting;
            GameEvents.GameDisconnected -= HandleGameDisconnected;

            GameEvents.GameUnloading -= HandleGameUnload;
            GameEvents.GameStarted -= HandleGameStart;
            GameEvents.MainMenu -= HandleMainMenu;

            base.OnDestroy();
        }

        #endregion

        private void HandleMainMenu()
        {
            // Fetched on every call; when no TriggerOnStart component is attached, the Play step
            // is skipped.
            triggerOnStart = GetComponent<TriggerOnStart>();

            if (triggerOnStart)
                triggerOnStart.Play(null);

            UnityEngine.SceneManagement.SceneManager.LoadScene("_lobby", UnityEngine.SceneManagement.LoadSceneMode.Single);

            if (this.mainGUITexture != null)
                this.mainGUITexture.enabled = false;

            this.splashScreen.gameObject.SetActive(false);
            this.HUD.gameObject.SetActive(false);
            SetBackgroundColor(Color.black);
            this.mainMenu.gameObject.SetActive(true);
        }

        /// <summary>
        /// InitGameCameras sets the backgrounds to white, and the black set below runs after it, so
        /// black is the colour that remains.
        /// </summary>
        private void HandleGameStart()
        {
            InitGameCameras();

            if (this.mainGUITexture != null)
                this.mainGUITexture.enabled = false;

            this.splashScreen.gameObject.SetActive(false);
            this.mainMenu.gameObject.SetActive(false);

            SetBackgroundColor(new Color(0.0f, 0.0f, 0.0f));

            this.HUD.gameObject.SetActive(true);
        }

        /// <summary>
        /// Each array is sized by a tag search, and index i only advances for live objects, so any
        /// unused slots stay null and are skipped by the null checks elsewhere.
        /// </summary>
        private void InitGameCameras()
        {
            mainCamera = new Camera[GameObject.FindGameObjectsWithTag("MainCamera").Length];
            gameGuiCameras = new Camera[GameObject.FindGameObjectsWithTag("GUICamera").Length];

            int i = 0;
            foreach (var mainCam in GameObject.FindGameObjectsWithTag("MainCamera"))
            {
                if (mainCam)
                {
                    mainCamera[i] = mainCam.GetComponent<Camera>();
                    i++;
                }
            }

            i = 0;
            foreach (var mainCam in GameObject.FindGameObjectsWithTag("GUICamera"))
            {
                if (mainCam)
                {
                    gameGuiCameras[i] = mainCam.GetComponent<Camera>();
                    i++;
                }
            }

            // mainCamera is now a non-null array, even with zero entries, so every GUI camera
            // switches to Depth clearing.
            AdjustCameraClearFlags();

            SetBackgroundColor(Color.white);
        }

        private void HandleGameDisconnected(bool error)
        {
            this.splashScreen.gameObject.SetActive(false);
            this.HUD.gameObject.SetActive(false);
            this.mainMenu.gameObject.SetActive(true);

            if (error)
            {
                // The title and text come from ExternalFilesManager tags; TriggerErrorMessage does
                // nothing when no error window is assigned.
                instance.TriggerErrorMessage(
                        ExternalFilesManager.FindTextFromTag("MAIN_MENU_DECO_TITLE_PLAYER"),
                        ExternalFilesManager.FindTextFromTag("MAIN_MENU_DECO_PLAYER"),
                        "OK");
            }
        }

        /// <summary>
        /// Only the panel visibility changes here; the overlay and camera colours stay as they are.
        /// </summary>
        private void HandleGameUnload()
        {
            this.splashScreen.gameObject.SetActive(false);
            this.HUD.gameObject.SetActive(false);
            this.mainMenu.gameObject.SetActive(true);
        }

        private void HandleExiting()
        {
            this.splashScreen.gameObject.SetActive(false);
            this.HUD.gameObject.SetActive(false);
            this.mainMenu.gameObject.SetActive(true);
        }

        /// <summary>
        /// Find the GUI camera and set up its fading texture.
        /// </summary>
        private void FindGUICameraAndTexture()
        {
            // When the camera is not assigned, or the one it pointed to was destroyed (a destroyed
            // Unity object compares equal to null), the first GUICamera-tagged object is used.
            if (guiCamera == null)
            {
                guiCamera = GameObject.FindGameObjectWithTag("GUICamera").GetComponent<Camera>();
            }

            GUILayer guiLocalLayer = guiCamera.gameObject.GetComponent<GUILayer>();
            if (guiLocalLayer == null)
            {
                guiCamera.gameObject.AddComponent<GUILayer>();
            }

            // A newly added texture starts disabled, while an existing one keeps its enabled
            // state; either way it is read back on the next line.
            if (guiCamera.gameObject.GetComponent<GUITexture>() == null)
            {
                mainGUITexture = guiCamera.gameObject.AddComponent<GUITexture>();
                this.mainGUITexture.enabled = false;
            }
            mainGUITexture = guiCamera.gameObject.GetComponent<GUITexture>();
            mainGUITexture.texture = offTexture;
            mainGUITexture.color = Color.black;

            // Sized to the screen in pixels at the time of the call, so the overlay covers the
            // whole view.
            mainGUITexture.pixelInset = new Rect(0, 0, Screen.width, Screen.height);
        }

        /// <summary>
        /// Set camera clear flags according to camera type.
        /// </summary>
        private void AdjustCameraClearFlags()
        {
            // Before game cameras are known, the GUI cameras clear to their solid background;
            // afterwards they clear only depth, so they draw on top of the game cameras' image.
            if (mainCamera == null)
            {
                guiCamera.clearFlags = CameraClearFlags.SolidColor;
                if (gameGuiCameras != null)
                {
                    foreach (var gameGuiCamera in gameGuiCameras)
                    {
                        if (gameGuiCamera)
                        {
                            gameGuiCamera.clearFlags = CameraClearFlags.SolidColor;
                        }
                    }
                }
            }
            else
            {
                guiCamera.clearFlags = CameraClearFlags.Depth;
                if (gameGuiCameras != null)
                {
                    foreach (var gameGuiCamera in gameGuiCameras)
                    {
                        if (gameGuiCamera)
                        {
                            gameGuiCamera.clearFlags = CameraClearFlags.Depth;
                        }
                    }
                }
            }
        }

        #region Loading handling

        /// <summary>
        /// Called by Unity after a scene loads, to pick up the new scene's GUI camera and overlay.
        /// </summary>
        private void OnLevelWasLoaded()
        {
            FindGUICameraAndTexture();
        }

        #endregion

        #region Scene fading

        /// <summary>
        /// Handle the GUITexture faded state regarding the current game state.
        /// </summary>
        void Update()
        {            
            // Fades only run in the eSplashScreen state: first the fade-in until it finishes, then, from
            // the next frame on, the fade-out on every frame.
            if (GameStateManager.instance.state == GameStateManager.EGameState.eSplashScreen)
            {
                if (sceneStarting)
                {
                    StartScene();
                    return;
                }
                else if (sceneEnding)
                {
                    EndScene();
                    return;
                }
                else
                    sceneEnding = true;
            }

            // This only ever turns the screen on; StopForcePrintLoading turns it off.
            if (forceShowLoading && loadingScreen)
            {
                loadingScreen.SetActive(forceShowLoading);
            }
        }

        /// <summary>
        /// Does nothing when no GUIManager instance exists.
        /// </summary>
        public static void ForcePrintLoading()
        {
            if (!Singleton<GUIManager>.instance)
                return;

            Singleton<GUIManager>.instance.forceShowLoading = true;
        }

        /// <summary>
        /// Clears the flag and hides the screen right away, without waiting for an Update.
        /// </summary>
        public static void StopForcePrintLoading()
        {
            if (!Singleton<GUIManager>.instance)
                return;

            Singleton<GUIManager>.instance.forceShowLoading = false;

            if (Singleton<GUIManager>.instance.loadingScreen)
                Singleton<GUIManager>.instance.loadingScreen.SetActive(false);
        }

        /// <summary>
        /// Set the cameras background color.
        /// </summary>
        private void SetBackgroundColor(Color color)
        {
            // Each camera array may still be null before the first game start, so each one is
            // checked on its own.
            if (guiCamera != null)
            {
                guiCamera.backgroundColor = color;
            }
            if (mainCamera != null)
            {
                foreach (var m_Camera in mainCamera)
                {
                    if (m_Camera)
                    {
                        m_Camera.backgroundColor = color;
                    }
                }
            }

            if (gameGuiCameras != null)
            {
                foreach (var gameGuiCamera in gameGuiCameras)
                {
                    if (gameGuiCamera)
                    {
                        gameGuiCamera.backgroundColor = color;
                    }
                }
            }
        }

        /// <summary>
        /// Flush opacity to have an alpha GUITexture.
        /// </summary>
        void FadeToClear()
        {
            // Color.Lerp clamps its factor to 0..1, so each frame moves a fixed share of the
            // remaining distance: at 60 fps with fadeSpeed 1.5 the factor is 0.025, alpha goes 1 →
            // 0.975 → 0.951, and it falls below 0.05 after about 118 frames, about two seconds.
            mainGUITexture.color = Color.Lerp(mainGUITexture.color, Color.clear, Time.deltaTime * fadeSpeed);
        }

        /// <summary>
        /// Add opacity to have an alpha GUITexture.
        /// </summary>
        void FadeToBlack()
        {
            mainGUITexture.color = Color.Lerp(mainGUITexture.color, Color.black, Time.deltaTime * fadeSpeed);
        }

        /// <summary>
        /// Manage UI on Game Start State.
        /// </summary>
        void StartScene()
        {
            FadeToClear();

            // Lerp only comes close to its target and never reaches it, so below 5% alpha the
            // overlay is snapped to clear and disabled, which ends the fade-in.
            if (mainGUITexture.color.a < 0.05f)
            {
                mainGUITexture.color = Color.clear;
                mainGUITexture.enabled = false;

                sceneStarting = false;
            }
        }

        /// <summary>
        /// Manage UI on End State.
        /// </summary>
        public void EndScene()
        {
            // Re-enabled because StartScene disabled it at the end of the fade-in.
            this.mainGUITexture.enabled = true;

            FadeToBlack();

            // Mirrors StartScene: the remaining gap to opaque shrinks by the same factor each
            // frame, and above 95% alpha the overlay snaps to black.
            if (mainGUITexture.color.a > 0.95f)
            {
                mainGUITexture.color = Color.black;

                // Once the state leaves eSplashScreen, Update stops running either fade.
                GameEvents.TriggerChangeGameState(GameStateManager.EGameState.eMainMenu);

                sceneEnding = false;
            }
        }

        #endregion

        #region GUI basic functions

        /// <summary>
        /// Displays the error message window.
        /// </summary>
        public void TriggerErrorMessage(string title, string message, string action)
        {
            // When no error window is assigned, the message is dropped without any notice.
            if (errorWindow)
            {
                errorWindow.TriggerError(title, message, action);
            }
        }

        /// <summary>
        /// The callbacks are stored on the window before it opens, and they replace any callbacks
        /// left from an earlier Ask.
        /// </summary>
        public void Ask(string title, string message, string yesLabel, string noLabel, bool player1, UIErrorWindow.SimpleEvent onValidate, UIErrorWindow.SimpleEvent onCancel)
        {
            if (errorWindow)
            {
                this.errorWindow.onCancel = onCancel;
                this.errorWindow.onValidate = onValidate;
                this.errorWindow.Ask(title, message, yesLabel, noLabel, player1);
            }
        }
        #endregion

        /// <summary>
        /// Invoking onClick runs the lobby button's listeners as if it had been clicked.
        /// </summary>
        public void StartStealthTutorial()
        {
            if (tutorialLobbyButton)
            {
                tutorialLobbyButton.onClick.Invoke();
            }
        }

        #region Trigger UI events

        public void TriggerMainMenu()
        {
            GUIEvents.TriggerMainMenu();
        }

        public void TriggerEnterOnline()
        {
            GUIEvents.TriggerEnterOnline();
        }

        public void TriggerExitOnline(bool error)
        {
            GUIEvents.TriggerExitOnline(error);
        }

        public void TriggerCreateGame()
        {
            GUIEvents.TriggerCreateGame();
        }

        public void TriggerJoinGame()
        {
            GUIEvents.TriggerJoinGame();
        }

        /// <summary>
        /// Only the local server player checks roles: each non-null player must have a role, and
        /// that role must differ from the previous player's. For example, Stealth then Hacker
        /// passes, while Stealth then Stealth, or any None, logs a warning and returns without
        /// starting.
        /// </summary>
        public void TriggerStartGame()
        {
            bool isServer = false;
            foreach (NetPlayer player in NetManager.instance.players)
            {
                if (player && player.isLocalPlayer && player.isServer)
                    isServer = true;
            }

            if (isServer)
            {
                NetPlayer.PCRole lastRole = NetPlayer.PCRole.None;
                foreach (NetPlayer player in NetManager.instance.players)
                {
                    if (player)
                    {
                        if (player.role == NetPlayer.PCRole.None || player.role == lastRole)
                        {
                            Debug.LogWarning("Missing role: a player may not being ready");
                            return;
                        }

                        lastRole = player.role;
                    }
                }
            }

            // A client's local player sends its ready too; the server's roles decide the start.
            GUIEvents.TriggerPlayGame();
        }

        public void TriggerChangeRole(NetPlayer.PCRole role)
        {
            GameEvents.TriggerChangeRole(role);
        }

        /// <summary>
        /// A false value from the toggle is ignored, so switching it off leaves the current role
        /// unchanged.
        /// </summary>
        public void TriggerChangeStealthRoleValue(bool state)
        {
            if (state)
                GameEvents.TriggerChangeRole(NetPlayer.PCRole.Stealth);
        }

        public void TriggerChangeHackerRoleValue(bool state)
        {
            if (state)
                GameEvents.TriggerChangeRole(NetPlayer.PCRole.Hacker);
        }

        public void TriggerChangeMissionSelected(int missionIndex)
        {
            GUIEvents.TriggerChangeSelectMission(missionIndex);
        }

        public void TriggerDebugMode()
        {
            GUIEvents.TriggerDebugMode();
        }
        #endregion
    }
}
