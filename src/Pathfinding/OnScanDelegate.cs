/*
 * Callback type that receives the AstarPath script instance and returns nothing.
 */
namespace Pathfinding
{
    public delegate void OnScanDelegate(AstarPath script);
}
