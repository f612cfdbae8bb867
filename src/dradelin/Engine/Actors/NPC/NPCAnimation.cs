/*
 * Turns named events into Animator parameters. Each Do method sets or clears one bool, and the
 * pairs DoPointGun/DoSheatheGun, DoStun/DoStunEnd, DoFall/DoStandUp and DoStubborn/DoStubbornEnd
 * raise and lower the same flag. The methods are private, so other components reach them by name
 * through SendMessage. Every one of them returns quietly while anim is null.
 */
using UnityEngine;

namespace dradelin.Engine.Actors.NPC
{
	[AddComponentMenu("xlDev/Actors/NPC/Animation")]
	public class NPCAnimation : ActorAnimation
	{
		protected override void HandleGameInit()
		{
			base.HandleGameInit ();

			// A weight of 1 applies layer 1's states fully over the base layer.
			anim.SetLayerWeight (1, 1.0f);
		}

		private void DoPointGun()
		{
			if (anim == null)
				return;
			
			anim.SetBool (hash.playerInSightBool, true);
		}

		private void DoSheatheGun()
		{
			if (anim == null)
				return;

			anim.SetBool (hash.playerInSightBool, false);
		}

		private void DoStun()
		{
			if (anim == null)
				return;
			
			anim.SetBool ("Stun", true);
		}

		private void DoStunEnd()
		{
			if (anim == null)
				return;

			anim.SetBool ("Stun", false);
		}

		private void DoFall()
		{
			if (anim == null)
				return;
			
			anim.SetBool ("FallStun", true);
		}

		private void DoStandUp()
		{
			if (anim == null)
				return;

			anim.SetBool ("FallStun", false);
		}

		/// <summary>
		/// A stun that knocks the NPC down (fall true) or one it takes standing.
		/// </summary>
		private void SetFallStun(bool fall)
		{
			if (fall)
				DoFall ();
			else
				DoStun ();
		}

		private void DoStubborn()
		{
			if (anim == null)
				return;

			anim.SetBool ("Stubborn", true);
		}

		private void DoStubbornEnd()
		{
			if (anim == null)
				return;

			anim.SetBool ("Stubborn", false);
		}
	}
}
