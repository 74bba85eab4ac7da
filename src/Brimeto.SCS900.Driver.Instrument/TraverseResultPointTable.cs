using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Resources;

/// <summary>
/// The table for the traverse results.
/// </summary>
class TraverseResultPointTable : BaseElementTable<TraverseResultPoint>
{
	/// <summary>
	/// Initializes a new instance of the <see cref="TraverseResultPointTable"/> class.
	/// </summary>
	/// <param name="tableName">The name under which the table should be registered.</param>
	public TraverseResultPointTable(string tableName) : base(6, tableName) { }

	~TraverseResultPointTable() { }

	/// <summary>
	/// The default column header names for this table.
	/// </summary>
	public override IEnumerable<NLSmartString> DefaultColumnNames
	{
		get
		{
			yield return TraverseResultLabels.SavePointLabel;
			yield return TraverseResultLabels.PointNameColumn;
			yield return TraverseResultLabels.PointCodeColumn;
			yield return TraverseResultLabels.NorthingLabel;
			yield return TraverseResultLabels.EastingLabel;
			yield return TraverseResultLabels.ElevationLabel;
		}
	}


	/// <summary>
	/// Returns an element corresponding to the data in <paramref name="gridRow"/>.
	/// </summary>
	/// 
	/// <param name="gridRow">The dynamic grid row that has the element's data.</param>
	/// 
	/// <returns>A new <see cref="TraverseResultPoint"/> object created from the <paramref name="gridRow"/> object's data.
	/// If <paramref name="gridRow"/> is not a <see cref="TraverseResultRow"/>, null is returned.
	/// </returns>
	protected override TraverseResultPoint GetElement(IDynamicGridRow gridRow)
	{
		TraverseResultRow traverseResultRow = gridRow as TraverseResultRow;
		if (traverseResultRow == null)
		{
			return null;
		}
		string pointName = traverseResultRow.GetPointName();
		string code = traverseResultRow.GetPointCode();

		// Coordinates, Fixed and SaveIt come from the row's Point, while name and code come from
		// the row's own getters.
		return new TraverseResultPoint(pointName, code, traverseResultRow.Point.X, traverseResultRow.Point.Y, traverseResultRow.Point.Z,
				traverseResultRow.Point.Fixed, traverseResultRow.Point.SaveIt);
	}

	/// <summary>
	/// Creates an element row corresponding to the <paramref name="element"/> given.
	/// </summary>
	/// 
	/// <param name="element">The <see cref="TraverseResultPoint"/>.</param>
	/// 
	/// <returns>An IDynamicGridRow with the information for the <paramref name="element"/>.</returns>
	protected override IDynamicGridRow CreateElementRow(TraverseResultPoint element)
	{
		TraverseResultRow traverseResultRow = new TraverseResultRow(element);
		traverseResultRow.PopulateCells();
		return traverseResultRow;
	}

	/// <summary>
	/// Validates the point name field in each row to be saved (name should not be empty and have no invalid chars)
	/// </summary>
	/// 
	/// <param name="errorMsg">Returns a message when returning false (null otherwise)</param>
	/// <param name="errorCell">Returns the cell when returning false</param>
	/// 
	/// <returns>true if the name is valid, otherwise false</returns>
	public override bool ValidateData(out NLSmartString errorMsg, out System.Windows.Forms.DataGridCell errorCell)
	{
		errorMsg = null;
		// (-1, -1) stands for no cell. It is reset for each row.
		errorCell = new DataGridCell(-1, -1);

		int row = 0;
		while (row < DataTable.Rows.Count)
		{
			TraverseResultRow traverseResultRow = GetRowAt(row) as TraverseResultRow;
			errorCell = new DataGridCell(-1, -1);

			// Rows not marked for saving are skipped, so they may keep empty or invalid names.
			if (!traverseResultRow.Point.SaveIt)
			{
				row++;
				continue;
			}

			IDataGridDynamicCell[] cells = traverseResultRow.Cells;
			IDataGridDynamicCell editingCell = null;
			int col = 0;
			for (; col < cells.Length; col++)
			{
				editingCell = cells[col];

				DataGridTextBoxCell cell = editingCell as DataGridTextBoxCell;
				// When the row is added there are cells currently without values
				try
				{
					// Only column 1, the point name, is checked. The first saved row with an empty
					// name, or one rejected by IsValidPointName, fails the whole table.
					if (col == 1)
					{
						string pointName = cell.GetEditableSmartString().ToString();
						if (string.IsNullOrEmpty(pointName) || !InstrumentsInterface.TheInstruments.IsValidPointName(pointName, false))
						{
							errorMsg = InstrumentsInterface.TheInstruments.InvalidNameMsg(SCS900Strings.Substring_Point);
							return false;
						}
					}
				}
				catch
				{
					// For some reason some cells don't cast and you can't use the "as" keyword
				}
			}

			row++;
		}
		return true;
	}

	/// <summary>
	/// Sets the point name of a row
	/// </summary>
	/// 
	/// <param name="row">The row to set the name to.</param>
	/// <param name="newName">The new name.</param>
	public void SetRowText(int row, string newName)
	{
		TraverseResultRow traverseResultRow = GetRowAt(row) as TraverseResultRow;
		// newName is not checked here; ValidateData is what rejects bad names.
		traverseResultRow.SetPointName(newName);
	}
}
