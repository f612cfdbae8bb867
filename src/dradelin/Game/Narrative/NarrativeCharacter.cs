/*
 * Builds and holds the player's generated story profile: pseudo, gender, race, three corporations,
 * former job, relationship texts, three NPCs (mentor, sidekick, damsel), a drama line and a story
 * plot. GenerateNarrativeCharacter seeds Unity's global random generator with the character seed,
 * then fills these fields from MainStoryDatabase lists, the corporation and NPC factories and a
 * JSON text asset. It ends by spreading the victim, antagonist and last-friend roles over the
 * three NPCs, read back through the Victim, Antagonist and LastFriend properties. GetConditions
 * exposes some values by text key, and SetLocalizationKey copies names and genders into the
 * LocalizationKey singleton; both read what generation left behind.
 */
using UnityEngine;
using System.Collections.Generic;
using dradelin.Game.ExternalFiles;
using dradelin.Core;

namespace dradelin.Game.Narrative
{
    public class NarrativeCharacter
    {
        public enum GenderEnum{ Male, Female, };
        public enum RaceEnum { cat, racoon, hind };


        /// <summary>
        /// Mission progress for this character; GenerateNarrativeCharacter creates it if still null
        /// and overwrites its seed, mission and plot.
        /// </summary>
        public NarrativeCharacter.StoryMissionData storyMissionData;

        /// <summary>
        /// Joined as "StoryPlots/Character" and loaded with Resources.Load, so the text asset must
        /// sit under a Resources folder and be named without its extension.
        /// </summary>
        public string folder = "StoryPlots";
        public string fileName = "Character";
        /// <summary>
        /// Parsed JSON, loaded once per instance on the first generation and reused by later calls.
        /// </summary>
        private NarrativeCharacter.CharacterData m_charData;
        /// <summary>
        /// Role indexes: 0 mentor, 1 sidekick, 2 damsel; -1 until generation, so the role
        /// properties return null before then.
        /// </summary>
        int victimRand = -1;
        int antagonistRand = -1;
        int lastFriendRand = -1;

        public string pseudo { get; set; }
        public GenderEnum gender { get; set; }
        public RaceEnum race { get; set; }
        public int seed { get; set; }

        public NarrativeCorpo corpoMain { get; set;}    
        public NarrativeCorpo corpoSide1 { get; set;}
        public NarrativeCorpo corpoSide2 { get; set;}

        public string playerFormerJob { get; set; }



        public string mentorRelationship { get; set; }
        public string mentorBackground { get; set; }
        public NarrativeNPC mentor{ get; set;}
            
        public string sidekickRelationship { get; set; }
        public NarrativeNPC sidekick { get; set;}
    
        public string damselRelationship { get; set; }
        public NarrativeNPC damsel { get; set; }


        /// <summary>
        /// Maps victimRand to an NPC, e.g. 2 returns damsel; any value outside 0..2 returns null.
        /// Antagonist and LastFriend follow the same mapping.
        /// </summary>
        public NarrativeNPC Victim { get {
                switch (victimRand)
                {
                    case 0:
                        return mentor;
                        
                    case 1:
                        return sidekick;

                    case 2:
                        return damsel;
    
                    default:
                        return null;
                        
                }
            }
        }

        public NarrativeNPC Antagonist { get {

                switch (antagonistRand)
                {
                    case 0:
                        return mentor;

                    case 1:
                        return sidekick;

                    case 2:
                        return damsel;

                    default:
                        return null;
                }
            }
        }
        public NarrativeNPC LastFriend { get {
                switch (lastFriendRand)
                {
                    case 0:
                        return mentor;

                    case 1:
                        return sidekick;

                    case 2:
                        return damsel;

                    default:
                        return null;
                }
            }
        }

        public string drama { get; set; }


        /// <summary>
        /// Replaces any existing StoryMissionData, so a seed or plot stored there earlier is lost.
        /// </summary>
        public void SetStoryMissionData(string storyPlot, int currentMission, int seed)
        {
            this.storyMissionData = new StoryMissionData(storyPlot, currentMission, seed);
        }
        

        /// <summary>
        /// Tutorial is 0 and Mission1 to Mission10 take 1 to 10; Ending is pinned to 100 and None
        /// to -1, so an int cast only lands on a named member for these values.
        /// </summary>
        public enum MissionID
        {
            None = -1,
            Tutorial = 0,
            Mission1,
            Mission2,
            Mission3,
            Mission4,
            Mission5,
            Mission6,
            Mission7,
            Mission8,
            Mission9,
            Mission10,
            Ending = 100,
        }

        /// <summary>
        /// Stored mission state; the constructor takes a plain int and casts it, e.g. 3 becomes
        /// Mission3 and 100 becomes Ending.
        /// </summary>
        public class StoryMissionData
        {
            public StoryMissionData()
            {
            }

            public StoryMissionData(string plot, int currentMission, int seed)
            {
                this.storyPlot = plot;
                this.currentMissionID = (NarrativeCharacter.MissionID)currentMission;
                this.storySeed = seed;
            }

            public string storyPlot { get; set; }
            private MissionID currentMissionID;
            /// <summary>
            /// The getter overrides the stored value in tutorials: stealth tutorial yields
            /// Tutorial, hacker tutorial yields Mission1, with stealth checked first. The setter
            /// always stores, so the real value returns once neither tutorial applies.
            /// </summary>
            public MissionID CurrentMissionID
            {
                get
                {
                    if (PlayerAccount.IsStealthTutorial())
                        return MissionID.Tutorial;
                    else if (PlayerAccount.IsHackerTutorial())
                        return MissionID.Mission1;

                    return currentMissionID;
                }
                set { currentMissionID = value; }
            }
            public int storySeed { get; set; }
        }


        /// <summary>
        /// Shape of the JSON asset read by JsonUtility; the field names must match the JSON keys
        /// for lists to be filled.
        /// </summary>
        [System.Serializable]
        public class CharacterData
        {
            public List<Item> StoryPlot;
            public List<Item> TutorialDialog;
            public List<Item> Drama;
            public List<Item> PlayerFormerJob;
        }

        /// <summary>
        /// One JSON list entry; Value starts empty, so a missing key leaves an empty string rather
        /// than null.
        /// </summary>
        [System.Serializable]
        public class Item
        {
            public string Value = string.Empty;
        }



        /// <summary>
        /// _gender and _race are cast straight to the enums; seedParam of -1 or lower keeps the
        /// current seed property.
        /// </summary>
        public void GenerateNarrativeCharacter(MissionID currentMission, int _gender, int _race,int seedParam = -1)
        {
            if (storyMissionData == null)
                storyMissionData = new StoryMissionData();

            // Without the story database nothing else is generated, but storyMissionData has
            // already been created above.
            if (MainStoryDatabase.instance == null)
                return;
            if (PlayerData.instance != null)
                pseudo = PlayerData.instance.playerName;
            else
                pseudo = string.Empty;

            if(seedParam > -1)
                seed = seedParam;

            // Seeds Unity's global generator; every later Random call in this method consumes the
            // sequence in order, so inserting or reordering a draw changes all later picks for the
            // same seed.
            Random.seed = seed;
            storyMissionData.storySeed = seed;
            storyMissionData.CurrentMissionID = currentMission;
            int rand = Random.Range(0, 2);



            // A _race of 1 is then adjusted by gender: Female gives hind, Male gives racoon; 0
            // stays cat and 2 stays hind.
            this.gender = (GenderEnum)_gender;
            this.race = (RaceEnum)_race;

            //precheck race for hind
            if( gender == GenderEnum.Female && _race == 1 )
            {
                race = RaceEnum.hind; 
            }

            if( gender == GenderEnum.Male && _race == 1 )
            {
                race = RaceEnum.racoon; 
            }
            


            // The main corporation is later given to the mentor, side corporation 1 to the
            // sidekick and side corporation 2 to the damsel.
            CorpoFactory cf = new CorpoFactory();
            corpoMain = cf.GenerateUnique();
            corpoSide1 = cf.GenerateUnique();
            corpoSide2 = cf.GenerateUnique();
            NPCFactory npcf = new NPCFactory();



            rand = Random.Range(0, 2);
            // Each pick goes through RandStringInArray, so an empty or missing list yields null
            // for that field.
            playerFormerJob = RandStringInArray(MainStoryDatabase.instance.storyData.ToArray(MainStoryDatabase.instance.storyData.PlayerFormerJob));
            mentorRelationship = RandStringInArray(MainStoryDatabase.instance.storyData.ToArray(MainStoryDatabase.instance.storyData.MentorRelationship));
            mentorBackground = RandStringInArray(MainStoryDatabase.instance.storyData.ToArray(MainStoryDatabase.instance.storyData.MentorBackground));
            sidekickRelationship = RandStringInArray(MainStoryDatabase.instance.storyData.ToArray(MainStoryDatabase.instance.storyData.SidekickRelationship));
            // For a female player the damsel relationship is redrawn until it lacks the substring
            // "wife" (case-sensitive), so the list must hold at least one such entry for the loop
            // to end.
            do
            {
                damselRelationship = RandStringInArray(MainStoryDatabase.instance.storyData.ToArray(MainStoryDatabase.instance.storyData.DamselRelationship));
            } while (gender == GenderEnum.Female && damselRelationship.Contains("wife"));


            // The NPCs are built from the relationship strings just drawn, so the relationships
            // must be set first.
            mentor = npcf.GenerateMentor(mentorRelationship, this.gender, this.race, corpoMain);
            sidekick = npcf.GenerateSidekick(sidekickRelationship, this.gender, this.race, corpoSide1);
            damsel = npcf.GenerateDamsel(damselRelationship, this.gender, this.race, corpoSide2);





            // Loaded only when not yet cached; later generations reuse the same parsed data.
            if (m_charData == null)
            {
                string path = folder + "/" + fileName;
                TextAsset asset = Resources.Load<TextAsset>(path);
                m_charData = JsonUtility.FromJson<NarrativeCharacter.CharacterData>(asset.text);
            }

            if (m_charData != null)
            {
                if (m_charData.Drama != null)
                {
                    // Random.Range with ints excludes the upper bound, so the index falls in 0 to
                    // Count-1.
                    rand = Random.Range(0, m_charData.Drama.Count);
                    if (m_charData.Drama[rand] != null)
                        this.drama = m_charData.Drama[rand].Value;
                }

                if (m_charData.StoryPlot != null)
                {
                    // Overwrites the plot given to SetStoryMissionData with one picked from the
                    // JSON list.
                    rand = Random.Range(0, m_charData.StoryPlot.Count);
                    if (m_charData.StoryPlot[rand] != null)
                        this.storyMissionData.storyPlot = m_charData.StoryPlot[rand].Value;
                }
            }
            ////// END OF GENERAL PARAM ////// START OF STORY DATA CHECK

            #region any kind of story check we want
            victimRand = Random.Range(0, 3);
            // The antagonist is redrawn until it differs from the victim, and the last friend
            // until it differs from both, so the three roles always take mentor, sidekick and
            // damsel once each. Example: victim 2, antagonist draws 2 then 0, so the last friend
            // can only end on 1.
            do
            {
                antagonistRand = Random.Range(0, 3);
            } while (victimRand == antagonistRand);

            do
            {
                lastFriendRand = Random.Range(0, 3);
            } while (lastFriendRand == antagonistRand || lastFriendRand == victimRand);


            if (victimRand == antagonistRand || victimRand == lastFriendRand || lastFriendRand == antagonistRand)
                Debug.LogError("!!! SAME NPC !!!");
            #endregion


        }

        /// <summary>
        /// Matches the key case-insensitively, e.g. "Player Sex" returns "Male" or "Female"; an
        /// empty or unknown key returns null.
        /// </summary>
        public string GetConditions(string conditionType)
        {
            if( string.IsNullOrEmpty(conditionType))
                return null;

            if (conditionType.ToLower().Equals("player former job"))
                return this.playerFormerJob;
            else if (conditionType.ToLower().Equals("player sex"))
                return this.gender.ToString();
            else if (conditionType.ToLower().Equals("mentor relationship"))
                return this.mentorRelationship;
            else if (conditionType.ToLower().Equals("damsel relationship"))
                return this.damselRelationship;
            else if (conditionType.ToLower().Equals("sidekick relationship"))
                return this.sidekickRelationship;
            else if (conditionType.ToLower().Equals("mentor background"))
                return this.mentorBackground;

            return null;
        }

        /// <summary>
        /// Writes to the primary slots, or to the alternate slots when isAlt is true; returns at
        /// once when no LocalizationKey instance exists.
        /// </summary>
        public void SetLocalizationKey(bool isAlt = false)
        {
            if (!LocalizationKey.instance)
                return;

            if (this.mentor != null)
            {
                // Names are joined with no separator, e.g. "Ann" and "Lee" become "AnnLee".
                SetLocValue(ref LocalizationKey.instance.mentorName,
                    mentor.firstName + mentor.lastName,
                    isAlt);
            }

            if (this.sidekick != null)
            {
                SetLocValue(ref LocalizationKey.instance.sidekickName,
                    sidekick.firstName + sidekick.lastName,
                    isAlt);
            }


            if (this.damsel != null)
            {
                SetLocValue(ref LocalizationKey.instance.damselName,
                    damsel.firstName + damsel.lastName,
                    isAlt);
            }

            if (this.Victim != null)
            {
                SetLocValue(ref LocalizationKey.instance.victimName,
                    this.Victim.firstName + this.Victim.lastName,
                    isAlt);
            }

            if (this.Antagonist != null)
            {
                SetLocValue(ref LocalizationKey.instance.antagonistName,
                    this.Antagonist.firstName + this.Antagonist.lastName,
                    isAlt);
            }

            if (this.LastFriend != null)
            {
                SetLocValue(ref LocalizationKey.instance.lastfriendName,
                    this.LastFriend.firstName + this.LastFriend.lastName,
                    isAlt);
            }
            // isMale

            SetLocGenderValue(ref LocalizationKey.instance.PlayerGender, this.gender == GenderEnum.Male ? true : false,
                    isAlt);


            if (this.mentor != null)
            {
                SetLocGenderValue(ref LocalizationKey.instance.MentorGender, this.mentor.gender == NarrativeNPC.GenderEnum.Male ? true : false,
                    isAlt);
            }

            if (this.sidekick != null)
            {
                SetLocGenderValue(ref LocalizationKey.instance.SidekickGender, this.sidekick.gender == NarrativeNPC.GenderEnum.Male ? true : false,
                    isAlt);
            }

            if (this.Victim != null)
            {
                SetLocGenderValue(ref LocalizationKey.instance.VictimGender, this.Victim.gender == NarrativeNPC.GenderEnum.Male ? true : false,
                    isAlt);
            }

            if (this.LastFriend != null)
            {
                SetLocGenderValue(ref LocalizationKey.instance.LastfriendGender, this.LastFriend.gender == NarrativeNPC.GenderEnum.Male ? true : false,
                    isAlt);
            }
        }

        /// <summary>
        /// A null key or an empty value leaves the existing keyword untouched.
        /// </summary>
        private void SetLocValue(ref LocalizationKey.LocalizationKeyword key, string value, bool isAlt)
        {
            if (key == null || string.IsNullOrEmpty(value))
                return;

            if (isAlt)
                key.altValue = value;
            else
                key.value = value;
        }
        /// <summary>
        /// Only a null key is skipped; the flag is always written, so false overwrites an earlier
        /// true.
        /// </summary>
        private void SetLocGenderValue(ref LocalizationKey.LocalizationGenderKeyword key, bool isMale, bool isAlt)
        {
            if (key == null )
                return;

            if (isAlt)
                key.altIsMale = isMale;
            else
                key.isMale = isMale;
        }
        /// <summary>
        /// Returns null for a null or empty array, otherwise one element chosen by the shared Unity
        /// generator.
        /// </summary>
        private string RandStringInArray(string[] array)
        {
            if (array == null || array.Length < 1)
                return null;

            // Range(0, int.MaxValue) yields 0 to int.MaxValue-1; the modulo folds it into an
            // index, e.g. 17 with 5 entries picks index 2.
            int randLocal = UnityEngine.Random.Range(0, int.MaxValue);

            return array[randLocal % array.Length];
        }
        /// <summary>
        /// Reads all three corporations without null checks, so it needs a character that has been
        /// generated.
        /// </summary>
        public override string ToString()
        {
            string result = "My main corpo is" + this.corpoMain.name + "\n";
            result += "My side corpo 1 is" + corpoSide1.name + "\n";
            result += "My side corpo 1 is" + corpoSide2.name + "\n";

            if(this.mentor != null)
                result += "---mentor is : \n" + mentor.ToString();

            if (this.sidekick != null)
                result += "---sidekick is : \n" + sidekick.ToString();

            if (this.damsel != null)
                result += "---damsel is : \n" + damsel.ToString();


            if (drama != null)
                result += "Drama is : \n" + drama;
            return result;

        }
    }
}
