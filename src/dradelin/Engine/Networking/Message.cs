/*
 * Defines short message ids SetNullParent = 48 and SetParent = 49, with Highest equal to the last,
 * and repeats the same values in a private enum.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using dradelin.Core;

namespace dradelin.Engine.Networking
{
    public class Message
    {
        public const short SetNullParent = 48;
        public const short SetParent = 49;
        public const short Highest = SetParent;

        // Enum
        private enum Type
        {
            SetNullParent = 48,
            SetParent,                           // 49

            Highest = SetParent
        };
    }
}
