using System;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Position;

internal class TsSetupPoint : ITSSetupPoint
{
	private readonly ITsSetupRecord m_pSetupTraverseJobAccessMniItf;

	private readonly JOB_TS_SETUP_POINT m_TempSetupTraversePointInfo;

	private readonly NLLocation m_PointLocationAutoBrimeto;

	private readonly int iIndex;

	private readonly bool m_bControlPoint;

	public TSSetupPointType PointType
	{
		get
		{
			switch (m_TempSetupTraversePointInfo.ePointRecSubType)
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

	public string PointName => m_TempSetupTraversePointInfo.wzPointName;

	public string PointCode => m_TempSetupTraversePointInfo.wzPointDescription;

	public bool AutoLock
	{
		get
		{
			for (int i = 0; i < m_pSetupTraverseJobAccessMniItf.SetupPointCount; i++)
			{
				m_pSetupTraverseJobAccessMniItf.GetTsStationSetupPointTargetExtraInfo(iIndex, out var pTargetExtraInfo);
				return pTargetExtraInfo.bAutoLock;
			}
			return false;
		}
	}

	public bool HasNoDesignElevation
	{
		get
		{
			if (m_TempSetupTraversePointInfo.dSD == NLConstants.NL_MISSING_DOUBLE)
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
			if (m_pSetupTraverseJobAccessMniItf.SetupPointCount <= 0)
			{
				return default(InstrumentsInterface.PrismModes);
			}
			m_pSetupTraverseJobAccessMniItf.GetTsStationSetupPointTargetExtraInfo(iIndex, out var pTargetExtraInfo);
			return pTargetExtraInfo.ePrismMode;
		}
	}

	public int PrismId
	{
		get
		{
			for (int i = 0; i < m_pSetupTraverseJobAccessMniItf.SetupPointCount; i++)
			{
				m_pSetupTraverseJobAccessMniItf.GetTsStationSetupPointTargetExtraInfo(iIndex, out var pTargetExtraInfo);
				return pTargetExtraInfo.iPrismId;
			}
			return 0;
		}
	}

	public NLLocation Location => m_PointLocationAutoBrimeto;

	public NLLocation MeasuredLocation => new NLLocation(m_TempSetupTraversePointInfo.dMeasuredE, m_TempSetupTraversePointInfo.dMeasuredN, m_TempSetupTraversePointInfo.dMeasuredElv);

	public bool ControlMatched => m_bControlPoint;

	public ShotPrismInfo PrismInfo
	{
		get
		{
			ShotPrismInfo shotPrismInfo = new ShotPrismInfo();
			for (int i = 0; i < m_pSetupTraverseJobAccessMniItf.SetupPointCount; i++)
			{
				JOB_TS_SETUP_POINT_TARGET_INFO targetInfo = m_pSetupTraverseJobAccessMniItf.TempTsStationSetupPointTargetInfo(iIndex);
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
			return PointType switch
			{
				TSSetupPointType.Station => m_TempSetupTraversePointInfo.dInstrumentHeight, 
				TSSetupPointType.BackSight => m_TempSetupTraversePointInfo.dTargetHeight, 
				TSSetupPointType.Point => m_TempSetupTraversePointInfo.dTargetHeight, 
				_ => 1E-08, 
			};
		}
	}

	public TsSetupPoint(JOB_TS_SETUP_POINT TempPt, ITsSetupRecord JobAccess, int iSetupPtIndex, bool bControlPt)
	{
		m_TempSetupTraversePointInfo = TempPt;
		if (TempPt.ePointRecSubType == jobPointSubType.ptsType_TS_StationPoint_Reverse || TempPt.ePointRecSubType == jobPointSubType.ptsType_TS_StationPoint)
		{
			m_PointLocationAutoBrimeto = new NLLocation(TempPt.dDesignE, TempPt.dDesignN, TempPt.dDesignElv);
		}
		else
		{
			m_PointLocationAutoBrimeto = new NLLocation(TempPt.dMeasuredE, TempPt.dMeasuredN, TempPt.dMeasuredElv);
		}
		iIndex = iSetupPtIndex;
		m_pSetupTraverseJobAccessMniItf = JobAccess;
		m_bControlPoint = bControlPt;
	}
}

internal class TraversePointSet : ITSTraversePointSet, IDisposable
{
	private TsSetupPoint m_Station;

	private TsSetupPoint m_BackSight;

	private TsSetupPoint m_ForeSight;

	private ITsSetupRecord m_pSetupTraverseJobAccessMniItf;

	public ITSSetupPoint StationPoint => m_Station;

	public ITSSetupPoint BacksightPoint => m_BackSight;

	public ITSSetupPoint ForesightPoint => m_ForeSight;

	public int TraverseSetupIndex
	{
		get
		{
			int pnRetVal = -1;
			if (!m_pSetupTraverseJobAccessMniItf.GetTsTraverseSetupRecordIndex(ref pnRetVal))
			{
				return -1;
			}
			return pnRetVal;
		}
	}

	/// <summary>
	/// Deactivates the current transverse setup
	/// </summary>
	public bool DeactivateSetup()
	{
		bool flag = false;
		if (m_pSetupTraverseJobAccessMniItf.DeactivateTsTraverseSetup())
		{
			m_pSetupTraverseJobAccessMniItf.SaveTsSetup();
			flag = true;
			m_pSetupTraverseJobAccessMniItf.UnloadTsSetup();
		}
		return flag;
	}

	/// <summary>
	/// constructor
	/// </summary>
	public TraversePointSet(TsSetupPoint Station, TsSetupPoint BackSight, TsSetupPoint ForeSight, ITsSetupRecord pAccess)
	{
		m_Station = Station;
		m_BackSight = BackSight;
		m_ForeSight = ForeSight;
		m_pSetupTraverseJobAccessMniItf = pAccess;
	}

	public void Dispose()
	{
		if (m_pSetupTraverseJobAccessMniItf != null)
		{
			m_pSetupTraverseJobAccessMniItf.UnloadTsSetup();
		}
		m_pSetupTraverseJobAccessMniItf = null;
	}
}
