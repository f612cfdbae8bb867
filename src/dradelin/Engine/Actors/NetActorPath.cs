using UnityEngine;
using dradelin.Game.AI.NPC;

namespace dradelin.Engine.Actors
{
  public class NetActorPath : ActorPath
  {
    /// <summary>
    /// Only the client holding authority over the guard asks the server for a path; other clients
    /// just reset the repath timer.
    /// </summary>
    public override void SearchPath()
    {
      // A missing target throws instead of sending a request with no goal.
      if( target == null )
      {
        throw new System.InvalidOperationException("Target is null");
      }
      
      lastRepath = Time.time;
      
      Vector3 targetPoint = target.position;
      // Further searches are blocked until something else re-enables canSearchAgain.
      canSearchAgain = false;

      // Clients cannot call commands on the server unless
      // they own the object whose CALLER would trigger the command.
      // Only the owner with authority may issue commands
      // to the NetworkBehaviour.
      NPCGuardAI cai = GetComponent<NPCGuardAI>();

      if( cai != null && cai.hasAuthority )
        cai.CallCmdSearchPath( GetFeetPosition(), targetPoint, aiGraphTag );
    }
  }
}
