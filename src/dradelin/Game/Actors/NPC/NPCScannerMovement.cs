/*
 * Exposes ActorNetMovement in the component menu as a separate scanner type, adding no members of
 * its own.
 */
using UnityEngine;
using UnityEngine.UI;
using dradelin.Core.Curves;
using dradelin.Engine.Actors;
using dradelin.Engine.Networking;
using Pathfinding;
using UnityEngine.Networking;

namespace dradelin.Game.Actors.NPC
{
	[AddComponentMenu("evlaVex/Actors/NPC/Scanner Movement")]
	public class NPCScannerMovement : ActorNetMovement
	{
	}
}
