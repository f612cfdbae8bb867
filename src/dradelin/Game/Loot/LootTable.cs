/*
 * Holds a per-object loot list that LootManager uses in place of its pools when a trigger carries
 * this component. Picking pops the last free item into the picked list and lets the player grab it
 * if the inventory dimension fits. Returning deactivates the item and appends it to the free list,
 * so it is the next one picked.
 */
using System.Collections.Generic;
using UnityEngine;
using dradelin.Engine.Objects;
using dradelin.Engine.Actors.PC;

namespace dradelin.Game.Loot
{
    [AddComponentMenu("xlDev/Loot/LootTable")]
    public class LootTable : MonoBehaviour
    {
        public List<Grabbable> freeLoots = new List<Grabbable>();
        List<Grabbable> pickedLoots = new List<Grabbable>();

        public void PickLoot(PCController to) 
        {
            // There is no server check here; the callers in LootManager supply it.
            if (freeLoots.Count == 0)
                return;

            Grabbable loot = freeLoots[freeLoots.Count - 1];
            freeLoots.RemoveAt(freeLoots.Count - 1);

            pickedLoots.Add(loot);

            // PC grab the loot
            dradelin.Engine.Objects.IInventory inv = to.inv;
            // check if target is class of <IInventory>
            // check if hittable is compatible with hit actor
            if ((inv != null) && ((inv.Dimension & loot.dimension) == inv.Dimension))
            {
                loot.Grab(to.gameObject);
            }
        }

        public void ReturnLoot(PCController from, Grabbable item) 
        {
            item.gameObject.SetActive(false);
            freeLoots.Add(item);
            pickedLoots.Remove(item);
        }
    }
}
