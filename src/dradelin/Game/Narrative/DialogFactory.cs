/*
 * Builds a NarrativeGenericDialog by picking one text per dialog section from a JSON resource
 * named GenericMission. That resource is parsed once into m_GenericDialogData on the first
 * GenerateGenericDialog call. Each section has a one-field item class so JsonUtility can fill a
 * typed list per JSON key. Most sections also have a history list of items already picked. Their
 * pickers prefer unused items and fall back to any item once a section runs out. Except for the
 * join and left lines, the picked Text values are passed through
 * ExternalFilesManager.FindTextFromTag before being stored. The mission type decides which intro
 * section is used.
 */
using UnityEngine;
using System.Collections.Generic;     //List
using dradelin.Core;
using System.Linq;
using dradelin.Game.ExternalFiles;
using dradelin.Game;

namespace dradelin.Game.Narrative
{
    [AddComponentMenu("xlDev/Narrative/DialogFactory")]
    public class DialogFactory
    {

        /// <summary>
        /// JsonUtility maps these fields to JSON keys by name, so each field name, including the
        /// LeftChanel spelling, must match the resource exactly.
        /// </summary>
        [System.Serializable]
        public class GenericDialogData
        {
            public List<JoinChannel> JoinChannel;
            public List<LeftChanel> LeftChanel;
            public List<IntroTypeA> IntroTypeA;
            public List<IntroTypeB> IntroTypeB;
            public List<IntroTypeC> IntroTypeC;
            public List<PCLawful> PCLawful;
            public List<PCNeutral> PCNeutral;
            public List<PCSarcastic> PCSarcastic;
            public List<LawfulReaction> LawfulReaction;
            public List<NeutralReaction> NeutralReaction;
            public List<SarcasticReaction> SarcasticReaction;
            public List<Outro> Outro;
        }

        /// <summary>
        /// One wrapper class per JSON section, each holding a single Text string. The section
        /// classes below all share this shape.
        /// </summary>
        [System.Serializable]
        public class JoinChannel
        {
            public string Text = string.Empty;
        }

        [System.Serializable]
        public class LeftChanel
        {
            public string Text = string.Empty;
        }

        [System.Serializable]
        public class IntroTypeA
        {
            public string Text = string.Empty;
        }

        [System.Serializable]
        public class IntroTypeB
        {
            public string Text = string.Empty;
        }

        [System.Serializable]
        public class IntroTypeC
        {
            public string Text = string.Empty;
        }

        [System.Serializable]
        public class PCLawful
        {
            public string Text = string.Empty;
        }

        [System.Serializable]
        public class PCNeutral
        {
            public string Text = string.Empty;
        }

        [System.Serializable]
        public class PCSarcastic
        {
            public string Text = string.Empty;
        }

        [System.Serializable]
        public class LawfulReaction
        {
            public string Text = string.Empty;
        }

        [System.Serializable]
        public class NeutralReaction
        {
            public string Text = string.Empty;
        }

        [System.Serializable]
        public class SarcasticReaction
        {
            public string Text = string.Empty;
        }

        [System.Serializable]
        public class Outro
        {
            public string Text = string.Empty;
        }

        // les data parsées depuis le json
        private GenericDialogData m_GenericDialogData;
        /// <summary>
        /// Per-section records of items already returned by the unique pickers. Each only grows for
        /// the life of this factory. Items are compared by reference, which matches because they
        /// are the same instances held in m_GenericDialogData. JoinChannel and LeftChanel have no
        /// history list.
        /// </summary>
        private List<IntroTypeA> m_genIntroTypeA = new List<IntroTypeA>();
        private List<IntroTypeB> m_genIntroTypeB = new List<IntroTypeB>();
        private List<IntroTypeC> m_genIntroTypeC = new List<IntroTypeC>();
        private List<PCLawful> m_genPCLawful = new List<PCLawful>();
        private List<PCNeutral> m_genPCNeutral = new List<PCNeutral>();
        private List<PCSarcastic> m_genPCSarcastic = new List<PCSarcastic>();
        private List<LawfulReaction> m_genLawfulReaction = new List<LawfulReaction>();
        private List<NeutralReaction> m_genNeutralReaction = new List<NeutralReaction>();
        private List<SarcasticReaction> m_genSarcasticReaction = new List<SarcasticReaction>();
        private List<Outro> m_genOutro = new List<Outro>();

        public NarrativeGenericDialog GenerateGenericDialog(NarrativeMission.MissionTypeEnum missiontype)
        {
            // The resource is loaded and parsed only once per factory, so the history lists above
            // keep pointing at the same item instances across calls.
            if (m_GenericDialogData == null)
            {

                TextAsset jsonData = Resources.Load("GenericMission") as TextAsset;
                m_GenericDialogData = JsonUtility.FromJson<GenericDialogData>(jsonData.text);
            }

            if (m_GenericDialogData != null)
            {

                // Every section list in the parsed data must be non-empty, because each pick below
                // takes a modulo of the list count.
                return GenerateUniqueGenericDialog(missiontype);
            }
            return null;
        }
        
        //Generate a unique GenericDialog
        private NarrativeGenericDialog GenerateUniqueGenericDialog(NarrativeMission.MissionTypeEnum missiontype)
        {
            // Range with int bounds excludes the max, so each value is 1 to int.MaxValue-1 and
            // stays positive for the modulo. The draws happen in a fixed order, so the same
            // UnityEngine.Random state and the same pick history give the same texts.
            int randomValue = Random.Range(1, int.MaxValue);
            int randomValue1 = Random.Range(1, int.MaxValue);
            int randomValue2 = Random.Range(1, int.MaxValue);
            int randomValue3 = Random.Range(1, int.MaxValue);
            int randomValue4 = Random.Range(1, int.MaxValue);
            int randomValue5 = Random.Range(1, int.MaxValue);
            int randomValue6 = Random.Range(1, int.MaxValue);
            int randomValue7 = Random.Range(1, int.MaxValue);
            int randomValue8 = Random.Range(1, int.MaxValue);
            int randomValue9 = Random.Range(1, int.MaxValue);

            NarrativeGenericDialog newGenericDialog = new NarrativeGenericDialog();
            // JoinChannel and LeftChanel both index with randomValue and are not tracked for
            // uniqueness. When their lists have equal length they land on the same index:
            // randomValue 7 with 3 entries each gives index 1 in both.
            newGenericDialog.JoinChannel = m_GenericDialogData.JoinChannel[randomValue % m_GenericDialogData.JoinChannel.Count].Text;
            newGenericDialog.LeftChanel = m_GenericDialogData.LeftChanel[randomValue % m_GenericDialogData.LeftChanel.Count].Text;

            // Only these three mission types set Intro, and they all use randomValue2.
            // Data_Scavenge uses IntroTypeA, Type1 uses IntroTypeB and Type2 uses IntroTypeC. For
            // any other type, Intro keeps whatever value a new NarrativeGenericDialog has.
            if (missiontype == NarrativeMission.MissionTypeEnum.Data_Scavenge)
            {
                newGenericDialog.Intro = ExternalFilesManager.FindTextFromTag(GenerateUniqueIntroTypeA(randomValue2));
            }
            else if (missiontype == NarrativeMission.MissionTypeEnum.Type1)
            {
                newGenericDialog.Intro = ExternalFilesManager.FindTextFromTag(GenerateUniqueIntroTypeB(randomValue2));
            }
            else if (missiontype == NarrativeMission.MissionTypeEnum.Type2)
            {
                newGenericDialog.Intro = ExternalFilesManager.FindTextFromTag(GenerateUniqueIntroTypeC(randomValue2));
            }            
            // Each remaining section gets its own random value and its own history list, so
            // running out of items in one section does not affect the others.
            newGenericDialog.PCLawful = ExternalFilesManager.FindTextFromTag(GenerateUniquePCLawful(randomValue3));
            newGenericDialog.PCNeutral = ExternalFilesManager.FindTextFromTag(GenerateUniquePCNeutral(randomValue4));
            newGenericDialog.PCSarcastic = ExternalFilesManager.FindTextFromTag(GenerateUniquePCSarcastic(randomValue5));
            newGenericDialog.LawfulReaction = ExternalFilesManager.FindTextFromTag(GenerateUniqueLawfulReaction(randomValue6));
            newGenericDialog.NeutralReaction = ExternalFilesManager.FindTextFromTag(GenerateUniqueNeutralReaction(randomValue7));
            newGenericDialog.SarcasticReaction = ExternalFilesManager.FindTextFromTag(GenerateUniqueSarcasticReaction(randomValue8));
            newGenericDialog.outro = ExternalFilesManager.FindTextFromTag(GenerateUniqueOutro(randomValue9));

			return newGenericDialog;
        }

        /// <summary>
        /// Picks from the IntroTypeA entries not yet in m_genIntroTypeA, records the pick and
        /// returns its Text. For example, 5 entries with 2 used leave 3, and randomValue 8 gives
        /// index 8 % 3 = 2. When all entries are used, it returns a random entry from the full list
        /// without recording it. It returns null if the data isn't loaded.
        /// </summary>
        private string GenerateUniqueIntroTypeA(int randomValue)
        {
            if (m_GenericDialogData == null)
            {
                return null;
            }

            // Except uses reference equality and removes duplicate references, so the result is
            // the section's distinct unused items in their original order.
            List<IntroTypeA> list = m_GenericDialogData.IntroTypeA.Except(m_genIntroTypeA).ToList();

            if (list != null)
            {
                int index;
                // This is the exhausted case: indexing the full list keeps the result valid, but
                // from here on every call may repeat earlier picks.
                if (list.Count == 0)
                {
                    return m_GenericDialogData.IntroTypeA[randomValue % m_GenericDialogData.IntroTypeA.Count].Text;
                }
                else
                {
                    index = randomValue % list.Count;
                }
                if (!m_genIntroTypeA.Contains(list[index]))
                {

                    // Recording the item is what removes it from the candidates on the next call
                    // to this method.
                    m_genIntroTypeA.Add(list[index]);
                }

                return list[index].Text;
            }
            return null;
        }

        /// <summary>
        /// Works the same way as GenerateUniqueIntroTypeA, using the IntroTypeB entries and the
        /// m_genIntroTypeB history. It is used for Type1 missions.
        /// </summary>
        private string GenerateUniqueIntroTypeB(int randomValue)
        {
            if (m_GenericDialogData == null)
            {
                return null;
            }

            List<IntroTypeB> list = m_GenericDialogData.IntroTypeB.Except(m_genIntroTypeB).ToList();

            if (list != null)
            {
                int index;
                if (list.Count == 0)
                {
                    return m_GenericDialogData.IntroTypeB[randomValue % m_GenericDialogData.IntroTypeB.Count].Text;
                }
                else
                {
                    index = randomValue % list.Count;
                }
                
                if (!m_genIntroTypeB.Contains(list[index]))
                {
                    m_genIntroTypeB.Add(list[index]);
                }

                return list[index].Text;
            }
            return null;
        }

        /// <summary>
        /// Works the same way as GenerateUniqueIntroTypeA, using IntroTypeC and m_genIntroTypeC. It
        /// is used for Type2 missions.
        /// </summary>
        private string GenerateUniqueIntroTypeC(int randomValue)
        {
            if (m_GenericDialogData == null)
            {
                return null;
            }

            List<IntroTypeC> list = m_GenericDialogData.IntroTypeC.Except(m_genIntroTypeC).ToList();

            if (list != null)
            {
                if (list.Count == 0)
                {
                    return m_GenericDialogData.IntroTypeC[randomValue % m_GenericDialogData.IntroTypeC.Count].Text;
                }

                int index = randomValue % list.Count;
                if (!m_genIntroTypeC.Contains(list[index]))
                {

                    m_genIntroTypeC.Add(list[index]);
                }

                return list[index].Text;
            }
            return null;
        }

        /// <summary>
        /// Unique pick over PCLawful with the m_genPCLawful history. It falls back to the full list
        /// once every entry has been returned.
        /// </summary>
        private string GenerateUniquePCLawful(int randomValue)
        {
            if (m_GenericDialogData == null)
            {
                return null;
            }

            List<PCLawful> list = m_GenericDialogData.PCLawful.Except(m_genPCLawful).ToList();

            if (list != null)
            {
                int index;
                if (list.Count == 0)
                {
                    return m_GenericDialogData.PCLawful[randomValue % m_GenericDialogData.PCLawful.Count].Text;
                }
                else
                {
                    index = randomValue % list.Count;
                }

                if (!m_genPCLawful.Contains(list[index]))
                {
                    m_genPCLawful.Add(list[index]);
                }

                return list[index].Text;
            }
            return null;
        }

        /// <summary>
        /// Unique pick over PCNeutral with the m_genPCNeutral history, following the same rules as
        /// the other section pickers.
        /// </summary>
        private string GenerateUniquePCNeutral(int randomValue)
        {
            if (m_GenericDialogData == null)
            {
                return null;
            }

            List<PCNeutral> list = m_GenericDialogData.PCNeutral.Except(m_genPCNeutral).ToList();

            if (list != null)
            {
                int index;
                if (list.Count == 0)
                {
                    return m_GenericDialogData.PCNeutral[randomValue % m_GenericDialogData.PCNeutral.Count].Text;
                }
                else
                {
                    index = randomValue % list.Count;
                }
             
                if (!m_genPCNeutral.Contains(list[index]))
                {
                    m_genPCNeutral.Add(list[index]);
                }

                return list[index].Text;
            }
            return null;
        }

        /// <summary>
        /// Unique pick over PCSarcastic with the m_genPCSarcastic history, following the same rules
        /// as the other section pickers.
        /// </summary>
        private string GenerateUniquePCSarcastic(int randomValue)
        {
            if (m_GenericDialogData == null)
            {
                return null;
            }

            List<PCSarcastic> list = m_GenericDialogData.PCSarcastic.Except(m_genPCSarcastic).ToList();

            if (list != null)
            {
                int index;
                if (list.Count == 0)
                {
                    return m_GenericDialogData.PCSarcastic[randomValue % m_GenericDialogData.PCSarcastic.Count].Text;
                }
                else
                {
                    index = randomValue % list.Count;
                }
                if (!m_genPCSarcastic.Contains(list[index]))
                {

                    m_genPCSarcastic.Add(list[index]);
                }

                return list[index].Text;
            }
            return null;
        }

        /// <summary>
        /// Unique pick over LawfulReaction with the m_genLawfulReaction history. Its result fills
        /// the dialog's LawfulReaction field.
        /// </summary>
        private string GenerateUniqueLawfulReaction(int randomValue)
        {
            if (m_GenericDialogData == null)
            {
                return null;
            }

            List<LawfulReaction> list = m_GenericDialogData.LawfulReaction.Except(m_genLawfulReaction).ToList();

            if (list != null)
            {
                int index;
                if (list.Count == 0)
                {
                    return m_GenericDialogData.LawfulReaction[randomValue % m_GenericDialogData.LawfulReaction.Count].Text;
                }
                else
                {
                    index = randomValue % list.Count;
                }
                if (!m_genLawfulReaction.Contains(list[index]))
                {

                    m_genLawfulReaction.Add(list[index]);
                }

                return list[index].Text;
            }
            return null;
        }

        /// <summary>
        /// Unique pick over NeutralReaction with the m_genNeutralReaction history, following the
        /// same rules as the other section pickers.
        /// </summary>
        private string GenerateUniqueNeutralReaction(int randomValue)
        {
            if (m_GenericDialogData == null)
            {
                return null;
            }

            List<NeutralReaction> list = m_GenericDialogData.NeutralReaction.Except(m_genNeutralReaction).ToList();

            if (list != null)
            {
                int index;
                if (list.Count == 0)
                {
                    return m_GenericDialogData.NeutralReaction[randomValue % m_GenericDialogData.NeutralReaction.Count].Text;
                }
                else
                {
                    index = randomValue % list.Count;
                }
                if (!m_genNeutralReaction.Contains(list[index]))
                {

                    m_genNeutralReaction.Add(list[index]);
                }

                return list[index].Text;
            }
            return null;
        }

        /// <summary>
        /// Unique pick over SarcasticReaction with the m_genSarcasticReaction history, following
        /// the same rules as the other section pickers.
        /// </summary>
        private string GenerateUniqueSarcasticReaction(int randomValue)
        {
            if (m_GenericDialogData == null)
            {
                return null;
            }

            List<SarcasticReaction> list = m_GenericDialogData.SarcasticReaction.Except(m_genSarcasticReaction).ToList();

            if (list != null)
            {
                int index;
                if (list.Count == 0)
                {
                    return m_GenericDialogData.SarcasticReaction[randomValue % m_GenericDialogData.SarcasticReaction.Count].Text;
                }
                else
                {
                    index = randomValue % list.Count;
                }
                if (!m_genSarcasticReaction.Contains(list[index]))
                {

                    m_genSarcasticReaction.Add(list[index]);
                }

                return list[index].Text;
            }
            return null;
        }

        /// <summary>
        /// Unique pick over Outro with the m_genOutro history. Its result fills the dialog's outro
        /// field.
        /// </summary>
        private string GenerateUniqueOutro(int randomValue)
        {
            if (m_GenericDialogData == null)
            {
                return null;
            }

            List<Outro> list = m_GenericDialogData.Outro.Except(m_genOutro).ToList();

            if (list != null)
            {
                int index;
                if (list.Count == 0)
                {
                    return m_GenericDialogData.Outro[randomValue % m_GenericDialogData.Outro.Count].Text;
                }
                else
                {
                    index = randomValue % list.Count;
                }
                if (!m_genOutro.Contains(list[index]))
                {

                    m_genOutro.Add(list[index]);
                }

                return list[index].Text;
            }
            return null;
        }
    }
}
