// Stand-in for the SourceGrid grid control, written from the calls of ThetaGrid and of the
// designers: draws the cells with their spans, headers and alignment, scrolls, and edits a
// cell that has a model on the triggers of its EditableMode.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SourceGrid
{
	/// <summary>
	/// Keeps a two-dimensional cell array with one height per row and one width per column. A
	/// cell's rectangle is the sum of the sizes before it plus those it spans, shifted by the
	/// scroll position, and painting, hit testing and the editor's bounds all use that rectangle.
	/// Setting Rows or Cols ends any edit, clears the focus and replaces the whole cell array,
	/// keeping the sizes that already existed. A click, double click or F2 on a cell with a model
	/// focuses it and may open a TextBox. Enter, leaving the TextBox or scrolling commits through
	/// EditorTextBox.Commit, where a refusal keeps the editor open; Escape discards the edit.
	/// </summary>
	public class Grid : ScrollableControl
	{
		Cell[,] m_Cells = new Cell[0, 0];
		int[] m_Widths = new int[0];
		int[] m_Heights = new int[0];
		int m_FixedRows, m_FixedCols;
		Cell m_Focus;
		TextBox m_Editor;

		// Designer properties that change nothing in this stand-in
		public int AutoSizeMinHeight = 20;
		public int AutoSizeMinWidth = 40;
		public bool AutoStretchColumnsToFitWidth;
		public Cursor CellsContainerCursor;
		public string CellsContainerToolTipText;
		public Size CustomScrollArea;
		public Point CustomScrollPosition;
		public bool EnableMultiSelection;
		public bool EnableRowColSpan = true;
		public GridContextMenu GridContextMenu;
		public Point GridScrollPosition;
		public bool Redraw = true;
		public bool ToolTipActive;

		public Grid()
		{
			AutoScroll = true;
			DoubleBuffered = true;
			BackColor = SystemColors.Window;
		}

		public int Rows
		{
			get { return m_Heights.Length; }
			set { Resize(value, Cols); }
		}

		public int Cols
		{
			get { return m_Widths.Length; }
			set { Resize(Rows, value); }
		}

		public int FixedRows
		{
			get { return m_FixedRows; }
			set { m_FixedRows = value; }
		}

		public int FixedCols
		{
			get { return m_FixedCols; }
			set { m_FixedCols = value; }
		}

		public Cell this[int row, int col]
		{
			get { return m_Cells[row, col]; }
			set
			{
				m_Cells[row, col] = value;
				if (value != null)
				{
					value.m_Grid = this;
					value.m_Row = row;
					value.m_Col = col;
				}
				Invalidate();
			}
		}

		/// <summary>
		/// Fits each column and row to the text of its cells that do not span.
		/// </summary>
		public void AutoSizeAll()
		{
			for (int c = 0; c < Cols; c++)
				m_Widths[c] = AutoSizeMinWidth;
			for (int r = 0; r < Rows; r++)
				m_Heights[r] = AutoSizeMinHeight;
			foreach (Cell cell in m_Cells)
				if (cell != null)
				{
					Size size = TextRenderer.MeasureText(CellText(cell), Font);
					if (cell.ColSpan == 1)
						m_Widths[cell.Col] = Math.Max(m_Widths[cell.Col], size.Width + 8);
					if (cell.RowSpan == 1)
						m_Heights[cell.Row] = Math.Max(m_Heights[cell.Row], size.Height + 4);
				}
			UpdateScrollSize();
		}

		void Resize(int rows, int cols)
		{
			EndEdit(false);
			m_Focus = null;
			m_Cells = new Cell[rows, cols];
			Array.Resize(ref m_Heights, rows);
			Array.Resize(ref m_Widths, cols);
			for (int r = 0; r < rows; r++)
				m_Heights[r] = m_Heights[r] > 0 ? m_Heights[r] : AutoSizeMinHeight;
			for (int c = 0; c < cols; c++)
				m_Widths[c] = m_Widths[c] > 0 ? m_Widths[c] : AutoSizeMinWidth;
			UpdateScrollSize();
		}

		void UpdateScrollSize()
		{
			int width = 0, height = 0;
			foreach (int w in m_Widths)
				width += w;
			foreach (int h in m_Heights)
				height += h;
			AutoScrollMinSize = new Size(width, height);
			Invalidate();
		}

		static string CellText(Cell cell)
		{
			return cell.Value != null ? cell.Value.ToString() : "";
		}

		Rectangle CellRectangle(Cell cell)
		{
			int x = AutoScrollPosition.X, y = AutoScrollPosition.Y, w = 0, h = 0;
			for (int c = 0; c < cell.Col + cell.ColSpan && c < Cols; c++)
				if (c < cell.Col)
					x += m_Widths[c];
				else
					w += m_Widths[c];
			for (int r = 0; r < cell.Row + cell.RowSpan && r < Rows; r++)
				if (r < cell.Row)
					y += m_Heights[r];
				else
					h += m_Heights[r];
			return new Rectangle(x, y, w, h);
		}

		Cell CellAt(Point p)
		{
			foreach (Cell cell in m_Cells)
				if (cell != null && CellRectangle(cell).Contains(p))
					return cell;
			return null;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			foreach (Cell cell in m_Cells)
			{
				if (cell == null)
					continue;
				Rectangle rect = CellRectangle(cell);
				if (!rect.IntersectsWith(e.ClipRectangle))
					continue;
				using (Brush back = new SolidBrush(cell == m_Focus ? SystemColors.Highlight : cell.VisualProperties.BackColor))
					e.Graphics.FillRectangle(back, rect);
				e.Graphics.DrawRectangle(SystemPens.ControlDark, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
				TextRenderer.DrawText(e.Graphics, CellText(cell), Font, Rectangle.Inflate(rect, -3, -1),
					cell == m_Focus ? SystemColors.HighlightText : Enabled ? ForeColor : SystemColors.GrayText,
					TextFlags(cell.VisualProperties.TextAlignment));
			}
		}

		static TextFormatFlags TextFlags(ContentAlignment alignment)
		{
			TextFormatFlags flags = TextFormatFlags.SingleLine;
			string name = alignment.ToString();
			if (name.StartsWith("Top"))
				flags |= TextFormatFlags.Top;
			else if (name.StartsWith("Bottom"))
				flags |= TextFormatFlags.Bottom;
			else
				flags |= TextFormatFlags.VerticalCenter;
			if (name.EndsWith("Center"))
				flags |= TextFormatFlags.HorizontalCenter;
			else if (name.EndsWith("Right"))
				flags |= TextFormatFlags.Right;
			return flags;
		}

		protected override void OnScroll(ScrollEventArgs se)
		{
			EndEdit(true);
			base.OnScroll(se);
			Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			Cell cell = CellAt(e.Location);
			if (cell != null && cell.Model != null)
			{
				m_Focus = cell;
				Invalidate();
				if (e.Clicks == 1 && (cell.VisualProperties.EditableMode & EditableMode.Click) != 0
					|| e.Clicks == 2 && (cell.VisualProperties.EditableMode & EditableMode.DoubleClick) != 0)
					BeginEdit(cell);
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.KeyCode == Keys.F2 && m_Focus != null
				&& (m_Focus.VisualProperties.EditableMode & EditableMode.F2Key) != 0)
				BeginEdit(m_Focus);
		}

		void BeginEdit(Cell cell)
		{
			if (!EndEdit(true))
				return;
			m_Editor = new TextBox();
			m_Editor.Tag = cell;
			m_Editor.Text = CellText(cell);
			m_Editor.TextAlign = HorizontalAlignment.Right;
			m_Editor.Bounds = CellRectangle(cell);
			m_Editor.KeyDown += new KeyEventHandler(Editor_KeyDown);
			m_Editor.Leave += delegate { EndEdit(true); };
			Controls.Add(m_Editor);
			m_Editor.Focus();
			m_Editor.SelectAll();
		}

		void Editor_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape)
			{
				e.Handled = true;
				e.SuppressKeyPress = true;
				if (EndEdit(e.KeyCode == Keys.Enter))
					Focus();
			}
		}

		/// <summary>
		/// Ends an edit, with the typed value when commit; false while the model refuses it.
		/// </summary>
		bool EndEdit(bool commit)
		{
			TextBox editor = m_Editor;
			if (editor == null)
				return true;
			Cell cell = (Cell)editor.Tag;
			Models.EditorTextBox model = cell.Model as Models.EditorTextBox;
			m_Editor = null;
			if (commit && model != null && !model.Commit(cell, editor.Text))
			{
				m_Editor = editor;
				editor.Focus();
				editor.SelectAll();
				return false;
			}
			Controls.Remove(editor);
			editor.Dispose();
			Invalidate();
			return true;
		}
	}
}
