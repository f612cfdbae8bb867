/*
 * Pools networked loot on the server and hands it to player characters. When the game starts, four
 * pools (physical, grid, cloud and special) are each filled with up to LootMaxPerType instances.
 * Each instance is created inactive under this object, tagged with a dimension and spawned through
 * NetworkServer. A pick pops the last free item into that pool's picked list and, if the player's
 * inventory dimension fits, moves the item to its source object and lets the player grab it;
 * ReturnLoot deactivates an item and puts it back. Trigger objects that carry a LootTable bypass
 * the pools. The first Awake sets the static instance, and game termination clears it.
 */
using UnityEngine;

using UnityEngine.Networking;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Objects;

using dradelin.Engine.Networking;
using System.Collections.Generic;
using dradelin.Game.Objects;
using GameTypes;

namespace dradelin.Game.Loot
{
    /// <summary>
    /// Game loot manager, manages the dispatching of loots to players and the lifetime of all the loot instantiated.
    /// </summary>
    [AddComponentMenu("xlDev/Managers/LootManager")]
    public class LootManager : NetBehaviour
    {
        // singleton reference
        protected static LootManager ms_instance = null;

        /// <summary>
        /// Tells if the loot manager singleton has being instantiated.
        /// </summary>
        public static bool HasInstance()
        {
            // False before the first Awake and after HandleGameTerm, which turns the static
            // Singleton helpers below into no-ops.
            return ms_instance != null;
        }

        /// <summary>
        /// Gets the LootManager singleton.
        /// </summary>
        public static LootManager instance { get { return ms_instance; } }

        // game configurations 

        public Grabbable grabKeyPrefab = null;

        /// <summary>
        /// Prefab sets for the pools. A null entry that gets drawn is skipped and still uses up one
        /// of the LootMaxPerType iterations.
        /// </summary>
        public Grabbable[] physicalLoots = null;
        public Grabbable[] netGridLoots = null;
        public Grabbable[] cloudLoots = null;
        /// <summary>
        /// specificLoots fills the special pool, which gets the same CYBERSPACE tag as the cloud
        /// pool.
        /// </summary>
        public Grabbable[] specificLoots = null;

        /// <summary>
        /// When set, grabAlarm replaces the drawn prefab whenever the roll exceeds lootChance.
        /// </summary>
        public Grabbable grabAlarm = null;

        [Range(0f, 1f)]
        public float lootChance = 1f;

        /// <summary>
        /// This is the number of creation attempts per pool, so each pool holds at most this many
        /// items.
        /// </summary>
        public int LootMaxPerType = 40;

        /// <summary>
        /// Each pool has a free list of inactive items ready to hand out and a picked list of items
        /// already handed out; picks and returns move items between the two.
        /// </summary>
        protected List<Grabbable> freePhysicalItems = new List<Grabbable>();
        protected List<Grabbable> pickedPhysicalItems = new List<Grabbable>();
        protected List<Grabbable> freeNetGridItems = new List<Grabbable>();
        protected List<Grabbable> pickedNetGridItems = new List<Grabbable>();
        protected List<Grabbable> freeCloudItems = new List<Grabbable>();
        protected List<Grabbable> pickedCloudItems = new List<Grabbable>();

        protected List<Grabbable> freeSpecialItems = new List<Grabbable>();
        protected List<Grabbable> pickedSpecialItems = new List<Grabbable>();

        #region Loot Manager: behaviour
        /// <summary>
        /// Framework initialization.
        /// </summary>
        protected void Awake()
        {
            // Only the first LootManager becomes the instance, yet every one subscribes to the
            // game events.
            if (!HasInstance())
                ms_instance = this;

            GameEvents.GameStarted += HandleGameInit;
            GameEvents.GameTerminating += HandleGameTerm;
        }

        /// <summary>
        /// Framework destruction.
        /// </summary>
        protected void OnDestroy()
        {
            GameEvents.GameTerminating -= HandleGameTerm;
            GameEvents.GameStarted -= HandleGameInit;

            //unload/release all loots here
            freePhysicalItems.Clear();
            pickedPhysicalItems.Clear();
        }

        private void HandleGameInit()
        {
            // All four pools are built on GameStarted, and each builder returns at once on
            // clients.
            CreatePhysicalItems();
            CreateNetGridItems();
            CreateCloudItems();
            CreateSpecialItems();
        }

        private void HandleGameTerm()
        {
            Debug.Log("Destroying " + transform.name);

            // KILL..
            Destroy(gameObject);

            // Destroy takes effect at the end of the frame, but the reference is cleared at once
            // so HasInstance already reports false.
            ms_instance = null;
        }
        #endregion

        #region Loot Manager: utilities
        private void CreatePhysicalItems()
        {
            // Only the server creates loot; clients get the instances through NetworkServer.Spawn.
            if (!isServer) { return; }

            if (physicalLoots.Length == 0)  { return; }

            for (int i = 0; i < LootMaxPerType; i++)
            {
                GameObject lootPrefab = null;

                // The float Random.Range can return 1, so with lootChance at 1 the alarm is never
                // chosen. At 0.8, a roll of 0.9 picks the alarm, giving about one alarm in five
                // items.
                if (grabAlarm != null && UnityEngine.Random.Range(0f, 1f) > lootChance)
                    lootPrefab = grabAlarm.gameObject;
                else
                {
                    int rndIndex = Random.Range(0, physicalLoots.Length);
                    if (physicalLoots[rndIndex])
                        lootPrefab = physicalLoots[rndIndex].gameObject;
                }

                // A null entry skips this iteration, so the pool can end with fewer than
                // LootMaxPerType items.
                if (lootPrefab == null) { continue; }

                // The copy is made without a parent and is moved under the manager below.
                GameObject newLootInstance = Instantiate(lootPrefab);

                if (newLootInstance == null)
                {
                    // A failed instantiation stops the build and keeps the items created so far.
                    return;
                }

                Grabbable grabItem = newLootInstance.GetComponent<Grabbable>();
                if (grabItem == null)
                {
                    // A prefab without a Grabbable is discarded, and this also ends the build.
                    Destroy(newLootInstance);
                    return;
                }

                // Force assume default level
                grabItem.dimension = GameSpaceEnum.PHYSICAL;

                // Free items stay inactive. The dimension tag set just above decides which pool
                // ReturnLoot sends the item back to.
                newLootInstance.SetActive(false);

                // Parenting under the manager at local zero keeps all free items gathered on this
                // object.
                newLootInstance.transform.parent = transform;
                newLootInstance.transform.localPosition = Vector3.zero;

                freePhysicalItems.Add(grabItem);

                // Spawned only after it is set up and listed in the free pool.
                NetworkServer.Spawn(newLootInstance);
            }
        }

        private void CreateNetGridItems()
        {
            if (!isServer) { return; }

            if (netGridLoots.Length == 0) { return; }

            for (int i = 0; i < LootMaxPerType; i++)
            {
                GameObject lootPrefab = null;

                // As in the physical pool, null prefab entries here are skipped.
                if (grabAlarm != null && UnityEngine.Random.Range(0f, 1f) > lootChance)
                    lootPrefab = grabAlarm.gameObject;
                else
                {
                    int rndIndex = Random.Range(0, netGridLoots.Length);
                    if (!netGridLoots[rndIndex]) { continue; }
                    lootPrefab = netGridLoots[rndIndex].gameObject;
                }

                GameObject newLootInstance = Instantiate(lootPrefab);

                if (newLootInstance == null)
                {
                    return;
                }

                Grabbable grabItem = newLootInstance.GetComponent<Grabbable>();
                if (grabItem == null)
                {
                    Destroy(newLootInstance);
                    return;
                }

                // Force assume default level
                grabItem.dimension = GameSpaceEnum.GRID;

                newLootInstance.SetActive(false);

                newLootInstance.transform.parent = transform;
                newLootInstance.transform.localPosition = Vector3.zero;

                freeNetGridItems.Add(grabItem);

                NetworkServer.Spawn(newLootInstance);
            }
        }

        private void CreateCloudItems()
        {
            if (!isServer) { return; }

            if (cloudLoots.Length == 0) { return; }

            for (int i = 0; i < LootMaxPerType; i++)
            {
                GameObject lootPrefab = null;

                if (grabAlarm != null && UnityEngine.Random.Range(0f, 1f) > lootChance)
                    lootPrefab = grabAlarm.gameObject;
                else
                {
                    int rndIndex = Random.Range(0, cloudLoots.Length);
                    if (!cloudLoots[rndIndex]) { continue; }
                    lootPrefab = cloudLoots[rndIndex].gameObject;
                }

                GameObject newLootInstance = Instantiate(lootPrefab);

                if (newLootInstance == null)
                {
                    return;
                }

                Grabbable grabItem = newLootInstance.GetComponent<Grabbable>();
                if (grabItem == null)
                {
                    Destroy(newLootInstance);
                    return;
                }

                // Force assume default level
                grabItem.dimension = GameSpaceEnum.CYBERSPACE;

                newLootInstance.SetActive(false);

                newLootInstance.transform.parent = transform;
                newLootInstance.transform.localPosition = Vector3.zero;

                freeCloudItems.Add(grabItem);

                NetworkServer.Spawn(newLootInstance);
            }
        }

        private void CreateSpecialItems()
        {
            if (!isServer) { return; }

            if (specificLoots.Length == 0) { return; }

            for (int i = 0; i < LootMaxPerType; i++)
            {
                GameObject lootPrefab = null;

                if (grabAlarm != null && UnityEngine.Random.Range(0f, 1f) > lootChance)
                    lootPrefab = grabAlarm.gameObject;
                else
                {
                    int rndIndex = Random.Range(0, specificLoots.Length);
                    if (!specificLoots[rndIndex]) { continue; }
                    lootPrefab = specificLoots[rndIndex].gameObject;
                }

                GameObject newLootInstance = Instantiate(lootPrefab);

                if (newLootInstance == null)
                {
                    return;
                }

                Grabbable grabItem = newLootInstance.GetComponent<Grabbable>();
                if (grabItem == null)
                {
                    Destroy(newLootInstance);
                    return;
                }

                // Force assume default level
                grabItem.dimension = GameSpaceEnum.CYBERSPACE;

                newLootInstance.SetActive(false);

                newLootInstance.transform.parent = transform;
                newLootInstance.transform.localPosition = Vector3.zero;

                // Special items carry the CYBERSPACE tag like cloud items, so ReturnLoot tells
                // them apart by their presence in pickedSpecialItems.
                freeSpecialItems.Add(grabItem);

                NetworkServer.Spawn(newLootInstance);
            }
        }

        public void PickPhysicalLoot(GameObject from, PCController to)
        {
            if (!isServer) { return; }

            // An empty free list means all physical loot has been handed out, so the call does
            // nothing.
            if (instance.freePhysicalItems.Count == 0)
                return;

            // Items are taken from the end of the free list, and ReturnLoot appends to that end,
            // so the last item returned is the next one handed out.
            Grabbable loot = instance.freePhysicalItems[freePhysicalItems.Count - 1];
            instance.freePhysicalItems.RemoveAt(freePhysicalItems.Count - 1);

            // The item is recorded as picked before the inventory check below.
            instance.pickedPhysicalItems.Add(loot);

            // PC grab the loot
            dradelin.Engine.Objects.IInventory inv = to.inv;
            // check if target is class of <IInventory>
            // check if hittable is compatible with hit actor
            if ((inv!= null) && ((inv.Dimension & loot.dimension) == inv.Dimension))
            {
                // Every bit set in the inventory's Dimension must also be set in the loot's tag;
                // loot that carries only some of those bits is not grabbed.
                GameObject lootGO = loot.gameObject;
                // SetLootPosition moves the item to the object it came from before the player
                // grabs it.
                SetLootPosition(lootGO, from);
                loot.Grab(to.gameObject);
            }
        }

        public void PickNetGridLoot(GameObject from, PCController to)
        {
            if (!isServer) { return; }

            if (instance.freeNetGridItems.Count == 0)
                return;

            Grabbable loot = instance.freeNetGridItems[freeNetGridItems.Count - 1];
            instance.freeNetGridItems.RemoveAt(freeNetGridItems.Count - 1);

            instance.pickedNetGridItems.Add(loot);

            // PC grab the loot
            dradelin.Engine.Objects.IInventory inv = to.inv;
            // check if target is class of <IInventory>
            // check if hittable is compatible with hit actor
            if ((inv != null) && ((inv.Dimension & loot.dimension) == inv.Dimension))
            {
                GameObject lootGO = loot.gameObject;
                SetLootPosition(lootGO, from);
                loot.Grab(to.gameObject);
            }
        }

        public void PickCloudLoot(GameObject from, PCController to)
        {
            if (!isServer) { return; }

            // This pool also returns early when its free list is null.
            if (instance.freeCloudItems == null || instance.freeCloudItems.Count == 0)
                return;

            Grabbable loot = instance.freeCloudItems[instance.freeCloudItems.Count - 1];
            instance.freeCloudItems.RemoveAt(instance.freeCloudItems.Count - 1);

            instance.pickedCloudItems.Add(loot);

            // PC grab the loot
            dradelin.Engine.Objects.IInventory inv = to.inv;
            // check if target is class of <IInventory>
            // check if hittable is compatible with hit actor
            if ((inv != null) && ((inv.Dimension & loot.dimension) == inv.Dimension))
            {
                GameObject lootGO = loot.gameObject;
                SetLootPosition(lootGO, from);
                loot.Grab(to.gameObject);
            }
        }

        /// <summary>
        /// PickLoot never selects the special pool; only a direct call or SingletonPickSpecificLoot
        /// reaches it.
        /// </summary>
        public void PickSpecificLoot(GameObject from, PCController to)
        {
            if (!isServer) { return; }

            if (instance.freeSpecialItems.Count == 0)
                return;

            Grabbable loot = instance.freeSpecialItems[freeSpecialItems.Count - 1];
            instance.freeSpecialItems.RemoveAt(freeSpecialItems.Count - 1);

            instance.pickedSpecialItems.Add(loot);

            // PC grab the loot
            dradelin.Engine.Objects.IInventory inv = to.inv;
            // check if target is class of <IInventory>
            // check if hittable is compatible with hit actor
            if ((inv != null) && ((inv.Dimension & loot.dimension) == inv.Dimension))
            {
                GameObject lootGO = loot.gameObject;
                SetLootPosition(lootGO, from);
                loot.Grab(to.gameObject);
            }
        }

        public static void SingletonPickSpecificLoot(GameObject from, PCController to)
        {
            // Static entry points forward only while an instance exists, so calls after
            // termination are ignored.
            if (HasInstance())
            {
                instance.PickSpecificLoot(from, to);
            }
        }

        // pickloot interfaces for protection
        public static void SingletonPickLootFromHackable(Hackable from, PCController to) {
            if (HasInstance()) {
                instance.PickLootFromHackable(from, to);
            }
        }

        public static void SingletonPickLootFromOpenable(Openable from, PCController to)
        {
            if (HasInstance()) {
                instance.PickLootFromOpenable(from, to);
            }
        }
        #endregion

        public void PickLootFromHackable(Hackable from, PCController to) {
            // PickLoot has no server check of its own, so these wrappers supply one before a
            // LootTable or a pool is used.
            if (!isServer) { return; }

            PickLoot(from, to);
        }
        public void PickLootFromOpenable(Openable from, PCController to)
        {
            if (!isServer) { return; }

            PickLoot(from, to);
        }

        public void PickLoot(Trigger from, PCController to)
        {
            // A LootTable on the trigger object takes precedence over the manager's pools and ends
            // the call.
            LootTable lootTable = from.GetComponent<LootTable>();
            if (lootTable != null)
            {
                lootTable.PickLoot(to);
                return;
            }

            // Any shared dimension bit counts as visible; with none, nothing is handed out.
            bool canSee = (from.dimension & to.inv.Dimension) != GameSpaceEnum.None;
            if (!canSee)
                return;

            // Only exact PHYSICAL or GRID values select those pools. Any other value, including a
            // combination of bits, falls to default and reaches the cloud pool only if its
            // CYBERSPACE bit is set.
            switch (from.dimension)
            {
                case GameSpaceEnum.PHYSICAL:
                    PickPhysicalLoot(from.gameObject, to);
                    break;
                case GameSpaceEnum.GRID:
                    PickNetGridLoot(from.gameObject, to);
                    break;

                default:
                    if ((from.dimension & GameSpaceEnum.CYBERSPACE) == GameSpaceEnum.CYBERSPACE)
                        PickCloudLoot(from.gameObject, to);
                    break;
            }
        }

        /// <summary>
        /// Items parented to a LootTable go back to that table; everything else goes back to a pool
        /// chosen by the dimension tag set at creation, or to the special pool if picked from it.
        /// </summary>
        public void ReturnLoot(PCController from, Grabbable item) 
        {
            if (!isServer) { return; }

            // A LootTable on the parent means the item came from that table, so it goes back there
            // instead of into a pool.
            if (item.transform.parent != null)
            {
                // Get the loot table with the loot
                LootTable lootTable = item.transform.parent.GetComponent<LootTable>();
                if (lootTable != null)
                {
                    lootTable.ReturnLoot(from, item);
                    return;
                }
            }

            // if it is not from a table, return to the manager
            if (item.dimension == GameSpaceEnum.PHYSICAL)
            {
                // Deactivated items join the end of the free list and are the next ones handed
                // out.
                item.gameObject.SetActive(false);

                instance.freePhysicalItems.Add(item);
                instance.pickedPhysicalItems.Remove(item);
            }
            else if (item.dimension == GameSpaceEnum.GRID)
            {
                item.gameObject.SetActive(false);

                instance.freeNetGridItems.Add(item);
                instance.pickedNetGridItems.Remove(item);
            }
            else if (instance.pickedSpecialItems.Remove(item))
            {
                // Reached only when Remove found the item among picked special items; special and
                // cloud items share a tag, so this list membership is what separates them.
                item.gameObject.SetActive(false);

                instance.freeSpecialItems.Add(item);
            }
            else // cloud loot
            {
                // Any item not caught above goes back to the cloud pool.
                item.gameObject.SetActive(false);

                instance.freeCloudItems.Add(item);
                instance.pickedCloudItems.Remove(item);
            }
        }

        /// <summary>
        /// setting parent gameobject and loot position
        /// </summary>
        /// <param name="loot">Loot.</param>
        /// <param name="TargetGO">Target GO.</param>
        private void SetLootPosition(GameObject loot, GameObject TargetGO)
        {
            if (!loot || !TargetGO) { return; }

            // Only items with a DataItem component are moved; the source position is stored in
            // lootPosition as well as applied to the transform.
            if (loot.GetComponent<DataItem>())
            {
                loot.GetComponent<DataItem>().lootPosition = TargetGO.transform.position;
                loot.transform.position = TargetGO.transform.position;
            }
        }
    }
}
