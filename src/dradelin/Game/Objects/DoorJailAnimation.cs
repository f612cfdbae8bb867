using UnityEngine;

namespace dradelin.Game.Objects
{
	/// <summary>
	/// Animator front of a jail door worked by a minigame: its bolts open in steps 0..3 as the
	/// minigame progresses, each input shakes it, and the end of the minigame releases it.
	/// </summary>
	[AddComponentMenu("xlDev/Objects/DoorJailAnimation")]
	public class DoorJailAnimation : MonoBehaviour
	{
		public Animator anim;

		protected void Awake()
		{
			if (anim == null)
			{
				anim = GetComponent<Animator>();
			}
		}

		public void OnMinigameStart()
		{
			if (!anim) return;
			anim.SetBool("Minigame", true);
			anim.SetInteger("Step", 0);
		}

		public void OnMinigameInput()
		{
			if (!anim) return;
			anim.SetTrigger("Input");
		}

		public void AnimSteps(int step)
		{
			if (!anim) return;
			anim.SetInteger("Step", Mathf.Clamp(step, 0, 3));
		}

		public void OnMinigameEnd()
		{
			if (!anim) return;
			anim.SetBool("Minigame", false);
		}
	}
}
