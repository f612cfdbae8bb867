/*
 * Contract for PCController imprints, exposing the owner, the imprint's own transform and
 * GameObject, and the starting position and GameObject.
 */
using UnityEngine;
using dradelin.Engine.Actors.PC;

namespace dradelin.Game.Actors.PC
{
	/// <summary>
	/// Interface for PCController modifications - imprints.
	/// </summary>
	public interface IPCImprint
	{
        PCController Owner { get; }
        Transform transform { get; }
        GameObject gameObject { get; }

        Vector3 startPosition { get; }
        GameObject startGameObject { get; }

    }
}
