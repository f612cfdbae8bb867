/*
 * Enum of path result states: not calculated, error, complete or partial.
 */
namespace Pathfinding
{
    public enum PathCompleteState
    {
        NotCalculated,
        Error,
        Complete,
        Partial
    }
}
