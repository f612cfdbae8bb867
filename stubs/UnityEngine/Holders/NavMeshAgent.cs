// Stand-in for the Unity engine (UnityEngine core): NavMeshAgent (UnityEngine namespace, as in 5.x). There is no
// baked navigation mesh here, so the agent keeps its settings and destination but never steers or moves.
namespace UnityEngine
{
    public sealed class NavMeshAgent : Behaviour
    {
        Vector3 m_Destination;
        bool m_HasDestination;

        public float speed { get; set; } = 3.5f;
        public float stoppingDistance { get; set; }
        public bool updateRotation { get; set; } = true;

        public Vector3 destination
        {
            get { return m_HasDestination ? m_Destination : transform.position; }
            set
            {
                m_Destination = value;
                m_HasDestination = true;
            }
        }

        // Straight-line distance to the destination, 0 before one is set.
        public float remainingDistance
        {
            get { return m_HasDestination ? Vector3.Distance(transform.position, m_Destination) : 0f; }
        }

        // The agent does not steer without a navigation mesh.
        public Vector3 desiredVelocity { get { return Vector3.zero; } }
    }
}
