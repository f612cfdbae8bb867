/*
 * Holds the split-screen orientation, vertical or horizontal, as a serialized inspector field;
 * Awake is empty.
 */
using System;

namespace dradelin.Engine.Cameras
{
    using UnityEngine;

    public class SplitScreen : MonoBehaviour
    {
        [Serializable]
        public enum SplitScreenType
        {
            Vertical,
            Horizontal
        };

        public SplitScreenType splitScreenType;

        void Awake()
        {

        }
    }
}
