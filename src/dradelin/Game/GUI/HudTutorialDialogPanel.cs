/*
 * Shows a tutorial panel with looked-up text and a video, picked by a 1-based index into parallel
 * lists. Start subscribes to the tutorial dialog events and shows the panel objects only when the
 * local selected character is in tutorial. It preloads entry 1 for a stealth tutorial or entry 8
 * for a hacker tutorial without opening the panel. The end event loads its entry and opens the
 * panel when loading succeeds. The dialog event and the first player's useSkill button toggle the
 * Open animator flag through SwapActive.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using dradelin.Core;
using dradelin.Game.ExternalFiles;
using dradelin.Game.Inputs;

namespace dradelin.Game.GUI
{
	/// <summary>
	/// Tutorial dialog panel, displays image and text for tutorial
	/// </summary>
	[AddComponentMenu("xlDev/UI/HudTutorialDialogPanel")]
	public class HudTutorialDialogPanel : MonoBehaviour
	{
		public Animator						anim;
		public GameObject					videoGO;
		public GameObject					labelGO;

		public Text							tutoText;
		public Text							tutoTitle;
		public List<string>					tutoTagLabel;
		public List<string>					tutoTagTitle;

		[Header("Video")]
		public MovieTexture[]				tutoVideos;
		public PlayVideo					videoContener;
		/// <summary>
		/// Mirrors the animator's Open flag; SwapActive flips both together.
		/// </summary>
		private bool						m_active;

		private void Start()
		{
			GameEvents.TutoDialogEvent += HandleTutoDialogEvent;
			GameEvents.TutoDialogEventEnd += HandleTutoDialogEventEnd;

			// Without a selected character the panel objects keep their scene state and nothing is
			// preloaded; the event subscriptions above are already in place.
			if (PlayerAccount.GetSelectedCharacterLocal() == null)
				return;

			if (PlayerAccount.GetSelectedCharacterLocal().IsTutorial())
				SetGameObjects(true);
			else
				SetGameObjects(false);

			if (PlayerAccount.IsStealthTutorial())
				SetTutoData(1);

			if (PlayerAccount.IsHackerTutorial())
				SetTutoData(8);
		}

		void Update()
		{
			if (!PlayerData.GetPlayer1() || (!PlayerData.GetPlayer1().inputHandler))
				return;

			// The useSkill button toggles the panel at any time, even before any entry has been
			// shown.
			if (InputInterface.instance.GetButtonDown(PlayerData.GetPlayer1().inputHandler.useSkill))
				SwapActive();
		}

		private void OnDestroy()
		{
			GameEvents.TutoDialogEventEnd -= HandleTutoDialogEventEnd;
			GameEvents.TutoDialogEvent -= HandleTutoDialogEvent;
		}

		void HandleTutoDialogEventEnd(int index)
		{
			if (SetTutoData(index))
			{
				SetGameObjects(true);
				OpenAnim(true);
				m_active = true;
			}
		}

		void HandleTutoDialogEvent(int index)
		{
			// The index is ignored; this only closes a panel that is currently open.
			if (m_active)
				SwapActive();
		}

		private void SetGameObjects(bool active)
		{
			if (videoGO)
				videoGO.SetActive(active);
			if (labelGO)
				labelGO.SetActive(active);

			if (!active && videoContener)
				videoContener.Stop();
		}

		private bool SetTutoData(int index)
		{
			bool result = true;

			// Index 1 reads element 0; a missing or null entry skips that text without failing the
			// call.
			if (tutoTagLabel != null && tutoTagLabel.Count > index - 1 && tutoTagLabel[index - 1] != null)
				result = result && SetText(tutoText, tutoTagLabel[index - 1]);

			if (tutoTagTitle != null && tutoTagTitle.Count > index - 1 && tutoTagTitle[index - 1] != null)
				result = result && SetText(tutoTitle, tutoTagTitle[index - 1]);

			// The video uses the same zero-based slot; a missing video makes the whole call return
			// false even if the texts were set.
			return result && SetVideo(index - 1);
		}

		public bool SetText(Text t, string s)
		{
			if (!t || string.IsNullOrEmpty(s))
				return false;

			// The string is a tag resolved through ExternalFilesManager, not displayed directly.
			t.text = ExternalFilesManager.FindTextFromTag(s);
			return true;
		}

		private bool SetVideo(int videoID)
		{
			if (!videoContener || tutoVideos == null || tutoVideos.Length <= videoID || tutoVideos[videoID] == null)
				return false;

			// The current video is stopped before the movie is swapped and played.
			videoContener.Stop();
			videoContener.movie = tutoVideos[videoID];
			videoContener.Play(true);
			return true;
		}

		public void OpenAnim(bool active)
		{
			if (!anim)
			{
				return;
			}

			anim.SetBool("Open", active);
		}

		void SwapActive()
		{
			OpenAnim(!m_active);
			m_active = !m_active;
		}
	}
}
