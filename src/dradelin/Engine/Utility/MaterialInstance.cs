/*
 * On Awake, gives the Renderer's material to the UI Image on the same object, doing nothing unless
 * both components and that material exist.
 */
using UnityEngine;
using UnityEngine.UI;

using dradelin.Game;

namespace dradelin.Engine.Utility
{
	[AddComponentMenu("evlaVex/Utility/MaterialInstance")]
    public class MaterialInstance : MonoBehaviour
    {
        void Awake()
        {
            if(!GetComponent<Image>() || !GetComponent<Renderer>() || GetComponent<Renderer>().material == null)
                return;

            GetComponent<Image>().material = GetComponent<Renderer>().material;
        }
    }
}
