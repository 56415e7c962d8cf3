namespace EkRtfReport
{
    /// <summary>
    /// событие EkOnScanBefore
    /// </summary>
    public delegate void EkOnScanBefore(
        EkScanInfo ScanInfo
        );
}
