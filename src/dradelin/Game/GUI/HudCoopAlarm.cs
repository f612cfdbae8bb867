/*
 * Drives a two-player cooperative HUD panel in which each player has a column of circles, line
 * renderers join local circles to the other player's circles, and selectors, cut markers and
 * colour pings show each player's choices. InitMinigameHud stores the round data, moves the HUD
 * parts onto this object's layer and fires the open animation. hudReady stays false until
 * EndOpenAnimCoroutine sets it and draws the lines. MinigameEnd clears that flag, closes the
 * panels and hides the lines, while the other public methods push selector positions, colours,
 * cuts and pings in from outside.
 */
using UnityEngine;
using System.Collections.Generic;
using dradelin.Engine.Actors.PC;

namespace dradelin.Game.GUI {
    [AddComponentMenu("xlDev/UI/HUD/HudCoopAlarm")]
    public class HudCoopAlarm : MonoBehaviour {

        /// <summary>
        /// Index i is both the start point of line i in DrawLines and the row the local selector
        /// snaps to.
        /// </summary>
        public RectTransform[] localPlayerCircles;
        /// <summary>
        /// Indexed by the link targets in m_linksIDs and by the other player's selector position.
        /// </summary>
        public RectTransform[] otherPlayerCircles;
        /// <summary>
        /// One renderer per local row; index i always starts at localPlayerCircles[i].
        /// </summary>
        public LineRenderer[] lines;
        /// <summary>
        /// One marker per row, switched by UpdateCutLine when either player's cut lands on that
        /// row.
        /// </summary>
        public GameObject[] cutLines;
        /// <summary>
        /// Shown by UpdateCutLine only when both players cut the same row.
        /// </summary>
        public GameObject[] secondCutLines;

        public Animator PanelAnim;

        public GameObject currentPlayerSelector;
        public GameObject otherPlayerSelector;

        public HudActionPanelMinigames MGPanel;

        public float pingDuration = 0.2f;
        public Color positivePingColor = Color.green;
        public Color negativePingColor = Color.red;
        public Color circleColor = Color.white;
        public Color normalLineColor = Color.white;
        public Color goodLineColor = Color.green;
        public Color normalSelectorColor = Color.white;
        public Color validationSelectorColor = Color.gray;

        /// <summary>
        /// Entry i is the index in otherPlayerCircles that line i ends at; it needs at least
        /// m_lineNumber entries.
        /// </summary>
        private List<int> m_linksIDs = new List<int>();
        /// <summary>
        /// Rows listed here or in m_fakeValues are drawn in goodLineColor; InitMinigameHud stores
        /// the caller's list references, so later changes to those lists show up here.
        /// </summary>
        private List<int> m_valuesToFind = new List<int>();
        private List<int> m_otherFakeValues = new List<int>();
        private List<int> m_fakeValues = new List<int>();
        /// <summary>
        /// Stays 3 until InitMinigameHud overrides it, and sets both the animator's LineNumber
        /// parameter and how many lines DrawLines draws.
        /// </summary>
        private int m_lineNumber = 3;
        private int m_currentPlayerSelectID = 0;
        private int m_otherPlayerSelectID = 0;
        private bool currentPlayerReady = false;
        /// <summary>
        /// Set by OtherPlayerJoin and cleared by OtherPlayerLeft; Update reads it.
        /// </summary>
        private bool otherPlayerReady = false;
        /// <summary>
        /// Blocks SetOtherPlayerPosition and UpdateSelectors until the open coroutine has run, and
        /// is cleared again by MinigameEnd.
        /// </summary>
        private bool hudReady = false;
        /// <summary>
        /// Records whether the last OnSelect tinted the local selector (true) or the other one
        /// (false).
        /// </summary>
        private bool m_localValidation = false;
        private Camera mainCamera;
        private Camera hudCamera;

        /// <summary>
        /// Clears every local circle's highlight, resets _SelectedLine on line materials and hides
        /// all lines, so nothing shows before DrawLines runs.
        /// </summary>
        void Start() {
            foreach(RectTransform t in localPlayerCircles) {
                if(!t) continue;
                if(t.GetComponent<Animator>()) {
                    t.GetComponent<Animator>().SetBool("Highlighted", false);
                }
            }
            foreach(LineRenderer l in lines) {
                foreach(Material m in l.materials) {
                    if(m && m.HasProperty("_SelectedLine")) m.SetFloat("_SelectedLine", 0.0f);
                }
                if(l) l.enabled = false;
            }
        }

        void Update() {
            // Re-shows the other selector whenever it is switched off while the other player is
            // flagged ready; OtherPlayerLeft clears that flag so the selector stays hidden.
            if(otherPlayerReady && otherPlayerSelector && !otherPlayerSelector.activeSelf) {
                otherPlayerSelector.SetActive(true);
            }
        }

        public void InitMinigameHud(PCController pcCtrl, int lineNumber, int otherPos, List<int> valuesToFind, List<int> linksIDs, List<int> fakeValues, List<int> otherFakeValues, int seed = -1) {
            m_currentPlayerSelectID = 0;
            // Seeds Unity's global random generator, so later Random calls such as Shuffle repeat
            // for the same seed.
            Random.seed = seed;
            m_lineNumber = lineNumber;
            m_otherPlayerSelectID = otherPos;
            m_valuesToFind = valuesToFind;
            m_linksIDs = linksIDs;
            m_fakeValues = fakeValues;
            m_otherFakeValues = otherFakeValues;
            if(pcCtrl) {
                mainCamera = pcCtrl.MainCamera;
                hudCamera = pcCtrl.HudCamera;
            }
            foreach(RectTransform t in localPlayerCircles) {
                // Putting every circle, line and cut marker on this object's layer makes the same
                // cameras render them as the panel itself.
                if(t) t.gameObject.layer = gameObject.layer;
            }
            foreach(RectTransform t in otherPlayerCircles) {
                if(t) t.gameObject.layer = gameObject.layer;
            }
            foreach(LineRenderer l in lines) {
                if(l) l.gameObject.layer = gameObject.layer;
            }
            foreach(GameObject o in cutLines) {
                if(o) o.layer = gameObject.layer;
            }
            foreach(GameObject o in secondCutLines) {
                if(o) o.layer = gameObject.layer;
            }
            // Only the open trigger fires here; hudReady stays false, so other-player moves are
            // dropped until EndOpenAnimCoroutine runs.
            AnimOpen();
            AnimLineNumber(m_lineNumber);
            // If otherPlayerReady is still true from an earlier join, Update turns this selector
            // back on at the next frame.
            if(otherPlayerSelector) otherPlayerSelector.SetActive(false);
        }

        /// <summary>
        /// Only the upper bound is checked, and unlike SetOtherPlayerPosition this works before
        /// hudReady is set.
        /// </summary>
        public void SetCurrentPlayerPosition(int pos) {
            if(!currentPlayerSelector || localPlayerCircles == null || localPlayerCircles.Length <= pos)
                return;

            m_currentPlayerSelectID = pos;
            // Only y changes, so the selector slides along its column to the chosen circle's
            // height.
            currentPlayerSelector.transform.position = new Vector3(currentPlayerSelector.transform.position.x, localPlayerCircles[pos].position.y, currentPlayerSelector.transform.position.z);
            SelectedLineRenderer(pos);
        }


        /// <summary>
        /// OtherPlayerJoin calls this with 0, which is dropped if the HUD has not finished opening.
        /// </summary>
        public void SetOtherPlayerPosition(int pos) {
            if(!hudReady || !otherPlayerSelector || otherPlayerCircles == null || otherPlayerCircles.Length <= pos)
                return;

            m_otherPlayerSelectID = pos;
            otherPlayerSelector.transform.position = new Vector3(otherPlayerSelector.transform.position.x, otherPlayerCircles[pos].position.y, otherPlayerSelector.transform.position.z);
        }

        /// <summary>
        /// On the local side the colour flash starts only when the circle has an Animator, while on
        /// the other side the trigger and the flash are independent; the flash starts only while
        /// this component is enabled.
        /// </summary>
        public void PingSelected(bool isLocal, int pos, bool positivePing) {
            if(isLocal && localPlayerCircles.Length > pos) {
                if(localPlayerCircles[pos].GetComponent<Animator>()) {
                    localPlayerCircles[pos].GetComponent<Animator>().SetTrigger("Ping");
                    if(localPlayerCircles[pos].GetComponent<Renderer>().material && enabled)
                        StartCoroutine(PingCoroutine(localPlayerCircles[pos].GetComponent<Renderer>().material, positivePing));
                }
            } else if(otherPlayerCircles.Length > pos) {
                if(otherPlayerCircles[pos].GetComponent<Animator>()) {
                    otherPlayerCircles[pos].GetComponent<Animator>().SetTrigger("Ping");
                }
                if(otherPlayerCircles[pos].GetComponent<Renderer>().material && enabled)
                    StartCoroutine(PingCoroutine(otherPlayerCircles[pos].GetComponent<Renderer>().material, positivePing));
            }
        }

        /// <summary>
        /// Holds the ping colour for pingDuration seconds, then sets circleColor rather than the
        /// previous colour. With 0.2 a positive ping shows green for about 0.2 s, and a second ping
        /// inside that window is cut short when the first coroutine ends.
        /// </summary>
        private System.Collections.IEnumerator PingCoroutine(Material mat, bool positivePing) {
            if(!mat) yield break;
            if(positivePing) {
                mat.color = positivePingColor;
            } else {
                mat.color = negativePingColor;
            }
            yield return new WaitForSeconds(pingDuration);
            mat.color = circleColor;
        }

        /// <summary>
        /// Tints the chosen selector with validationSelectorColor and records which side was
        /// validated last.
        /// </summary>
        public void OnSelect(bool isLocal) {
            if(isLocal && currentPlayerSelector && currentPlayerSelector.GetComponent<UnityEngine.UI.Image>()) {
                currentPlayerSelector.GetComponent<UnityEngine.UI.Image>().color = validationSelectorColor;
                m_localValidation = true;
            } else if(otherPlayerSelector && otherPlayerSelector.GetComponent<UnityEngine.UI.Image>()) {
                otherPlayerSelector.GetComponent<UnityEngine.UI.Image>().color = validationSelectorColor;
                m_localValidation = false;
            }
        }

        /// <summary>
        /// Puts the selector back to normalSelectorColor, undoing OnSelect.
        /// </summary>
        public void OnUnselect(bool isLocal) {
            if(isLocal && currentPlayerSelector && currentPlayerSelector.GetComponent<UnityEngine.UI.Image>()) {
                currentPlayerSelector.GetComponent<UnityEngine.UI.Image>().color = normalSelectorColor;
            } else if(otherPlayerSelector && otherPlayerSelector.GetComponent<UnityEngine.UI.Image>()) {
                otherPlayerSelector.GetComponent<UnityEngine.UI.Image>().color = normalSelectorColor;
            }
        }

        public void MinigameEnd(bool success) {
            // Cleared before the close animation, so selector updates that arrive while closing
            // are ignored.
            hudReady = false;
            AnimClose();
            ClosePanel();
            foreach(LineRenderer l in lines) {
                if(l) l.enabled = false;
            }
        }

        /// <summary>
        /// Shows the other selector and moves it to row 0, which only takes effect once hudReady is
        /// set.
        /// </summary>
        public void OtherPlayerJoin() {
            otherPlayerReady = true;
            if(otherPlayerSelector) otherPlayerSelector.SetActive(true);
            SetOtherPlayerPosition(0);
        }

        public void OtherPlayerLeft() {
            // Clearing the flag first stops Update from showing the selector again.
            otherPlayerReady = false;
            if(otherPlayerSelector) otherPlayerSelector.SetActive(false);
        }

        public void ClosePanel() {
            if(MGPanel) MGPanel.CloseMGAnim();
        }

        /// <summary>
        /// Moves both selectors to the given rows and highlights the local circle; unlike
        /// SelectedLineRenderer it does not switch off the other circles' highlights.
        /// </summary>
        public void UpdateSelectors(int locID, int othID) {
            if(!hudReady)
                return;

            currentPlayerSelector.transform.position = new Vector3(currentPlayerSelector.transform.position.x, localPlayerCircles[locID].position.y, currentPlayerSelector.transform.position.z);
            otherPlayerSelector.transform.position = new Vector3(otherPlayerSelector.transform.position.x, otherPlayerCircles[othID].position.y, otherPlayerSelector.transform.position.z);
            if(locID < localPlayerCircles.Length && localPlayerCircles[locID].GetComponent<Animator>()) {
                localPlayerCircles[locID].GetComponent<Animator>().SetBool("Highlighted", true);
            }
        }

        public void UpdateCutLine(bool locCut, bool othCut, int locID, int othID) {
            // A null entry ends the method at once, leaving later markers and the second-cut
            // markers as they were.
            for(int i = 0; i < cutLines.Length; i++) {
                if(cutLines[i] == null)
                    return;

                if(!locCut) OnUnselect(true);
                if(!othCut) OnUnselect(false);
                if(locCut && i == locID) {
                    cutLines[i].SetActive(true);
                } else if(othCut && i == othID) {
                    cutLines[i].SetActive(true);
                } else {
                    cutLines[i].SetActive(false);
                }
            }
            // Example: both cut with locID and othID equal to 1 lights cutLines[1] and
            // secondCutLines[1]. With only a local cut on 0, cutLines[0] lights, the other
            // selector returns to its normal colour and all second-cut markers turn off.
            if(locCut && othCut && locID == othID && secondCutLines.Length > locID) {
                secondCutLines[locID].SetActive(true);
            } else {
                foreach(GameObject o in secondCutLines) {
                    if(o) o.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Starts the coroutine that finishes opening the HUD.
        /// </summary>
        private void EndOpenAnim() {
            StartCoroutine(EndOpenAnimCoroutine(m_lineNumber));
        }

        private System.Collections.IEnumerator EndOpenAnimCoroutine(int lineNumber) {
            // Waits one frame, then marks the HUD ready and draws lines using m_lineNumber.
            yield return null;

            hudReady = true;
            DrawLines(m_lineNumber);
        }

        /// <summary>
        /// Line i runs from local circle i to other circle m_linksIDs[i]. Example: lineNumber 3,
        /// links [2,0,1] and values to find [1] draw 0→2 normal, 1→0 good and 2→1 normal. lines,
        /// localPlayerCircles and m_linksIDs need lineNumber entries, and each link must index
        /// otherPlayerCircles.
        /// </summary>
        private void DrawLines(int lineNumber) {
            if(lineNumber < 1)
                return;

            // Enables only the renderers used this round; lines beyond lineNumber are hidden.
            for(int j = 0; j < lines.Length; j++) {
                if(lines[j]) lines[j].enabled = j < lineNumber;
            }
            for(int i = 0; i < lineNumber; i++) {
                int startID = i;
                int endID = m_linksIDs[i];
                Vector3 start = localPlayerCircles[startID].position;
                Vector3 end = otherPlayerCircles[endID].position;
                lines[startID].SetPosition(0, start);
                lines[startID].SetPosition(1, end);
                // Renderer.materials gives each line its own material instances, so these colour
                // changes do not spread to other renderers.
                if(m_valuesToFind.Contains(startID)) {
                    foreach(Material m in lines[startID].materials) {
                        if(m && m.HasProperty("_Color")) m.SetColor("_Color", goodLineColor);
                    }
                } else if(m_fakeValues.Contains(startID)) {
                    foreach(Material m in lines[startID].materials) {
                        if(m && m.HasProperty("_Color")) m.SetColor("_Color", goodLineColor);
                    }
                } else {
                    // Only normal rows get the flow speeds; good rows keep whatever _SpeedFlow
                    // values their materials already had.
                    foreach(Material m in lines[startID].materials) {
                        if(m && m.HasProperty("_Color")) m.SetColor("_Color", normalLineColor);
                        if(m && m.HasProperty("_SpeedFlow")) m.SetFloat("_SpeedFlow", 0.02f);
                        if(m && m.HasProperty("_SpeedFlow2")) m.SetFloat("_SpeedFlow2", 0.01f);
                    }
                }
            }
        }

        /// <summary>
        /// Highlights circle pos and clears the rest, but loops over lines.Length, so circles past
        /// that count are not touched.
        /// </summary>
        private void SelectedLineRenderer(int pos) {
            for(int i = 0; i < lines.Length; i++) {
                if(i == pos) {
                    if(pos < localPlayerCircles.Length && localPlayerCircles[pos].GetComponent<Animator>()) {
                        localPlayerCircles[pos].GetComponent<Animator>().SetBool("Highlighted", true);
                    }
                } else if(i < localPlayerCircles.Length && localPlayerCircles[i].GetComponent<Animator>()) {
                    localPlayerCircles[i].GetComponent<Animator>().SetBool("Highlighted", false);
                }
            }
        }

        /// <summary>
        /// Fisher–Yates from the end: Random.Range(0, n) yields 0 to n−1, swapped into slot n−1.
        /// For three items it swaps a pick from 0–2 into slot 2, then a pick from 0–1 into slot 1.
        /// </summary>
        private void Shuffle<T>(List<T> list) {
            int n = list.Count;
            while(n > 1) {
                int k = (Random.Range(0, n)) % n;
                n--;
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        /// <summary>
        /// Each animation helper does nothing when PanelAnim is not assigned.
        /// </summary>
        private void AnimOpen() {
            if(!PanelAnim) return;
            PanelAnim.SetTrigger("Open");
        }

        private void AnimClose() {
            if(!PanelAnim) return;
            PanelAnim.SetTrigger("Close");
        }

        private void AnimSuccess() {
            if(!PanelAnim) return;
            PanelAnim.SetTrigger("Success");
        }

        private void AnimStopSuccess() {
            if(!PanelAnim) return;
            PanelAnim.SetTrigger("StopSuccess");
        }

        /// <summary>
        /// Passes the round's line count to the panel animator.
        /// </summary>
        private void AnimLineNumber(int nb) {
            if(!PanelAnim) return;
            PanelAnim.SetInteger("LineNumber", nb);
        }
    }
}
