/*
 * Lists matches from NetManager's matchmaker and keeps one GameMatch UI item per listed match.
 * Enabling the component subscribes to NetMatch.onListNetMatch and requests a list. OnMatchList
 * passes each response to NetManager, resizes the item pool to NetManager.matches, and rewrites
 * every item's fields in order. The selection set through SelectGameMatch is what Join uses.
 * Create and DestroyMatch forward to NetManager, and disabling the component unsubscribes and
 * destroys all items.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Networking;
using dradelin.Engine.Networking;
using dradelin.Engine.Networking.Match;
using System.Collections.Generic;

namespace dradelin.Game.Networking {

    [AddComponentMenu("evlaVex/Networking/ServerBrowser")]
    public class ServerBrowser : MonoBehaviour
    {
        #region Members

        public GameObject   prefabUIMatchItem;
        protected GameMatch m_selectedGameMatch;
        protected Coroutine m_coList;
        /// <summary>
        /// This pool of instantiated items is reused across list responses: item i always shows
        /// match i.
        /// </summary>
        protected List<GameMatch> m_uiMatchItems = new List<GameMatch>(64);

        #endregion

        #region Methods

        protected void Awake() 
        {
        }

        protected void OnDestroy()
        {
        }

        public void SelectGameMatch(GameMatch selected)
        {
            if (selected == null)
                return;

            m_selectedGameMatch = selected;
        }

        public void UnselectGameMatch(GameMatch gameMatch)
        {
            if (gameMatch == null)
                return;

            // The selection is cleared only when the given item is the current one, so unselecting
            // another item keeps it.
            if (m_selectedGameMatch == gameMatch)
                m_selectedGameMatch = null;
        }

        /// <summary>
        /// This issues one request and ends. The matches arrive later through the onListNetMatch
        /// event, not from this coroutine.
        /// </summary>
        IEnumerator List()
        {
            if ((NetManager.instance != null) && (NetManager.instance.netMatchMaker != null))
                NetManager.instance.netMatchMaker.ListMatches(new ListNetMatchRequest(), null);


            yield break;
        }

		protected IEnumerator FetchIpAndCreateMatch()
		{
			// NetManager's enumerator is returned here so that Create can run it as a coroutine
			// owned by this component.
			return NetManager.instance.FetchIpAndCreateMatch ();
		}

        public void Create()
        {
			StartCoroutine(FetchIpAndCreateMatch());
        }

        public void DestroyMatch()
        {
            if ((NetManager.instance != null))
            {
                NetManager.instance.DestroyMatch(NetManager.instance.OnMatchDestroy);
            }
        }

        public void Join()
        {
            if (m_selectedGameMatch == null)
                return;

            StartCoroutine(NetManager.instance.JoinMatch(m_selectedGameMatch));
        }

        protected void OnEnable()
        {
            NetMatch.onListNetMatch += OnMatchList;
            m_coList = StartCoroutine(List());
        }

        protected void OnDisable()
        {
            NetMatch.onListNetMatch -= OnMatchList;
            if (m_coList != null)
            {
                StopCoroutine(m_coList);
                m_coList = null;
            }

            m_selectedGameMatch = null;
            foreach (GameMatch item in m_uiMatchItems)
            {
                Destroy(item.gameObject);
            }
            m_uiMatchItems.Clear();


        }

        private void OnMatchList(ListNetMatchResponse matchList)
        {
            NetManager.instance.OnMatchList(matchList);
            // For example, 5 items and 3 matches give diff -2, so items 3 and 4 are destroyed and
            // removed. With 2 items and 5 matches, 3 new items are made.
            int diff = NetManager.instance.matches.Count - m_uiMatchItems.Count;
            if (diff < 0)
            {
                for (int i = NetManager.instance.matches.Count; i < m_uiMatchItems.Count; i++)
                {
                    Destroy(m_uiMatchItems[i].gameObject);
                }
                m_uiMatchItems.RemoveRange(NetManager.instance.matches.Count, Mathf.Abs(diff));
            }
            if (diff > 0)
            {
                for (int i = 0; i < diff; i++)
                {
                    GameObject uiMatchItem = GameObject.Instantiate(prefabUIMatchItem);
                    uiMatchItem.transform.SetParent(transform);
                    // After reparenting, depth is reset to 0 and scale to 1 so that the item sits
                    // flat in the list.
                    uiMatchItem.transform.localPosition = new Vector3(uiMatchItem.transform.localPosition.x, uiMatchItem.transform.localPosition.y, 0);
                    uiMatchItem.transform.localScale = Vector3.one;

                    GameMatch gameMatch = uiMatchItem.GetComponent<GameMatch>();
                    // An instance is pooled only if the prefab carries GameMatch; otherwise it
                    // stays parented here but is never updated.
                    if (gameMatch)
                    {
                        m_uiMatchItems.Add(gameMatch);
                    }

                    // This gives UI focus to the first item created while the pool is empty.
                    if (m_uiMatchItems.Count == 1)
                    {
                        uiMatchItem.GetComponent<Button>().Select();
                    }
                }
            }


            // The pool is walked in step with the matches, one item per index. Every item gets the
            // same fixed PlayerName.
            var iMatch = m_uiMatchItems.GetEnumerator();
            foreach (var match in NetManager.instance.matches)
            {
                iMatch.MoveNext();
                var gMatch = iMatch.Current;

                gMatch.networkId = (ulong)match.networkId;
                gMatch.GameName = match.name;
                gMatch.PlayerName = "Anonymeow";
            }
        }

        #endregion
    }
}
