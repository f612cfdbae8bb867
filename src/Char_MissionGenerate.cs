/*
 * Picks a random Mentor, Sidekick and Sexy character from a semicolon-separated text asset, then
 * draws object, mission and accept fields from one of the picked lines. Start loads a default
 * resource when none is assigned and calls CreateMissions, which sorts lines by their leading word
 * and hands each group to SelectCharLine. SelectCharLine records the group size, falls back to a
 * placeholder line for an empty group, and keeps only real picks for the second draw.
 */
using UnityEngine;
using System.Collections.Generic;

public class Char_MissionGenerate : MonoBehaviour {

    public TextAsset CharacterList;

    public int NbreMentor;
    public int NbreSidekick;
    public int NbreSexy;

    public string UrMentor;
    public string UrSidekick;
    public string UrSexy;

    public string UrObject;
    public string UrMission;
    public string UrAccept;

    string SelectCharLine(List<string> CharList, string placeholderLine, List<string> RandomList, ref int NbrChar) {
        // Count is taken before the placeholder is added, so an empty group reports zero.
        NbrChar = CharList.Count;

        if (CharList.Count == 0)
        {
            CharList.Add(placeholderLine);
        }

        string[] charArray = CharList.ToArray();

        int idex = Random.Range(0, charArray.Length);
        var randomLine = CharList[idex];

        if (randomLine != placeholderLine)
            RandomList.Add(randomLine);

        string[] fields = randomLine.Split(';');

        // Returns the second field, which is N.A. for the placeholder.
        return fields[1];
    }
	// Use this for initialization
	void Start () {
        if (CharacterList == null)
        {
            CharacterList = Resources.Load<TextAsset>("Languages/English/CHARSTORYLIST");
        }

        CreateMissions();
	}

    public void CreateMissions()
    {
        string[] tab = CharacterList.text.Split('\n');

        List<string> mentorLines = new List<string>();
        List<string> sidekickLines = new List<string>();
        List<string> sexyLines = new List<string>();

        foreach (string str in tab)
        {

            if (str.StartsWith("Mentor"))
            {
                mentorLines.Add(str);
            }

            if (str.StartsWith("Sidekick"))
            {
                sidekickLines.Add(str);
            }

            if (str.StartsWith("Sexy"))
            {
                sexyLines.Add(str);
            }
        }


        string placeholderLine = "N.A.;N.A.;N.A.;N.A.;N.A.;N.A.;N.A.;N.A.;";

        List<string> pickedLines = new List<string>();

        UrMentor = SelectCharLine(mentorLines, placeholderLine, pickedLines, ref NbreMentor);
        UrSidekick = SelectCharLine(sidekickLines, placeholderLine, pickedLines, ref NbreSidekick);
        UrSexy = SelectCharLine(sexyLines, placeholderLine, pickedLines, ref NbreSexy);


        //Affichage des types de missions 
        string[] charArray = pickedLines.ToArray();

        // With all three groups empty nothing was picked, so the object, mission and accept fields
        // keep their previous values.
        if (charArray.Length == 0)
            return;

        int idx = Random.Range(0, charArray.Length);
        var randomLin = pickedLines[idx];
        string[] fields = randomLin.Split(';');

        // Integer Random.Range excludes its maximum, so these choose field 2 or 3, 8 or 9, and 11
        // or 12.
        int objectIndex = Random.Range(2, 4);
        int missionIndex = Random.Range(8, 10);
        int acceptIndex = Random.Range(11, 13);

        //type de l'objet 
        UrObject = fields[objectIndex];
        //type de mission 
        UrMission = fields[missionIndex];
        //condition de la mission
        UrAccept = fields[acceptIndex];

        
    }
	// Update is called once per frame
	void Update () {
	
	}
}
