/*
 * Copies the asset name into a plain public string field on enable, and makes Equals, == and !=
 * compare by reference identity alone.
 */
using UnityEngine;

namespace dradelin.Core
{
    public class AsyncScriptableObject : ScriptableObject
    {
        [HideInInspector]
        public string name;

        void OnEnable()
        {
            name = base.name;
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static bool operator ==(AsyncScriptableObject a, AsyncScriptableObject b)
        {
            // Pure reference comparison, so a destroyed instance does not compare equal to null
            // here.
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(AsyncScriptableObject a, AsyncScriptableObject b)
        {
            return !ReferenceEquals(a, b);
        }
    }
}
