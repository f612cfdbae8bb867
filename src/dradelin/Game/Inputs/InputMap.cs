/*
 * Loads a default axis table from a JSON text resource and rewrites input names using two
 * inspector lists of overrides. InputInterface calls GetModifiedInput and GetModifiedAxis on each
 * query. Both read through the singleton instance and return an empty string while the table is
 * missing or their override list is empty, which tells the caller to keep its own name. OnEnable
 * must have run LoadDefaultInputs, and found the resource, before any override applies.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;//Needed for Regex
using dradelin.Core;

namespace dradelin.Game.Inputs
{
    [AddComponentMenu("xlDev/Input/InputMap")]
    public class InputMap : Singleton<InputMap>
    {
        /// <summary>
        /// One entry of the JSON table; InputMap reads only name, positiveButton, axis and joyNum.
        /// </summary>
        [Serializable]
        public class InputAxis
        {
            public enum AxisType
            {
                KeyOrMouseButton,
                MouseMovement,
                JoystickAxis
            }
            public string name;
            public string descriptiveName;
            public string descriptiveNegativeName;
            public string negativeButton;
            public string positiveButton;
            public string altNegativeButton;
            public string altPositiveButton;
            public float gravity;
            public float dead;
            public float sensitivity;
            public bool snap = false;
            public bool invert = false;
            public AxisType type;

            public int axis;
            public int joyNum;
        }

        [Serializable]
        public class MappedInput
        {
            public string defaultName;
            public string modifiedName;
        }

        [Serializable]
        public class MappedAxis
        {
            public int AxisNumber;
            public string modifiedAxisName;
        }

        /// <summary>
        /// Lookups scan m_Axes in order, skip null entries and return the first entry whose name
        /// matches exactly; a missing name gives string.Empty or -1.
        /// </summary>
        [Serializable]
        public class Inputs
        {
            public List<InputAxis> m_Axes = new List<InputAxis>();

            public string GetPosButtonFromName(string _name)
            {
                foreach (InputAxis elem in m_Axes)
                {
                    if (elem == null)
                        continue;

                    if (elem.name == _name)
                        return elem.positiveButton;
                }
                return string.Empty;
            }

            public int GetAxisNumberFromName(string _name)
            {
                foreach (InputAxis elem in m_Axes)
                {
                    if (elem == null)
                        continue;

                    if (elem.name == _name)
                        return elem.axis;
                }
                return -1;
            }

            public int GetJoystickNumberFromName(string _name)
            {
                foreach (InputAxis elem in m_Axes)
                {
                    if (elem == null)
                        continue;
                    if (elem.name == _name)
                        return elem.joyNum;
                }
                return -1;
            }
        }

        public string fileName;

        public List<MappedInput> mappedInputs;
        public List<MappedAxis> mappedAxises;

        public Inputs defaultInputs
        {
            get;
            set;
        }

        public void OnEnable()
        {
            LoadDefaultInputs();
        }

        public void LoadDefaultInputs()
        {
            // Loading happens only while defaultInputs is null, so a table already set is kept.
            // fileName is a Resources path without extension, and JsonUtility fills m_Axes from
            // the JSON field of that name.
            if (defaultInputs == null)
            {
                TextAsset asset = Resources.Load<TextAsset>(fileName);
                if (asset != null)
                {
                    defaultInputs = JsonUtility.FromJson<Inputs>(asset.text);
                }
            }
            if (defaultInputs == null)
            {
                Debug.LogError("NO INPUT FILE FOUND");
            }
        }

        public string GetModifiedInput(string _inputName)
        {
            if (InputMap.instance.defaultInputs == null)
                return string.Empty;

            if (InputMap.instance.mappedInputs == null || InputMap.instance.mappedInputs.Count < 1)
                return string.Empty;

            // Empty when no axis has this name; the empty string is then returned unchanged at the
            // end.
            string axisInput = InputMap.instance.defaultInputs.GetPosButtonFromName(_inputName);

            foreach (MappedInput elem in InputMap.instance.mappedInputs)
            {
                // Example: a positive button "joystick 1 button 0" gives index 11, so its tail
                // "button 0" is compared with defaultName. A mapping from "button 0" to "button 3"
                // yields "joystick 1 button 3". An index of 0 or -1 skips every entry, so such a
                // name is returned as it is.
                int indexInputName = axisInput.IndexOf("button");
                if (indexInputName <= 0)
                    continue;
                if (axisInput.Substring(indexInputName, axisInput.Length - indexInputName) == elem.defaultName)
                {
                    // The \b anchors limit the replacement to whole-word matches of defaultName.
                    string pattern = string.Format(@"\b{0}\b", elem.defaultName);
                    axisInput = Regex.Replace(axisInput, pattern, elem.modifiedName);
                    return axisInput;
                }
            }
            return axisInput;
        }

        public string GetModifiedAxis(string _inputName)
        {
            if (InputMap.instance.defaultInputs == null)
                return string.Empty;

            if (InputMap.instance.mappedAxises == null || InputMap.instance.mappedAxises.Count < 1)
                return string.Empty;

            // JSON axis numbers are shifted by one before comparing with AxisNumber, so axis 2
            // matches AxisNumber 3; an unknown name gives -1 + 1 = 0.
            int axisToMap = InputMap.instance.defaultInputs.GetAxisNumberFromName(_inputName) + 1;
            foreach (MappedAxis elem in InputMap.instance.mappedAxises)
            {
                if (axisToMap == elem.AxisNumber)
                {
                    // With joyNum 1 and modifiedAxisName "X" the result is "joystick 1 X"; the
                    // first matching entry wins, and no match returns the name unchanged.
                    string newInputName = "joystick " + InputMap.instance.defaultInputs.GetJoystickNumberFromName(_inputName) + " ";
                    newInputName += elem.modifiedAxisName;

                    return newInputName;
                }
            }
            return _inputName;
        }

    }
}
