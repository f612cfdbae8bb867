/*
 * Inventory contract. It covers capacity through maximum, current and remaining counts, plus an
 * infinite flag. Items are added and removed with bool results and looked up by exact name or by
 * instance. It also exposes the owner and the concrete Inventory. The lowercase gameObject and
 * transform members match Unity Component properties, so a MonoBehaviour can satisfy them
 * directly.
 */
using System.Collections.Generic;
using UnityEngine;
using dradelin.Engine.Actors;
using GameTypes;

namespace dradelin.Engine.Objects
{
	public interface IInventory
	{
		GameSpaceEnum Dimension { get; }
		GameObject gameObject { get; }
		Transform transform { get; }
		Transform InvTransform { get; }
		Transform Widget { get; set; }
		int ItemsMaxCount { get; set; }
		int ItemsCount { get; }

		int ItemsRemainingCount { get; }
		bool IsInfinite { get; }
		Inventory ThisInventory { get; }
		ActorController Owner { get; }
		bool CanAddItem (Grabbable item);

		bool AddItem (Grabbable item);

		bool RemoveItem (Grabbable item);
		void RemoveAllItems ();

        Grabbable FindItem (string strictName);

		Grabbable GrabItem (string strictName);

		Grabbable FindItem (Grabbable target);

		LinkedList<Grabbable> GetItemList ();

		Grabbable GrabItem (Grabbable target);
	}
}
