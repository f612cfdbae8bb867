/*
 * Data for one generated NPC: names, gender, race, age, motivation, portrait seed and two
 * corporations, with a text dump in ToString.
 */
using UnityEngine;


namespace dradelin.Game.Narrative
{
    [AddComponentMenu("xlDev/Narrative/NarativeNPC")]
    public class NarrativeNPC
    {
        public enum GenderEnum { Male, Female };
        /// <summary>
        /// The numbers differ from NarrativeCharacter.RaceEnum: here 1 is sheep and 4 is racoon, so
        /// casting a race by number between the two does not keep its name.
        /// </summary>
        public enum RaceEnum { cat, sheep, hind, fox, racoon };
 

        public NarrativeCorpo corpoMain;
        public NarrativeCorpo secondaryCorpo;

        public int seed { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string pseudo { get; set; }
        public GenderEnum gender { get; set; }
        public RaceEnum race { get; set; }
        public string motivation { get; set; }
        public int age { get; set; }
        public int portraitSeed { get; set; }



		/// <summary>
		/// Motivation and both corporations are listed only when set; age prints as e.g. "age :
		/// 34Y.O.".
		/// </summary>
		public override string ToString ()
		{
            string result = "NPC FIRSTNAME : " + this.firstName + "\n" +
                "NPC LASTNAME : " + this.lastName + "\n" +
                "NPC Gender : " + this.gender + "\n" ;
            if(this.motivation != null)
                result += "NPC Motivation : " + this.motivation + "\n";
            result += "age : " + this.age + "Y.O. \n";
            if (this.corpoMain != null)
                result += "NPC MAIN CORPO" + this.corpoMain.name + "\n";
            if (this.secondaryCorpo != null)
                result += "NPC ORIGIN CORPO" + this.secondaryCorpo.name + "\n";
			return result;
		}
    }
}
