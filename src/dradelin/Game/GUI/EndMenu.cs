/*
 * Drives the end-of-mission screen: it fills in score, time, secret and role values, animates
 * counters and XP bars, updates character statistics and hands out rewards before unlocking the
 * buttons. Awake zeroes everything and hides the object, so the work starts in OnEnable, which
 * picks one of three paths: stealth tutorial, hacker tutorial, or a classic game where SetValues
 * fills static values and computes subTotal. Animation events then call EventCharScore, EventTime,
 * EventSecret and EventEnd in sequence, each starting counters that build on subTotal. EventEnd
 * starts the XP bars, whose callbacks OnLevelUp and OnProgressBarOver advance the level counters
 * and, once both bars finish, open the reward menu or enable the buttons. The fields score,
 * subTotal, tutoEnd, m_progressBarEnded and the two level counters carry state between these calls
 * and are reset on enable or disable.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using dradelin.Game.Networking;
using dradelin.Game.ExternalFiles;
using dradelin.Core;
using UnityEngine.UI;
using dradelin.Engine.Actors.PC;

namespace dradelin.Game.GUI
{
    /// <summary>
    /// Component that starts inactive because Awake deactivates it; each later activation reruns
    /// OnEnable, so all per-showing setup lives there and all clearing lives in OnDisable.
    /// </summary>
    [AddComponentMenu("xlDev/UI/Menu/End Menu")]
    public class EndMenu : MonoBehaviour
    {
        // An Anim for all menu components
        [Header("Animations")]
        public Animator endAnim;
        /// <summary>
        /// Only AnimLevelUp touches these two animators, setting their "Level Up" bool when the
        /// matching XP bar crosses a level.
        /// </summary>
        public Animator localPlayerAnim;
        public Animator otherPlayerAnim;

        /// <summary>
        /// Tags looked up through ExternalFilesManager.FindTextFromTag to produce the localized
        /// role names written into the role texts, both in the tutorial branches and in SetValues.
        /// </summary>
        [Header("Localization")]
        public string hackerLocTag;
        public string stealthLocTag;

        /// <summary>
        /// SetValues indexes slots 0 to 3 directly, without a length check, so in classic games
        /// this array and otherValuesText need at least four entries: data value with " GO", jail
        /// time as mm:ss, alert trigger count, failed hack count.
        /// </summary>
        [Header("UI Text references")]
        public UnityEngine.UI.Text[] localValuesText;                    // Text collection 
        public UnityEngine.UI.Text[] otherValuesText;                   // Text collection
        /// <summary>
        /// EventCharScore counts these from 0 up to each player's score; SetValues also writes the
        /// other player's score straight into otherTotalScoreText before the count starts.
        /// </summary>
        public UnityEngine.UI.Text[] localTotalScoreText;               // Text collection
        public UnityEngine.UI.Text[] otherTotalScoreText;               // Text collection
        /// <summary>
        /// Level texts are written in SetValues, again in EventCharScore, and on every level-up
        /// from the m_currentPlayerLevel and m_otherPlayerLevel counters, so they follow the XP bar
        /// animation.
        /// </summary>
        public UnityEngine.UI.Text[] localLevelText;                    // Text collection  
        public UnityEngine.UI.Text[] otherLevelText;                    // Text collection  
        public UnityEngine.UI.Text player1RoleText;
        public UnityEngine.UI.Text player2RoleText;
        /// <summary>
        /// Show "+ N xp", with a negative XP total clamped to 0, so a loss of XP appears as "+ 0
        /// xp".
        /// </summary>
        public UnityEngine.UI.Text localXPLabel;
        public UnityEngine.UI.Text otherXPLabel;
        /// <summary>
        /// Filled in SetValues from score.timerValue as mm:ss; for example 125 seconds gives 2
        /// minutes and 5 seconds, shown as "02:05".
        /// </summary>
        public UnityEngine.UI.Text timeText;                            // Time value
        public UnityEngine.UI.Text[] timeScoreText;                     // Time value score
        public UnityEngine.UI.Text secretText;                          // Secret value
        public UnityEngine.UI.Text[] secretScoreText;                   // Secret value score
        /// <summary>
        /// Shared target of three counters in sequence: 0 to subTotal, then subTotal plus the time
        /// bonus, then plus the secret bonus.
        /// </summary>
        public UnityEngine.UI.Text[] totalScoreText;                    // Text collection
        /// <summary>
        /// Shows the larger of the stored "BestScore" player preference and this game's total, once
        /// SetValues has updated the stored value.
        /// </summary>
        public UnityEngine.UI.Text bestScore;                           // Text of current total score
        public UnityEngine.UI.Text player1Name;
        public UnityEngine.UI.Text player2Name;
        public UnityEngine.UI.Text seedText;
        /// <summary>
        /// Buttons are switched through both enabled and interactable together in every method
        /// here; DisableAllbuttons runs on each enable and EnableAllbuttons or the tutorial
        /// branches turn them back on.
        /// </summary>
        [Header("UI buttons references")]
        public UnityEngine.UI.Button AButton;                           // End button
        public UnityEngine.UI.Button LeaderBoardButton;                 // Leaderboard button
        public UnityEngine.UI.Button RetryButton;                       // Retry button
        public UnityEngine.UI.Button BackButton;                        // Back (to lobby) button

        // The XP Bar displays used to the local player and the other one
        [Header("XP bars")]
        public UIXPBar localXPBar;                                      // The local player's level bar
        /// <summary>
        /// OnLevelUp and OnProgressBarOver receive a bar and tell local from other by comparing it
        /// against these two references; any other bar is ignored for rewards and XP saving.
        /// </summary>
        public UIXPBar otherXPBar;                                      // The other player's level bar
        // The two sounds
        [Header("Sounds")]
        public TriggerOnAction soundLevelUp;                          // Sound triggers when level Up
        public TriggerOnAction soundLineDisplay;                      // Sound trigger when a score line is displayed
        public TriggerOnAction soundScoreUp;                          // Sound trigger when score values start to go up
        public TriggerOnStop soundScoreUpEnd;                         // Sound trigger when the score up animation is ended
        /// <summary>
        /// Set by the first counter to start and cleared when any counter finishes, so parallel
        /// counters play the start sound once, while each finishing counter still plays the end
        /// sound.
        /// </summary>
        private bool soundScoreUpPlayed;

        /// <summary>
        /// Collects reward IDs through AddReward during the sequence; EnableRewardMenu shows it
        /// only when it reports something to print.
        /// </summary>
        [Header("Others")]
        public RewardMenu rewardMenu;

        /// <summary>
        /// Counter lengths in seconds: charScoreDuration for each player's own total,
        /// totalScoreDuration for the shared total, bonusScoreDuration for the time and secret
        /// bonus steps.
        /// </summary>
        [Header("Durations")]
        public float charScoreDuration = 1.2f;
        public float totalScoreDuration = 1.2f;
        public float bonusScoreDuration = 0.5f;

        /// <summary>
        /// During the hacker tutorial tutoDisabledGo objects are forced inactive every LateUpdate,
        /// while tutoEnabledGo objects are switched on once by EventCharScoreTuto.
        /// </summary>
        [Header("Tuto")]
        public GameObject[] tutoDisabledGo;
        public GameObject[] tutoEnabledGo;

        /// <summary>
        /// Assigned only in SetValues, so it is set only by the classic game path; the event
        /// methods bail out while it is missing.
        /// </summary>
        private ScoreManager score;                                 // We get score from score manager
        /// <summary>
        /// Sum of both players' scores, raised to 0 if negative, used as the base for the bonus
        /// counters. Example: local 300 and other -50 give 250; local -100 and other 20 give -80,
        /// stored as 0.
        /// </summary>
        private float subTotal;                                     // Value after counters finished their work
        private LeaderBoard leaderBoard;                            // Leader board component    

        // Reference to main menu 3d
        private MainMenu3D menu3D;

        // Local player level
        private int m_currentPlayerLevel = 0;
        // Other player level
        private int m_otherPlayerLevel = 0;

        /// <summary>
        /// Counts finished XP bars for this showing; reset in OnEnable, and the reward step opens
        /// when it reaches exactly 2, meaning both bars have reported.
        /// </summary>
        private int m_progressBarEnded = 0;

        /// <summary>
        /// Set only in OnEnable's hacker tutorial branch; EventEnd, CheckSpeSkills, OnLevelUp,
        /// UpdateGameWonData and BackToLobby check it alongside PlayerAccount's tutorial queries,
        /// so this showing keeps its tutorial handling independently of those queries.
        /// </summary>
        private bool tutoEnd = false;

        /// <summary>
        /// Written from outside this class; UpdateGameWonData uses it to choose between win and
        /// loss statistics, and CheckSpeSkills only runs when it is true.
        /// </summary>
        public bool gameWon
        {
            get;
            set;
        }

        /// <summary>
        /// Child component found in Awake with inactive children included, so it is found even
        /// though the menu is inactive at that point.
        /// </summary>
        public LeaderBoard LeaderBoard
        {
            get
            {
                return leaderBoard;
            }
        }

        /// <summary>
        /// Plays the line-display sound when its trigger is assigned; no other state changes.
        /// </summary>
        public void OnInfoLineDisplayed()
        {
            if (soundLineDisplay)
                soundLineDisplay.Play(soundLineDisplay.gameObject);
        }

        /// <summary>
        /// Does nothing unless a NetManager exists and this instance runs the server. The second
        /// state check rereads the state, so if the first trigger takes effect at once, a game in
        /// eGameEnd moves through eGameTerminate to eGameUnload in a single call before the
        /// disconnect event fires with false.
        /// </summary>
        public void Disconnect()
        {
            // Get net manager instnace
            NetManager netManager = NetManager.instance;
            if (netManager == null)
                return;

            // If we are the server
            if (!NetworkServer.active)
                return;

            // Terminate the game if end state
            if (Singleton<GameStateManager>.instance.state == GameStateManager.EGameState.eGameEnd)
                GameEvents.TriggerChangeGameState(GameStateManager.EGameState.eGameTerminate);

            // Unload game is termination
            if (Singleton<GameStateManager>.instance.state == GameStateManager.EGameState.eGameTerminate)
                GameEvents.TriggerChangeGameState(GameStateManager.EGameState.eGameUnload);

            // Forced disconenct
            GameEvents.TriggerGameDisconnected(false);

        }

        /// <summary>
        /// After a hacker tutorial end the session is disconnected first; then, if a first player
        /// slot exists, that player is asked to return to the lobby.
        /// </summary>
        public void BackToLobby()
        {
            if (tutoEnd) {
                Disconnect();
            }
            if (IsHost())
                NetManager.instance.players[0].OnBackToLobby();
        }

        /// <summary>
        /// Runs while the object is still active, caches the leaderboard, zeroes all displays and
        /// then hides the menu, so nothing shows until something activates it again.
        /// </summary>
        void Awake()
        {
            // Get leader board ref
            leaderBoard = gameObject.transform.GetComponentInChildren<LeaderBoard>(true);

            // We initialize texts
            Init();

            // Clears the sound guard so the first counter of the first showing plays its start
            // sound.
            soundScoreUpPlayed = false;

            gameObject.SetActive(false);
        }

        /// <summary>
        /// Clears the level-up state of both characters on the 3D menu, the local one first, then
        /// zeroes every text and XP bar so the next showing starts from 0.
        /// </summary>
        void OnDisable()
        {
            if (menu3D)
            {
                menu3D.LevelUp(true, false);
                menu3D.LevelUp(false, false);
            }
            Init();
        }

        /// <summary>
        /// The order matters: reset per-showing state, lock every button, then set the 3D menu.
        /// Update3DMenu runs before the hacker branch sets tutoEnd, so on this call it relies on
        /// PlayerAccount.IsTutorial alone.
        /// </summary>
        void OnEnable()
        {
            tutoEnd = false;
            m_progressBarEnded = 0;

            DisableAllbuttons();

            Update3DMenu();

            // Stealth tutorial: only the local character's name and the stealth role are shown,
            // and SetStealthTutoData moves straight on to the hacker tutorial.
            if (PlayerAccount.IsStealthTutorial ()) // Stealth tuto
            {
                if (player1RoleText)
                    player1RoleText.text = ExternalFilesManager.FindTextFromTag(stealthLocTag);

                if (player1Name)
                    player1Name.text = string.Format("{0}\n({1})",
                                                     PlayerAccount.GetSelectedCharacterLocal().name,
                                                     Singleton<PlayerAccount>.instance.localUsername);

                // Flips the tutorial flags, advances the game state, clicks the end button in code
                // and forces the loading display.
                SetStealthTutoData();
            }
            else if (PlayerAccount.IsHackerTutorial ()) // Hacker tuto
            {
                // Hacker tutorial: shows the hacker role and local name, blanks the seed, and
                // leaves the score and XP display to EventCharScoreTuto and OnProgressBarOver.
                if (player1RoleText)
                    player1RoleText.text = ExternalFilesManager.FindTextFromTag(hackerLocTag);

                if (player1Name)
                    player1Name.text = string.Format("{0}\n({1})",
                                                     PlayerAccount.GetSelectedCharacterLocal().name,
                                                     Singleton<PlayerAccount>.instance.localUsername);
                if (seedText)
                    seedText.text = string.Empty;

                // From here on EventEnd, CheckSpeSkills, OnLevelUp, UpdateGameWonData and
                // BackToLobby treat this showing as a tutorial end.
                tutoEnd = true;
                GUIManager.StopForcePrintLoading();
            }
            else // Classic game
            {
                // Classic game: the seed string comes from PlayerData, then SetValues terminates
                // the game state and fills every static value before the animation events arrive.
                if (seedText)
                    seedText.text = Singleton<PlayerData>.instance.PrintSeed();

                SetValues();
            }
        }

        /// <summary>
        /// Marks the stealth tutorial done and the hacker tutorial pending on the local character
        /// before anything else, so any listener of the button click invoked below already sees the
        /// new flags. Only AButton is left enabled, which is what allows the programmatic click.
        /// </summary>
        private void SetStealthTutoData()
        {
            // Set the tuto end menu data
            PlayerAccount.GetSelectedCharacterLocal().isStealthTuto = false;
            PlayerAccount.GetSelectedCharacterLocal().isHackerTuto = true;

            // Desable buttons
            if (LeaderBoardButton)
            {
                LeaderBoardButton.enabled = false;
                LeaderBoardButton.interactable = false;
            }

            if (AButton)
            {
                AButton.enabled = true;
                AButton.interactable = true;
            }

            if (BackButton)
            {
                BackButton.enabled = false;
                BackButton.interactable = false;
            }

            if (RetryButton)
            {
                RetryButton.enabled = false;
                RetryButton.interactable = false;
            }

            // Both checks guard against a missing state manager, and the second one rereads the
            // state, so a game in eGameStart can move through eGameEnd to eGameTerminate in one
            // pass if each trigger takes effect immediately.
            if (Singleton<GameStateManager>.instance != null 
                && Singleton<GameStateManager>.instance.state == GameStateManager.EGameState.eGameStart)
                GameEvents.TriggerChangeGameState(GameStateManager.EGameState.eGameEnd);

            // If we are ending the game
            if (Singleton<GameStateManager>.instance != null 
                && Singleton<GameStateManager>.instance.state == GameStateManager.EGameState.eGameEnd)
                GameEvents.TriggerChangeGameState(GameStateManager.EGameState.eGameTerminate);
        
            // Invoke the end button
            if (AButton)
                AButton.onClick.Invoke();

            // Leaves the loading display forced on after the click.
            GUIManager.ForcePrintLoading();
        }

        /// <summary>
        /// Called from EventCharScoreTuto in the hacker tutorial. It fills the local bar, labels
        /// the local level "Level 0" and locks every button; OnProgressBarOver later relabels to
        /// "Level 1" and reopens the end and back buttons.
        /// </summary>
        private void SetHackerTutoData()
        {
            // Display progress bar at third level
            if (localXPBar)
                localXPBar.FullFillProgressBar(3f);

            // The string "Level " + 0 yields "Level 0".
            SetTextCollection(localLevelText, "Level " + 0);

            // Desable buttons
            if (LeaderBoardButton)
            {
                LeaderBoardButton.enabled = false;
                LeaderBoardButton.interactable = false;
            }

            if (AButton)
            {
                AButton.enabled = false;
                AButton.interactable = false;
            }

            if (BackButton)
            {
                BackButton.enabled = false;
                BackButton.interactable = false;
            }

            if (RetryButton)
            {
                RetryButton.enabled = false;
                RetryButton.interactable = false;
            }

            if (Singleton<GameStateManager>.instance != null 
                && Singleton<GameStateManager>.instance.state == GameStateManager.EGameState.eGameStart)
                GameEvents.TriggerChangeGameState(GameStateManager.EGameState.eGameEnd);

            // If we are ending the game
            if (Singleton<GameStateManager>.instance != null 
                && Singleton<GameStateManager>.instance.state == GameStateManager.EGameState.eGameEnd)
                GameEvents.TriggerChangeGameState(GameStateManager.EGameState.eGameTerminate);
        }

        /// <summary>
        /// Start runs once, after the first OnEnable, so on the first showing the 3D menu state is
        /// applied a second time through the same method.
        /// </summary>
        void Start()
        {
            Update3DMenu();
        }

        /// <summary>
        /// Caches menu3D from the parent HUD the first time one is found and retries on later calls
        /// while it is still missing; with no HUD parent the 3D menu is simply left alone.
        /// </summary>
        private void Update3DMenu()
        {
            if (!menu3D && GetComponentInParent<HUD>())
                menu3D = GetComponentInParent<HUD>().menu3D;

            if (menu3D)
            {
                // Tutorial showings, including a hacker tutorial end marked by tutoEnd, use the
                // tutorial variant of the 3D end menu.
                if (PlayerAccount.IsTutorial() || tutoEnd)
                    menu3D.ChangeMenuState(MainMenu3D.Menu3DState.EndMenuTuto);
                else
                    menu3D.ChangeMenuState(MainMenu3D.Menu3DState.EndMenu);
            }
        }

        /// <summary>
        /// This event is fired before any other in the score sequence
        /// </summary>
        public void EventCharScore()
        {
            // In tutorials this event hands over to EventCharScoreTuto, which in the hacker
            // tutorial shows tutorial objects and sets up the fixed XP bar display.
            if (PlayerAccount.IsTutorial())
            {
                EventCharScoreTuto();
                return;
            }

            // Safe check
            if (localTotalScoreText == null || localTotalScoreText.Length < 1 || 
                otherTotalScoreText == null || otherTotalScoreText.Length < 1 || 
                !score)
                return;

            // Without the local bar nothing below runs, including the counters and level texts.
            if (!localXPBar)
                return;

            // Increment both score using The UI TEXT NUMBER ITERATOR ( :facepalm: )
            StartCoroutine(GraduallyUpgradeScore(localTotalScoreText, 0, score.LocalPlayerScore, charScoreDuration));
            // The three counters run in parallel coroutines: each player's total from 0 to their
            // score, and the shared total from 0 to subTotal. Only the first one to start plays
            // the start sound.
            StartCoroutine(GraduallyUpgradeScore(otherTotalScoreText, 0, score.OtherPlayerScore, charScoreDuration));
        
            // Increment total score
            StartCoroutine(GraduallyUpgradeScore(totalScoreText, 0, subTotal, totalScoreDuration));

            // Snapshots both levels as counters; OnLevelUp uses the current value to look up the
            // reward and then increments it, so the level texts follow the bar animation.
            m_currentPlayerLevel = PlayerAccount.GetCurrentCharacterLevel();
            m_otherPlayerLevel = PlayerAccount.GetOtherCharacterLevel();

            // Set player levels
            SetTextCollection(localLevelText, "Level " + PlayerAccount.GetCurrentCharacterLevel().ToString());
            SetTextCollection(otherLevelText, "Level " + PlayerAccount.GetOtherCharacterLevel().ToString());

            // Both XP labels are written again in EventEnd with the same values.
            if (localXPLabel)
                localXPLabel.text = "+ " + Mathf.Clamp(ScoreManager.GetLocalPlayerTotalXP(), 0, int.MaxValue).ToString() + " xp";
            if (otherXPLabel)
                otherXPLabel.text = "+ " + Mathf.Clamp(ScoreManager.GetOtherPlayerTotalXP(), 0, int.MaxValue).ToString() + " xp";

            PlayerAccount.GetXPToLevelUp(PlayerAccount.GetCurrentCharacterLevel());

            // Set progress bars
            float playerLevelProgress = PlayerAccount.GetCurrentLevelXPFromXP(PlayerAccount.GetCurrentCharacterTotalXP());
            // Places the bar at the character's XP within the current level before EventEnd
            // animates the gained XP on top of it.
            localXPBar.SetDefaultValue(playerLevelProgress, PlayerAccount.GetCurrentCharacterLevel());

            PlayerAccount.GetXPToLevelUp(PlayerAccount.GetOtherCharacterLevel());

            float otherLevelProgress = PlayerAccount.GetCurrentLevelXPFromXP(PlayerAccount.GetOtherCharacterTotalXP());
            otherXPBar.SetDefaultValue(otherLevelProgress, PlayerAccount.GetOtherCharacterLevel());
        }

        /// <summary>
        /// This event is fired by the UI animation when counters for timer needs to be called
        /// </summary>
        public void EventTime()
        {
            // Tutorials have no time bonus step.
            if (PlayerAccount.IsTutorial())
                return;

            if (totalScoreText == null || totalScoreText.Length < 1 || !score)
                return;

            // If time bonus is 0 don't make any counter
            if (ScoreManager.GetTimeBonus() == 0)
                return;

            // Stopping every coroutine halts the counters still running from EventCharScore so
            // only one counter writes totalScoreText. Stopped counters never reach their end step,
            // so their final value and end sound are skipped and soundScoreUpPlayed stays as it
            // was.
            StopAllCoroutines();
            // Example: subTotal 250 and time bonus 100 count the total from 250 to 350 over
            // bonusScoreDuration.
            StartCoroutine(GraduallyUpgradeScore(totalScoreText, subTotal, subTotal + ScoreManager.GetTimeBonus(), bonusScoreDuration));
        }

        /// <summary>
        /// This event is fired by the UI animation when counters for secrets needs to be called
        /// </summary>
        public void EventSecret()
        {
            if (PlayerAccount.IsTutorial())
                return;

            if (totalScoreText == null || totalScoreText.Length < 1 || !score)
                return;

            // If secret bonus is 0 don't make any counter
            if (ScoreManager.GetSecretBonus() == 0)
                return;

            // Same stop-and-restart pattern as EventTime, so a still-running time counter is cut
            // off here.
            StopAllCoroutines();
            // Starts after the time bonus whether or not EventTime counted it. Example: subTotal
            // 250, time bonus 100, secret bonus 40 counts from 350 to 390; with a zero time bonus
            // it counts from 250 to 290.
            StartCoroutine(GraduallyUpgradeScore(totalScoreText, subTotal + ScoreManager.GetTimeBonus(), subTotal + ScoreManager.GetTimeBonus() + ScoreManager.GetSecretBonus(), bonusScoreDuration));
        }

        /// <summary>
        /// Final step of the sequence. Statistics are updated and saved before CheckSpeSkills reads
        /// them, then the XP bars start, which later drive OnLevelUp and OnProgressBarOver, and
        /// finally the mark animation and the leaderboard entry.
        /// </summary>
        public void EventEnd()
        {
            if (PlayerAccount.IsTutorial() || tutoEnd)
            {
                EventEndTuto();
                return;
            }

            if (localXPLabel)
                localXPLabel.text = "+ " + Mathf.Clamp(ScoreManager.GetLocalPlayerTotalXP(), 0, int.MaxValue).ToString() + " xp";
            if (otherXPLabel)
                otherXPLabel.text = "+ " + Mathf.Clamp(ScoreManager.GetOtherPlayerTotalXP(), 0, int.MaxValue).ToString() + " xp";

            // Must run before CheckSpeSkills, which reads the mission-won counts this method has
            // just incremented.
            UpdateGameWonData();
            CheckSpeSkills();

            // Anim player level progress bar
            if (localXPBar)
                localXPBar.AddXP(ScoreManager.GetLocalPlayerTotalXP());

            // Anim other level progress bar
            if (otherXPBar)
                otherXPBar.AddXP(ScoreManager.GetOtherPlayerTotalXP());

            // The notation is converted to an int and passed to the end animator as its "Mark"
            // parameter.
            int value = (int)ScoreManager.GetNotation();

            // Get notation value and pass it to the anim
            if (endAnim)
                endAnim.SetInteger("Mark", value);

            // ChangeCharacterAnim receives false only when the mark value is 7, and true for every
            // other value.
            if (menu3D)
                menu3D.ChangeCharacterAnim(value != 7);
            
            // Adding value at the leaderboard
            if (leaderBoard)
                leaderBoard.AddEntry(score.totalScore.ToString(), Singleton<PlayerData>.instance.playerName, Singleton<PlayerData>.instance.otherPlayerName);
        }

        /// <summary>
        /// In the stealth tutorial the character score step does nothing; in the hacker tutorial it
        /// activates every assigned tutoEnabledGo object, skipping empty slots, and sets up the
        /// fixed tutorial display.
        /// </summary>
        private void EventCharScoreTuto()
        {
            if (PlayerAccount.IsStealthTutorial()) // Stealth tuto
            {
                return;
            }
            else if (PlayerAccount.IsHackerTutorial()) // Hacker tuto
            {
                if (tutoEnabledGo != null)
                    foreach (GameObject go in tutoEnabledGo)
                    {
                        if (go != null)
                            go.SetActive(true);
                    }

                SetHackerTutoData();
            }
        }

        /// <summary>
        /// In the stealth tutorial this writes the same flag change that SetStealthTutoData already
        /// made: stealth done, hacker pending.
        /// </summary>
        private void EventEndTuto()
        {
            if (PlayerAccount.IsStealthTutorial()) // Stealth tuto
            {
                PlayerAccount.GetSelectedCharacterLocal().isStealthTuto = false;
                PlayerAccount.GetSelectedCharacterLocal().isHackerTuto = true;
            }
        }

        /// <summary>
        /// Records the outcome on both selected characters, with the opposite role going to the
        /// other character: a local stealth win adds a stealth win locally and a hacker win to the
        /// other. Losses only touch the lost counters. The result is saved at the end.
        /// </summary>
        private void UpdateGameWonData ()
        {
            if (PlayerAccount.GetSelectedCharacterLocal() == null)
                return;
            if (PlayerAccount.IsTutorial() || tutoEnd)
                return;
            PCController pc = PlayerData.GetLocalPlayer ();
            if (!pc)
                return;

            // The local side is the stealth player when the local PC is the registered stealth PC;
            // otherwise it is counted as the hacker.
            bool isLocalStealth = pc == PlayerData.stealth;
            PlayerAccount.Character charLocal = PlayerAccount.GetSelectedCharacterLocal();
            PlayerAccount.Character charOther = PlayerAccount.GetSelectedCharacterOther();
            if (gameWon)
            {
                if (isLocalStealth)
                {
                    charLocal.missionsWonAsStealth++;
                    charOther.missionsWonAsHacker++;
                }
                else
                {
                    charLocal.missionsWonAsHacker++;
                    charOther.missionsWonAsStealth++;
                }

                if (Singleton<PlayerData>.instance.currentMissionType == PlayerData.MissionType.StoryMissionP1)
                {
                    // The local character is credited with a P1 story mission when playing on one
                    // machine or when the local PC's Ai reports isServer. The credited character's
                    // normal-win streak resets to 0 while the other's grows by one.
                    if ((!PlayerData.IsLocalMultiplayer() && pc.Ai && pc.Ai.isServer) || PlayerData.IsLocalMultiplayer())
                    {
                        charLocal.storyMissionsWon++;
                        charLocal.consecutiveNormalMissionsWon = 0;
                        charOther.consecutiveNormalMissionsWon++;
                    }
                    else
                    {
                        charOther.storyMissionsWon++;
                        charOther.consecutiveNormalMissionsWon = 0;
                        charLocal.consecutiveNormalMissionsWon++;
                    }
                }
                else if (Singleton<PlayerData>.instance.currentMissionType == PlayerData.MissionType.StoryMissionP2)
                {
                    // For P2 story missions the credit is reversed: on one machine or on the
                    // server side the other character gets the story win and the streak reset.
                    if ((!PlayerData.IsLocalMultiplayer() && pc.Ai && pc.Ai.isServer) || PlayerData.IsLocalMultiplayer())
                    {
                        charOther.storyMissionsWon++;
                        charOther.consecutiveNormalMissionsWon = 0;
                        charLocal.consecutiveNormalMissionsWon++;
                    }
                    else
                    {
                        charLocal.storyMissionsWon++;
                        charLocal.consecutiveNormalMissionsWon = 0;
                        charOther.consecutiveNormalMissionsWon++;
                    }
                }
                else
                {
                    // Non-story wins extend both characters' normal-mission streaks.
                    charLocal.consecutiveNormalMissionsWon++;
                    charOther.consecutiveNormalMissionsWon++;
                }
            }
            else
            {
                if (isLocalStealth)
                {
                    charLocal.missionsLostAsStealth++;
                    charOther.missionsLostAsHacker++;
                }
                else
                {
                    charLocal.missionsLostAsHacker++;
                    charOther.missionsLostAsStealth++;
                }
            }

            // Saves the local character, passing whether the game is local multiplayer.
            PlayerAccount.SaveLocalCharacter(PlayerData.IsLocalMultiplayer());
        }

        /// <summary>
        /// Runs only for won, non-tutorial games. Player 1 uses the local character's win count for
        /// player 1's role. Example: player 1 is stealth with 5 stealth wins, so
        /// UnlockSpeSkills(true, 5) is called. AddReward ignores negative results.
        /// </summary>
        public void CheckSpeSkills()
        {
            if (PlayerAccount.IsTutorial() || tutoEnd)
                return;
            if (!gameWon)
                return;

            bool isP1Stealth = PlayerData.GetPlayer1() == PlayerData.stealth;
            int p1SpeSkillValue = isP1Stealth ? PlayerAccount.GetSelectedCharacterLocal().missionsWonAsStealth : PlayerAccount.GetSelectedCharacterLocal().missionsWonAsHacker;
            AddReward(PlayerAccount.UnlockSpeSkills(isP1Stealth, p1SpeSkillValue), true);

            if (PlayerData.IsLocalMultiplayer()) {
                // On one machine the role is flipped for player 2, who is credited from the other
                // character's win count in that role through UnlockSpeSkillsP2.
                isP1Stealth = !isP1Stealth;
                int p2SpeSkillValue = isP1Stealth ? PlayerAccount.GetSelectedCharacterOther().missionsWonAsStealth : PlayerAccount.GetSelectedCharacterOther().missionsWonAsHacker;
                AddReward(PlayerAccount.UnlockSpeSkillsP2(isP1Stealth, p2SpeSkillValue), false);
            }
        }

        /// <summary>
        /// Called per level crossed. The reward is looked up with the level before incrementing.
        /// Example: local level 4 calls UnlockOnLevelUp(4), the counter becomes 5 and the text
        /// reads "Level 5". The other player's reward is granted only on one machine, but their
        /// counter advances either way.
        /// </summary>
        public void OnLevelUp(UIXPBar xpBar)
        {
            if (PlayerAccount.IsTutorial() || tutoEnd)
                return;

            if (!xpBar)
                return;

            if (xpBar == localXPBar)
            {
                Debug.Log("LOCAL LVL UP");

                if (menu3D)
                    menu3D.LevelUp(true, true);
                AnimLevelUp(true, true);

                AddReward(PlayerAccount.UnlockOnLevelUp(m_currentPlayerLevel), true);
                m_currentPlayerLevel++;

                if (soundLevelUp)
                    soundLevelUp.Play(soundLevelUp.gameObject);
            }
            else if (xpBar == otherXPBar)
            {
                Debug.Log("OTHER LVL UP");

                if (menu3D)
                    menu3D.LevelUp(false, true);
                AnimLevelUp(false, true);

                if (PlayerData.IsLocalMultiplayer())
                    AddReward(PlayerAccount.UnlockOnLevelUpP2(m_otherPlayerLevel), false);
                m_otherPlayerLevel++;

                if (soundLevelUp)
                    soundLevelUp.Play(soundLevelUp.gameObject);
            }

            // Set player levels
            SetTextCollection(localLevelText, "Level " + m_currentPlayerLevel.ToString());
            SetTextCollection(otherLevelText, "Level " + m_otherPlayerLevel.ToString());
        }

        /// <summary>
        /// In the hacker tutorial this is the end of the sequence. The reward menu or
        /// EnableAllbuttons runs first, and the explicit button settings after it override them:
        /// end and back are on, leaderboard and retry are off. Then both tutorial flags are
        /// cleared.
        /// </summary>
        public void OnProgressBarOver(UIXPBar xpBar)
        {
            if (PlayerAccount.IsHackerTutorial()) // Hacker tuto
            {
                SetTextCollection(localLevelText, "Level " + 1);

                // Requires the local character to have at least one unlocked item; the first one
                // is offered as the tutorial reward.
                AddReward(PlayerAccount.GetSelectedCharacterLocal().unlockedItems[0], true);

                EnableRewardMenu();

                // Enable buttons
                if (LeaderBoardButton)
                {
                    LeaderBoardButton.enabled = false;
                    LeaderBoardButton.interactable = false;
                }

                if (AButton)
                {
                    AButton.enabled = true;
                    AButton.interactable = true;
                }

                if (BackButton)
                {
                    BackButton.enabled = true;
                    BackButton.interactable = true;
                }

                if (RetryButton)
                {
                    RetryButton.enabled = false;
                    RetryButton.interactable = false;
                }

                PlayerAccount.GetSelectedCharacterLocal().isStealthTuto = false;
                PlayerAccount.GetSelectedCharacterLocal().isHackerTuto = false;

                return;
            }
            else if (PlayerAccount.IsStealthTutorial())
                return;

            // The XP is committed once per finished bar: always for the local bar, and for the
            // other bar only on one machine. The reward step waits for the second call, so one bar
            // alone never unlocks the buttons.
            if (!xpBar)
                return;

            m_progressBarEnded++;

            if (xpBar == localXPBar)
                PlayerAccount.UpdateCharacterXP(Mathf.Clamp(ScoreManager.GetLocalPlayerTotalXP(), 0, int.MaxValue), true);
            if (xpBar == otherXPBar && PlayerData.IsLocalMultiplayer())
                PlayerAccount.UpdateCharacterXP(Mathf.Clamp(ScoreManager.GetOtherPlayerTotalXP(), 0, int.MaxValue), false);

            if (m_progressBarEnded == 2)
                EnableRewardMenu();
        }

        /// <summary>
        /// Falls back to enabling the buttons when there is no reward menu or nothing to print;
        /// otherwise the menu is shown and the buttons wait for EndReward.
        /// </summary>
        public void EnableRewardMenu()
        {
            if (!rewardMenu || !rewardMenu.HasSkillToPrint())
                EnableAllbuttons();
            else
                rewardMenu.gameObject.SetActive(true);
        }

        /// <summary>
        /// Hides the reward menu at once and enables the buttons two frames later through
        /// EndRewardroutine. It runs as a coroutine on this component, so StopAllCoroutines here
        /// would cancel it.
        /// </summary>
        public void EndReward()
        {
            if (rewardMenu)
                rewardMenu.gameObject.SetActive(false);

            StartCoroutine(EndRewardroutine());
        }

        /// <summary>
        /// Yields two frames before enabling the buttons.
        /// </summary>
        private IEnumerator EndRewardroutine()
        {
            yield return null;
            yield return null;
            EnableAllbuttons();
        }

        /// <summary>
        /// A negative ID means there is nothing to grant, so the call is skipped; otherwise the ID
        /// goes to player 1's or player 2's list.
        /// </summary>
        private void AddReward(int rewardID, bool isP1)
        {
            if (!rewardMenu || rewardID < 0)
                return;

            if (isP1)
                rewardMenu.AddToP1(rewardID);
            else
                rewardMenu.AddToP2(rewardID);
        }

        /// <summary>
        /// Coroutine counter iterator on UI text collection
        /// </summary>
        /// <param name="texts">Collection to update</param>
        /// <param name="startValue">Initial value</param>
        /// <param name="endValue">Final value</param>
        /// <param name="duration">Counter duration in seconds</param>
        /// <returns>IEnumerator for yielding</returns>
        private IEnumerator GraduallyUpgradeScore(UnityEngine.UI.Text[] texts, float startValue, float endValue, float duration)
        {
            // Writes the truncated linear interpolation each frame. Example: 0 to 250 over 1.2
            // seconds shows 125 at 0.6 seconds. After the loop the exact endValue is written as a
            // float string, and a zero or negative duration skips the loop. The texts array must
            // be non-null for the foreach loops.
            float timer = 0f;

            // Plays the start sound only if no other counter has started one since the last end.
            OnScoreUpSound();

            while (timer < duration)
            {
                // Set current value of counter
                foreach (UnityEngine.UI.Text t in texts)
                    if (t)
                        t.text = ((int)Mathf.Lerp(startValue, endValue, timer / duration)).ToString();

                // Tick timer
                timer += Time.deltaTime;

                // Wait for next frame
                yield return null;
            }

            // Dirty but shrugUwu
            // Set final value at last and return after it so the
            // sequence can continue
            foreach (UnityEngine.UI.Text t in texts)
                if (t)
                    t.text = endValue.ToString();

            // Every counter that runs to completion clears the guard and plays the end sound, even
            // when several counters overlap.
            OnScoreUpEndSound();

            // Waits one more frame before the coroutine ends.
            yield return null;
        }

        /// <summary>
        /// Guard used by all counters: the first to start sets it and plays the sound, the rest
        /// return.
        /// </summary>
        private void OnScoreUpSound()
        {
            if (soundScoreUpPlayed)
                return;

            soundScoreUpPlayed = true;

            if (soundScoreUp)
                soundScoreUp.Play(soundScoreUp.gameObject);
        }

        /// <summary>
        /// Clearing the flag lets the next counter started afterwards play the start sound again.
        /// </summary>
        private void OnScoreUpEndSound()
        {
            soundScoreUpPlayed = false;

            if (soundScoreUpEnd)
                soundScoreUpEnd.Play(soundScoreUpEnd.gameObject);
        }

        /// <summary>
        /// True whenever a NetManager exists with a non-null first player slot. BackToLobby and
        /// OnRetryButtonPressed check only this before calling into players[0].
        /// </summary>
        private bool IsHost()
        {
            return NetManager.instance && NetManager.instance.players != null && NetManager.instance.players.Length > 0 && NetManager.instance.players[0] != null;
        }

        /// <summary>
        /// End, retry and back are enabled only when IsHost holds, while the leaderboard needs no
        /// host. Leaderboard and retry stay off in tutorials.
        /// </summary>
        public void EnableAllbuttons()
        {
            if (AButton && IsHost())
            {
                AButton.interactable = true;
                AButton.enabled = true;
            }

            if (LeaderBoardButton && !PlayerAccount.IsTutorial ())
            {
                LeaderBoardButton.interactable = true;
                LeaderBoardButton.enabled = true;
            }

            if (RetryButton && IsHost() && !PlayerAccount.IsTutorial ())
            {
                RetryButton.interactable = true;
                RetryButton.enabled = true;
            }

            if (BackButton && IsHost()) {
                BackButton.interactable = true;
                BackButton.enabled = true;
            }
        }

        /// <summary>
        /// Locks every assigned button regardless of host or tutorial state; OnEnable calls this
        /// before choosing a path.
        /// </summary>
        public void DisableAllbuttons()
        {
            if (AButton)
            {
                AButton.interactable = false;
                AButton.enabled = false;
            }

            if (LeaderBoardButton)
            {
                LeaderBoardButton.interactable = false;
                LeaderBoardButton.enabled = false;
            }

            if (RetryButton)
            {
                RetryButton.interactable = false;
                RetryButton.enabled = false;
            }

            if (BackButton)
            {
                BackButton.interactable = false;
                BackButton.enabled = false;
            }
        }

        /// <summary>
        /// Retry is refused for tutorials and requires a first player slot.
        /// </summary>
        public void OnRetryButtonPressed()
        {
            if (PlayerAccount.IsTutorial() || tutoEnd)
                return;

            if (IsHost())
                NetManager.instance.players[0].OnRetry();
        }

        /// <summary>
        /// Runs after the frame's updates and animation, so during the hacker tutorial any
        /// tutoDisabledGo object switched on earlier in the frame is switched off again before
        /// rendering.
        /// </summary>
        protected void LateUpdate()
        {
            if (PlayerAccount.IsHackerTutorial() && tutoDisabledGo != null)
                foreach (GameObject go in tutoDisabledGo)
                {
                    if (go != null)
                        go.SetActive(false);
                }
        }

        /// <summary>
        /// Initialize all UI text to 0
        /// </summary>
        private void Init()
        {
            // Called from Awake and OnDisable. It writes "0" to every value and score text and
            // resets both XP bars to zero progress at level 0; the role, name, seed and level
            // texts are left as they were.
            if (timeText)
                timeText.text = "0";
            if (secretText)
                secretText.text = "0";
            if (bestScore)
                bestScore.text = "0";

            SetTextCollection(otherValuesText, "0");
            SetTextCollection(localValuesText, "0");
            SetTextCollection(otherTotalScoreText, "0");
            SetTextCollection(localTotalScoreText, "0");
            SetTextCollection(timeScoreText, "0");
            SetTextCollection(secretScoreText, "0");
            SetTextCollection(totalScoreText, "0");

            if (localXPBar != null)
                localXPBar.SetDefaultValue(0f, 0);
            if (otherXPBar != null)
                otherXPBar.SetDefaultValue(0f, 0);
        }

        /// <summary>
        /// Set all value by using score for data base
        /// </summary>
        private void SetValues()
        {
            // Stop the game
            GameEvents.TriggerChangeGameState(GameStateManager.EGameState.eGameTerminate);

            // Capture score instance
            score = Singleton<ScoreManager>.instance;

            // On one machine only the character name is shown; online the name is followed on a
            // new line by the account username in parentheses.
            if (player1Name)
                player1Name.text = PlayerData.IsLocalMultiplayer () ? 
                    PlayerAccount.GetSelectedCharacterLocal().name : 
                        string.Format("{0}\n({1})",
                        PlayerAccount.GetSelectedCharacterLocal().name,
                        Singleton<PlayerAccount>.instance.localUsername);

            if (player2Name)
                player2Name.text = PlayerData.IsLocalMultiplayer () ? 
                    PlayerAccount.GetSelectedCharacterOther().name : 
                        string.Format("{0}\n({1})",
                        PlayerAccount.GetSelectedCharacterOther ().name, 
                        Singleton<PlayerAccount>.instance.otherUsername);

            // Names are filled in even without a score manager; everything after this needs it.
            if (score == null)
                return;

            // Level labels are shown before EventCharScore rewrites them from the same
            // PlayerAccount values.
            SetTextCollection(localLevelText, "Level " + PlayerAccount.GetCurrentCharacterLevel().ToString());
            SetTextCollection(otherLevelText, "Level " + PlayerAccount.GetOtherCharacterLevel().ToString());

            // Slots 0 to 3 are indexed directly, so shorter arrays throw here.
            if (localValuesText[0] != null)
                localValuesText[0].text = ScoreManager.GetLocalPlayerScore().dataValue.ToString() + " GO";

            if (otherValuesText[0] != null)
                otherValuesText[0].text = ScoreManager.GetOtherPlayerScore().dataValue.ToString() + " GO";

            if (localValuesText[1] != null)
            {
                // Jail time in seconds is split into minutes and seconds. Example: 75 gives
                // "01:15".
                int minutes = ScoreManager.GetLocalPlayerScore().jailTimeValue / 60;
                int seconds = ScoreManager.GetLocalPlayerScore().jailTimeValue % 60;

                localValuesText[1].text = string.Format("{0:00}", minutes) + ":" + string.Format("{0:00}", seconds);
            }

            if (otherValuesText[1] != null)
            {
                int minutes = ScoreManager.GetOtherPlayerScore().jailTimeValue / 60;
                int seconds = ScoreManager.GetOtherPlayerScore().jailTimeValue % 60;

                otherValuesText[1].text = string.Format("{0:00}", minutes) + ":" + string.Format("{0:00}", seconds);
            }

            if (localValuesText[2] != null)
                localValuesText[2].text = ScoreManager.GetLocalPlayerScore().alertTriggerValue.ToString();

            if (otherValuesText[2] != null)
                otherValuesText[2].text = ScoreManager.GetOtherPlayerScore().alertTriggerValue.ToString();

            if (localValuesText[3] != null)
                localValuesText[3].text = ScoreManager.GetLocalPlayerScore().failedHackValue.ToString();

            if (otherValuesText[3] != null)
                otherValuesText[3].text = ScoreManager.GetOtherPlayerScore().failedHackValue.ToString();

            // The first game stores its total. Later games replace the stored value only if theirs
            // is higher, otherwise the stored value is shown. Example: stored 900 and total 750
            // show 900.
            if (!PlayerPrefs.HasKey("BestScore"))
            {
                PlayerPrefs.SetInt("BestScore", score.totalScore);

                if (bestScore)
                    bestScore.text = score.totalScore.ToString();
            }
            else if (PlayerPrefs.GetInt("BestScore") < score.totalScore)
            {
                PlayerPrefs.SetInt("BestScore", score.totalScore);

                if (bestScore)
                    bestScore.text = score.totalScore.ToString();
            }
            else if (PlayerPrefs.HasKey("BestScore") && bestScore)
                bestScore.text = PlayerPrefs.GetInt("BestScore").ToString();

            // Set total text
            SetTextCollection(otherTotalScoreText, score.OtherPlayerScore.ToString());

            // Set sub total
            subTotal = score.OtherPlayerScore + score.LocalPlayerScore;

            // A negative combined score is floored at 0 so the counters never start below zero.
            if (subTotal < 0)
                subTotal = 0;

            // Set time and score
            int minutesTime = score.timerValue / 60;
            // Split the same way as jail time into two-digit minutes and seconds.
            int secondsTime = score.timerValue % 60;

            if (timeText)
                timeText.text = string.Format("{0:00}", minutesTime) + ":" + string.Format("{0:00}", secondsTime);

            // Bonus texts show the final bonus values at once; only totalScoreText is animated.
            SetTextCollection(timeScoreText, ScoreManager.GetTimeBonus().ToString());

            // Set secret and score
            if (secretText)
                secretText.text = score.secretValue.ToString() + "/" + Singleton<ObjectiveManager>.instance.nbSecret;

            // The secret text above pairs the secrets found with the count from ObjectiveManager,
            // as "found/total".
            SetTextCollection(secretScoreText, ScoreManager.GetSecretBonus().ToString());

            // Set localization before anim
            if (player1RoleText)
            {
                // Player 1's role text describes the local side and player 2's the opposite role,
                // chosen by whether the local PC is the stealth PC.
                if (PlayerData.stealth == PlayerData.GetLocalPlayer())
                    player1RoleText.text = ExternalFilesManager.FindTextFromTag(stealthLocTag);
                else
                    player1RoleText.text = ExternalFilesManager.FindTextFromTag(hackerLocTag);
            }

            if (player2RoleText)
            {
                if (PlayerData.stealth == PlayerData.GetLocalPlayer())
                    player2RoleText.text = ExternalFilesManager.FindTextFromTag(hackerLocTag);
                else
                    player2RoleText.text = ExternalFilesManager.FindTextFromTag(stealthLocTag);
            }

            ScoreManager.GetNotation();
        }

        /// <summary>
        /// Used to set a same text to every object of a collection
        /// </summary>
        /// <param name="texts">Collection</param>
        /// <param name="value">Value to set</param>
        private void SetTextCollection(UnityEngine.UI.Text[] texts, string value)
        {
            // Safe check
            if (texts == null || texts.Length < 1)
                return;

            // Foreach in collection
            foreach (UnityEngine.UI.Text t in texts)
                if (t)
                    t.text = value;
        }

        /// <summary>
        /// Sets the "Level Up" bool on the matching animator; when that animator is not assigned
        /// the call does nothing, and the other animator is never touched.
        /// </summary>
        private void AnimLevelUp(bool isLocal, bool active)
        {
            if (isLocal && localPlayerAnim)
                localPlayerAnim.SetBool("Level Up", active);
            else if (!isLocal && otherPlayerAnim)
                otherPlayerAnim.SetBool("Level Up", active);
        }

    }
}
