/*
 * Wraps total-station setup points and groups one station, one backsight and one foresight into a
 * traverse set tied to a single setup record. TsSetupPoint keeps the point struct, the setup
 * record and its own index in that record. Names, heights and locations come from the struct.
 * Prism and auto-lock values are fetched from the record by that index on every read.
 * TraversePointSet holds the three points plus the record. DeactivateSetup saves and then unloads
 * the record, and Dispose unloads it and drops the set's reference.
 */
using System;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Position;

internal class TsSetupPoint : ITSSetupPoint
{
	private readonly ITsSetupRecord m_setupRecord;

	private readonly JOB_TS_SETUP_POINT m_pointInfo;

	private readonly NLLocation m_PointLocationAutoBrimeto;

	private readonly int iIndex;

	private readonly bool m_bControlPoint;

	public TSSetupPointType PointType
	{
		get
		{
			// Any subtype not listed here, such as ptsType_TS_StationPoint_Reverse, falls through
			// to Point.
			switch (m_pointInfo.ePointRecSubType)
			{
				case jobPointSubType.ptsType_TS_StationPoint:
					return TSSetupPointType.Station;
				case jobPointSubType.ptsType_TS_BackSightPoint:
					return TSSetupPointType.BackSight;
				case jobPointSubType.ptsType_TS_ForeSightPoint:
				case jobPointSubType.ptsType_TS_ForeSightPoint_Reverse:
					return TSSetupPointType.Point;
			}
			return TSSetupPointType.Point;
		}
	}

	public string PointName => m_pointInfo.wzPointName;

	public string PointCode => m_pointInfo.wzPointDescription;

	public bool AutoLock
	{
		get
		{
			// The body returns on its first pass, so this yields the extra info at iIndex, or
			// false only when the record has no setup points.
			for (int i = 0; i < m_setupRecord.SetupPointCount; i++)
			{
				m_setupRecord.GetTsStationSetupPointTargetExtraInfo(iIndex, out var pTargetExtraInfo);
				return pTargetExtraInfo.bAutoLock;
			}
			return false;
		}
	}

	public bool HasNoDesignElevation
	{
		get
		{
			// True exactly when dSD holds the NL_MISSING_DOUBLE sentinel.
			if (m_pointInfo.dSD == NLConstants.NL_MISSING_DOUBLE)
			{
				return true;
			}
			return false;
		}
	}

	public InstrumentsInterface.PrismModes PrismMode
	{
		get
		{
			// With no setup points the enum's default value is returned without querying the
			// record.
			if (m_setupRecord.SetupPointCount <= 0)
			{
				return default(InstrumentsInterface.PrismModes);
			}
			m_setupRecord.GetTsStationSetupPointTargetExtraInfo(iIndex, out var pTargetExtraInfo);
			return pTargetExtraInfo.ePrismMode;
		}
	}

	public int PrismId
	{
		get
		{
			// Same pattern as AutoLock: the info at iIndex, or 0 when the record has no setup
			// points.
			for (int i = 0; i < m_setupRecord.SetupPointCount; i++)
			{
				m_setupRecord.GetTsStationSetupPointTargetExtraInfo(iIndex, out var pTargetExtraInfo);
				return pTargetExtraInfo.iPrismId;
			}
			return 0;
		}
	}

	/// <summary>
	/// Fixed at construction: design coordinates for either station subtype, measured coordinates
	/// for every other subtype.
	/// </summary>
	public NLLocation Location => m_PointLocationAutoBrimeto;

	/// <summary>
	/// Built fresh on each read from the measured fields, whatever the subtype.
	/// </summary>
	public NLLocation MeasuredLocation => new NLLocation(m_pointInfo.dMeasuredE, m_pointInfo.dMeasuredN, m_pointInfo.dMeasuredElv);

	public bool ControlMatched => m_bControlPoint;

	public ShotPrismInfo PrismInfo
	{
		get
		{
			ShotPrismInfo shotPrismInfo = new ShotPrismInfo();
			// Every pass reads the same iIndex, so the five fields come from this point's target;
			// with zero setup points the ShotPrismInfo is returned as constructed.
			for (int i = 0; i < m_setupRecord.SetupPointCount; i++)
			{
				JOB_TS_SETUP_POINT_TARGET_INFO targetInfo = m_setupRecord.TempTsStationSetupPointTargetInfo(iIndex);
				shotPrismInfo.ePrismType = targetInfo.ePrismType;
				shotPrismInfo.dPrismOffset = targetInfo.dPrismOffset;
				shotPrismInfo.sCustomPrismName = targetInfo.wzCustomPrismName;
				shotPrismInfo.dTargetHeight = targetInfo.dTargetHeight;
				shotPrismInfo.dPrismConstant = targetInfo.dPrismConstant;
			}
			return shotPrismInfo;
		}
	}

	public double Height
	{
		get
		{
			// Stations report instrument height, backsights and points report target height; the
			// 1E-08 arm is reached only if PointType yields a value outside these three.
			return PointType switch
			{
				TSSetupPointType.Station => m_pointInfo.dInstrumentHeight, 
				TSSetupPointType.BackSight => m_pointInfo.dTargetHeight, 
				TSSetupPointType.Point => m_pointInfo.dTargetHeight, 
				_ => 1E-08, 
			};
		}
	}

	public TsSetupPoint(JOB_TS_SETUP_POINT pointInfo, ITsSetupRecord setupRecord, int iSetupPtIndex, bool bControlPt)
	{
		m_pointInfo = pointInfo;
		if (pointInfo.ePointRecSubType == jobPointSubType.ptsType_TS_StationPoint_Reverse || pointInfo.ePointRecSubType == jobPointSubType.ptsType_TS_StationPoint)
		{
			m_PointLocationAutoBrimeto = new NLLocation(pointInfo.dDesignE, pointInfo.dDesignN, pointInfo.dDesignElv);
		}
		else
		{
			m_PointLocationAutoBrimeto = new NLLocation(pointInfo.dMeasuredE, pointInfo.dMeasuredN, pointInfo.dMeasuredElv);
		}
		// iIndex is this point's position in the record and is what every later target-info lookup
		// uses.
		iIndex = iSetupPtIndex;
		m_setupRecord = setupRecord;
		m_bControlPoint = bControlPt;
	}
}

internal class TraversePointSet : ITSTraversePointSet, IDisposable
{
	private TsSetupPoint m_Station;

	private TsSetupPoint m_BackSight;

	private TsSetupPoint m_ForeSight;

	private ITsSetupRecord m_setupRecord;

	public ITSSetupPoint StationPoint => m_Station;

	public ITSSetupPoint BacksightPoint => m_BackSight;

	public ITSSetupPoint ForesightPoint => m_ForeSight;

	public int TraverseSetupIndex
	{
		get
		{
			int index = -1;
			// The record writes the index through ref; a false return maps to -1, just like the
			// initial value.
			if (!m_setupRecord.GetTsTraverseSetupRecordIndex(ref index))
			{
				return -1;
			}
			return index;
		}
	}

	/// <summary>
	/// Deactivates the current transverse setup
	/// </summary>
	public bool DeactivateSetup()
	{
		bool deactivated = false;
		// Nothing is saved or unloaded when deactivation fails; on success the record is saved
		// before it is unloaded.
		if (m_setupRecord.DeactivateTsTraverseSetup())
		{
			m_setupRecord.SaveTsSetup();
			deactivated = true;
			m_setupRecord.UnloadTsSetup();
		}
		return deactivated;
	}

	/// <summary>
	/// constructor
	/// </summary>
	public TraversePointSet(TsSetupPoint Station, TsSetupPoint BackSight, TsSetupPoint ForeSight, ITsSetupRecord setupRecord)
	{
		m_Station = Station;
		m_BackSight = BackSight;
		m_ForeSight = ForeSight;
		m_setupRecord = setupRecord;
	}

	public void Dispose()
	{
		// Nulling the reference makes a second Dispose call do nothing.
		if (m_setupRecord != null)
		{
			m_setupRecord.UnloadTsSetup();
		}
		m_setupRecord = null;
	}
}
