/*
 * Builds NarrativeNPC records for a narrative: mentors, sidekicks, damsels and generic NPCs. Each
 * public entry point loads the NPC name and trait tables from a JSON text resource on first use
 * and caches them in m_NPCData. It then hands off to a private builder that draws a fixed series
 * of random integers and uses them to pick gender, race, corporations, motivation and age. At the
 * end the builder replaces the names with ones cut from a RandomNameGenerator string for the
 * chosen race. Per-instance lists record which name and pseudonym entries have been handed out, so
 * draws avoid repeats until a pool runs dry.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace dradelin.Game.Narrative
{
[AddComponentMenu("xlDev/Narrative/NPCFactory")]
    public class NPCFactory
    {
        /// <summary>
        /// Entries already handed out by this factory instance. The pool methods filter these out
        /// with Except, and because none of the entry classes override Equals, the comparison is by
        /// reference. It only matches because m_NPCData is loaded once and its entry objects stay
        /// the same for the factory's lifetime.
        /// </summary>
        private List<MaleFirstName> m_GeneratedMaleFirstName = new List<MaleFirstName>();
        private List<FemaleFirstName> m_GeneratedFemaleFirstName = new List<FemaleFirstName>();
        private List<LastName> m_GeneratedLastName = new List<LastName>();
        private List<Pseudo> m_GeneratedMalePseudo = new List<Pseudo>();
        private List<Pseudo> m_GeneratedFemalePseudo = new List<Pseudo>();
        /// <summary>
        /// Loaded lazily by whichever public Generate method runs first, then kept for the lifetime
        /// of this instance. Every builder and pool method reads it.
        /// </summary>
        private NPCData m_NPCData;

        private NPCPortraitGenerator portraitGenerator;

        /// <summary>
        /// Shape of the NPC JSON resource. JsonUtility fills public fields whose names match the
        /// JSON keys, so renaming a field here changes which key it reads. Each list holds wrapper
        /// objects rather than strings, and the wrappers' identity is what the used-entry lists
        /// track.
        /// </summary>
        [System.Serializable]
        public class NPCData
        {
        	public List<MaleFirstName> MaleFirstName;
            public List<FemaleFirstName> FemaleFirstName;
            public List<LastName> LastName;
            public List<Pseudo> MalePseudo;
            public List<Pseudo> FemalePseudo;
            public List<Race> Race;
            public List<MentorMotivation> MentorMotivation;
            public List<SidekickMotivation> SidekickMotivation;
            public List<DamselMotivation> DamselMotivation;
            public List<Age> Age;
        }

        [System.Serializable]
        public class MaleFirstName
        {
        	public string Value = string.Empty;
        }
        [System.Serializable]
        public class FemaleFirstName
        {
        	public string Value = string.Empty;
        }
        [System.Serializable]
        public class LastName
        {
        	public string Value = string.Empty;
        }
        [System.Serializable]
        public class Pseudo
        {
        	public string Value = string.Empty;
        }
        [System.Serializable]
        public class Race 
        {
        	public string Value = string.Empty;
        }
        [System.Serializable]
        public class MentorMotivation 
        {
        	public string Value = string.Empty;
        }
        [System.Serializable]
        public class SidekickMotivation 
        {
        	public string Value = string.Empty;
        }
        [System.Serializable]
        public class DamselMotivation 
        {
        	public string Value = string.Empty;
        }
        [System.Serializable]
        public class Age 
        {
        	/// <summary>
        	/// Both numbers are stored as strings and parsed with int.Parse at every use. Only the
        	/// first Age entry is ever read, giving ages from Min up to Min + MaxRange - 1.
        	/// </summary>
        	public string Min = string.Empty;
        	public string MaxRange = string.Empty;
        }

        /// <summary>
        /// The first call on this instance reads the NPC text asset from a Resources folder and
        /// parses it; later calls reuse the parsed data. If the asset is missing, Resources.Load
        /// returns null and reading .text throws before the null check below. The null return is
        /// reached only if FromJson itself yields null.
        /// </summary>
        internal NarrativeNPC GenerateMentor(string mentorRelationship, NarrativeCharacter.GenderEnum playerGender, NarrativeCharacter.RaceEnum playerRace, NarrativeCorpo corpo = null)
        {
            if (m_NPCData == null) {
                var dailymodes = Resources.Load<TextAsset>("NPC");
                m_NPCData = UnityEngine.JsonUtility.FromJson<NPCData>(dailymodes.text);
            }

            if (m_NPCData != null)
            {
                return GenerateUniqueMentor(mentorRelationship, playerGender, playerRace,corpo);
            }

            return null;

        }

        /// <summary>
        /// Draws the seed and then seven values, in a fixed order, from Unity's shared random
        /// state, so the sequence other callers see afterwards depends on this count. Value _0
        /// decides gender, _2 and _3 index the name pools, _6 decides both race and motivation, and
        /// _7 decides age.
        /// </summary>
        private NarrativeNPC GenerateUniqueMentor(string mentorRelationship, NarrativeCharacter.GenderEnum playerGender, NarrativeCharacter.RaceEnum playerRace, NarrativeCorpo corpo = null)
        {
            NarrativeNPC mentor = new NarrativeNPC();
            // The seed is drawn first and only stored on the NPC; nothing in this builder is
            // derived from it.
            mentor.seed = UnityEngine.Random.Range(0, int.MaxValue);
            
            int dummyRandomValue_0 = UnityEngine.Random.Range(0, int.MaxValue);
            int dummyRandomValue_2 = UnityEngine.Random.Range(0, int.MaxValue);
            int dummyRandomValue_3 = UnityEngine.Random.Range(0, int.MaxValue);
            int dummyRandomValue_4 = UnityEngine.Random.Range(0, int.MaxValue);
            int dummyRandomValue_5 = UnityEngine.Random.Range(0, int.MaxValue);
            int dummyRandomValue_6 = UnityEngine.Random.Range(0, int.MaxValue);
            int dummyRandomValue_7 = UnityEngine.Random.Range(0, int.MaxValue);
            
            // Relationship strings are compared exactly and case-sensitively. These four force a
            // male mentor and the next two a female one. Any other text, including a different
            // capitalisation, falls to a coin flip on the parity of _0.
            if (mentorRelationship == "Old Brother" || mentorRelationship == "Father" || mentorRelationship == "Uncle" || mentorRelationship == "Little brother") {
            	mentor.gender = NarrativeNPC.GenderEnum.Male;
            	mentor.firstName = GenerateUniqueMaleFirstName(dummyRandomValue_2);
            }
            else if (mentorRelationship == "Big sister" || mentorRelationship == "Mother") {
             	mentor.gender = NarrativeNPC.GenderEnum.Female;
            	mentor.firstName = GenerateUniqueFemaleFirstName(dummyRandomValue_2);
            }
            else if (dummyRandomValue_0 % 2 == 0) {            	
	            mentor.gender = NarrativeNPC.GenderEnum.Male;
    	        mentor.firstName = GenerateUniqueMaleFirstName(dummyRandomValue_2);
	        } 
	        else {
	        	mentor.gender = NarrativeNPC.GenderEnum.Female;
	            mentor.firstName = GenerateUniqueFemaleFirstName(dummyRandomValue_2);
	        }
	        
            mentor.lastName = GenerateUniqueLastName(dummyRandomValue_3);
            
            // Family relationships copy the player's race. A playerRace outside the three listed
            // cases leaves mentor.race as NarrativeNPC set it at construction.
            if (mentorRelationship == "Old Brother" || mentorRelationship == "Father" || mentorRelationship == "Uncle" || mentorRelationship == "Little brother" || mentorRelationship == "Big sister" || mentorRelationship == "Mother") {
                switch (playerRace) {
            	    case NarrativeCharacter.RaceEnum.cat:
		                mentor.race = NarrativeNPC.RaceEnum.cat;
		                break;
		            case NarrativeCharacter.RaceEnum.racoon:
		                mentor.race = NarrativeNPC.RaceEnum.racoon;
		                break;
		            case NarrativeCharacter.RaceEnum.hind:
		                mentor.race = NarrativeNPC.RaceEnum.hind;
		                break;
		            default:
		                break;
            	}
            }
            else {
	            // Non-family mentors get one of two races other than the player's, chosen by the
	            // parity of _6. For example, a cat player with _6 = 41 gets fox.
	            switch (playerRace) 
	            {
	            	case NarrativeCharacter.RaceEnum.cat:
		                mentor.race = (dummyRandomValue_6 % 2 == 0) ? NarrativeNPC.RaceEnum.racoon : NarrativeNPC.RaceEnum.fox;
		                break;
		            case NarrativeCharacter.RaceEnum.racoon:
		                mentor.race = (dummyRandomValue_6 % 2 == 0) ? NarrativeNPC.RaceEnum.cat : NarrativeNPC.RaceEnum.fox;
		                break;
		            case NarrativeCharacter.RaceEnum.hind:
		                mentor.race = (dummyRandomValue_6 % 2 == 0) ? NarrativeNPC.RaceEnum.cat : NarrativeNPC.RaceEnum.racoon;
		                break;
		            default:
		                break;
	            }
            }
            // corpos
            mentor.corpoMain = corpo;
            // A fresh CorpoFactory is made on each call, and Generate runs before
            // GenerateOtherCorpo. The corpo passed here may be null, whereas the damsel and
            // generic builders branch on it.
            var otherCorpo = new CorpoFactory();
            otherCorpo.Generate();
            mentor.secondaryCorpo = otherCorpo.GenerateOtherCorpo(corpo);
            
            // The index is computed before the element null check, so an empty MentorMotivation
            // list makes the modulo throw DivideByZeroException. Because _6 also picked the race,
            // the two choices are linked: with an even-length list, an even _6 always lands on an
            // even index.
            if (m_NPCData != null && m_NPCData.MentorMotivation != null && m_NPCData.MentorMotivation[dummyRandomValue_6 % m_NPCData.MentorMotivation.Count] != null)
            {
                mentor.motivation = m_NPCData.MentorMotivation[dummyRandomValue_6 % m_NPCData.MentorMotivation.Count].Value;
            }
            
            if (m_NPCData != null && m_NPCData.Age != null)
            {
                // Age = Min + (_7 % MaxRange). For example, Min "20", MaxRange "30" and _7 = 47
                // give 20 + 17 = 37. A MaxRange of "0" throws DivideByZeroException, non-numeric
                // text throws FormatException, and an empty Age list throws on index 0.
                mentor.age = int.Parse(m_NPCData.Age[0].Min) + (dummyRandomValue_7 % int.Parse(m_NPCData.Age[0].MaxRange));
            }
            
            // name
            string genericName = RandomNameGenerator.GenerateCharacterFromRace(mentor.race);
            // The names drawn from the pools above are overwritten here, though the pool calls
            // have still marked their entries as used. firstName keeps everything up to and
            // including the first '.', so "A. Smith" yields "A."; with no '.', IndexOf returns -1
            // and the result is empty.
            mentor.firstName = genericName.Substring(0, genericName.IndexOf(".") + 1);
            // lastName is everything after the first space, so "A. Smith" gives "Smith". With no
            // space the start index is 0 and the whole string is kept.
            mentor.lastName = genericName.Substring(genericName.IndexOf(" ") + 1, genericName.Length - (genericName.IndexOf(" ") + 1));
            
            
            return mentor;
        }
        
        
        
        

        /// <summary>
        /// Same lazy load and null handling as GenerateMentor, then hands off to the sidekick
        /// builder.
        /// </summary>
        public NarrativeNPC GenerateSidekick(string sidekickRelationship, NarrativeCharacter.GenderEnum playerGender, NarrativeCharacter.RaceEnum playerRace, NarrativeCorpo corpo = null)
        {
            if (m_NPCData == null) {
                var dailymodes = Resources.Load<TextAsset>("NPC");
                m_NPCData = UnityEngine.JsonUtility.FromJson<NPCData>(dailymodes.text);
            }

            if (m_NPCData != null)
            {
                return GenerateUniqueSidekick(sidekickRelationship,playerGender, playerRace, corpo);
            }

            return null;

        }

        /// <summary>
        /// Same draw order and formulas as the mentor builder, with a different rule set. Only
        /// "Little brother" forces a male sidekick, and "Little brother" or "Cousin" copy the
        /// player's race. The last name is drawn after the race rather than before it.
        /// </summary>
        private NarrativeNPC GenerateUniqueSidekick(string sidekickRelationship, NarrativeCharacter.GenderEnum playerGender, NarrativeCharacter.RaceEnum playerRace, NarrativeCorpo corpo)
        {
            NarrativeNPC sidekick = new NarrativeNPC();
            sidekick.seed = UnityEngine.Random.Range(0, int.MaxValue);
            
            int dummyRandomValue_0 = UnityEngine.Random.Range(0, int.MaxValue);
            int dummyRandomValue_2 = UnityEngine.Random.Range(0, int.MaxValue);
            int dummyRandomValue_3 = UnityEngine.Random.Range(0, int.MaxValue);
            int dummyRandomValue_4 = UnityEngine.Random.Range(0, int.MaxValue);
            int dummyRandomValue_5 = UnityEngine.Random.Range(0, int.MaxValue);
            int dummyRandomValue_6 = UnityEngine.Random.Range(0, int.MaxValue);
            int dummyRandomValue_7 = UnityEngine.Random.Range(0, int.MaxValue);
            
            if (sidekickRelationship == "Little brother") {
            	sidekick.gender = NarrativeNPC.GenderEnum.Male;
            	sidekick.firstName = GenerateUniqueMaleFirstName(dummyRandomValue_2);
            }
            else if (dummyRandomValue_0 % 2 == 0) {
	            sidekick.gender = NarrativeNPC.GenderEnum.Male;
    	        sidekick.firstName = GenerateUniqueMaleFirstName(dummyRandomValue_2);
	        } 
	        else {
	        	sidekick.gender = NarrativeNPC.GenderEnum.Female;
	            sidekick.firstName = GenerateUniqueFemaleFirstName(dummyRandomValue_2);
	        }
	        
            if (sidekickRelationship == "Little brother" || sidekickRelationship == "Cousin") {
            	switch (playerRace) {
            	    case NarrativeCharacter.RaceEnum.cat:
		                sidekick.race = NarrativeNPC.RaceEnum.cat;
		                break;
		            case NarrativeCharacter.RaceEnum.racoon:
		                sidekick.race = NarrativeNPC.RaceEnum.racoon;
		                break;
		            case NarrativeCharacter.RaceEnum.hind:
		                sidekick.race = NarrativeNPC.RaceEnum.hind;
		                break;
		            default:
		                break;
            	}
            }
            else {
	        	// Any other relationship picks a race other than the player's from the parity of
	        	// _6, as for mentors.
	        	switch (playerRace) 
		        {
		        	case NarrativeCharacter.RaceEnum.cat:
		                sidekick.race = (dummyRandomValue_6 % 2 == 0) ? NarrativeNPC.RaceEnum.racoon : NarrativeNPC.RaceEnum.fox;
		                break;
		            case NarrativeCharacter.RaceEnum.racoon:
		                sidekick.race = (dummyRandomValue_6 % 2 == 0) ? NarrativeNPC.RaceEnum.cat : NarrativeNPC.RaceEnum.fox;
		                break;
		            case NarrativeCharacter.RaceEnum.hind:
		                sidekick.race = (dummyRandomValue_6 % 2 == 0) ? NarrativeNPC.RaceEnum.cat : NarrativeNPC.RaceEnum.racoon;
		                break;
		            default:
		                break;
		        }
            }
            
            sidekick.lastName = GenerateUniqueLastName(dummyRandomValue_3);
            
            sidekick.corpoMain = corpo;
            var otherCorpo = new CorpoFactory();
            otherCorpo.Generate();
            sidekick.secondaryCorpo = otherCorpo.GenerateOtherCorpo(corpo);
            
            // Same index rule as the mentor motivation: _6 modulo the list count, shared with the
            // race choice above.
            if (m_NPCData != null && m_NPCData.SidekickMotivation != null && m_NPCData.SidekickMotivation[dummyRandomValue_6 % m_NPCData.SidekickMotivation.Count] != null)
            {
                sidekick.motivation = m_NPCData.SidekickMotivation[dummyRandomValue_6 % m_NPCData.SidekickMotivation.Count].Value;
            }
            
            if (m_NPCData != null && m_NPCData.Age != null)
            {
                sidekick.age = int.Parse(m_NPCData.Age[0].Min) + (dummyRandomValue_7 % int.Parse(m_NPCData.Age[0].MaxRange));
            }
            
            // name
            string genericName = RandomNameGenerator.GenerateCharacterFromRace(sidekick.race);
            sidekick.firstName = genericName.Substring(0, genericName.IndexOf(".") + 1);
            sidekick.lastName = genericName.Substring(genericName.IndexOf(" ") + 1, genericName.Length - (genericName.IndexOf(" ") + 1));
            
            return sidekick;
        }
        
        
        
        
        /// <summary>
        /// Same lazy load as the other entry points, then hands off to the damsel builder.
        /// </summary>
        public NarrativeNPC GenerateDamsel(string damselRelationship, NarrativeCharacter.GenderEnum playerGender, NarrativeCharacter.RaceEnum playerRace, NarrativeCorpo corpo = null)
        {
            if (m_NPCData == null) {
                var dailymodes = Resources.Load<TextAsset>("NPC");
                m_NPCData = UnityEngine.JsonUtility.FromJson<NPCData>(dailymodes.text);
            }

            if (m_NPCData != null)
            {
                return GenerateUniqueDamsel(damselRelationship,playerGender, playerRace, corpo);
            }

            return null;

        }

        /// <summary>
        /// Damsels are always female whatever the relationship. "Sister" and "Cousin" copy the
        /// player's race, and any other text picks another race from the parity of _6.
        /// </summary>
        private NarrativeNPC GenerateUniqueDamsel(string damselRelationship, NarrativeCharacter.GenderEnum playerGender, NarrativeCharacter.RaceEnum playerRace, NarrativeCorpo corpo = null)
        {
            NarrativeNPC damsel = new NarrativeNPC();
            damsel.seed = UnityEngine.Random.Range(0, int.MaxValue);
            
            int dummyRandomValue_0 = UnityEngine.Random.Range(0, int.MaxValue);
            int dummyRandomValue_2 = UnityEngine.Random.Range(0, int.MaxValue);
            int dummyRandomValue_3 = UnityEngine.Random.Range(0, int.MaxValue);
            int dummyRandomValue_4 = UnityEngine.Random.Range(0, int.MaxValue);
            int dummyRandomValue_5 = UnityEngine.Random.Range(0, int.MaxValue);
            int dummyRandomValue_6 = UnityEngine.Random.Range(0, int.MaxValue);
            int dummyRandomValue_7 = UnityEngine.Random.Range(0, int.MaxValue);
            
            damsel.gender = NarrativeNPC.GenderEnum.Female;
            damsel.firstName = GenerateUniqueFemaleFirstName(dummyRandomValue_2);
            
            damsel.lastName = GenerateUniqueLastName(dummyRandomValue_3);
            
            if (damselRelationship == "Sister" || damselRelationship == "Cousin") {
            	switch (playerRace) {
            	    case NarrativeCharacter.RaceEnum.cat:
		                damsel.race = NarrativeNPC.RaceEnum.cat;
		                break;
		            case NarrativeCharacter.RaceEnum.racoon:
		                damsel.race = NarrativeNPC.RaceEnum.racoon;
		                break;
		            case NarrativeCharacter.RaceEnum.hind:
		                damsel.race = NarrativeNPC.RaceEnum.hind;
		                break;
		            default:
		                break;
            	}
            }
       		else {
        	 	switch (playerRace) 
	         	{
	             	case NarrativeCharacter.RaceEnum.cat:
		               	damsel.race = (dummyRandomValue_6 % 2 == 0) ? NarrativeNPC.RaceEnum.racoon : NarrativeNPC.RaceEnum.fox;
		               	break;
		           	case NarrativeCharacter.RaceEnum.racoon:
		               	damsel.race = (dummyRandomValue_6 % 2 == 0) ? NarrativeNPC.RaceEnum.cat : NarrativeNPC.RaceEnum.fox;
		               	break;
		           	case NarrativeCharacter.RaceEnum.hind:
		               	damsel.race = (dummyRandomValue_6 % 2 == 0) ? NarrativeNPC.RaceEnum.cat : NarrativeNPC.RaceEnum.racoon;
		               	break;
		           	default:
		               	break;
	         	}
            }
            // corpo
            if (corpo != null)
            {
                // With a given corpo this follows the mentor path. Without one, both corporations
                // come from two GenerateUnique calls on a single CorpoFactory instance.
                damsel.corpoMain = corpo;
                var otherCorpo = new CorpoFactory();
                otherCorpo.Generate();
                damsel.secondaryCorpo = otherCorpo.GenerateOtherCorpo(corpo);
            }
            else
            {
                var corpoA = new CorpoFactory();
                damsel.corpoMain = corpoA.GenerateUnique();
                damsel.secondaryCorpo = corpoA.GenerateUnique();
            }
            
            if (m_NPCData != null && m_NPCData.DamselMotivation != null && m_NPCData.DamselMotivation[dummyRandomValue_6 % m_NPCData.DamselMotivation.Count] != null)
            {
                damsel.motivation = m_NPCData.DamselMotivation[dummyRandomValue_6 % m_NPCData.DamselMotivation.Count].Value;
            }
            
            if (m_NPCData != null && m_NPCData.Age != null)
            {
                damsel.age = int.Parse(m_NPCData.Age[0].Min) + (dummyRandomValue_7 % int.Parse(m_NPCData.Age[0].MaxRange));
            }
            
            // name
            string genericName = RandomNameGenerator.GenerateCharacterFromRace(damsel.race);
            damsel.firstName = genericName.Substring(0, genericName.IndexOf(".") + 1);
            damsel.lastName = genericName.Substring(genericName.IndexOf(" ") + 1, genericName.Length - (genericName.IndexOf(" ") + 1));
            
            return damsel;
        }
        
        
        
        /// <summary>
        /// Entry point for a generic NPC. It calls GenerateUniqueNPC with its defaults, so no
        /// reseeding happens and both corporations come from CorpoFactory.GenerateUnique.
        /// </summary>
        public NarrativeNPC GenerateUnique()
        {
            if (m_NPCData == null) {
                var dailymodes = Resources.Load<TextAsset>("NPC");
                m_NPCData = UnityEngine.JsonUtility.FromJson<NPCData>(dailymodes.text);
            }

            if (m_NPCData != null)
            {
                return GenerateUniqueNPC();
            }

            return null;

        }

        /// <summary>
        /// Builds a generic NPC with random gender and race, plus a pseudonym and a portrait seed.
        /// It draws eight values after the seed, one more than the role builders.
        /// </summary>
        private NarrativeNPC GenerateUniqueNPC(int genSeed = -1, NarrativeCorpo corpo = null)
        {
            NarrativeNPC npc = new NarrativeNPC();

            // Only a genSeed other than -1 reseeds Unity's global random state. That makes this
            // NPC, and every later Random call anywhere, repeat for the same seed. A value of -1
            // therefore cannot serve as a real seed.
            if (genSeed != -1)
            {
                UnityEngine.Random.seed = genSeed;
            }
            npc.seed = UnityEngine.Random.Range(0, int.MaxValue);
            int dummyRandomValue_0 = UnityEngine.Random.Range(0, int.MaxValue);
            int dummyRandomValue_2 = UnityEngine.Random.Range(0, int.MaxValue);
            int dummyRandomValue_3 = UnityEngine.Random.Range(0, int.MaxValue);
            int dummyRandomValue_4 = UnityEngine.Random.Range(0, int.MaxValue);
            int dummyRandomValue_5 = UnityEngine.Random.Range(0, int.MaxValue);
            int dummyRandomValue_6 = UnityEngine.Random.Range(0, int.MaxValue);
            int dummyRandomValue_7 = UnityEngine.Random.Range(0, int.MaxValue);
            int dummyRandomValue_8 = UnityEngine.Random.Range(0, int.MaxValue);

            if (dummyRandomValue_0 % 2 == 0)
            {
                npc.gender = NarrativeNPC.GenderEnum.Male;
                npc.firstName = GenerateUniqueMaleFirstName(dummyRandomValue_2);
                npc.pseudo = GenerateUniqueMalePseudo(dummyRandomValue_4);
            }
            else
            {
                npc.gender = NarrativeNPC.GenderEnum.Female;
                npc.firstName = GenerateUniqueFemaleFirstName(dummyRandomValue_2);
                npc.pseudo = GenerateUniqueFemalePseudo(dummyRandomValue_4);
            }
            // Race is _5 modulo the number of enum names, cast back to the enum, so it maps to the
            // member whose underlying value equals the remainder. For example, _5 = 7 with four
            // names gives the member with value 3.
            npc.race = (NarrativeNPC.RaceEnum)(dummyRandomValue_5 % System.Enum.GetNames(typeof(NarrativeNPC.RaceEnum)).Length);
            npc.lastName = GenerateUniqueLastName(dummyRandomValue_3);
            
            // corpo
            if (corpo != null)
            {
                npc.corpoMain = corpo;
                var otherCorpo = new CorpoFactory();
                otherCorpo.Generate();
                npc.secondaryCorpo = otherCorpo.GenerateOtherCorpo(corpo);
            }
            else
            {
                var corpoA = new CorpoFactory();
                npc.corpoMain = corpoA.GenerateUnique();
                npc.secondaryCorpo = corpoA.GenerateUnique();
            }

            // Same age formula as the role builders. Without an Age list the age stays as
            // constructed.
            if (m_NPCData != null && m_NPCData.Age != null)
            {
                npc.age = int.Parse(m_NPCData.Age[0].Min) + (dummyRandomValue_7 % int.Parse(m_NPCData.Age[0].MaxRange));
            }
            // Stored as a plain number; no portrait is built in this method.
            npc.portraitSeed = dummyRandomValue_8;
            // name
            string genericName = RandomNameGenerator.GenerateCharacterFromRace(npc.race);
            npc.firstName = genericName.Substring(0, genericName.IndexOf(".") + 1);
            npc.lastName = genericName.Substring(genericName.IndexOf(" ") + 1, genericName.Length - (genericName.IndexOf(" ") + 1));
            // The pseudonym drawn from the gendered pool is replaced by the full generated name
            // string, but that pool entry stays marked as used.
            npc.pseudo = genericName;

            return npc;
        }

        /// <summary>
        /// Picks a male first name not yet handed out by this instance. Except removes used entries
        /// and collapses repeats of the same object, then randomValue modulo the remaining count
        /// selects one; for example, 5 remaining and randomValue 12 give index 2. randomValue comes
        /// from Range(0, int.MaxValue), so it is never negative and the remainder is a valid index.
        /// </summary>
        private string GenerateUniqueMaleFirstName(int randomValue)
        {
            if (m_NPCData == null)
            {
                return null;
            }
            var firstNames =  m_NPCData.MaleFirstName.Except(m_GeneratedMaleFirstName);
            
            var generatedFirstNameValue = firstNames.ToList();
            
            if (generatedFirstNameValue != null)
            {
                int index;
                // The exhausted-pool fallback indexes the full list and records nothing. An empty
                // MaleFirstName list makes that modulo throw DivideByZeroException.
                if (generatedFirstNameValue.Count == 0)
                {
                	// Every entry has been handed out: a random repeat, as DialogFactory and CorpoFactory do.
                	return m_NPCData.MaleFirstName[randomValue % m_NPCData.MaleFirstName.Count].Value;
                }
                else 
                {
                	index = randomValue % generatedFirstNameValue.Count;
                } 
                
                if (!m_GeneratedMaleFirstName.Contains(generatedFirstNameValue[index]))
                {
                    // Recording the chosen entry is what removes it from the next draw's
                    // candidates.
                    m_GeneratedMaleFirstName.Add(generatedFirstNameValue[index]);
                }    
                return generatedFirstNameValue[index].Value;
            }
            return null;
        }
        
        /// <summary>
        /// Same algorithm as the male version, over FemaleFirstName with its own used list, so male
        /// and female pools are tracked separately.
        /// </summary>
        private string GenerateUniqueFemaleFirstName(int randomValue)
        {
            if (m_NPCData == null)
            {
                return null;
            }
            
            var firstNames =  m_NPCData.FemaleFirstName.Except(m_GeneratedFemaleFirstName);
                        
            var generatedFirstNameValue = firstNames.ToList();
            if (generatedFirstNameValue != null)
            {
                int index;
                if (generatedFirstNameValue.Count == 0)
                {
                	return m_NPCData.FemaleFirstName[randomValue % m_NPCData.FemaleFirstName.Count].Value;
                }
                else 
                {
                	index = randomValue % generatedFirstNameValue.Count;
                } 
                
                if (!m_GeneratedFemaleFirstName.Contains(generatedFirstNameValue[index]))
                {
                    m_GeneratedFemaleFirstName.Add(generatedFirstNameValue[index]);
                }    
                return generatedFirstNameValue[index].Value;
            }
            return null;
        }
        
        /// <summary>
        /// Same draw-and-record scheme over LastName. All four builders share this one used list,
        /// so last names stay distinct across roles until the pool empties.
        /// </summary>
        private string GenerateUniqueLastName(int randomValue)
        {
            if (m_NPCData == null)
            {
                return null;
            }
            
            var firstNames =  m_NPCData.LastName.Except(m_GeneratedLastName);
            
            var generatedFirstNameValue = firstNames.ToList();
            if (generatedFirstNameValue != null)
            {
                int index;
                if (generatedFirstNameValue.Count == 0)
                {
                	return m_NPCData.LastName[randomValue % m_NPCData.LastName.Count].Value;
                }
                else 
                {
                	index = randomValue % generatedFirstNameValue.Count;
                } 
                
                if (!m_GeneratedLastName.Contains(generatedFirstNameValue[index]))
                {
                    m_GeneratedLastName.Add(generatedFirstNameValue[index]);
                }    
                return generatedFirstNameValue[index].Value;
            }
            return null;
        }

        /// <summary>
        /// Same scheme over MalePseudo; within this class only the generic NPC builder calls it.
        /// </summary>
        private string GenerateUniqueMalePseudo(int randomValue)
        {
            if (m_NPCData == null)
            {
                return null;
            }

            var firstNames =  m_NPCData.MalePseudo.Except(m_GeneratedMalePseudo);

            var generatedFirstNameValue = firstNames.ToList();
            if (generatedFirstNameValue != null)
            {
                int index;
                if (generatedFirstNameValue.Count == 0)
                {
                	return m_NPCData.MalePseudo[randomValue % m_NPCData.MalePseudo.Count].Value;
                }
                else 
                {
                	index = randomValue % generatedFirstNameValue.Count;
                } 
                
                if (!m_GeneratedMalePseudo.Contains(generatedFirstNameValue[index]))
                {
                    m_GeneratedMalePseudo.Add(generatedFirstNameValue[index]);
                }    
                return generatedFirstNameValue[index].Value;
            }
            return null;
        }
        /// <summary>
        /// Female counterpart of the pseudonym draw, with its own used list and the same fallback
        /// once every entry is used.
        /// </summary>
        private string GenerateUniqueFemalePseudo(int randomValue)
        {
            if (m_NPCData == null)
            {
                return null;
            }

            var firstNames =  m_NPCData.FemalePseudo.Except(m_GeneratedFemalePseudo);

            var generatedFirstNameValue = firstNames.ToList();
            if (generatedFirstNameValue != null)
            {
                int index;
                if (generatedFirstNameValue.Count == 0)
                {
                	return m_NPCData.FemalePseudo[randomValue % m_NPCData.FemalePseudo.Count].Value;
                }
                else 
                {
                	index = randomValue % generatedFirstNameValue.Count;
                } 
                
                if (!m_GeneratedFemalePseudo.Contains(generatedFirstNameValue[index]))
                {
                    m_GeneratedFemalePseudo.Add(generatedFirstNameValue[index]);
                }    
                return generatedFirstNameValue[index].Value;
            }
            return null;
        }
    }
}
