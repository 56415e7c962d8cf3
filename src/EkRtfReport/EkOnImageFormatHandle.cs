namespace EkRtfReport
{
    /// <summary>
    /// событие OnImageFormat
    /// </summary>
    public delegate void EkOnImageFormat(
        EkImageFormatArgs e
        );
}
