/*
 * Enum of path logging levels, from None and Normal through Heavy to in-game and errors-only.
 */
namespace Pathfinding
{
    public enum PathLog
    {
        None,
        Normal,
        Heavy,
        InGame,
        OnlyErrors
    }
}
