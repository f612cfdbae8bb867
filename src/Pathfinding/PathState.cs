/*
 * Enum of path stages, declared in order from Created through both queues to Returned.
 */
namespace Pathfinding
{
    public enum PathState
    {
        Created,
        PathQueue,
        Processing,
        ReturnQueue,
        Returned
    }
}
