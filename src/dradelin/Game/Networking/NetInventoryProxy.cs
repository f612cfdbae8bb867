using UnityEngine;
using UnityEngine.Networking;
using dradelin.Engine.Actors;
using System.Collections.Generic;
using dradelin.Engine.Objects;
using GameTypes;
using dradelin.Engine.Networking;
 
namespace dradelin.Game.Networking {
    [AddComponentMenu("xlDev/Networking/NetInventoryProxy")]
    [RequireComponent(typeof(NetworkIdentity))]
    public class NetInventoryProxy : NetBehaviour, IInventory, IInventoryHandler {
        
        /// <summary>
        /// Wrapped inventory; starts null and is replaced through Inv.
        /// </summary>
        IInventory inv;

        #region IInventory

        public IInventory Inv {
            get {
                return this.inv;
            }
            set {
                this.inv = value;
            }
        }

        public GameSpaceEnum Dimension {
           	get {
                return this.inv.Dimension;
            }
        }
        
        public Transform InvTransform {
           	get {
                return this.inv.InvTransform;
            }
        }

        public Transform Widget {
           	get {
                return this.inv.Widget;
            }
            set {
                this.inv.Widget = value;
            }
        }
        public int ItemsMaxCount {
           	get {
                return this.inv.ItemsMaxCount;
            }
            set {
                this.inv.ItemsMaxCount = value;
            }
        }

        public int ItemsCount {
           	get {
                return this.inv.ItemsCount;
            }
        }
        
        public int ItemsRemainingCount {
           	get {
                return this.inv.ItemsRemainingCount;
            }
        }

        public bool IsInfinite {
            get {
                return this.inv.IsInfinite;
            }
        }

        /// <summary>
        /// Unlike the members above, these two check for a missing inventory and return null
        /// instead of throwing.
        /// </summary>
        public Inventory ThisInventory {
            get{
                return inv == null ? null : inv.ThisInventory;
            }
        }

        public ActorController Owner {
            get{
                return inv == null ? null : inv.Owner;
            }
        }
        
        /// <summary>
        /// Item operations pass straight through, so capacity rules and return values come entirely
        /// from the wrapped inventory.
        /// </summary>
        public bool CanAddItem(Grabbable item) {
            return this.inv.CanAddItem(item);
        }

        public bool AddItem(Grabbable item) {
            return this.inv.AddItem(item);
        }

        public bool RemoveItem(Grabbable item) {
            return this.inv.RemoveItem(item);
        }

        public void RemoveAllItems () {
            this.inv.RemoveAllItems();           
        }

        public Grabbable FindItem(string strictName) { 
            return this.inv.FindItem(strictName);
        }

        public Grabbable GrabItem(string strictName) {
            return this.inv.GrabItem(strictName);
        }

        public Grabbable FindItem(Grabbable target) {
           return this.inv.FindItem(target);
        }

        public Grabbable GrabItem(Grabbable target) {
            return this.inv.GrabItem(target);
        }

        public LinkedList<Grabbable> GetItemList() {
            return this.inv.GetItemList();
        }

        /// <summary>
        /// Explicit implementations return the proxy's own GameObject and Transform, not those of
        /// the wrapped inventory.
        /// </summary>
        GameObject IInventory.gameObject {
            get {
                return this.gameObject;
            }
        }

        Transform IInventory.transform {
            get {
                return this.transform;
            }
        }
        #endregion

        /// <summary>
        /// The returned dirty flag is the base class's result alone; nothing about the wrapped
        /// inventory is written here.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
            
            bool _dirty = false;
            
            _dirty |= base.OnSerialize(writer, forceAll);
            
            return _dirty;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState) {
            base.OnDeserialize(reader, initialState);
        }

    }
}
