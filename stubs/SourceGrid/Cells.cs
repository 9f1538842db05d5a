// Stand-in for the SourceGrid grid control, written from the calls of ThetaGrid and of the
// designers: cells with values, spans, visual properties and an editing model.
using System;
using System.Drawing;

namespace SourceGrid
{
	/// <summary>
	/// Cells carry a value, row and column spans, visual properties and an optional model, and a
	/// cell placed in a grid invalidates that grid when its value changes. EditorTextBox.Commit
	/// raises Validating, stops if it is cancelled, otherwise stores NewValue and raises Validated.
	/// </summary>
	[Flags]
	public enum EditableMode
	{
		None = 0,
		Click = 1,
		DoubleClick = 2,
		F2Key = 4,
	}

	[Flags]
	public enum GridContextMenu
	{
		None = 0,
		ColumnResize = 1,
		RowResize = 2,
		AutoSize = 4,
		ClearSelection = 8,
		CopyPasteSelection = 16,
	}

	public class CellVisualProperties
	{
		public ContentAlignment TextAlignment = ContentAlignment.MiddleLeft;
		public EditableMode EditableMode = EditableMode.None;
		public Color BackColor = SystemColors.Window;
	}

	public class Cell
	{
		object m_Value;
		internal Grid m_Grid;
		internal int m_Row, m_Col;

		public Cell(object value)
		{
			m_Value = value;
		}

		public Cell(Type valueType, object value, object defaultValue)
			: this(value != null ? value : defaultValue)
		{
		}

		public object Value
		{
			get { return m_Value; }
			set
			{
				m_Value = value;
				if (m_Grid != null)
					m_Grid.Invalidate();
			}
		}

		public ICellModel Model;
		public CellVisualProperties VisualProperties = new CellVisualProperties();
		public int RowSpan = 1;
		public int ColSpan = 1;

		public int Row
		{
			get { return m_Row; }
		}

		public int Col
		{
			get { return m_Col; }
		}
	}

	public class CellHeader : Cell
	{
		public CellHeader(string text)
			: base(text)
		{
			VisualProperties.BackColor = SystemColors.Control;
		}
	}

	public class CellEventArgs : EventArgs
	{
		Cell m_Cell;

		public CellEventArgs(Cell cell)
		{
			m_Cell = cell;
		}

		public Cell Cell
		{
			get { return m_Cell; }
		}
	}

	public class ValidatingCellEventArgs : CellEventArgs
	{
		public object NewValue;
		public bool Cancel;

		public ValidatingCellEventArgs(Cell cell, object newValue)
			: base(cell)
		{
			NewValue = newValue;
		}
	}

	public delegate void CellEventHandler(object sender, CellEventArgs e);
	public delegate void ValidatingCellEventHandler(object sender, ValidatingCellEventArgs e);

	public interface ICellModel
	{
		event ValidatingCellEventHandler Validating;
		event CellEventHandler Validated;
	}
}

namespace SourceGrid.Models
{
	/// <summary>
	/// Edits a cell in a text box; Validating may change or cancel the typed value.
	/// </summary>
	public class EditorTextBox : ICellModel
	{
		public event ValidatingCellEventHandler Validating;
		public event CellEventHandler Validated;

		internal bool Commit(Cell cell, string text)
		{
			ValidatingCellEventArgs e = new ValidatingCellEventArgs(cell, text);
			if (Validating != null)
				Validating(this, e);
			if (e.Cancel)
				return false;
			cell.Value = e.NewValue;
			if (Validated != null)
				Validated(this, new CellEventArgs(cell));
			return true;
		}
	}
}
