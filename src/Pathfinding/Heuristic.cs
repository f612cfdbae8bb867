/*
 * Enum of distance heuristic choices: Manhattan, diagonal Manhattan, Euclidean or none.
 */
namespace Pathfinding
{
    public enum Heuristic
    {
        Manhattan,
        DiagonalManhattan,
        Euclidean,
        None
    }
}
