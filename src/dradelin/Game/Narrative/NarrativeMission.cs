/*
 * Describes one generated mission: type, difficulty, seeds, client NPC, client and target
 * corporations, and its dialog.
 */
using UnityEngine;


namespace dradelin.Game.Narrative
{
    [AddComponentMenu("xlDev/Narrative/NarativeMission")]
    public class NarrativeMission
    {
        public enum MissionTypeEnum { Data_Scavenge = 0, Type1, Type2, };
        public enum Missiondifficulty { veryEasy = 0, easy, normal, hard, veryHard };

        /// <summary>
        /// Starts at -1; assigning through ProceduralSeed can also change the corporations and
        /// difficulty.
        /// </summary>
        public int proceduralSeed = -1;

        public int seed { get; set; }


        public int ProceduralSeed {
            get
            {
                return proceduralSeed;
            }
            set
            {
                // Two exact seed values replace the client and target corporations, copy them into
                // the client NPC and fix the difficulty; any other value is only stored. ClientNPC
                // must already be set for those two seeds, and the difficulty given here
                // overwrites any earlier one.
                proceduralSeed = value;


                if (proceduralSeed == 1077455)
                {
                    ClientCorpo = new NarrativeCorpo("Genethics");
                    ClientNPC.corpoMain = new NarrativeCorpo("Genethics");
                    TargetCorpo = new NarrativeCorpo("C.L.A.W. Media");
                    ClientNPC.secondaryCorpo = new NarrativeCorpo("C.L.A.W. Media");
                    missionDifficulty = Missiondifficulty.normal;
                }
                else if (proceduralSeed == 2850713)
                {
                    ClientCorpo = new NarrativeCorpo("Genethics");
                    ClientNPC.corpoMain = new NarrativeCorpo("Genethics");
                    TargetCorpo = new NarrativeCorpo("LEXYK");
                    ClientNPC.secondaryCorpo = new NarrativeCorpo("LEXYK");
                    missionDifficulty = Missiondifficulty.hard;
                }
            }
        }
        public MissionTypeEnum missionType{ get; set; }
        public Missiondifficulty missionDifficulty { get; set; }
        public NarrativeNPC ClientNPC { get; set; }
        public NarrativeCorpo ClientCorpo { get; set; }
        public NarrativeCorpo TargetCorpo { get; set; }

        public NarrativeGenericDialog dialog { get; set; }

        /// <summary>
        /// Shows only the dialog, or "dialog null" when none is set.
        /// </summary>
        public override string ToString()
        {
            if (dialog == null) 
                return "dialog null";

            return dialog.ToString();
        }
    }
}
