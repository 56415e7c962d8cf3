/*
 * Records the state of one scan: its starting point and position, its number and nesting level,
 * the data item it walks, and flags for paging, the while condition, balance and completion.
 * EkScans creates one of these on every EnterScan call. It later overwrites the entry and footer
 * fields directly through SetScanEntry and SetScanFooter. The remaining state is set once in the
 * constructor or changed through the public setters.
 */
using System;
using System.ComponentModel;

namespace EkRtfReport
{
	public  class EkScanInfo:IDisposable
	{

		protected internal EkRtf FOwnerReport;
		/// <summary>
		/// Start point from construction; EkScans.GetScanPnt returns this value for the scan
		/// selected by FNum.
		/// </summary>
		protected internal int FScanPnt;
		protected internal int FCmPosition;
		/// <summary>
		/// FNumber is the 1-based slot of this scan in the EkScans array. FLevel is the nesting
		/// depth when the scan was entered, and SetCurrentScan copies it back into FScLevel.
		/// </summary>
		protected internal int FNumber;
		protected internal int FLevel;

		/// <summary>
		/// Entry fields begin equal to the start values and change only when EkScans.SetScanEntry
		/// stores a new point and sets FIsEntry.
		/// </summary>
		protected internal int FEntryCmPosition;
		protected internal int FScanEntryPnt;
		protected internal bool FIsEntry;

		/// <summary>
		/// Footer fields stay zero with FIsFooter false until EkScans.SetScanFooter fills them in.
		/// </summary>
		protected internal int FFooterCmPosition;
		protected internal int FScanFooterPnt;
		protected internal bool FIsFooter;

		/// <summary>
		/// May be null for a while scan; the EkScans methods GoNext and NotDataSetEof check for
		/// that before touching it.
		/// </summary>
		protected internal EkRtfBase.EkReportDataItem FData;

		protected internal bool FNewPage;
		protected internal bool FNoEof;
		protected internal bool FIsCompleted;

		protected internal bool FFirstPass;
		/// <summary>
		/// When true, EkScans.NotEof also requires the owner report's ManageResult to be true.
		/// </summary>
		protected internal bool FIsWhile;
		protected internal string FWhileString;
		protected internal bool FScanManageResult;

		protected internal bool FBalance;
		protected internal int FFullBalance;
		protected internal string FEmptyBalanceS;

		protected internal int FeklngId;

    protected internal bool Disposed_;


		[Browsable(false)]
		public int CmPosition
		{
      get { return FCmPosition; }
		}

		[Browsable(false)]
		public int EntryCmPosition
		{
      get { return FEntryCmPosition; }
		}

		[Browsable(false)]
		public bool NewPage
		{
      get { return FNewPage; }
		}

		[Browsable(false)]
		public bool NoEof
		{
      get { return FNoEof; }
		}

		[Browsable(false)]
		public bool IsCompleted
		{
      get { return FIsCompleted; }
      set { FIsCompleted = value; }
		}

		[Browsable(false)]
		public bool IsEntry
		{
      get { return FIsEntry; }
		}

		[Browsable(false)]
		public bool IsFooter
		{
      get { return FIsFooter; }
		}

		[Browsable(false)]
		public bool IsWhile
		{
      get { return FIsWhile; }
		}

		[Browsable(false)]
		public string WhileString
		{
      get { return FWhileString; }
		}

		[Browsable(false)]
		public bool ScanManageResult
		{
      get { return FScanManageResult; }
      set { FScanManageResult = value; }
		}

		[Browsable(false)]
		public int EkLngId
		{
      get { return FeklngId; }
		}

		[Browsable(false)]
		public bool FirstPass
		{
      get { return FFirstPass; }
      set { FFirstPass = value; }
		}

		[Browsable(false)]
		public bool Balance
		{
      get { return FBalance; }
      set { FBalance = value; }
		}

		[Browsable(false)]
		public int FullBalance
		{
      get { return FFullBalance; }
      set { FFullBalance = value; }
		}

		[Browsable(false)]
		public string EmptyBalance
		{
      get { return FEmptyBalanceS; }
      set { FEmptyBalanceS = value; }
		}
	
		[Browsable(false)]
		public EkRtf OwnerReport
		{
      get { return FOwnerReport; }
		}

		[Browsable(false)]
		public int Number
		{
      get{return FNumber;}
		}

		[Browsable(false)]
		public int ScanLevel
		{
      get{return FLevel;}
		}

		[Browsable(false)]
		public EkRtfBase.EkReportDataItem Data
		{
      get{return FData;}
		}


       /// <summary>
       /// The entry point and position start as copies of the start values, so ScanEntryPnt returns
       /// the start point until an entry is set. FFirstPass starts true, while the completion,
       /// manage result, balance and footer fields start cleared.
       /// </summary>
       protected internal EkScanInfo(EkRtf OwnerReport, int m_pnt, int m_cmpos, int n, int level, EkRtfBase.EkReportDataItem D, bool m_page, bool m_noeof, bool m_iswhile, string swh, int meklngId)
		{
			FOwnerReport = OwnerReport;
			FScanPnt = m_pnt;

			FScanEntryPnt = m_pnt;
			FCmPosition = m_cmpos;
			FIsEntry = false;
			FEntryCmPosition = m_cmpos;

			FNewPage = m_page;
			FNoEof = m_noeof;
			FIsCompleted = false;

			FFirstPass = true;
			FIsWhile = m_iswhile;
			FWhileString = swh;
			FScanManageResult = false;

			FeklngId = meklngId;

			FBalance = false;
			FFullBalance = 0;
			FEmptyBalanceS = "";

			FNumber = n;
			FData = D;
			FLevel = level;

			FFooterCmPosition = 0;
			FScanFooterPnt = 0;
			FIsFooter = false;
		}

		/// <summary>
		/// Only marks the instance as disposed; a second call returns at once.
		/// </summary>
		public virtual void Dispose()
		{
			if (Disposed_) return;
			Disposed_ = true;
		}

    public virtual void Destroy() { Dispose(); }

	}
}
