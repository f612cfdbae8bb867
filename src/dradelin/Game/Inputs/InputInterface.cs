/*
 * Routes named input queries to Unity's legacy Input class, first asking the InputMap singleton,
 * when one exists, for a remapped name. Axis queries take the result of GetModifiedAxis as a
 * replacement axis name. Button queries that get a non-empty result from GetModifiedInput switch
 * from virtual-button lookup to reading a raw key name. Every query method is virtual, so a
 * subclass can answer from another device and fall back here.
 */
using UnityEngine;
using XInputDotNetPure;

namespace dradelin.Game.Inputs
{
    [AddComponentMenu("xlDev/Input/InputInterface")]
    public class InputInterface : dradelin.Core.Singleton<InputInterface> 
    {
        public Vector3 mousePosition
        {
            get
            {
                return Input.mousePosition;
            }
        }

        public bool mousePresent
        {
            get
            {
                return Input.mousePresent;
            }
        }

        /// <summary>
        /// The count equals the length of the array Unity returns from GetJoystickNames; the loop
        /// adds one per entry without looking at the names.
        /// </summary>
        public virtual int GetGamePadCount()
        {
            int nb = 0;
            string[] names = Input.GetJoystickNames();
            for(int ite = 0; ite < names.Length; ++ite)
            {
                ++nb;
            }
            return nb;
        }

        public virtual float GetAxis(string name)
        {
            // Null or empty names return 0 before Unity is asked. GetModifiedAxis returns a
            // rebuilt name, the name passed in, or an empty string, and only a non-empty result
            // replaces name.
            if (string.IsNullOrEmpty(name))
            {
                return 0.0f;
            }
            if (InputMap.instance)
            {
                string modName = InputMap.instance.GetModifiedAxis(name);
                if (!string.IsNullOrEmpty(modName))
                {
                    name = modName;
                }
            }
            return Input.GetAxis(name);
        }

        public virtual float GetAxisRaw(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return 0.0f;
            }
            if (InputMap.instance)
            {
                string modName = InputMap.instance.GetModifiedAxis(name);
                if (!string.IsNullOrEmpty(modName))
                {
                    name = modName;
                }
            }
            return Input.GetAxisRaw(name);
        }

        public virtual bool GetButton(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            if (InputMap.instance)
            {
                // A non-empty result here is a key name such as "joystick 1 button 3", so it is
                // read with GetKey, GetKeyDown or GetKeyUp; Input.GetButton only accepts button
                // names defined in the input settings.
                string modName = InputMap.instance.GetModifiedInput(name);
                if (!string.IsNullOrEmpty(modName))
                {
                    name = modName;
                    return Input.GetKey(name);
                }
            }
            return Input.GetButton(name);
        }

        public virtual bool GetButtonDown(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            if (InputMap.instance)
            {
                string modName = InputMap.instance.GetModifiedInput(name);
                if (!string.IsNullOrEmpty(modName))
                {
                    name = modName;
                    return Input.GetKeyDown(name);
                }
            }
            return Input.GetButtonDown(name);
        }

        public virtual bool GetButtonUp(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            if (InputMap.instance)
            {
                string modName = InputMap.instance.GetModifiedInput(name);
                if (!string.IsNullOrEmpty(modName))
                {
                    name = modName;
                    return Input.GetKeyUp(name);
                }
            }
            return Input.GetButtonUp(name);
        }

        public virtual bool AnyKey()
        {
            return Input.anyKey;
        }
    }
}
