using UnityEngine;

namespace dradelin.Game.Objects
{
	/// <summary>
	/// Animator front of an intrusion detection sensor worked by a minigame: it shows the
	/// minigame's progress (0..1) and reacts to each input.
	/// </summary>
	[AddComponentMenu("xlDev/Objects/IDSAnimation")]
	public class IDSAnimation : MonoBehaviour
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
			SetValue(0f);
		}

		public void OnMinigameInput()
		{
			if (!anim) return;
			anim.SetTrigger("Input");
		}

		public void SetValue(float value)
		{
			if (!anim) return;
			anim.SetFloat(Animator.StringToHash("Progress"), Mathf.Clamp(value, 0f, 1f), 0f, Time.deltaTime);
		}
	}
}
