/*
 * Makes a NavMeshAgent walk toward a waypoint object that is created at runtime under the actor's
 * parent. Start creates that waypoint, with an optional visual copy of the waypoint prefab as its
 * child, and also an optional focus instance. MoveTo and FocusOn snap these objects to grid cell
 * centers, and Update reapplies the patrol speed and destination every frame.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace dradelin.Engine.Actors.PC
{
    [RequireComponent(typeof(UnityEngine.NavMeshAgent))]
    [AddComponentMenu("evlaVex/Actors/PC/AI")]
    public class PCAI : MonoBehaviour {

        private NavMeshAgent nav;                                 
        private float patrolTimer;                                
        private GameObject navWayPoint;
        private GameObject dummyNavWayPoint;
        private GameObject focusPoint;
       
        public GameObject waypoint;
        public GameObject focus;
        public float patrolSpeed = 2f;                            
        public float patrolWaitTime = 1f;

        void Awake ()
        {
            nav = GetComponent<NavMeshAgent>();
        }

        private void Start ()
        {
            // Requires transform.parent; the waypoint starts at the parent's position and is
            // parented to it.
            navWayPoint = new GameObject("waypoint_" + gameObject.name);  
            navWayPoint.transform.position = transform.parent.transform.position;
            navWayPoint.transform.parent = transform.parent;

            if( waypoint != null )
            {
              // The visual copy is a child of the waypoint, so it follows every MoveTo.
              dummyNavWayPoint = Instantiate(waypoint, navWayPoint.transform.position, navWayPoint.transform.rotation) as GameObject;
              dummyNavWayPoint.name = "visual_" + gameObject.name;
              dummyNavWayPoint.transform.parent = navWayPoint.transform;
            }

            if( focus != null )
            {
                focusPoint = Instantiate(focus, transform.parent.transform.position, transform.parent.transform.rotation) as GameObject;
                focusPoint.name = "focus_" + gameObject.name;
                focusPoint.transform.parent = transform.parent;
            }

        }


        private void Update()
        {
            Patrolling();
        }


        private void MoveTo(Vector3 position)
        {
            // Snaps to the center of a unit cell on the ground plane. For example, (3.7, 2, -1.2)
            // becomes (3.5, 0, -1.5), because Mathf.Floor rounds -1.2 down to -2.
            position.y = 0;
            position.x = Mathf.Floor(position.x) + 0.5f;
            position.z = Mathf.Floor(position.z) + 0.5f;
            navWayPoint.transform.position = position;
        }

        private void FocusOn(Vector3 position)
        {
            if (focusPoint == null)
            {
                Debug.LogWarning("'FocusOn' called but no focus prefab set in PC prefab");
                return;
            }

            position.y = 0;
            position.x = Mathf.Floor(position.x) + 0.5f;
            position.z = Mathf.Floor(position.z) + 0.5f;

            focusPoint.transform.position = position;
        }

        void Patrolling()
        {
            nav.speed = patrolSpeed;

            // patrolTimer counts only while the agent is within stopping distance and wraps to
            // zero once it passes patrolWaitTime; moving away also resets it.
            if (nav.remainingDistance < nav.stoppingDistance)
            {
                patrolTimer += Time.deltaTime;

                if (patrolTimer > patrolWaitTime)
                {
                    patrolTimer = 0;
                }
            }
            else
            {
                patrolTimer = 0f;
            }

            // Reassigned every frame, so a waypoint moved by MoveTo is picked up on the next
            // Update.
            nav.destination = navWayPoint.transform.position;
        }


        void OnNetworkInstantiate(NetworkMessageInfo info)
        {
            // Only the owning instance keeps its agent enabled, so remote copies do not path on
            // their own.
            if (!GetComponent<NetworkView>().isMine)
                GetComponent<NavMeshAgent>().enabled = false;
        }
    }
}
