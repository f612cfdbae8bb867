/*
 * Plain holder for one score and the two player names.
 */
using UnityEngine;

namespace dradelin.Game.GUI
{
    public class LeaderBoardEntry
    {

        public string LocalPlayerName { get; set; }
        public string otherPlayerName { get; set; }
        public string Score { get; set; }
    }
}
