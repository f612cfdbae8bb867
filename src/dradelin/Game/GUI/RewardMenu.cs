/*
 * Shows each player's newly unlocked skills as an end-of-round reward panel, or fires onMenuEnd
 * right away when there is nothing to show. Other code queues unlockable ids with AddToP1 and
 * AddToP2 before the menu is enabled. OnEnable hides every icon, fills one icon per queued id
 * through the ProgressionSettings lookup, and then clears the queues. A coroutine reveals the
 * filled icons one at a time with a sound. Each icon is tinted by the kind of skill it shows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using dradelin.Core;
using dradelin.Game.Skills;
using dradelin.Game.Progression;

namespace dradelin.Game.GUI
{
	[AddComponentMenu("xlDev/UI/Menu/RewardMenu")]
	public class RewardMenu : MonoBehaviour
	{
		public GameObject ProgressionPrefab;
		/// <summary>
		/// Seconds between one icon being revealed and the next.
		/// </summary>
		public float delayBetweenIcon = 1f;
		public UnityEngine.Events.UnityEvent onMenuEnd;

		public GameObject	 	parentGOP1;
		public GameObject	 	parentGOP2;
		public List<RewardMenuButton> m_skillIconsP1;
		public List<RewardMenuButton> m_skillIconsP2;
		public TriggerOnAction		enableSound;
		public TriggerOnAction		iconSound;
		
		public Color			  passiveSkillColorBG;
		public Color			  passiveSkillColorGrad;
		public Color			  activeSkillColorBG;
		public Color			  activeSkillColorGrad;
		public Color			  hackerSkillColorBG ;
		public Color			  hackerSkillColorGrad ;
		public Color			  stealthSkillColorBG ;
		public Color			  stealthSkillColorGrad ;

		public Text player1Name;
		public Text player2Name;

		ProgressionSettings m_progressionSettings;

		/// <summary>
		/// Ids waiting to be shown, in order; index i of a list is drawn on icon i of the matching
		/// player's list.
		/// </summary>
		private List<int> toUnlockP1 = new List<int>();
		private List<int> toUnlockP2 = new List<int>();

        public RewardMenu() { }

		void Start()
		{
		if (ProgressionPrefab)
				m_progressionSettings = ProgressionPrefab.GetComponent<ProgressionSettings>();
		}

		void OnEnable()
		{
			// Unity runs OnEnable before Start on first activation, so the settings are fetched
			// here as well, or the first showing would find none and skip both panels.
			if (ProgressionPrefab)
				m_progressionSettings = ProgressionPrefab.GetComponent<ProgressionSettings>();


			foreach (RewardMenuButton it in m_skillIconsP1)
			{
				if (it)
					it.gameObject.SetActive(false);
			}
			foreach (RewardMenuButton it in m_skillIconsP2)
			{
				if (it)
					it.gameObject.SetActive (false);
			}


            // With nothing queued for either player, the menu ends at once.
            if ((toUnlockP1?.Count ?? 0) == 0 && (toUnlockP2?.Count ?? 0) == 0)
            {
                OnMenuEndEvent();
            }
            else
            {
                ShowUnlockables();
                // The queues are replaced with new lists rather than cleared, so the reveal
                // coroutines started just above keep their own lists intact.
                toUnlockP1 = new List<int>();
                toUnlockP2 = new List<int>();
            }

			if (enableSound)
				enableSound.Play(enableSound.gameObject);
	
			// Local multiplayer shows only the character name; otherwise the account username
			// follows in brackets, e.g. "Name (user)".
			if (player1Name)
			player1Name.text = PlayerData.IsLocalMultiplayer()? PlayerAccount.GetSelectedCharacterLocal ().name : 
				string.Format("{0} ({1})",PlayerAccount.GetSelectedCharacterLocal ().name, Singleton<PlayerAccount>.instance.localUsername);

			if (player2Name)
			player2Name.text = PlayerData.IsLocalMultiplayer()? PlayerAccount.GetSelectedCharacterOther ().name : 
				string.Format("{0} ({1})",PlayerAccount.GetSelectedCharacterOther ().name, Singleton<PlayerAccount>.instance.otherUsername);
		}

		/// <returns>Wether or not there are any unlockable skills to print.</returns>
		public bool HasSkillToPrint()
		{
            // Outside local multiplayer only player 1's queue counts; in local multiplayer either
            // queue being non-empty is enough.
            if (!PlayerData.IsLocalMultiplayer())
            {
                if ((toUnlockP1?.Count ?? 0) == 0)
                {
                    return false;
                }
            }
            else if ((toUnlockP1?.Count ?? 0) == 0 && (toUnlockP2?.Count ?? 0) == 0)
			{
				return false;
			}



			return true;
		}

        public void AddToP1(int id)
        {
            // Negative ids are dropped; duplicates are kept and each takes an icon.
            if (id < 0)
                return;

            if (toUnlockP1 == null)
                toUnlockP1 = new List<int>();
            toUnlockP1.Add(id);
        }

        public void AddToP2(int id)
        {
            if (id < 0)
                return;

            if (toUnlockP2 == null)
                toUnlockP2 = new List<int>();
            toUnlockP2.Add(id);
        }

		/// <summary>
		/// P2 is shown in local multiplayer only, and never in the tutorial.
		/// </summary>
		public void ShowUnlockables()
		{
			if (toUnlockP1 != null && toUnlockP1.Count > 0)
			{

				ShowUnlockablesP1(toUnlockP1);
			}
			// Player 2's panel is opened even with an empty queue, since ShowUnlockablesP2
			// activates its parent before checking the list.
			if (PlayerData.IsLocalMultiplayer() && !PlayerAccount.IsTutorial())
			{
				ShowUnlockablesP2(toUnlockP2);
			}


		}

		public void ShowUnlockablesP1(List<int> listToUnlock)
		{
			
			// Without the settings or the panel root, nothing is shown, not even the empty panel.
			if (!m_progressionSettings || !parentGOP1)
				return;

			parentGOP1.SetActive(true);
			if (listToUnlock == null || listToUnlock.Count < 1)
			{
				return;
			}


			for (int i = 0; i < listToUnlock.Count; i++)
			{
				IUnlockable unlockable = m_progressionSettings.GetUnlockableFromID(listToUnlock[i]);
				// An id the settings cannot resolve leaves that icon's data as it was.
				if (unlockable == null)
					continue;

				// Ids beyond the number of icons are not displayed.
				if (m_skillIconsP1 != null && m_skillIconsP1.Count > i)
				{
					SetIconData(m_skillIconsP1[i], unlockable);
				}
			}

			StartCoroutine (EnableIconRoutine (listToUnlock, m_skillIconsP1));

			
		}

		/// <summary>
		/// With 3 ids and a delay of 1, icons appear at about 0, 1 and 2 seconds; past the last
		/// icon the loop ends without waiting.
		/// </summary>
		IEnumerator<WaitForSeconds> EnableIconRoutine(List<int> listToUnlock, List<RewardMenuButton> playerList)
		{
			for (int i = 0; i < listToUnlock.Count; i++)
			{
				if (playerList != null && playerList.Count > i)
				{
					playerList[i].gameObject.SetActive(true);
					if (iconSound)
						iconSound.Play(iconSound.gameObject);
					yield return new WaitForSeconds(delayBetweenIcon);
				}
			}
		}

		private void ShowUnlockablesP2(List<int> listToUnlock)
		{
			if (!m_progressionSettings || !parentGOP2)
				return;

			parentGOP2.SetActive(true);

			if (listToUnlock == null || listToUnlock.Count < 1)
			{
				return;
			}


			for (int i = 0; i < listToUnlock.Count; i++)
			{
				IUnlockable unlockable = m_progressionSettings.GetUnlockableFromID(listToUnlock[i]);
				if (unlockable == null)
					continue;

				if (m_skillIconsP2 != null && m_skillIconsP2.Count > i)
				{
					SetIconData(m_skillIconsP2[i], unlockable);
				}

			}
			StartCoroutine (EnableIconRoutine (listToUnlock, m_skillIconsP2));

			
		}

		void SetIconData(RewardMenuButton icon, IUnlockable unlock)
		{
			if (icon == null || unlock == null)
				return;

			if (icon.icon)
				icon.icon.sprite = unlock.GetIcon();

			if (icon.text)
				icon.text.text = unlock.GetName();


			GetUnlockableColor (icon, unlock);

		}


		void GetUnlockableColor(RewardMenuButton icon, IUnlockable unlock)
		{
			if (icon == null || unlock == null)
				return;
			
			// Unlockables that carry no SkillBase keep the icon's current colours.
			SkillBase skill = unlock.GetGameObject().GetComponent<SkillBase>();
			if (!skill)
				return;

			// Passive skills are tinted by actor type: hacker, stealth, or the general passive
			// colours for any other type; active skills get their own pair.
			if (skill is PassiveSkill)
			{
				if ((skill as PassiveSkill).actorType == PassiveSkill.ActorType.Hacker)
				{
					icon.SetColor(hackerSkillColorBG, hackerSkillColorGrad);
				}
				else if ((skill as PassiveSkill).actorType == PassiveSkill.ActorType.Stealth)
				{
					icon.SetColor(stealthSkillColorBG, stealthSkillColorGrad);
				}
				else
				{
					icon.SetColor(passiveSkillColorBG, passiveSkillColorGrad);
				}

			}
			else if (skill is ActiveSkill)
			{
				icon.SetColor(activeSkillColorBG, activeSkillColorGrad);
			}
		}
		public void OnMenuEndEvent()
		{
			if (onMenuEnd != null)
				onMenuEnd.Invoke();
		}
	}
}
