/*
 * Keeps two lists of total-station shots, primary and secondary, indexed by round, and combines
 * them through the owning StationMeasurer's AverageShots. Callers fill rounds in order with
 * SetPrimary, SetSecondary or SetBoth. They then read back a per-round result, an average of all
 * stored shots, or a report list. Whether all rounds are done is judged against the measurer's
 * MaxRounds and MeasureOrder.
 */
using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Position;

class ShotBuffer {
	List<TSShotData> primaryShots;
	List<TSShotData> secondaryShots;
	StationMeasurer measurer;

	public ShotBuffer(StationMeasurer owner) {
		primaryShots = new List<TSShotData>();
		secondaryShots = new List<TSShotData>();
		measurer = owner;
	}

	public void ClearAll() {
		primaryShots.Clear();
		secondaryShots.Clear();
	}

	public int PrimaryCount() {
		return primaryShots.Count;
	}

	public int SecondaryCount() {
		return secondaryShots.Count;
	}

	/// <summary>
	/// Each list drops its own last shot, so lists of unequal length stay unequal.
	/// </summary>
	public void RemoveLast() {
		if (primaryShots.Count > 0) {
			primaryShots.RemoveAt(primaryShots.Count - 1);
		}
		if (secondaryShots.Count > 0) {
			secondaryShots.RemoveAt(secondaryShots.Count - 1);
		}
	}

	/// <summary>
	/// An index equal to Count appends and a smaller one replaces; any other index is ignored, so
	/// no slot can be skipped. With two shots stored, index 2 adds a third, while index 5 does
	/// nothing.
	/// </summary>
	public void SetPrimary(int index, TSShotData shot) {
		if (index < 0 || index > primaryShots.Count) {
			return;
		}
		if (index < primaryShots.Count) {
			primaryShots[index] = shot;
			return;
		}
		primaryShots.Add(shot);
	}

	public void SetSecondary(int index, TSShotData shot) {
		if (index < 0 || index > secondaryShots.Count) {
			return;
		}
		if (index < secondaryShots.Count) {
			secondaryShots[index] = shot;
			return;
		}
		secondaryShots.Add(shot);
	}

	/// <summary>
	/// Each side checks the index against its own list, so when the lengths differ, one shot may be
	/// stored while the other is dropped.
	/// </summary>
	public void SetBoth(int index, TSShotData primary, TSShotData secondary) {
		SetPrimary(index, primary);
		SetSecondary(index, secondary);
	}

	/// <summary>
	/// Only shots flagged valid at this index count. One valid shot is returned as it is, and two
	/// are averaged by the measurer.
	/// </summary>
	public bool TryGetValidAt(int index, out TSShotData shot) {
		shot = null;
		List<TSShotData> shots = new List<TSShotData>();
		if (index >= 0 && index < primaryShots.Count && primaryShots[index].m_bValidData) {
			shots.Add(primaryShots[index]);
		}
		if (index >= 0 && index < secondaryShots.Count && secondaryShots[index].m_bValidData) {
			shots.Add(secondaryShots[index]);
		}
		if (shots.Count == 0) {
			return false;
		}
		if (shots.Count == 1) {
			shot = shots[0];
			return true;
		}
		return measurer.AverageShots(shots, out shot);
	}

	/// <summary>
	/// Averages every stored shot from both lists, then stamps the result with the current UTC time
	/// and tick count and marks it valid.
	/// </summary>
	public bool TryTakeNextShot(out TSShotData shot) {
		List<TSShotData> shots = new List<TSShotData>();
		for (int i = 0; i < primaryShots.Count; i++) {
			shots.Add(primaryShots[i]);
		}
		for (int j = 0; j < secondaryShots.Count; j++) {
			shots.Add(secondaryShots[j]);
		}
		if (!measurer.AverageShots(shots, out shot)) {
			return false;
		}
		shot.m_shotTimeInUTC = DateTime.UtcNow;
		shot.m_shotTimeTickCount = NLHelpers.SafeGetTickCount();
		shot.m_bValidData = true;
		return true;
	}

	public bool TryGetPrimary(out TSShotData shot) {
		if (!measurer.AverageShots(primaryShots, out shot)) {
			return false;
		}
		shot.m_shotTimeInUTC = DateTime.UtcNow;
		shot.m_shotTimeTickCount = NLHelpers.SafeGetTickCount();
		shot.m_bValidData = true;
		return true;
	}

	public bool TryGetSecondary(out TSShotData shot) {
		if (!measurer.AverageShots(secondaryShots, out shot)) {
			return false;
		}
		shot.m_shotTimeInUTC = DateTime.UtcNow;
		shot.m_shotTimeTickCount = NLHelpers.SafeGetTickCount();
		shot.m_bValidData = true;
		return true;
	}

	public TSShotData GetPrimaryAt(int index) {
		if (index >= 0 && index < primaryShots.Count) {
			return primaryShots[index];
		}
		return null;
	}

	public TSShotData GetSecondaryAt(int index) {
		if (index >= 0 && index < secondaryShots.Count) {
			return secondaryShots[index];
		}
		return null;
	}

	/// <summary>
	/// When MeasureOrder is 0, only the primary count must reach MaxRounds; otherwise both lists
	/// must. With MaxRounds 3, round 3, three primary and two secondary shots, the result is false
	/// unless MeasureOrder is 0.
	/// </summary>
	public bool IsComplete(int round) {
		if (round != measurer.MaxRounds) {
			return false;
		}
		if (measurer.MeasureOrder == 0) {
			return measurer.MaxRounds == PrimaryCount();
		}
		if (measurer.MaxRounds == PrimaryCount()) {
			return PrimaryCount() == SecondaryCount();
		}
		return false;
	}

	public List<TsRepShotData> BuildReport() {
		List<TsRepShotData> list = new List<TsRepShotData>();
		for (int set = 0; set < PrimaryCount(); set++) {
			TsRepShotData primary = new TsRepShotData();
			primary.m_iSet = set;
			primary.m_shotData = GetPrimaryAt(set);
			if (primary.m_shotData != null) {
				list.Add(primary);
			}
			// A secondary entry shares its primary's set number and follows it. Sets past the end
			// of the secondary list get no secondary entry.
			if (SecondaryCount() > 0) {
				TsRepShotData secondary = new TsRepShotData();
				secondary.m_iSet = set;
				secondary.m_shotData = GetSecondaryAt(set);
				if (secondary.m_shotData != null) {
					list.Add(secondary);
				}
			}
		}
		return list;
	}
}
