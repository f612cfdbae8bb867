/*
 * Pairs a name with a UnityAction to run and a CanAction predicate; the parameterless constructor
 * leaves both delegates null.
 */
using UnityEngine.Events;

namespace dradelin.Engine.Objects
{
    public class TriggerAction
    {
        /// <summary>
        /// Returns whether the action may run.
        /// </summary>
        public delegate bool CanAction();

        public string name = string.Empty;
        public UnityAction action;
        public CanAction canAction;

        public TriggerAction()
        {
            name = string.Empty;
            action = null;
            canAction = null;
        }

        public TriggerAction(string _name, UnityAction _action, CanAction _canAction)
        {
            name = _name;
            action = _action;
            canAction = _canAction;
        }
    }
}
