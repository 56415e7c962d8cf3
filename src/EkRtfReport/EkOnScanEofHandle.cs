namespace EkRtfReport
{
    /// <summary>
    /// событие OnScanEof
    /// </summary>
    public delegate void EkOnScanEof(
        EkScanInfo ScanInfo
        );
}
