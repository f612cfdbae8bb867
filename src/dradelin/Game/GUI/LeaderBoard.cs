/*
 * Drives a tabbed leaderboard menu. Enabling it builds the list of boards switched on in the
 * inspector and opens one. Each fill clears the rows and then either asks the match server for one
 * page of scores or, when offline, reads scores saved in PlayerPrefs. Server replies arrive
 * through the On...Scores callbacks. These rebuild rows from prefabs under contentGO, fill the
 * player's own bottom line and decide whether a further page exists. The show, fill, paging and
 * callback methods share the paging state (_page, _lastPage, _loading) and currentBoard, so the
 * paging buttons only act once a board has been shown. The OFFLINE region keeps a score-sorted
 * list of entries, saves it as JSON and highlights the entry added last.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/Menu/LeaderBoard")]
    public class LeaderBoard : MonoBehaviour
    {
        public Button backButton;
        public UIMenuInput menuInput;
        public LeaderBoardEntryUI selfScoreUI;
        public string fileName = "LeaderBoard";

        /// <summary>
        /// Wrapper that JsonUtility can serialise, since it cannot serialise a bare list at top
        /// level. AddEntry saves it under the PlayerPrefs key "LeaderBoard" and LoadEntries reads
        /// it back.
        /// </summary>
        [System.Serializable]
        public class LeaderBoardEntries
        {
            /// <summary>
            /// The field name is the JSON key in the saved string, so renaming it makes previously
            /// saved scores load as an empty list.
            /// </summary>
            public List<ScoreEntry> ScoreEntry = new List<ScoreEntry>();
        }

        [System.Serializable]
        public class ScoreEntry
        {
            /// <summary>
            /// Kept as text but must hold an integer: ReorderEntryList sorts with int.Parse, which
            /// throws on anything else, including the empty default.
            /// </summary>
            public string Score = string.Empty;
            public string LocalPlayerName = string.Empty;
            public string otherPlayerName = string.Empty;

            public ScoreEntry(string score, string localPName, string otherPName)
            {
                Score = score;
                LocalPlayerName = localPName;
                otherPlayerName = otherPName;
            }
        }

        public LeaderBoardEntries leaderBoardEntries = new LeaderBoardEntries();
        public List<LeaderBoardEntryUI> entriesUI = new List<LeaderBoardEntryUI>();
        
        public GameObject WorldEntryLinePrefab;
        public GameObject MapEntryLinePrefab;
        public GameObject bestByMapEntryLinePrefab;
        public GameObject personalEntryLinePrefab;
        public GameObject contentGO;

        /// <summary>
        /// Entry created by the latest AddEntry; it is found again by reference after sorting.
        /// </summary>
        private ScoreEntry m_currentEntry = null;
        /// <summary>
        /// One-based rank of that entry in the sorted list, or -1 when there is none; AddUIEntry
        /// highlights the row whose index equals it.
        /// </summary>
        private int m_currentIndex = -1;

        /// <summary>
        /// Zero-based page number sent to the server; OnEnable and Show reset it to 0.
        /// </summary>
        int _page;
        /// <summary>
        /// True when the shown page is the final one, which stops NextPage. Fill clears it, and the
        /// score callbacks or the offline branch set it again.
        /// </summary>
        bool _lastPage = true;
        /// <summary>
        /// Set while a server request is pending and cleared in each callback; the paging methods
        /// ignore clicks meanwhile.
        /// </summary>
        bool _loading;

        /// <summary>
        /// Board kinds in the fixed order OnEnable adds them, which is also the order NextBoard and
        /// PreviousBoard cycle through.
        /// </summary>
        public enum Board
        {
            World,
            Map,
            BestByMap,
            Personal,
            MaxBoard
        }

        public bool worldScores;

        public bool mapScores;
        public bool bestByMapScores;

        public bool personalScores;

        public GameObject worldPage;
        public GameObject worldFirstLine;
        public GameObject worldBottomLine;

        public GameObject mapPage;
        public GameObject mapFirstLine;
        public GameObject mapBottomLine;

        public GameObject bestByMapPage;
        public GameObject bestByMapFirstLine;
        public GameObject bestByMapBottomLine;

        public GameObject personalPage;
        public GameObject personalFirstLine;
        public GameObject personalBottomLine;

        public GameObject refresher;

        public GameObject l1;
        public GameObject r1;

        /// <summary>
        /// Only the boards whose flag is set, rebuilt on every enable.
        /// </summary>
        public List<Board> boards;
        /// <summary>
        /// Index into boards, not an enum value. The callbacks compare against it to drop replies
        /// for a board the user has already left.
        /// </summary>
        int currentBoard;

        private void Awake()
        {
            Debug.Log("instance");
        }

        /// <summary>
        /// Registers the back button with the menu input's B-button list, and OnDisable removes it
        /// again. Then shows only the tabs whose flags are set and opens a first board, preferring
        /// Map, then World, BestByMap and Personal.
        /// </summary>
        void OnEnable()
        {
            _page = 0;
            if (menuInput && backButton)
            {
                menuInput.BButtonList.Add(backButton);
            }

            worldPage.SetActive(worldScores);
            mapPage.SetActive(mapScores);
            bestByMapPage.SetActive(bestByMapScores);
            personalPage.SetActive(personalScores);

            boards = new List<Board>();
            if (worldScores)
                boards.Add(Board.World);
            if (mapScores)
                boards.Add(Board.Map);
            if (bestByMapScores)
                boards.Add(Board.BestByMap);
            if (personalScores)
                boards.Add(Board.Personal);

            // The board-switch hints hide when there is nothing to switch to. Example: only
            // mapScores set gives boards = [Map], count 1, so both are hidden.
            l1.SetActive(boards.Count > 1);
            r1.SetActive(boards.Count > 1);

            // Resets each tab's animator to its normal state, whether or not the tab is shown.
            worldPage.GetComponent<Animator>().SetTrigger("Normal");
            mapPage.GetComponent<Animator>().SetTrigger("Normal");
            bestByMapPage.GetComponent<Animator>().SetTrigger("Normal");
            personalPage.GetComponent<Animator>().SetTrigger("Normal");

            if (mapScores)
            {
                ShowMap();
            }
            else if (worldScores)
            {
                ShowWorld();
            }
            else if (bestByMapScores)
            {
                ShowbestByMapScores();
            }
            else if (personalScores)
            {
                ShowPersonal();
            }
        }

        void OnDisable()
        {
            if (menuInput && backButton)
            {
                menuInput.BButtonList.Remove(backButton);
            }

            // Destroys the row objects so the next enable starts from an empty list.
            RemoveEntries();
        }

        /// <summary>
        /// Changes the Button's normal-state trigger name and also fires it. When the Button's
        /// transitions later return to normal, the selected tab goes back to its pressed look
        /// instead of the plain one.
        /// </summary>
        void SetNormalTrigger(GameObject anObject, string state)
        {
            anObject.GetComponent<Button>().animationTriggers.normalTrigger = state;
            anObject.GetComponent<Animator>().SetTrigger(anObject.GetComponent<Button>().animationTriggers.normalTrigger);
        }

        /// <summary>
        /// Switches to a board. It resets to the first page, marks that tab pressed and the others
        /// normal, and shows only its header line. Every bottom line stays hidden until a reply
        /// fills it, and then the data is requested.
        /// </summary>
        public void Show(Board board)
        {
            _page = 0;
            // With boards = [World, Personal], Show(Board.Personal) sets currentBoard to 1, its
            // position among the enabled boards.
            currentBoard = boards.IndexOf(board);
            SetNormalTrigger(worldPage, board == Board.World ? "Pressed" : "Normal");
            SetNormalTrigger(mapPage, board == Board.Map ? "Pressed" : "Normal");
            SetNormalTrigger(bestByMapPage, board == Board.BestByMap ? "Pressed" : "Normal");
            SetNormalTrigger(personalPage, board == Board.Personal ? "Pressed" : "Normal");

            worldFirstLine.SetActive(board == Board.World);
            worldBottomLine.SetActive(false);

            mapFirstLine.SetActive(board == Board.Map);
            mapBottomLine.SetActive(false);

            bestByMapFirstLine.SetActive(board == Board.BestByMap);
            bestByMapBottomLine.SetActive(false);

            personalFirstLine.SetActive(board == Board.Personal);
            personalBottomLine.SetActive(false);


            Fill(board);
        }

        /// <summary>
        /// Clears the rows and shows the refresher as a loading marker. It then either fills from
        /// local storage at once or sends one server request whose callback finishes the job.
        /// </summary>
        void Fill(Board board)
        {
            _lastPage = false;
            if (refresher)
                refresher.SetActive(true);
            RemoveEntries();
            // Offline there is no match server to ask: every board shows the scores kept on this
            // machine, on one page.
            if (dradelin.Game.Networking.NetManager.instance.offline)
            {
                LoadEntries();
                PrintEntries();
                _lastPage = true;
                if (refresher)
                    refresher.SetActive(false);
                return;
            }
            switch (board)
            {
                case Board.World:
                    {
                        _loading = true;
                        dradelin.Game.Networking.NetManager.instance.netMatchMaker.WorldScores(false, _page, OnWorldScores);
                    }
                    break;
                case Board.Map:
                    {
                        _loading = true;
                        // Map scores are requested for the procedural seed currently held in
                        // PlayerData.
                        dradelin.Game.Networking.NetManager.instance.netMatchMaker.MapScores(Core.Singleton<PlayerData>.instance.currentProceduralSeed, _page, OnMapScores);
                    }
                    break;
                case Board.BestByMap:
                    {

                    }
                    break;
                case Board.Personal:
                    {
                        _loading = true;
                        dradelin.Game.Networking.NetManager.instance.netMatchMaker.PersonalScores(_page, OnPersonalScores);
                    }
                    break;
            }
        }

        public void NextBoard()
        {
            // Wraps past the last enabled board back to the first: with 3 boards, index 2 becomes
            // (2+1)%3 = 0.
            currentBoard = (currentBoard + 1) % boards.Count;
            Show(boards[currentBoard]);
        }

        public void PreviousBoard()
        {
            // Wraps from the first board back to the last one.
            currentBoard = (currentBoard == 0) ? boards.Count - 1 : currentBoard - 1;
            Show(boards[currentBoard]);
        }

        public void NextPage()
        {
            if (_loading)
                return;

            // Moves on only when the last reply reported a further page; Refresh then refills the
            // current board with the new _page.
            if (!_lastPage)
            {
                _page++;
                Refresh();
            }
        }

        public void PreviousPage()
        {
            if (_loading)
                return;

            // Never goes below page 0.
            if (_page > 0)
            {
                _page--;
                Refresh();
            }
        }

        public void TopPage()
        {
            if (_loading)
                return;

            // Skips the request when already on the first page.
            if (_page != 0)
            {
                _page = 0;
                Refresh();
            }
        }

        /// <summary>
        /// Builds one world row from its prefab under contentGO, or under this object when none is
        /// set. The row is kept in entriesUI so that RemoveEntries can destroy it.
        /// </summary>
        void AddWorldEntry(dradelin.Engine.Networking.WorldLeaderboard.WorldLine line, int playerRank)
        {

            var entry = Instantiate(WorldEntryLinePrefab) as GameObject;
            var lbeUI = entry.GetComponent<LeaderBoardEntryUI>();

            // SetParent keeps the world transform by default, so the scale is reset to one and z
            // to 0 to keep the row flat in the parent's space.
            entry.transform.SetParent(contentGO ? contentGO.transform : this.transform);
            entry.transform.localScale = Vector3.one;
            entry.transform.localPosition = new Vector3(entry.transform.localPosition.x, entry.transform.localPosition.y, 0);
            lbeUI.SetWorldLine(line);

            this.entriesUI.Add(lbeUI);
            // The rank colours and animation are applied a frame later by this coroutine, which
            // runs on this component rather than on the new row.
            StartCoroutine(lbeUI.WaitBeforeSetValues(line.rank));

        }

        /// <summary>
        /// Personal rows get no rank-colouring pass here, so they keep the prefab's colours.
        /// </summary>
        void AddPersonalEntry(dradelin.Engine.Networking.PersonalLeaderboard.PersonalLine line)
        {

            var entry = Instantiate(personalEntryLinePrefab) as GameObject;
            var lbeUI = entry.GetComponent<LeaderBoardEntryUI>();

            entry.transform.SetParent(contentGO ? contentGO.transform : this.transform);
            entry.transform.localScale = Vector3.one;
            entry.transform.localPosition = new Vector3(entry.transform.localPosition.x, entry.transform.localPosition.y, 0);
            lbeUI.SetPersonalLine(line);

            this.entriesUI.Add(lbeUI);

        }

        void AddMapEntry(dradelin.Engine.Networking.MapLeaderboard.MapLine line)
        {

            var entry = Instantiate(MapEntryLinePrefab) as GameObject;
            var lbeUI = entry.GetComponent<LeaderBoardEntryUI>();

            entry.transform.SetParent(contentGO ? contentGO.transform : this.transform);
            entry.transform.localScale = Vector3.one;
            entry.transform.localPosition = new Vector3(entry.transform.localPosition.x, entry.transform.localPosition.y, 0);
            lbeUI.SetMapLine(line);

            this.entriesUI.Add(lbeUI);
            StartCoroutine(lbeUI.WaitBeforeSetValues(line.rank));
        }

        /// <summary>
        /// Server reply for the world board. _loading is cleared even when the reply is dropped, so
        /// paging works again after a board switch.
        /// </summary>
        void OnWorldScores( dradelin.Engine.Networking.WorldLeaderboard leaderboard )
        {
            _loading = false;

            Debug.Log("Leaderboard[" + leaderboard + "]");

            // A reply for a board the user has already left is ignored.
            if (boards[currentBoard] == Board.World)
            {
                RemoveEntries();

                // At most 20 rows are shown, however many lines arrive.
                for (int i = 0; i < 20 && i < leaderboard.lines.Length; ++i)
                {
                    AddWorldEntry(leaderboard.lines[i], leaderboard.personal.rank);
                }

                // A 21st line marks a further page: 21 or more lines leave NextPage working, while
                // 15 lines make this the last page.
                _lastPage = leaderboard.lines.Length < 21;

                // The player's own line is shown only when it carries a team name, but it is
                // filled either way.
                worldBottomLine.SetActive(leaderboard.personal.team != string.Empty);
                worldBottomLine.GetComponent<LeaderBoardEntryUI>().SetWorldLine(leaderboard.personal);

                if (refresher)
                    refresher.SetActive(false);
            }
        }

        public void ShowWorld()
        {
            Show(Board.World);
        }

        /// <summary>
        /// Same flow as OnWorldScores, using map rows and the map bottom line.
        /// </summary>
        void OnMapScores( dradelin.Engine.Networking.MapLeaderboard leaderboard )
        {
            _loading = false;

            Debug.Log("Leaderboard[" + leaderboard + "]");

            if (boards[currentBoard] == Board.Map)
            {
                RemoveEntries();

                for (int i = 0; i < 20 && i < leaderboard.lines.Length; ++i)
                {
                    AddMapEntry(leaderboard.lines[i]);
                }

                _lastPage = leaderboard.lines.Length < 21;

                mapBottomLine.SetActive(leaderboard.personal.team != string.Empty);
                mapBottomLine.GetComponent<LeaderBoardEntryUI>().SetMapLine(leaderboard.personal);

                if (refresher)
                    refresher.SetActive(false);
            }
        }

        public void ShowMap()
        {
            Show(Board.Map);
        }

        public void ShowbestByMapScores()
        {
            Show(Board.BestByMap);
        }

        /// <summary>
        /// Same flow as OnWorldScores, using personal rows and the personal bottom line.
        /// </summary>
        void OnPersonalScores(dradelin.Engine.Networking.PersonalLeaderboard leaderboard)
        {
            _loading = false;

            Debug.Log("Leaderboard[" + leaderboard + "]");

            if (boards[currentBoard] == Board.Personal)
            {
                RemoveEntries();

                for (int i = 0; i < 20 && i < leaderboard.lines.Length; ++i)
                {
                    AddPersonalEntry(leaderboard.lines[i]);
                }

                _lastPage = leaderboard.lines.Length < 21;

                personalBottomLine.SetActive(leaderboard.personal.team != string.Empty);
                personalBottomLine.GetComponent<LeaderBoardEntryUI>().SetPersonalLine(leaderboard.personal);

                if (refresher)
                    refresher.SetActive(false);
            }
        }

        public void ShowPersonal()
        {
            Show(Board.Personal);
        }

        /// <summary>
        /// Refills the current board at the current _page; unlike Show, Fill does not reset _page.
        /// </summary>
        public void Refresh()
        {
            Fill(boards[currentBoard]);
        }

        #region OFFLINE

        /// <summary>
        /// Records a local score. When offline it first reloads the saved list, so the new entry
        /// joins it. It then adds the entry, sorts by score descending, stores the new entry's
        /// one-based rank and shows it in selfScoreUI. Example: saved scores 80 and 50, adding 60,
        /// gives 80, 60, 50 and m_currentIndex 2. The list is saved back only when offline; online
        /// the entry stays in memory only.
        /// </summary>
        public void AddEntry(string score, string localPName, string otherPName)
        {
            if( dradelin.Game.Networking.NetManager.instance.offline )
            {
                LoadEntries();
            }

            m_currentIndex = -1;
            m_currentEntry = new ScoreEntry(score, localPName, otherPName);
            leaderBoardEntries.ScoreEntry.Add(m_currentEntry);
            ReorderEntryList();
            // FindIndex compares by reference, so an equal older score is never taken for the new
            // entry. LINQ ordering is stable, so the new entry ends up after older equal scores.
            m_currentIndex = leaderBoardEntries.ScoreEntry.FindIndex(a => a == m_currentEntry) + 1;
            // set current score entry
            if( selfScoreUI )
            {
                selfScoreUI.gameObject.SetActive(true);
                selfScoreUI.enabled = true;
                // Passing true marks this row as the player's own, so it takes the local-player
                // colours every frame.
                selfScoreUI.SetEntry(m_currentEntry, leaderBoardEntries.ScoreEntry.FindIndex(a => a == m_currentEntry) + 1, true);
            }
            
            if( dradelin.Game.Networking.NetManager.instance.offline )
                PlayerPrefs.SetString("LeaderBoard", JsonUtility.ToJson(leaderBoardEntries));
        }

        /// <summary>
        /// Replaces the in-memory list with the saved one; with no saved key the current list is
        /// kept.
        /// </summary>
        void LoadEntries()
        {
            if (PlayerPrefs.HasKey("LeaderBoard"))
            {
                leaderBoardEntries = JsonUtility.FromJson<LeaderBoardEntries>(PlayerPrefs.GetString("LeaderBoard"));
            }
        }

        /// <summary>
        /// Builds one offline row from the world-row prefab. index is the one-based rank, and the
        /// row is highlighted when it equals m_currentIndex.
        /// </summary>
        public void AddUIEntry(ScoreEntry scoreEntry, int index)
        {
            if (scoreEntry == null)
                return;

            var entry = Instantiate(WorldEntryLinePrefab);
            if (!entry)
                return;

            var leaderBoardE = entry.GetComponent<LeaderBoardEntryUI>();
            if (entriesUI == null)
                return;

            entry.transform.SetParent(contentGO ? contentGO.transform : this.transform);
            entry.transform.localScale = Vector3.one;
            entry.transform.localPosition = new Vector3(entry.transform.localPosition.x, entry.transform.localPosition.y, 0);
            leaderBoardE.SetEntry(scoreEntry, index, m_currentIndex == index);

            this.entriesUI.Add(leaderBoardE);
        }

        public void RemoveEntry()
        {

        }

        /// <summary>
        /// Sorts by the integer value of Score, highest first; a Score that is not an integer makes
        /// int.Parse throw.
        /// </summary>
        void ReorderEntryList()
        {
            if (leaderBoardEntries == null
                || leaderBoardEntries.ScoreEntry == null
                || leaderBoardEntries.ScoreEntry.Count < 1)
                return;

            leaderBoardEntries.ScoreEntry = (from o in leaderBoardEntries.ScoreEntry
                                             orderby int.Parse(o.Score) descending
                                             select o).ToList();
        }

        /// <summary>
        /// Shows every saved entry on one page in score order. Does nothing without the row prefab,
        /// a content parent or at least one entry.
        /// </summary>
        public void PrintEntries()
        {
            if (!WorldEntryLinePrefab
                || !contentGO
                || leaderBoardEntries == null
                || leaderBoardEntries.ScoreEntry == null
                || leaderBoardEntries.ScoreEntry.Count < 1)
                return;

            ReorderEntryList();
            for (int i = 0; i < leaderBoardEntries.ScoreEntry.Count; ++i)
            {
                AddUIEntry(leaderBoardEntries.ScoreEntry[i], i + 1);
            }
        }

        /// <summary>
        /// Destroys all row objects and empties entriesUI.
        /// </summary>
        public void RemoveEntries()
        {
            if (entriesUI == null
                || entriesUI.Count < 1)
                return;

            // Walks backwards so RemoveAt does not shift entries not yet visited. Rows already
            // destroyed elsewhere compare as null in Unity and are just dropped from the list.
            for ( int i = entriesUI.Count - 1; i >= 0 ; --i )
            {
                if (entriesUI[i] != null
                    && entriesUI[i].gameObject)
                    Destroy(entriesUI[i].gameObject);
                entriesUI.RemoveAt(i);
            }
        }

        /// <summary>
        /// Deletes only the saved list in PlayerPrefs; the in-memory list and the rows on screen
        /// stay as they are.
        /// </summary>
        public void ClearLocalLeaderboard()
        {
            PlayerPrefs.DeleteKey("LeaderBoard");
        }

        #endregion
    }
}
