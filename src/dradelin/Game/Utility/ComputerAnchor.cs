/*
 * Marker component that reuses Anchor<T> with itself as the type argument.
 */
using UnityEngine;

namespace dradelin.Game.Utility
{
    [AddComponentMenu("evlaVex/Utility/ComputerAnchor")]
    public class ComputerAnchor : dradelin.Engine.Utility.Anchor<ComputerAnchor>
    {

    }
}
