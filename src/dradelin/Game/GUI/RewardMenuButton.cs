/*
 * Holds the visual parts of one reward icon, and lets the reward menu tint its background and
 * gradient images, skipping whichever is unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace dradelin.Game.GUI
{
	[AddComponentMenu("xlDev/UI/RewardMenuButton")]
	public class RewardMenuButton : MonoBehaviour
	{
		public Animator			anim;
		public Image			background;
		public Image			icon;
		public Image			gradiant;

		public Text text;

        public RewardMenuButton() { }

		public void SetColor(Color _background, Color _gradiant)
		{
			if (background)
				background.color = _background;
			
			if (gradiant)
				gradiant.color = _gradiant;
		}
	}
}
