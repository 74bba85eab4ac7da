/*
 * Builds traverse sets from the active traverse setup records of the last setup group in a
 * shape-object database. For each record it scans the setup points, skips traverse points and
 * flags any point whose name matches a control point. It keeps the last station, backsight and
 * foresight seen in the record. A null record, or a record lacking any of the three roles, stops
 * loading with false.
 */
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
	/// <summary>
	/// Each set owns its setup record, which is unloaded when the set is disposed.
	/// </summary>
	private List<TraversePointSet> m_pointSets;

	public IEnumerable<ITSTraversePointSet> TraversePointSets
	{
		get
		{
			// Lazy iteration over the live list; enumerating it while LoadTraverseSets changes the
			// list makes List<T> throw InvalidOperationException.
			foreach (TraversePointSet pointSet in m_pointSets)
			{
				yield return pointSet;
			}
		}
	}

	/// <summary>
	/// Constructor
	/// </summary>
	public TraverseSetCollection()
	{
		m_pointSets = new List<TraversePointSet>();
	}

	/// <summary>
	/// Load Back Sight Transverse Setups.
	/// </summary>
	public bool LoadTraverseSets(IShapeObjectDB ptsData)
	{
		TsSetupPoint station = null;
		TsSetupPoint backSight = null;
		TsSetupPoint foreSight = null;
		JOB_TS_SETUP_POINT pointInfo = default(JOB_TS_SETUP_POINT);
		int curSetup = 0;
		int iSetupPtIndex = 0;
		bool isControlPoint = false;
		// Earlier sets are disposed first, so their records are unloaded before new ones are
		// loaded.
		DisposeTraverseSets();
		// Passing NumberOfTsTraverseSetupGroups - 1 selects the last group, e.g. three groups give
		// index 2.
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
				pointInfo = setupRecord.TempTsStationSetupPoint(curSetup, ref iSetupPtIndex);
				if (pointInfo.ePointRecSubType == jobPointSubType.ptsType_TS_TraversePoint)
				{
					continue;
				}
				isControlPoint = false;
				// Control points are re-queried for each setup point, and the name match uses
				// case-sensitive ordinal string equality.
				foreach (IGCPoint controlPoint in ptsData.GetControlPoints(new NLExtents()))
				{
					if (pointInfo.wzPointName.Equals(controlPoint.Name))
					{
						isControlPoint = true;
						break;
					}
				}
				// A later point with the same role replaces an earlier one, so the last station,
				// backsight or foresight in the record wins.
				if (pointInfo.ePointRecSubType == jobPointSubType.ptsType_TS_StationPoint_Reverse || pointInfo.ePointRecSubType == jobPointSubType.ptsType_TS_StationPoint)
				{
					station = new TsSetupPoint(pointInfo, setupRecord, curSetup, isControlPoint);
				}
				else if (pointInfo.ePointRecSubType == jobPointSubType.ptsType_TS_BackSightPoint)
				{
					backSight = new TsSetupPoint(pointInfo, setupRecord, curSetup, isControlPoint);
				}
				else if (pointInfo.ePointRecSubType == jobPointSubType.ptsType_TS_ForeSightPoint_Reverse || pointInfo.ePointRecSubType == jobPointSubType.ptsType_TS_ForeSightPoint)
				{
					foreSight = new TsSetupPoint(pointInfo, setupRecord, curSetup, isControlPoint);
				}
			}
			if (station == null || backSight == null || foreSight == null)
			{
				// Sets added for earlier records stay in the list; this record is not added, so
				// DisposeTraverseSets will not unload it.
				return false;
			}
			m_pointSets.Add(new TraversePointSet(station, backSight, foreSight, setupRecord));
		}
		return true;
	}

	/// <summary>
	/// Clear the Transverse Setup List.
	/// </summary>
	public void DisposeTraverseSets()
	{
		// Each set is disposed before the list is cleared, so every record it holds gets unloaded.
		if (m_pointSets.Count() > 0)
		{
			foreach (TraversePointSet item in m_pointSets)
			{
				item.Dispose();
			}
			m_pointSets.Clear();
		}
	}

	public bool IsValidTraverse(SlopeSetupPoint backSightMatch, SetupPoint StationPoint, SetupPoint ForeSight)
	{
		return true;
	}
}
