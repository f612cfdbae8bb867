/*
 * Holds the texts of one mission conversation: channel join and leave lines, an intro, three
 * player choices (lawful, neutral, sarcastic) each with its reaction, and an outro.
 */
using UnityEngine;


namespace dradelin.Game.Narrative
{
    [AddComponentMenu("xlDev/Narrative/NarrativeGenericDialog")]
    public class NarrativeGenericDialog
    {


        public string JoinChannel { get; set; }
        public string LeftChanel { get; set; }

        public string Intro {get;set; }

        public string PCLawful {get;set; }
		public string PCNeutral {get;set; }
		public string PCSarcastic {get;set; }

		public string LawfulReaction {get;set; }
		public string NeutralReaction {get;set; }
		public string SarcasticReaction {get;set; }

		public string outro {get;set; }

		/// <summary>
		/// Each player line is followed by its reaction, framed by join, intro, outro and leave; a
		/// null property still adds an empty line.
		/// </summary>
		public override string ToString ()
		{
            string result = string.Empty;

            result += this.JoinChannel + "\n";
            result += this.Intro + "\n";
            result += this.PCLawful + "\n";
            result += this.LawfulReaction + "\n";
            result += this.PCNeutral + "\n";
            result += this.NeutralReaction + "\n";
            result += this.PCSarcastic + "\n";
            result += this.SarcasticReaction + "\n";
            result += this.outro + "\n";
            result += this.LeftChanel + "\n";
			return result;
		}
    }
}
