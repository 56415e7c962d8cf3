namespace EkRtfBase {
  public class EkBaseReport : System.ComponentModel.Component {}
  public class EkBaseRTFReport : EkBaseReport { public EkBaseRTFReport(System.ComponentModel.IContainer c){} public EkBaseRTFReport(){} public virtual void Destroy(){} }
}
