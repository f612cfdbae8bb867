/*
 * Builds a random character name from two word lists loaded in Start: an initial, a prefix and a
 * suffix, sometimes extended by a second list entry, stored in Lastname and shown in CharNameText
 * when it is set. CreateName must run after Start has split the assets into lines. PickPartName
 * draws one entry from each list and strips line-break characters.
 */
using UnityEngine;
using System.Collections.Generic;

public class NameGenerator : MonoBehaviour
{
    public TextAsset startText;
    public TextAsset extText;

    string[] StartNames;
    string[] ExtNames;
    public string Lastname;

    public UnityEngine.UI.Text CharNameText;

    public List<string> GoodSuffixe;
    public List<string> BadSuffixe;

    public void CreateName()
    {
        string Prefixe;
        string Suffixe;

        bool prefixEndsWithVowel = true;
        bool suffixStartsWithVowel = true;

        // The inner loop rejects a vowel meeting a vowel and the outer loop rejects two
        // consonants, so a pair is kept only when exactly one side of the join is a vowel or y.
        do
        {
            do
            {
                PickPartName(out Prefixe, out Suffixe);

                prefixEndsWithVowel = Prefixe.EndsWith("a") || Prefixe.EndsWith("o") || Prefixe.EndsWith("i") || Prefixe.EndsWith("e") || Prefixe.EndsWith("u") || Prefixe.EndsWith("y");

                suffixStartsWithVowel = Suffixe.StartsWith("a") || Suffixe.StartsWith("o") || Suffixe.StartsWith("i") || Suffixe.StartsWith("e") || Suffixe.StartsWith("u") || Suffixe.StartsWith("y");
            } while (prefixEndsWithVowel && suffixStartsWithVowel);
        }
        while (!prefixEndsWithVowel && !suffixStartsWithVowel);

        // Range(1, 3) gives 1 or 2, so roughly half of the names try a second suffix part.
        int nbPart = Random.Range(1, 3);

        int idex = Random.Range(0, ExtNames.Length - 1);

        // The length tested is that of the name being built, prefix and suffix.
        if (nbPart == 2 && Suffixe.Length > 1 && (Prefixe + Suffixe).Length <= 7)
        {

            while (Suffixe == ExtNames[idex])
            {
                idex = Random.Range(0, ExtNames.Length - 1);
            }

            Suffixe += ExtNames[idex].Replace("\r\n", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);

            string[] goodSuffixes = GoodSuffixe.ToArray();

            // Swaps a suffix listed in BadSuffixe for GoodSuffixe entries until the result is not
            // listed.
            while (BadSuffixe.Contains(Suffixe) && GoodSuffixe != null)
            {
                Suffixe = goodSuffixes[Random.Range(0, goodSuffixes.Length - 1)];
            }
        }

        string txt = "A.:B.:C.:D.:E.:F.:G.:H.:I.:J.:K.:L.:M.:O.:P.:Q.:R.:S.:T.:U.:V.:W.:X.:Y.:Z.:";

        string[] initials = txt.Split(':');

        int initialIndex = Random.Range(0, initials.Length - 1);

        string Firstname = initials[initialIndex];

        // For example, initial K. with prefix Bar and suffix ton gives K. Barton.
        Lastname = Firstname + " " + Prefixe + Suffixe;

        if (CharNameText != null)
            CharNameText.text = Lastname;
    }

    void PickPartName(out string Prefixe, out string Suffixe)
    {
        Prefixe = StartNames[Random.Range(0, StartNames.Length - 1)];

        int idex = Random.Range(0, ExtNames.Length - 1);

        Suffixe = ExtNames[idex];


        Prefixe = Prefixe.Replace("\r\n", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
        Suffixe = Suffixe.Replace("\r\n", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
    }

    void Start()
    {
        StartNames = startText.text.Split('\n');
        ExtNames = extText.text.Split('\n');
    }
    
}
