/*
 * Holds one quarter's Hilbert index, grid axes and ground rectangle.
 */
using UnityEngine;

namespace dradelin.Engine.Level
{
    public class GameQuarter : MonoBehaviour
    {
        public uint hilbertIndex;
        public uint[] hilbertAxes;

        public Rect surface;
    }
}
