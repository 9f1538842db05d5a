/*
 * Opens a modal editor over one sub-item of a WinForms ListView and reports how it was closed.
 * Each public method builds a control, wraps it in a PopupForm placed over the cell, runs it, and
 * copies the value back to the caller unless the result is canceled. PopupForm turns keys into
 * result types. Its Accepting callback can refuse any close that is not a cancel, which keeps the
 * popup open. The hwnd must be the handle of a ListView in this process, because
 * Control.FromHandle is cast to ListView.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace PsPopups
{
	/// <summary>
	/// Makes the popup editors shown over a sub-item of a list view: a text box or a drop-down
	/// list. Enter accepts, Esc cancels, Tab / Shift+Tab move to the next / previous column,
	/// Up / Down to the row above / below.
	/// </summary>
	public class PsPopupWndFactoryClass : IPsPopupWndFactory
	{
		public PsPopupResultType EditListViewSubItemText(int hwnd, int row, int column,
			IPsListViewPopupEditClient client, bool readOnly, ref string text)
		{
			TextBox textBox = new TextBox();
			textBox.Text = text;
			textBox.ReadOnly = readOnly;
			PopupForm popup = new PopupForm(hwnd, row, column, textBox, 0);
			// Read-only boxes accept without validation. Otherwise the client checks the text and
			// can narrow the selection. On refusal the box gets focus, the reported range is
			// selected, and returning false keeps the popup open.
			popup.Accepting = delegate
			{
				if (readOnly)
					return true;
				// The range starts as the whole text, so a client that leaves it alone selects
				// everything.
				int selBegin = 0, selEnd = textBox.Text.Length;
				if (client.Validate(row, column, textBox.Text, ref selBegin, ref selEnd))
					return true;
				textBox.Focus();
				// Math.Max keeps the length from going negative: begin 5 and end 3 select nothing
				// at position 5.
				textBox.Select(selBegin, Math.Max(selEnd - selBegin, 0));
				return false;
			};
			PsPopupResultType result = popup.Run();
			// Up, Down, Next and Previous also write the text back, so moving to another cell
			// keeps the edit.
			if (result != PsPopupResultType.ptpCanceled)
				text = textBox.Text;
			return result;
		}

		public PsPopupResultType SelectListViewSubItemText(int hwnd, int row, int column,
			IPsListViewPopupComboClient client, bool readOnly, ref int id, ref string text)
		{
			ListFiller filler = new ListFiller();
			// The client fills the list through AddItem and may change id before it is used to
			// pick the selected row.
			client.OnListRequired(row, column, filler, ref id);
			// IndexOf compares the boxed ints by value; an id not in the list gives -1, which
			// leaves nothing selected.
			filler.List.SelectedIndex = filler.Ids.IndexOf(id);
			PopupForm popup = new PopupForm(hwnd, row, column, filler.List, filler.List.Items.Count);
			// A click accepts at once; no Accepting callback is set for lists, so this close
			// cannot be refused.
			filler.List.Click += delegate { popup.Close(PsPopupResultType.ptpAccepted); };
			PsPopupResultType result = popup.Run();
			// With nothing selected, id and text stay as they were even on accept.
			if (result != PsPopupResultType.ptpCanceled && filler.List.SelectedIndex >= 0)
			{
				id = (int)filler.Ids[filler.List.SelectedIndex];
				text = (string)filler.List.SelectedItem;
			}
			return result;
		}

		/// <summary>
		/// Ids and List.Items stay parallel: AddItem puts an id and its text at the same index.
		/// </summary>
		class ListFiller : IPsComboListFiller
		{
			public ListBox List = new ListBox();
			public ArrayList Ids = new ArrayList();

			public void AddItem(int id, string text)
			{
				Ids.Add(id);
				List.Items.Add(text);
			}
		}

		/// <summary>
		/// Borderless modal window over the sub-item that holds the editor.
		/// </summary>
		class PopupForm : Form
		{
			Control m_Editor;
			ListView m_ListView;
			/// <summary>
			/// Only Close(result) changes this, so closing the window any other way reports
			/// ptpCanceled.
			/// </summary>
			PsPopupResultType m_Result = PsPopupResultType.ptpCanceled;
			public Func<bool> Accepting;

			public PopupForm(int hwnd, int row, int column, Control editor, int listRows)
			{
				ListView listView = m_ListView = (ListView)Control.FromHandle(new IntPtr(hwnd));
				Rectangle bounds = listView.Items[row].SubItems[column].Bounds;
				// A first sub-item's bounds span the whole row, so the width is cut back to the
				// first column.
				if (column == 0 && listView.Columns.Count > 0)
					bounds.Width = listView.Columns[0].Width;
				m_Editor = editor;
				m_Editor.Dock = DockStyle.Fill;
				if (editor is TextBox)
					m_Editor.KeyDown += new KeyEventHandler(TextBox_KeyDown);
				FormBorderStyle = FormBorderStyle.None;
				ShowInTaskbar = false;
				StartPosition = FormStartPosition.Manual;
				Location = listView.PointToScreen(bounds.Location);
				// The popup is at least 40 pixels wide; a list widens to its longest item text
				// plus 8 pixels.
				int width = Math.Max(bounds.Width, 40);
				if (editor is ListBox)
					foreach (object item in ((ListBox)editor).Items)
						width = Math.Max(width, TextRenderer.MeasureText(item.ToString(), editor.Font).Width + 8);
				// A list gets one row more than its item count, each Font.Height + 2 high: 3 items
				// with a 13-pixel font give 4 × 15 = 60 pixels.
				ClientSize = new Size(width,
					listRows > 0 ? (listRows + 1) * (Font.Height + 2) : m_Editor.PreferredSize.Height);
				Controls.Add(m_Editor);
				Owner = (Form)listView.TopLevelControl;
			}

			public PsPopupResultType Run()
			{
				// Blocks until Close; the form is then disposed and focus goes back to the list
				// view before the stored result is returned.
				ShowDialog(Owner);
				Dispose();
				m_ListView.Focus();
				return m_Result;
			}

			public void Close(PsPopupResultType result)
			{
				// Cancel is never vetoed; any other result must pass Accepting, and a refusal
				// leaves both m_Result and the window unchanged.
				if (result != PsPopupResultType.ptpCanceled && Accepting != null && !Accepting())
					return;
				m_Result = result;
				Close();
			}

			protected override bool ProcessDialogKey(Keys keyData)
			{
				switch (keyData)
				{
					case Keys.Tab:
						Close(PsPopupResultType.ptpNext);
						return true;
					// Shift+Tab arrives as one combined key value, so it needs its own case.
					case Keys.Tab | Keys.Shift:
						Close(PsPopupResultType.ptpPrevious);
						return true;
					case Keys.Enter:
						Close(PsPopupResultType.ptpAccepted);
						return true;
					case Keys.Escape:
						Close(PsPopupResultType.ptpCanceled);
						return true;
				}
				return base.ProcessDialogKey(keyData);
			}

			// In a list, Up and Down choose an item; in a text box they move to another row
			void TextBox_KeyDown(object sender, KeyEventArgs e)
			{
				if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
				{
					// Handled stops the text box from also moving its caret.
					e.Handled = true;
					Close(e.KeyCode == Keys.Up ? PsPopupResultType.ptpUp : PsPopupResultType.ptpDown);
				}
			}
		}
	}
}
