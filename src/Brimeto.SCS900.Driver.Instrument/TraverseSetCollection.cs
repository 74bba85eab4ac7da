using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Position;

/// <summary>
/// Class for setup backsight traverses.
/// </summary>
internal class TraverseSetCollection
{
	private List<TraversePointSet> m_TStraverseSetupPairList;

	public IEnumerable<ITSTraversePointSet> TraversePointSets
	{
		get
		{
			foreach (TraversePointSet tStraverseSetupPair in m_TStraverseSetupPairList)
			{
				yield return tStraverseSetupPair;
			}
		}
	}

	/// <summary>
	/// Constructor
	/// </summary>
	public TraverseSetCollection()
	{
		m_TStraverseSetupPairList = new List<TraversePointSet>();
	}

	/// <summary>
	/// Load Back Sight Transverse Setups.
	/// </summary>
	public bool LoadTraverseSets(IShapeObjectDB ptsData)
	{
		TsSetupPoint station = null;
		TsSetupPoint backSight = null;
		TsSetupPoint foreSight = null;
		JOB_TS_SETUP_POINT TimePt = default(JOB_TS_SETUP_POINT);
		int curSetup = 0;
		int iSetupPtIndex = 0;
		bool isControlPoint = false;
		DisposeTraverseSets();
		foreach (ITsSetupRecord setupRecord in ptsData.LoadActiveTsTraverseSetupRecords(ptsData.NumberOfTsTraverseSetupGroups - 1))
		{
			if (setupRecord == null)
			{
				return false;
			}
			int setupPointCount = setupRecord.SetupPointCount;
			station = null;
			backSight = null;
			foreSight = null;
			for (curSetup = 0; curSetup < setupPointCount; curSetup++)
			{
				iSetupPtIndex = 0;
				TimePt = setupRecord.TempTsStationSetupPoint(curSetup, ref iSetupPtIndex);
				if (TimePt.ePointRecSubType == jobPointSubType.ptsType_TS_TraversePoint)
				{
					continue;
				}
				isControlPoint = false;
				foreach (IGCPoint controlPoint in ptsData.GetControlPoints(new NLExtents()))
				{
					if (TimePt.wzPointName.Equals(controlPoint.Name))
					{
						isControlPoint = true;
						break;
					}
				}
				if (TimePt.ePointRecSubType == jobPointSubType.ptsType_TS_StationPoint_Reverse || TimePt.ePointRecSubType == jobPointSubType.ptsType_TS_StationPoint)
				{
					station = new TsSetupPoint(TimePt, setupRecord, curSetup, isControlPoint);
				}
				else if (TimePt.ePointRecSubType == jobPointSubType.ptsType_TS_BackSightPoint)
				{
					backSight = new TsSetupPoint(TimePt, setupRecord, curSetup, isControlPoint);
				}
				else if (TimePt.ePointRecSubType == jobPointSubType.ptsType_TS_ForeSightPoint_Reverse || TimePt.ePointRecSubType == jobPointSubType.ptsType_TS_ForeSightPoint)
				{
					foreSight = new TsSetupPoint(TimePt, setupRecord, curSetup, isControlPoint);
				}
			}
			if (station == null || backSight == null || foreSight == null)
			{
				return false;
			}
			m_TStraverseSetupPairList.Add(new TraversePointSet(station, backSight, foreSight, setupRecord));
		}
		return true;
	}

	/// <summary>
	/// Clear the Transverse Setup List.
	/// </summary>
	public void DisposeTraverseSets()
	{
		if (m_TStraverseSetupPairList.Count() > 0)
		{
			foreach (TraversePointSet item in m_TStraverseSetupPairList)
			{
				item.Dispose();
			}
			m_TStraverseSetupPairList.Clear();
		}
	}

	public bool IsValidTraverse(SlopeSetupPoint backSightMatch, SetupPoint StationPoint, SetupPoint ForeSight)
	{
		return true;
	}
}
