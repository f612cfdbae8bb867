/*
 * Records a module's overall bounds. GuessBounds, which can also be run from the component's
 * context menu, rebuilds them from the solid colliders in the module's hierarchy or, if there are
 * none, from its renderers.
 */
using UnityEngine;

namespace dradelin.Engine.Urbanize
{
    public static class ModuleAssetExtensions
    {
        public static float ProbabilityTotal(this ModuleAsset[] assets)
        {
            return 1;
        }
    }

    [AddComponentMenu("xlDev/Urbanize/ModuleAsset")]
    public class ModuleAsset : MonoBehaviour
    {
        // Complete bounds of the module, manually or automatically set to mesh/collision bounds
        public Bounds bounds = new Bounds(Vector3.one * 0.5f, Vector3.one);

        [ContextMenu("GuessBounds")]
        public void GuessBounds()
        {
            // Starting from inverted extremes lets the first Encapsulate take its bounds outright
            // instead of growing the default unit box. Collider and renderer bounds are in world
            // space, so the result is in world space too.
            bounds.SetMinMax(new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), new Vector3(float.MinValue, float.MinValue, float.MinValue));
            bool bFirst = false;

            Collider[] allColliders = GetComponentsInChildren<Collider>();
            foreach (Collider col in allColliders)
            {
                if (!col.isTrigger)
                {
                    bounds.Encapsulate(col.bounds);
                    bFirst = true;
                }
            }

            // Renderers are used only when no non-trigger collider was found. If neither exists,
            // bounds keeps the inverted extremes.
            if (!bFirst)
            {
                Renderer[] allRenderers = GetComponentsInChildren<Renderer>();
                for (var i = 0; i < allRenderers.Length; i++)
                {
                    bounds.Encapsulate(allRenderers[i].bounds);
                }
            }
        }
    }
}
