using UnityEngine;

namespace dradelin.Engine.Urbanize
{
    /// <summary>
    /// Holds the lights of a room. RoomGenerator.Clear does not destroy them with the room's
    /// generated groups; it asks each RoomLightGenerator to clear them.
    /// </summary>
    [AddComponentMenu("evlaVex/Urbanize/RoomLightGenerator")]
    public class RoomLightGenerator : MonoBehaviour
    {
        /// <summary>
        /// Removes every light at or below this object.
        /// </summary>
        public void Clear()
        {
            foreach (Light light in GetComponentsInChildren<Light>())
                DestroyImmediate(light);
        }
    }
}
