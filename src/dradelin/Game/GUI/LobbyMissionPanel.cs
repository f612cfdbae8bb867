/*
 * Manages the set of lobby chat windows. When the lobby starts it creates one LobbyMissionChat per
 * generic mission under parentGO, keeps only the first visible, and later adds story chats once
 * both players and their narrative characters are known. Mission selection events from the host
 * show the chat whose list position equals the selected id and hide the others. Stopping or
 * disabling the lobby destroys every chat and resets the counter, and Update keeps canOpenAnswer
 * false while any hidingGO object is active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using dradelin.Game.GUI;
using dradelin.Game.Networking;
using dradelin.Core;

namespace dradelin.Game.GUI
{
	[AddComponentMenu("xlDev/UI/HUD/LobbyMissionPanel")]
	public class LobbyMissionPanel : LobbyElement
	{
		[Header("Prefab and GameObject references")]
		public GameObject chatPrefab;
		public GameObject parentGO;
		public bool canOpenAnswer { get; set; }
		public GameObject[] hidingGO;
		List<LobbyMissionChat> chatPanels;
		/// <summary>
		/// Holds the number of generic chats after GenerateChats, then the index given to the next
		/// story chat; it is -1 when no chats exist.
		/// </summary>
		int m_chatNumber = -1;

		protected void Awake()
		{
			//Create events listener
			GUIEvents.LobbySelectMission += HandleSelectMission;

			canOpenAnswer = true;
		}

		void OnDestroy()
		{
			//Delete events listener
			GUIEvents.LobbySelectMission -= HandleSelectMission;

		}

		private void OnDisable()
		{
			OnLobbyStop();
		}

		/// <summary>
		/// canOpenAnswer is false while any listed object is active in the hierarchy; null entries
		/// are skipped, and an empty list leaves the flag unchanged.
		/// </summary>
		void Update()
		{
			if (hidingGO == null || hidingGO.Length < 1)
			{
				return;
			}

			foreach (GameObject panel in hidingGO)
			{
				if (panel == null)
				{
					continue;
				}
				if (panel.activeInHierarchy)
				{
					canOpenAnswer = false;
					return;
				}
			}

			canOpenAnswer = true;
		}

		/// <summary>
		/// Only host events count. Example: with three generic missions the story chats sit at
		/// positions 3 and 4, so selecting id 3 shows player 1's story chat.
		/// </summary>
		void HandleSelectMission(int id, bool isHost)
		{
			if (chatPanels == null || !isHost)
			{
				return;
			}

			for (int i = 0; i < chatPanels.Count; i++)
			{
				if (i == id)
				{
					chatPanels[i].gameObject.SetActive(true);
				}
				else
				{
					chatPanels[i].gameObject.SetActive(false);
				}
			}
		}

		public override void OnLobbyStart()
		{
			// Skipped while restarting, so neither the base lobby start nor chat generation runs
			// again.
			if (PlayerData.isRestarting)
			{
				return;
			}
			base.OnLobbyStart();

			GenerateChats();
		}

		public override void OnLobbyStop()
		{
			base.OnLobbyStop();

			m_chatNumber = -1;
			if (chatPanels != null)
			{
				// Removes from the end so earlier indices stay valid while the list shrinks.
				for (int i = chatPanels.Count - 1; i >= 0; --i)
				{
					GameObject go = chatPanels[i].gameObject;
					chatPanels.Remove(chatPanels[i]);
					GameObject.Destroy(go);
				}
				chatPanels.Clear();
			}
			chatPanels = null;
		}

		public void ForceCloseAllAnswerPanels()
		{
			if(chatPanels == null || chatPanels.Count < 1)
			{
				return;
			}

			foreach(LobbyMissionChat m in chatPanels)
			{
				if(m == null)
				{
					continue;
				}
				if (m.lobbyAnswerPanel)
				{
					m.lobbyAnswerPanel.OnClose();
					m.lobbyAnswerPanel.gameObject.SetActive(false);
				}
			}
		}

		void GenerateChats()
		{
			if (!lobbyRoot)
			{
				Debug.LogError("UI LOBBY NOT SET !");
				return;
			}

			if (parentGO == null || chatPrefab == null)
			{
				return;
			}

			// The chat count comes from genericMissionNumber; a chat past the end of
			// narrativeMissions gets a null mission, and InitChat logs an error for it.
			m_chatNumber = lobbyRoot.genericMissionNumber;

			chatPanels = new List<LobbyMissionChat>();
			chatPanels.Clear();

			for (int i = 0; i < m_chatNumber; i++)
			{
				GameObject bObject = InstantiateChatPrefab();

				if (bObject)
				{
					LobbyMissionChat chat = bObject.GetComponent<LobbyMissionChat>();
					if (chat)
					{
						chat.index = i;

						chat.InitChat(lobbyRoot.narrativeMissions.Count > i ? lobbyRoot.narrativeMissions[i] : null);

						chatPanels.Add(chat);


						if (i == 0)
						{
							chat.gameObject.SetActive(true);
						}
						else
						{
							chat.gameObject.SetActive(false);
						}
					}
				}
			}

			// This coroutine adds the story chats afterwards, so their indices follow the generic
			// ones.
			StartCoroutine(WaitForBothPlayers());
		}

		/// <summary>
		/// Appends a story chat at the next index. Inactive story chats are still created, so
		/// player 2's chat keeps the index after player 1's. A new chat stays visible only when the
		/// list already holds at most one panel.
		/// </summary>
		void InstantiateStoryChat(bool isP1, bool isActive)
		{
			LobbyMissionChat chat = InstantiateChatPrefab().GetComponent<LobbyMissionChat>();
			chat.index = m_chatNumber;
			m_chatNumber++;
			if (chatPanels.Count > 1)
			{
				chat.gameObject.SetActive(false);
			}
			chatPanels.Add(chat);

			if(!isActive)
			{ return; }

			if (isP1)
			{
				chat.SetLoc(true);
				chat.InitStoryMission(lobbyRoot.narrativeCharacterP1);
			}
			else
			{
				chat.SetLoc(false);
				chat.InitStoryMission(lobbyRoot.narrativeCharacterP2);
			}

		}

		GameObject InstantiateChatPrefab()
		{
			GameObject ro = GameObject.Instantiate(chatPrefab);
			ro.transform.SetParent(parentGO.transform, false);
			ro.transform.localScale = Vector3.one;
			return ro;
		}

		/// <summary>
		/// In a tutorial it waits 0.2 seconds and skips the checks on the other player. Otherwise
		/// it polls each frame until both selected characters exist, the lobby is ready and both
		/// narrative characters are set.
		/// </summary>
		IEnumerator WaitForBothPlayers()
		{
			if (PlayerAccount.IsTutorial())
			{
				yield return new WaitForSeconds(0.2f);
				OnBothPlayersReady();
				yield break;
			}

			while (PlayerAccount.GetSelectedCharacterLocal() == null || PlayerAccount.GetSelectedCharacterOther() == null || lobbyRoot == null || !lobbyRoot.lobbyReady)
			{
				yield return null;
			}

			while (lobbyRoot == null || lobbyRoot.narrativeCharacterP1 == null || lobbyRoot.narrativeCharacterP2 == null)
			{
				yield return null;
			}

			OnBothPlayersReady();

		}

		void OnBothPlayersReady()
		{
			// Story chats are skipped when the lobby disables them, except in a tutorial, where
			// only player 1's chat is made.
			if (lobbyRoot.disableStoryMission && !PlayerAccount.IsTutorial())
			{
				return;
			}

			//Player 1
			InstantiateStoryChat(true, StoryChatNeeded(true));

			if(!PlayerAccount.IsTutorial())
			{
				if (StoryChatNeeded(false))
				{
					//Player 2
					InstantiateStoryChat(false, true);
				}
				else
				{
					InstantiateStoryChat(false, false);
				}
			}

		}

		/// <summary>
		/// Player 1 means the host's character, so the local or the other selected character is
		/// checked depending on whether this client hosts; a story chat is needed when
		/// GetNextStoryCount returns 0.
		/// </summary>
		bool StoryChatNeeded(bool isP1)
		{
			if(isP1)
			{
				if (LocalPlayerIsLobbyHost() && PlayerAccount.GetNextStoryCount(PlayerAccount.GetSelectedCharacterLocal()) == 0)
				{
					return true;
				}

				if (!LocalPlayerIsLobbyHost() && PlayerAccount.GetNextStoryCount(PlayerAccount.GetSelectedCharacterOther()) == 0)
				{
					return true;
				}
			}
			else
			{
				if (LocalPlayerIsLobbyHost() && PlayerAccount.GetNextStoryCount(PlayerAccount.GetSelectedCharacterOther()) == 0)
				{
					return true;
				}

				if (!LocalPlayerIsLobbyHost() && PlayerAccount.GetNextStoryCount(PlayerAccount.GetSelectedCharacterLocal()) == 0)
				{
					return true;
				}
			}



			return false;
		}

	}
}
