/*
 * Modal dialog that edits an upper-left value and a delta alpha for each grid policy variable. The
 * constructor fills a text box and a two-column list with one row per InitializationElement. The
 * upper-left text is parsed when the box loses focus and again when the dialog closes with OK, and
 * a failed parse blocks that close. Delta alpha edits must parse as doubles before they are
 * accepted, and they are then written straight into the caller's ArrayList.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using Optimize;

namespace Sops
{
	/// <summary>
	/// Zusammenfassung für InitializeThetaGridForm.
	/// </summary>
	public class InitializeThetaGridForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tbUpperLeftValue;
		private EditableListView lvVariables;
		private System.Windows.Forms.ColumnHeader chVariables;
		private System.Windows.Forms.ColumnHeader chDeltaAlpha;
		private System.Windows.Forms.ErrorProvider errorProvider;
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Keeps the constructor value until a parse of the text box succeeds.
		/// </summary>
		double m_UpperLeftValue;
		ArrayList m_InitList;

		public InitializeThetaGridForm(ArrayList initList, double upperLeftValue)
		{	
			m_InitList = initList;
			m_UpperLeftValue = upperLeftValue;
			//
			// Erforderlich für die Windows Form-Designerunterstützung.
			//
			InitializeComponent();
			//
			// page controls
			tbUpperLeftValue.Text = m_UpperLeftValue.ToString();
			lvVariables.Items.Clear();
			for (int i = 0; i<initList.Count; i++)
			{
				InitializationElement init = (InitializationElement)initList[i];
				ListViewItem item = lvVariables.Items.Add(init.Variable.Name);
				// Rows are added in list order, so a row's Index equals its position in
				// m_InitList, which lvVariables_AfterSubItemEdit relies on.
				item.Tag = i;
				item.SubItems.Add(init.DeltaAlpha.ToString());
			}
		}

		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		public double UpperLeftValue
		{
			get {return m_UpperLeftValue;}
		}
	
		/// <summary>
		/// Returns the same ArrayList passed to the constructor, with the delta alpha edits already
		/// applied.
		/// </summary>
		public ArrayList InitList
		{
			get {return m_InitList;}
		}

		private void InitializeThetaGridForm_Load(object sender, System.EventArgs e)
		{
			CenterToParent();
		}

		private void InitializeThetaGridForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
			{
				// Modified is set only by user edits, so an untouched box keeps the constructor
				// value.
				if (tbUpperLeftValue.Modified)
				{
					if (!ValidateUpperLeftValue())
					{
						e.Cancel = true;
					}
				}
			}
		}


		private void tbUpperLeftValue_Leave(object sender, System.EventArgs e)
		{
			ValidateUpperLeftValue();
		}

		/// <summary>
		/// double.Parse uses the current culture. On success the error icon is cleared and the
		/// value stored; on failure the exception message shows beside the box and false is
		/// returned.
		/// </summary>
		private bool ValidateUpperLeftValue()
		{
			try 
			{
				double dbl = double.Parse(tbUpperLeftValue.Text);
				errorProvider.SetError(tbUpperLeftValue, "");
				m_UpperLeftValue = dbl;
				return true;
			}
			catch (Exception e)
			{
				errorProvider.SetError(tbUpperLeftValue, e.Message);
				return false;
			}
		}

		private void lvVariables_GetSubItemEditorType(object sender, EditableListView.GetSubItemEditorTypeEventArgs e)
		{
			// Column 0 holds the variable name and stays read-only; column 1 holds delta alpha.
			if (e.Column == 0)
			{
				e.EditorType = EditableListView.EditorType.ReadOnlyEditBox;
			}
			else
			{
				e.EditorType = EditableListView.EditorType.EditBox;
			}
		}

		private void lvVariables_SubItemValidate(object sender, EditableListView.SubItemValidateEventArgs e)
		{
			try
			{   // try to parse the double value
				double.Parse(e.Text);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, Application.ProductName);
				// Cancelling rejects the edit, so lvVariables_AfterSubItemEdit only receives text
				// that parsed.
				e.Cancel = true;
			}
		}

		private void lvVariables_AfterSubItemEdit(object sender, EditableListView.SubItemEditEventArgs e)
		{
			if (e.Column == 1)
			{
				double alpha = double.Parse(e.Text);
				// InitializationElement is a struct, so unboxing gives a copy, and it must be
				// stored back or the change is lost.
				InitializationElement init = (InitializationElement)m_InitList[e.Item.Index];
				init.DeltaAlpha = alpha;
				m_InitList[e.Item.Index] = init;
			}
		}

		#region Windows Form-Designer Craziness
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.tbUpperLeftValue = new System.Windows.Forms.TextBox();
			this.lvVariables = new Sops.EditableListView();
			this.chVariables = new System.Windows.Forms.ColumnHeader();
			this.chDeltaAlpha = new System.Windows.Forms.ColumnHeader();
			this.errorProvider = new System.Windows.Forms.ErrorProvider();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOK.Location = new System.Drawing.Point(224, 320);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(312, 320);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(87, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "&Upper left value:";
			// 
			// tbUpperLeftValue
			// 
			this.errorProvider.SetIconPadding(this.tbUpperLeftValue, -16);
			this.tbUpperLeftValue.Location = new System.Drawing.Point(8, 24);
			this.tbUpperLeftValue.Name = "tbUpperLeftValue";
			this.tbUpperLeftValue.TabIndex = 1;
			this.tbUpperLeftValue.Text = "";
			this.tbUpperLeftValue.Leave += new System.EventHandler(this.tbUpperLeftValue_Leave);
			// 
			// lvVariables
			// 
			this.lvVariables.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						  this.chVariables,
																						  this.chDeltaAlpha});
			this.lvVariables.FullRowSelect = true;
			this.lvVariables.GridLines = true;
			this.lvVariables.Location = new System.Drawing.Point(8, 56);
			this.lvVariables.MultiSelect = false;
			this.lvVariables.Name = "lvVariables";
			this.lvVariables.Size = new System.Drawing.Size(376, 256);
			this.lvVariables.TabIndex = 2;
			this.lvVariables.View = System.Windows.Forms.View.Details;
			this.lvVariables.GetSubItemEditorType += new Sops.EditableListView.GetSubItemEditorTypeEventHandler(this.lvVariables_GetSubItemEditorType);
			this.lvVariables.AfterSubItemEdit += new Sops.EditableListView.AfterSubItemEditEventHandler(this.lvVariables_AfterSubItemEdit);
			this.lvVariables.SubItemValidate += new Sops.EditableListView.SubItemValidateEventHandler(this.lvVariables_SubItemValidate);
			// 
			// chVariables
			// 
			this.chVariables.Text = "Variables";
			this.chVariables.Width = 139;
			// 
			// chDeltaAlpha
			// 
			this.chDeltaAlpha.Text = "delta alpha";
			this.chDeltaAlpha.Width = 113;
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// InitializeThetaGridForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(394, 351);
			this.Controls.Add(this.lvVariables);
			this.Controls.Add(this.tbUpperLeftValue);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InitializeThetaGridForm";
			this.ShowInTaskbar = false;
			this.Text = "Initialize Theta Grid";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.InitializeThetaGridForm_Closing);
			this.Load += new System.EventHandler(this.InitializeThetaGridForm_Load);
			this.ResumeLayout(false);

		}
		#endregion

		public struct InitializationElement
		{
			public InitializationElement(ISopsGridPolicyVariable variable, double deltaAlpha)
			{
				m_Variable = variable;
				m_DeltaAlpha = deltaAlpha;
			}

			public double DeltaAlpha
			{
				get {return m_DeltaAlpha;}
				set {m_DeltaAlpha = value;}
			}

			public ISopsGridPolicyVariable Variable 
			{
				get {return m_Variable;}
			}

			ISopsGridPolicyVariable	m_Variable;
			double m_DeltaAlpha;
		}
	}
}
