/*
 * Singleton that resolves layer names to layer indices once in Awake and stores them in public int
 * fields, so other code can read fields instead of calling NameToLayer. Every field starts at -1,
 * which is also what NameToLayer returns for an undefined name, so -1 after Awake means the layer
 * is missing or renamed in the project's layer settings. ExecuteInEditMode makes the lookup run in
 * the editor too. GameUnloading destroys the component.
 */
using UnityEngine;
using dradelin.Core;

namespace dradelin.Game.Utility
{
    [AddComponentMenu("evlaVex/Utility/Layers")]
    [ExecuteInEditMode]
    public class Layers : Singleton<Layers>
    {
        public int @default = -1;
        public int transparentFX = -1;
        public int ignoreRaycast = -1;
        public int water = -1;
        public int ui = -1;
        public int reality = -1;
        public int virtuality = -1;
        public int interactive = -1;
        public int HUDReality = -1;
        public int HUDVirtual = -1;
        public int floor = -1;
        public int ui2D = -1;
        public int ui3D = -1;
        public int ceiling = -1;
        public int furniture = -1;
        public int wall = -1;
        public int netgrid = -1;
        public int sight = -1;
        public int hearing = -1;
        public int player = -1;
        public int enemy = -1;
        public int door = -1;
        public int virtualPlayer = -1;
        public int virtualEnemy = -1;
        public int lights = -1;
        public int cloud = -1;
        public int noise = -1;
        public int netview = -1;

        protected override void Awake()
        {
            // The base Singleton Awake runs before any layer lookup or event subscription.
            base.Awake();

            // Names must match the layer names in the project settings exactly, spaces included,
            // such as "Ignore Raycast" and "2D UI".
            @default = LayerMask.NameToLayer("Default");
            transparentFX = LayerMask.NameToLayer("TransparentFX");
            ignoreRaycast = LayerMask.NameToLayer("Ignore Raycast");
            water = LayerMask.NameToLayer("Water");
            ui = LayerMask.NameToLayer("UI");

            // Project-specific layers. Renaming one in the settings without updating its string
            // here leaves its field at -1.
            reality = LayerMask.NameToLayer("reality");
            virtuality = LayerMask.NameToLayer("virtuality");
            interactive = LayerMask.NameToLayer("interactive");
            HUDReality = LayerMask.NameToLayer("HUD Reality");
            HUDVirtual = LayerMask.NameToLayer("HUD Virtual");
            floor = LayerMask.NameToLayer("floor");
            ui2D = LayerMask.NameToLayer("2D UI");
            ui3D = LayerMask.NameToLayer("3D UI");
            ceiling = LayerMask.NameToLayer("ceiling");
            furniture = LayerMask.NameToLayer("furniture");
            wall = LayerMask.NameToLayer("wall");
            netgrid = LayerMask.NameToLayer("netgrid");
            sight = LayerMask.NameToLayer("sight");
            hearing = LayerMask.NameToLayer("hearing");
            player = LayerMask.NameToLayer("player");
            enemy = LayerMask.NameToLayer("enemy");
            door = LayerMask.NameToLayer("door");
            virtualPlayer = LayerMask.NameToLayer("virtual_player");
            virtualEnemy = LayerMask.NameToLayer("virtual_enemy");
            lights = LayerMask.NameToLayer("lights");
            cloud = LayerMask.NameToLayer("cloud");
            noise = LayerMask.NameToLayer("noise");
            netview = LayerMask.NameToLayer("netview");

            GameEvents.GameUnloading += HandleGameUnload;
        }

        protected override void OnDestroy()
        {
            // Unsubscribes before the base OnDestroy, the reverse of the order used in Awake.
            GameEvents.GameUnloading -= HandleGameUnload;

            base.OnDestroy();
        }

        private void HandleGameUnload()
        {
            // Removes only the component, not the GameObject; OnDestroy then drops the event
            // handler.
            Destroy(this);
        }
    }
}
