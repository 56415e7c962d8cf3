/*
 * Carries a chosen image format and its index, defaulting to zero.
 */
namespace EkRtfReport
{
	public  class EkImageFormatArgs
	{
    public int FormatIndex = 0;
    public EkRtfBase.EkImageFormat ImageFormat;
	}
}
