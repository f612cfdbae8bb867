/*
 * Fills one mission selection entry: the client NPC's pseudo, the mission type, age, main and
 * secondary corporations, and a background chosen from the target corporation's name. Each label
 * is written only if it is assigned in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;


namespace dradelin.Game.Narrative
{
    [AddComponentMenu("xlDev/Narrative/MissionSelectionFiller")]
    public class MissionSelectionFiller : MonoBehaviour
    {
        #region Var
        public Text characterName;
        public Text MissionType;
        public Text Age;
        public Text NPCCorpo;
        public Text TargetCorpo;

        public Image CorpoBackground;
        public Sprite clawMediaBG;
        public Sprite lexykBG;
        public Sprite GenethicsBG;
        public Color[] testcolor;


        public NPCPortraitGenerator portraitGenerator;


        private NarrativeNPC m_NPC;
        private NarrativeMission m_mission;

        #endregion


        /// <summary>
        /// Returns early on a null mission. m_NPC is replaced only when the mission has a client
        /// NPC, so a mission without one reuses the NPC from the previous call; if none was ever
        /// set, nothing is filled.
        /// </summary>
        public void UpdateInfos(NarrativeMission mission)
        {
            if (mission == null)
                return;

            m_mission = mission;
            if(m_mission.ClientNPC != null)
                m_NPC = m_mission.ClientNPC;

            if (m_NPC == null)
                return;

            if(characterName != null)
            {
                characterName.text = m_NPC.pseudo;
            }
            if (MissionType != null)
            {
                MissionType.text = m_mission.missionType.ToString();
            }

            if(NPCCorpo != null)
            {
                NPCCorpo.text = "Corp : " + m_NPC.corpoMain.name;
            }

            if (TargetCorpo != null)
            {
                TargetCorpo.text = "Target : " + m_NPC.secondaryCorpo.name;
            }

            if (Age != null)
            {
                Age.text = "Age : " + m_NPC.age.ToString();
            }

            // The background is chosen by an exact match of the mission's TargetCorpo name against
            // three names. No match, or a missing sprite, leaves the current sprite in place. The
            // Target label instead shows the NPC's secondaryCorpo.
            if (CorpoBackground != null)
            {
                if (m_mission.TargetCorpo.name == "C.L.A.W. Media" && clawMediaBG != null)
                {
                    CorpoBackground.sprite = clawMediaBG;
                }

                if (m_mission.TargetCorpo.name == "Genethics" && GenethicsBG != null)
                {
                    CorpoBackground.sprite = GenethicsBG;
                }

                if (m_mission.TargetCorpo.name == "LEXYK" && lexykBG != null)
                {
                    CorpoBackground.sprite = lexykBG;
                }
            }
        }
    }
}
