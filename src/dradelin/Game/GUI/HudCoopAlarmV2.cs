/*
 * Drives a two-player cooperative minigame panel in which each player's circles are joined by
 * randomly routed lines, and both players must pick the pair of circles that one fixed line
 * connects. InitMinigameHud stores the line counts, the target indices and a seed, then hides
 * everything and shows the waiting animation. The join calls set the ready flags, and
 * UpdateSelectors then opens the line view, moves both selectors and shows each player's selected
 * line. While the HUD and both players are ready, Update redraws every line each frame after
 * reseeding Unity's random generator, so the random layout stays the same from frame to frame. The
 * lines and lineModifiers arrays hold the local player's lines first, followed by the other
 * player's lines at an offset equal to the local line count.
 */
namespace dradelin.Game.GUI
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using dradelin.Engine.Actors.PC;
    using UnityEngine;
    using UnityEngine.UI;

    [AddComponentMenu("xlDev/UI/HUD/HudCoopAlarmV2")]
    public class HudCoopAlarmV2 : MonoBehaviour
    {
        public RectTransform[] localPlayerCircles;
        public RectTransform[] otherPlayerCircles;
        /// <summary>
        /// Local lines occupy indices 0 to local count minus one, and the other player's line for
        /// circle j sits at local count plus j. With 3 local lines and 2 other lines, other circle
        /// 1 uses lines[4].
        /// </summary>
        public LineRenderer[] lines;
        /// <summary>
        /// Indexed the same way as lines; each entry's SetCutout toggles between the cut and full
        /// look.
        /// </summary>
        public CoopAlarmLines[] lineModifiers;
        public GameObject linesGameObject;
        public GameObject localCut;
        public GameObject otherCut;
        public GameObject[] cutLines;
        public GameObject[] secondCutLines;
        public Animator PanelAnim;
        public Animator waitingAnim;
        public Animator MGOpenPanelAnim;
        public GameObject currentPlayerSelector;
        public GameObject otherPlayerSelector;

        public float pingDuration = 0.2f;

        public Color positivePingColor = Color.green;
        public Color negativePingColor = Color.red;
        public Color circleColor = Color.white;

        public Color normalLineColor = Color.white;
        public Color goodLineColor = Color.green;

        public Color normalSelectorColor = Color.white;
        public Color validationSelectorColor = Color.gray;

        public HudActionPanelMinigames MGPanel;

        /// <summary>
        /// Index of the local circle whose line is fixed to m_otherPlayerValueToFind; CheckSameLine
        /// compares the local selection against it, and the other target works the same way for the
        /// other side.
        /// </summary>
        private int m_currentPlayerValueToFind;
        private int m_otherPlayerValueToFind;
        /// <summary>
        /// Line counts per side; only circles with an index below the count are shown, and they
        /// also set where the other player's lines begin in lines.
        /// </summary>
        private int m_currentPlayerLineNumber;
        private int m_otherPlayerLineNumber;
        private int m_currentPlayerSelectID = 0;
        private int m_otherPlayerSelectID = 0;

        private bool currentPlayerReady = false;
        private bool otherPlayerReady = false;
        /// <summary>
        /// Set by AnimWaiting(true) and EndOpenAnimCoroutine, cleared by MinigameEnd; it gates
        /// Update, SetOtherPlayerPosition and UpdateSelectors.
        /// </summary>
        private bool hudReady = false;
        private bool m_localValidation = false;

        private Camera mainCamera;
        private Camera hudCamera;

        /// <summary>
        /// Role 0 makes DrawLinesV2 draw the local side before the other side; any other value
        /// reverses the order.
        /// </summary>
        private int role;

        /// <summary>
        /// leftLink stores (local circle, other circle) pairs and rightLink stores (other circle,
        /// local circle) pairs. Both are rebuilt by every DrawLinesV2 call and let the second side
        /// avoid a pair the first side already joined.
        /// </summary>
        private List<UsedLink> leftLink = new List<UsedLink>();
        private List<UsedLink> rightLink = new List<UsedLink>(); 

        public class UsedLink
        {
            public int from;
            public int to;

            public UsedLink(int f, int t)
            {
                from = f;
                to = t;
            }
        }

        //variable for random line
        int m_seed;

        // Use this for initialization
        void Start()
        {
            // Clears the _SelectedLine shader value on every line material and hides each line;
            // StartRoutine repeats the same reset later.
            StartCoroutine(StartRoutine());
            for (int i = 0; i < lines.Length; ++i)
            {
                foreach (Material mat in lines[i].materials)
                {
                    if (mat && mat.HasProperty("_SelectedLine"))
                    {
                        mat.SetFloat("_SelectedLine", 0f);
                    }
                }
                if (lines[i])
                {
                    lines[i].enabled = false;
                }
            }
        }

        IEnumerator StartRoutine()
        {
            // Waiting two frames means anything set on the line materials or renderers during
            // those frames is overwritten by the reset below.
            yield return null;
            yield return null;
            foreach (LineRenderer lineRend in lines)
            {
                foreach (Material mat in lineRend.materials)
                {
                    if (mat && mat.HasProperty("_SelectedLine"))
                    {
                        mat.SetFloat("_SelectedLine", 0f);
                    }
                }
                if (lineRend)
                {
                    lineRend.enabled = false;
                }
            }
        }

        // Update is called once per frame
        void Update()
        {
            // Re-shows the other selector if something hid it while the other player is still
            // marked ready.
            if(otherPlayerReady && otherPlayerSelector && !otherPlayerSelector.activeSelf)
            {
                otherPlayerSelector.SetActive(true);
            }
            // Redraws all lines every frame; the reseed inside DrawLinesV2 keeps the layout fixed.
            if (hudReady && otherPlayerReady && currentPlayerReady)
            {
                DrawLinesV2();
            }
            if (hudReady && currentPlayerReady && otherPlayerReady)
            {
                // The animator gets the larger of the two counts, so 3 local and 2 other lines set
                // LineNumber to 3.
                AnimLineNumber(Mathf.Max(m_currentPlayerLineNumber , m_otherPlayerLineNumber)); 
            }
        }

        /// <summary>
        /// seed defaults to -1 and also seeds Unity's global generator here. otherPos becomes the
        /// other selection index. The ready flags are left untouched, so a player who already
        /// joined stays joined. The closing AnimWaiting(true) is what sets hudReady, but only when
        /// waitingAnim is assigned.
        /// </summary>
        public void InitMinigameHud(PCController pcCtrl,int locLineNumber, int othLineNumber, int otherPos, int locValueToFind, int othValueToFind, int seed = -1)
        {
            m_currentPlayerSelectID = 0;
            m_seed = seed;
            UnityEngine.Random.seed = seed;
            m_currentPlayerLineNumber = locLineNumber;
            m_otherPlayerLineNumber = othLineNumber;
            m_currentPlayerValueToFind = locValueToFind;
            m_otherPlayerValueToFind = othValueToFind;
            m_otherPlayerSelectID = otherPos;
            // Cast to int; 0 selects left-first drawing in DrawLinesV2.
            role = (int)pcCtrl.actions.role;
            if(pcCtrl)
            {
                mainCamera = pcCtrl.MainCamera;
                hudCamera = pcCtrl.HudCamera;
            }
            // Each circle, line and cut marker is moved to this object's layer and hidden;
            // EnableUsefulCircles later re-shows only the circles in use.
            for (int i = 0; i < localPlayerCircles.Length; ++i)
            {
                if(localPlayerCircles[i])
                {
                    localPlayerCircles[i].gameObject.layer = this.gameObject.layer;
                    localPlayerCircles[i].gameObject.SetActive(false);
                }
            }
            for (int i = 0; i < otherPlayerCircles.Length; ++i)
            {
                if (otherPlayerCircles[i])
                {
                    otherPlayerCircles[i].gameObject.layer = this.gameObject.layer;
                    otherPlayerCircles[i].gameObject.SetActive(false);
                }
            }
            for (int i = 0; i < lines.Length; ++i)
            {
                if(lines[i])
                {
                    lines[i].gameObject.layer = this.gameObject.layer;
                }
            }
            for (int i = 0; i < cutLines.Length; ++i)
            {
                if (cutLines[i])
                {
                    cutLines[i].layer = this.gameObject.layer;
                    cutLines[i].SetActive(false);
                }
            }
            for (int i = 0; i < secondCutLines.Length; ++i)
            {
                if (secondCutLines[i])
                {
                    secondCutLines[i].layer = this.gameObject.layer;
                    secondCutLines[i].SetActive(false);
                }
            }

            if (localCut)
            {
                localCut.SetActive(false);
            }
            if (otherCut)
            {
                otherCut.SetActive(false);
            }

            if (otherPlayerSelector)
            {
                otherPlayerSelector.SetActive(false);
            }

            // Lines are hidden before the used circles are shown and the panel drops into its
            // waiting state.
            HideAllLines();
            EnableUsefulCircles();
            AnimWaiting(true);
        }

        /// <summary>
        /// Activates the first count circles on each side. With a local count of 3 and 5 circles,
        /// circles 0 to 2 are shown while 3 and 4 stay hidden from InitMinigameHud. Every entry
        /// below the count must be assigned.
        /// </summary>
        void EnableUsefulCircles()
        {
            if (localPlayerCircles == null || otherPlayerCircles == null)
                return;

            for (int i = 0; i < localPlayerCircles.Length; ++i)
            {
                if (i < m_currentPlayerLineNumber)
                    localPlayerCircles[i].gameObject.SetActive(true);
            }
            for (int i = 0; i < otherPlayerCircles.Length; ++i)
            {
                if (i < m_otherPlayerLineNumber)
                    otherPlayerCircles[i].gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Ignores positions past the circle array. The selector keeps its x and z and takes the
        /// chosen circle's y, then the circle highlight follows the new position.
        /// </summary>
        public void SetCurrentPlayerPosition(int pos)
        {
            if (!currentPlayerSelector ||localPlayerCircles == null || localPlayerCircles.Length <= pos)
                return;
            m_currentPlayerSelectID = pos;
            currentPlayerSelector.transform.position = new Vector3(currentPlayerSelector.transform.position.x, localPlayerCircles[pos].position.y, currentPlayerSelector.transform.position.z);

            SelectedLineRenderer(pos);
        }

        /// <summary>
        /// Ignored until hudReady, so a position sent during OtherPlayerJoin before the HUD is
        /// ready leaves the selector where it is.
        /// </summary>
        public void SetOtherPlayerPosition(int pos)
        {
            if (!hudReady || !otherPlayerSelector || otherPlayerCircles == null || otherPlayerCircles.Length <= pos)
                return;
            m_otherPlayerSelectID = pos;
            otherPlayerSelector.transform.position = new Vector3(otherPlayerSelector.transform.position.x, otherPlayerCircles[pos].position.y, otherPlayerSelector.transform.position.z);
        }

        /// <summary>
        /// Fires the circle's Ping trigger and flashes its material for pingDuration. On the local
        /// side the flash only starts when the circle has an Animator; on the other side the flash
        /// is independent of it. Flashes start only while this component is enabled.
        /// </summary>
        public void PingSelected(bool isLocal,int pos, bool positivePing)
        {
            if (isLocal && localPlayerCircles.Length > pos)
            {
                if (localPlayerCircles[pos].GetComponent<Animator>())
                {
                    localPlayerCircles[pos].GetComponent<Animator>().SetTrigger("Ping");
                    if (localPlayerCircles[pos].GetComponent<Renderer>().material && enabled)
                    {
                        StartCoroutine(PingCoroutine(localPlayerCircles[pos].GetComponent<Renderer>().material,positivePing));
                    }
                }
            }
            else if (otherPlayerCircles.Length > pos)
            {
                if (otherPlayerCircles[pos].GetComponent<Animator>())
                {
                    otherPlayerCircles[pos].GetComponent<Animator>().SetTrigger("Ping");
                }
                if (otherPlayerCircles[pos].GetComponent<Renderer>().material && enabled)
                {
                    StartCoroutine(PingCoroutine(otherPlayerCircles[pos].GetComponent<Renderer>().material,positivePing));
                }
            }
        }

        /// <summary>
        /// Uses scaled time, so 0.2 s by default, and it restores circleColor rather than whatever
        /// color the material had before.
        /// </summary>
        IEnumerator PingCoroutine(Material mat, bool positivePing)
        {
            if (!mat)
                yield break;
            if (positivePing)
            {
                mat.color = positivePingColor;
            }
            else
            {
                mat.color = negativePingColor;
            }
            yield return new WaitForSeconds(pingDuration);
            mat.color = circleColor;
        }

        /// <summary>
        /// Greys the selector to show validation and records in m_localValidation whether the local
        /// side or the other side validated last.
        /// </summary>
        public void OnSelect(bool isLocal)
        {
            if (isLocal && currentPlayerSelector && currentPlayerSelector.GetComponent<Image>())
            {
                currentPlayerSelector.GetComponent<Image>().color = validationSelectorColor;
                m_localValidation = true;
                
            }
            else if(otherPlayerSelector && otherPlayerSelector.GetComponent<Image>())
            {
                otherPlayerSelector.GetComponent<Image>().color = validationSelectorColor;
                m_localValidation = false;
            }
        }

        /// <summary>
        /// Restores the normal selector color but leaves m_localValidation as it was.
        /// </summary>
        public void OnUnselect(bool isLocal)
        {
            if (isLocal && currentPlayerSelector && currentPlayerSelector.GetComponent<Image>())
            {
                currentPlayerSelector.GetComponent<Image>().color = normalSelectorColor;
            }
            else if(otherPlayerSelector && otherPlayerSelector.GetComponent<Image>() )
            {
                otherPlayerSelector.GetComponent<Image>().color = normalSelectorColor;
            }
        }

        /// <summary>
        /// Clearing currentPlayerReady and hudReady stops Update from drawing; otherPlayerReady is
        /// kept, so the other player stays joined for the next InitMinigameHud.
        /// </summary>
        public void MinigameEnd(bool success)
        {
            currentPlayerReady = false;
            hudReady = false;
            AnimClose();
            ClosePanel();
            for (int i = 0; i < lines.Length; ++i)
            {
                if (lines[i])
                {
                    lines[i].enabled = false;
                }
            }
            
        }

        public void CurrentPlayerJoin()
        {
            currentPlayerReady = true;
        }

        /// <summary>
        /// Shows the other selector and asks for position 0; that move takes effect only once
        /// hudReady is set.
        /// </summary>
        public void OtherPlayerJoin()
        {
            otherPlayerReady = true;
            if (otherPlayerSelector)
            {
                otherPlayerSelector.SetActive(true);
            }
            SetOtherPlayerPosition(0);
        }

        /// <summary>
        /// Hiding the selector here is not undone by Update, because Update only re-shows it while
        /// otherPlayerReady is true.
        /// </summary>
        public void OtherPlayerLeft()
        {
            otherPlayerReady = false;
            if (otherPlayerSelector)
            {
                otherPlayerSelector.SetActive(false);
            }
        }

        public void ClosePanel()
        {
            if (MGPanel)
            {
                MGPanel.CloseMGAnim();
            }
        }

        /// <summary>
        /// If either player has not joined, it hides all lines and returns to waiting. Otherwise it
        /// leaves waiting, moves both selectors, shows the two selected lines, highlights the local
        /// circle and updates the cut look. locID and othID must be valid circle indices.
        /// </summary>
        public void UpdateSelectors(int locID,int othID)
        {
            if (!hudReady)
                return;
            if(!currentPlayerReady || !otherPlayerReady)
            {
                HideAllLines();
                AnimWaiting(true);
                return;
            }
            else
            {
                AnimWaiting(false);
            }
            currentPlayerSelector.transform.position = new Vector3(currentPlayerSelector.transform.position.x, localPlayerCircles[locID].position.y, currentPlayerSelector.transform.position.z);
            otherPlayerSelector.transform.position = new Vector3(otherPlayerSelector.transform.position.x, otherPlayerCircles[othID].position.y, otherPlayerSelector.transform.position.z);
            ShowLine(locID, othID);
            
            if(locID < localPlayerCircles.Length && localPlayerCircles[locID].GetComponent<Animator>())
            {
                localPlayerCircles[locID].GetComponent<Animator>().SetBool("Highlighted", true);
            }
            CheckSameLine(locID,othID);

        }

        /// <summary>
        /// When both selections match the targets, only the two lines making up the answer are
        /// drawn in full. With 3 local lines, local target 1 and other target 0, modifiers 1 and 3
        /// stay uncut.
        /// </summary>
        void CheckSameLine(int locID,int othID)
        {
            if (m_currentPlayerValueToFind == locID && m_otherPlayerValueToFind == othID)
            {
                SetLine(lineModifiers ,locID, othID + m_currentPlayerLineNumber);
            }
            else
            {
                // Otherwise every line in use is drawn cut.
                SetAllLines(lineModifiers,true,0, m_currentPlayerLineNumber + m_otherPlayerLineNumber);
            }
        }

        void HideAllLines()
        {
            for (int i = 0; i < lines.Length; ++i)
            {
                lines[i].enabled = false; 
            }
        }

        /// <summary>
        /// Enables the local line at currentID and, while the other player is ready, the other line
        /// at otherID plus the local count, then disables the rest. Local 3, otherID 1 enables
        /// lines[currentID] and lines[4].
        /// </summary>
        void ShowLine(int currentID, int otherID)
        {
            int idToActivate = otherID + m_currentPlayerLineNumber;
            for (int i = 0; i < lines.Length;++i)
            {
                if (i == currentID || (i == idToActivate && otherPlayerReady) )
                {
                    lines[i].enabled = true;
                    
                }
                else
                {
                    lines[i].enabled = false;
                }
            }
        }

        /// <summary>
        /// A side that is not cut goes back to the normal selector color. Each active cut marker is
        /// placed on that side's selected circle, so locID and othID must be valid when the
        /// matching flag is set.
        /// </summary>
        public void UpdateCutLine(bool locCut , bool othCut,int locID,int othID)
        {
            if(!locCut)
            {
                OnUnselect(true);
            }
            if(!othCut)
            {
                OnUnselect(false);
            }
            if (locCut && localCut != null)
            {
                localCut.SetActive(true);
                localCut.transform.position = localPlayerCircles[locID].position;
            }
            else if (localCut != null)
            {
                localCut.SetActive(false);
            }
            if (othCut && otherCut != null)
            {
                otherCut.SetActive(true);
                otherCut.transform.position = otherPlayerCircles[othID].position;
            }
            else if (otherCut != null)
            {
                otherCut.SetActive(false);
            }

        }

        /// <summary>
        /// Defers by one frame before marking the HUD ready and drawing every line in its cut look.
        /// </summary>
        void EndOpenAnim()
        {
            StartCoroutine(EndOpenAnimCoroutine());
        }

        IEnumerator EndOpenAnimCoroutine()
        {
            yield return null;
            hudReady = true;
            SetAllLines(lineModifiers, true, 0, m_currentPlayerLineNumber + m_otherPlayerLineNumber);
        }

        /// <summary>
        /// Reseeding with m_seed on every call replays the same random sequence, so the layout
        /// repeats each frame while counts and targets stay unchanged. The first side drawn records
        /// its links, and the second side rerolls around them.
        /// </summary>
        void DrawLinesV2()
        {
            UnityEngine.Random.seed = m_seed;
            leftLink.Clear();
            leftLink = new List<UsedLink>();
            rightLink.Clear();
            rightLink = new List<UsedLink>();

            if (role == 0)
            {
                DrawLeftLines(0, m_currentPlayerLineNumber, m_currentPlayerValueToFind, m_otherPlayerValueToFind, m_otherPlayerLineNumber);
                DrawRightLines(m_currentPlayerLineNumber, m_currentPlayerLineNumber + m_otherPlayerLineNumber, m_otherPlayerValueToFind, m_currentPlayerValueToFind, m_currentPlayerLineNumber);
            }
            else
            {
                DrawRightLines(m_currentPlayerLineNumber, m_currentPlayerLineNumber + m_otherPlayerLineNumber, m_otherPlayerValueToFind, m_currentPlayerValueToFind, m_currentPlayerLineNumber);
                DrawLeftLines(0, m_currentPlayerLineNumber, m_currentPlayerValueToFind, m_otherPlayerValueToFind, m_otherPlayerLineNumber);
            }
        }

        /// <summary>
        /// The target line always joins local indexTofind to other connectedTo. Every other local
        /// line picks a random other circle and rerolls while rightLink already joins that pair.
        /// When the left side is drawn first, rightLink is empty and no reroll happens.
        /// </summary>
        void DrawLeftLines(int startIndex, int endIndex, int indexTofind, int connectedTo, int rightLineNumber)
        {
            // Nothing is drawn when there are no local lines.
            if(endIndex < 1 || startIndex > endIndex)
            {
                return;
            }
            SetLinePosition(lines[indexTofind], localPlayerCircles[indexTofind].position, otherPlayerCircles[connectedTo].position);
            leftLink.Add(new UsedLink(indexTofind, connectedTo));

            for (int i = startIndex; i < endIndex; i++)
            {
                if (i == indexTofind)
                {
                    continue;
                }
                int rdm = 0;

                do
                {
                    // Unity's integer Range excludes its maximum, so rdm runs from 0 to
                    // rightLineNumber minus one.
                    rdm = UnityEngine.Random.Range(0, rightLineNumber);
                } while (rightLink.Exists(x => x.from == rdm && x.to == i));
                leftLink.Add(new UsedLink(i, rdm));
                SetLinePosition(lines[i], localPlayerCircles[i].position, otherPlayerCircles[rdm].position);
            }
        }

        /// <summary>
        /// i walks line indices from the local count up to the total, and i minus leftLineNumber is
        /// the other circle index. With 3 local and 2 other lines, i = 3 and 4 map to other circles
        /// 0 and 1.
        /// </summary>
        void DrawRightLines(int startIndex, int endIndex, int indexTofind, int connectedTo, int leftLineNumber)
        {
            // startIndex is the local count, so with no local lines there is no local circle to
            // connect to and nothing is drawn.
            if(endIndex < 1 || startIndex < 1)
            {
                return;
            }
            SetLinePosition(lines[ leftLineNumber + indexTofind], otherPlayerCircles[indexTofind].position, localPlayerCircles[connectedTo].position);
            rightLink.Add(new UsedLink(indexTofind, connectedTo));
            for (int i = startIndex; i < endIndex; i++)
            {
                if (i - leftLineNumber == indexTofind)
                {
                    continue;
                }
                int rdm = 0;
                do
                {
                    // Rerolls while leftLink already joins local circle rdm to this other circle,
                    // so no pair gets two lines.
                    rdm = UnityEngine.Random.Range(0, leftLineNumber);
                } while (leftLink.Exists(x => x.from == rdm && x.to == i - leftLineNumber));
                rightLink.Add(new UsedLink(i - leftLineNumber, rdm));
                SetLinePosition(lines[i], otherPlayerCircles[i - leftLineNumber].position, localPlayerCircles[rdm].position);

            }
        }

        void SetLinePosition(LineRenderer lineRdr, Vector3 from, Vector3 to)
        {
            lineRdr.SetPosition(0, from);
            lineRdr.SetPosition(1, to);
        }

        /// <summary>
        /// The parameter hides the lines field. Nothing is changed if the array is shorter than
        /// stopID; otherwise indices startID to stopID minus one get SetCutout(small).
        /// </summary>
        void SetAllLines(CoopAlarmLines[] lines, bool small, int startID, int stopID)
        {
            if (lines == null || lines.Length < stopID)
            {
                return;
            }
            for (int i = startID; i < stopID; ++i)
            {
                lines[i].SetCutout(small);
            }
        }

        /// <summary>
        /// Only loc and oth are drawn uncut; every other modifier in the whole array is cut, not
        /// only those in use.
        /// </summary>
        void SetLine(CoopAlarmLines[] lines,int loc, int oth)
        {
            if (lines == null || lines.Length < loc || lines[loc] == null || lines.Length < oth || lines[oth] == null)
            {
                return;
            }
            
            for(int i = 0; i < lines.Length;++i)
            {
                if(i == loc || i == oth)
                {
                    lines[i].SetCutout(false);
                }
                else
                {
                    lines[i].SetCutout(true);
                }
            }
        }

        /// <summary>
        /// Sets Highlighted true on circle pos and false on the others, touching only active
        /// circles that have an Animator. The loop runs over lines.Length, so circles past that
        /// count keep their state.
        /// </summary>
        void SelectedLineRenderer(int pos)
        {
            for (int i = 0; i < lines.Length; ++i)
            {
                if (i == pos)
                {
                   if(pos < localPlayerCircles.Length &&localPlayerCircles[pos].GetComponent<Animator>() && localPlayerCircles[pos].gameObject.activeInHierarchy)
                   {
                        localPlayerCircles[pos].GetComponent<Animator>().SetBool("Highlighted", true);
                   }
                }
                else
                {
                    if (i < localPlayerCircles.Length && localPlayerCircles[i].GetComponent<Animator>() && localPlayerCircles[i].gameObject.activeInHierarchy)
                    {
                        localPlayerCircles[i].GetComponent<Animator>().SetBool("Highlighted", false);
                    }
                }
            }
        }

        /// <summary>
        /// In-place Fisher–Yates shuffle: Range(0, n) yields 0 to n minus one, and that element
        /// swaps into the last unshuffled slot. For 3 elements it picks from 0..2 into slot 2, then
        /// from 0..1 into slot 1.
        /// </summary>
        void Shuffle<T>(List<T> list)
        {
            int n = list.Count;
            while (n > 1)
            {
                int k = (UnityEngine.Random.Range(0, n)) % n;
                n--;
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        #region ANIM
        /// <summary>
        /// Entering the waiting state marks the HUD ready, hides the lines, restarts the open panel
        /// animator on Open_Awaiting and shows the waiting animator. Without waitingAnim the call
        /// does nothing at all, including leaving hudReady unset.
        /// </summary>
        private void AnimWaiting(bool waiting)
        {
            if (!waitingAnim)
                return;
            if (waiting)
            {
                hudReady = true;
                if(linesGameObject)
                {
                    linesGameObject.SetActive(false);
                }
                if(MGOpenPanelAnim)
                {
                    MGOpenPanelAnim.Rebind();
                    MGOpenPanelAnim.SetTrigger("Open_Awaiting");
                }
                waitingAnim.gameObject.SetActive(true);
                waitingAnim.SetTrigger("Open");
            }
            else
            {
                // Once the lines are visible this returns at once, so the leave-waiting sequence
                // runs only once per waiting phase even though UpdateSelectors calls it
                // repeatedly.
                if(linesGameObject.activeInHierarchy)
                { return; }
                if(linesGameObject)
                {
                    linesGameObject.SetActive(true);
                }
                waitingAnim.SetTrigger("Close");
                waitingAnim.gameObject.SetActive(false);
                if (MGOpenPanelAnim)
                {
                    MGOpenPanelAnim.SetTrigger("Open_AlarmLine");
                }
                AnimOpen();
            }
        }

        private void AnimOpen()
        {
            if (!PanelAnim)
                return;
        }

        /// <summary>
        /// The waiting animator is only hidden when PanelAnim is assigned.
        /// </summary>
        private void AnimClose()
        {
            if (!PanelAnim)
                return;
            waitingAnim.gameObject.SetActive(false);
        }

        private void AnimSuccess()
        {
            if (!PanelAnim)
                return;
            PanelAnim.SetTrigger("Success");
        }

        private void AnimStopSuccess()
        {
            if (!PanelAnim)
                return;
            PanelAnim.SetTrigger("StopSuccess");
        }

        /// <summary>
        /// Feeds the animator's LineNumber integer that Update sets each frame.
        /// </summary>
        private void AnimLineNumber(int nb)
        {
            if (!PanelAnim)
                return;
            PanelAnim.SetInteger("LineNumber",nb);
        }

        #endregion
    }

}
