using System;
using System.Collections.Generic;
using UnityEngine;
using dradelin.Core;

namespace dradelin.Game.Narrative
{
    /// <summary>
    ///  -------  To add a MainStory Mission  -------  
    ///  -  Just insert a new .json file that contains a "schematic" (cf : method) of the missionPlot inside Ressources/StoryPlots
    ///  -  Then precise the name of the missionPlot in the 'StoryData/StoryPlot' .json file.
    /// 
    ///  -------  To select a MainStory Dialog  -------  
    ///  -  1- Make a call to : "MainStoryDatabase.SearchForString(DialogElements element, string plotName, string missionID, string sequenceNumber, string conditionType = null, string conditionValue = null)"
    ///  -  2- Precise the .json file name as "plotName" parameter, and the mission ID to find. The "sequenceNumber" precises the order of the text to retrieved.
    ///  -  3- You can add the last parameters to from some specific questions and answer.
    ///  -  4- If further answers are needed from the player, just make another call to the "SearchForString(...)" function.
    /// </summary>
    public class MainStoryDatabase : Singleton<MainStoryDatabase>
    {
        #region Type
        /// <summary>
        /// Mirrors the data file; each list holds file names or option values wrapped in Item
        /// objects.
        /// </summary>
        [Serializable]
        public class StoryData
        {
            public List<Item> StoryPlot;
            public List<Item> TutorialDialog;
            public List<Item> PlayerFormerJob;
            public List<Item> MentorRelationship;
            public List<Item> DamselRelationship;
            public List<Item> SidekickRelationship;
            public List<Item> AnswerTone;
            public List<Item> MentorBackground;

            /// <summary>
            /// Flattens Item values to strings; a null list throws.
            /// </summary>
            public string[] ToArray(List<Item> list)
            {
                string[] array = new string[list.Count];
                for (int i = 0; i < list.Count; i++)
                {
                    array[i] = list[i].Value;
                }
                return array;
            }

        }
        [Serializable]
        public class Item
        {
            public string Value = string.Empty;
        }
        [Serializable]
        public class MainStoryPlot
        {
            public string plotName = string.Empty;
            public List<Mission> mission;
        }
        [Serializable]
        public class Mission
        {
            public string missionID = string.Empty;
            public List<DialogSequence> dialogSequence;
        }
        [Serializable]
        public class DialogSequence
        {
            public string sequenceNumber = string.Empty;
            public string interlocutor = string.Empty;
            public string conditionType = string.Empty;
            public string conditionValue = string.Empty;
            public string dialog = string.Empty;
        }
        public enum DialogElements
        {
            sequenceNumber, interlocutor, conditionType, conditionValue, dialog
        }
        #endregion

        #region Variables
        public string folder = "StoryPlots";
        public string dataFileName = "Character";
        public MainStoryPlot[] mainStoryPlots { get; set; }
        public MainStoryPlot[] tutorialPlot { get; set; }
        public StoryData storyData { get; set; }
        #endregion

        #region MonoBehaviour Functions

        /// <summary>
        /// Loads the index file first, then every plot it names. Arrays are sized from the full
        /// lists, so skipped empty names leave null slots at the end.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            int i = 0;
            // If the index file is missing, storyData stays null and the next line throws.
            InitStoryData();
            mainStoryPlots = new MainStoryPlot[storyData.StoryPlot.Count];
            tutorialPlot = new MainStoryPlot[storyData.TutorialDialog.Count];
            foreach (Item name in storyData.StoryPlot)
            {
                if (name != null && !string.IsNullOrEmpty(name.Value))
                {
                    InitStoryPlot(name.Value, i);
                    i++;
                }
            }
            i = 0;
            foreach (Item name in storyData.TutorialDialog)
            {
                if (name != null && !string.IsNullOrEmpty(name.Value))
                {
                    // Tutorial file names must contain "tuto" (any case); InitStoryPlot routes by
                    // name, not by which list the name came from.
                    InitStoryPlot(name.Value, i);
                    i++;
                }
            }
        }

        /// <summary>
        /// Load the json file containing the story schematic. Then save it inside a var (string conversion from OJB), Then convert it back in json with FromJson.
        /// Method to initalistate the plot potentiality inside our NOSQL like database.
        /// </summary>
        /// <param name="fileName">File name of the plot we want to load (.json file) contained inside the Ressources/"foder" folder </param>
        public void InitStoryPlot(string fileName, int id)
        {
            string path = folder + "/" + fileName;
            TextAsset rm = Resources.Load<TextAsset>(path);
            // Only logs; a missing file still reaches rm.text and throws.
            if (!rm)
            {
                Debug.LogError(" /!\\ NO FILE FOUND : " + path + " /!\\ ");
            }
            if (fileName.ToLower().Contains("tuto"))
            {
                // The plot name is overwritten with the file name, so lookups use file names, not
                // the name inside the JSON.
                tutorialPlot[id] = JsonUtility.FromJson<MainStoryPlot>(rm.text);
                tutorialPlot[id].plotName = fileName;
            }
            else
            {
                mainStoryPlots[id] = JsonUtility.FromJson<MainStoryPlot>(rm.text);
                mainStoryPlots[id].plotName = fileName;
            }

        }
        /// <summary>
        /// Load the json file containing the story schematic. Then save it inside a var (string conversion from OJB), Then convert it back in json with FromJson.
        /// Method to initalistate the plot potentiality inside our NOSQL like database.
        /// </summary>
        public void InitStoryData()
        {
            string path = folder + "/" + dataFileName;
            TextAsset rm = Resources.Load<TextAsset>(path);
            if (!rm)
            {
                Debug.LogError(" /!\\ NO FILE FOUND : " + path + " /!\\ ");
                return;
            }
            storyData = JsonUtility.FromJson<StoryData>(rm.text);
        }

        /// <summary>
        /// Method to search contextual strings. Inputing the plotName, missionID, the seq number of the dialogue and to eventually find contextual dialogue.
        /// </summary>
        /// <param name="plotName">"memeIdea" for the corresponding plot</param>
        /// <param name="missionID">precise the mission ID to find the dialogue</param>
        /// <param name="sequenceNumber">Sequence Number of the dialogue</param>
        /// <param name="conditionType">For contextual dialogue selection. "ReputationAbove" "FriendshipAbove"</param>
        /// <param name="conditionValue">For contextual dialogue selection. "33%" "45
        /// points"</param>
        /// <returns></returns>
        public static string[] SearchForStrings(DialogElements element, string plotName, string missionID, string sequenceNumber, string conditionType = null, string conditionValue = null)
        {
            // Returns null when the instance or main plots are missing, so tutorial lookups also
            // need at least one main plot.
            if (!Singleton<MainStoryDatabase>.instance || Singleton<MainStoryDatabase>.instance.mainStoryPlots == null || Singleton<MainStoryDatabase>.instance.mainStoryPlots.Length < 1)
            {
                return null;
            }
            if (string.IsNullOrEmpty(plotName) || string.IsNullOrEmpty(missionID))
            {
                return null;
            }
            MainStoryDatabase.Mission mission = Singleton<MainStoryDatabase>.instance.SelectMission(plotName, missionID);
            if (mission == null || mission.dialogSequence == null || mission.dialogSequence.Count < 1)
            {
                return null;
            }
            // FindElementsInDialogs may return null for an empty sequenceNumber, and ToArray then
            // throws.
            return Singleton<MainStoryDatabase>.instance.FindElementsInDialogs(element, mission.dialogSequence, sequenceNumber, conditionType, conditionValue).ToArray();

        }
        public static string SearchForString(DialogElements element, string plotName, string missionID, string sequenceNumber, string conditionType = null, string conditionValue = null)
        {
            if (!Singleton<MainStoryDatabase>.instance || Singleton<MainStoryDatabase>.instance.mainStoryPlots == null || Singleton<MainStoryDatabase>.instance.mainStoryPlots.Length < 1)
            {
                return null;
            }
            if (string.IsNullOrEmpty(plotName) || string.IsNullOrEmpty(missionID))
            {
                return null;
            }
            MainStoryDatabase.Mission mission = Singleton<MainStoryDatabase>.instance.SelectMission(plotName, missionID);
            if (mission == null || mission.dialogSequence == null || mission.dialogSequence.Count < 1)
            {
                return null;
            }
            return Singleton<MainStoryDatabase>.instance.FindElementInDialog(element, mission.dialogSequence, sequenceNumber, conditionType, conditionValue);

        }

        #endregion

        #region Private Functions
        /// <summary>
        /// Method to instonciate the right mission from the desired Plot, by first selected the desired plot, then the mission
        /// </summary>
        /// <param name="plotName"></param>
        /// <param name="missionID"></param>
        /// <returns></returns>
        MainStoryDatabase.Mission SelectMission(string plotName, string missionID)
        {
            // Main plots are searched before tutorials; the first plot and mission with a matching
            // name win.
            foreach (var plot in mainStoryPlots)
            {
                if (plot != null)
                {
                    if (plot.plotName == plotName)
                    {
                        // A plot whose JSON has no mission array leaves this null, and the foreach
                        // throws.
                        foreach (var mission in plot.mission)
                        {
                            if (mission != null)
                            {
                                if (mission.missionID == missionID)
                                {
                                    return mission;
                                }
                            }
                        }
                    }
                }
            }
            foreach (var plot in tutorialPlot)
            {
                if (plot != null)
                {
                    if (plot.plotName == plotName)
                    {
                        foreach (var mission in plot.mission)
                        {
                            if (mission != null)
                            {
                                if (mission.missionID == missionID)
                                {
                                    return mission;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Method to find a particular dialog sequence from one mission.
        /// </summary>
        /// <param name="dialogs">Mission SO from which we want to retrieve the sequence</param>
        /// <param name="sequenceNumber">Sequence number we want to retrieve</param>
        /// <param name="conditionType">Condition the player is supposed to fulfill to trigger this specific dialogue.</param>
        /// <param name="conditionValue">Value of each condition</param>
        /// <returns></returns>
        string FindElementInDialog(DialogElements element, List<DialogSequence> dialogs, string sequenceNumber, string conditionType = null, string conditionValue = null)
        {
            if (dialogs == null || dialogs.Count < 1 || string.IsNullOrEmpty(sequenceNumber))
            {
                return null;
            }
            foreach (var dialog in dialogs)
            {
                if (dialog == null)
                {
                    continue;
                }
                // Conditions filter only when both type and value are given; comparison ignores
                // case. Otherwise the first line with the sequence number wins, whatever its
                // condition.
                if (!string.IsNullOrEmpty(conditionType) && !string.IsNullOrEmpty(conditionValue))
                {
                    if (dialog.conditionType.ToLower() != conditionType.ToLower() || dialog.conditionValue.ToLower() != conditionValue.ToLower())
                    {
                        continue;
                    }
                }
                // Sequence numbers are parsed as doubles and truncated, so "2", "2.0" and "2.7"
                // all match 2. A non-numeric value throws FormatException.
                if (!string.IsNullOrEmpty(dialog.sequenceNumber) && (int)Convert.ToDouble(dialog.sequenceNumber) == (int)Convert.ToDouble(sequenceNumber))
                {
                    return ReturnDialogElement(dialog, element);
                }
            }
            Debug.LogWarning("NO TEXT FOUND");
            return null;
        }

        /// <summary>
        /// Like FindElementInDialog but collects every match in file order; returns an empty list,
        /// not null, when nothing matches.
        /// </summary>
        List<string> FindElementsInDialogs(DialogElements element, List<DialogSequence> dialogs, string sequenceNumber, string conditionType = null, string conditionValue = null)
        {
            if (dialogs == null || dialogs.Count < 1 || string.IsNullOrEmpty(sequenceNumber))
            {
                return null;
            }
            List<string> strings = new List<string>();
            foreach (var dialog in dialogs)
            {
                if (dialog == null)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(conditionType) && !string.IsNullOrEmpty(conditionValue))
                {
                    if (dialog.conditionType.ToLower() != conditionType.ToLower() || dialog.conditionValue.ToLower() != conditionValue.ToLower())
                    {
                        continue;
                    }
                }
                if (!string.IsNullOrEmpty(dialog.sequenceNumber) && (int)Convert.ToDouble(dialog.sequenceNumber) == (int)Convert.ToDouble(sequenceNumber))
                {
                    strings.Add(ReturnDialogElement(dialog, element));
                }
            }
            return strings;
        }


        /// <summary>
        /// Return the wanted SO Plot variable save inside the Mission 
        /// </summary>
        /// <param name="dialog"></param>
        /// <param name="element"></param>
        /// <returns></returns>
        string ReturnDialogElement(DialogSequence dialog, DialogElements element)
        {
            switch (element)
            {
                case DialogElements.sequenceNumber:
                    return dialog.sequenceNumber;
                case DialogElements.interlocutor:
                    return dialog.interlocutor;
                case DialogElements.conditionType:
                    return dialog.conditionType;
                case DialogElements.conditionValue:
                    return dialog.conditionValue;
                case DialogElements.dialog:
                    return dialog.dialog;
            }
            // Unreachable for defined enum values; covers casts of other integers.
            return string.Empty;
        }
        #endregion
    }
}
