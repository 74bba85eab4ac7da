/*
 * Builds and reads one grid row for a TraverseResultPoint. PopulateCells adds the cells in display
 * order: the save Yes/No combo, the name, the code, the two coordinates in the configured order,
 * and then the elevation. Each cell is tagged with a TraverseResultLabels value, and the Get and
 * Set methods later use that same label to find the cell. When the combo selection changes, SaveIt
 * is written back to the held point, so the point object tracks the user's choice. Point name
 * edits are checked against the instrument interface before they are accepted.
 */
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Utilities;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Resources;

internal class TraverseResultRow : BaseDynamicGridRow
{
	private TraverseResultPoint resultPoint;
	
	public TraverseResultPoint Point
	{
		get
		{
			return this.resultPoint;
		}
	}
	
	public TraverseResultRow(TraverseResultPoint tcPoint)
	{
		this.resultPoint = tcPoint;
	}
	
	public void AddPointNameCell(string lPointName)
	{
		// The name cell runs ValidatePointName on edits and refuses an empty string, so a saved
		// point always has a non-empty name.
		DataGridTextBoxCell pointNameCell = base.AddTextCell(lPointName, null, new DataGridTextBoxValueValidator(this.ValidatePointName), TraverseResultLabels.PointNameColumn);
		pointNameCell.IsEmptyStringValueAllowed = false;
	}
	
	public string GetPointName()
	{
		return base.GetTextCellValue(TraverseResultLabels.PointNameColumn);
	}
	
	public void SetPointName(string lPointName)
	{
		base.SetTextCellValue(lPointName, TraverseResultLabels.PointNameColumn);
	}
	
	public void AddPointCodeCell(string lPointCode)
	{
		base.AddTextCell(lPointCode, null, null, TraverseResultLabels.PointCodeColumn);
	}
	
	public string GetPointCode()
	{
		return base.GetTextCellValue(TraverseResultLabels.PointCodeColumn);
	}
	
	public void AddCoordinateCells(double northing, double easting)
	{
		this.AddCoordinateCellsInternal(northing, easting, true);
	}
	
	/// <summary>
	/// CoordinateOrder value 1 puts northing before easting, and any other value puts easting
	/// first. When readonly_mode is true, both cells become read-only and reject empty text. When
	/// it is false, they keep whatever state AddDoubleCell gave them.
	/// </summary>
	public void AddCoordinateCellsInternal(double northing, double easting, bool readonly_mode)
	{
		if (OpenWOWorkflowArgs.CoordinateOrder.IntValue == 1)
		{
			DataGridDoubleTextBoxCell northingCell = this.AddNorthingCell(northing);
			DataGridDoubleTextBoxCell eastingCell = this.AddEastingCell(easting);
			if (readonly_mode)
			{
				northingCell.IsReadOnly = readonly_mode;
				northingCell.IsEmptyStringValueAllowed = false;
				eastingCell.IsReadOnly = readonly_mode;
				eastingCell.IsEmptyStringValueAllowed = false;
			}
		}
		else
		{
			DataGridDoubleTextBoxCell eastingCell = this.AddEastingCell(easting);
			DataGridDoubleTextBoxCell northingCell = this.AddNorthingCell(northing);
			if (readonly_mode)
			{
				eastingCell.IsReadOnly = readonly_mode;
				eastingCell.IsEmptyStringValueAllowed = false;
				northingCell.IsReadOnly = readonly_mode;
				northingCell.IsEmptyStringValueAllowed = false;
			}
		}
	}
	
	public DataGridDoubleTextBoxCell AddNorthingCell(double northing)
	{
		return base.AddDoubleCell(northing, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Northing), TraverseResultLabels.NorthingLabel);
	}
	
	public double GetNorthing()
	{
		return base.GetDoubleCellValue(TraverseResultLabels.NorthingLabel);
	}
	
	public void SetNorthing(double northing)
	{
		base.SetDoubleCellValue(TraverseResultLabels.NorthingLabel, northing);
	}
	
	public DataGridDoubleTextBoxCell AddEastingCell(double easting)
	{
		return base.AddDoubleCell(easting, Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Easting), TraverseResultLabels.EastingLabel);
	}
	
	public double GetEasting()
	{
		return base.GetDoubleCellValue(TraverseResultLabels.EastingLabel);
	}
	
	public void SetEasting(double easting)
	{
		base.SetDoubleCellValue(TraverseResultLabels.EastingLabel, easting);
	}
	
	public void AddElevationCell(double elevation)
	{
		// Elevation is formatted to text once and added as a read-only cell, so unlike northing
		// and easting this row has no getter or setter for it.
		base.AddReadonlyCell(Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Elevation).ToString(elevation, false, false), TraverseResultLabels.ElevationLabel);
	}
	
	public void PopulateCells()
	{
		TraverseResultPoint traverseResultPoint = this.resultPoint;
		// Converts the point's flag to a YesNoItems key: SaveIt true selects key 0 (Yes) and false
		// selects key 1 (No).
		int key = traverseResultPoint.SaveIt ? 0 : 1;
		base.AddComboBoxCell(TraverseResultLabels.YesNoItems.GetByKey(key), TraverseResultLabels.YesNoItems, new DataGridComboBoxSelectItemChangedEventHandler(this.OnSaveItemChanged), new DataGridGetDisabledItemsHandler(this.GetDisabledItems), true, TraverseResultLabels.SavePointLabel);
		this.AddPointNameCell(traverseResultPoint.PointName);
		this.AddPointCodeCell(traverseResultPoint.PointCode);
		// The point's Y is passed as northing and X as easting. For example, Y=5000 and X=2000
		// show 5000 in the northing column.
		this.AddCoordinateCells(traverseResultPoint.Y, traverseResultPoint.X);
		this.AddElevationCell(traverseResultPoint.Z);
	}
	
	protected void OnSaveItemChanged(DataGridComboBoxCell cell, int rowIndex, int columnIndex)
	{
		// Inverse of the mapping in PopulateCells: key 0 sets SaveIt to true, and any other key
		// sets it to false.
		this.resultPoint.SaveIt = (cell.CurrentValue.Key == 0);
	}
	
	protected virtual IEnumerable<EntryItem<int>> GetDisabledItems(DataGridComboBoxCell cell, int rowIndex, int columnIndex)
	{
		yield return null;
	}
	
	protected void ValidatePointName(DataGridTextBoxCell cell, int rowIndex, int columnIndex)
	{
		string pointName = cell.GetEditableSmartString().ToString();
		// A null or empty name, or one the instrument interface rejects, throws
		// FormatInvalidPointNameException with the instrument's invalid-name message for a point.
		if (string.IsNullOrEmpty(pointName) || !InstrumentsInterface.TheInstruments.IsValidPointName(pointName, false))
		{
			throw new FormatInvalidPointNameException(InstrumentsInterface.TheInstruments.InvalidNameMsg(SCS900Strings.Substring_Point));
		}
	}
}
