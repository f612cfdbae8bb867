/*
 * Formats one chat line from a speaker name, an optional number and a text, stamped with the local
 * time as HH:mm. Each Add call overwrites the properties rather than appending, so one instance
 * holds one line.
 */
using UnityEngine;

namespace dradelin.Game.Narrative
{
    [UnityEngine.AddComponentMenu("xlDev/Narrative/MissionChatEntry")]
    public class MissionChatEntry
    {

        public bool isPlayer { get; set; }
        public string characterName { get; set; }
        public string playerNumber { get; set; }
        public string textBody { get; set; }

        public string chatEntry { get; set; }
        public string time { get; set; }

        /// <summary>
        /// Gives for example "[09:05] &lt;Name&gt;(2) : text\n"; the number in brackets is added
        /// only when playNumber is non-null, and "{0:00}" pads 9 to 09.
        /// </summary>
        public void AddEntry(string charName, string text, string playNumber = null, bool player = false)
        {
            isPlayer = player;
            System.DateTime date = System.DateTime.Now;
            time = string.Format("{0:00}", date.Hour) + ":" + string.Format("{0:00}", date.Minute);
            characterName = charName;
            playerNumber = playNumber;
            textBody = text;

            chatEntry = "[" + time + "] <" + characterName + ">";
            if (playNumber != null)
            {
                chatEntry += "(" + playNumber + ")";
            }
            chatEntry += " : " + textBody + "\n";
        }

        public void AddEntry(string charName, string text, Color c, string playNumber = null, bool player = false)
        {
            isPlayer = player;
            System.DateTime date = System.DateTime.Now;
            time = string.Format("{0:00}", date.Hour) + ":" + string.Format("{0:00}", date.Minute);
            characterName = charName;
            playerNumber = playNumber;
            textBody = text;

            // The name, with its angle brackets, is wrapped in a Unity rich-text color tag built
            // from c.
            chatEntry = "[" + time + "] <color=#" + ColorToHex(c) + ">" + "<" + characterName + ">" + "</color>";
            if (playNumber != null)
            {
                chatEntry += "(" + playNumber + ")";
            }
            chatEntry += " : " + textBody + "\n";
        }

        /// <summary>
        /// Joins name and text with no separator and no trailing newline, and leaves isPlayer and
        /// playerNumber unchanged.
        /// </summary>
        public void AddSpecialEntry(string charName, string text)
        {
            System.DateTime date = System.DateTime.Now;
            time = string.Format("{0:00}", date.Hour) + ":" + string.Format("{0:00}", date.Minute);
            characterName = charName;
            textBody = text;

            chatEntry = "[" + time + "] " + characterName + textBody;
        }

        /// <summary>
        /// Color converts implicitly to Color32 with bytes from 0 to 255; each byte is written as
        /// two uppercase hex digits in RGBA order, so opaque red gives FF0000FF.
        /// </summary>
        string ColorToHex(Color32 color)
        {
            return color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2") + color.a.ToString("X2");

        }
    }

}
