/*
 * The declared order is Four, Eight, Six, so the underlying values 0, 1 and 2 do not follow the
 * counts.
 */
namespace Pathfinding
{
    public enum NumNeighbours
    {
        Four,
        Eight,
        Six
    }
}
