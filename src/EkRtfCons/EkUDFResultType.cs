namespace EkRtfCons
{
    #region Enumerted type EkUDFResultType
    /// <summary>
    /// Represent the type of the Results 
    /// of the User Defined Function Evaluation.
    /// </summary>
    public enum EkUDFResultType : byte
    {
        /// <summary>
        /// udfrNil is zero, so it is the default result type.
        /// </summary>
        udfrNil,
        udfrEkReportVariable,
        udfrImage,
        udfrMemoryStream,
    }
    #endregion
}
