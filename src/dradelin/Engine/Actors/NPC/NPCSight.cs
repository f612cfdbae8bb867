using UnityEngine;
using UnityEngine.Events;
using dradelin.Game.Actors.PC;
using dradelin.Core;
using UnityEngine.Networking;

namespace dradelin.Engine.Actors.NPC
{
    /// <summary>
    /// An additional sight to the player character controller
    /// which is only activated when inside a scanner object. 
    /// </summary>
    [AddComponentMenu("evlaVex/Actors/NPC/NPCSight")]
    public class NPCSight : ActorSight
    {

        /// <summary>
        /// The player only counts as in sight inside this range and inside the view cone.
        /// </summary>
        public float distanceToAim = 4.0f;

        // Show always the focus.
        public float distanceOmniscient = 0.5f;

        /// <summary>
        /// Every frame the player is inside the trigger, this casts a ray at focus height and
        /// reports whether the player is in sight.
        /// </summary>
        public override void HandleTriggerStay(Collider other)
        {
            if (enabled == false)
            {
                return;
            }

            // Check for a match with the specific tag on any GameObject that collides with your GameObject
            // If the player has escaped the normal visuals, but is in another state, or transitioning
            // into a new state, do not look for or scan the player.
            PCStealthAction player = m_stealthActions;

            // Ignores the player while invisible, while being escorted, and ignores any other
            // collider.
            if (player == null || player.invisibilityRoutine != null)
            {
                return;
            }
            else if (other.gameObject != player.gameObject)
            {
                return;
            }
            else if (m_stealthAI && m_stealthAI.ActionState == PCStealthAI.AIState.Escorted)
            {
                return;
            }

            playerInSight = false;
            float hitHeight = FocusHeight;

            // Bring everything to the same height for computing dot product in vision cone.
            Vector3 guardPositionFlat = new Vector2XZ(transform.position);

            // For some reason, position is offset from where I want it, so I'm doing a manual recentering.
            Vector3 rayOriginR = guardPositionFlat + Vector3.up * hitHeight;

            Vector3 playerPositionFlat = new Vector2XZ(player.transform.position);
            Vector3 player_position = playerPositionFlat + Vector3.up * hitHeight;

            Vector3 boxRayV = player_position - rayOriginR;
            RaycastHit rayBoxHit;

            // Trigger colliders are ignored, so the guard's own sensor volume cannot block the
            // ray. The player must be the first thing hit.
            if (Physics.Raycast(rayOriginR, boxRayV.normalized, out rayBoxHit, Mathf.Infinity, layerMask, QueryTriggerInteraction.Ignore) && rayBoxHit.collider.gameObject == player.gameObject)
            {
                m_lastPlayerSighting.Position = player.transform.position;

                //if the ray hits the player, we draw from the guard's position to that hit position, and compare with the vision cone.			
                Vector3 TargetDirection = (new Vector2XZ(rayBoxHit.point) - new Vector2XZ(transform.position)).normalized;
                float angleToTarget = Vector3.Angle(transform.forward, TargetDirection);

                // The cone is symmetric, so half of viewAngle is allowed on each side of forward.
                bool inViewCone = (angleToTarget < viewAngle / 2.0f);

                // Squared distances are compared, which avoids a square root. Example: 4 units of
                // range gives a limit of 16.
                float sqrDistance = (playerPositionFlat - guardPositionFlat).sqrMagnitude;

                bool inRange = sqrDistance < (distanceToAim * distanceToAim);

                if ((inViewCone && inRange) || sqrDistance < (distanceOmniscient * distanceOmniscient))
                {
                    playerInSight = true;
                }
                else { playerInSight = false; }


                //send an aim action message with whether or not the player has in fact been spotted
                SendMessage("DoActionAim", new AimActionParams(player.gameObject, playerInSight));
            }
        }

        public override void HandleTriggerExit(Collider other)
        {
            // Check for a match with the specific tag on any GameObject that collides with your GameObject
            // If the player has escaped the normal visuals, but is in another state, or transitioning
            // into a new state, do not look for or scan the player.
            PCStealthAction player = m_stealthActions;

            if (player == null || player.invisibilityRoutine != null)
            {
                return;
            }
            else if (other.gameObject != player.gameObject)
            {
                return;
            }
            else if (m_stealthAI && m_stealthAI.ActionState == PCStealthAI.AIState.Escorted)
            {
                return;
            }


            playerInSight = false;
            float hitHeight = FocusHeight;

            // Bring everything to the same height for computing dot product in vision cone.
            Vector3 guardPositionFlat = new Vector2XZ(transform.position);

            // For some reason, position is offset from where I want it, so I'm doing a manual recentering.
            Vector3 rayOriginR = guardPositionFlat + Vector3.up * hitHeight;

            Vector3 playerPositionFlat = new Vector3(other.transform.position.x, 0, other.transform.position.z);
            Vector3 player_position = playerPositionFlat + Vector3.up * hitHeight;

            Vector3 boxRayV = player_position - rayOriginR;
            RaycastHit rayBoxHit;


            // As in the stay check, trigger colliders are ignored, so no trigger volume in the
            // ray's path can block the message.
            if (Physics.Raycast(rayOriginR, boxRayV.normalized, out rayBoxHit, Mathf.Infinity, layerMask, QueryTriggerInteraction.Ignore) && rayBoxHit.collider.gameObject == other.gameObject)
            {
                m_lastPlayerSighting.Position = other.transform.position;
                // Leaving the trigger always reports the player as not in sight, but only when the
                // line of sight is clear.
                playerInSight = false;

                //send an aim action message with whether or not the player has in fact been spotted
                SendMessage("DoActionAim", new AimActionParams(other.gameObject, playerInSight));
            }

        }

        private void UNetVersion()
        {
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool stateWritten = false;
            // Serialize everything required for your script's networked functionality.
            // Return true if there is something to sync, false if not
            bool baseWritten = base.OnSerialize(writer, forceAll);
            // Only the base state is written, so this component adds nothing to sync.
            return stateWritten || baseWritten;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            // Deserialize everything for the networked functionality of your script.
            base.OnDeserialize(reader, initialState);
        }
    }
}
