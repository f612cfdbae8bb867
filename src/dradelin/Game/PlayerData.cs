/*
 * Keeps per-session player data on a singleton, plus static lookups of the characters in play.
 * Profile name and email are cached from PlayerPrefs and written back on set, while mission type,
 * difficulty, seed and input choices are plain properties. Characters go into two static two-slot
 * arrays: one indexed by role through SetPlayerController, and one by local slot through
 * RegisterPlayerId. The getters only read these arrays, so they return null until registration has
 * run. The arrays outlive any PlayerData instance, and GameEnded clears only the cached player of
 * the player property.
 */
using UnityEngine;
using dradelin.Core;
using dradelin.Engine.Actors.PC;
using dradelin.Game.Actors.PC;
using dradelin.Game.Networking;
using dradelin.Game.Narrative; // use this for the narrative system

namespace dradelin.Game
{
    [AddComponentMenu("xlDev/Controllers/PlayerData")]
    public class PlayerData : Singleton<PlayerData>
    {
        public enum DeviceIcons
        {
            Xbox,
            Playstation
        }
        public enum InputType
        {
            None,
            Keyboard,
            Joystick1,
            Joystick2
        }
        public enum MissionType
        {
            NormalMission,
            StoryMissionP1,
            StoryMissionP2
        }

        public string playerId = string.Empty;
        public bool useVR;
        public DeviceIcons deviceIcons;

        protected string _playerName; //character name
        protected string _email;
        public int characterKey;
        public int characterKeyP2;

        public string otherPlayerName = "MateName";

        public int lastMissionNumber = 1;
        [HideInInspector]
        public bool party; // is player in a party with someone

        [HideInInspector]
        public bool partyReady; // is player ready to start multiplayer game
        [HideInInspector]
        public string partyOtherPlayer = string.Empty; // use to know what other player corresponds to, in lobby

        public string currentMissionObjective;
        public string playerName
        {
            get
            {
                // PlayerPrefs is re-read only while the cached name is null or empty, so an empty
                // stored name is fetched again on every read.
                if (string.IsNullOrEmpty(_playerName))
                {
                    _playerName = PlayerPrefs.GetString("PlayerName");
                }
                return _playerName;
            }
            set
            {
                _playerName = value;
                PlayerPrefs.SetString("PlayerName", _playerName); // Store temp
                // Setting a name also stores its stable hash as "TempSeed", so the seed follows
                // the name.
                PlayerPrefs.SetInt("TempSeed", _playerName.GetStableHashCode()); // Reset procedural seed with char name
            }
        }
        public string email
        {
            get
            {
                if (string.IsNullOrEmpty(_email))
                {
                    _email = PlayerPrefs.GetString("email");
                }
                return _email;
            }
            set
            {
                _email = value;
                PlayerPrefs.SetString("email", _email); // Store temp
            }
        }

        public InputType player1Input
        {
            get;
            set;
        }
        public InputType player2Input
        {
            get;
            set;
        }

        public MissionType currentMissionType
        {
            get;
            set;
        }
        public int currentDifficulty
        {
            get;
            set;
        }

        public NarrativeCorpo currentCorpo
        {
            get;
            set;
        }
        public int currentProceduralSeed
        {
            get;
            set;
        }

        public NetPlayer localPlayer;
        public bool localBackToLobby;

        public int player1SlotId = -1;
        public int player2SlotId = -1;

        protected static PCController ms_player = null;
        /// <summary>
        /// Indexed by the integer value of NetPlayer.PCRole; the stealth and hacker properties read
        /// slots 0 and 1.
        /// </summary>
        protected static PCController[] ms_rolesCharacters = new PCController[2];
        /// <summary>
        /// Indexed by local slot through RegisterPlayerId; with one local player, both slots can
        /// hold the same controller.
        /// </summary>
        protected static PCController[] ms_playersCharacters = new PCController[2];

        public string PrintSeed()
        {
            // X8 prints eight uppercase hex digits, so 255 gives "#000000FF" and -1 gives
            // "#FFFFFFFF".
            return "#" + currentProceduralSeed.ToString("X8");
        }

        public static bool IsLastMission()
        {
            // Both selected characters must exist. The result is true when either character's
            // storyMissionsWon equals lastMissionNumber and the current mission is a story
            // mission; a NormalMission never counts. Example: lastMissionNumber 1, local at 1,
            // other at 0, type StoryMissionP2 gives true.
            if (PlayerAccount.GetSelectedCharacterLocal() == null || PlayerAccount.GetSelectedCharacterOther() == null)
            {
                return false;
            }

            bool condition1 = PlayerAccount.GetSelectedCharacterLocal().storyMissionsWon == dradelin.Core.Singleton<PlayerData>.instance.lastMissionNumber ||
                PlayerAccount.GetSelectedCharacterOther().storyMissionsWon == dradelin.Core.Singleton<PlayerData>.instance.lastMissionNumber;

            bool condition2 = dradelin.Core.Singleton<PlayerData>.instance.currentMissionType == dradelin.Game.PlayerData.MissionType.StoryMissionP1 ||
                dradelin.Core.Singleton<PlayerData>.instance.currentMissionType == dradelin.Game.PlayerData.MissionType.StoryMissionP2;

            return condition1 && condition2;
        }

        public static bool isRestarting { get; set; }
        public static bool isPlayer1 { get; set; }
        public static bool IsPlayerId(PCController pcCtrl, PCController.PlayerId playerId)
        {
            // Matches by reference against the slot for playerId, so a single local player stored
            // in both slots counts as both Player1 and Player2.
            return (pcCtrl != null && ms_playersCharacters[(int)playerId] == pcCtrl);
        }
        public static bool IsPlayer1(PCController pcCtrl)
        {
            return IsPlayerId(pcCtrl, PCController.PlayerId.Player1);
        }
        public static bool IsPlayer2(PCController pcCtrl)
        {
            return IsPlayerId(pcCtrl, PCController.PlayerId.Player2);
        }

        public static void SetStealthAuthority(GameObject obj)
        {
            // Does nothing when no stealth character is registered or its actions component is not
            // a PCStealthAction.
            if (stealth && stealth.actions as PCStealthAction) 
            {
                PCStealthAction stealthAuth = stealth.actions as PCStealthAction;
                stealthAuth.SetAuthority(obj);
            }
        }

        public static void SetHackerAuthority(GameObject obj)
        {
            if (hacker && hacker.actions as PCHackerAction)
            {
                PCHackerAction hackerAuth = hacker.actions as PCHackerAction;
                hackerAuth.SetAuthority(obj);
            }
        }

        public static bool IsLocalMultiplayer()
        {
            return GetLocalPlayerCount() > 1;
        }

        public static NetPlayer.PCRole GetRole()
        {
            if (ms_player && ms_player.actions)
            {
                return ms_player.actions.role;
            }
            return NetPlayer.PCRole.None;
        }

        public static int GetLocalPlayerCount()
        {
            int count = 0;

            // An empty slot 0 means no local players, whatever slot 1 holds. The same controller
            // in both slots counts once: [A, A] gives 1 and [A, B] gives 2.
            if (ms_playersCharacters[0] != null)
            {
                count++;
            }
            else
            {
                return 0;
            }
            if (ms_playersCharacters[1] != null && ms_playersCharacters[0] != ms_playersCharacters[1])
            {
                count++;
            }

            return count;
        }

        public static void SetPlayerController(NetPlayer.PCRole role, PCController controller)
        {
            if (role != NetPlayer.PCRole.Stealth && role != NetPlayer.PCRole.Hacker) { return;}
            ms_rolesCharacters[(int)role] = controller; // Link pcCtrl with pcRole
        }

        public static void RegisterPlayerId(PCController controller)
        {
            if (controller == null) { return; }
            if (controller.net && controller.net.isLocalPlayer == true)
            {
                // Controller ids above 1 fold into slot 1. A controller with id 1, registered
                // while slot 0 is empty, also takes slot 0, so one local player fills both slots.
                // A later id-0 controller then overwrites slot 0, giving [A, B].
                int pCId = Mathf.Min((int)controller.net.playerControllerId, 1);
                ms_playersCharacters[pCId] = controller;
                if (ms_playersCharacters[0] == null)
                {
                    ms_playersCharacters[0] = controller;
                }
            }
        }

        public static PCController GetLocalPlayerControllerByRole(NetPlayer.PCRole role)
        {
            // The first local controller in slot order that plays that role.
            if (role != NetPlayer.PCRole.Stealth && role != NetPlayer.PCRole.Hacker){ return null; }
            if (ms_playersCharacters[0] != null && ms_playersCharacters[0].actions.isLocalPlayer == true && ms_playersCharacters[0].actions.role == role)
            {
                return ms_playersCharacters[0];
            }
            if (ms_playersCharacters[1] != null && ms_playersCharacters[1].actions.isLocalPlayer == true && ms_playersCharacters[1].actions.role == role)
            {
                return ms_playersCharacters[1];
            }
            return null;
        }

        public static PCController GetLocalPlayer()
        {
            // With two distinct local players, the Player1 slot is returned without checking
            // isLocalPlayer; otherwise the first slot whose actions report isLocalPlayer is
            // returned.
            if (IsLocalMultiplayer())
            {
                return GetPlayerControllerById(PCController.PlayerId.Player1);
            }
            else
            {
                if (ms_playersCharacters[0] != null && ms_playersCharacters[0].actions.isLocalPlayer == true)
                {
                    return ms_playersCharacters[0];
                }
                if (ms_playersCharacters[1] != null && ms_playersCharacters[1].actions.isLocalPlayer == true)
                {
                    return ms_playersCharacters[1];
                }                
            }
            return null;
        }

        public static PCController GetPlayerControllerByRole(NetPlayer.PCRole role)
        {
            if (role != NetPlayer.PCRole.Stealth && role != NetPlayer.PCRole.Hacker) { return null; }
            return ms_rolesCharacters[(int)role];
        }

        public static PCController GetPlayer1()
        {
            return GetPlayerControllerById(PCController.PlayerId.Player1);
        }
        public static PCController GetPlayer2()
        {
            return GetPlayerControllerById(PCController.PlayerId.Player2);
        }
        public static PCController GetPlayerControllerById(PCController.PlayerId playerId)
        {
            if (playerId != PCController.PlayerId.Player1 && playerId != PCController.PlayerId.Player2) { return null; }
            return ms_playersCharacters[(int)playerId];
        }

        public static PCController stealth
        {
            get
            {
                return ms_rolesCharacters[0];
            }
        }

        public static PCController hacker
        {
            get
            {
                return ms_rolesCharacters[1];
            }
        }
        public static PCController player
        {
            get
            {
                // In the editor outside play mode this returns null without searching the scene.
                if (Application.isEditor && !Application.isPlaying)
                {
                    return null;
                }
                // Searches for the first object tagged "Player" and caches its PCController, found
                // on that object or a child. HandleGameOver clears the cache so the next read
                // searches again. A null result is not cached, so a missing player is searched for
                // on every read.
                if (ms_player == null)
                {
                    GameObject go = GameObject.FindGameObjectWithTag("Player");
                    if (go == null)
                    {
                        Debug.Log("Player not ready ! ! !");
                        return null;
                    }
                    ms_player = go.GetComponentInChildren<PCController>();
                }
                return ms_player;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // These statics are reset whenever a PlayerData instance wakes, while the character
            // arrays keep their contents.
            isPlayer1 = true;
            isRestarting = false;
            currentMissionType = MissionType.NormalMission;
            currentProceduralSeed = 0;

            // OnDestroy removes these subscriptions before base.OnDestroy, so a destroyed instance
            // no longer receives GameStarted or GameEnded.
            GameEvents.GameEnded += HandleGameOver;
            GameEvents.GameStarted += HandleGameStarted;
        }

        protected override void OnDestroy()
        {
            GameEvents.GameStarted -= HandleGameStarted;
            GameEvents.GameEnded -= HandleGameOver;
            base.OnDestroy();
        }

        private void HandleGameStarted()
        {
            isRestarting = false;
        }

        private void HandleGameOver()
        {
            Debug.Log("PLAYER NO MORE READY TO USE");
            ms_player = null;
        }
    }
}
