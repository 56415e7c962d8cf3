using System;
using System.ComponentModel;
using EkRtfCons;

namespace EkRtfBase
{
    /// <summary>
    /// A report variable (or a local value of an expression).
    /// It keeps the value it was given and its type: setting one As... property
    /// sets the type, reading another converts the value.
    /// </summary>
    public class EkReportVariable
    {
        /// <summary>
        /// The owning report supplies TrueValue, FalseValue and DecimalSeparator to the conversions
        /// below, so it must be set before a boolean or a number kept as a string is read.
        /// </summary>
        protected internal EkBaseReport FReport;
        protected internal string FName;
        /// <summary>
        /// Local values are temporaries of one expression; VAR, SET, ":=" and the dataset functions
        /// refuse them where a variable name is required.
        /// </summary>
        protected internal bool FLocal;
        /// <summary>
        /// Stays ekdtUnknown until a value or a type is set; operators throw "Operand type unknown"
        /// for such a variable.
        /// </summary>
        protected internal EkDataType FDataType;
        // string, double, long, bool or DateTime; null while not set
        protected internal object FValue;

        public EkReportVariable(EkBaseReport Report)
        {
            FReport = Report;
            FName = "";
            FLocal = false;
            FDataType = EkDataType.ekdtUnknown;
            FValue = null;
        }

        [Browsable(false)]
        public string Name
        {
            get { return FName; }
            set { FName = value; }
        }

        /// <summary>
        /// True for a value local to an expression (not a named report variable)
        /// </summary>
        [Browsable(false)]
        public bool Local
        {
            get { return FLocal; }
            set { FLocal = value; }
        }

        /// <summary>
        /// Setting the type converts the kept value to it (a constant given as a
        /// string becomes a number, a boolean ...); ekdtUnknown only marks the type.
        /// </summary>
        [Browsable(false)]
        public EkDataType DataType
        {
            get { return FDataType; }
            set { SetDataType(value); }
        }

        [Browsable(false)]
        public string AsString
        {
            get { return GetAsString(); }
            set { SetValue(value, EkDataType.ekdtString); }
        }

        [Browsable(false)]
        public double AsFloat
        {
            get { return GetAsFloat(); }
            set { SetValue(value, EkDataType.ekdtNumber); }
        }

        [Browsable(false)]
        public long AsInteger
        {
            get { return GetAsInteger(); }
            // Stored as long, so AsInteger gives it back exactly instead of through a double.
            set { SetValue(value, EkDataType.ekdtNumber); }
        }

        /// <summary>
        /// The date without its time
        /// </summary>
        [Browsable(false)]
        public DateTime AsDate
        {
            get { return GetAsDateTime().Date; }
            set { SetValue(value.Date, EkDataType.ekdtDateTime); }
        }

        [Browsable(false)]
        public DateTime AsDateTime
        {
            get { return GetAsDateTime(); }
            set { SetValue(value, EkDataType.ekdtDateTime); }
        }

        [Browsable(false)]
        public bool AsBoolean
        {
            get { return GetAsBoolean(); }
            set { SetValue(value, EkDataType.ekdtBoolean); }
        }

        protected internal void SetValue(object Value, EkDataType Type)
        {
            FValue = Value;
            FDataType = Type;
        }

        protected internal void SetDataType(EkDataType Value)
        {
            // With no value yet only the type is changed; the first As... write then sets value
            // and type together.
            if (Value != FDataType && FValue != null)
                switch (Value)
                {
                    case EkDataType.ekdtString:
                        FValue = GetAsString();
                        break;
                    case EkDataType.ekdtNumber:
                        // An integer already held as long stays long, so AsInteger keeps digits a
                        // double would lose.
                        if (!(FValue is long))
                            FValue = GetAsFloat();
                        break;
                    case EkDataType.ekdtBoolean:
                        FValue = GetAsBoolean();
                        break;
                    case EkDataType.ekdtDateTime:
                        FValue = GetAsDateTime();
                        break;
                }
            // ekdtUnknown has no case: the kept value stays as it is and only the type is marked.
            FDataType = Value;
        }

        /// <summary>
        /// A number in the current format (as DecimalSeparator), a boolean as the
        /// report's TrueValue / FalseValue, a date without a zero time.
        /// </summary>
        protected internal string GetAsString()
        {
            if (FValue == null) return "";
            if (FValue is string) return (string)FValue;
            if (FValue is bool) return (bool)FValue ? FReport.TrueValue : FReport.FalseValue;
            if (FValue is DateTime)
            {
                DateTime d = (DateTime)FValue;
                // A date at midnight prints as a short date; any time of day gives the full date
                // and time.
                if (d.TimeOfDay.Ticks == 0) return d.ToShortDateString();
                return d.ToString();
            }
            // Numbers print in the current culture, so 12.5 may come out as "12,5".
            return Convert.ToString(FValue);
        }

        /// <summary>
        /// A string is read with "." or the report's DecimalSeparator, as VAL does;
        /// a date gives its OLE Automation value; a boolean 1 or 0.
        /// </summary>
        protected internal double GetAsFloat()
        {
            if (FValue == null) return 0.0;
            if (FValue is string)
            {
                string s = (string)FValue;
                // Every "." becomes the separator and the text is then parsed in the current
                // culture: "12.5" with separator "," is read as 12,5; text that does not parse
                // throws.
                if (FReport.DecimalSeparator != ".")
                    s = s.Replace(".", FReport.DecimalSeparator);
                return Convert.ToDouble(s);
            }
            // Days since the OLE Automation base with the time as fraction: noon of day 1 is 1.5.
            if (FValue is DateTime) return ((DateTime)FValue).ToOADate();
            return Convert.ToDouble(FValue);
        }

        protected internal long GetAsInteger()
        {
            if (FValue is long) return (long)FValue;
            // Convert.ToInt64 rounds halves to even: 2.5 gives 2, 3.5 gives 4.
            return Convert.ToInt64(GetAsFloat());
        }

        /// <summary>
        /// A string is true when it is the report's TrueValue or "TRUE" in any case
        /// (as the FBOOL format reads it); a number when it is not zero.
        /// </summary>
        protected internal bool GetAsBoolean()
        {
            if (FValue == null) return false;
            if (FValue is string)
            {
                string s = (string)FValue;
                // The match with TrueValue is exact; only "TRUE" is compared without case.
                return s == FReport.TrueValue || s.ToUpper() == "TRUE";
            }
            if (FValue is bool) return (bool)FValue;
            // A date is true unless it is the OLE Automation base at midnight, whose value is 0.
            return GetAsFloat() != 0;
        }

        protected internal DateTime GetAsDateTime()
        {
            // An unset value reads as DateTime.MinValue.
            if (FValue == null) return new DateTime();
            if (FValue is DateTime) return (DateTime)FValue;
            // Parsed in the current culture; text that is not a date throws.
            if (FValue is string) return Convert.ToDateTime((string)FValue);
            // Numbers and booleans are read as OLE Automation dates: true (1) is one day after the
            // base.
            return DateTime.FromOADate(GetAsFloat());
        }
    }
}
