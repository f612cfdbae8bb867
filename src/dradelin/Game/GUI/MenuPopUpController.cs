/*
 * Hides its own GameObject as soon as InputInterface reports a connected gamepad, or when
 * DisablePanel is called; m_hasBeenActivated then makes every later enable or Update hide it again
 * at once.
 */
using UnityEngine;
using dradelin.Core;
using dradelin.Game.Inputs;

namespace dradelin.Game.GUI
{
	[AddComponentMenu("xlDev/UI/Menu/MenuPopUpController")]
	public class MenuPopUpController : MonoBehaviour 
	{
		bool m_hasBeenActivated;

		void Start()
		{

		}
		void OnEnable()
		{
			if (m_hasBeenActivated)
			{
				DisablePanel();
			}
		}
		void OnDisable()
		{

		}
		void Update()
		{
			if (m_hasBeenActivated)
			{
				DisablePanel();
				return;
			}
			if (Singleton<InputInterface>.instance && Singleton<InputInterface>.instance.GetGamePadCount() > 0)
			{
				DisablePanel();
				return;
			}

		}

		public void DisablePanel()
		{
			gameObject.SetActive(false);
			m_hasBeenActivated = true;
		}
	}
}
