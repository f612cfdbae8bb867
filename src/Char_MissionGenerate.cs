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

    /// <summary>
    /// Lines read "Role;Name;..." and field 1 is returned. An empty category gets a placeholder
    /// line so that field still exists.
    /// </summary>
    string SelectCharLine(List<string> CharList, string stringINFO, List<string> RandomList, ref int NbrChar) {
        // Counted before the placeholder is added, so an empty category reports 0.
        NbrChar = CharList.Count;

        if (CharList.Count == 0)
        {
            CharList.Add(stringINFO);
        }

        string[] charArray = CharList.ToArray();

        int idex = Random.Range(0, charArray.Length);
        var randomLine = CharList[idex];

        // The placeholder stays out of RandomList, so missions come only from real characters.
        if (randomLine != stringINFO)
            RandomList.Add(randomLine);

        string[] stringarr = randomLine.Split(';');

        return stringarr[1];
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
        // Splitting on '\n' leaves any '\r' at line ends; StartsWith still matches.
        string[] tab = CharacterList.text.Split('\n');

        List<string> lst = new List<string>();
        List<string> lst2 = new List<string>();
        List<string> lst3 = new List<string>();

        foreach (string str in tab)
        {

            if (str.StartsWith("Mentor"))
            {
                lst.Add(str);
            }

            if (str.StartsWith("Sidekick"))
            {
                lst2.Add(str);
            }

            if (str.StartsWith("Sexy"))
            {
                lst3.Add(str);
            }
        }


        string charCaseB = "N.A.;N.A.;N.A.;N.A.;N.A.;N.A.;N.A.;N.A.;";

        List<string> lst4 = new List<string>();

        UrMentor = SelectCharLine(lst, charCaseB, lst4, ref NbreMentor);
        UrSidekick = SelectCharLine(lst2, charCaseB, lst4, ref NbreSidekick);
        UrSexy = SelectCharLine(lst3, charCaseB, lst4, ref NbreSexy);


        //Affichage des types de missions 
        string[] charArray = lst4.ToArray();

        if (charArray.Length == 0)
            return;

        int idx = Random.Range(0, charArray.Length);
        var randomLin = lst4[idx];
        string[] stringar = randomLin.Split(';');

        // The max is exclusive: object is field 2 or 3, mission 8 or 9, condition 11 or 12, so a
        // line needs at least 13 fields.
        int objectIndex = Random.Range(2, 4);
        int missionIndex = Random.Range(8, 10);
        int acceptIndex = Random.Range(11, 13);

        //type de l'objet 
        UrObject = stringar[objectIndex];
        //type de mission 
        UrMission = stringar[missionIndex];
        //condition de la mission
        UrAccept = stringar[acceptIndex];

        
    }
	// Update is called once per frame
	void Update () {
	
	}
}
