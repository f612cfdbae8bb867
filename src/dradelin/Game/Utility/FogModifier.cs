/*
 * Turns global scene fog on with fogColor while enabled, and off with defaultColor when disabled.
 * All other fog settings are left unchanged.
 */
using UnityEngine;

namespace dradelin.Game.Utility
{
    public class FogModifier : MonoBehaviour
    {
        public Color defaultColor = Color.gray;
        public Color fogColor = Color.white;

        void OnEnable()
        {
            RenderSettings.fog = true;
            RenderSettings.fogColor = fogColor;
        }

        void OnDisable()
        {
            RenderSettings.fog = false;
            RenderSettings.fogColor = defaultColor;
        }
    }
}
