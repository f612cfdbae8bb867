/*
 * Fills one leaderboard row from a world, map or personal server line or from a local score entry,
 * writing only the labels the prefab links. Rank styling is applied a frame after filling. Ranks 1
 * to 3 get their own colour set and animator value; other ranks get the defaults. A row marked as
 * the player's own is repainted with the local-player colours every frame, overriding the rank
 * colours. When a local entry is set on a disabled row, its rank is kept until OnEnable can start
 * the delayed styling.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/Menu/LeaderBoardEntryUI")]
    public class LeaderBoardEntryUI : MonoBehaviour
    {
        public Sprite clawMediaIcon;
        public Sprite lexykIcon;
        public Sprite genethicsIcon;

        public Color easyColor;
        public Color normalColor;
        public Color hardColor;
        
        /// <summary>
        /// One colour per row image. SetColors applies all four, and a null set changes nothing.
        /// </summary>
        [System.Serializable]
        public class LeaderboardLineColor
        {
            public Color backgroundColor;

            public Color vignetteColor;

            public Color gradiantColor;

            public Color arrowColor;
        }
        
        public Animator leaderboardEntryAnim;

        public Text labelRank;

        public Text labelScore;
        public Text labelLocalPlayerName;
        public Text labelOtherPlayerName;

        public Text labelGamePlayed;
        public Text labelTotalTimePlayed;
        public Text labelSeed;
        public Text labelObjective;
        public Text labelSecret;
        public Text labelTime;

        public Image background;
        public Image vignette;
        public Image gradiant;
        public Image arrow;

        public Image missionType;
        public Image missionCorpo;
        public Image missionDifficulty;
        
        public LeaderboardLineColor firstRankColor;

        public LeaderboardLineColor secondRankColor;

        public LeaderboardLineColor thirdRankColor;

        public LeaderboardLineColor localPlayerColor;

        public LeaderboardLineColor defaultColor;

        /// <summary>
        /// Set by SetEntry; while true, Update repaints the row in localPlayerColor each frame.
        /// </summary>
        bool m_isSelf = false;
        /// <summary>
        /// Rank waiting for OnEnable, or -1 when nothing is pending.
        /// </summary>
        int waitEnableRank = -1;

        public void SetMapLine(dradelin.Engine.Networking.MapLeaderboard.MapLine line)
        {
            // Team text holds both names separated by '/': "a/b" gives a and b. A single name, or
            // a string with more than one '/', goes whole into the local name and leaves the other
            // name empty.
            string[] players = line.team.Split( '/' );

            if (labelScore)
                labelScore.text = line.score.ToString();

            if (labelLocalPlayerName)
                labelLocalPlayerName.text = (players.Length == 2 ? players[0] : line.team);

            if (labelOtherPlayerName)
                labelOtherPlayerName.text = (players.Length == 2 ? players[1] : string.Empty);

            // A rank of -1 is shown as "-".
            if (labelRank)
                labelRank.text = (line.rank == -1) ? "-" : line.rank.ToString();

            // objective is a fraction truncated to a whole percent: 0.857 shows "85%".
            if (labelObjective)
                labelObjective.text = string.Format("{0}%", (int)(line.objective * 100.0));

            if (labelSecret)
                labelSecret.text = line.secret.ToString();

            if (labelTime)
            {
                // time is in seconds: 3725 shows as "01:02:05".
                System.TimeSpan t = new System.TimeSpan(0, 0, line.time);
                labelTime.text = t.ToString();
            }
        }

        public void SetPersonalLine( dradelin.Engine.Networking.PersonalLeaderboard.PersonalLine line )
        {
            string[] players = line.team.Split('/');

            if (labelScore)
                labelScore.text = line.score.ToString();

            if (labelLocalPlayerName)
                labelLocalPlayerName.text = (players.Length == 2 ? players[0] : line.team);

            if (labelOtherPlayerName)
                labelOtherPlayerName.text = (players.Length == 2 ? players[1] : string.Empty);

            if (labelRank)
                labelRank.text = (line.rank == -1) ? "-" : line.rank.ToString();

            if (labelSecret)
                labelSecret.text = line.secret.ToString();

            // The seed is shown as eight hex digits: 255 gives "#000000FF".
            if (labelSeed)
                labelSeed.text = "#" + line.seed.ToString("X8");

            //difficulty
            if (line.difficulty <= 1)
            {
                // Difficulty 1 or less is easy, exactly 2 is normal and 3 or more is hard.
                missionDifficulty.color = easyColor;
            }
            if (line.difficulty == 2)
            {
                missionDifficulty.color = normalColor;
            }
            if (line.difficulty >= 3)
            {
                missionDifficulty.color = hardColor;
            }

            // The company icon is picked by exact name; a name matching none of the three keeps
            // the sprite already set.
            if (line.corpo == "C.L.A.W. Media")
            {
                missionCorpo.sprite = clawMediaIcon;
            }
            if (line.corpo == "LEXYK")
            {
                missionCorpo.sprite = lexykIcon;
            }
            if (line.corpo == "Genethics")
            {
                missionCorpo.sprite = genethicsIcon;
            }

            if (labelObjective)
                labelObjective.text = string.Format("{0}%", (int)(line.objective * 100.0));

            if (labelTime)
            {
                System.TimeSpan t = new System.TimeSpan(0, 0, line.time);
                labelTime.text = t.ToString();
            }
        }

        public void SetWorldLine(dradelin.Engine.Networking.WorldLeaderboard.WorldLine line)
        {
            string[] players = line.team.Split('/');

            // World rows show the average score, not a single result.
            if (labelScore)
                labelScore.text = line.averageScore.ToString();

            if (labelLocalPlayerName)
                labelLocalPlayerName.text = (players.Length == 2 ? players[0] : line.team);

            if (labelOtherPlayerName)
                labelOtherPlayerName.text = (players.Length == 2 ? players[1] : string.Empty);

            if (labelRank)
                labelRank.text = (line.rank == -1) ? "-" : line.rank.ToString();

            if (labelGamePlayed)
                labelGamePlayed.text = line.gamePlayed.ToString();

            if (labelTotalTimePlayed)
            {
                // totalTimePlayed is in seconds and is formatted the same way as the map time.
                System.TimeSpan t = new System.TimeSpan( 0, 0, line.totalTimePlayed );
                labelTotalTimePlayed.text = t.ToString();
            }
        }

        /// <summary>
        /// Fills the row from a local score. rank is the one-based position given by the caller,
        /// and isCurrent marks the player's own row.
        /// </summary>
        public void SetEntry( LeaderBoard.ScoreEntry entry, int rank, bool isCurrent = false )
        {
            if (entry == null)
                return;

            if (labelScore)
                labelScore.text = entry.Score;
            if (labelLocalPlayerName)
                labelLocalPlayerName.text = entry.LocalPlayerName;
            if (labelOtherPlayerName)
                labelOtherPlayerName.text = entry.otherPlayerName;
            if(labelRank)
                labelRank.text = (rank == -1) ? "-" : rank.ToString();

            m_isSelf = isCurrent;

            // StartCoroutine cannot run on an inactive object, so the rank is kept for OnEnable
            // instead.
            if (this.isActiveAndEnabled)
            {
                StartCoroutine(WaitBeforeSetValues(rank));
            }
            else
            {
                waitEnableRank = rank;
            }
        }

        void OnEnable()
        {
            // Starts the delayed styling that SetEntry parked, then clears it so it runs once.
            if (waitEnableRank != -1)
            {
                StartCoroutine(WaitBeforeSetValues(waitEnableRank));
                waitEnableRank = -1;
            }
        }

        /// <summary>
        /// Waits one frame, then applies the rank animation and colours.
        /// </summary>
        public IEnumerator WaitBeforeSetValues(int rank)
        {
            yield return null;
            SetRankValues(rank);
        }

        /// <summary>
        /// Same one-frame delay, for applying a colour set directly.
        /// </summary>
        public IEnumerator WaitBeforeSetColors(LeaderboardLineColor colorSet)
        {
            yield return null;
            SetColors( colorSet );
        }
        void SetRankValues(int rank)
        {
            // Ranks 1 to 3 set the animator's "Player" value to the rank and use their own
            // colours. Any other rank, including -1, sets 0 and the default colours.
            switch (rank)
            {
                case 1:
                    SetRankAnim(rank);
                    SetColors(firstRankColor);
                    break;
                case 2:
                    SetRankAnim(rank);
                    SetColors(secondRankColor);
                    break;
                case 3:
                    SetRankAnim(rank);
                    SetColors(thirdRankColor);
                    break;
                default:
                    SetRankAnim(0);
                    SetColors(defaultColor);
                    break;
            }
        }

        void SetColors( LeaderboardLineColor colorSet )
        {
            if (colorSet == null)
                return;

            SetImageColor(background, colorSet.backgroundColor);
            SetImageColor(vignette, colorSet.vignetteColor);
            SetImageColor(gradiant, colorSet.gradiantColor);
            SetImageColor(arrow, colorSet.arrowColor);            
        }

        void SetImageColor( Image img, Color c )
        {
            if( !img )
            {
                return;
            }

            img.color = c;
        }

        void SetRankAnim( int rank )
        {
            if( !leaderboardEntryAnim )
            {
                return;
            }

            leaderboardEntryAnim.SetInteger( "Player", rank );
        }
        
        /// <summary>
        /// Runs every frame so the local-player colours stay on top of the colours set later by the
        /// rank coroutine.
        /// </summary>
        void Update()
        {
            SetAnimLocalplayer();
        }

        void SetAnimLocalplayer()
        {
            if( !m_isSelf )
            {
                return;
            }

            SetColors(localPlayerColor);
        }
    }
}
