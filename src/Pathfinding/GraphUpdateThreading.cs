/*
 * Enum of where a graph update runs: Unity thread, separate thread, or separate with Unity init.
 */
namespace Pathfinding
{
    public enum GraphUpdateThreading
    {
        UnityThread,
        SeparateThread,
        SeparateAndUnityInit
    }
}
