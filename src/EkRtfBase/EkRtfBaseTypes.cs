using EkRtfCons;

namespace EkRtfBase
{
    /// <summary>
    /// To store determine the border
    /// of the image.
    /// </summary>
    public struct EkImageBorder
    {
        /// <summary>
        /// To store the border type of the
        /// image.
        /// </summary>
        public EkImageBorderType BrType;
        /// <summary>
        /// To store the width of the border.
        /// </summary>
        public float Width;
        /// <summary>
        /// To store the color of the border in
        /// TEkColorTable.
        /// </summary>
        public ushort ColorIndex;
    }   // record TEkImageBorder

    /// <summary>
    /// To store the record of the 
    /// Output Tables
    /// </summary>
    public struct EkOutTabRec
    {
        /// <summary>
        /// The run copies n2 - n1 bytes of the temporary output and then writes the table named by
        /// id; id 0 adds no table.
        /// </summary>
        public long n1;
        public long n2;
        public int id;
    }   // structure EkOutTabRec

    #region Types of template fields
    /// <summary>
    /// Represents the kind of content of a template field.
    /// </summary>
    public enum EkRcTypes : byte
    {
        /// <summary>
        /// rcdata: resolved to a column or a function; rcsimple: not resolved, written back as
        /// template text.
        /// </summary>
        rcdata,
        rcsimple,
        rcnottext,
    }
    #endregion


    /// <summary>
    /// To store the border type for an Image
    /// </summary>
    public enum EkImageBorderType : byte
    {
        brNone,
        brSingle,
        brDouble,
        brThick,
        brShadow,
        brDot,
        brHair,
        /// <summary>
        /// MinValue and MaxValue repeat brNone and brHair, the first and last kinds.
        /// </summary>
        MinValue = 0,
        MaxValue = 6,
    }   // type EkImageBorderType
    /// <summary>
    /// To store the Date Order used for Import
    /// </summary>
    public enum EkDateOrder : byte
    {
        /// <summary>
        /// The order in which the parts of an imported date are read.
        /// </summary>
        doMDY,
        doDMY,
        doYMD,
    }   // type EkDateOrder
}
