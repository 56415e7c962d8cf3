/*
 * Puts one ADO.NET data source behind a single row cursor. The source can be a DataTable, a
 * DataView, an array of DataRow or DataRowView, a single row or row view, or an IDataReader.
 * SetSource sorts the object into FSourceType and resets the cursor, and most later methods branch
 * on that kind. Indexed sources keep their position in FRecNo, measured against GetRowCount. A
 * reader keeps only FReaderRow, so First does nothing for it and Prior and Last throw through
 * CheckForward. Values and column details come from the reader itself or from the columns of the
 * underlying DataTable.
 */
using System;
using System.ComponentModel;
using System.Data;

namespace EkRtfBase
{
    /// <summary>
    /// Kind of the data source of an EkReportDataItem
    /// </summary>
    public enum EkReportSourceType : byte
    {
        /// <summary>
        /// IDataReader: a table read forward only, it cannot go back to its first row
        /// </summary>
        rsTable,
        rsDataTable,
        rsDataView,
        rsDataRows,
        rsDataRowViews,
        /// <summary>
        /// The two single-row kinds count as one row, so Next moves them from row 0 to Eof.
        /// </summary>
        rsDataRow,
        rsDataRowView,
    }   // type EkReportSourceType

    /// <summary>
    /// One data source of the report under its alias, moved row by row
    /// </summary>
    public class EkReportDataItem
    {
        protected internal object FSource;
        protected internal string FAlias;
        protected internal EkReportSourceType FSourceType;
        // current row; the row count is past the last row (Eof)
        protected internal int FRecNo;
        /// <summary>
        /// Set by SetSource, First, Prior at row 0 and Last on an empty source; cleared by every
        /// Next.
        /// </summary>
        protected internal bool FBof;
        // IDataReader: false when Read() found no more rows
        protected internal bool FReaderRow;

        /// <summary>
        /// Assign Source before calling the cursor methods, because they cast FSource to the kind
        /// held in FSourceType.
        /// </summary>
        public EkReportDataItem()
        {
            FSource = null;
            FAlias = "";
            FSourceType = EkReportSourceType.rsDataTable;
            FRecNo = 0;
            FBof = true;
            FReaderRow = false;
        }

        [Browsable(false)]
        public object Source
        {
            get { return FSource; }
            set { SetSource(value); }
        }

        /// <summary>
        /// Alias kept upper-cased and trimmed, the way FindAlias looks for it
        /// </summary>
        [Browsable(false)]
        public string Alias
        {
            get { return FAlias; }
            // For example, " orders " is stored as "ORDERS"; null stays null.
            set { FAlias = value == null ? null : value.ToUpper().Trim(); }
        }

        [Browsable(false)]
        public EkReportSourceType SourceType
        {
            get { return FSourceType; }
        }

        protected internal void SetSource(object Value)
        {
            // The kind is worked out before any field is written, so an unsupported value throws
            // and leaves the previous source and cursor as they were.
            if (Value is DataTable)
                FSourceType = EkReportSourceType.rsDataTable;
            else if (Value is DataView)
                FSourceType = EkReportSourceType.rsDataView;
            else if (Value is DataRow[])
                FSourceType = EkReportSourceType.rsDataRows;
            else if (Value is DataRowView[])
                FSourceType = EkReportSourceType.rsDataRowViews;
            else if (Value is DataRow)
                FSourceType = EkReportSourceType.rsDataRow;
            else if (Value is DataRowView)
                FSourceType = EkReportSourceType.rsDataRowView;
            else if (Value is IDataReader)
                FSourceType = EkReportSourceType.rsTable;
            else
                throw new System.ArgumentException("Invalid report data source type: " + (Value == null ? "null" : Value.GetType().FullName));
            FSource = Value;
            FRecNo = 0;
            FBof = true;
            // the reader stands on its first row, as the other sources do
            if (FSourceType == EkReportSourceType.rsTable)
                FReaderRow = ((IDataReader)FSource).Read();
        }

        /// <summary>
        /// A reader also gets 1 here, but Next and Eof check for a reader before calling this, and
        /// Last throws for one.
        /// </summary>
        protected internal int GetRowCount()
        {
            switch (FSourceType)
            {
                case EkReportSourceType.rsDataTable:
                    return ((DataTable)FSource).Rows.Count;
                case EkReportSourceType.rsDataView:
                    return ((DataView)FSource).Count;
                case EkReportSourceType.rsDataRows:
                    return ((DataRow[])FSource).Length;
                case EkReportSourceType.rsDataRowViews:
                    return ((DataRowView[])FSource).Length;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Empty arrays and readers give null, which ColumnsCount turns into 0.
        /// </summary>
        protected internal DataColumnCollection GetColumns()
        {
            switch (FSourceType)
            {
                case EkReportSourceType.rsDataTable:
                    return ((DataTable)FSource).Columns;
                case EkReportSourceType.rsDataView:
                    return ((DataView)FSource).Table.Columns;
                case EkReportSourceType.rsDataRows:
                    if (((DataRow[])FSource).Length == 0) return null;
                    return ((DataRow[])FSource)[0].Table.Columns;
                case EkReportSourceType.rsDataRowViews:
                    if (((DataRowView[])FSource).Length == 0) return null;
                    return ((DataRowView[])FSource)[0].Row.Table.Columns;
                case EkReportSourceType.rsDataRow:
                    return ((DataRow)FSource).Table.Columns;
                case EkReportSourceType.rsDataRowView:
                    return ((DataRowView)FSource).Row.Table.Columns;
                default:
                    return null;
            }
        }

        /// <summary>
        /// A reader reports its own field names; every other source takes them from its table's
        /// columns.
        /// </summary>
        protected internal string GetColumnName(int Column)
        {
            if (FSourceType == EkReportSourceType.rsTable)
                return ((IDataReader)FSource).GetName(Column);
            return GetColumns()[Column].ColumnName;
        }

        protected internal void CheckForward(string Operation)
        {
            if (FSourceType == EkReportSourceType.rsTable)
                throw new System.Exception("Data alias " + FAlias + " reads forward only, " + Operation + " is not possible");
        }

        public void First()
        {
            // a reader cannot go back: it stays where it is
            if (FSourceType == EkReportSourceType.rsTable) return;
            FRecNo = 0;
            FBof = true;
        }

        /// <summary>
        /// Example with 3 rows: FRecNo goes 0, 1, 2, 3, and at 3 Eof is true and further calls stay
        /// at 3. A reader calls Read only while it still had a row, so it is never read past its
        /// end.
        /// </summary>
        public void Next()
        {
            if (FSourceType == EkReportSourceType.rsTable)
            {
                if (FReaderRow)
                    FReaderRow = ((IDataReader)FSource).Read();
                FBof = false;
                return;
            }
            if (FRecNo < GetRowCount())
                FRecNo++;
            FBof = false;
        }

        /// <summary>
        /// From the Eof position (FRecNo equal to the row count) this steps back onto the last row;
        /// on row 0 it stays put and sets Bof instead.
        /// </summary>
        public void Prior()
        {
            CheckForward("PRIOR");
            if (FRecNo > 0)
                FRecNo--;
            else
                FBof = true;
        }

        /// <summary>
        /// Example: 5 rows put FRecNo at 4 with Bof false. 0 rows give FRecNo 0 with Bof true, and
        /// Eof is then true as well, because 0 &gt;= 0.
        /// </summary>
        public void Last()
        {
            CheckForward("LAST");
            int n = GetRowCount();
            FRecNo = n > 0 ? n - 1 : 0;
            FBof = n == 0;
        }

        /// <summary>
        /// True past the last row (and for a source without rows)
        /// </summary>
        public bool Eof()
        {
            // After SetSource or Next, FReaderRow holds the result of the last Read.
            if (FSourceType == EkReportSourceType.rsTable)
                return !FReaderRow;
            return FRecNo >= GetRowCount();
        }

        /// <summary>
        /// True on the first row after First, or after Prior on the first row
        /// </summary>
        public bool Bof()
        {
            return FBof;
        }

        /// <summary>
        /// Value of the current row's column; null for DBNull and when there is no current row
        /// </summary>
        public object GetItemByIndex(int Column)
        {
            object Result;
            // Checking Eof first stops FRecNo, once it reaches the row count, from indexing past
            // the rows. A single row after one Next has FRecNo 1 against a count of 1, so it gives
            // null here.
            if (Eof()) return null;
            switch (FSourceType)
            {
                case EkReportSourceType.rsTable:
                    Result = ((IDataReader)FSource).GetValue(Column);
                    break;
                case EkReportSourceType.rsDataTable:
                    Result = ((DataTable)FSource).Rows[FRecNo][Column];
                    break;
                case EkReportSourceType.rsDataView:
                    Result = ((DataView)FSource)[FRecNo][Column];
                    break;
                case EkReportSourceType.rsDataRows:
                    Result = ((DataRow[])FSource)[FRecNo][Column];
                    break;
                case EkReportSourceType.rsDataRowViews:
                    Result = ((DataRowView[])FSource)[FRecNo][Column];
                    break;
                case EkReportSourceType.rsDataRow:
                    Result = ((DataRow)FSource)[Column];
                    break;
                // Only rsDataRowView reaches this branch, because every other kind has its own
                // case.
                default:
                    Result = ((DataRowView)FSource)[Column];
                    break;
            }
            // DBNull is mapped to null, so callers test for one empty marker only.
            if (Result is DBNull) return null;
            return Result;
        }

        /// <summary>
        /// Reader types come from the reader; the others come from DataColumn.DataType.
        /// </summary>
        public Type GetColumnType(int Column)
        {
            if (FSourceType == EkReportSourceType.rsTable)
                return ((IDataReader)FSource).GetFieldType(Column);
            return GetColumns()[Column].DataType;
        }

        /// <summary>
        /// An empty row array has no table to ask, so it reports 0 columns.
        /// </summary>
        public int ColumnsCount()
        {
            if (FSourceType == EkReportSourceType.rsTable)
                return ((IDataReader)FSource).FieldCount;
            DataColumnCollection Columns = GetColumns();
            return Columns == null ? 0 : Columns.Count;
        }

        /// <summary>
        /// Index of the column by its name (case-insensitive), -1 when missing
        /// </summary>
        public int IndexOf(string ColumnName)
        {
            // The search is linear and ignores case. With duplicate names the first match wins, so
            // "Name" finds column 2 before a later "NAME".
            int n = ColumnsCount();
            for (int i = 0; i < n; i++)
                if (String.Compare(GetColumnName(i), ColumnName, true) == 0)
                    return i;
            return -1;
        }
    }
}
