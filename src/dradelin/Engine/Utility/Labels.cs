/*
 * Marks GameObjects with any number of case-insensitive string labels, stored as name and hash
 * pairs on a Labels component. Lookups lowercase the query with the current culture, hash it
 * through Label.GetHashValue, and compare only hash IDs, never names. The exclude or exclusive
 * flag turns a membership test into an exact one by also requiring the label count to match. The
 * GameObject extensions create the component when adding and return false or do nothing when it is
 * absent, while the static finders scan every active Labels component.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

using UnityEngine;
using dradelin.Core;

namespace dradelin.Engine.Utility
{
    [AddComponentMenu("evlaVex/Utility/Labels")]
    [DisallowMultipleComponent]
    public class Labels : MonoBehaviour, ILabels
    {
        [Tooltip("This is the list of current Labels on this GameObject")]
        [SerializeField]
        public List<Label> labelList = new List<Label>();

        /// <summary>
        /// Seeds the list with the object's Unity tag through the extension method, which finds and
        /// reuses this component.
        /// </summary>
        public void Awake()
        {
            LabelsHelperMethods.AddLabel(gameObject, gameObject.tag);
        }

        public bool HasLabel(string labelToCheck)
        {
            return HasLabel(false, labelToCheck);
        }

        /// <summary>
        /// Null or empty names return false. With exclude set, the list must hold exactly one
        /// label, so the test asks whether this is the only label.
        /// </summary>
        public bool HasLabel(bool exclude, string labelToCheck)
        {
            if(string.IsNullOrEmpty(labelToCheck))
                return false;

            if(exclude && this.labelList.Count != 1)
                return false;

            int hash = Label.GetHashValue(labelToCheck);

            return HasLabelID(exclude, hash);
        }

        public bool HasLabelID(int hashToCheck)
        {
            return HasLabelID(false, hashToCheck);
        }

        public bool HasLabelID(bool exclude, int hashToCheck)
        {
             // Same exclude rule as HasLabel, applied to a precomputed hash.
             if(exclude && this.labelList.Count != 1)
                    return false;
              
              foreach(var lab in this.labelList)
              {
                  if(lab.ID == hashToCheck)
                  {
                      return true;
                  }
              }

              return false;
        }

        public bool HasLabelIDs(params int[] hashesToCheck)
        {
            return HasLabelIDs(false, hashesToCheck);
        }

        /// <summary>
        /// Each requested hash counts once if any entry matches it, and the result is true only
        /// when all are found. Duplicate requests count separately: an exclusive check of [a, a]
        /// against a list [a, b] passes, since both counts are 2 and both a's match.
        /// </summary>
        public bool HasLabelIDs(bool exclude, params int[] hashesToCheck)
        {
            if(hashesToCheck.Length == 0)
                return false;
            
            if(exclude && this.labelList.Count != hashesToCheck.Length)
                return false;

            int matched = 0;
            for(int i = 0; i < hashesToCheck.Length; ++i)
            {
                int hash = hashesToCheck[i];
                foreach(var lab in this.labelList)
                {
                    if(lab.ID == hash)
                    {
                        matched++;
                        break;
                    }
                }
            }

            return matched == hashesToCheck.Length;
        }

        public bool HasLabels(string[] labelsToCheck)
        {
            return HasLabels(false, labelsToCheck);
        }

        /// <summary>
        /// Exclusive mode compares counts first, then checks each name by plain membership.
        /// </summary>
        public bool HasLabels(bool exclude, string [] labelsToCheck)
        {
            if(labelsToCheck.Length == 0)
                return false;

            if(exclude && this.labelList.Count != labelsToCheck.Length)
                return false;
            
            foreach(var label in labelsToCheck)
            {
                if(!HasLabel(false, label))
                    return false;
            }

            return true;
        }

        public bool HasLabels(params Label[] labelsToCheck)
        {
            return HasLabels(false, labelsToCheck);
        }

        /// <summary>
        /// Converts the labels to their IDs and reuses HasLabelIDs, so only ID is compared and Name
        /// is ignored.
        /// </summary>
        public bool HasLabels(bool exclude, params Label[] labelsToCheck)
        {
            if(labelsToCheck.Length == 0)
                return false;

            if(exclude && this.labelList.Count != labelsToCheck.Length)
                return false;
            
            int [] hashes = new int[labelsToCheck.Length];
            for(int i = 0; i < labelsToCheck.Length; ++i)
            {
                hashes[i] = labelsToCheck[i].ID;
            }

            return HasLabelIDs(exclude, hashes);
        }

        /// <summary>
        /// Skips names whose hash is already present, keeping one entry per label; a null or empty
        /// name passes this check and reaches the Label constructor, which throws
        /// ArgumentException.
        /// </summary>
        public void AddLabel(string newLabel)
        {
            if(!HasLabel(newLabel))
            {
                this.labelList.Add(new Label(newLabel));
            }
        }

        public void RemoveLabel(string labelToCheck)
        {
            if(string.IsNullOrEmpty(labelToCheck))
                return;

            int hash = Label.GetHashValue(labelToCheck);
            
            foreach(var lab in this.labelList)
            {
                if(lab.ID == hash)
                {
                    this.labelList.Remove(lab);
                    // The break is required: continuing the foreach after removing from labelList
                    // would throw on the next step.
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the stored entry, whose Name is lowercase, or null when absent or when the query
        /// is empty.
        /// </summary>
        public Label GetLabel(string labelToCheck)
        {
            if(string.IsNullOrEmpty(labelToCheck))
                return null;

            int hash = Label.GetHashValue(labelToCheck);

            foreach(var lab in this.labelList)
            {
                if(lab.ID == hash)
                    return lab;
            }

            return null;
        }

        /// <summary>
        /// Returns the first active object whose list holds the label, in FindObjectsOfType order;
        /// a null label throws when lowercased.
        /// </summary>
        public static GameObject FindWithLabel(string label)
        {
            Labels [] gameObjects = FindObjectsOfType(typeof(Labels)) as Labels[];
            int hashValue = Label.GetHashValue(label);

            foreach(var labels in gameObjects)
            {
                foreach(var lab in labels.labelList)
                {
                    if(lab.ID == hashValue)
                        return labels.gameObject;
                }
            }

            return null;
        }

        /// <summary>
        /// An object is added once per matching entry in its list; returns null, not an empty
        /// array, when nothing matches.
        /// </summary>
        public static GameObject[] FindGameObjectsWithLabel(string label)
        {
            Labels [] gameObjects = FindObjectsOfType(typeof(Labels)) as Labels[];
            List<GameObject> resultsList = new List<GameObject>();
            int hashValue = Label.GetHashValue(label);

            foreach(var labels in gameObjects)
            {
                foreach(var lab in labels.labelList)
                {
                    if(lab.ID == hashValue)
                        resultsList.Add(labels.gameObject);
                }
            }

            if(resultsList.Count > 0)
                return resultsList.ToArray();

            return null;
        }

        /// <summary>
        /// Counts matching entries, not distinct objects, across all active Labels components.
        /// </summary>
        public static int FindGameObjectsWithLabelCount(string label)
        {
            Labels [] gameObjects = FindObjectsOfType(typeof(Labels)) as Labels[];
            int resultsCount = 0;
            int hashValue = Label.GetHashValue(label);

            foreach(var labels in gameObjects)
            {
                foreach(var lab in labels.labelList)
                {
                    if(lab.ID == hashValue)
                        resultsCount++;
                }
            }
            
            return resultsCount;
        }
    }

    public static class LabelsHelperMethods
    {
        public static bool HasLabels(this GameObject go, params Label [] labelsToCheck)
        {
            return HasLabels(go, false, labelsToCheck);
        }

        public static bool HasLabels(this GameObject go, bool exclusive, params Label [] labelsToCheck)
        {
            Labels labels = go.GetComponent<Labels>();

            if(labels == null)
                return false;

            return labels.HasLabels(exclusive, labelsToCheck);
        }

        public static bool HasLabel(this GameObject go, string labelToCheck)
        {
            return HasLabel(go, false, labelToCheck);
        }

        public static bool HasLabel(this GameObject go, bool exclusive, string labelToCheck)
        {
            Labels labels = go.GetComponent<Labels>();

            if(labels == null)
                return false;

            return labels.HasLabel(exclusive, labelToCheck);
        }

        public static bool HasLabelID(this GameObject go, int idToCheck)
        {
            return HasLabelID(go, false, idToCheck);
        }

        public static bool HasLabelID(this GameObject go, bool exclusive, int idToCheck)
        {
            Labels labels = go.GetComponent<Labels>();

            if(labels == null)
                return false;

            return labels.HasLabelID(exclusive, idToCheck);
        }

        public static bool HasLabels(this GameObject go, string [] labelsToCheck)
        {
            return HasLabels(go, false, labelsToCheck);
        }

        public static bool HasLabels(this GameObject go, bool exclusive, string [] labelsToCheck)
        {
            Labels labels = go.GetComponent<Labels>();

            if(labels == null)
                return false;

            // An empty array returns false here before the component is asked.
            if(labelsToCheck.Length == 0)
                return false;

            return labels.HasLabels(exclusive, labelsToCheck);
        }

        /// <summary>
        /// Creates the component on demand; on an active object its Awake runs during AddComponent
        /// and adds the tag before newLabel.
        /// </summary>
        public static void AddLabel(this GameObject go, string newLabel)
        {
            Labels labels = go.GetComponent<Labels>();

            if(labels == null)
            {
                labels = go.AddComponent<Labels>();
            }

            labels.AddLabel(newLabel);
        }

        public static void RemoveLabel(this GameObject go, string label)
        {
            Labels labels = go.GetComponent<Labels>();

            if(labels == null)
                return;

            labels.RemoveLabel(label);
        }
    }

    [System.Serializable]
    public class Label
    {
        [SerializeField]
        public string Name;

        [SerializeField]
        public int ID;

        /// <summary>
        /// Rejects null or empty names. Name is stored lowercased and ID is hashed from it, the
        /// same steps GetHashValue applies, so stored IDs match lookups.
        /// </summary>
        public Label(string _name)
        {
            if (String.IsNullOrEmpty(_name))
            {
                throw new ArgumentException("Null or empty string.");
            }

            Name = _name.ToLower(CultureInfo.CurrentCulture);
            ID = Name.GetStableHashCode();
        }

        /// <summary>
        /// Used by every lookup; a null name throws from ToLower.
        /// </summary>
        public static int GetHashValue(string name)
        {
            return name.ToLower(CultureInfo.CurrentCulture).GetStableHashCode();
        }
    }
}
