/*
 * Runs the pre-mission co-op lobby for two players, either over the network or both on one
 * machine. Player join and leave events rebuild the player list and drive a chain of steps. The
 * host publishes a lobby seed and every machine waits for it. Each machine then seeds
 * UnityEngine.Random with it, so machines sharing the seed draw the same mission count. Next it
 * waits until both players have sent story data, then starts the lobby elements and shares
 * character skins. Shared state lives in lobbyState, lobbySeed and GUIPlayers, which
 * OnDisableLobby resets; Update redraws the two name slots every frame with the host in the first
 * slot.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using dradelin.Core;
using dradelin.Game.Networking;
using dradelin.Game.Narrative;
using UnityEngine.UI;
using dradelin.Game.ExternalFiles;

namespace dradelin.Game.GUI
{
    /// <summary>
    /// Keeps its GUIEvents subscriptions from Awake until OnDestroy, so joins, leaves and skin
    /// events are handled whether or not the lobby is currently enabled through OnEnableLobby.
    /// </summary>
    [AddComponentMenu("evlaVex/UI/HUD/UILobby")]
    public class UILobby : MonoBehaviour
    {
        /// <summary>
        /// Root searched, inactive children included, for the LobbyElement components started once
        /// both players are ready; if it is unset, an error is logged and no elements are started.
        /// </summary>
        public GameObject           lobbyGO;
        public bool                 disableStoryMission;
        /// <summary>
        /// Filled in OnLobbyReady; OnDisableLobby tells each element that still exists to stop.
        /// </summary>
        List<LobbyElement>          lobbyElements;

        /// <summary>
        /// The player1 level and user-name widgets always show the local character, while Update
        /// may swap the name and arrow slots so the host comes first.
        /// </summary>
        public  Text                player1CharName;
        public  Image               player1Arrow;
        public  Text                player1CharLevel;
        public  Text                player1UserName;

        public  Text                player2CharName;
        public  Image               player2Arrow;
        public  Text                player2CharLevel;
        public  Text                player2UserName;

        /// <summary>
        /// Set in OnEnableLobby; until then CharacterSkin returns without doing anything.
        /// </summary>
        PlayerAccount               m_account;

        //======================Coop/
        public int                  minGenericMission   = 2;
        /// <summary>
        /// Inclusive upper bound: OnLobbyReady adds one because Random.Range on ints excludes its
        /// maximum, so with 2 and 3 the count is 2 or 3.
        /// </summary>
        public int                  maxGenericMission   = 3;
        //======================/Coop


        public bool localCoopLobby
        {
            // True when both players share this machine; the network wait loop and skin events are
            // bypassed, and the second player is configured locally.
            get;
            set;
        }


        public bool lobbyReady
        {
            // Set only at the end of OnBothPlayerReady and cleared each time the lobby is enabled.
            get;
            set;
        }

        public int lobbySeed
        {
            // -1 means no seed yet; WaitforSeed polls until SetLobbySeed stores the host's value.
            get;
            set;
        }

        public int genericMissionNumber
        {
            // -1 before the lobby is ready, 0 for the tutorials, otherwise the number of generated
            // missions.
            get;
            set;
        }

        public LobbyState lobbyState
        {
            // Guards OnLobbyStart and HandleLobbyPlayerJoin: any value other than Off means the
            // start sequence already ran or is running.
            get;
            set;
        }

        public enum LobbyState
        {
            Off,
            Creating,
            HostConnected,
            Tutorial,
            Started
        }

        public GUIPlayer lobbyHost
        {
            // The player flagged isLobbyHost, found in OnLobbyStart; its story data overrides the
            // local P1 narrative character once both players are ready.
            get;
            set;
        }

        public GUIPlayer localPlayer
        {
            // The player this machine controls, chosen in OnLobbyReady as the one with both
            // isLocalPlayer and authority.
            get;
            set;
        }

        public List<GUIPlayer> GUIPlayers
        {
            // Rebuilt from every GUIPlayer in the scene on each join; its order follows
            // FindObjectsOfType, so code that needs the host or local player searches by flag
            // rather than by index.
            get;
            set;
        }

        public List<NarrativeMission> narrativeMissions
        {
            // Filled by GenerateGenericMissions; left as it was when the mission count is 0.
            get;
            set;
        }

        public NarrativeCharacter narrativeCharacterP1
        {
            get;
            set;
        }

        public NarrativeCharacter narrativeCharacterP2
        {
            get;
            set;
        }

        void Awake()
        {
            // Resets to the no-lobby values (-1 seed and count, Off) that the wait loops and
            // guards below test for.
            lobbyHost       = null;
            lobbySeed       = -1;
            lobbyState      = LobbyState.Off;
            genericMissionNumber = -1;


            GUIEvents.LobbyPlayerJoin += HandleLobbyPlayerJoin;
            GUIEvents.LobbyPlayerLeave += HandleLobbyPlayerLeave;
            GUIEvents.OnCharacterSkinReady += HandleOnCharacterSkinReady;
            localCoopLobby  = false;
            lobbyReady      = false;
        }

        void OnDestroy()
        {
            // Removes the same three handlers so the static events keep no reference to a
            // destroyed lobby.
            GUIEvents.OnCharacterSkinReady -= HandleOnCharacterSkinReady;
            GUIEvents.LobbyPlayerLeave -= HandleLobbyPlayerLeave;
            GUIEvents.LobbyPlayerJoin -= HandleLobbyPlayerJoin;
        }

        void HandleLobbyPlayerLeave()
        {
            // A leaving player ends the lobby on this machine: all state returns to Off and -1, so
            // the next join starts the sequence afresh.
            lobbyState = LobbyState.Off;
            OnDisableLobby();
        }

        public void SetLocalLobby(bool isLocalLobby)
        {
            localCoopLobby = isLocalLobby;
        }

        public void OnEnableLobby()
        {
            // Skipped entirely during a restart. The localBackToLobby flag is consumed once to
            // reopen as a local co-op lobby, and the seed wait started below runs OnLobbyReady as
            // soon as a join sets lobbySeed.
            if(PlayerData.isRestarting)return;        
            if (PlayerData.instance.localBackToLobby)
            {
                SetLocalLobby(true);
                PlayerData.instance.localBackToLobby = false;
            }

            lobbyReady = false;
            m_account = PlayerAccount.instance;
            StartCoroutine(WaitforSeed());
        }

        public void OnDisableLobby()
        {
            // Stops the lobby elements and drops every piece of lobby state; GUIPlayers becomes
            // null, so code that reads it afterwards must cope with null until the next join
            // rebuilds it.
            if (lobbyElements != null && lobbyElements.Count > 0)
            {
                foreach(LobbyElement l in lobbyElements)
                {
                    if (l)
                        l.OnLobbyStop();
                }
            }

            if (GUIPlayers != null && GUIPlayers.Count > 0)
            {
                for(int i = GUIPlayers.Count - 1; i >= 0; i--)
                {
                    GUIPlayers.RemoveAt(i);
                }
                GUIPlayers.Clear();
                GUIPlayers = null;
            }

            lobbyState  = LobbyState.Off;
            lobbyHost   = null;
            lobbySeed   = -1;
            genericMissionNumber = -1;

            localCoopLobby = false;
            narrativeCharacterP1 = null;
            narrativeCharacterP2 = null;
        }

        public void OnLocalMatchDestroy()
        {
            // Only forwards to NetManager for a local co-op match; a network lobby ignores the
            // call.
            if (localCoopLobby)
            {
                NetManager.instance.OnLocalMatchDestroy();
            }
        }

        public void OnLobbyCreate()
        {
            StartCoroutine(OnLobbyCreateRoutine());
        }

        /// <summary>
        /// Waits until this machine's own player, the one with authority, has joined before writing
        /// its network info; GUIPlayers is searched before the null check, so it must exist.
        /// </summary>
        IEnumerator OnLobbyCreateRoutine()
        {
            GUIPlayer own;
            while ((own = GUIPlayers.Find(p => p && p.hasAuthority)) == null)
            {
                yield return null;
            }

            if (GUIPlayers != null && GUIPlayers.Count > 0)
            {
                // Regenerates the P1 narrative character from the selected character's wins,
                // gender, race and seed, so its story plot and story seed can be sent along with
                // the lobby seed.
                PlayerAccount.SetNarrativeCharacterP1(NarrativeCharacterHandler.instance.GenerateCharacterFromSeed(PlayerAccount.GetSelectedCharacterLocal().storyMissionsWon, PlayerAccount.GetSelectedCharacterLocal().gender,
                     PlayerAccount.GetSelectedCharacterLocal().race, PlayerAccount.GetSelectedCharacterLocal().seed));
                narrativeCharacterP1 = PlayerAccount.GetNarrativeCharacterP1();
                // The lobby seed sent here comes from the clock ticks truncated to int, so it can
                // be negative; only -1 would look like no seed. Only the server's player hosts.
                own.UpdatePlayerInfos(own.isServer, (int)(DateTime.Now.Ticks), PlayerAccount.GetNarrativeCharacterP1().storyMissionData.storyPlot, PlayerAccount.GetSelectedCharacterLocal().storyMissionsWon, PlayerAccount.GetNarrativeCharacterP1().storyMissionData.storySeed);
            }

            // A guest waits for the host's player to tell it hosts.
            while (!GUIPlayers.Exists(p => p && p.isLobbyHost))
            {
                yield return null;
            }

            OnLobbyStart();
        }

        public void OnLobbyStart()
        {
            // Runs once per lobby because of this guard. If the host has not yet published a seed
            // (-1), SetLobbySeed leaves lobbySeed at -1 and WaitforSeed keeps waiting.
            if (lobbyState != LobbyState.Off)
                return;

            lobbyHost = null;
            lobbyState = LobbyState.Creating;

            foreach (GUIPlayer p in GUIPlayers)
            {
                if (p)
                {
                    if (p.isLobbyHost)
                        lobbyHost = p;
                }
            }

            if (!lobbyHost)
            {
                // Off again, so that the start can be made once the host is known.
                Debug.LogError("NO HOST !");
                lobbyState = LobbyState.Off;
                return;
            }

            SetLobbySeed(lobbyHost.lobbySeed);
        }

        public void OnLobbyReady()
        {
            // Reseeding with the shared lobby seed before the draw gives every machine with that
            // seed the same mission count. Example: min 2 and max 3 give Range(2, 4), so 2 or 3
            // missions; the stealth and hacker tutorials instead pick their scene and set the
            // count to 0, which makes GenerateGenericMissions return at once.
            UnityEngine.Random.seed = lobbySeed;
            lobbyState = LobbyState.Started;

            if (PlayerAccount.GetSelectedCharacterLocal() != null && !PlayerAccount.IsTutorial())
                genericMissionNumber = UnityEngine.Random.Range(minGenericMission, maxGenericMission + 1);
            else if (PlayerAccount.GetSelectedCharacterLocal() != null && PlayerAccount.IsStealthTutorial())
            {
                GUIManager.StopForcePrintLoading();
                NetManager.instance.playScene = "tuto_agent";
                genericMissionNumber = 0;
            }
            else if(PlayerAccount.GetSelectedCharacterLocal() != null && PlayerAccount.IsHackerTutorial())
            {
                GUIManager.StopForcePrintLoading();
                NetManager.instance.playScene = "tuto-hacker";
                genericMissionNumber = 0;
            }

            GenerateGenericMissions(genericMissionNumber);

            // Collected afresh each time, inactive children included, so elements hidden at this
            // point still get started in SetUIElements.
            lobbyElements = new List<LobbyElement>();
            lobbyElements.Clear();
            if (lobbyGO)
            {
                foreach (LobbyElement l in lobbyGO.GetComponentsInChildren<LobbyElement>(true))
                {
                    if (l)
                        lobbyElements.Add(l);
                }
            }
            else
            {
                Debug.LogError("LOBBY GAMEOBJECT NOT SET !");
            }

            //Setting local and other player
            if (GUIPlayers != null)
            {
                foreach (GUIPlayer p in GUIPlayers)
                {
                    // Both flags must hold; if no player matches, localPlayer keeps its previous
                    // value.
                    if (p && p.isLocalPlayer && p.hasAuthority)
                        localPlayer = p;
                }
            }

            if (localPlayer)
            {
                NarrativeCharacter character = NarrativeCharacterHandler.instance.GenerateCharacterFromSeed(PlayerAccount.GetSelectedCharacterLocal().storyMissionsWon, PlayerAccount.GetSelectedCharacterLocal().gender,
                     PlayerAccount.GetSelectedCharacterLocal().race, PlayerAccount.GetSelectedCharacterLocal().seed);
                // Sends this player's story plot, wins and story seed with the lobby seed;
                // CheckPlayerReady treats a player as ready once its storySeed is nonzero.
                localPlayer.UpdatePlayerInfos(localPlayer.isLobbyHost, lobbySeed, character.storyMissionData.storyPlot, PlayerAccount.GetSelectedCharacterLocal().storyMissionsWon, character.storyMissionData.storySeed);
                localPlayer.SendCharacterInfo(PlayerAccount.GetSelectedCharacterLocal());
            }
            // In local co-op the loop condition is false at once, so OnBothPlayerReady runs inside
            // this StartCoroutine call, before TryToAddLocalPlayer.
            StartCoroutine(WaitForBothPlayers());

            if (localCoopLobby)
            {
                NetManager.instance.TryToAddLocalPlayer();
            }
        }

        /// <summary>
        /// Polls each frame for exactly two players, each with a nonzero story seed, one host and
        /// one guest. If the list becomes null meanwhile, the coroutine ends without calling
        /// OnBothPlayerReady.
        /// </summary>
        IEnumerator WaitForBothPlayers()
        {
            bool bothReady = false;

            while (bothReady == false && !localCoopLobby)
            {
                if (GUIPlayers == null)
                    yield break;

                

                //We have to check if both players have done their stuff
                if (GUIPlayers.Count == 2 &&
                    CheckPlayerReady(GUIPlayers[0]) &&
                    CheckPlayerReady(GUIPlayers[1]) &&
                    GUIPlayers[0].isLobbyHost != GUIPlayers[1].isLobbyHost)
                {
                    bothReady = true;
                }
                yield return null;
            }


            OnBothPlayerReady();
        }

        bool CheckPlayerReady(GUIPlayer guiPlayer)
        {
            // A zero storySeed counts as story data not yet received.
            if (guiPlayer == null || guiPlayer.storySeed == 0)
            {
                return false;
            }

            return true;
        }

        void OnBothPlayerReady()
        {
            // Overwrites the local P1 narrative character with the host's plot, mission ID and
            // story seed, so P1's story data matches the host's, while keeping this machine's
            // gender and race.
            PlayerAccount.GetNarrativeCharacterP1().SetStoryMissionData(lobbyHost.storyPlot, lobbyHost.storyMissionID, lobbyHost.storySeed);
            PlayerAccount.GetNarrativeCharacterP1().GenerateNarrativeCharacter((NarrativeCharacter.MissionID)lobbyHost.storyMissionID, PlayerAccount.GetSelectedCharacterLocal().gender, PlayerAccount.GetSelectedCharacterLocal().race, lobbyHost.storySeed);
            narrativeCharacterP1 = PlayerAccount.GetNarrativeCharacterP1();

            GUIPlayer otherPlayer = null;
            foreach (GUIPlayer guiPlayer in GUIPlayers)
            {
                if (guiPlayer == null || guiPlayer.isLobbyHost)
                    continue;

                otherPlayer = guiPlayer;
                break;
            }

            // Elements are started before the mission panel event fires and before the skins are
            // shared.
            SetUIElements();

            if (lobbyHost)
            {
                GUIEvents.TriggerLobbySelectMission(lobbyHost.lobbyPanelSelected, true);
            }

            if (!localCoopLobby && GetComponentInChildren<UICharacterSelection>(true))
            {
                GetComponentInChildren<UICharacterSelection>(true).InstantiatePlayerPrefab();
            }
            CharacterSkin();
            lobbyReady = true;
        }

        void CharacterSkin()
        {
            // Network lobby: sends the local character's data through localPlayer and returns.
            // Local co-op: a coroutine waits for both local players instead. Does nothing before
            // OnEnableLobby sets m_account.
            if(!m_account)
                return;
            if (!localCoopLobby && localPlayer)
            {
                PlayerAccount.Character character = PlayerAccount.GetSelectedCharacterLocal();
                if (character == null)
                    return;            
                localPlayer.ShareCharacterData(character.ToArray(), character.name);

                return;
            }
            if (localCoopLobby)
            {
                StartCoroutine(LocalCharacterSkin());
            }
        }

        /// <summary>
        /// Rebuilds the player list each frame until two players both have authority. It then gives
        /// the host player the local character as P1 and the other player the second selected
        /// character as P2.
        /// </summary>
        IEnumerator LocalCharacterSkin()
        {
            bool bothReady = false;
            while (bothReady == false)
            {
                if (GUIPlayers == null)
                    GUIPlayers = new List<GUIPlayer>();

                GUIPlayers.Clear();

                foreach (GUIPlayer p in FindObjectsOfType(typeof(GUIPlayer)))
                {
                    if (p && !GUIPlayers.Contains(p))
                        GUIPlayers.Add(p);
                }

                if (GUIPlayers.Count == 2 && GUIPlayers[0].hasAuthority && GUIPlayers[1].hasAuthority)
                {
                    bothReady = true;
                }

                yield return null;
            }


            foreach (GUIPlayer player in GUIPlayers)
            {
                if (player)
                {
                    if (player.isLobbyHost)
                    {
                        PlayerAccount.Character chara = PlayerAccount.GetSelectedCharacterLocal();

                        player.ShareCharacterData(chara.ToArray(), chara.name);
                        PlayerAccount.SetNarrativeCharacterP1(NarrativeCharacterHandler.instance.GenerateCharacterFromSeed(PlayerAccount.GetSelectedCharacterLocal().storyMissionsWon, PlayerAccount.GetSelectedCharacterLocal().gender,
                             PlayerAccount.GetSelectedCharacterLocal().race, PlayerAccount.GetSelectedCharacterLocal().seed)) ;
                        narrativeCharacterP1 = PlayerAccount.GetNarrativeCharacterP1();
                    }
                    else if (PlayerAccount.GetSelectedCharacterOther() != null)
                    {
                        PlayerAccount.Character charaP2 = PlayerAccount.GetSelectedCharacterOther();

                        player.ShareCharacterData(charaP2.ToArray(), charaP2.name);
                        PlayerAccount.SetNarrativeCharacterP2(NarrativeCharacterHandler.instance.GenerateCharacterFromSeed(PlayerAccount.GetSelectedCharacterOther().storyMissionsWon, PlayerAccount.GetSelectedCharacterOther().gender,
                             PlayerAccount.GetSelectedCharacterOther().race, PlayerAccount.GetSelectedCharacterOther().seed));
                        narrativeCharacterP2 = PlayerAccount.GetNarrativeCharacterP2();
                    }
                }
            }
        }

        void HandleOnCharacterSkinReady(bool isLobbyHost)
        {
            // Ignored in local co-op, where LocalCharacterSkin handles the skins.
            if (localCoopLobby)
                return;

            StartCoroutine(OnCharacterSkinReady(isLobbyHost));
        }

        IEnumerator OnCharacterSkinReady(bool isLobbyHost)
        {
            // Ends quietly if there is no character selection UI, otherwise waits until the local
            // character instance exists. Each player's received data then replaces the account's
            // local or other selection and is applied to the matching instance. After that, the
            // host's data rebuilds P1 and the guest's data rebuilds P2.
            UICharacterSelection characterSelection = GetComponentInChildren<UICharacterSelection>(true);

            if (characterSelection == null)
                yield break;

            while (characterSelection.InstantiatedLocalChar == null)
            {
                yield return null;
            }

            foreach (GUIPlayer play in GUIPlayers)
            {

                if (play && play.isLocalPlayer)
                {
                    if (play.playerCharData != null)
                    {
                        PlayerAccount.SetSelectedCharacterLocal(play.playerCharData);
                        characterSelection.CreateCharacterSkin(play.isLocalPlayer ? characterSelection.InstantiatedLocalChar : characterSelection.InstantiatedOtherChar, PlayerAccount.GetSelectedCharacterLocal());
                    }
                }
                else if (play && !play.isLocalPlayer && play.playerCharData != null)
                {
                    PlayerAccount.SetSelectedCharacterOther(play.playerCharData);
                    characterSelection.CreateCharacterSkin(play.isLocalPlayer ? characterSelection.InstantiatedLocalChar : characterSelection.InstantiatedOtherChar, PlayerAccount.GetSelectedCharacterOther());
                }
            }

            foreach (GUIPlayer play in GUIPlayers)
            {
                if (play && play.isLobbyHost && play.playerCharData != null)
                {
                    PlayerAccount.SetNarrativeCharacterP1(NarrativeCharacterHandler.instance.GenerateCharacterFromData(play.storyPlot, play.playerCharData.gender, play.playerCharData.race, play.playerCharData.storyMissionsWon, play.storySeed));
                    narrativeCharacterP1 = PlayerAccount.GetNarrativeCharacterP1();
                }
                else if (play && !play.isLobbyHost && play.playerCharData != null)
                {
                    PlayerAccount.SetNarrativeCharacterP2(NarrativeCharacterHandler.instance.GenerateCharacterFromData(play.storyPlot, play.playerCharData.gender, play.playerCharData.race, play.playerCharData.storyMissionsWon, play.storySeed));
                    narrativeCharacterP2 = PlayerAccount.GetNarrativeCharacterP2();
                }
            }
        }

        void SetUIElements()
        {
            // Gives each element its root before calling OnLobbyStart, so elements can read lobby
            // state from it.
            foreach (LobbyElement l in lobbyElements)
            {
                if (l)
                {
                    l.lobbyRoot = this;
                    l.OnLobbyStart();
                }
            }
        }

        IEnumerator WaitforSeed()
        {
            // Has no time limit; it keeps polling until a join supplies a seed or the object stops
            // the coroutine.
            while (lobbySeed == -1)
                yield return null;

            OnLobbyReady();
        }

        void HandleLobbyPlayerJoin()
        {
            // Rebuilds the list from scratch on every join so departed players drop out. Once the
            // lobby has started, a local co-op join only configures the second local player and
            // its prefab. Otherwise a lone player, or a local player who is already the host,
            // creates the lobby and publishes a seed, and anyone else goes straight to
            // OnLobbyStart to read the host's seed.
            if (GUIPlayers != null && GUIPlayers.Count > 0)
            {
                for (int i = GUIPlayers.Count - 1; i >= 0; i--)
                {
                    GUIPlayers.RemoveAt(i);
                }
                GUIPlayers.Clear();
                GUIPlayers = null;
            }

            if (GUIPlayers == null)
            {
                GUIPlayers = new List<GUIPlayer>();
                GUIPlayers.Clear();
            }

            foreach (GUIPlayer p in FindObjectsOfType(typeof(GUIPlayer)))
            {
                if (p && !GUIPlayers.Contains(p))
                    GUIPlayers.Add(p);
            }

            if (lobbyState != LobbyState.Off && localCoopLobby)
            {
                SetSecondLocalPlayer();
                GetComponentInChildren<UICharacterSelection>(true).InstantiateLocalCoopPlayerPrefab();
            }

            if (lobbyState != LobbyState.Off)
                return;

            if (GUIPlayers.Count == 1 || (localPlayer && localPlayer == lobbyHost))
                OnLobbyCreate();
            else
                OnLobbyStart();
        }

        void SetLobbySeed(int seed = -1)
        {
            // With -1 the lobby seed stays unset and only Random is reseeded from the clock; any
            // other value, including a negative tick-derived one, is stored and releases
            // WaitforSeed.
            if (seed != -1)
            {
                lobbySeed = seed;
                UnityEngine.Random.seed = lobbySeed;
            }
            else
                UnityEngine.Random.seed = (int)System.DateTime.Now.Ticks;
        }

        void SetSecondLocalPlayer()
        {
            StartCoroutine(SetSecondLocalPlayerRoutine());
        }

        IEnumerator SetSecondLocalPlayerRoutine()
        {
            // Takes the last non-host player in the list and waits for it to gain authority before
            // writing its networked name, character key and slot. Example: a host named "Host"
            // gives the second player "Host(2)".
            GUIPlayer player = null;

            foreach (GUIPlayer p in GUIPlayers)
            {
                if (p && p != lobbyHost)
                    player = p;
            }

            if (!player)
                yield break;

            while (player.hasAuthority == false)
            {
                yield return null;
            }


            if (player)
            {
                player.NetworkplayerName        = lobbyHost.playerName + "(2)";
                player.NetworkcharacterKey      = PlayerData.instance.characterKeyP2;
                player.NetworkslotId            = PlayerData.instance.player2SlotId;

                if (PlayerAccount.GetSelectedCharacterOther() != null)
                {
                    // Story data comes from a character regenerated from the second selection's
                    // wins, gender, race and seed.
                    NarrativeCharacter character = NarrativeCharacterHandler.instance.GenerateCharacterFromSeed(PlayerAccount.GetSelectedCharacterOther().storyMissionsWon, PlayerAccount.GetSelectedCharacterOther().gender,
                     PlayerAccount.GetSelectedCharacterOther().race, PlayerAccount.GetSelectedCharacterOther().seed);

                    player.UpdateSecondLocalPlayerInfos(false, PlayerData.instance.characterKeyP2, character.storyMissionData.storyPlot, PlayerAccount.GetSelectedCharacterOther().storyMissionsWon, character.storyMissionData.storySeed);
                }
            }
        }

        int GetFreeSeed(List<Int32> seedUsed, int index)
        {
            // Walks NetManager's seed list from index, skipping seeds already taken. Example:
            // seeds [5, 7, 9] with {5} used, starting at index 0, return 7. Once index reaches the
            // end, it wraps with a modulo and returns that seed even if it is used: seeds [5] at
            // index 1 return 5. The list must be non-empty, as GenerateGenericMissions checks.
            Int32 seed = 0;

            do
            {
                if (index >= NetManager.instance.currentSeeds.Count)
                {
                    return NetManager.instance.currentSeeds[index % NetManager.instance.currentSeeds.Count];
                }

                seed = NetManager.instance.currentSeeds[index];
                index++;
            } while (seedUsed.Contains(seed));
            
            return seed;
        }

        void GenerateGenericMissions(int missionNumber)
        {
            // A count of 0 leaves narrativeMissions unchanged, and a negative count builds an
            // empty list. Random is reseeded with the lobby seed first, so draws made during
            // generation start from the same state on every machine with that seed.
            if (missionNumber == 0)
                return;

            UnityEngine.Random.seed = lobbySeed;
            narrativeMissions = new List<NarrativeMission>(); narrativeMissions.Clear();
            MissionFactory mf = new MissionFactory();

            List<Int32> seedUsed = new List<Int32>();
            for (int nb = 0; nb < missionNumber; nb++)
            {
                NarrativeMission genMission = mf.GenerateMission(-1);

                if (NetManager.instance.currentSeeds != null && NetManager.instance.currentSeeds.Count > 0)
                {
                    // The search starts at the mission's own index, so with enough distinct seeds
                    // mission nb takes the first unused seed at or after position nb.
                    int seed = GetFreeSeed(seedUsed, nb);

                    genMission.ProceduralSeed = seed;
                    seedUsed.Add(seed);
                }

                narrativeMissions.Add(genMission);
            }
        }

        GUIPlayer GetLocalPlayer()
        {
            return localPlayer;
        }

        GUIPlayer GetOtherPlayer()
        {
            // Returns the first listed player that is not localPlayer, or null when the list is
            // null or holds no other player.
            if(GUIPlayers != null)
            {
                foreach(GUIPlayer p in GUIPlayers)
                {
                    if (p && p != localPlayer)
                        return p;
                }
            }

            return null;
        }

        void Update()
        {
            // Slot order is rebuilt every frame: index 0 is the host's slot and index 1 the
            // guest's, so a guest sees its own name in the player2 widgets. With no local player
            // the default order is used.
            Text[]  nameRoots = null;
            Text[]  userNameRoots = null;
            Image[] arrows = null;

            if (localPlayer != null && !localPlayer.isLobbyHost)
            {
                nameRoots       = new Text[] { player2CharName, player1CharName };
                userNameRoots   = new Text[] { player2UserName, player1UserName };
                arrows          = new Image[] { player2Arrow, player1Arrow };
            }
            else
            {
                nameRoots       = new Text[] { player1CharName, player2CharName };
                userNameRoots   = new Text[] { player1UserName, player2UserName };
                arrows          = new Image[] { player1Arrow, player2Arrow };
            }

            if (nameRoots[0] != null && nameRoots[0].isActiveAndEnabled)
            {
                // Slot 0 shows the local character when the local player hosts and the other
                // character otherwise; slot 1 below is the reverse and is skipped during
                // tutorials.
                if (localPlayer && localPlayer.isLobbyHost && PlayerAccount.GetSelectedCharacterLocal() != null)
                    nameRoots[0].text = PlayerAccount.GetSelectedCharacterLocal().name;
                else if (PlayerAccount.GetSelectedCharacterOther() != null)
                    nameRoots[0].text = PlayerAccount.GetSelectedCharacterOther().name;

                // One fixed colour marks the host slot; the guest slot below uses another.
                nameRoots[0].color = new Color(0.91764706f, 0.6784314f, 0.24313726f);
                userNameRoots[0].color = new Color(0.91764706f, 0.6784314f, 0.24313726f);
                if(arrows[0]) arrows[0].color = new Color(0.91764706f, 0.6784314f, 0.24313726f);
            }

            if (nameRoots[1] != null && nameRoots[1].isActiveAndEnabled && !PlayerAccount.IsTutorial())
            {
                if (localPlayer && !localPlayer.isLobbyHost && PlayerAccount.GetSelectedCharacterLocal() != null)
                    nameRoots[1].text = PlayerAccount.GetSelectedCharacterLocal().name;
                else if (PlayerAccount.GetSelectedCharacterOther() != null)
                    nameRoots[1].text = PlayerAccount.GetSelectedCharacterOther().name;

                nameRoots[1].color = new Color(0.32941177f, 0.627451f, 0.8745098f);
                userNameRoots[1].color = new Color(0.32941177f, 0.627451f, 0.8745098f);
                if (arrows[1]) arrows[1].color = new Color(0.32941177f, 0.627451f, 0.8745098f);
            }

            if (player1CharLevel != null && player1CharLevel.isActiveAndEnabled && PlayerAccount.GetSelectedCharacterLocal() != null)
            {
                player1CharLevel.text = PlayerAccount.GetSelectedCharacterLocal().level.ToString();
            }

            // Local co-op shows only character names, a network lobby appends the player name in
            // brackets, and a localized placeholder is used when data is missing.
            if(player1UserName != null && player1UserName.isActiveAndEnabled)
            {
                if (localCoopLobby && PlayerAccount.GetSelectedCharacterLocal() != null)
                    player1UserName.text = PlayerAccount.GetSelectedCharacterLocal().name;
                else if (!localCoopLobby && PlayerAccount.GetSelectedCharacterLocal() != null && GetLocalPlayer() != null)
                    player1UserName.text = PlayerAccount.GetSelectedCharacterLocal().name + "("+GetLocalPlayer().playerName+")";
                else
                    player1UserName.text = ExternalFilesManager.FindTextFromTag("CHARACTER_NAME_LOCAL");
            }

            if (player2CharLevel != null && player2CharLevel.isActiveAndEnabled && PlayerAccount.GetSelectedCharacterOther() != null)
            {
                player2CharLevel.text = PlayerAccount.GetSelectedCharacterOther().level.ToString();
            }

            if(player2UserName != null && player2UserName.isActiveAndEnabled)
            {
                if (localCoopLobby && PlayerAccount.GetSelectedCharacterOther() != null)
                    player2UserName.text = PlayerAccount.GetSelectedCharacterOther().name;
                else if (!localCoopLobby && PlayerAccount.GetSelectedCharacterOther() != null && GetOtherPlayer())
                {
                    // Also stores the other player's name on the account on every frame in which
                    // it is shown.
                    PlayerAccount.instance.otherUsername = GetOtherPlayer().playerName;
                    player2UserName.text = PlayerAccount.GetSelectedCharacterOther().name + "(" + GetOtherPlayer().playerName+")";
                }
                else
                    player2UserName.text = ExternalFilesManager.FindTextFromTag("CHARACTER_NAME_OTHER");
            }

            // Localization keys get the host's character name as value and the guest's as
            // altValue, whichever side this machine is on.
            if (localPlayer)
            {
                if (localPlayer.isLobbyHost)
                {
                    if (LocalizationKey.instance && PlayerAccount.GetSelectedCharacterLocal() != null)
                    {
                        LocalizationKey.instance.characterName.value    = PlayerAccount.GetSelectedCharacterLocal().name;
                    }
                    if (LocalizationKey.instance && PlayerAccount.GetSelectedCharacterOther() != null)
                    {
                        LocalizationKey.instance.characterName.altValue = PlayerAccount.GetSelectedCharacterOther().name;
                    }
                }
                else
                {
                    if (LocalizationKey.instance && PlayerAccount.GetSelectedCharacterOther() != null)
                    {
                        LocalizationKey.instance.characterName.value    = PlayerAccount.GetSelectedCharacterOther().name;
                    }
                    if (LocalizationKey.instance && PlayerAccount.GetSelectedCharacterLocal() != null)
                    {
                        LocalizationKey.instance.characterName.altValue = PlayerAccount.GetSelectedCharacterLocal().name;
                    }
                }
            }
        }
    }
}
