/*
 * Lets an NPC hear a player imprint inside its trigger. It casts a ray from one unit above the NPC
 * toward one unit above the imprint. If a wall or door blocks the ray, the walking path length is
 * measured asynchronously with the Seeker; if nothing is hit, the straight distance is used. A
 * distance below maxHearingDistance stores PersonalLastSighting and sends DoActionAim.
 */
using UnityEngine;
using UnityEngine.Serialization;

using dradelin.Core;
using dradelin.Game.Actors;
using dradelin.Game.Actors.PC;

using dradelin.Game.Utility;

namespace dradelin.Engine.Actors.NPC
{
	[AddComponentMenu("xlDev/Actors/NPC/NPCHearing")]
	public class NPCHearing : ActorHearing
	{
		private IPCImprint soundImprint;
		private Seeker seek;

		[FormerlySerializedAs("maxHearingRange")]
		public float maxHearingDistance = 2.0f;
		public LayerMask obstacleMask = ~(1<<2);	// all but Ignore Raycast

		public override void HandleTriggerStay (Collider other)
		{
			if (!this.enabled)
				return;
			
			// Example: layer 8 gives 1 << 8 = 256; if that bit is missing from layerMask, the
			// collider is ignored.
			if (((1 << other.gameObject.layer) & layerMask) == 0)
				return;

			// Kept in a field because OnPathComplete reads it later; it holds whichever imprint
			// was stored last.
			this.soundImprint = other.GetComponent<IPCImprint> ();
			if (this.soundImprint == null)
				this.soundImprint = other.GetComponentInParent<IPCImprint> ();
			
			if (this.soundImprint == null)
				return;

			this.playerInHearing = false;

			RaycastHit hit;
			Vector3 pcPos = this.soundImprint.transform.position;
			Vector3 npcPos = this.transform.position + Vector3.up;
			
			// where we are trying to spot
			Vector3 pcCenter = pcPos + Vector3.up;
			Vector3 direction = pcCenter - npcPos;

			// Only hits within 10 units count, and a hit on anything other than a wall or door
			// does nothing.
			if( Physics.Raycast( npcPos, direction, out hit, 10.0f, obstacleMask, QueryTriggerInteraction.Ignore ) )
			{
				// calculate path distance if we heard something throug a door or wall
				if( hit.transform.gameObject.layer == Singleton<Layers>.instance.wall || hit.transform.gameObject.layer == Singleton<Layers>.instance.door )
				{
					CalculateDistance(pcPos, this.transform.position);
				}
			}
			else
			{
				float soundDistance = Vector3.Distance (this.transform.position, pcPos);
				if( soundDistance < this.maxHearingDistance)
				{
                    this.playerInHearing = false;

                    PersonalLastSighting = pcPos;

                    SendMessage( "DoActionAim", new AimActionParams( null, playerInHearing, soundImprint.gameObject ) );
				}
			}
		}

		protected void OnPathComplete ( Pathfinding.Path p ) {
			if (p == null || p.error) {
				return;
			}

			float length = p.GetTotalLength();
			if( length < this.maxHearingDistance)
			{
                this.playerInHearing = false;

				PersonalLastSighting = soundImprint.transform.position;
				
				SendMessage( "DoActionAim", new AimActionParams( null, playerInHearing, soundImprint.gameObject ) );
			}
			
			p.Error();
		}
	
		protected void CalculateDistance( Vector3 from, Vector3 to )
		{
			if (!seek)
				return;
			
			from += Vector3.up * 0.5f;
			to += Vector3.up * 0.5f;
			
			// A new path starts only when the seeker is idle, so requests made during a search are
			// dropped. The search runs from the NPC to the player.
			if (seek.IsDone ())
		    {
				seek.StartPath (to, from, OnPathComplete);
			}
		}

		protected override void HandleGameInit ()
		{
			base.HandleGameInit ();

			this.seek = GetComponent<Seeker> ();
		}
	}
}
