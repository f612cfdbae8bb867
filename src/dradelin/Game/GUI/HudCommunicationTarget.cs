/*
 * Attaches a communication icon to the object it was placed under, then moves it into the HUD,
 * where the inherited HudTarget logic positions it each frame. Start runs the setup once. In local
 * multiplayer the icon is given one player's HUD parent, layer and viewer by role. A player 2 icon
 * outside local multiplayer destroys itself, and in VR the icon is removed after setup. LateUpdate
 * keeps the icon flat, drives the "ON" animation from isClamped and destroys the icon once its
 * target is gone.
 */
using UnityEngine;
using dradelin.Core;
using UnityEngine.EventSystems;
using dradelin.Game.Utility;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/HudCommunicationTarget")]
    public class HudCommunicationTarget : HudTarget
    {
        /// <summary>
        /// Plain wrapper around m_target.
        /// </summary>
        override public Transform target { get { return m_target; } set { var target = value; m_target = target; } }
        private HUD m_hud;
        /// <summary>
        /// Set at the end of InstantiateIcon so Start never repeats the reparenting.
        /// </summary>
        private bool activated = false;
        public Animator anim;
        public bool isP2 = false;

        #region UnityMethods
        public void Start()
        {
            // Skips setup if InstantiateIcon already ran.
            if (activated)
                return;

            // A player 2 icon is only kept in local multiplayer.
            if (isP2 && !PlayerData.IsLocalMultiplayer())
            {
                Destroy(this.gameObject);
            }
            else
            {
                InstantiateIcon();
            }
        }

        public void OnEnable()
        {

            // Resets the stretch offsets and z so the icon sits flat after being re-enabled.
            if(rectTransform)
            {
                rectTransform.offsetMax = Vector2.zero;
                rectTransform.offsetMin = Vector2.zero;
                rectTransform.localPosition = new Vector3(rectTransform.localPosition.x, rectTransform.localPosition.y, 0);
            }

            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0);
            EnableOrientedElements();
        }
        #endregion

        private void EnableOrientedElements()
        {
            if (orientedElements == null || orientedElements.Length == 0)
                return;

            foreach (var element in orientedElements)
            {
                if (element == null)
                    continue;

                element.gameObject.SetActive(true);
            }
        }

        public override void LateUpdate()
        {
            // The target is the icon's original parent; once it is gone the icon removes itself.
            // The return stops the rest of this frame's update, because Destroy only takes effect
            // later.
            if(target == null)
            {
                Destroy(this.gameObject);
                return;
            }

            // Offsets are zeroed before base.LateUpdate positions the icon.
            if (rectTransform)
            {
                rectTransform.offsetMax = Vector2.zero;
                rectTransform.offsetMin = Vector2.zero;
            }

            base.LateUpdate();
            
            // The "ON" bool follows isClamped as the base class left it this frame.
            if (isClamped)
                AnimOnOff(true);
            else
                AnimOnOff(false);

            // The base positioning may leave a non-zero z, so it is flattened again here.
            if (rectTransform)
            {
                rectTransform.localPosition = new Vector3(rectTransform.localPosition.x, rectTransform.localPosition.y, 0);
            }
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0);
        }

        private void InstantiateIcon()
        {
            // Must be read before the reparenting below, which changes the parent to the HUD.
            target = this.gameObject.transform.parent;
            m_hud = Singleton<GUIManager>.instance.HUD.GetComponent<HUD>();
            if (!PlayerData.IsLocalMultiplayer())
            {
                this.transform.parent = m_hud.transform;
            }
            else
            {
                if (!isP2)
                {
                    // GetComponentsInChildren includes this object's own Transform. Every node
                    // gets HUDReality when the stealth role is player 1, otherwise HUDVirtual.
                    Component[] components = this.gameObject.GetComponentsInChildren<Transform>();
                    foreach (var component in components)
                    {
                        if (component)
                        {
                            component.gameObject.layer = (PlayerData.IsPlayer1(PlayerData.stealth)) ? Singleton<Layers>.instance.HUDReality : Singleton<Layers>.instance.HUDVirtual;
                        }
                    }
                    this.gameObject.layer = (PlayerData.IsPlayer1(PlayerData.stealth)) ? Singleton<Layers>.instance.HUDReality : Singleton<Layers>.instance.HUDVirtual;
                    this.transform.SetParent(m_hud.HudPlayer1MedalParent);
                    this.transform.localScale = Vector3.one;
                    // Picks the stealth role if it is player 1, otherwise the hacker.
                    viewer = (PlayerData.IsPlayer1(PlayerData.stealth)) ? PlayerData.stealth : PlayerData.hacker;
                    SetCameras(viewer);
                }
                else
                {
                    Component[] components = this.gameObject.GetComponentsInChildren<Transform>();
                    foreach (var component in components)
                    {
                        if (component)
                        {
                            // Every node gets HUDReality when the hacker is player 1, otherwise
                            // HUDVirtual.
                            component.gameObject.layer = (PlayerData.IsPlayer1(PlayerData.hacker)) ? Singleton<Layers>.instance.HUDReality : Singleton<Layers>.instance.HUDVirtual;
                        }
                    }
                    this.gameObject.layer = (PlayerData.IsPlayer1(PlayerData.hacker)) ? Singleton<Layers>.instance.HUDReality : Singleton<Layers>.instance.HUDVirtual;
                    this.transform.SetParent(m_hud.HudPlayer2MedalParent);
                    this.transform.localScale = Vector3.one;
                    // The opposite pick from the player 1 branch: the hacker when stealth is
                    // player 1, otherwise stealth.
                    viewer = (PlayerData.IsPlayer1(PlayerData.stealth)) ? PlayerData.hacker : PlayerData.stealth;
                    SetCameras(viewer);
                }
            }



            // destroying communication icon in VR
            if (Singleton<PlayerData>.instance && Singleton<PlayerData>.instance.useVR)
            {
                // Setup has already run, so activated is still set before the deferred
                // destruction.
                Destroy(this.gameObject);
            }

            activated = true;
        }

        void AnimOnOff(bool active)
        {
            if (!anim)
                return;

            anim.SetBool("ON", active);
        }
    }
}
