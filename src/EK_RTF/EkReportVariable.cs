namespace EkRtfBase {
  public class EkReportVariable { public EkReportVariable(EkBaseReport o){} } // placeholder
  public struct EkRowContent {} // placeholder
  public static class EkRtfBase {} // placeholder
}
