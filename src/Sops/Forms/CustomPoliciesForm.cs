/*
 * Shows the optimizee's custom policies in a tree and lets the user enable each policy parameter
 * and edit its suggested value and variation in an editable list. UpdateUi clears both views,
 * lists the policies and selects the first one, which raises AfterSelect to fill the parameter
 * list from that policy. Per column, an editor type is chosen, the bare number is handed to the
 * editor, SubItemValidate checks the typed text as a double, and AfterSubItemEdit parses it and
 * writes it to the parameter. Check boxes write Active directly.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Optimize;

namespace Sops
{
	public class CustomPoliciesForm : PropertyForm
	{
		private System.Windows.Forms.Panel panelLeft;
		private EditableListView lvParameters;
		private System.Windows.Forms.Label lblParameters;
		private System.Windows.Forms.Splitter splitterLeftCenter;
		private System.Windows.Forms.Panel panelCenter;
		private System.Windows.Forms.Label lblPolicies;
		private System.Windows.Forms.TreeView tvPolicies;
		private System.Windows.Forms.ColumnHeader chName;
		private System.Windows.Forms.ColumnHeader chSuggestedValue;
		private System.Windows.Forms.ColumnHeader chSigma;
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CustomPoliciesForm(MainForm mainForm) : base(mainForm)
		{
			InitializeComponent();

			UpdateUi();
		}

		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		protected override void UpdateUi ()
		{
			tvPolicies.Nodes.Clear();
			lvParameters.Items.Clear();

			if (Project != null)
			{
				ISopsOptimizee optimizee = Project.Optimization.Optimizee;

				// Fill tree view with policies
				foreach (ISopsCustomPolicy policy in optimizee.CustomPolicies)
				{
					TreeNode node = new TreeNode (policy.Name);
					node.Tag = policy;
					tvPolicies.Nodes.Add(node);
				}

				// Select first node
				if (tvPolicies.Nodes.Count > 0)
					tvPolicies.SelectedNode = tvPolicies.Nodes[0];
			}
		}

		/// <summary>
		/// Runs on every selection change, including the one UpdateUi makes; the list is rebuilt
		/// from the policy in the node's Tag, and a node without a policy leaves it empty.
		/// </summary>
		private void tvPolicies_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			lvParameters.Items.Clear();

			ISopsCustomPolicy policy = e.Node.Tag as ISopsCustomPolicy;
			if (policy != null)
			{
				// Fill list view with parameters:
				foreach (ISopsCustomPolicyParameter par in policy.Parameters)
				{
					ListViewItem item = new ListViewItem (par.Name);

					item.SubItems.Add(SuggestedValueString(par));
					item.SubItems.Add(SigmaString(par));

					item.Checked = true;
					item.Checked = par.Active;

					item.Tag = par;
					lvParameters.Items.Add(item);
				}
			}
		}

		/// <summary>
		/// e.NewValue is the state about to be applied, so Active follows the check box as it
		/// changes.
		/// </summary>
		private void lvParameters_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			ListViewItem item = lvParameters.Items[e.Index];
			(item.Tag as ISopsCustomPolicyParameter).Active = (e.NewValue == CheckState.Checked);
		}

		/// <summary>
		/// The editor gets the bare number without the unit the cell displays, so the edited text
		/// can be parsed as a double.
		/// </summary>
		private void lvParameters_BeforeSubItemEdit(object sender, EditableListView.SubItemEditEventArgs e)
		{
			ISopsCustomPolicyParameter par = e.Item.Tag as ISopsCustomPolicyParameter;
			switch (e.Column)
			{
				case 1: // Suggested value
					e.Text = par.SuggestedValue.ToString();
					break;
				case 2: // Sigma
					e.Text = par.Sigma.ToString();
					break;
			}
		}

		private void lvParameters_GetSubItemEditorType(object sender, EditableListView.GetSubItemEditorTypeEventArgs e)
		{
			// Column 0 holds the parameter name and is read-only; the value and variation columns
			// are editable.
			if (e.Column > 0)
				e.EditorType = EditableListView.EditorType.EditBox;
			else
				e.EditorType = EditableListView.EditorType.ReadOnlyEditBox;
		}

		private void lvParameters_SubItemValidate(object sender, EditableListView.SubItemValidateEventArgs e)
		{
			// Double.Parse throws on text that is not a plain number, such as "5 kg"; the
			// exception message is shown and e.Cancel is set.
			try
			{
				// Convert string to double to check for errors
				Double.Parse(e.Text);
			}
			catch(Exception ex)
			{
				MessageBox.Show (this, ex.Message, Application.ProductName);
				e.Cancel = true;
			}
		}

		private void lvParameters_AfterSubItemEdit(object sender, EditableListView.SubItemEditEventArgs e)
		{
			ISopsCustomPolicyParameter par = e.Item.Tag as ISopsCustomPolicyParameter;

			// The text is parsed again to get the value, then rewritten with its unit; for
			// example, suggested value 5 with Unit "kg" becomes "5 kg".
			double val = Double.Parse(e.Text);

			switch (e.Column)
			{
				case 1: // Suggested Value
					par.SuggestedValue = val;
					e.Text = SuggestedValueString(par);
					break;
				case 2: // Sigma
					par.Sigma = val;
					e.Text = SigmaString(par);
					break;
			}
		}

		string SuggestedValueString (ISopsCustomPolicyParameter par)
		{
			string str = par.SuggestedValue.ToString();
			AddUnit(ref str, par.Unit);
			return str;
		}

		/// <summary>
		/// The variation is shown with DifferenceUnit rather than Unit.
		/// </summary>
		string SigmaString (ISopsCustomPolicyParameter par)
		{
			string str = par.Sigma.ToString();
			AddUnit(ref str, par.DifferenceUnit);
			return str;
		}

		/// <summary>
		/// Appends a space and the unit only when both the text and the unit are non-empty, so a
		/// parameter without a unit shows just the number.
		/// </summary>
		void AddUnit(ref string str, string unit)
		{
			if (str != "" && unit != "")
				str += " "+unit;
		}
		#region Designer Code
		/// <summary>
		/// Besides layout, this wires the policy tree's AfterSelect and the parameter list's check
		/// and sub-item edit events to the handlers above.
		/// </summary>
		private void InitializeComponent()
		{
			this.panelLeft = new System.Windows.Forms.Panel();
			this.tvPolicies = new System.Windows.Forms.TreeView();
			this.lblPolicies = new System.Windows.Forms.Label();
			this.splitterLeftCenter = new System.Windows.Forms.Splitter();
			this.panelCenter = new System.Windows.Forms.Panel();
			this.lvParameters = new Sops.EditableListView();
			this.chName = new System.Windows.Forms.ColumnHeader();
			this.chSuggestedValue = new System.Windows.Forms.ColumnHeader();
			this.chSigma = new System.Windows.Forms.ColumnHeader();
			this.lblParameters = new System.Windows.Forms.Label();
			this.panelLeft.SuspendLayout();
			this.panelCenter.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelLeft
			// 
			this.panelLeft.Controls.Add(this.tvPolicies);
			this.panelLeft.Controls.Add(this.lblPolicies);
			this.panelLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.panelLeft.Location = new System.Drawing.Point(0, 0);
			this.panelLeft.Name = "panelLeft";
			this.panelLeft.Size = new System.Drawing.Size(200, 416);
			this.panelLeft.TabIndex = 0;
			// 
			// tvPolicies
			// 
			this.tvPolicies.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvPolicies.HideSelection = false;
			this.tvPolicies.ImageIndex = -1;
			this.tvPolicies.Location = new System.Drawing.Point(0, 16);
			this.tvPolicies.Name = "tvPolicies";
			this.tvPolicies.PathSeparator = ".";
			this.tvPolicies.SelectedImageIndex = -1;
			this.tvPolicies.ShowLines = false;
			this.tvPolicies.ShowPlusMinus = false;
			this.tvPolicies.Size = new System.Drawing.Size(200, 400);
			this.tvPolicies.TabIndex = 1;
			this.tvPolicies.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvPolicies_AfterSelect);
			// 
			// lblPolicies
			// 
			this.lblPolicies.AutoSize = true;
			this.lblPolicies.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblPolicies.Location = new System.Drawing.Point(0, 0);
			this.lblPolicies.Name = "lblPolicies";
			this.lblPolicies.Size = new System.Drawing.Size(47, 16);
			this.lblPolicies.TabIndex = 0;
			this.lblPolicies.Text = "&Policies:";
			// 
			// splitterLeftCenter
			// 
			this.splitterLeftCenter.Location = new System.Drawing.Point(200, 0);
			this.splitterLeftCenter.Name = "splitterLeftCenter";
			this.splitterLeftCenter.Size = new System.Drawing.Size(4, 416);
			this.splitterLeftCenter.TabIndex = 1;
			this.splitterLeftCenter.TabStop = false;
			// 
			// panelCenter
			// 
			this.panelCenter.Controls.Add(this.lvParameters);
			this.panelCenter.Controls.Add(this.lblParameters);
			this.panelCenter.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelCenter.Location = new System.Drawing.Point(204, 0);
			this.panelCenter.Name = "panelCenter";
			this.panelCenter.Size = new System.Drawing.Size(332, 416);
			this.panelCenter.TabIndex = 2;
			// 
			// lvParameters
			// 
			this.lvParameters.CheckBoxes = true;
			this.lvParameters.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							this.chName,
																							this.chSuggestedValue,
																							this.chSigma});
			this.lvParameters.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvParameters.FullRowSelect = true;
			this.lvParameters.GridLines = true;
			this.lvParameters.Location = new System.Drawing.Point(0, 16);
			this.lvParameters.MultiSelect = false;
			this.lvParameters.Name = "lvParameters";
			this.lvParameters.Size = new System.Drawing.Size(332, 400);
			this.lvParameters.TabIndex = 1;
			this.lvParameters.View = System.Windows.Forms.View.Details;
			this.lvParameters.BeforeSubItemEdit += new Sops.EditableListView.BeforeSubItemEditEventHandler(this.lvParameters_BeforeSubItemEdit);
			this.lvParameters.GetSubItemEditorType += new Sops.EditableListView.GetSubItemEditorTypeEventHandler(this.lvParameters_GetSubItemEditorType);
			this.lvParameters.AfterSubItemEdit += new Sops.EditableListView.AfterSubItemEditEventHandler(this.lvParameters_AfterSubItemEdit);
			this.lvParameters.SubItemValidate += new Sops.EditableListView.SubItemValidateEventHandler(this.lvParameters_SubItemValidate);
			this.lvParameters.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lvParameters_ItemCheck);
			// 
			// chName
			// 
			this.chName.Text = "Name";
			this.chName.Width = 130;
			// 
			// chSuggestedValue
			// 
			this.chSuggestedValue.Text = "Suggested value";
			this.chSuggestedValue.Width = 106;
			// 
			// chSigma
			// 
			this.chSigma.Text = "Variation";
			this.chSigma.Width = 82;
			// 
			// lblParameters
			// 
			this.lblParameters.AutoSize = true;
			this.lblParameters.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblParameters.Location = new System.Drawing.Point(0, 0);
			this.lblParameters.Name = "lblParameters";
			this.lblParameters.Size = new System.Drawing.Size(66, 16);
			this.lblParameters.TabIndex = 0;
			this.lblParameters.Text = "P&arameters:";
			// 
			// CustomPoliciesForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(536, 416);
			this.ControlBox = false;
			this.Controls.Add(this.panelCenter);
			this.Controls.Add(this.splitterLeftCenter);
			this.Controls.Add(this.panelLeft);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CustomPoliciesForm";
			this.ShowInTaskbar = false;
			this.panelLeft.ResumeLayout(false);
			this.panelCenter.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
