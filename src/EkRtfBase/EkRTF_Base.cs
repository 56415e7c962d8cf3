/*
 * Holds the data sources a report reads, plus the bookkeeping for RTF list tables.
 * EkReportDataCollection is a typed CollectionBase of EkReportDataItem objects, each found by its
 * alias. Its Add overloads wrap a DataTable, DataView, rows, row views or an IDataReader in a new
 * item, and insertion rejects a non-empty alias that FindAlias already finds. EkDataField points
 * at one item and a column index, and reads its value through that item. EkRTFListTable keeps
 * paired string and object lists for list and list-override entries, each split into existing and
 * new. It derives fresh numeric IDs from the largest ID held across both halves.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Data;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using EkRtfCons;

namespace EkRtfBase
{
    /// <summary>
    /// Accepts only EkReportDataItem values. OnValidate and OnSet check the type, and OnInsert also
    /// checks the alias for duplicates. Add, Insert and every Add overload go through List, so they
    /// all pass through these hooks.
    /// </summary>
    public class EkReportDataCollection : System.Collections.CollectionBase
    {
        public EkReportDataCollection()
        {
        }

        /// <summary>
        /// Casts the stored object, which the hooks guarantee is an EkReportDataItem. An index
        /// outside 0..Count-1 throws from the inner list.
        /// </summary>
        internal EkReportDataItem GetItem(int Index)
        {
            return (EkReportDataItem)List[Index];
        }

        internal void SetItem(int Index, EkReportDataItem Value)
        {
            List[Index] = Value;
        }

        [Browsable(false)]
        public EkReportDataItem this[int Index]
        {
            get
            {
                return GetItem(Index);
            }
            set
            {
                SetItem(Index, value);
            }
        }

        /// <summary>
        /// The is test is false for null, so null is rejected with ArgumentException just like a
        /// value of the wrong type.
        /// </summary>
        internal void VerifyType(object Value)
        {
            if (!(Value is EkReportDataItem))
                throw new System.ArgumentException("Invalid Report Data Type - EkReportDataItem item expected");
        }

        /// <summary>
        /// CollectionBase calls this before the value is stored. The new item is therefore not yet
        /// in the list when its alias is looked up, and an exception here leaves the collection
        /// unchanged. The cast on the last line relies on VerifyType having passed just before.
        /// </summary>
        protected override void OnInsert(int Index, object Value)
        {
            base.OnInsert(Index, Value);
            VerifyType(Value);
            CheckExceptionExistingName(((EkReportDataItem)Value).Alias);
        }

        protected override void OnRemove(int Index, object Value)
        {
            base.OnRemove(Index, Value);
        }

        /// <summary>
        /// Replacing an item through the indexer checks only its type. The duplicate-alias check
        /// from OnInsert is not repeated here.
        /// </summary>
        protected override void OnSet(int Index, object OldValue, object NewValue)
        {
            base.OnSet(Index, OldValue, NewValue);
            VerifyType(NewValue);
        }

        protected override void OnValidate(object Value)
        {
            base.OnValidate(Value);
            VerifyType(Value);
        }

        public int Add(EkReportDataItem Value)
        {
            return (List.Add(Value));
        }

        /// <summary>
        /// Builds a new item, setting Source and then Alias, and returns the index from List.Add,
        /// which runs the type and duplicate-alias checks. The overloads below differ from this one
        /// only in the static type of Source.
        /// </summary>
        public int Add(System.Data.DataTable Source, string Alias)
        {
            EkReportDataItem Item;

            Item = new EkReportDataItem();
            Item.Source = Source;
            Item.Alias = Alias;
            return (List.Add(Item));
        }

        public int Add(System.Data.DataView Source, string Alias)
        {
            EkReportDataItem Item;

            Item = new EkReportDataItem();
            Item.Source = Source;
            Item.Alias = Alias;
            return (List.Add(Item));
        }

        public int Add(System.Data.DataRow[] Source, string Alias)
        {
            EkReportDataItem Item;

            Item = new EkReportDataItem();
            Item.Source = Source;
            Item.Alias = Alias;
            return (List.Add(Item));
        }

        public int Add(System.Data.DataRowView[] Source, string Alias)
        {
            EkReportDataItem Item;

            Item = new EkReportDataItem();
            Item.Source = Source;
            Item.Alias = Alias;
            return (List.Add(Item));
        }

        public int Add(System.Data.DataRow Source, string Alias)
        {
            EkReportDataItem Item;

            Item = new EkReportDataItem();
            Item.Source = Source;
            Item.Alias = Alias;
            return (List.Add(Item));
        }

        public int Add(System.Data.DataRowView Source, string Alias)
        {
            EkReportDataItem Item;

            Item = new EkReportDataItem();
            Item.Source = Source;
            Item.Alias = Alias;
            return (List.Add(Item));
        }

        public int Add(System.Data.IDataReader Source, string Alias)
        {
            EkReportDataItem Item;

            Item = new EkReportDataItem();
            Item.Source = Source;
            Item.Alias = Alias;
            return (List.Add(Item));
        }

        public int IndexOf(EkReportDataItem Value)
        {
            return (List.IndexOf(Value));
        }

        /// <summary>
        /// Returns the index of the first item whose Alias matches the argument, or -1 when nothing
        /// matches or the collection is empty. The argument is upper-cased and trimmed, but stored
        /// aliases are compared as they are with String.Compare, and items whose Alias is null are
        /// skipped. A null argument throws when ToUpper is called. Example: "orders " becomes
        /// "ORDERS" and matches an item whose Alias is "ORDERS".
        /// </summary>
        public int FindAlias(string Value)
        {
            int Result;
            int i;
            string TmpStr;

            Value = Value.ToUpper().Trim();
            Result = -1;
            i = 0;
            var UpperIndex = this.Count - 1;
            // The do-while runs only when Count is at least 1. i walks from 0 to Count - 1 and the
            // loop breaks at the first match.
            if (UpperIndex >= i)
            {
                var StopIndex = UpperIndex + 1;
                do
                {
                    TmpStr = this[i].Alias;
                    if (!String.ReferenceEquals(TmpStr, null) && (String.Compare(Value, TmpStr) == 0))
                    {
                        Result = i;
                        break;
                    }
                    i++;
                } while (i != StopIndex);
            }

            return Result;
        }

        public void Insert(int Index, EkReportDataItem Value)
        {
            List.Insert(Index, Value);
        }

        public void Remove(EkReportDataItem Value)
        {
            List.Remove(Value);
        }

        /// <summary>
        /// String.Compare against the empty string is positive only for a non-empty value, and null
        /// compares below it. Null or empty aliases therefore skip the lookup and may repeat
        /// freely. Any other alias that FindAlias already finds raises a plain Exception.
        /// </summary>
        public void CheckExceptionExistingName(string Value)
        {
            if (String.Compare(Value, "") > 0 && FindAlias(Value) > -1)
                throw new System.Exception("Data alias with name " + Value + " already exists");
        }

        public bool Contains(EkReportDataItem Value)
        {
            return (List.Contains(Value));
        }
    }
    /// <summary>
    /// Reads one column of one report data item. Both Source and ColumnIndex must be set before
    /// Value is read, because the constructor leaves them at null and -1.
    /// </summary>
    public class EkDataField
    {
        internal EkReportDataItem FSource;
        internal int FColumnIndex;

        public EkDataField()
        {
            FSource = null;
            FColumnIndex = -1;
        }

        [Browsable(false)]
        public EkReportDataItem Source
        {
            get
            {
                return (FSource);
            }
            set
            {
                FSource = value;
            }
        }

        [Browsable(false)]
        public int ColumnIndex
        {
            get
            {
                return this.FColumnIndex;
            }
            set
            {
                this.FColumnIndex = value;
            }
        }

        [Browsable(false)]
        public object Value
        {
            get
            {
                return GetValue();
            }
        }

        /// <summary>
        /// Delegates to the item's GetItemByIndex with the stored column index. While Source is
        /// still null, this throws NullReferenceException.
        /// </summary>
        protected internal object GetValue()
        { return Source.GetItemByIndex(ColumnIndex); }

        public void Free()
        {
        }
    }

    #region Работа со списками

    /// <summary>
    /// Record of one list entry, with its IDs kept as strings. EkRTFListTable parses ListID and
    /// ListTemplateID with Convert.ToInt32 when it searches or numbers entries, so these must hold
    /// integer text; a null ID parses as 0.
    /// </summary>
    public class EkRTFListObject
    {
        public string ListTemplateID;
        public string ListID;
        public string ListName;
        public string StrForCompare;

        public EkRTFListObject(string ListTemplateID, string ListID, string ListName, string StrForCompare)
        {
            this.ListTemplateID = ListTemplateID;
            this.ListID = ListID;
            this.ListName = ListName;
            this.StrForCompare = StrForCompare;
        }
    }
    /// <summary>
    /// Record of one list-override entry. LsID is parsed with Convert.ToInt32 by GetNewLsID, so it
    /// must hold integer text.
    /// </summary>
    public class EkRTFListOverrideObject
    {
        public string ListID;
        public string LsID;
        public string StrForCompare;

        public EkRTFListOverrideObject(string ListID, string LsID, string StrForCompare)
        {
            this.ListID = ListID;
            this.LsID = LsID;
            this.StrForCompare = StrForCompare;
        }

    }
    /// <summary>
    /// Each string list is paired index by index with an ArrayList of objects. AddListString and
    /// AddListOverrideString append to both members of a pair together, so a string and its object
    /// share an index. Lists without the New suffix receive entries added with IsNew false, the New
    /// lists those added with true, and the ID methods scan both.
    /// </summary>
    public class EkRTFListTable : IDisposable
    {
        protected internal string FListPicture;
        protected internal string FListString;
        protected internal string FListOverrideString;
        protected internal List<string> FList;
        protected internal ArrayList FListObj;
        protected internal List<string> FListNew;
        protected internal ArrayList FListNewObj;
        protected internal List<string> FListOverride;
        protected internal ArrayList FListOverrideObj;
        protected internal List<string> FListOverrideNew;
        protected internal ArrayList FListOverrideNewObj;
        protected internal List<string> FPictList;
        protected internal ArrayList FPictListObj;
        protected internal List<string> FPictListNew;
        protected internal ArrayList FPictListNewObj;
        /// <summary>
        /// Used only when the largest existing ID is int.MaxValue and a free ID has to be drawn at
        /// random.
        /// </summary>
        protected internal System.Random Rng;
        protected internal bool Disposed_ = false;
        /// <summary>
        /// Sets every list to null and marks the object disposed, so a second call returns at once.
        /// Afterwards the list properties return null, and the ID methods throw as soon as they
        /// read a list's Count.
        /// </summary>
        public virtual void Dispose()
        {
            if (Disposed_) return;
            FListPicture = "";
            FListString = "";
            FListOverrideString = "";
            FList = null;
            FListObj = null;
            FListNew = null;
            FListNewObj = null;
            FListOverride = null;
            FListOverrideObj = null;
            FListOverrideNew = null;
            FListOverrideNewObj = null;
            FPictList = null;
            FPictListObj = null;
            FPictListNew = null;
            FPictListNewObj = null;
            Rng = null;
            Disposed_ = true;
        }

        public EkRTFListTable()
        {
            FListPicture = "";
            FListString = "";
            FListOverrideString = "";
            FList = new List<string>();
            FListObj = new ArrayList();
            FListNew = new List<string>();
            FListNewObj = new ArrayList();
            FListOverride = new List<string>();
            FListOverrideObj = new ArrayList();
            FListOverrideNew = new List<string>();
            FListOverrideNewObj = new ArrayList();
            FPictList = new List<string>();
            FPictListObj = new ArrayList();
            FPictListNew = new List<string>();
            FPictListNewObj = new ArrayList();
            Rng = new System.Random();
        }

        public List<string> List
        {
            get { return FList; }
        }

        public ArrayList ListObj
        {
            get { return FListObj; }
        }

        public List<string> ListNew
        {
            get { return FListNew; }
        }

        public ArrayList ListNewObj
        {
            get { return FListNewObj; }
        }

        public List<string> ListOverride
        {
            get { return FListOverride; }
        }

        public ArrayList ListOverrideObj
        {
            get { return FListOverrideObj; }
        }

        public List<string> ListOverrideNew
        {
            get { return FListOverrideNew; }
        }

        public ArrayList ListOverrideNewObj
        {
            get { return FListOverrideNewObj; }
        }

        public List<string> PictList
        {
            get { return FPictList; }
        }

        public List<string> PictListNew
        {
            get { return FPictListNew; }
        }

        /// <summary>
        /// IsNew selects which pair receives the entry. The string and its object are appended
        /// together so their indexes stay equal.
        /// </summary>
        public void AddListString(bool IsNew, string s, string ListTemplateID, string ListID, string ListName, string StrForCompare)
        {
            if (!IsNew)
            {
                FList.Add(s);
                FListObj.Add(new EkRTFListObject(ListTemplateID, ListID, ListName, StrForCompare));
            }
            else
            {
                FListNew.Add(s);
                FListNewObj.Add(new EkRTFListObject(ListTemplateID, ListID, ListName, StrForCompare));
            }
        }

        public void AddListOverrideString(bool IsNew, string s, string ListID, string LsID, string StrForCompare)
        {
            if (!IsNew)
            {
                FListOverride.Add(s);
                FListOverrideObj.Add(new EkRTFListOverrideObject(ListID, LsID, StrForCompare));
            }
            else
            {
                FListOverrideNew.Add(s);
                FListOverrideNewObj.Add(new EkRTFListOverrideObject(ListID, LsID, StrForCompare));
            }
        }

        /// <summary>
        /// Parses each ListID in the existing list, then in the new list, and returns true at the
        /// first equal value. A non-numeric ListID throws FormatException during the scan.
        /// </summary>
        public bool ExistsListID(int n)
        {
            int i = 0;
            for (; i <= FListObj.Count - 1; i++)
                if (System.Convert.ToInt32(((EkRTFListObject)FListObj[i]).ListID) == n)
                {
                    return true;
                }
            i = 0;
            for (; i <= FListNewObj.Count - 1; i++)
                if (System.Convert.ToInt32(((EkRTFListObject)FListNewObj[i]).ListID) == n)
                {
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Same two-list scan as ExistsListID, over ListTemplateID.
        /// </summary>
        public bool ExistsListTemplateID(int n)
        {
            int i = 0;
            for (; i <= FListObj.Count - 1; i++)
                if (System.Convert.ToInt32(((EkRTFListObject)FListObj[i]).ListTemplateID) == n)
                {
                    return true;
                }
            i = 0;
            for (; i <= FListNewObj.Count - 1; i++)
                if (System.Convert.ToInt32(((EkRTFListObject)FListNewObj[i]).ListTemplateID) == n)
                {
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Returns one more than the largest ListID found in both object lists. Example: ListIDs
        /// "3", "10" and "7" give a maximum of 10 and a result of 11. With no entries at all, the
        /// result is 1.
        /// </summary>
        public int GetNewListID()
        {
            int Result = 0;
            // Seeding with the first entry rather than 0 lets a set of only negative IDs keep its
            // true maximum. With both lists empty, Result stays 0.
            if (FListObj.Count > 0) Result = System.Convert.ToInt32(((EkRTFListObject)FListObj[0]).ListID);
            else if (FListNewObj.Count > 0) Result = System.Convert.ToInt32(((EkRTFListObject)FListNewObj[0]).ListID);
            int i = 0;
            int n;
            var UpperIndex = FListObj.Count - 1;
            if (UpperIndex >= i)
            {
                var StopIndex = UpperIndex + 1;
                do
                {
                    n = System.Convert.ToInt32(((EkRTFListObject)FListObj[i]).ListID);
                    if (n > Result) Result = n;
                    i++;
                } while (i != StopIndex);
            }
            i = 0;
            UpperIndex = FListNewObj.Count - 1;
            if (UpperIndex >= i)
            {
                var StopIndex = UpperIndex + 1;
                do
                {
                    n = System.Convert.ToInt32(((EkRTFListObject)FListNewObj[i]).ListID);
                    if (n > Result) Result = n;
                    i++;
                } while (i != StopIndex);
            }
            // A maximum from -6 to -1 is reset to 0, so the returned ID is 1. A lower maximum is
            // kept, so a largest ID of -10 yields -9.
            if (Result >= -6 && Result <= -1) Result = 0;
            // Result + 1 cannot be represented when the maximum is int.MaxValue. Instead, a random
            // non-negative value below int.MaxValue is drawn until ExistsListID finds no entry
            // holding it.
            if (Result == int.MaxValue)
            {
                do
                {
                    n = Rng.Next(int.MaxValue);
                } while (ExistsListID(n) || n == -5 || n == -4 || n == -3 || n == -2 || n == -1);
                return n;
            }
            return Result + 1;
        }

        /// <summary>
        /// Uses the same scheme as GetNewListID over ListTemplateID, but only a maximum of exactly
        /// -2 is reset to 0. A maximum of -2 gives 1, while a maximum of -1 gives 0.
        /// </summary>
        public int GetNewListTemplateID()
        {
            int Result = 0;
            if (FListObj.Count > 0) Result = System.Convert.ToInt32(((EkRTFListObject)FListObj[0]).ListTemplateID);
            else if (FListNewObj.Count > 0) Result = System.Convert.ToInt32(((EkRTFListObject)FListNewObj[0]).ListTemplateID);
            int i = 0;
            int n;
            var UpperIndex = FListObj.Count - 1;
            if (UpperIndex >= i)
            {
                var StopIndex = UpperIndex + 1;
                do
                {
                    n = System.Convert.ToInt32(((EkRTFListObject)FListObj[i]).ListTemplateID);
                    if (n > Result) Result = n;
                    i++;
                } while (i != StopIndex);
            }
            i = 0;
            UpperIndex = FListNewObj.Count - 1;
            if (UpperIndex >= i)
            {
                var StopIndex = UpperIndex + 1;
                do
                {
                    n = System.Convert.ToInt32(((EkRTFListObject)FListNewObj[i]).ListTemplateID);
                    if (n > Result) Result = n;
                    i++;
                } while (i != StopIndex);
            }
            if (Result == -2) Result = 0;
            // Same random fallback as in GetNewListID, checked against ExistsListTemplateID
            // instead.
            if (Result == int.MaxValue)
            {
                do
                {
                    n = Rng.Next(int.MaxValue);
                } while (ExistsListTemplateID(n) || n == -1);
                return n;
            }
            return Result + 1;
        }

        /// <summary>
        /// Scans the LsID of both override object lists the same way and returns the maximum plus
        /// one, with no reset range and no random fallback. LsIDs "1" and "2" give 3, and no
        /// overrides gives 1.
        /// </summary>
        public int GetNewLsID()
        {
            int Result = 0;
            if (FListOverrideObj.Count > 0) Result = System.Convert.ToInt32(((EkRTFListOverrideObject)FListOverrideObj[0]).LsID);
            else if (FListOverrideNewObj.Count > 0) Result = System.Convert.ToInt32(((EkRTFListOverrideObject)FListOverrideNewObj[0]).LsID);
            int i = 0;
            int n;
            var UpperIndex = FListOverrideObj.Count - 1;
            if (UpperIndex >= i)
            {
                var StopIndex = UpperIndex + 1;
                do
                {
                    n = System.Convert.ToInt32(((EkRTFListOverrideObject)FListOverrideObj[i]).LsID);
                    if (n > Result) Result = n;
                    i++;
                } while (i != StopIndex);
            }
            i = 0;
            UpperIndex = FListOverrideNewObj.Count - 1;
            if (UpperIndex >= i)
            {
                var StopIndex = UpperIndex + 1;
                do
                {
                    n = System.Convert.ToInt32(((EkRTFListOverrideObject)FListOverrideNewObj[i]).LsID);
                    if (n > Result) Result = n;
                    i++;
                } while (i != StopIndex);
            }
            return Result + 1;
        }
    }

    #endregion

}
