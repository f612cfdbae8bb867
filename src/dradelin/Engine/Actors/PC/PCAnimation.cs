using UnityEngine;

namespace dradelin.Engine.Actors.PC
{   
	//wraps animations of PC objects
	[AddComponentMenu("xlDev/Actors/PC/Animation")]
	public class PCAnimation : ActorAnimation
	{		
        protected override void HandleGameInit()
        {
            base.HandleGameInit();
            // Layer 1 is set to full weight after the base init so its clips play over the base
            // layer from the start.
            anim.SetLayerWeight(1, 1);
        }		
		void DoActionSneak(bool sneaking)
		{
			// Each handler does nothing when no Animator is assigned, so messages that arrive
			// before setup are ignored.
			if (anim == null)
				return;
			anim.SetBool(hash.sneakingBool, sneaking);
		}
        void DoActionUse(bool use)
        {
            if (anim == null)
                return;
            anim.SetBool(hash.usingBool, use);
        }

        //Hands stuff
        //They pc raises the hands up when he gets caught by the guards
        void OnCaught()
        {
            if (anim == null)
                return;
            anim.SetBool(hash.handsUpBool, true);
        }

        //If for some reason the pc got released/controlled by the guards, he will stop raising his hands
        void OnControlled()
        {
            if (anim == null)
                return;
            anim.SetBool(hash.handsUpBool, false);
        }   

        void DoStubborn()
        {
            if (anim == null)
                return;

            // Stubborn is set by its name string instead of through hash, so the text must match
            // the Animator parameter exactly.
            anim.SetBool("Stubborn", true);
        }

        void DoStubbornEnd()
        {
            if (anim == null)
                return;

            anim.SetBool("Stubborn", false);
        }
	}
}
