/*
 * Holds an ordered collection of Grabbable items for an actor, enforces an optional capacity and
 * reports changes through OnChangeItemCount. Items join at the tail. Whenever the count goes over
 * the capacity, ReleaseExcessItems drops items from the head or the tail, as dropFirstInOnExcess
 * selects, and passes the owner's GameObject to each Drop call. A negative capacity means no
 * limit, and listeners then receive 999 for both remaining and max. Awake must run before use,
 * because it prepares the child transform and finds the owner.
 */
using UnityEngine;
using System.Collections.Generic;
using dradelin.Game;
using dradelin.Game.Actors.PC;
using dradelin.Engine;
using dradelin.Engine.Actors;

namespace dradelin.Engine.Objects
{
    [AddComponentMenu("xlDev/Objects/Inventory")]
	public class Inventory : MonoBehaviour, IInventory
	{
        /// <summary>
        /// Flag set of game spaces. Lockable ANDs it with its own dimension, so sharing any single
        /// bit counts as a match.
        /// </summary>
        [BitMask(typeof(GameTypes.GameSpaceEnum))]
		public GameTypes.GameSpaceEnum dimension;
		public Transform widget;
		public Transform invTransform;

        /// <summary>
        /// Raised after a capacity change and after each successful add, with the current count,
        /// the remaining slots and the capacity.
        /// </summary>
        public delegate void OnChangeItemCountEvent(int itemCount, int capacityLeft, int itemMax);
        public event OnChangeItemCountEvent OnChangeItemCount;

		public GameTypes.GameSpaceEnum Dimension
        {
            get { return dimension; }
        }

		public Transform InvTransform
        {
            get { return invTransform; }
        }

		public Transform Widget
		{
            get { return widget; }
            set { widget = value; }
		}
        
        /// <summary>
        /// Sent as both remaining and max while the capacity is unlimited.
        /// </summary>
        private const int ITEM_MAX_COUNT_INFINITY = 999;
        /// <summary>
        /// Capacity, where -1 means unlimited. Unity serializes this public field, so a value set
        /// in the inspector bypasses the setter's normalizing and its release of surplus items.
        /// </summary>
        public int m_itemsMaxCount = -1;
        [ToolTip("Allow items grab exceeding capacity.")]
        public bool allowExceedance = false;


        [ToolTip("Drop the first element in on max capacity reached, else drop last.")]
        public bool dropFirstInOnExcess = true;

        public int ItemsMaxCount
        {
            get { return m_itemsMaxCount; }
            set
            {
                // Any negative value is stored as -1, so the second comparison catches values that
                // normalize back to the old one. With -1 stored, setting -5 passes this check but
                // still stores -1 and releases nothing, though the event below still fires.
                if (m_itemsMaxCount == value)
                    return;

                int oldValue = m_itemsMaxCount;
                m_itemsMaxCount = value;
                if (m_itemsMaxCount < 0)
                    m_itemsMaxCount = -1;

                if (m_itemsMaxCount != oldValue)
                {
                    // Lowering the capacity below the count drops the surplus at once. Capacity 2
                    // with 4 items gives remaining -2, so two items are dropped.
                    ReleaseExcessItems();
                }

                if (OnChangeItemCount != null)
                    OnChangeItemCount(ItemsCount, (IsInfinite ? ITEM_MAX_COUNT_INFINITY : ItemsRemainingCount), (IsInfinite ? ITEM_MAX_COUNT_INFINITY : ItemsMaxCount));
            }
        }

        public int ItemsCount
        {
            get { return items.Count; }
        }

		public int ItemsRemainingCount
		{
			// Has no meaning while unlimited: capacity -1 with 3 items gives -4.
			get { return m_itemsMaxCount - items.Count; }
		}

        public bool IsInfinite
        {
            get { return m_itemsMaxCount < 0; }
        }

        public Inventory ThisInventory
        {
            get { return this; }
        }

        protected ActorController owner = null;
        public ActorController Owner
        {
            get { return owner; }
        }

        protected virtual void Awake()
        {
            // An unassigned invTransform gets a new "inventory" GameObject. In either case it is
            // reparented under this object and given identity local position, rotation and scale.
            if (invTransform == null)
            {
                invTransform = new GameObject("inventory").transform;
            }
            invTransform.parent = transform;
            invTransform.localPosition = Vector3.zero;
            invTransform.localRotation = Quaternion.identity;
            invTransform.localScale = Vector3.one;

            // Searches this object and its ancestors. If none is found, owner stays null and Drop
            // receives a null GameObject.
            owner = GetComponentInParent<ActorController>();
        }

        protected virtual void OnDestroy()
        {
            Destroy(invTransform);
        }

        /// <summary>
        /// Refuses only when remaining is exactly 0. Unlimited capacity makes remaining negative,
        /// so the add is always accepted. With allowExceedance the item is accepted even when full,
        /// and AddItem then drops the surplus.
        /// </summary>
        public bool CanAddItem(Grabbable item)
        {
            if (allowExceedance)
                return true;

            //below negative means exceeded and to exceed
            return !(ItemsRemainingCount == 0);
        }

        public bool AddItem(Grabbable item)
        {
            bool canAdd = CanAddItem(item);
            if (canAdd)
            {
                // Appended at the tail, so the head holds the oldest item. Example: capacity 3, 3
                // items, allowExceedance on. The 4th item is added, remaining becomes -1 and one
                // item is dropped. That is the oldest one, or the new one itself when
                // dropFirstInOnExcess is false.
                items.AddLast(item);
                ReleaseExcessItems();

                if (OnChangeItemCount != null)
                    OnChangeItemCount(ItemsCount, (IsInfinite ? ITEM_MAX_COUNT_INFINITY : ItemsRemainingCount), (IsInfinite ? ITEM_MAX_COUNT_INFINITY : ItemsMaxCount));
            }

            return canAdd;
        }

        public void RemoveAllItems()
        {
            // Empties the list and drops each item, taking from the head or the tail per
            // dropFirstInOnExcess. Raises no count event.
            while (ItemsCount > 0)
            {
                if (dropFirstInOnExcess)
                {
                    var g = items.First.Value;
                    items.RemoveFirst();
                    g.Drop(owner ? owner.gameObject : null);
                }
                else
                {
                    var g = items.Last.Value;
                    items.RemoveLast();
                    g.Drop(owner ? owner.gameObject : null);
                }
            }
        }

        private void ReleaseExcessItems()
        {
            if (IsInfinite)
                return;

            // Each removal raises remaining by one, so the loop stops at exactly 0.
            while (ItemsRemainingCount < 0)
            {
                if (dropFirstInOnExcess)
                {
                    var g = items.First.Value;
                    items.RemoveFirst();
                    g.Drop(owner ? owner.gameObject : null);
                }
                else
                {
                    var g = items.Last.Value;
                    items.RemoveLast();
                    g.Drop(owner ? owner.gameObject : null);
                }
            }
        }

        public bool RemoveItem(Grabbable item)
        {
			// Unlinks the first node equal to item. Does not call Drop and raises no count event.
			return items.Remove(item);
        }

		public Grabbable FindItem(string strictName)
		{
			// Linear scan from the oldest item that compares the Unity object name exactly.
			// Returns the first match, or null when none matches.
			for(LinkedListNode<Grabbable> cNode = items.First;cNode != null;cNode = cNode.Next)
			{
				if(cNode.Value.name == strictName)
					return cNode.Value;
			}
			
			return null;
		}
		
		public Grabbable GrabItem(string strictName)
		{
			for(LinkedListNode<Grabbable> cNode = items.First;cNode != null;cNode = cNode.Next)
			{
				if(cNode.Value.name == strictName)
				{
					// A node's Value stays readable after the node is unlinked, so the removed
					// item can still be returned. Does not call Drop and raises no event.
					items.Remove(cNode);
					return cNode.Value;
				}
			}
			
			return null;
		}

        public Grabbable FindItem(Grabbable target)
        {
            // LinkedList.Find compares by equality, starting from the head.
            LinkedListNode<Grabbable> node = items.Find(target);
            if (node != null)
            {
                return node.Value;
            }

            return null;
        }

        public LinkedList<Grabbable> GetItemList()
        {
            // Returns the internal list itself, so changes made through it skip the capacity check
            // and the count event.
            return items;
        }

        public Grabbable GrabItem(Grabbable target)
        {
            LinkedListNode<Grabbable> node = items.Find(target);
            if (node != null)
            {
                items.Remove(node);
                return node.Value;
            }
            
            return null;
        }

        protected LinkedList<Grabbable> items = new LinkedList<Grabbable>();


        /// <summary>
        /// The explicit IInventory members forward to this component's own gameObject and
        /// transform.
        /// </summary>
        GameObject IInventory.gameObject
        {
            get { return this.gameObject; }
        }

        Transform IInventory.transform
        {
            get { return this.transform; }
        }
	}
}
