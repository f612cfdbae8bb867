/*
 * Holds the player's account state in one scene component reached through
 * Singleton<PlayerAccount>.instance: the login name, the friend lists, the saved character data,
 * the selected characters of player one and player two, and their narrative characters. OnLogin
 * sets the name and asks the CharacterSaveAndLoad component to load characters. It then makes sure
 * a CharacterData exists, copies the server's unlocked items into it and requests the friend
 * lists, whose reply lands in OnFriends and raises onFriends. Static helpers turn total xp into a
 * level, the xp inside that level and a 0 to 1 progress value by walking the cumulative
 * XPToLevelUp thresholds cached from ProgressionSettings in Start. XP gains, unlocks and character
 * edits go through these helpers, which save through characterSave and report unlocks to
 * NetManager.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections.Generic;
using dradelin.Engine.Networking;
using dradelin.Engine.Networking.Match;
using dradelin.Game.Narrative;
using dradelin.Game.Networking;
using dradelin.Game.Progression;
using dradelin.Core;
using dradelin.Game.ExternalFiles;
using System.Linq;
using System.Xml.Serialization;


namespace dradelin.Game
{
    /// <summary>
    /// Many static members read through Singleton&lt;PlayerAccount&gt;.instance and return a
    /// default such as null, 0, -1 or false when it is missing. The XP and unlock helpers also need
    /// Start to have run, because that is where m_progressionSettings is cached.
    /// </summary>
    [AddComponentMenu("evlaVex/Controllers/PlayerAccount")]
    public class PlayerAccount : Singleton<PlayerAccount>
    {
        /// <summary>
        /// Component that loads, saves, creates and removes characters. Start replaces any
        /// Inspector value with the CharacterSaveAndLoad found on this same GameObject.
        /// </summary>
        public ExternalFiles.CharacterSaveAndLoad characterSave;
        /// <summary>
        /// Object whose ProgressionSettings component supplies the XP thresholds, per-level unlock
        /// pools, skill pools and story mission counts. It is read once in Start.
        /// </summary>
        public GameObject progressionGO;

        /// <summary>
        /// Account-wide save data: the character list and the items unlocked for the whole account.
        /// OnLogin creates an empty one when none has been set.
        /// </summary>
        private CharacterData charData;

        /// <summary>
        /// Character of the local player (player one). The helpers without a P2 suffix, the
        /// tutorial checks and UpdateCharacterXP with isP1 read and change it.
        /// </summary>
        private Character m_selectedCharacterLocal;
        /// <summary>
        /// Character of the other player. The P2 helpers use it, and it is only written back when
        /// SaveLocalCharacter is called with saveP2.
        /// </summary>
        private Character m_selectedCharacterOther;
        private NarrativeCharacter m_narrativeCharacterP1;
        private NarrativeCharacter m_narrativeCharacterP2;
        /// <summary>
        /// Null until Start runs. While it is null the level helpers return 0 and the unlock
        /// helpers return -1.
        /// </summary>
        private ProgressionSettings m_progressionSettings;

        public string accountName { get; set; }
        
        [Range(0, 15)] public uint maxCharacterNumber = 3;
        /// <summary>
        /// Replaced on login only when the server sends a non-empty name, so an earlier value
        /// survives an empty one.
        /// </summary>
        [HideInInspector] public string localUsername = string.Empty;
        [HideInInspector] public string otherUsername = string.Empty;

        /// <summary>
        /// Each list is replaced as a whole by every FriendsResponse. All three stay unset until
        /// the first reply arrives.
        /// </summary>
        public List<Friend> friends;
        public List<Friend> invitations;
        public List<Friend> pendingInvitations;

        /// <summary>
        /// Raised after all three friend lists have been replaced, so listeners can read them
        /// together.
        /// </summary>
        public delegate void EventOnFriends();
        public event EventOnFriends onFriends;

        /// <summary>
        /// Maps a friend's email to their display name with a linear search where the first match
        /// wins. An email that matches no friend is returned unchanged, so callers can show it as
        /// it is.
        /// </summary>
        public static string GetFriendName(string value)
        {
            foreach(var friend in Singleton<PlayerAccount>.instance.friends)
                if(friend.email == value)
                    return friend.name;
            return value;
        }

        /// <summary>
        /// Callback given to the match maker by GetFriends. The lists are assigned before the event
        /// fires so subscribers see the new data.
        /// </summary>
        private void OnFriends(FriendsResponse response)
        {
            friends = response.friends;
            invitations = response.invitations;
            pendingInvitations = response.pendingInvitations;
            // With no subscribers the event field is null, hence the check before invoking.
            if(onFriends != null)
                onFriends.Invoke();
        }
        /// <summary>
        /// Only starts the request. The lists are not updated on return but later, when the match
        /// maker calls OnFriends.
        /// </summary>
        public void GetFriends()
        {
            dradelin.Game.Networking.NetManager.instance.netMatchMaker.GetFriends(Singleton<PlayerAccount>.instance.OnFriends);
        }

        /// <summary>
        /// Order matters: the name comes first, then loading characters, then making sure
        /// CharacterData exists, then the unlocks, and the friend request goes out last. If loading
        /// installs a CharacterData through SetCharData, that data is kept, and only a missing one
        /// is replaced by an empty instance.
        /// </summary>
        public static void OnLogin(LoginNetResponse loginRes)
        {
            // set username of the account
            if(loginRes.name != null && loginRes.name.Length > 0)
                Singleton<PlayerAccount>.instance.localUsername = loginRes.name;

            // Loading local characters
            if(Singleton<PlayerAccount>.instance.characterSave)
            { 
                Singleton<PlayerAccount>.instance.characterSave.LoadCharacters();
            }

            // Makes sure there is somewhere to put the unlocked items. The null test that follows
            // fails only when there is no instance, because GetCharData then returns null.
            if(GetCharData() == null)
                SetCharData(new CharacterData());

            // The server's list replaces the local unlocked items entirely; the two are not
            // merged.
            if(GetCharData() != null)
                GetCharData().unlockedItems = loginRes.unlockedItems;

            Singleton<PlayerAccount>.instance.GetFriends();
        }

        public void Update()
        {
		}

        /// <summary>
        /// Caches the save component and the progression settings, and subscribes to disconnection
        /// events.
        /// </summary>
        private void Start()
        {
            characterSave = GetComponent<ExternalFiles.CharacterSaveAndLoad>();
            m_progressionSettings = progressionGO.GetComponent<ProgressionSettings>();

            // Paired with the removal in OnDestroy so a destroyed account receives no further
            // disconnection callbacks.
            GameEvents.GameDisconnected += HandleGameDisconnected;
        }

        protected override void OnDestroy ()
        {
            // Unsubscribes before the base class runs its own teardown.
            GameEvents.GameDisconnected -= HandleGameDisconnected;
            base.OnDestroy();
        }

        /// <summary>
        /// On any disconnection, whether or not it was an error, both tutorial flags of the local
        /// character are cleared. IsTutorial and the related checks then report false, and the
        /// other player's character is left as it is.
        /// </summary>
        void HandleGameDisconnected (bool error)
        {
            //reset tuto when you leave
            if (m_selectedCharacterLocal != null)
            {
                m_selectedCharacterLocal.isStealthTuto = false;
                m_selectedCharacterLocal.isHackerTuto = false;
            }
        }

        // Access information from the character
        #region Character

        public static Character GetSelectedCharacterLocal()
        {
            // Comparing a UnityEngine.Object with != null also treats a destroyed instance as
            // null.
            return Singleton<PlayerAccount>.instance != null ? Singleton<PlayerAccount>.instance.m_selectedCharacterLocal : null;
        }

        /// <summary>
        /// Stores the reference it is given, so the caller's Character object is shared. Later xp
        /// and flag changes made through this class show up on the caller's object as well.
        /// </summary>
        public static void SetSelectedCharacterLocal(Character chara)
        {
            // Uses UnityEngine.Object's bool conversion, which is false for both a missing and a
            // destroyed instance.
            if(!Singleton<PlayerAccount>.instance)
                return;

            Singleton<PlayerAccount>.instance.m_selectedCharacterLocal = new Character();
            Singleton<PlayerAccount>.instance.m_selectedCharacterLocal = chara;
        }

        public static Character GetSelectedCharacterOther()
        {
            return Singleton<PlayerAccount>.instance != null ? Singleton<PlayerAccount>.instance.m_selectedCharacterOther : null;
        }

        /// <summary>
        /// Same as SetSelectedCharacterLocal, but for player two's character.
        /// </summary>
        public static void SetSelectedCharacterOther(Character chara)
        {
            if(!Singleton<PlayerAccount>.instance)
                return;

            Singleton<PlayerAccount>.instance.m_selectedCharacterOther = new Character();
            Singleton<PlayerAccount>.instance.m_selectedCharacterOther = chara;
        }

        #endregion

        // Access information from the character data
        #region CharacterData
        public static void SetCharData(CharacterData _charData)
        {
            // Replaces the account data reference. Passing null is accepted and makes
            // SaveLocalCharacter and UnlockAccountElement return early.
            if(!Singleton<PlayerAccount>.instance)
                return;

            Singleton<PlayerAccount>.instance.charData = _charData;
        }
        /// <summary>
        /// Returns null without an instance, which OnLogin's second null test relies on.
        /// </summary>
        public static CharacterData GetCharData()
        {
            if(!Singleton<PlayerAccount>.instance)
                return null;
            
            return Singleton<PlayerAccount>.instance.charData;
        }
        #endregion 

        // Access information relative to tutorial
        #region Tuto
        public static bool IsStealthTutorial()
        {
            // With no local character selected, every tutorial query answers false.
            if (GetSelectedCharacterLocal() == null)
                return false;

            return GetSelectedCharacterLocal().isStealthTuto;
        }

        public static bool IsHackerTutorial()
        {
            if (GetSelectedCharacterLocal() == null)
                return false;

            return GetSelectedCharacterLocal().isHackerTuto;
        }

        /// <summary>
        /// True when either tutorial flag is set.
        /// </summary>
        public static bool IsTutorial()
        {
            if (GetSelectedCharacterLocal() == null)
                return false;

            return GetSelectedCharacterLocal().IsTutorial();
        }
        #endregion 

        // Access information from the character narrative data
        #region CharacterNarrative
        public static NarrativeCharacter GetNarrativeCharacterP1()
        {
            return Singleton<PlayerAccount>.instance != null ? Singleton<PlayerAccount>.instance.m_narrativeCharacterP1 : null;
        }

        public static NarrativeCharacter GetNarrativeCharacterP2()
        {
            return Singleton<PlayerAccount>.instance != null ? Singleton<PlayerAccount>.instance.m_narrativeCharacterP2 : null;
        }


        /// <summary>
        /// chara must not be null, because SetLocalizationKey is called on it. Player one passes
        /// false and player two passes true, so the same type picks its localization by slot.
        /// </summary>
        public static void SetNarrativeCharacterP1(NarrativeCharacter chara)
        {
            if(!Singleton<PlayerAccount>.instance)
                return;
            
            Singleton<PlayerAccount>.instance.m_narrativeCharacterP1 = new NarrativeCharacter();
            Singleton<PlayerAccount>.instance.m_narrativeCharacterP1 = chara;
            Singleton<PlayerAccount>.instance.m_narrativeCharacterP1.SetLocalizationKey(false);
        }

        public static void SetNarrativeCharacterP2(NarrativeCharacter chara)
        {
            if(!Singleton<PlayerAccount>.instance)
                return;

            Singleton<PlayerAccount>.instance.m_narrativeCharacterP2 = new NarrativeCharacter();
            Singleton<PlayerAccount>.instance.m_narrativeCharacterP2 = chara;
            Singleton<PlayerAccount>.instance.m_narrativeCharacterP2.SetLocalizationKey(true);
        }
        #endregion

        /// <summary>
        /// Writes the selected characters back into charData by slotId, then saves through
        /// characterSave. SetCharacter only replaces an existing entry with the same slotId, so a
        /// selected character whose slot is not in the list is not written into the data.
        /// </summary>
        public static void SaveLocalCharacter(bool saveP2 = false)
        {
            if(!Singleton<PlayerAccount>.instance || Singleton<PlayerAccount>.instance.charData == null)
                return;

            Singleton<PlayerAccount>.instance.charData.SetCharacter(Singleton<PlayerAccount>.instance.m_selectedCharacterLocal);

            if(saveP2)
                Singleton<PlayerAccount>.instance.charData.SetCharacter(Singleton<PlayerAccount>.instance.m_selectedCharacterOther);

            Singleton<PlayerAccount>.instance.characterSave.Save();
        }
        /// <summary>
        /// Recomputes the level from xp instead of reading the stored level field.
        /// </summary>
        public static int GetCurrentCharacterLevel()
        {
            if (!Singleton<PlayerAccount>.instance || Singleton<PlayerAccount>.instance.m_selectedCharacterLocal == null)
                return 0;

            return GetLevelFromXP(Singleton<PlayerAccount>.instance.m_selectedCharacterLocal.xp);
        }

        public static int GetOtherCharacterLevel()
        {
            if (!Singleton<PlayerAccount>.instance || Singleton<PlayerAccount>.instance.m_selectedCharacterOther == null)
                return 0;

            return GetLevelFromXP(Singleton<PlayerAccount>.instance.m_selectedCharacterOther.xp);
        }

        /// <summary>
        /// Returns the raw total xp, not the xp inside the current level.
        /// </summary>
        public static int GetCurrentCharacterTotalXP()
        {
            if(!Singleton<PlayerAccount>.instance || Singleton<PlayerAccount>.instance.m_selectedCharacterLocal == null)
                return 0;

            return Singleton<PlayerAccount>.instance.m_selectedCharacterLocal.xp;
        }

        public static int GetOtherCharacterTotalXP()
        {
            if(!Singleton<PlayerAccount>.instance || Singleton<PlayerAccount>.instance.m_selectedCharacterOther == null)
                return 0;

            return Singleton<PlayerAccount>.instance.m_selectedCharacterOther.xp;
        }

        /// <summary>
        /// Gives progress through the current level as a value from 0 to 1. With XPToLevelUp =
        /// [100, 200, 300] and xp 150, the running total passes 100 and then reaches 300 &gt; 150,
        /// leaving 150 to go out of 200, so it returns 1 - 0.75 = 0.25. Xp of 600 or more passes
        /// every threshold and returns 1.
        /// </summary>
        public static float GetCurrentLevelProgression(int xp)
        {
            if(Singleton<PlayerAccount>.instance.m_progressionSettings == null || Singleton<PlayerAccount>.instance.m_progressionSettings.XPToLevelUp == null || Singleton<PlayerAccount>.instance.m_progressionSettings.XPToLevelUp.Length < 1)
                return 0.0f;

            // Running sum of thresholds. Each array entry is the cost of one level, not a
            // cumulative total.
            int totalXpToLevelUp = 0;
            foreach(var levelUp in Singleton<PlayerAccount>.instance.m_progressionSettings.XPToLevelUp)
            {
                totalXpToLevelUp += levelUp;
                if (xp < totalXpToLevelUp)
                {
                    int xpToLevelUp = totalXpToLevelUp - xp;
                    float rateToLevelUp = (float)xpToLevelUp / (float)levelUp;
                    return 1 - rateToLevelUp;
                }
            }

            return 1.0f;
        }

        /// <summary>
        /// Counts how many cumulative thresholds xpAmount has reached. With [100, 200, 300], xp 99
        /// gives 0, xp 300 gives 2 (100 and 300 reached, 600 not), and any xp of 600 or more gives
        /// 3, so the level is capped at the array length.
        /// </summary>
        public static int GetLevelFromXP(int xpAmount)
        {
            // Zero or negative xp returns level 0 before the instance is touched.
            if(xpAmount <= 0)
                return 0;

            int xpLeft = 0;
            int level = 0;
            //don't support empty levels
            if (Singleton<PlayerAccount>.instance.m_progressionSettings == null || Singleton<PlayerAccount>.instance.m_progressionSettings.XPToLevelUp == null || Singleton<PlayerAccount>.instance.m_progressionSettings.XPToLevelUp.Length < 1)
                return level;

            for(int i = 0; i < Singleton<PlayerAccount>.instance.m_progressionSettings.XPToLevelUp.Length; i++)
            {
                xpLeft += Singleton<PlayerAccount>.instance.m_progressionSettings.XPToLevelUp[i];
                if(xpAmount >= xpLeft)
                    level++;
                else//break since xp threshold not reached
                    break;
            }
            return level;
        }

        /// <summary>
        /// Returns the xp earned inside the current level, held in the variable named level. With
        /// [100, 200, 300] and xp 350, the cumulative totals are 100, 300 and 600; 350 first falls
        /// short at 600, giving 350 - (600 - 300) = 50. When xp reaches the full sum the loop never
        /// breaks and the result is 0.
        /// </summary>
        public static int GetCurrentLevelXPFromXP(int xpAmount)
        {
            if(xpAmount <= 0)
                return 0;

            int xpLeft = 0;
            int level = 0;
            //don't support empty levels
            if (Singleton<PlayerAccount>.instance.m_progressionSettings == null || Singleton<PlayerAccount>.instance.m_progressionSettings.XPToLevelUp == null || Singleton<PlayerAccount>.instance.m_progressionSettings.XPToLevelUp.Length < 1)
                return level;
            
            for (int i = 0; i < Singleton<PlayerAccount>.instance.m_progressionSettings.XPToLevelUp.Length; i++)
            {
                xpLeft += Singleton<PlayerAccount>.instance.m_progressionSettings.XPToLevelUp[i];
                if(xpAmount >= xpLeft)
                { }
                else
                {
                    level = xpAmount - (xpLeft - Singleton<PlayerAccount>.instance.m_progressionSettings.XPToLevelUp[i]);
                    break;
                }
            }
            return level;
        }

        /// <summary>
        /// Returns the cost of leaving the given level. Level 0 reads XPToLevelUp[0], the xp needed
        /// to go from 0 to 1. Negative or out-of-range levels and missing settings give 0.
        /// </summary>
        public static int GetXPToLevelUp(int level)
        {
            if(level < 0 || !Singleton<PlayerAccount>.instance || !Singleton<PlayerAccount>.instance.m_progressionSettings)
                return 0;

            if(Singleton<PlayerAccount>.instance.m_progressionSettings.XPToLevelUp == null || Singleton<PlayerAccount>.instance.m_progressionSettings.XPToLevelUp.Length <= level)
                return 0;
            
            return Singleton<PlayerAccount>.instance.m_progressionSettings.XPToLevelUp[level];
        }

        /// <summary>
        /// Adds xpAmount, which may be negative, to the chosen character, refreshes the stored
        /// level, and returns true when the level changed in either direction. With [100, ...], xp
        /// 90 plus 20 moves the level from 0 to 1 and returns true.
        /// </summary>
        public static bool UpdateCharacterXP(int xpAmount, bool isP1)
        {
            if (!Singleton<PlayerAccount>.instance)
                return false;

            bool needToUnlockItem = false;
            int levelBeforeUp = 0;

            if(isP1)
            {
                if(GetSelectedCharacterLocal() == null)
                    return false;

                levelBeforeUp = GetLevelFromXP(GetSelectedCharacterLocal().xp);
                GetSelectedCharacterLocal().xp += xpAmount;
                GetSelectedCharacterLocal().level = GetLevelFromXP(GetSelectedCharacterLocal().xp);
                needToUnlockItem = levelBeforeUp != GetSelectedCharacterLocal().level;

                // Writes the local character into charData and saves when charData exists.
                SaveLocalCharacter();
            }
            else
            {
                if(GetSelectedCharacterOther() == null)
                    return false;

                levelBeforeUp = GetLevelFromXP(GetSelectedCharacterOther().xp);
                GetSelectedCharacterOther().xp += xpAmount;
                GetSelectedCharacterOther().level = GetLevelFromXP(GetSelectedCharacterOther().xp);
                needToUnlockItem = levelBeforeUp != GetSelectedCharacterOther().level;

                // Passing true writes both selected characters into charData, not only the other
                // player's.
                SaveLocalCharacter(true);
            }

            // This save runs whether or not SaveLocalCharacter returned early because charData was
            // missing.
            Singleton<PlayerAccount>.instance.characterSave.Save();

            return needToUnlockItem;
        }
            
        /// <summary>
        /// Each character helper here only forwards to characterSave after the instance check.
        /// </summary>
        public static bool CreateAndAddCharacterAtID(Character chara)
        {
            if(!Singleton<PlayerAccount>.instance)
                return false;
            
            return Singleton<PlayerAccount>.instance.characterSave.CreateAndAddCharacterAtID(chara);
        }

        public static void RemoveCharacterByID(int ID)
        {
            if(!Singleton<PlayerAccount>.instance)
                return;
            
            Singleton<PlayerAccount>.instance.characterSave.RemoveCharacterByID(ID);
        }
       
        public static Character GetCharactersByID(int ID)
        {
            if(!Singleton<PlayerAccount>.instance)
                return null;
            
            return Singleton<PlayerAccount>.instance.characterSave.GetCharactersByID(ID);
        }

        // Count missions (won) played before next story mission
        public static int GetNextStoryCount(Character chara)
        {
            // During any tutorial on the local character the result is 0, whatever chara is
            // passed.
            if (IsTutorial())
                return 0;
            
            // A result of -1 means the count cannot be worked out, as opposed to 0, which means a
            // story mission is due.
            if (Singleton<PlayerAccount>.instance == null || Singleton<PlayerAccount>.instance.m_progressionSettings == null || chara == null)
                return -1;
            
            // storyMissionsWon indexes missionToNextStory, so once every entry has been passed the
            // result is -1.
            if (Singleton<PlayerAccount>.instance.m_progressionSettings.missionToNextStory == null || Singleton<PlayerAccount>.instance.m_progressionSettings.missionToNextStory.Length <= chara.storyMissionsWon)
                return -1;
            
            // retrieve max amount of missions the player needs to play to reach a story mission
            int nbMaxMission = Singleton<PlayerAccount>.instance.m_progressionSettings.missionToNextStory[chara.storyMissionsWon];
            // retrieve number of missions played/won
            int nbPlayedMission = chara.consecutiveNormalMissionsWon;
            
            // Clamped at zero. With missionToNextStory[1] = 3, a character with one story win and
            // 1 consecutive win gets 2; with 5 consecutive wins it gets 0.
            return nbMaxMission - nbPlayedMission <= 0 ? 0 : nbMaxMission - nbPlayedMission;
        }
        
        /// <summary>
        /// Tells the server first and then records the unlock locally. The server call is made even
        /// when the item is already unlocked, and the return value is true only when the local list
        /// gained the ID.
        /// </summary>
        public static bool UnlockAccountElement(int ID)
        {
            if (!Singleton<PlayerAccount>.instance || Singleton<PlayerAccount>.instance.charData == null)
                return false;

            NetManager.instance.UnlockAccountElement(ID);
            return Singleton<PlayerAccount>.instance.charData.UnlockItem(ID);
        }

        /// <summary>
        /// Uses the local character's slotId for the server call and needs a selected local
        /// character.
        /// </summary>
        public static bool UnlockCharacterElement(int ID)
        {
            if (!Singleton<PlayerAccount>.instance)
                return false;
            
            NetManager.instance.UnlockCharacterElement(GetSelectedCharacterLocal().slotId, ID);
            return GetSelectedCharacterLocal().UnlockItem(ID);
        }

        public static bool UnlockCharacterElementP2(int ID)
        {
            if (!Singleton<PlayerAccount>.instance)
                return false;

            NetManager.instance.UnlockCharacterElement(GetSelectedCharacterOther().slotId, ID);
            return GetSelectedCharacterOther().UnlockItem(ID);
        }

        //fonction pour unlock les items lors de changement de level
        public static int UnlockOnLevelUp(int passedLevel)
        {
            // Chooses one unlockable from the level's pool that the local character lacks (via
            // GetDifferentUnlockable), unlocks it and returns its ID. passedLevel indexes levels
            // directly and must be within its range.
            if(!Singleton<PlayerAccount>.instance)
                return -1;
            
            // Requires levels to hold more than one entry; otherwise nothing is unlocked and -1 is
            // returned.
            if (Singleton<PlayerAccount>.instance.m_progressionSettings && Singleton<PlayerAccount>.instance.m_progressionSettings.levels!=null && Singleton<PlayerAccount>.instance.m_progressionSettings.levels.Count > 1)
            {
                UnlockablePool computedUnlockable = Singleton<PlayerAccount>.instance.m_progressionSettings.levels[passedLevel].GetDifferentUnlockable(Singleton<PlayerAccount>.instance.m_progressionSettings.GetUnlockablesFromIDs(GetSelectedCharacterLocal().GetUnlockedItems()));
                int unlockedID = Singleton<PlayerAccount>.instance.m_progressionSettings.GetUnlockableID(computedUnlockable);
                // Only a non-negative ID is unlocked. A negative value from GetUnlockableID is
                // returned to the caller unchanged.
                if (unlockedID >= 0)
                {
                    UnlockCharacterElement(unlockedID);
                }
                return unlockedID;
            }

            return -1;
        }
        //fonction pour unlock les items lors de changement de level
        public static int UnlockOnLevelUpP2(int passedLevel)
        {
            // Mirrors UnlockOnLevelUp for player two's character, comparing against that
            // character's unlocked items.
            if(!Singleton<PlayerAccount>.instance)
                return -1;
            
            if (Singleton<PlayerAccount>.instance.m_progressionSettings && Singleton<PlayerAccount>.instance.m_progressionSettings.levels!=null && Singleton<PlayerAccount>.instance.m_progressionSettings.levels.Count > 1)
            {
                UnlockablePool computedUnlockable = Singleton<PlayerAccount>.instance.m_progressionSettings.levels[passedLevel].GetDifferentUnlockable(Singleton<PlayerAccount>.instance.m_progressionSettings.GetUnlockablesFromIDs(GetSelectedCharacterOther().GetUnlockedItems()));
                int unlockedID = Singleton<PlayerAccount>.instance.m_progressionSettings.GetUnlockableID(computedUnlockable);
                if (unlockedID >= 0)
                {
                    UnlockCharacterElementP2(unlockedID);
                }
                return unlockedID;
            }

            return -1;
        }

        /// <summary>
        /// Grants a special skill only when gameNumber is listed in unlockSpeSkillsGames. isStealth
        /// picks the stealth or hacker pool.
        /// </summary>
        public static int UnlockSpeSkills(bool isStealth, int gameNumber)
        {
            if(!Singleton<PlayerAccount>.instance || !Singleton<PlayerAccount>.instance.m_progressionSettings)
                return -1;

            if(!Singleton<PlayerAccount>.instance.m_progressionSettings.unlockSpeSkillsGames.Contains(gameNumber))
                return -1;

            UnlockablePool unlockPool = null;

            if(isStealth)
                unlockPool = Singleton<PlayerAccount>.instance.m_progressionSettings.stealthSpeSkill;
            else
                unlockPool = Singleton<PlayerAccount>.instance.m_progressionSettings.hackerSpeSkill;

            // The pool must hold more than one unlockable; otherwise -1 is returned.
            if(unlockPool != null && unlockPool.unlockablesGO != null && unlockPool.unlockablesGO.Count > 1)
            {
                // The items the local character already has are passed in so a different
                // unlockable is chosen.
                UnlockablePool computedUnlockable = unlockPool.GetDifferentUnlockable(Singleton<PlayerAccount>.instance.m_progressionSettings.GetUnlockablesFromIDs(GetSelectedCharacterLocal().GetUnlockedItems()));

                int unlockedID = Singleton<PlayerAccount>.instance.m_progressionSettings.GetUnlockableID(computedUnlockable);
                if (unlockedID >= 0)
                    UnlockCharacterElement(unlockedID);

                return unlockedID;
            }

            return -1;
        }
        /// <summary>
        /// Mirrors UnlockSpeSkills for player two's character.
        /// </summary>
        public static int UnlockSpeSkillsP2(bool isStealth, int gameNumber)
        {
            if(!Singleton<PlayerAccount>.instance || !Singleton<PlayerAccount>.instance.m_progressionSettings)
                return -1;

            if(!Singleton<PlayerAccount>.instance.m_progressionSettings.unlockSpeSkillsGames.Contains(gameNumber))
                return -1;

            UnlockablePool unlockPool = null;

            if(isStealth)
                unlockPool = Singleton<PlayerAccount>.instance.m_progressionSettings.stealthSpeSkill;
            else
                unlockPool = Singleton<PlayerAccount>.instance.m_progressionSettings.hackerSpeSkill;

            if(unlockPool != null && unlockPool.unlockablesGO != null && unlockPool.unlockablesGO.Count > 1)
            {
                UnlockablePool computedUnlockable = unlockPool.GetDifferentUnlockable(Singleton<PlayerAccount>.instance.m_progressionSettings.GetUnlockablesFromIDs(GetSelectedCharacterOther().GetUnlockedItems()));

                int unlockedID = Singleton<PlayerAccount>.instance.m_progressionSettings.GetUnlockableID(computedUnlockable);
                if (unlockedID >= 0)
                    UnlockCharacterElementP2(unlockedID);

                return unlockedID;
            }

            return -1;
        }

        /// <summary>
        /// True only when id is in the character's unlocked list. It is false without a character,
        /// instance or progression settings, or when the list is null or empty.
        /// </summary>
        public static bool SkillIsUnlocked(Character character, int id)
        {
            if(character == null || !Singleton<PlayerAccount>.instance || !Singleton<PlayerAccount>.instance.m_progressionSettings)
                return false;

            if(character.GetUnlockedItems() == null || character.GetUnlockedItems().Count < 1)
                return false;

            if(character.GetUnlockedItems().Contains(id))
                return true;

            return false;
        }

        /// <summary>
        /// Serializable container for the character list and the account-wide unlocks.
        /// </summary>
        [Serializable]
        public class CharacterData
        {
            public List<Character> characters;
            public List<int> unlockedItems;
            private static Func<Character, int> slotIdSelector;

            /// <summary>
            /// Creates the list on first use and adds only new IDs. It returns true for a new ID
            /// and false for a duplicate.
            /// </summary>
            public bool UnlockItem(int itemID)
            {
                if(unlockedItems == null)
                    unlockedItems = new List<int>();

                if(!unlockedItems.Contains(itemID))
                {
                    unlockedItems.Add(itemID);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Returns the live list reference, which is null until the first unlock or load.
            /// </summary>
            public List<int> GetUnlockableItems()
            {
                return unlockedItems;
            }

            /// <summary>
            /// Builds a new list sorted by slotId, highest first; for example slots [0, 2, 1]
            /// become [2, 1, 0].
            /// </summary>
            public void ReoarderCharactersByID()
            {
                if(characters == null || characters.Count < 1)
                    return;
                
                characters = characters.OrderByDescending(o => o.slotId).ToList();
            }

            /// <summary>
            /// Returns the smallest slot in [0, maxIdNb) with no character. With slots 0 and 2
            /// taken and maxIdNb 3 it returns 1. It returns -1 when every slot is taken or maxIdNb
            /// is 0 or less.
            /// </summary>
            public int FindFirstFreeID(int maxIdNb)
            {
                for (int i = 0; i < maxIdNb; i++)
                {
                    if (FindCharacterByID(i) == null)
                        return i;
                }

                return -1;
            }

            /// <summary>
            /// Replaces the first entry with the same slotId and never adds one; a null chara is
            /// ignored. characters must not be null when chara is non-null.
            /// </summary>
            public void SetCharacter(Character chara)
            {
                if (chara == null) 
                    return;

                for (int i = 0; i < characters.Count; i++)
                {
                    if (characters [i] != null && characters [i].slotId == chara.slotId) {
                        characters [i] = chara;
                        return;
                    }
                }
            }

            /// <summary>
            /// Returns the first non-null entry with that slotId, skipping null entries.
            /// </summary>
            public Character FindCharacterByID(int id)
            {
                if(characters == null || characters.Count == 0)
                    return null;

                foreach(var character in characters)
                {
                    if(character != null && character.slotId == id)
                        return character;
                }

                return null;
            }
        }

        /// <summary>
        /// Serializable per-slot character: appearance, xp and level, unlocks, mission counters and
        /// tutorial flags.
        /// </summary>
        [Serializable]
        public class Character
        {
            public string name = string.Empty;
            public int slotId;

            public int level;
            public int xp;
            public int seed;

            public short gender;
            public short race;
            public short furStyle;
            public short furColor;
            public short clothStyle;
            public short clothColor;
            public short accessory1;
            public short accessory2;
            public short accessory3;

            /// <summary>
            /// Null until UnlockItem is first called, unless it is filled by deserialization.
            /// </summary>
            public List<int> unlockedItems;
            
            public int missionsWonAsStealth;
            public int missionsWonAsHacker;
            public int missionsLostAsStealth;
            public int missionsLostAsHacker;
            
            public int consecutiveNormalMissionsWon;
            public int storyMissionsWon;
            
            //Tutorial is activated or not
            public bool isStealthTuto;
            /// <summary>
            /// Both tutorial flags are cleared on disconnection by HandleGameDisconnected.
            /// </summary>
            public bool isHackerTuto;

            public bool IsTutorial() { return isStealthTuto || isHackerTuto; }
            
            /// <summary>
            /// Wins over all missions, and 0 when none have been played. For example, 3 stealth
            /// wins, 1 hacker win and 4 losses give 4/8 = 0.5.
            /// </summary>
            public float successRate { get { return nbMissions == 0 ? 0.0f : (missionsWonAsStealth + missionsWonAsHacker) / (float)nbMissions; } }
            /// <summary>
            /// Share of all missions played in the stealth role, counting wins and losses. For
            /// example, 3 stealth wins and 1 stealth loss out of 8 missions give 0.5.
            /// </summary>
            public float roleRate { get { return nbMissions == 0 ? 0.0f : (missionsWonAsStealth + missionsLostAsStealth) / (float)nbMissions; } }
            public int nbMissions { get { return (missionsWonAsStealth + missionsWonAsHacker + missionsLostAsStealth + missionsLostAsHacker); } }

            public void Print()
            {
                Debug.Log("----------  Character ----------");

                Debug.Log(
                    "ID : " + slotId
                    + "\n name : " + name
                    + "\n level : " + level
                    + "\n xp : " + xp
                    + "\n seed : " + seed
                    + "\n gender : " + gender
                    + "\n race : " + race
                    + "\n furStyle : " + furStyle
                    + "\n furColor : " + furColor
                    + "\n clothStyle : " + clothStyle
                    + "\n clothColor : " + clothColor
                    + "\n accessory1 : " + accessory1
                    + "\n accessory2 : " + accessory2
                    + "\n accessory3 : " + accessory3
                    + "\n unlockedItems : " + unlockedItems
                    + "\n missionsWonAsStealth : " + missionsWonAsStealth
                    + "\n missionsWonAsHacker : " + missionsWonAsHacker
                    + "\n missionsLostAsStealth : " + missionsLostAsStealth
                    + "\n missionsLostAsHacker : " + missionsLostAsHacker
                    + "\n consecutiveNormalMissionsPlayed : " + consecutiveNormalMissionsWon
                    + "\n storyMissionsPlayed : " + storyMissionsWon
                    );
            }

            /// <summary>
            /// Packs 13 values in a fixed order. race sits at index 11 and level at 12, after the
            /// accessories, and must match CreateFromArray. name, unlockedItems, mission counters
            /// and tutorial flags are not included.
            /// </summary>
            public int[] ToArray()
            {
                int[] array = new int[13];

                array[0] = slotId;
                array[1] = xp;
                array[2] = seed;
                array[3] = (int)gender;
                array[4] = (int)furStyle;
                array[5] = (int)furColor;
                array[6] = (int)clothStyle;
                array[7] = (int)clothColor;
                array[8] = (int)accessory1;
                array[9] = (int)accessory2;
                array[10] = (int)accessory3;
                array[11] = (int)race;
                array[12] = level;
                return array;
            }

            /// <summary>
            /// name is set even when the array is too short. An array shorter than 13 leaves every
            /// other field unchanged, and extra entries are ignored. The short casts keep only the
            /// low 16 bits of each value.
            /// </summary>
            public void CreateFromArray(int[] array, string _name)
            {
                name = _name;
                if( array.Length < 13)
                    return;

                slotId = array[0];
                xp = array[1];
                seed = array[2];
                gender = (short)array[3];
                furStyle = (short)array[4];
                furColor = (short)array[5];
                clothStyle = (short)array[6];
                clothColor = (short)array[7];
                accessory1 = (short)array[8];
                accessory2 = (short)array[9];
                accessory3 = (short)array[10];
                race = (short)array[11];
                level = array[12];
            }

            /// <summary>
            /// Returns the live list, so changes made by the caller affect the character. It can be
            /// null.
            /// </summary>
            public List<int> GetUnlockedItems()
            {
                return unlockedItems;
            }

            /// <summary>
            /// Same rule as CharacterData.UnlockItem: the list is created on first use, and true is
            /// returned only for a new ID.
            /// </summary>
            public bool UnlockItem(int ID)
            {
                if(unlockedItems == null)
                    unlockedItems = new List<int>();

                if(!unlockedItems.Contains(ID))
                {
                    unlockedItems.Add(ID);
                    return true;
                }

                return false;
            }
        }
    }
}
