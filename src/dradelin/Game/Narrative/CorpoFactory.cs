/*
 * Picks corporation names from a JSON resource named Corpo. Each public method loads and parses
 * that resource into m_corpoData on first use, and later calls reuse it. Generate can return any
 * entry. GenerateUnique prefers entries this instance has not handed out before.
 * GenerateOtherCorpo looks for an entry whose name differs from a given corporation. Every pick
 * reduces a non-negative random int modulo a list size, so results follow the current
 * UnityEngine.Random state.
 */
using UnityEngine;
using System.Collections.Generic;     //List
using dradelin.Core;
using System.Linq;

namespace dradelin.Game.Narrative
{	
	[AddComponentMenu ("xlDev/Narrative/CorpoFactory")]
    public class CorpoFactory
    {

        /// <summary>
        /// JsonUtility maps fields by name, so the Corpo field must match the JSON array key.
        /// </summary>
        [System.Serializable]
        public class CorpoData
        {
            public List<Corpo> Corpo;
        }

        [System.Serializable]
        public class Corpo
        {
            public string Name = string.Empty;
        }

        // les data parsées depuis le json
        private CorpoData m_corpoData;
        /// <summary>
        /// Holds the entries returned so far by GenerateUnique. It only grows, so once it holds
        /// every entry, GenerateDifferentCorpo falls back to picking from the whole list.
        /// </summary>
        private List<Corpo> m_alreadyGeneratedCorpo = new List<Corpo>();

        // generate a corpo
        public NarrativeCorpo Generate()
        {
            if (m_corpoData == null)
            {                

                TextAsset jsonData = Resources.Load("Corpo") as TextAsset;
                m_corpoData = JsonUtility.FromJson<CorpoData>(jsonData.text);
            }

            if (m_corpoData != null)
            {
                // Range with int bounds excludes the max, so the value is 0 to int.MaxValue-1 and
                // never negative, which keeps the modulo index in range.
                int randomValue = Random.Range(0, int.MaxValue);

                return GenerateCorpo(randomValue);
            }
            return null;
        }

        // generate a unique corpo
        public NarrativeCorpo GenerateUnique()
        {
            if (m_corpoData == null)
            {

                TextAsset jsonData = Resources.Load("Corpo") as TextAsset;
                m_corpoData = JsonUtility.FromJson<CorpoData>(jsonData.text);
            }

            if (m_corpoData != null)
            {
                int randomValue = Random.Range(0, int.MaxValue);

                return GenerateDifferentCorpo(randomValue);
            }
            return null;
        }

        public NarrativeCorpo GenerateOtherCorpo(NarrativeCorpo corp)
        {
            if (m_corpoData == null)
            {

                TextAsset jsonData = Resources.Load("Corpo") as TextAsset;
                m_corpoData = JsonUtility.FromJson<CorpoData>(jsonData.text);
            }

            if (m_corpoData != null)
            {
                NarrativeCorpo oCorpo = new NarrativeCorpo();

                int randomValue = Random.Range(0, int.MaxValue);
                // With 3 names and randomValue 11, nIndex is 11 % 3 = 2.
                int nIndex = randomValue % m_corpoData.Corpo.Count;
                oCorpo.name = m_corpoData.Corpo[nIndex].Name;

                // The walk from the random start goes upward to the last index, then switches to
                // downward and never turns back. For [A,B,C] with corp C and start 2, it cannot go
                // up, so it steps down to 1 and returns B. If it reaches index 0 while the name
                // still matches corp's, it stops and returns that matching name.
                bool bDown = false;
                while(oCorpo.name == corp.name)
                {
                    if (!bDown && nIndex+1 < m_corpoData.Corpo.Count)
                    {
                        nIndex++;
                    }
                    else if (nIndex-1 >= 0)
                    {
                        bDown = true;
                        nIndex--;
                    }
                    else
                    {
                        break;
                    }

                    oCorpo.name = m_corpoData.Corpo[nIndex].Name;
                }

                return oCorpo;
            }
            return null;

        }

        // generate a corpo from an index
        private NarrativeCorpo GenerateCorpo(int randomValue)
        {
            if (m_corpoData == null)
            {

                return null;
            }
            NarrativeCorpo newCorpo = new NarrativeCorpo();

            if (m_corpoData.Corpo != null)
            {

                // The Corpo list must be non-empty for this modulo.
                newCorpo.name = m_corpoData.Corpo[randomValue % m_corpoData.Corpo.Count].Name;
            }
            return newCorpo;
        }

        // generate a unique corpo from an index
        private NarrativeCorpo GenerateDifferentCorpo(int randomValue)
        {
            if (m_corpoData == null)
            {

                return null;
            }


            // Except compares Corpo objects by reference, which matches because the history holds
            // the same instances as m_corpoData.Corpo. Except also drops duplicate references and
            // keeps the original order.
            List<Corpo> list = m_corpoData.Corpo.Except(m_alreadyGeneratedCorpo).ToList();
            NarrativeCorpo newCorpo = new NarrativeCorpo();

            if (list != null)
            {
                int index;
                // Once every entry has been used, the pick comes from the full list and nothing is
                // recorded, so repeats begin from here.
                if (list.Count == 0)
                {
                    newCorpo.name = m_corpoData.Corpo[randomValue % m_corpoData.Corpo.Count].Name;
                    return newCorpo;
                }
                else
                {
                    // For example, with 4 remaining entries and randomValue 10, the index is 10 %
                    // 4 = 2.
                    index = randomValue % list.Count;
                }
                
                if (!m_alreadyGeneratedCorpo.Contains(list[index]))
                {

                    m_alreadyGeneratedCorpo.Add(list[index]);
                }

                newCorpo.name = list[index].Name;
            }
            return newCorpo;
        }
    }
}
