/*
 * Holds one GameObject reference, named culler, as plain data.
 */
using dradelin.Engine.PCG;
using dradelin.Core;
using dradelin.Core.Geometry;
using UnityEngine;

namespace dradelin.Engine.Scene
{
    public class CullingEventData
    {
        public GameObject culler;
    }
}
