/*
 * Callback types that take a graph node; the cancelable form also returns a bool to its caller.
 */
namespace Pathfinding
{
    public delegate void GraphNodeDelegate(GraphNode node);

    public delegate bool GraphNodeDelegateCancelable(GraphNode node);
}
