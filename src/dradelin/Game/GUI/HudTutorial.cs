/*
 * Drives a tutorial popup shared by the stealth and hacker players. Each frame, Update finds both
 * controllers, then CheckInput reads the help, use and select buttons, for both players in local
 * multiplayer or only player 1 otherwise. Help opens the popup, starts WaitReady to block further
 * input for one second, and calls ChangeText, which fills both roles' title, text and video from
 * tables built by InitTextTables. Use moves to the next page through NextPage, and select closes
 * the popup. The first close prints the current objective once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using dradelin.Core;
using dradelin.Engine.Actors.PC;
using dradelin.Game.ExternalFiles;
using dradelin.Game.Networking;
using dradelin.Game.Inputs;

namespace dradelin.Game.GUI
{
	/// <summary>
	/// Manage the tuto popup.
	/// </summary>
	[AddComponentMenu("xlDev/UI/HUD/HudTutorial")]
	public class HudTutorial : dradelin.Engine.GUI.HUDElement
	{
		/// <summary>
		/// m_isOpen changes only inside AnimOpen and AnimClose, so it stays false when no animator
		/// is assigned. m_isNotReady blocks page and close input until WaitReady clears it.
		/// </summary>
		private bool m_isOpen = false;
		private bool m_isNotReady = true;

		/// <summary>
		/// -1 means no page has been shown yet; once set, the page is kept between openings.
		/// </summary>
		private int m_currentPage = -1;
		[SerializeField]
		public int pageNumber = 6;

		[SerializeField]
		public TaggedTextCollection hackerTitlesCollection;
		[SerializeField]
		public TaggedTextCollection hackerTextCollection;

		[SerializeField]
		public TaggedTextCollection stealthTitlesCollection;
		[SerializeField]
		public TaggedTextCollection stealthTextCollection;

		[SerializeField]
		public Animator tutoAnim;

		[SerializeField]
		public MovieTexture[] hackerVideos;
		[SerializeField]
		public MovieTexture[] stealthVideos;

		[SerializeField]
		public Text hackerTextZone;
		[SerializeField]
		public Text stealthTextZone;

		[SerializeField]
		public Text hackerTitleZone;
		[SerializeField]
		public Text stealthTitleZone;

		[SerializeField]
		public PlayVideo hackerVideo;
		[SerializeField]
		public PlayVideo stealthVideo;

		[SerializeField]
		public PCController stealth;
		[SerializeField]
		public PCController hacker;

		private string[] hackerText;
		private string[] stealthText;
		private string[] hackerTitle;
		private string[] stealthTitle;

		private bool firstActivation = true;

		private string inputName = string.Empty;

		protected override void Awake()
		{
			base.Awake();
			InitTextTables();
			// Rebuilding the tables on a language switch only takes effect on the next ChangeText,
			// so text already on screen stays in the old language until then.
			GameEvents.LanguageSwitch += HandleLanguageSwitch;
		}

		protected override void OnDestroy()
		{
			GameEvents.LanguageSwitch -= HandleLanguageSwitch;
			base.OnDestroy();
		}

		private void HandleLanguageSwitch()
		{
			InitTextTables();
		}

		// Use this for initialization
		void Start()
		{
			gameObject.SetActive(false);
		}

		IEnumerator WaitReady()
		{
			// A one-second grace period after opening, so a press meant to open the popup cannot
			// also turn or close a page.
			yield return new WaitForSeconds(1f);
			m_isNotReady = false;
		}

		private void InitTextTables()
		{
			hackerText = new string[pageNumber];
			stealthText = new string[pageNumber];
			hackerTitle = new string[pageNumber];
			stealthTitle = new string[pageNumber];

			for (int i = 0; i < pageNumber; i++)
			{
				hackerTitle[i] = hackerTitlesCollection.translatedText[i];
				hackerText[i] = hackerTextCollection.translatedText[i];
				stealthTitle[i] = stealthTitlesCollection.translatedText[i];
				stealthText[i] = stealthTextCollection.translatedText[i];
			}
		}

		private void GetPlayers()
		{
			stealth = PlayerData.GetPlayerControllerByRole(NetPlayer.PCRole.Stealth);
			hacker = PlayerData.GetPlayerControllerByRole(NetPlayer.PCRole.Hacker);
		}

		private void CheckInput(PCController player)
		{
			inputName = player.inputHandler.helpController;
			// Help is read only while the popup is closed, and it opens only if the player has an
			// actions component that is not disabled.
			if (!m_isOpen && !string.IsNullOrEmpty(inputName) && Singleton<InputInterface>.instance.GetButtonDown(inputName))
			{
				if (player.actions && !player.actions.disabled)
				{
					m_isNotReady = true;
					AnimOpen();
					StartCoroutine(WaitReady());
					// The first opening starts at page 0; later openings resume on the page shown
					// last.
					if (m_currentPage == -1)
					{
						m_currentPage = 0;
					}
					ChangeText();
				}
			}
			else if (m_isOpen && !m_isNotReady)
			{
				inputName = player.inputHandler.use;
				if (!string.IsNullOrEmpty(inputName) && (Singleton<InputInterface>.instance.GetButtonDown(inputName) || Singleton<InputInterface>.instance.GetButtonDown(inputName)))
				{
					NextPage();
				}
				inputName = player.inputHandler.select;
				if (!string.IsNullOrEmpty(inputName) && Singleton<InputInterface>.instance.GetButtonDown(inputName))
				{
					AnimClose();
					hackerVideo.Stop();
					stealthVideo.Stop();
					if (firstActivation)
					{
						firstActivation = false;
						ObjectiveManager.instance.PrintObjective();
					}
				}
			}
		}

		// Update is called once per frame
		void Update()
		{
			// Controllers are looked up again until both exist and are distinct, and no input is
			// read in the frame of that lookup.
			if (!stealth || !hacker || stealth == hacker)
			{
				GetPlayers();
				return;
			}
			if (stealth && hacker && stealth.inputHandler && hacker.inputHandler)
			{
				if (PlayerData.IsLocalMultiplayer())
				{
					CheckInput(stealth);
					CheckInput(hacker);
				}
				else
				{
					// Outside local multiplayer, only player 1's buttons are read.
					CheckInput(PlayerData.GetPlayer1());
				}
			}
		}

		public void NextPage()
		{
			if (m_isOpen && !m_isNotReady)
			{
				// On the last page, use closes the popup instead of wrapping; with pageNumber 6, a
				// press on page 5 closes it.
				if (m_currentPage == pageNumber - 1)
				{
					AnimClose();
					hackerVideo.Stop();
					stealthVideo.Stop();
					if (firstActivation)
					{
						firstActivation = false;
						ObjectiveManager.instance.PrintObjective();
					}
				}
				else
				{
					PrintNextPage();
				}
			}
		}

		public void ChangeText()
		{
			// Each zone is updated only when its array has an entry for the page, otherwise it
			// keeps its previous content.
			if (hackerTextZone && hackerText != null && hackerText.Length > m_currentPage)
			{
				hackerTextZone.text = hackerText[m_currentPage];
			}
			if (stealthTextZone && stealthText != null && stealthText.Length > m_currentPage)
			{
				stealthTextZone.text = stealthText[m_currentPage];
			}
			if (hackerTitleZone && hackerTitle != null && hackerTitle.Length > m_currentPage)
			{
				hackerTitleZone.text = hackerTitle[m_currentPage];
			}
			if (stealthTitleZone && stealthTitle != null && stealthTitle.Length > m_currentPage)
			{
				stealthTitleZone.text = stealthTitle[m_currentPage];
			}

			// Video
			if (hackerVideo && hackerVideos != null && hackerVideos.Length > m_currentPage)
			{
				hackerVideo.Stop();
				hackerVideo.movie = hackerVideos[m_currentPage];
				hackerVideo.Play(true);
			}
			if (stealthVideo && stealthVideos != null && stealthVideos.Length > m_currentPage)
			{
				stealthVideo.Stop();
				stealthVideo.movie = stealthVideos[m_currentPage];
				stealthVideo.Play(true);
			}

			// The animator's Page value is one-based: page 0 sets Page to 1.
			AnimPage(m_currentPage + 1);
		}

		private void PrintNextPage()
		{
			// Wraps forward; with six pages, page 5 goes to 0. It only changes the index and fires
			// SwitchRight, and ChangeText is what refreshes the zones.
			if (m_currentPage == pageNumber - 1 || m_currentPage == -1)
			{
				m_currentPage = 0;
			}
			else
			{
				m_currentPage++;
			}
			AnimSwitchRight();
		}

		private void PrintPreviousPage()
		{
			if (m_currentPage == -1)
			{
				m_currentPage = 0;
			}
			else if (m_currentPage == 0)
			{
				// Wraps backward; with six pages, page 0 goes to 5.
				m_currentPage = pageNumber - 1;
			}
			else
			{
				m_currentPage--;
			}
			AnimSwitchLeft();
		}

		private void AnimOpen()
		{
			// The m_isOpen check keeps Open from being triggered again while the popup is already
			// open.
			if (tutoAnim != null && !m_isOpen)
			{
				m_isOpen = true;
				tutoAnim.SetTrigger("Open");
			}
		}

		private void AnimClose()
		{
			if (tutoAnim != null && m_isOpen)
			{
				m_isOpen = false;
				tutoAnim.SetTrigger("Close");
			}
		}

		private void AnimSwitchLeft()
		{
			if (tutoAnim != null)
			{
				tutoAnim.SetTrigger("SwitchLeft");
			}
		}

		private void AnimSwitchRight()
		{
			if (tutoAnim != null)
			{
				tutoAnim.SetTrigger("SwitchRight");
			}
		}

		private void AnimPage(int value)
		{
			if (tutoAnim != null)
			{
				tutoAnim.SetInteger("Page", value);
			}
		}
	}
}
