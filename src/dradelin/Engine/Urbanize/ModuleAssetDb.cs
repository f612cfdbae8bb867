/*
 * A ScriptableObject database of module prefabs, tagged by a list of labels that the database
 * itself carries. Labels are matched by the integer ID from Label.GetHashValue. The HasLabel
 * family layers string, Label and array forms onto HasLabelID and HasLabelIDs, and each form adds
 * an optional exclude test requiring the database's label count to equal the query size. GetAsset
 * and GetAssets build a label query, optionally prefixed with the database's own labels, and test
 * each entry's GameObject against it. AddAsset admits only assets whose GameObject carries every
 * database label, and it skips assets already held.
 */
using System.Collections.Generic;
using UnityEngine;
using dradelin.Engine.Utility;

namespace dradelin.Engine.Urbanize
{
    [AddComponentMenu("xlDev/Urbanize/ModuleAsset")]
    [CreateAssetMenu(fileName = "ModuleAssetDb", menuName = "xlDev/Urbanize/ModuleAssetDb", order = 10)]
    public class ModuleAssetDb : ScriptableObject, dradelin.Engine.Utility.ILabels
    {
        /// <summary>
        ///  This coniguration registers the parameters considered when a module is desired in a given place with a given context
        /// </summary>
        [System.Serializable]
        public class ModuleAssetContextSettings
        {
            public string context; // string meant to represent a context a module could be placed in (INTERIOR - EXTERIOR)
            public int minCount = -1; // defines the total number of modules what can be placed with the given rules
            public int maxCount = -1; // defines the total number of modules what can be placed with the given rules
        };

        [System.Serializable]
        public class ModuleAssetDbEntry
        {
            public ModuleAsset asset; // asset reference;
            // settings applied to the asset when placed in options depending on the context rules
            public ModuleAssetContextSettings[] settings;
   
            /// <summary>
            /// Probability of being selected from cloud
            /// </summary>
            public float probability = 1.0f;

            public ModuleAssetDbEntry()
            {
                probability = 1.0f;
            }

            /// <summary>
            /// Both constructors also run the field initializer, so probability is 1 either way.
            /// This constructor leaves settings unassigned.
            /// </summary>
            public ModuleAssetDbEntry(ModuleAsset _asset)
            {
                asset = _asset;
            }
        };

        /// <summary>
        /// This is the list of Labels the database is handling
        /// </summary>
        [Tooltip("This is the list of Labels the database is handling")]
        public List<Label> labelList = new List<Label>();

        /// <summary>
        /// Entries are kept in insertion order, and GetAsset returns the first match in this order.
        /// AddAsset and RemoveAsset look entries up by asset reference.
        /// </summary>
        public List<ModuleAssetDbEntry> m_AssetsSettingsList = new List<ModuleAssetDbEntry>();

        public bool HasLabel(string labelToCheck)
        {
            return HasLabel(false,labelToCheck);
        }

        public bool HasLabel(bool exclude, string labelToCheck)
        {
            if (string.IsNullOrEmpty(labelToCheck))
                return false;

            // With exclude set, a single-label query can only match a database holding exactly one
            // label. This is checked before any hashing.
            if (exclude && labelList.Count != 1)
                return false;

            int hashToCheck = Label.GetHashValue(labelToCheck);
            return HasLabelID(exclude, hashToCheck);
        }

        public bool HasLabelID(int hashToCheck)
        {
            return HasLabelID(false, hashToCheck);
        }

        public bool HasLabelID(bool exclude, int hashToCheck)
        {
            if (exclude && labelList.Count != 1)
                return false;

            foreach (Label item in labelList)
            {
                if (item.ID == hashToCheck)
                    return true;
            }
            return false;
        }

        public bool HasLabelIDs(params int[] hashesToCheck)
        {
            return HasLabelIDs(false, hashesToCheck);
        }

        public bool HasLabelIDs(bool exclude, params int[] hashesToCheck)
        {
            // An empty query is never satisfied, even against an empty label list.
            if (hashesToCheck.Length == 0)
                return false;

            if (exclude && labelList.Count != hashesToCheck.Length)
                return false;

            int numOf = 0;

            // The break makes each query hash count at most once, but repeated query hashes each
            // count. For example, query [A, A] against labels [A, B] with exclude gives sizes 2 ==
            // 2 and numOf 2, so it returns true.
            for (int i = 0; i < hashesToCheck.Length; ++i)
            {
                int hashToCheck = hashesToCheck[i];

                foreach (Label item in labelList)
                {
                    if (item.ID == hashToCheck)
                    {
                        ++numOf;
                        break;
                    }
                }
            }

            return (numOf == hashesToCheck.Length);
        }

        public bool HasLabels(string[] labelsToCheck)
        {
            return HasLabels(false,labelsToCheck);
        }

        /// <summary>
        /// With exclude set, the database must hold exactly as many labels as the query, and
        /// every string must name one of them.
        /// </summary>
        public bool HasLabels(bool exclude, string[] labelsToCheck)
        {
            if (labelsToCheck.Length == 0)
                return false;

            if (exclude && labelList.Count != labelsToCheck.Length)
                return false;

            foreach (string item in labelsToCheck)
            {
                // Passing false keeps the per-string check from reapplying the single-label
                // exclude rule. The count check above already handles exclude for the whole query.
                if (!HasLabel(false, item))
                    return false;
            }

            return true;
        }

        public bool HasLabels(params Label[] labelsToCheck)
        {
            return HasLabels(false, labelsToCheck);
        }

        public bool HasLabels(bool exclude, params Label[] labelsToCheck)
        {
            if (labelsToCheck.Length == 0)
                return false;

            if (exclude && labelList.Count != labelsToCheck.Length)
                return false;

            // Labels are reduced to their IDs so that matching goes through HasLabelIDs, which
            // repeats the same count check.
            int[] hashesToCheck = new int[labelsToCheck.Length];
            for (int i = 0; i < labelsToCheck.Length; ++i)
            {
                hashesToCheck[i] = labelsToCheck[i].ID;
            }

            return HasLabelIDs(exclude, hashesToCheck);
        }

        public void AddLabel(string newLabel)
        {
            // Labels already present by hash are skipped. A null or empty name fails HasLabel, so
            // it is passed to the Label constructor unchanged.
            if (!HasLabel(newLabel))
                labelList.Add(new Label(newLabel));
        }

        public void RemoveLabel(string labelToCheck)
        {
            if (string.IsNullOrEmpty(labelToCheck))
                return;

            int hashToCheck = Label.GetHashValue(labelToCheck);
            foreach (Label item in labelList)
            {
                if (item.ID == hashToCheck)
                {
                    // Removing inside the foreach only works because of the break, since List
                    // enumeration throws if the list changes and the loop continues. Only the
                    // first match is removed.
                    labelList.Remove(item);
                    break;
                }
            }
        }

        public Label GetLabel(string labelToCheck)
        {
            if (string.IsNullOrEmpty(labelToCheck))
                return null;

            int hashToCheck = Label.GetHashValue(labelToCheck);
            foreach (Label item in labelList)
            {
                if (item.ID == hashToCheck)
                    return item;
            }

            return null;
        }

        [ContextMenu("Clear Database")]
        public void ClearDatabase()
        {
            // Only the asset entries are cleared; labelList is kept.
            m_AssetsSettingsList.Clear();
        }

        public ModuleAsset GetAsset(bool exclusive, params Label[] labels)
        {
            Label[] labelsToCheck;

            // Exclusive queries put the database's own labels first. For example, labelList [A]
            // with labels [B] yields the query [A, B].
            if (exclusive)
            {
                labelsToCheck = new Label[labelList.Count + labels.Length];
                labelList.ToArray().CopyTo(labelsToCheck, 0);
                labels.CopyTo(labelsToCheck, labelList.Count);
            }
            else
                labelsToCheck = labels;

            foreach (ModuleAssetDbEntry item in m_AssetsSettingsList)
            {
               
                ModuleAsset asset = item.asset;
                //find the prefab in the list that contains all the labels
                if (asset && asset.gameObject.HasLabels(exclusive, labelsToCheck))
                {
                    return item.asset;
                }

            }

            return null;
        }

     
        public ModuleAsset[] GetAssets(bool exclusive, params Label[] labels)
        {
            Label[] labelsToCheck;

            if (exclusive)
            {
                labelsToCheck = new Label[labelList.Count + labels.Length];
                labelList.ToArray().CopyTo(labelsToCheck, 0);
                labels.CopyTo(labelsToCheck, labelList.Count);
            }
            else
                labelsToCheck = labels;


            // The capacity is only an initial size. Every matching entry is collected in list
            // order, and an empty array is returned when none match.
            List<ModuleAsset> results = new List<ModuleAsset>(m_AssetsSettingsList.Count/2);

            foreach (var item in m_AssetsSettingsList)
            {    
                ModuleAsset asset = item.asset;
                if (asset && asset.gameObject && asset.gameObject.HasLabels(exclusive, labelsToCheck))
                {
                    results.Add(asset);
                }
            }

            return results.ToArray();
        }

        
        public bool AddAsset(ModuleAsset asset, bool addToInternalList = true)
        {
            if (asset == null)
                return false;

            bool canAddAsset = true;

            // Every database label must be found by name on the asset's GameObject. With an empty
            // labelList, any asset qualifies.
            foreach (Label label in labelList)
                canAddAsset = canAddAsset && asset.gameObject.HasLabel(label.Name);

            // An asset already held in an entry is rejected, so each asset appears at most once
            // when added through this method.
            if (!canAddAsset || m_AssetsSettingsList.FindIndex(entry => entry.asset == asset) >= 0)
                return false;

            // With addToInternalList false, the call only checks eligibility and returns true
            // without storing anything.
            if (addToInternalList)
                m_AssetsSettingsList.Add(new ModuleAssetDbEntry(asset));

            return true;
        }

        public bool RemoveAsset(ModuleAsset asset, bool removeFromInternalList = true)
        {
            if (asset == null)
                return false;

            // With removeFromInternalList false, any non-null asset returns true and the list is
            // left untouched. Otherwise only the first entry holding the asset is removed, and
            // false is returned if there is none.
            if (removeFromInternalList)
            {
                int index = m_AssetsSettingsList.FindIndex(entry => entry.asset == asset);

                if (index < 0)
                    return false;

                m_AssetsSettingsList.RemoveAt(index);
            }

            return true;
        }
    }
}
