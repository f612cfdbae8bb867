/*
 * Holds a conversation as an ordered list of steps, each with alternative dialog lines, a player
 * flag and a speaker name. AddStep builds a step from a list or an array and appends it. GetDialog
 * picks one line of a step by index, and ToString prints every non-empty line of all steps between
 * dashed rules.
 */
using System.Collections.Generic;
using UnityEngine;

namespace dradelin.Game.GUI
{
    public class LobbyConversation

    {
        public class ConversationStep
        {
            /// <summary>
            /// Starts as an empty list, so a step built from null or empty input still has a usable
            /// list.
            /// </summary>
            public List<string> possibleDialogs = new List<string>();
            public bool isPlayer;
            public string speakerName = string.Empty;
            public ConversationStep(List<string> dialogs, bool play , string speakerN = "")
            {
                // A non-empty list is stored by reference, not copied, so later changes the caller
                // makes to it show up here.
                if (dialogs != null && dialogs.Count > 0)
                {
                    possibleDialogs = dialogs;
                }
                isPlayer = play;
                speakerName = speakerN;
            }

            /// <summary>
            /// With two lines, id 0 or 1 returns that line and id 5 falls back to the first line.
            /// Id 2 or -1 returns an empty string.
            /// </summary>
            public string GetDialog(int id)
            {
                if (possibleDialogs != null && possibleDialogs.Count < id && possibleDialogs.Count > 0)
                {
                    return possibleDialogs[0];
                }
                else if (possibleDialogs != null && id >= 0 && possibleDialogs.Count > id)
                    return possibleDialogs[id];
                else
                    return string.Empty;
            }
        }
        public List<LobbyConversation.ConversationStep> conversationSteps;

        public LobbyConversation() {
            conversationSteps = new List<LobbyConversation.ConversationStep>();
        }

        public void AddStep(List<string> possibleDialogs, bool isPlayer, string speakerName = "")
        {
            LobbyConversation.ConversationStep step = new LobbyConversation.ConversationStep(possibleDialogs, isPlayer, speakerName);
            conversationSteps.Add(step);
        }
        /// <summary>
        /// The array is copied into a new list; a null array makes the List constructor throw
        /// before any step is added.
        /// </summary>
        public void AddStep(string [] possibleDialogs, bool isPlayer, string speakerName = "")
        {
            LobbyConversation.ConversationStep step = new LobbyConversation.ConversationStep(new List<string>(possibleDialogs), isPlayer , speakerName);
            if (step != null)
                conversationSteps.Add(step);
        }

        /// <summary>
        /// Step boundaries, speaker names and player flags are not printed, and null or empty lines
        /// are skipped.
        /// </summary>
        public override string ToString()
        {
            string s = "----------- \n";
            if (conversationSteps != null)
            {
                foreach(LobbyConversation.ConversationStep step in conversationSteps)
                {
                    if (step == null)
                        continue;

                    foreach (string dialog in step.possibleDialogs)
                    {
                        if (dialog == null || dialog == string.Empty)
                            continue;

                        s += dialog + "\n";
                    }

                }
            }
            s += "----------- \n";
            return s;
        }
    }
}
