/*
 * A ScriptableObject asset that stores light settings: range, color and intensity (defaulting to
 * 1, white and 1), plus a separate solid color.
 */
using UnityEngine;

namespace dradelin.Engine.Urbanize
{
    [AddComponentMenu("xlDev/Urbanize/LightAssetConfig")]
    [CreateAssetMenu(fileName = "LightAssetConfig", menuName = "xlDev/Urbanize/LightAssetConfig", order = 10)]

    public class LightAssetConfig : ScriptableObject
    {
        public float range = 1;
        public Color color = Color.white;
        public float intensity = 1;

        public Color solidColor = Color.white;
    }
}
