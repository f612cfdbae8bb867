/*
 * Pin contract with a grid position, transform, name, settable visual, and a compatibility test
 * against a uint type mask.
 */
using UnityEngine;
using dradelin.Engine.Objects;

namespace dradelin.Engine.Objects
{
    public interface NetPin
    {
        Vector3 GetNetGridPosition();
		Transform transform { get; }
		string name { get; set; }

        Transform NetPinVisual { get; set; }

        bool IsCompatiblePin(uint typeMask);

	}
}
