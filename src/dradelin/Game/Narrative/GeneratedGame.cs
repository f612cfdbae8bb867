/*
 * Builds one randomly drawn mission scenario from a GameInfo pool and then personalises its texts.
 * generateGame picks a player, a mission type and a mentor uniformly at random. It then uses the
 * chosen type, and for the email body and thought the mentor's relationship, to filter the text
 * lists before drawing from them; the salutation and closing are drawn from their whole lists.
 * tagHandling is meant to run after a generateGame call has filled every property: it walks each
 * selected entry by reflection, swaps %-tags for player and mentor values, and resolves
 * {selector,key} gender tags through a GenderHandler. The picked entries are the same objects held
 * in GameInfo, so the rewriting lands in the shared pool.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System;

namespace dradelin.Game.Narrative
{
    #region DataClass
    /// <summary>
    /// Root of the narrative pool read by generateGame; every list it draws from must hold at least
    /// one entry, or at least one entry matching the filters applied to it.
    /// </summary>
    [Serializable]
    public class GameInfo
    {
        public List<Player> Player;
        public List<MissionType> MissionType;
        public List<Mentor> Mentor;
        public List<MissionText> MissionText;
        public List<EmailBody> EmailBody;
        public List<EmailSubject> EmailSubject;
        public List<EmailClosing> EmailClosing;
        public List<EmailSalutation> EmailSalutation;
        public List<EmailThought> EmailThought;


    }

    [Serializable]
    public class Player
    {
        public string FirstName = string.Empty;
        public string Name = string.Empty;
        public string Pseudo = string.Empty;
        /// <summary>
        /// Only the exact value "F" makes findGender return F for a player selector; any other
        /// value, including empty, is treated as M.
        /// </summary>
        public string Sex = string.Empty;
    }
    [Serializable]
    public class MissionType
    {
        /// <summary>
        /// Key that links a mission type to MissionText, EmailBody, EmailSubject and EmailThought
        /// entries; matching is exact and case-sensitive.
        /// </summary>
        public string Type = string.Empty;
        public string Description = string.Empty;
    }

    [Serializable]
    public class Mentor
    {
        public string Name = string.Empty;
        public string FirstName = string.Empty;
        /// <summary>
        /// Filter key for EmailBody and EmailThought entries, and the value substituted for
        /// %Mentor.Relationship.
        /// </summary>
        public string Relationship = string.Empty;
        /// <summary>
        /// Checked by findGender for mentor selectors, with the same rule as Player.Sex: "F" gives
        /// F, anything else M.
        /// </summary>
        public string Sex = string.Empty;
    }
    [Serializable]
    public class MissionText
    {
        public string Type = string.Empty;
        public string Text = string.Empty;
    }
    [Serializable]
    public class EmailBody
    {
        public string Type = string.Empty;
        /// <summary>
        /// The body is eligible only when this equals the mentor's relationship or is the literal
        /// "all".
        /// </summary>
        public string Relationship = string.Empty;
        public string Text = string.Empty;
    }
    [Serializable]
    public class EmailSubject
    {
        public string Type = string.Empty;
        public string Text = string.Empty;
    }
    [Serializable]
    public class EmailThought
    {
        public string Type = string.Empty;
        /// <summary>
        /// Unlike EmailBody there is no "all" wildcard here: only an exact match with the mentor's
        /// relationship is eligible.
        /// </summary>
        public string Relationship = string.Empty;
        public string Text = string.Empty;
    }
    #endregion

    public class GeneratedGame
    {
        #region Properties
        /// <summary>
        /// tagHandling finds these properties by reflection, so any readable, writable property
        /// added here whose type is not string, int, float or double becomes part of tag rewriting.
        /// </summary>
        public Player player { get; set; }
        public MissionType missionType { get; set; }
        public Mentor mentor { get; set; }
        public MissionText missionText { get; set; }
        public EmailBody emailBody { get; set; }
        public EmailSubject emailSubject { get; set; }
        public EmailClosing emailClosing { get; set; }
        public EmailSalutation emailSalutation { get; set; }
        public EmailThought emailThought { get; set; }
        #endregion

        #region Variables
        /// <summary>
        /// Maps a gender and a tag key to replacement text for genderHandling; created once per
        /// instance.
        /// </summary>
        private GenderHandler genderHandler;
        #endregion

        #region Unity
        public GeneratedGame()
        {
            genderHandler = new GenderHandler();
        }
        #endregion

        #region Generating
        /// <summary>
        /// Fills every property from a random draw; a null GI returns at once and leaves earlier
        /// values in place. Random.Range with int arguments excludes its upper bound, so a list of
        /// 3 yields indexes 0 to 2.
        /// </summary>
        public void generateGame(GameInfo GI)
        {
            if (GI == null)
                return;
            //Player Name
            int randomPlayer = UnityEngine.Random.Range(0, GI.Player.Count);
            player = GI.Player[randomPlayer];
            //Mission Type
            randomPlayer = UnityEngine.Random.Range(0, GI.MissionType.Count);
            missionType = GI.MissionType[randomPlayer];
            //Mentor
            randomPlayer = UnityEngine.Random.Range(0, GI.Mentor.Count);
            mentor = GI.Mentor[randomPlayer];
            //Mission text
            List<MissionText> texts = GI.MissionText.FindAll(s => s.Type.Equals(missionType.Type));
            randomPlayer = UnityEngine.Random.Range(0, texts.Count);
            missionText = texts[randomPlayer];
            //emailBody
            List<EmailBody> texts2 = GI.EmailBody.FindAll(s => s.Type.Equals(missionType.Type) && (s.Relationship.Equals(mentor.Relationship) || s.Relationship.Equals("all")));
            randomPlayer = UnityEngine.Random.Range(0, texts2.Count);
            emailBody = texts2[randomPlayer];
            //emailSubject
            List<EmailSubject> texts3 = GI.EmailSubject.FindAll(s => s.Type.Equals(missionType.Type));
            randomPlayer = UnityEngine.Random.Range(0, texts3.Count);
            emailSubject = texts3[randomPlayer];
            //e-mail salutation
            randomPlayer = UnityEngine.Random.Range(0, GI.EmailSalutation.Count);
            emailSalutation = GI.EmailSalutation[randomPlayer];
            //emailClosing
            randomPlayer = UnityEngine.Random.Range(0, GI.EmailClosing.Count);
            emailClosing = GI.EmailClosing[randomPlayer];
            // text
            List<EmailThought> texts5 = GI.EmailThought.FindAll(s => s.Type.Equals(missionType.Type));
            texts5 = texts5.FindAll(s => s.Relationship.Equals(mentor.Relationship));
            // With no matching thought the method logs and returns, so emailThought keeps whatever
            // it held before, which is null on a fresh instance.
            if (texts5 == null || texts5.Count < 1)
            {
                Debug.Log("NO TEXT FOR " + mentor.Relationship);
                return;
            }
            randomPlayer = UnityEngine.Random.Range(0, texts5.Count);
            emailThought = texts5[randomPlayer];
        }
        /// <summary>
        /// Same draw with the mission type forced to Type. Returns -1 when GI is null or no
        /// MissionType has exactly that Type, and 1 after every property is set.
        /// </summary>
        public int generateGame(GameInfo GI, string Type)
        {
            if (GI == null)
                return -1;
            List<string> listOfType = new List<string>();
            // Collects the known types so that an unknown Type is rejected before any property
            // changes.
            for (int i = 0; i < GI.MissionType.Count; i++)
            {
                listOfType.Add(GI.MissionType[i].Type);
            }
            if (!listOfType.Contains(Type))
                return -1;
            //Player Name
            int randomPlayer = UnityEngine.Random.Range(0, GI.Player.Count);
            player = GI.Player[randomPlayer];
            //Mission Type
            List<MissionType> missionT = GI.MissionType.FindAll(s => s.Type.Equals(Type));
            randomPlayer = UnityEngine.Random.Range(0, missionT.Count);
            missionType = missionT[randomPlayer];
            //Mentor
            randomPlayer = UnityEngine.Random.Range(0, GI.Mentor.Count);
            mentor = GI.Mentor[randomPlayer];
            //Mission text
            List<MissionText> texts = GI.MissionText.FindAll(s => s.Type.Equals(missionType.Type));
            randomPlayer = UnityEngine.Random.Range(0, texts.Count);
            missionText = texts[randomPlayer];
            //emailBody
            List<EmailBody> texts2 = GI.EmailBody.FindAll(s => s.Type.Equals(missionType.Type) && (s.Relationship.Equals(mentor.Relationship) || s.Relationship.Equals("all")));
            randomPlayer = UnityEngine.Random.Range(0, texts2.Count);
            emailBody = texts2[randomPlayer];
            //emailSubject
            List<EmailSubject> texts3 = GI.EmailSubject.FindAll(s => s.Type.Equals(missionType.Type));
            randomPlayer = UnityEngine.Random.Range(0, texts3.Count);
            emailSubject = texts3[randomPlayer];
            //e-mail salutation
            randomPlayer = UnityEngine.Random.Range(0, GI.EmailSalutation.Count);
            emailSalutation = GI.EmailSalutation[randomPlayer];
            //emailClosing
            randomPlayer = UnityEngine.Random.Range(0, GI.EmailClosing.Count);
            emailClosing = GI.EmailClosing[randomPlayer];
            // text
            List<EmailThought> texts5 = GI.EmailThought.FindAll(s => s.Type.Equals(missionType.Type) && s.Relationship.Equals(mentor.Relationship));
            randomPlayer = UnityEngine.Random.Range(0, texts5.Count);
            emailThought = texts5[randomPlayer];
            return 1;
        }
        #endregion
        #region Tag
        /// <summary>
        /// Rewrites, in place, every public string field of each non-primitive property of this
        /// object. The selected entries are shared with the GameInfo lists, so the source data
        /// is altered too and a second call finds no tags left.
        /// </summary>
        public void tagHandling()
        {
            // All nine properties pass this filter, so each must be non-null before this runs.
            IEnumerable<PropertyInfo> objectProperties = GetPublicNonStringProperties(this);
            foreach (PropertyInfo property1 in objectProperties)
            {
                var value1 = property1.GetValue(this, null);
                // Every public string field of the entry is rewritten, including keys such as Type
                // and Relationship, not only Text.
                IEnumerable<FieldInfo> MissionInfoProperties = GetPublicStringProperties(value1);
                foreach (FieldInfo property2 in MissionInfoProperties)
                {
                    string str = (string)property2.GetValue(value1);
                    // Plain tags are replaced first, and gender tags are then resolved on the
                    // result.
                    str = replaceTags(str);
                    str = genderHandling(str);
                    property2.SetValue(value1, str);
                }
            }
        }

        /// <summary>
        /// Keeps any public property that is readable and writable and whose type is not string,
        /// int, float or double.
        /// </summary>
        IEnumerable<PropertyInfo> GetPublicNonStringProperties(object o)
        {
            var propertyList = (from p in o.GetType().GetProperties()
                                where p.PropertyType != typeof(string) && p.PropertyType != typeof(int) && p.PropertyType != typeof(float) && p.PropertyType != typeof(double) && p.CanRead && p.CanWrite
                                select p);
            return propertyList;
        }

        IEnumerable<FieldInfo> GetPublicStringProperties(object o)
        {
            // The entries hold their text in public fields (the JSON keys), not properties.
            var propertyList = (from p in o.GetType().GetFields()
                                where p.FieldType == typeof(string)
                                select p);
            return propertyList;
        }

        /// <summary>
        /// Literal, case-sensitive replacement; %playerName gives the same value as %Player.Name.
        /// Tags not listed here, such as a sex selector inside braces, are left for genderHandling.
        /// </summary>
        string replaceTags(string s)
        {
            s = s.Replace("%Player.FirstName", player.FirstName);
            s = s.Replace("%Player.Name", player.Name);
            s = s.Replace("%playerName", player.Name);
            s = s.Replace("%Player.Pseudo", player.Pseudo);
            s = s.Replace("%Mentor.Name", mentor.Name);
            s = s.Replace("%Mentor.FirstName", mentor.FirstName);
            s = s.Replace("%Mentor.Relationship", mentor.Relationship);
            return s;
        }

        /// <summary>
        /// Resolves the first {selector,key} pair and recurses on the result until no { or }
        /// remains, so a text with n pairs makes n+1 calls. The inner text needs a comma: part 0
        /// chooses whose gender applies, and part 1 is the key passed to GenderHandler.GetTag.
        /// </summary>
        public string genderHandling(string s)
        {
            string gender = "M";
            int startIndex = s.IndexOf("{");
            int endIndex = s.IndexOf("}");
            if (startIndex != -1 && endIndex != -1)
            {
                string previousS = s.Substring(startIndex + 1, endIndex - startIndex - 1);
                // The closing brace is removed before the opening one so that startIndex still
                // points at the right character. Example: in "Hi {mentor.sex,k}!" the { is at 3
                // and the } at 16, previousS is "mentor.sex,k", and after both removals that text
                // is replaced by GetTag with the mentor's gender and "k".
                s = s.Remove(endIndex, 1);
                s = s.Remove(startIndex, 1);
                string[] ssplit = previousS.Split(',');
                gender = findGender(ssplit[0]);
                // ReplaceFirst rather than Replace, so only this occurrence changes when the same
                // inner text appears again later.
                s = ReplaceFirst(s, previousS, genderHandler.GetTag(gender, ssplit[1]));
                s = genderHandling(s);
            }
            return s;
        }

        /// <summary>
        /// Replaces only the first occurrence of search; when it is absent, the text is returned
        /// unchanged.
        /// </summary>
        string ReplaceFirst(string text, string search, string replace)
        {
            int pos = text.IndexOf(search);
            if (pos < 0)
            {
                return text;
            }
            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }

        string findGender(string s)
        {
            // Selectors are matched in lower case, with or without a % prefix or dot and with
            // either sex or gender; an unknown selector falls back to M.
            switch (s.ToLower())
            {
                case "mentor.sex":
                case "%mentor.sex":
                case "mentorsex":
                case "%mentorsex":
                case "mentor.gender":
                case "%mentor.gender":
                case "mentorgender":
                case "%mentorgender":
                    if (mentor.Sex.Equals("F"))
                    {
                        return "F";
                    }
                    return "M";
                case "player.sex":
                case "%player.sex":
                case "playersex":
                case "%playersex":
                case "player.gender":
                case "%player.gender":
                case "playergender":
                case "%playergender":
                    if (player.Sex.Equals("F"))
                    {
                        return "F";
                    }
                    return "M";
                default:
                    return "M";
            }
        }
        #endregion

        /// <summary>
        /// Debug summary that reads every property, so all of them must be set; the subject is
        /// printed under the label EmailObject.
        /// </summary>
        public override string ToString()
        {
            return "PlayerName : " + player.Name + "\n" +
                            "MissionType : " + missionType.Type + " MissionTypeDescr : " + missionType.Description + "\n" +
                            "Mentor : " + mentor.FirstName + " " + mentor.Name + " Relationship : " + mentor.Relationship + "\n" +
                            "MissionText : " + missionText.Text + " Type : " + missionText.Type + "\n" +
                            "EmailSalutation : " + emailSalutation.Text + "\n" +
                            "EmailObject : " + emailSubject.Text + " Type : " + emailSubject.Type + "\n" +
                            "EmailBody : " + emailBody.Text + " Type : " + emailBody.Type + "\n" +
                            "EmailClosing : " + emailClosing.Text + "\n" +
                            "EmailThought : " + emailThought.Text;
        }
    }
}
