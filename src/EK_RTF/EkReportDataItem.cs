namespace EkRtfBase {
  public class EkReportDataItem {} // placeholder
  public enum EkReportSourceType { rsTable }
}
