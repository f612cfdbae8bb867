using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using dradelin.Game;
using dradelin.Game.Actors;
using dradelin.Game.Actors.PC;
using dradelin.Engine.Actors.PC;
using dradelin.Core;

namespace dradelin.Engine.Actors.Obstacle
{
  /// <summary>
  /// An additional sight to the player character controller
  /// which is only activated when inside a scanner object. 
  /// </summary>
    [AddComponentMenu("evlaVex/Actors/Obstacle/ObstacleSight")]
    public class ObstacleSight : ActorSight
    {
    // When seeing something she will respond with a delegated method.
    public UnityEvent onSightEvent;


    /// <summary>
    /// Unlike the player character controller, the NPC sees the player only
    /// if he is caught in the scanner.
    /// </summary>
    public override void HandleTriggerEnter(Collider other)
    {
      if (enabled == false)
      {
        return;
      }

      // Check for a match with the specific tag on any GameObject that collides with your GameObject
      // If the player has escaped the normal visuals, but is in another state, or transitioning
      // into a new state, do not look for or scan the player.
      PCStealthAction player = m_stealthActions;

      // An invisible or escorted player, or any other collider, does not trigger detection.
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


      if (Physics.Raycast(rayOriginR, boxRayV.normalized, out rayBoxHit, Mathf.Infinity, layerMask, QueryTriggerInteraction.Ignore) && rayBoxHit.collider.gameObject == player.gameObject)
      {
        m_lastPlayerSighting.Position = player.transform.position;
        playerInSight = true;

        // This will change the player's color detection.
        GameEvents.TriggerPlayerInSight( m_stealthCtrl );
        
        // When seeing something the npc will react.
        if( onSightEvent != null )
          onSightEvent.Invoke();
      }
      }

      /// <summary>
      /// Keeps the sighting position fresh while the player stays in range. Unlike entry, this
      /// check does not skip an invisible player, and it fires no event.
      /// </summary>
      public override void HandleTriggerStay(Collider other)
      {
      if (!enabled) return;

   
      PCStealthAction player = m_stealthActions;

      if (player == null)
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

      //bring everything to the same height for computing dot product in vision cone.
      Vector3 guardPositionFlat = new Vector2XZ(transform.position);

      // For some reason, position is offset from where I want it, so I'm doing a manual re-centering.

      Vector3 rayOriginR = guardPositionFlat + Vector3.up * hitHeight;

      Vector3 playerPositionFlat = new Vector2XZ(player.transform.position);
      Vector3 player_position = playerPositionFlat + Vector3.up * hitHeight;

      Vector3 boxRayV = player_position - rayOriginR;
      RaycastHit rayBoxHit;

      if (Physics.Raycast(rayOriginR, boxRayV.normalized, out rayBoxHit, Mathf.Infinity, layerMask, QueryTriggerInteraction.Ignore) && rayBoxHit.collider.gameObject == player.gameObject)
      {
        m_lastPlayerSighting.Position = player.transform.position;
        playerInSight = true;
      }
    }

    public override void HandleTriggerExit(Collider other)
    {

      // Exit looks the player up on the leaving collider itself, so it works even before
      // m_stealthActions is set.
      PCController player = other.GetComponent<PCController>();

      if (player == null)
      {
        return;
      }

      PCStealthAction action = player.actions as PCStealthAction;

      if (action == null)
      {
        return;
      }

      playerInSight = false;
      float hitHeight = FocusHeight;

      //bring everything to the same height for computing dot product in vision cone.
      Vector3 guardPositionFlat = new Vector2XZ(transform.position);

      // For some reason, position is offset from where I want it, so I'm doing a manual re-centering.

      Vector3 rayOriginR = guardPositionFlat + Vector3.up * hitHeight;

      Vector3 playerPositionFlat = new Vector2XZ(action.transform.position);
      Vector3 player_position = playerPositionFlat + Vector3.up * hitHeight;

      Vector3 boxRayV = player_position - rayOriginR;
      RaycastHit rayBoxHit;


      if (Physics.Raycast(rayOriginR, boxRayV.normalized, out rayBoxHit, Mathf.Infinity, layerMask, QueryTriggerInteraction.Ignore) && rayBoxHit.collider.gameObject == action.gameObject)
      {
        m_lastPlayerSighting.Position = action.transform.position;
        // In-sight is already false at this point; a clear line only records the position where
        // the player was last seen.
        playerInSight = false;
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
      return stateWritten || baseWritten;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
      // Deserialize everything for the networked functionality of your script.
      base.OnDeserialize(reader, initialState);
    }
  }
}
