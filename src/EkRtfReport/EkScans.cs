/*
 * Keeps every scan entered so far in a flat array and, alongside it, a per-level stack (FScanNum)
 * mapping each nesting depth to the 1-based number of the scan entered at that depth. EnterScan
 * appends a new EkScanInfo and records it at the new level. ExitScan only lowers the level and
 * leaves the array untouched, so finished scans can still be selected by number. SetCurrentScan
 * picks the scan (FNum) on which ScanPnt, GoFirst, GoNext and NotEof act, and resets the level to
 * that scan's own level. SetScanEntry and SetScanFooter instead target the scan at the top of the
 * level stack.
 */
using System;
using System.Linq;
using System.ComponentModel;

namespace EkRtfReport
{
	public  class EkScans:IDisposable
	{
    protected internal EkRtf FOwnerReport;
    /// <summary>
    /// FScCount equals the array length and never decreases, so scan numbers stay distinct until
    /// disposal.
    /// </summary>
    protected internal ushort FScCount;
    protected internal ushort FScLevel;
    protected internal ushort FNum;
    protected internal int FElsIfCount;
    protected internal ushort FScLevelMax;
    /// <summary>
    /// Slot level-1 holds the scan number entered at that level; the array grows but does not
    /// shrink, and it is cleared when the level returns to zero.
    /// </summary>
    protected internal ushort[] FScanNum = null;
    protected internal EkScanInfo[] FArrScanInfo = null;

    protected internal bool Disposed_;

		//public properties

		[Browsable(false)]
		public int ScElsIfCount
		{
      get { return FElsIfCount; }
      set { FElsIfCount = value; }
		}


		[Browsable(false)]
		public ushort ScLevel
		{
			get { return FScLevel;}
		}


		[Browsable(false)]
		public ushort ScCount
		{
			get { return FScCount;}
		}


		[Browsable(false)]
		public int ScanPnt
		{
      get { return GetScanPnt(); }
		}


		[Browsable(false)]
		public int ScanEntryPnt
		{
      get { return GetScanEntryPnt(); }
		}


		[Browsable(false)]
		public int CurrentScanNum
		{
      get { return GetCurrentScanNum(); }
		}

		[Browsable(false)]
		public EkScanInfo CurrentScanInfo
		{
      get { return GetCurrentScanInfo(); }
		}

		[Browsable(false)]
		public EkScanInfo CurrentTopScanInfo
		{
      get { return GetTopScanInfo(); }
		}

		[Browsable(false)]
		public EkRtf OwnerReport
		{
			get { return FOwnerReport;}
		}


			  //protected internal methods
		protected internal int GetCurrentScanNum()
		{
      if (FScLevel > 0) return FScanNum[FScLevel - 1];
      else return 0;
		}

		protected internal EkScanInfo GetCurrentScanInfo()
		{
			EkScanInfo result = null;
      // A zero FNum means no scan is selected, so null is returned instead of indexing.
      if (FNum > 0) result = FArrScanInfo[FNum - 1];
			return result;
		}
	
		protected internal EkScanInfo GetTopScanInfo()
		{
			// Needs FScLevel > 0; returns the scan recorded for the current level, which need not
			// be the one FNum selects.
			return FArrScanInfo[FScanNum[FScLevel - 1] - 1];
		}
	
		protected internal int GetScanPnt()
		{
		  return FArrScanInfo[FNum - 1].FScanPnt;
		}
	
		protected internal int GetScanEntryPnt()
		{
			return FArrScanInfo[FNum - 1].FScanEntryPnt;
		}

		//public methods

		public  EkScans(EkRtf OwnerReport)
		{
			FOwnerReport = OwnerReport;
			FScCount = 0;
			FScLevel = 0;
			FScLevelMax = 0;
			FNum = 0;
			FElsIfCount = 0;
		}

		public  virtual void Dispose()
		{
			if (Disposed_)return;
			FScanNum = null;
			if ((FArrScanInfo != null ? FArrScanInfo.Length : 0) > 0)
			{
				foreach (EkScanInfo l in FArrScanInfo) l.Dispose(); 
			}
			FArrScanInfo = null;
			Disposed_ = true;
		}

    public virtual void Destroy() { Dispose(); }

		public void SetScanEntry(int m_cmpos, int m_pnt)
		{
			EkScanInfo l = FArrScanInfo[CurrentScanNum - 1];

			l.FScanEntryPnt = m_pnt;
			l.FEntryCmPosition = m_cmpos;
			l.FIsEntry = true;
		}

		public void SetScanFooter(int m_cmpos, int m_pnt)
		{
			EkScanInfo l = FArrScanInfo[CurrentScanNum - 1];

			l.FScanFooterPnt = m_pnt;
			l.FFooterCmPosition = m_cmpos;
			l.FIsFooter = true;
		}

		public void EnterScan(int m_cmpos, int m_pnt, EkRtfBase.EkReportDataItem Ds, bool m_page, bool m_noeof, bool m_iswhile, string swh, int meklngId)
		{
			// Example: from empty, the first call gives level 1, count 1 and FScanNum [1]. A
			// nested call gives level 2 and FScanNum [1,2]. After ExitScan and another EnterScan,
			// the count is 3 and FScanNum is [1,3] with no resize.
			FScLevel += 1;

			if (FScLevel > FScLevelMax) FScLevelMax = FScLevel;

			FScCount += 1;
			System.Array.Resize(ref FArrScanInfo, FScCount);
			FArrScanInfo[FScCount - 1] = new EkScanInfo(OwnerReport, m_pnt, m_cmpos, FScCount, FScLevel, Ds, m_page, m_noeof, m_iswhile, swh, meklngId);


			// Resizes only when the stack is shorter than FScLevel, with a null stack counting as
			// length 0.
			if (FScLevel - 1 > (FScanNum != null ? FScanNum.Length : 0) - 1) System.Array.Resize(ref FScanNum, FScLevel);
			FScanNum[FScLevel - 1] = FScCount;
		}


		public void ExitScan()
		{
			if (FScLevel > 0)
			{
				FScLevel -= 1;

				// Back at the outermost level, the stack and the maximum are reset so the next
				// EnterScan rebuilds them.
				if (FScLevel == 0)
				{
					FScLevelMax = 0;
					FScanNum = null;
				}
			}
		}

		/// <summary>
		/// n must be 0 or a number already handed out; 0 deselects and sets the level to 0.
		/// </summary>
		public void SetCurrentScan(ushort n)
		{
      FNum = n;
      if (FNum > 0)
      {
        FScLevel = (ushort)FArrScanInfo[FNum - 1].ScanLevel;
      }
      else
      {
        FScLevel = 0;
      }
		}

		public void GoFirst()
		{
			EkScanInfo Scan = FArrScanInfo[FNum - 1];

			// While scans and table-sourced scans are left where they are rather than rewound.
			if (Scan.IsWhile || Scan.Data.SourceType == EkRtfBase.EkReportSourceType.rsTable) return;

			Scan.Data.First();
		}

		public void GoNext()
		{
			EkScanInfo Scan = FArrScanInfo[FNum - 1];
			// For a non-while scan, Next is always called; for a while scan the inner test reduces
			// to Data == null.
			if (Scan.IsWhile)
				if (!(Scan.IsWhile) || Scan.Data == null) return;
			Scan.Data.Next();
		}

		public bool NotEof()
		{
			EkScanInfo Scan = FArrScanInfo[FNum - 1];

			bool result = true;
      // A while scan also needs the owner's ManageResult; the data-set check still runs either
      // way.
      if (Scan.IsWhile) result = LastManageResult();

			bool NotEof_ = NotDataSetEof();

			return result && NotEof_;
		}

		public bool LastManageResult()
		{
			return OwnerReport.ManageResult;
		}

		public bool NotDataSetEof()
		{
			bool NotEof_ = true;

			EkScanInfo Scan = FArrScanInfo[FNum - 1];

			// A while scan with no data counts as not at end, so only ManageResult can stop it.
			if (!Scan.IsWhile || Scan.IsWhile && Scan.Data != null)
			{
				NotEof_ = !Scan.Data.Eof();
			}

		return NotEof_;
		}
	}
}
