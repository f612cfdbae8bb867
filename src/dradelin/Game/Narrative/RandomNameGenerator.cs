/*
 * Builds random names of the form "X. PrefixSuffix" for a race, using that race's prefix and
 * suffix text assets with one entry per line. GenerateCharacterFromRace works through the
 * singleton instance. It first loads the race's lines into StartNames and ExtNames, then calls
 * CreateName, then returns the result left in the public Lastname field. CreateName and
 * PickPartName need those arrays filled first, and each call overwrites the instance's state.
 */
using UnityEngine;
using System.Collections.Generic; //List

namespace dradelin.Game.Narrative
{
    [AddComponentMenu("xlDev/Narrative/RandomNameGenerator")]
    public class RandomNameGenerator : dradelin.Core.Singleton<RandomNameGenerator>
    {
        public enum RaceEnum
        {
            cat,
            sheep,
            hind,
            fox,
            racoon
        }

        [System.Serializable]
        public class Names
        {
            public List<SpeciesName> species;
        }


        [System.Serializable]
        public class SpeciesName
        {
            [Header("Species")]
            public NarrativeNPC.RaceEnum race;
            public TextAsset prefixes;
            public TextAsset suffixes;

        }


        public Names generationData;

        private string[] StartNames;
        private string[] ExtNames;

        public string Lastname;

        // Update is called once per frame
        void Update()
        {

        }


        public static string GenerateCharacterFromRace(NarrativeNPC.RaceEnum _race)
        {
            // Returns an empty string when no singleton instance exists or no generation data is
            // assigned.
            if (instance == null) return string.Empty;

            if (instance.generationData == null) return string.Empty;

            instance.GetNameLists(_race);

            instance.CreateName();

            return instance.Lastname;
        }

        void GetNameLists(NarrativeNPC.RaceEnum _race)
        {
            // The first species entry with a matching race wins. If none matches, StartNames and
            // ExtNames keep whatever an earlier call loaded.
            foreach (SpeciesName species in generationData.species)
            {
                if (species.race == _race)
                {
                    // Splits on '\n' only, so any '\r' left on an entry is stripped later, when a
                    // part is picked.
                    StartNames = species.prefixes.text.Split("\n"[0]);
                    ExtNames = species.suffixes.text.Split("\n"[0]);
                    break;
                }
            }
        }


        public void CreateName()
        {
            string PrefixeRecup;
            string SuffixeRecup;
            // The inner loop retries while the prefix ends with a vowel and the suffix starts with
            // one. The outer loop retries while neither does, so a pair is kept only when exactly
            // one side has the vowel. "Leo"+"an" is redrawn, "Kar"+"dun" is redrawn, and
            // "Leo"+"dun" is kept. The checks are case-sensitive lowercase comparisons that count
            // y as a vowel.
            bool PrefixeSyllaboVoyelle = true;
            bool SuffixeSyllaboVoyelle = true;

            do
            {
                do
                {
                    PickPartName(out PrefixeRecup, out SuffixeRecup);
                    PrefixeSyllaboVoyelle = PrefixeRecup.EndsWith("a") || PrefixeRecup.EndsWith("o") || PrefixeRecup.EndsWith("i") || PrefixeRecup.EndsWith("e") || PrefixeRecup.EndsWith("u")
                        || PrefixeRecup.EndsWith("y");
                    SuffixeSyllaboVoyelle = SuffixeRecup.StartsWith("a") || SuffixeRecup.StartsWith("o") || SuffixeRecup.StartsWith("i") || SuffixeRecup.StartsWith("e") || SuffixeRecup.StartsWith("u")
                        || SuffixeRecup.StartsWith("y");
                } while(PrefixeSyllaboVoyelle && SuffixeSyllaboVoyelle);
            } while(!PrefixeSyllaboVoyelle && !SuffixeSyllaboVoyelle);

            // Int Range excludes the max, so AddExtension is 1 or 2, giving a second suffix a half
            // chance.
            int AddExtension = Random.Range(1,3);
            int PickRandomExtent= Random.Range(0, ExtNames.Length-1);

            //on regarde si AddExtension == 2
            if (AddExtension == 2)
            {
                //Si le suffixe a une longueur de 1 caractère (pour éviter Léonhés à la place de Léonhéss)
                //Ou alors le nom de famille en construction (préfixe + suffixe) contient déjà plus de 7 caractères
                if (SuffixeRecup.Length <= 1 || (PrefixeRecup + SuffixeRecup).Length > 7)
                {
                    //on ne fait rien!
                }
                else
                {
                    //on regarde que l'extension ajoutée n'est pas celle du suffixe précédent
                    while (SuffixeRecup == ExtNames[PickRandomExtent])
                    {
                        PickRandomExtent = Random.Range(0, ExtNames.Length - 1);
                    }

                    // This is reached only when AddExtension is 2, the suffix is longer than one
                    // character and prefix plus suffix is at most 7 characters. "Leo"+"dun" (6)
                    // gets an extension, but "Karal"+"dun" (8) does not.
                    SuffixeRecup += ExtNames[PickRandomExtent].Replace("\r\n", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
                }
            }


            string LetterFirstName = "A.:B.:C.:D.:E.:F.:G.:H.:I.:J.:K.:L.:M.:O.:P.:Q.:R.:S.:T.:U.:V.:W.:X.:Y.:Z.:";
            string[] OnLettreRa = LetterFirstName.Split(":"[0]);
            // The trailing colon leaves an empty 26th element after the split. Range(0, 25) yields
            // 0 to 24, so only the 25 letter initials can be chosen.
            int PickRandomLetter = Random.Range(0, OnLettreRa.Length-1);

            string FirstNameLastLetter = OnLettreRa[PickRandomLetter];

            //fonctions concaténation pour le reste
            Lastname = FirstNameLastLetter + " " + PrefixeRecup + SuffixeRecup;
        }


        /// <summary>
        /// Draws one prefix and one suffix at indexes 0 to Length-2 and strips CR and LF
        /// characters, so the chosen parts carry no line breaks into the name.
        /// </summary>
        void PickPartName(out string Prefixe, out string Suffixe)
        {
            Prefixe = StartNames[Random.Range(0, StartNames.Length - 1)];

            //on créait un autre suffixe pour ne pas appeler StartNames dans la boucle
            int PickRandomExtent = Random.Range(0, ExtNames.Length-1);
            Suffixe = ExtNames[PickRandomExtent];

            //Elimine chariot retour dont personnage nul
            Prefixe = Prefixe.Replace("\r\n", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
            Suffixe = Suffixe.Replace("\r\n", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
        }
    }
}
