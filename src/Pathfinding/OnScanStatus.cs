namespace Pathfinding
{
    /// <summary>
    /// Called during scanning when an update to the scan progress happens.
    /// </summary>
    public delegate void OnScanStatus(Progress progress);
}
