/*
 * Marks a networked spawn location that registers itself with SpawnManager under its objectType,
 * can reparent itself into a generated floor cell, and enables a set of triggers when the game
 * starts. Registration happens on the game loading event, after the floor zone is located by tag,
 * or from OnEnable while the game state is loading or initializing; the unloading event removes
 * the entry. The first point registered for an objectType keeps the key, and later ones with the
 * same key are not added.
 */
using UnityEngine;
using UnityEngine.Networking;
using dradelin.Core;
using dradelin.Engine;
using dradelin.Engine.Level;
using dradelin.Engine.Networking;
using dradelin.Engine.Objects;



namespace dradelin.Game.Utility
{
    [AddComponentMenu("evlaVex/Utility/SpawnPoint")]
    [ExecuteInEditMode]
    public class SpawnPoint : NetBehaviour
    {
        public string objectType;
        public Trigger[] triggersAtStart;

        protected FloorGameZone floorZone;
        private SpawnManager spawnMgr;

        /// <summary>
        /// Runs once per load, since a non-null spawnMgr means it already ran. With no SpawnManager
        /// the component disables itself; an empty objectType skips registration but leaves
        /// spawnMgr set, so later calls return early.
        /// </summary>
        protected void SelfRegister()
        {
            if (spawnMgr != null) return;

            spawnMgr = Singleton<SpawnManager>.instance;

            if (spawnMgr == null)
            {
                this.enabled = false;
                return;
            }

            if (string.IsNullOrEmpty(objectType)) return;

            SpawnPoint sp = null;

            if (spawnMgr.spawners.TryGetValue(objectType, out sp) == false)
                spawnMgr.spawners.Add(objectType, this);
        }

        /// <summary>
        /// Expects args[0] as the floor id and args[1] as the cell, both boxed ints. With no floor
        /// zone, an unknown floor id or a cell without an instance, the parent stays unchanged;
        /// otherwise the point moves under the child Find returns for the cell, falling back to the
        /// floor instance itself.
        /// </summary>
        public void OnInstanceSpawnFinished(object[] args)
        {
            int floor_id = (int)args[0];
            int cell = (int)args[1];

            if (!floorZone) return;

            dradelin.Engine.PCG.Cell cellObj = null;

            if (floorZone.FloorGen.CellDatabase.TryGetValue(floor_id, out cellObj))
            {
                Transform floorInstance = cellObj.instance ? cellObj.instance.transform : null;

                if (floorInstance)
                {
                    Transform cellTransform = floorInstance ? floorInstance.Find(cell) : null;

                    if (cellTransform)
                        base.transform.parent = cellTransform;
                    else
                        base.transform.parent = floorInstance;
                }
            }
        }

        private void Awake()
        {
            GameEvents.GameLoading += HandleGameLoad;
            GameEvents.GameStarted += HandleGameStart;
            GameEvents.GameUnloading += HandleGameUnload;
        }

        private void OnDestroy()
        {
            GameEvents.GameUnloading -= HandleGameUnload;
            GameEvents.GameStarted -= HandleGameStart;
            GameEvents.GameLoading -= HandleGameLoad;
        }

        private void OnEnable()
        {
            if (Singleton<GameStateManager>.HasInstance())
            {
                if (Singleton<GameStateManager>.instance.state == GameStateManager.EGameState.eGameLoad ||
                    Singleton<GameStateManager>.instance.state == GameStateManager.EGameState.eGameInitialize)
                {
                    if (spawnMgr == null) SelfRegister();
                }
            }
        }

        private void HandleGameStart()
        {
            if (triggersAtStart == null) return;

            for (int i = 0, endI = triggersAtStart.Length; i < endI; ++i)
            {
                // Null entries are skipped, so empty slots in the array do not throw.
                if (triggersAtStart[i] != null)
                    triggersAtStart[i].Enable();
            }
        }

        private void HandleGameLoad()
        {
            if (floorZone == null)
            {
                GameObject floorGO = GameObject.FindGameObjectWithTag(Tags.floor);

                if (!floorGO) return;

                floorZone = floorGO.GetComponent<FloorGameZone>();
            }

            SelfRegister();
        }

        /// <summary>
        /// Removes whatever entry is stored under objectType, then clears spawnMgr so the next load
        /// registers again.
        /// </summary>
        private void HandleGameUnload()
        {
            if (spawnMgr == null) return;
            if (!string.IsNullOrEmpty(objectType)) spawnMgr.spawners.Remove(objectType);
            spawnMgr = null;
        }

        /// <summary>
        /// Adds no state of its own; the result only reports whether the base class wrote anything.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool ret = false;

            ret |= base.OnSerialize(writer, forceAll);

            return ret;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }

        private void UNetVersion()
        {
        }
    }
}
