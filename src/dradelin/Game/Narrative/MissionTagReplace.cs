/*
 * Fills placeholder tags in mission chat text with bold rich-text values: the player's name, the
 * mission's client and target corporation names, and fixed values for the objective and
 * random-name tags. The last mission passed to ReplaceTags is kept so that Update can push its
 * corporation names into the shared LocalizationKey entries every frame.
 */
using UnityEngine;
using dradelin.Core;
using dradelin.Game.ExternalFiles;

namespace dradelin.Game.Narrative
{
    [AddComponentMenu("xlDev/Narrative/MissionTagReplace")]
    public class MissionTagReplace : MonoBehaviour
    {

        // Private Fields

        #region Fields

        NarrativeMission m_mission;

        #endregion Fields

        // Exposed Fields

        #region ExposedFields

        public string PlayerNameTag = "%PlayerName";
        public string ClientNameTag = "%ClientName";
        public string TargetNameTag = "%TargetName";
        public string DataObjectiveTag = "%DataObjective";
        public string RandomNameTag = "%RandomName";
        #endregion ExposedFields

        // MonoBehaviour Methods

        #region MonoBehaviourMethods

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            // Nothing is pushed until ReplaceTags has recorded a mission.
            if (m_mission == null)
                return;

            if (LocalizationKey.instance)
            {
                if (LocalizationKey.instance.clientName != null && m_mission.ClientCorpo != null)
                {
                    LocalizationKey.instance.clientName.value = m_mission.ClientCorpo.name;
                    LocalizationKey.instance.clientName.altValue = m_mission.ClientCorpo.name;
                }

                if (LocalizationKey.instance.targetName != null)
                {
                    LocalizationKey.instance.targetName.value = m_mission.TargetCorpo.name;
                    LocalizationKey.instance.targetName.altValue = m_mission.TargetCorpo.name;
                }
            }
        }

        #endregion Monobehaviour Methods

        // Public Methods

        #region PublicMethods

        public string ReplaceTags(NarrativeMission mission, string entry)
        {
            // Without a mission and both of its corporations, the entry comes back unchanged and
            // the recorded mission stays as it was.
            if (mission == null || mission.ClientCorpo == null || mission.TargetCorpo == null)
            {
                return entry;
            }

            m_mission = mission;

            // Each tag is replaced everywhere it occurs and wrapped in b tags. For example, with
            // the default tags and a player named Player1, "Hi %PlayerName" becomes "Hi
            // <b>Player1</b>".
            string temp = entry.Replace(PlayerNameTag, "<b>" + Singleton<PlayerData>.instance.playerName + "</b>");
            temp = temp.Replace(ClientNameTag, "<b>" + mission.ClientCorpo.name + "</b>");
            temp = temp.Replace(TargetNameTag, "<b>" + mission.TargetCorpo.name + "</b>");
            temp = temp.Replace(DataObjectiveTag, "<b>1000</b>");
            temp = temp.Replace(RandomNameTag, "<b>S.Tigerton</b>");
            return temp;
        }

        /// <summary>
        /// Records the mission and writes the replaced text back into the entry.
        /// </summary>
        public void ReplaceTags(NarrativeMission mission, MissionChatEntry entry)
        {
            // Both text fields are rewritten in place on the entry object.
            entry.textBody = ReplaceTags(mission, entry.textBody);
            entry.chatEntry = ReplaceTags(mission, entry.chatEntry);
        }


        #endregion PublicMethods

    }
}
