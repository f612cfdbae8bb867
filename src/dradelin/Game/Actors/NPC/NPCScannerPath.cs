/*
 * Gives ActorNetPath a separate scanner component type and menu entry, with no added members.
 */
using UnityEngine;
using UnityEngine.UI;
using dradelin.Core.Curves;
using dradelin.Engine.Actors;
using dradelin.Engine.Networking;
using Pathfinding;

namespace dradelin.Game.Actors.NPC
{
	[AddComponentMenu("evlaVex/NPC/NPC Scanner Path")]
	public class NPCScannerPath : ActorNetPath
	{

	}
}
