namespace EkRtfReport
{
    /// <summary>
    /// событие OnScanRecord
    /// </summary>
    public delegate void EkOnScanRecord(
        EkScanInfo ScanInfo
    );
}
