/*
 * Shows the theta values of a ThetaGridSource as a SourceGrid table and writes edits back to it.
 * Setting Source calls SetupGrid, which uses only the variables that have grid points. All but the
 * last of these become nested row-header columns, the last labels the value columns, and value
 * cells are filled in row-major element order. UpdateThetaValues and ElementIdxFromCell depend on
 * that same order, so an edited cell is parsed in ValueCell_Validating and stored at the matching
 * source index in ValueCell_Validated.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SourceGrid;
using Optimize;

namespace Sops
{
	/// <summary>
	/// Grid (SourceGrid) for editing the theta values.
	/// </summary>
	public class ThetaGrid : Grid
	{
		ThetaGridSource		m_Source;

		// Visual properties for cells (and their cell models)
		static CellVisualProperties	m_VPValue;
		/// <summary>
		/// Created for the first editable cell and shared by all value cells, so the validation
		/// handlers are attached once per grid.
		/// </summary>
		ICellModel					m_ValueCellModel;

		/// <summary>
		/// These styles, like m_VPValue, are static: the first header of each kind creates one, and
		/// it is then shared by every header of that kind in every ThetaGrid.
		/// </summary>
		static CellVisualProperties	m_VPElmRowHeader;
		static CellVisualProperties	m_VPElmColHeader;
		static CellVisualProperties	m_VPVarRowHeader;
		static CellVisualProperties	m_VPVarColHeader;

		public ThetaGrid()
		{
			m_Source = null;
		}

		/// <summary>
		/// Sets the data source.
		/// </summary>
		public ThetaGridSource Source
		{
			set
			{
				m_Source = value;
				SetupGrid();
			}
		}

		/// <summary>
		/// Call this method whenever the number of grid variables changes.
		/// </summary>
		public void SetupGrid() 
		{
			// Establish size
			Rows = 0;
			Cols = 0;
			if (m_Source == null)
				return;

			uint gridVarCount = 0;
			uint outerRows = 1;
			uint innerCols = 1;

			ISopsGridPolicyVariable prevVar = null;
			// outerRows ends as the product of the point counts of every grid variable except the
			// last, because a count is multiplied in only when a later grid variable appears.
			foreach (ISopsGridPolicyVariable var in m_Source.Variables)
			{
				if (var.GridPointCount <= 0)
					continue;

				if (prevVar != null)
					outerRows *= prevVar.GridPointCount;
				prevVar = var;
				gridVarCount++;
			}
			if (gridVarCount <= 0) return;
			// A single variable supplies the rows and gets one value column. For counts 2, 3, 4
			// the result is outerRows 6, innerCols 4, Cols 6, Rows 8, FixedCols 2 and FixedRows 2,
			// which gives 24 value cells.
			if (gridVarCount == 1) outerRows = prevVar.GridPointCount;
			innerCols = gridVarCount > 1 ? prevVar.GridPointCount : 1;
			Cols = gridVarCount > 1 ? (int)gridVarCount-1+(int)innerCols : 2;
			Rows = (int)outerRows+(gridVarCount>1 ? 2 : 1);
			FixedCols = Cols - (int)innerCols;
			FixedRows = Rows - (int)outerRows;

			int curCol = 0;
			int firstRow = gridVarCount > 1 ? 1 : 0;
			int varIdx = 0;
			uint stretch = 1;
			foreach (ISopsGridPolicyVariable var in m_Source.Variables)
			{
				if (var.GridPointCount <= 0)
					continue;

				// Each variable but the last, or the only one, gets a header column. Each point's
				// header spans blocks rows, and the sequence repeats stretch times. For counts 2
				// and 3 over 6 rows, the first variable spans 3 rows per point, while the second
				// spans 1 row and repeats twice.
				if (varIdx < gridVarCount-1 || gridVarCount == 1)
				{
					int row = firstRow;
					this[row++, curCol] = VarColHeader(var);
					int blocks = (int)(outerRows/stretch/var.GridPointCount);
					for (int j=0; j<stretch; j++)
					{
						for (int i=0; i<var.GridPointCount; i++)
						{
							this[row, curCol] = ElmRowHeader(var, i);
							((CellHeader)this[row, curCol]).RowSpan = blocks;
							row += blocks;
						}
					}
					stretch *= var.GridPointCount;
					curCol++;
				}
				else	// Last variable => column header
				{
					// The last variable's name heads the row-header columns in row 0, and its
					// point values head the value columns, each spanning two rows.
					this[0, 0] = VarRowHeader(var);
					((CellHeader)this[0,0]).ColSpan = (int)gridVarCount-1;
					for (int j=0; j<var.GridPointCount; j++)
					{
						this[0, (int)gridVarCount-1+j] = ElmColHeader(var, j);
						((CellHeader)this[0, (int)gridVarCount-1+j]).RowSpan = 2;
					}
				}
				varIdx++;
			}
			if (gridVarCount == 1)
				this[0, 1] = ElmColHeader();
			 
			uint elmIdx = 0;
			for (int row=FixedRows; row<FixedRows+outerRows; row++)
				for (int col=FixedCols; col<FixedCols+innerCols; col++)
				{
					this[row, col] = ValueCell(elmIdx);
					elmIdx++;
				}
			AutoSizeAll();
		}

		/// <summary>
		/// Uses the same row-major order as SetupGrid, so it assumes the layout still matches the
		/// source's variables.
		/// </summary>
		public void UpdateThetaValues() 
		{
			uint elmIdx = 0;
			for (int row=FixedRows; row<Rows; row++)
				for (int col=FixedCols; col<Cols; col++)
				{
					this[row, col].Value = m_Source[elmIdx];
					elmIdx++;
				}
		}

		private Cell ValueCell(uint index) 
		{
			Cell c;
			// Read-only sources get plain text cells with no editor model, so no edit reaches the
			// source.
			if (m_Source.ReadOnly)
			{
				c = new Cell(m_Source[index].ToString());
			}
			else
			{
				c = new Cell(typeof(double), m_Source[index], 0);
				if (m_ValueCellModel == null) 
				{
					m_ValueCellModel = new SourceGrid.Models.EditorTextBox();
					m_ValueCellModel.Validating += new ValidatingCellEventHandler(ValueCell_Validating);
					m_ValueCellModel.Validated += new CellEventHandler(ValueCell_Validated);
				}
				c.Model = m_ValueCellModel;
			}
			if (m_VPValue == null) 
			{
				m_VPValue = new CellVisualProperties();
				m_VPValue.TextAlignment = ContentAlignment.MiddleRight;
				m_VPValue.EditableMode = EditableMode.Click | EditableMode.DoubleClick | EditableMode.F2Key;

			}
			c.VisualProperties = m_VPValue;
			return c;
		}

		private CellHeader ElmRowHeader(ISopsGridPolicyVariable var,
										int elm)
		{
			CellHeader ch;
			ch = new CellHeader((var.FirstPointValue+elm*var.StepValue).ToString());
			if (m_VPElmRowHeader == null) 
			{
				m_VPElmRowHeader = ch.VisualProperties;
				m_VPElmRowHeader.TextAlignment = ContentAlignment.MiddleRight;
			}
			ch.VisualProperties = m_VPElmRowHeader;
			return ch;
		}

		private CellHeader ElmColHeader()
		{
			CellHeader ch;
			ch = new CellHeader("");
			if (m_VPElmColHeader == null) 
			{
				m_VPElmColHeader = ch.VisualProperties;
				m_VPElmColHeader.TextAlignment = ContentAlignment.TopCenter;
			}
			ch.VisualProperties = m_VPElmColHeader;
			return ch;
		}
		private CellHeader ElmColHeader(ISopsGridPolicyVariable var,
										int elm)
		{
			CellHeader ch = ElmColHeader();
			ch.Value = (var.FirstPointValue+elm*var.StepValue).ToString();
			return ch;
		}

		private CellHeader VarRowHeader(ISopsGridPolicyVariable var)
		{
			string txt = var.Name;
			if (var.FirstPointUnit != "") txt += " (" + var.FirstPointUnit + ")";
			CellHeader ch = new CellHeader(txt);
			if (m_VPVarRowHeader == null) 
			{
				m_VPVarRowHeader = ch.VisualProperties;
				m_VPVarRowHeader.TextAlignment = ContentAlignment.MiddleRight;
				m_VPVarRowHeader.BackColor = Color.FromKnownColor(System.Drawing.KnownColor.ControlDark);
			}
			ch.VisualProperties = m_VPVarRowHeader;
			return ch;
		}

		private CellHeader VarColHeader(ISopsGridPolicyVariable var)
		{
			string txt = var.Name;
			if (var.FirstPointUnit != "") txt += " (" + var.FirstPointUnit + ")";
			CellHeader ch = new CellHeader(txt);
			if (m_VPVarColHeader == null) 
			{
				m_VPVarColHeader = ch.VisualProperties;
				m_VPVarColHeader.TextAlignment = ContentAlignment.MiddleCenter;
				m_VPVarColHeader.BackColor = Color.FromKnownColor(System.Drawing.KnownColor.ControlDark);
			}
			ch.VisualProperties = m_VPVarColHeader;
			return ch;
		}

		private void ValueCell_Validating(object sender, SourceGrid.ValidatingCellEventArgs e)
		{
			try 
			{
				// Text that does not parse as a double shows the error and cancels, so the new
				// value is not accepted.
				double val = Double.Parse(e.NewValue.ToString());
				e.NewValue = val;
			}
			catch(Exception err)
			{
				MessageBox.Show(this, err.Message, System.Windows.Forms.Application.ProductName);
				e.Cancel = true;
			}
		}

		private void ValueCell_Validated(object sender, CellEventArgs e)
		{
			m_Source[ElementIdxFromCell(e.Cell)] = (double) e.Cell.Value;
		}

		/// <summary>
		/// Inverts the fill order: with 4 value columns, the cell at FixedRows+1, FixedCols+2 maps
		/// to 1*4+2 = 6.
		/// </summary>
		private uint ElementIdxFromCell(Cell cell)
		{
			int index = (cell.Row-FixedRows)*(Cols-FixedCols);
			index += cell.Col-FixedCols;
			return (uint)index;
		}
	}
}
