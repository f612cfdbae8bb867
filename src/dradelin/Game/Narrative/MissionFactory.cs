/*
 * Assembles a NarrativeMission from a client NPC, that NPC's two corporations and a generic
 * dialog. It creates its NPC and dialog factories lazily on first use, so their pick histories
 * carry over between missions made by the same MissionFactory.
 */
using UnityEngine;
using System.Collections.Generic;     //List
using dradelin.Core;
using dradelin.Game;

namespace dradelin.Game.Narrative
{
    [AddComponentMenu("xlDev/Narrative/MissionFactory")]
    public class MissionFactory
    {

        private NPCFactory m_NPCFactory;
        private DialogFactory m_DialogFactory;

        //Generate a Mission
        public NarrativeMission GenerateMission(int genSeed = -1)
        {
            
            return Generate(genSeed);
        }

        //Generate a Mission
        private NarrativeMission Generate(int genSeed = -1)
        {
            if (m_NPCFactory == null)
            {
                m_NPCFactory = new NPCFactory();
            }

            if (m_DialogFactory == null)
            {
                m_DialogFactory = new DialogFactory();
            }

            // Passing -1 keeps the current UnityEngine.Random state. Any other value reseeds it,
            // so the draws that follow repeat for the same seed.
            if (genSeed != -1)
            {
                Random.seed = genSeed;
            }

            NarrativeMission newMission = new NarrativeMission();
            newMission.seed = Random.seed;

            int missionTypeRandom = Random.Range(0, System.Enum.GetNames(typeof(NarrativeMission.MissionTypeEnum)).Length);
            // The mission type is set to Data_Scavenge, which makes the dialog use an IntroTypeA
            // intro.
            newMission.missionType = NarrativeMission.MissionTypeEnum.Data_Scavenge;

            newMission.ClientNPC = m_NPCFactory.GenerateUnique();
            // Both corporations come from the generated NPC, so they follow whatever
            // NPCFactory.GenerateUnique assigned.
            newMission.ClientCorpo = newMission.ClientNPC.corpoMain;
            newMission.TargetCorpo = newMission.ClientNPC.secondaryCorpo;

            newMission.dialog = m_DialogFactory.GenerateGenericDialog(newMission.missionType);

            return newMission;
        }
    }
}
