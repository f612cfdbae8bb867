using UnityEngine;
using dradelin.Engine.Actors.PC;
using dradelin.Core;

namespace dradelin.Engine.Actors.NPC
{
    /// <summary>
    /// Deals damage to the player that falls from maximumDamage at point-blank range to
    /// minimumDamage at the edge of the sphere collider.
    /// </summary>
    [AddComponentMenu("evlaVex/Actors/NPC/Shooting")]
    public class NPCShooting : MonoBehaviour
    {
        public AudioClip shotClip;      
        public float maximumDamage = 120f;                        
        public float minimumDamage = 45f;                         
        public float flashIntensity = 3f;                         
        public float fadeSpeed = 10f;                             

        private Animator            anim;                         
        private Game.Utility.HashIDs          hash;                         
        private SphereCollider      col;                          
        private Transform           player;                       
        private PCHealth         playerHealth; 
        private float scaleDamage;                    


        void Awake()
        {
            // References are looked up in game events rather than in Awake, because the state
            // manager and the player may not exist yet at that point.
            Game.GameEvents.GameInitializing += HandleGameInit;
            Game.GameEvents.PlayerReady += HandlePlayerReady;
        }


        void OnDestroy()
        {
            Game.GameEvents.PlayerReady -= HandlePlayerReady;
            Game.GameEvents.GameInitializing -= HandleGameInit;
        }

        protected void HandleGameInit()
        {
            anim = GetComponent<Animator>();
            hash = Game.GameStateManager.instance.gameObject.GetComponent<Game.Utility.HashIDs>();
            col = GetComponent<SphereCollider>();
            // The damage span added on top of the minimum. Example: with 120 and 45 the span is
            // 75.
            scaleDamage = maximumDamage - minimumDamage;
        }
        
        private void HandlePlayerReady()
        {
            player = GameObject.FindGameObjectWithTag("Player").transform;
            playerHealth = player.gameObject.GetComponent<PCHealth>();
        }
	

        public void Update()
        {
        }

        void OnAnimatorIK(int layerIndex)
        {
            // Blends the right hand toward a point 1.5 units above the player's feet, using the
            // animator's aim weight.
            float aimWeight = anim.GetFloat(hash.aimWeightFloat);
            // Set the IK position of the right hand to the player's centre.
            anim.SetIKPosition(AvatarIKGoal.RightHand, player.position + Vector3.up * 1.5f);

            // Set the weight of the IK compared to animation to that of the weight.
            anim.SetIKPositionWeight(AvatarIKGoal.RightHand, aimWeight);;
        }

        void Shoot()
        {
            // The distance between the nozzle of the gun and the player capsule.
            float distanceFromPlayer = (col.radius - Vector3.Distance(transform.position, player.position)) / col.radius;
            	
            // The amount of damage to take based on the proportion of the distanceFromPlayer.
            float damage = scaleDamage * distanceFromPlayer + minimumDamage;
            	
            // Deal this damage to the player.
            playerHealth.TakeDamage(damage);
            ShotEffect();

        }

        void ShotEffect()
        {
        }
    }
}
