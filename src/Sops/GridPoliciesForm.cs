/*
 * Lists the optimizee's grid policies in a check-box tree, where each box mirrors the policy's
 * Active flag, and edits whichever policy is selected. Selecting a node fills the limits,
 * grid-point budget, sigma, variable rows and theta grid; the nested GridSource binds the grid to
 * that policy. Edits go straight back to the policy: text boxes write on Leave, and variable cells
 * pass through the list view's editor-type, before, validate and after events before the grid is
 * rebuilt. Most handlers read the policy from the selected node's Tag, so they rely on a selection
 * existing. The inputs stay disabled until AfterSelect re-enables them. Theta initialization
 * averages the existing step per variable, lets the user adjust those steps in a dialog, then
 * refills every theta value.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace Sops
{
	public class GridPoliciesForm : Sops.PropertyForm
	{
		private System.Windows.Forms.Panel panelLeft;
		private System.Windows.Forms.Label lblPolicies;
		private System.Windows.Forms.TreeView tvPolicies;
		private System.Windows.Forms.Splitter splitterLeftCenter;
		private System.Windows.Forms.Label lblThetaGrid;
		private Sops.ThetaGrid gridTheta;
		private System.Windows.Forms.Splitter splitterCenterTopCenter;
		private Sops.EditableListView lvVariables;
		private System.Windows.Forms.Panel panelCenterTopTop;
		private System.Windows.Forms.GroupBox gbLimits;
		private System.Windows.Forms.Label lblLimitsMin;
		private System.Windows.Forms.TextBox tbLimitsMin;
		private System.Windows.Forms.TextBox tbLimitsMax;
		private System.Windows.Forms.Label lblLimitsMax;
		private System.Windows.Forms.Label lblVariables;
		private System.Windows.Forms.GroupBox gbGridPoints;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label lblMaxGridPoints;
		private System.Windows.Forms.Label lblUsedGridPoints;
		private System.Windows.Forms.Label lblSigma;
		private System.Windows.Forms.TextBox tbSigma;
		private System.Windows.Forms.Button btnInitialize;
		private System.Windows.Forms.ColumnHeader chName;
		private System.Windows.Forms.ColumnHeader chGridPoints;
		private System.Windows.Forms.ColumnHeader chFirstPoint;
		private System.Windows.Forms.ColumnHeader chStep;
		private System.Windows.Forms.Panel panelCenterTop;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public GridPoliciesForm(MainForm mainForm)
			: base(mainForm)
		{
			InitializeComponent();

			// Runs after InitializeComponent because it fills controls that must already exist.
			UpdateUi();
		}

		#region Dispose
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
		#endregion

		protected override void UpdateUi()
		{
			// Clearing and disabling first means that with no project or no policies the inputs
			// stay empty and disabled. Selecting node 0 fires AfterSelect, which re-enables and
			// fills them.
			tvPolicies.Nodes.Clear();
			EnableInputControls(false);

			if (Project != null)
			{
				foreach (Optimize.ISopsGridPolicy policy in Project.Optimization.Optimizee.GridPolicies)
				{
					TreeNode node = new TreeNode(policy.Name);
					node.Tag = policy;
					node.Checked = policy.Active;
					
					tvPolicies.Nodes.Add(node);
				}

				if (tvPolicies.Nodes.Count > 0)
					tvPolicies.SelectedNode = tvPolicies.Nodes[0];
			}
		}

		private void tvPolicies_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			Optimize.ISopsGridPolicy policy = e.Node.Tag as Optimize.ISopsGridPolicy;
			// The Tag holds the policy set in UpdateUi, so toggling a box changes Active at once.
			policy.Active = e.Node.Checked;
		}

		private void tvPolicies_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			EnableInputControls(true);

			Optimize.ISopsGridPolicy policy = e.Node.Tag as Optimize.ISopsGridPolicy;
			// Limits are editable only for limited policies; otherwise the boxes are blanked and
			// disabled so no stale values show.
			if (policy.IsLimited)
			{
				tbLimitsMin.Enabled = true;
				tbLimitsMax.Enabled = true;
				tbLimitsMin.Text = policy.Min.ToString();
				tbLimitsMax.Text = policy.Max.ToString();
			}
			else
			{
				tbLimitsMin.Text = "";
				tbLimitsMax.Text = "";
				tbLimitsMin.Enabled = false;
				tbLimitsMax.Enabled = false;
			}
			lblMaxGridPoints.Text = policy.MaxGridPointCount.ToString();
			lblUsedGridPoints.Text = UsedGridPointCount(policy).ToString();

			lvVariables.Items.Clear();
			// Each row's Tag is its variable. Sub-items 1 to 3 are grid points, first point and
			// step, matching the column indexes tested in the edit handlers.
			foreach (Optimize.ISopsGridPolicyVariable var in policy.Variables)
			{
				ListViewItem lvi = lvVariables.Items.Add(var.Name);
				lvi.SubItems.Add(var.GridPointCount.ToString());
				lvi.SubItems.Add(FirstPointValueString(var));
				lvi.SubItems.Add(StepValueString(var));

				lvi.Tag = var;
			}

			// A new source on every selection rebinds the grid to the newly selected policy.
			gridTheta.Source = new GridSource(policy);

			tbSigma.Text = policy.Sigma.ToString();

			UpdateControlLabelWithUnit(gbLimits, policy.Unit);
			UpdateControlLabelWithUnit(lblThetaGrid, policy.Unit);
			// The sigma label takes DifferenceUnit, unlike the other two labels, which take Unit.
			UpdateControlLabelWithUnit(lblSigma, policy.DifferenceUnit);
		}

		#region General event handlers

		private void tbLimitsMin_Leave(object sender, System.EventArgs e)
		{		
			double v;
			// The full double range is passed, so only the parse restricts input. The policy
			// changes only when the call returns true.
			if (DoubleFromControl(tbLimitsMin, double.MinValue, double.MaxValue, out v))
			{
				Optimize.ISopsGridPolicy policy = tvPolicies.SelectedNode.Tag as Optimize.ISopsGridPolicy;
				policy.Min = v;
			}
		}

		private void tbLimitsMax_Leave(object sender, System.EventArgs e)
		{
			double v;
			if (DoubleFromControl(tbLimitsMax, double.MinValue, double.MaxValue, out v))
			{
				Optimize.ISopsGridPolicy policy = tvPolicies.SelectedNode.Tag as Optimize.ISopsGridPolicy;
				policy.Max = v;
			}
		}


		private void tbSigma_Leave(object sender, System.EventArgs e)
		{		
			double v;
			if (DoubleFromControl(tbSigma, double.MinValue, double.MaxValue, out v))
			{
				Optimize.ISopsGridPolicy policy = tvPolicies.SelectedNode.Tag as Optimize.ISopsGridPolicy;
				policy.Sigma = v;
			}
		}

		private void btnInitialize_Click(object sender, System.EventArgs e)
		{
			Optimize.ISopsGridPolicy policy = tvPolicies.SelectedNode.Tag as Optimize.ISopsGridPolicy;
			ArrayList initList = new ArrayList();
			// Builds one average step per variable that has grid points, ordered by dimension. The
			// first theta value becomes the dialog's suggested start.
			CalculateDeltaAlphas(policy, 0, 1, ref initList);
			InitializeThetaGridForm form 
				= new InitializeThetaGridForm(initList, policy.GetThetaValue(0));
			if (form.ShowDialog(this) == DialogResult.OK)
			{
				// Refills every theta value from index 0 using the confirmed steps, then rebuilds
				// the grid.
				InitializeThetaGrid(0, form.InitList, 0, form.UpperLeftValue);
				gridTheta.SetupGrid();
			}
			// A form shown with ShowDialog is not disposed on close, so it is disposed here.
			form.Dispose();
		}

		#endregion General event handlers

		#region Variables event handlers/methods
		
		private void lvVariables_GetSubItemEditorType(object sender, EditableListView.GetSubItemEditorTypeEventArgs e)
		{
			if (e.Column == 0)
			{
				e.EditorType = EditableListView.EditorType.ReadOnlyEditBox;
			}
			else if (e.Column == 1)
			{	
				Optimize.ISopsGridPolicyVariable var = e.Item.Tag as Optimize.ISopsGridPolicyVariable;
				if (var.CanChangeGridPointCount)
					e.EditorType = EditableListView.EditorType.EditBox; 
				else
					e.EditorType = EditableListView.EditorType.ReadOnlyEditBox;
			}
			else 
			{
				e.EditorType = EditableListView.EditorType.EditBox;
			}
		}

		private void lvVariables_BeforeSubItemEdit(object sender, EditableListView.SubItemEditEventArgs e)
		{
			Optimize.ISopsGridPolicyVariable var = e.Item.Tag as Optimize.ISopsGridPolicyVariable;
			// The editor is seeded with the bare number, without the unit suffix, so the text
			// parses back in SubItemValidate.
			if (e.Column == 1)
				e.Text = var.GridPointCount.ToString();
			else if (e.Column == 2)
				e.Text = var.FirstPointValue.ToString();
			else if (e.Column == 3)
				e.Text = var.StepValue.ToString();
		}

		private void lvVariables_SubItemValidate(object sender, EditableListView.SubItemValidateEventArgs e)
		{
			try
			{
				// The new count may not exceed MaxGridPointCount, so the product of all counts
				// stays within the policy's budget. For example, with a budget of 100 and other
				// counts 5 and 4, the cap is 5, so 6 is refused.
				if (e.Column == 1)
				{
					Optimize.ISopsGridPolicyVariable var = e.Item.Tag as Optimize.ISopsGridPolicyVariable;
					uint v = uint.Parse(e.Text);

					uint max = MaxGridPointCount(var);
					if (v > max)
					{
						MessageBox.Show(this, Resource.GetString("MsgValueMax", max.ToString()), Application.ProductName);
						e.Cancel = true;
					}
				}
				else				
				{
					// Dummy to check if valid
					double.Parse(e.Text);
				}
			}
			catch(Exception ex)
			{
				// Any parse failure, whether bad format or a negative or out-of-range count, shows
				// the exception message and cancels the edit.
				MessageBox.Show(this, ex.Message, Application.ProductName);
				e.Cancel = true;
			}
		}

		private void lvVariables_AfterSubItemEdit(object sender, EditableListView.SubItemEditEventArgs e)
		{
			Optimize.ISopsGridPolicyVariable var = e.Item.Tag as Optimize.ISopsGridPolicyVariable;

			if (e.Column == 1)
			{
				// Validation has already passed, so the parse here is expected to succeed. The
				// cell is then rewritten from the value read back from the variable.
				uint v = uint.Parse(e.Text);
				var.GridPointCount = v;
				e.Text = var.GridPointCount.ToString();

				Optimize.ISopsGridPolicy policy = tvPolicies.SelectedNode.Tag as Optimize.ISopsGridPolicy;
				lblUsedGridPoints.Text = UsedGridPointCount(policy).ToString();
			}
			else
			{
				double v = double.Parse(e.Text);
				if (e.Column == 2)
				{
					var.FirstPointValue = v;
					e.Text = FirstPointValueString(var);
				}
				else if (e.Column == 3)
				{
					var.StepValue = v;
					e.Text = StepValueString(var);
				}
			}

			// Column 0 is read-only. Any other edit changes grid shape or axis values, so the grid
			// is set up again.
			if (e.Column > 0)
			{
				gridTheta.SetupGrid();
			}
		}

		/// <summary>
		/// Divides the policy budget by the product of the other variables' nonzero counts, using
		/// integer division. For example, with a budget of 100 and others 3, 0 and 7, the divisor
		/// is 21, so the cap is 4. If every other count is 0, the whole budget is returned; with no
		/// selection the result is 0.
		/// </summary>
		private uint MaxGridPointCount(Optimize.ISopsGridPolicyVariable var)
		{
			if (tvPolicies.SelectedNode != null)
			{
				Optimize.ISopsGridPolicy policy = tvPolicies.SelectedNode.Tag as Optimize.ISopsGridPolicy;
				uint max = policy.MaxGridPointCount;

				uint used = 0;
				foreach (Optimize.ISopsGridPolicyVariable v in policy.Variables)
				{
					if (v != var && v.GridPointCount > 0)
					{
						if (used == 0)
							used = v.GridPointCount;
						else
							used *= v.GridPointCount;
					}
				}

				if (used > 0)
					return max / used;
				else
					return max;
			}
			else return 0;
		}

		private string FirstPointValueString(Optimize.ISopsGridPolicyVariable var)
		{
			string str = var.FirstPointValue.ToString();
			AddUnit(ref str, var.FirstPointUnit);
			return str;
		}

		private string StepValueString(Optimize.ISopsGridPolicyVariable var)
		{
			string str = var.StepValue.ToString();
			AddUnit(ref str, var.StepUnit);
			return str;
		}

		private void AddUnit(ref string str, string unit)
		{
			// Joins value and unit with one space only when both are non-empty.
			if (str != "" && unit != "")
			{
				str += " ";
				str += unit;
			}
		}

		#endregion Variables event handlers/methods

		private uint UsedGridPointCount(Optimize.ISopsGridPolicy policy)
		{
			uint ret = 0;
			foreach (Optimize.ISopsGridPolicyVariable var in policy.Variables)
			{
				// Zero counts are skipped rather than zeroing the product. For example, counts 3,
				// 0 and 4 give 12; if no variable has points the result is 0.
				if (var.GridPointCount > 0)
				{
					if (ret == 0)
						ret = var.GridPointCount;
					else
						ret *= var.GridPointCount;
				}
			}
			return ret;
		}

		private void EnableInputControls(bool enable)
		{
			// Disabling clears every field and unbinds the grid. Enabling only toggles Enabled and
			// leaves filling to the caller. panelCenterTop holds the limits, budget labels, sigma,
			// the initialize button and the variable list.
			if (!enable)
			{
				lvVariables.Items.Clear();
				gridTheta.Source = null;

				tbLimitsMin.Text = "";
				tbLimitsMax.Text = "";
				lblMaxGridPoints.Text = "";
				lblUsedGridPoints.Text = "";
				tbSigma.Text = "";
			
				UpdateControlLabelWithUnit(gbLimits, "");
				UpdateControlLabelWithUnit(lblThetaGrid, "");
				UpdateControlLabelWithUnit(lblSigma, "");
			}

			gridTheta.Enabled = enable;
			lblThetaGrid.Enabled = enable;
			panelCenterTop.Enabled = enable;
		}

		// Note: Returns the number of grid points from the current dimension onwards
		private uint CalculateDeltaAlphas(Optimize.ISopsGridPolicy policy, int startDimIdx, uint mulTimes, ref ArrayList initList)
		{
			// Past the last variable the stride is 1. Theta values are flat, with the last
			// variable varying fastest; mulTimes is the product of earlier counts, meaning the
			// number of blocks to walk.
			if (startDimIdx >= policy.Variables.Count)
				return 1;

			Optimize.ISopsGridPolicyVariable var = policy.Variables[startDimIdx];

			// Skip variables with 0 grid points
			if (var.GridPointCount == 0)
				return CalculateDeltaAlphas(policy, startDimIdx+1, mulTimes, ref initList);

			// Recursing first yields pointCount, the number of points in all later dimensions,
			// which is this variable's index stride.
			uint pointCount = CalculateDeltaAlphas(policy, startDimIdx+1, mulTimes*var.GridPointCount, ref initList);

			double deltaSum = 0;
			uint deltaCount = 0;
			uint idx = 0;
			for (uint i = 0; i < mulTimes; ++i)
			{
				for (uint j = 0; j < var.GridPointCount - 1; ++j)
				{
					for (uint k = 0; k < pointCount; ++k)
					{
						// Each value is paired with the one a stride later. For counts 2 and 3,
						// variable 0 averages [3]-[0], [4]-[1] and [5]-[2]. Variable 1 averages
						// [1]-[0], [2]-[1], [4]-[3] and [5]-[4].
						deltaSum += policy.GetThetaValue((int)(idx + pointCount)) - policy.GetThetaValue((int)idx);
						deltaCount++;
						++idx;
					}
				}
				// Skips each block's last slice, which has no successor within the block.
				idx += pointCount;
			}

			double deltaAlpha = deltaCount > 0 ? deltaSum / deltaCount : 0;

			// Inner variables are inserted first, so inserting at the front leaves the list in
			// dimension order. Zero-count variables get no element, and a count of 1 gives a step
			// of 0.
			initList.Insert(0, new InitializeThetaGridForm.InitializationElement(var, deltaAlpha));

			pointCount *= var.GridPointCount;
			return pointCount;
		}

		private int InitializeThetaGrid(int initIdx, ArrayList initList, int elmIdx, double elmValue)
		{
			if (initIdx < initList.Count)
			{
				InitializeThetaGridForm.InitializationElement initElm = (InitializeThetaGridForm.InitializationElement)initList[initIdx];
				// Nests loops in list order, with the last element innermost, and writes values to
				// consecutive indexes starting at elmIdx. elmValue is passed by value, so inner
				// increments never leak back. For example, steps 10 over 2 points and 1 over 3
				// points from 0 give 0, 1, 2, 10, 11, 12. It returns the next unwritten index.
				for (int i = 0; i < initElm.Variable.GridPointCount; ++i)
				{	
					if (initIdx < initList.Count-1)
					{
						elmIdx = InitializeThetaGrid(initIdx+1, initList, elmIdx, elmValue);
					}
					else
					{
						Optimize.ISopsGridPolicy policy = tvPolicies.SelectedNode.Tag as Optimize.ISopsGridPolicy;
						policy.SetThetaValue(elmIdx, elmValue);
						++elmIdx;
					}

					elmValue += initElm.DeltaAlpha;
				}
			}

			return elmIdx;
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.panelLeft = new System.Windows.Forms.Panel();
			this.tvPolicies = new System.Windows.Forms.TreeView();
			this.lblPolicies = new System.Windows.Forms.Label();
			this.splitterLeftCenter = new System.Windows.Forms.Splitter();
			this.splitterCenterTopCenter = new System.Windows.Forms.Splitter();
			this.lblThetaGrid = new System.Windows.Forms.Label();
			this.gridTheta = new Sops.ThetaGrid();
			this.lvVariables = new Sops.EditableListView();
			this.chName = new System.Windows.Forms.ColumnHeader();
			this.chGridPoints = new System.Windows.Forms.ColumnHeader();
			this.chFirstPoint = new System.Windows.Forms.ColumnHeader();
			this.chStep = new System.Windows.Forms.ColumnHeader();
			this.panelCenterTopTop = new System.Windows.Forms.Panel();
			this.gbLimits = new System.Windows.Forms.GroupBox();
			this.lblLimitsMin = new System.Windows.Forms.Label();
			this.tbLimitsMin = new System.Windows.Forms.TextBox();
			this.tbLimitsMax = new System.Windows.Forms.TextBox();
			this.lblLimitsMax = new System.Windows.Forms.Label();
			this.gbGridPoints = new System.Windows.Forms.GroupBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.lblMaxGridPoints = new System.Windows.Forms.Label();
			this.lblUsedGridPoints = new System.Windows.Forms.Label();
			this.lblSigma = new System.Windows.Forms.Label();
			this.tbSigma = new System.Windows.Forms.TextBox();
			this.btnInitialize = new System.Windows.Forms.Button();
			this.lblVariables = new System.Windows.Forms.Label();
			this.panelCenterTop = new System.Windows.Forms.Panel();
			this.panelLeft.SuspendLayout();
			this.panelCenterTopTop.SuspendLayout();
			this.gbLimits.SuspendLayout();
			this.gbGridPoints.SuspendLayout();
			this.panelCenterTop.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelLeft
			// 
			this.panelLeft.Controls.Add(this.tvPolicies);
			this.panelLeft.Controls.Add(this.lblPolicies);
			this.panelLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.panelLeft.Location = new System.Drawing.Point(0, 0);
			this.panelLeft.Name = "panelLeft";
			this.panelLeft.Size = new System.Drawing.Size(200, 472);
			this.panelLeft.TabIndex = 0;
			// 
			// tvPolicies
			// 
			this.tvPolicies.CheckBoxes = true;
			this.tvPolicies.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvPolicies.HideSelection = false;
			this.tvPolicies.ImageIndex = -1;
			this.tvPolicies.Location = new System.Drawing.Point(0, 16);
			this.tvPolicies.Name = "tvPolicies";
			this.tvPolicies.PathSeparator = ".";
			this.tvPolicies.SelectedImageIndex = -1;
			this.tvPolicies.ShowRootLines = false;
			this.tvPolicies.Size = new System.Drawing.Size(200, 456);
			this.tvPolicies.TabIndex = 1;
			this.tvPolicies.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tvPolicies_AfterCheck);
			this.tvPolicies.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvPolicies_AfterSelect);
			// 
			// lblPolicies
			// 
			this.lblPolicies.AutoSize = true;
			this.lblPolicies.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblPolicies.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblPolicies.Location = new System.Drawing.Point(0, 0);
			this.lblPolicies.Name = "lblPolicies";
			this.lblPolicies.Size = new System.Drawing.Size(47, 16);
			this.lblPolicies.TabIndex = 0;
			this.lblPolicies.Text = "&Policies:";
			// 
			// splitterLeftCenter
			// 
			this.splitterLeftCenter.BackColor = System.Drawing.SystemColors.Control;
			this.splitterLeftCenter.Location = new System.Drawing.Point(200, 0);
			this.splitterLeftCenter.Name = "splitterLeftCenter";
			this.splitterLeftCenter.Size = new System.Drawing.Size(4, 472);
			this.splitterLeftCenter.TabIndex = 1;
			this.splitterLeftCenter.TabStop = false;
			// 
			// splitterCenterTopCenter
			// 
			this.splitterCenterTopCenter.BackColor = System.Drawing.SystemColors.Control;
			this.splitterCenterTopCenter.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitterCenterTopCenter.Location = new System.Drawing.Point(204, 224);
			this.splitterCenterTopCenter.Name = "splitterCenterTopCenter";
			this.splitterCenterTopCenter.Size = new System.Drawing.Size(532, 4);
			this.splitterCenterTopCenter.TabIndex = 1;
			this.splitterCenterTopCenter.TabStop = false;
			// 
			// lblThetaGrid
			// 
			this.lblThetaGrid.AutoSize = true;
			this.lblThetaGrid.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblThetaGrid.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblThetaGrid.Location = new System.Drawing.Point(204, 228);
			this.lblThetaGrid.Name = "lblThetaGrid";
			this.lblThetaGrid.Size = new System.Drawing.Size(112, 16);
			this.lblThetaGrid.TabIndex = 2;
			this.lblThetaGrid.Tag = "Suggested &theta grid%s:";
			this.lblThetaGrid.Text = "Suggested &theta grid:";
			// 
			// gridTheta
			// 
			this.gridTheta.AutoSizeMinHeight = 20;
			this.gridTheta.AutoSizeMinWidth = 40;
			this.gridTheta.AutoStretchColumnsToFitWidth = false;
			this.gridTheta.BackColor = System.Drawing.SystemColors.Control;
			this.gridTheta.CellsContainerCursor = System.Windows.Forms.Cursors.Default;
			this.gridTheta.CellsContainerToolTipText = "";
			this.gridTheta.Cols = 0;
			this.gridTheta.CustomScrollArea = new System.Drawing.Size(0, 0);
			this.gridTheta.CustomScrollPosition = new System.Drawing.Point(0, 0);
			this.gridTheta.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridTheta.EnableMultiSelection = true;
			this.gridTheta.EnableRowColSpan = true;
			this.gridTheta.FixedCols = 0;
			this.gridTheta.FixedRows = 0;
			this.gridTheta.GridContextMenu = ((SourceGrid.GridContextMenu)((((SourceGrid.GridContextMenu.ColumnResize | SourceGrid.GridContextMenu.RowResize) 
				| SourceGrid.GridContextMenu.AutoSize) 
				| SourceGrid.GridContextMenu.ClearSelection) 
				| SourceGrid.GridContextMenu.CopyPasteSelection));
			this.gridTheta.GridScrollPosition = new System.Drawing.Point(0, 0);
			this.gridTheta.Location = new System.Drawing.Point(204, 244);
			this.gridTheta.Name = "gridTheta";
			this.gridTheta.Redraw = true;
			this.gridTheta.Rows = 0;
			this.gridTheta.Size = new System.Drawing.Size(532, 228);
			this.gridTheta.TabIndex = 3;
			this.gridTheta.ToolTipActive = true;
			// 
			// lvVariables
			// 
			this.lvVariables.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						   this.chName,
																						   this.chGridPoints,
																						   this.chFirstPoint,
																						   this.chStep});
			this.lvVariables.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvVariables.FullRowSelect = true;
			this.lvVariables.GridLines = true;
			this.lvVariables.Location = new System.Drawing.Point(0, 85);
			this.lvVariables.Name = "lvVariables";
			this.lvVariables.Size = new System.Drawing.Size(532, 139);
			this.lvVariables.TabIndex = 2;
			this.lvVariables.View = System.Windows.Forms.View.Details;
			this.lvVariables.BeforeSubItemEdit += new Sops.EditableListView.BeforeSubItemEditEventHandler(this.lvVariables_BeforeSubItemEdit);
			this.lvVariables.GetSubItemEditorType += new Sops.EditableListView.GetSubItemEditorTypeEventHandler(this.lvVariables_GetSubItemEditorType);
			this.lvVariables.AfterSubItemEdit += new Sops.EditableListView.AfterSubItemEditEventHandler(this.lvVariables_AfterSubItemEdit);
			this.lvVariables.SubItemValidate += new Sops.EditableListView.SubItemValidateEventHandler(this.lvVariables_SubItemValidate);
			// 
			// chName
			// 
			this.chName.Text = "Name";
			this.chName.Width = 132;
			// 
			// chGridPoints
			// 
			this.chGridPoints.Text = "Grid points";
			this.chGridPoints.Width = 71;
			// 
			// chFirstPoint
			// 
			this.chFirstPoint.Text = "First point";
			this.chFirstPoint.Width = 89;
			// 
			// chStep
			// 
			this.chStep.Text = "Step";
			this.chStep.Width = 82;
			// 
			// panelCenterTopTop
			// 
			this.panelCenterTopTop.Controls.Add(this.gbLimits);
			this.panelCenterTopTop.Controls.Add(this.gbGridPoints);
			this.panelCenterTopTop.Controls.Add(this.lblSigma);
			this.panelCenterTopTop.Controls.Add(this.tbSigma);
			this.panelCenterTopTop.Controls.Add(this.btnInitialize);
			this.panelCenterTopTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelCenterTopTop.Location = new System.Drawing.Point(0, 0);
			this.panelCenterTopTop.Name = "panelCenterTopTop";
			this.panelCenterTopTop.Size = new System.Drawing.Size(532, 69);
			this.panelCenterTopTop.TabIndex = 0;
			// 
			// gbLimits
			// 
			this.gbLimits.Controls.Add(this.lblLimitsMin);
			this.gbLimits.Controls.Add(this.tbLimitsMin);
			this.gbLimits.Controls.Add(this.tbLimitsMax);
			this.gbLimits.Controls.Add(this.lblLimitsMax);
			this.gbLimits.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.gbLimits.Location = new System.Drawing.Point(0, 0);
			this.gbLimits.Name = "gbLimits";
			this.gbLimits.Size = new System.Drawing.Size(232, 64);
			this.gbLimits.TabIndex = 0;
			this.gbLimits.TabStop = false;
			this.gbLimits.Tag = "Limits%s";
			this.gbLimits.Text = "Limits";
			// 
			// lblLimitsMin
			// 
			this.lblLimitsMin.AutoSize = true;
			this.lblLimitsMin.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblLimitsMin.Location = new System.Drawing.Point(8, 16);
			this.lblLimitsMin.Name = "lblLimitsMin";
			this.lblLimitsMin.Size = new System.Drawing.Size(53, 16);
			this.lblLimitsMin.TabIndex = 0;
			this.lblLimitsMin.Text = "Mi&nimum:";
			// 
			// tbLimitsMin
			// 
			this.errorProvider.SetIconPadding(this.tbLimitsMin, -16);
			this.tbLimitsMin.Location = new System.Drawing.Point(8, 32);
			this.tbLimitsMin.Name = "tbLimitsMin";
			this.tbLimitsMin.Size = new System.Drawing.Size(96, 20);
			this.tbLimitsMin.TabIndex = 1;
			this.tbLimitsMin.Text = "";
			this.tbLimitsMin.Leave += new System.EventHandler(this.tbLimitsMin_Leave);
			// 
			// tbLimitsMax
			// 
			this.errorProvider.SetIconPadding(this.tbLimitsMax, -16);
			this.tbLimitsMax.Location = new System.Drawing.Point(120, 32);
			this.tbLimitsMax.Name = "tbLimitsMax";
			this.tbLimitsMax.TabIndex = 3;
			this.tbLimitsMax.Text = "";
			this.tbLimitsMax.Leave += new System.EventHandler(this.tbLimitsMax_Leave);
			// 
			// lblLimitsMax
			// 
			this.lblLimitsMax.AutoSize = true;
			this.lblLimitsMax.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblLimitsMax.Location = new System.Drawing.Point(120, 16);
			this.lblLimitsMax.Name = "lblLimitsMax";
			this.lblLimitsMax.Size = new System.Drawing.Size(56, 16);
			this.lblLimitsMax.TabIndex = 2;
			this.lblLimitsMax.Text = "Ma&ximum:";
			// 
			// gbGridPoints
			// 
			this.gbGridPoints.Controls.Add(this.label2);
			this.gbGridPoints.Controls.Add(this.label3);
			this.gbGridPoints.Controls.Add(this.lblMaxGridPoints);
			this.gbGridPoints.Controls.Add(this.lblUsedGridPoints);
			this.gbGridPoints.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.gbGridPoints.Location = new System.Drawing.Point(240, 0);
			this.gbGridPoints.Name = "gbGridPoints";
			this.gbGridPoints.Size = new System.Drawing.Size(104, 64);
			this.gbGridPoints.TabIndex = 1;
			this.gbGridPoints.TabStop = false;
			this.gbGridPoints.Tag = "";
			this.gbGridPoints.Text = "Grid points";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label2.Location = new System.Drawing.Point(8, 16);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(56, 16);
			this.label2.TabIndex = 0;
			this.label2.Text = "Maximum:";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label3.Location = new System.Drawing.Point(8, 40);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(34, 16);
			this.label3.TabIndex = 2;
			this.label3.Text = "Used:";
			// 
			// lblMaxGridPoints
			// 
			this.lblMaxGridPoints.AutoSize = true;
			this.lblMaxGridPoints.Location = new System.Drawing.Point(64, 16);
			this.lblMaxGridPoints.Name = "lblMaxGridPoints";
			this.lblMaxGridPoints.Size = new System.Drawing.Size(0, 16);
			this.lblMaxGridPoints.TabIndex = 1;
			// 
			// lblUsedGridPoints
			// 
			this.lblUsedGridPoints.AutoSize = true;
			this.lblUsedGridPoints.Location = new System.Drawing.Point(64, 40);
			this.lblUsedGridPoints.Name = "lblUsedGridPoints";
			this.lblUsedGridPoints.Size = new System.Drawing.Size(0, 16);
			this.lblUsedGridPoints.TabIndex = 3;
			// 
			// lblSigma
			// 
			this.lblSigma.AutoSize = true;
			this.lblSigma.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblSigma.Location = new System.Drawing.Point(352, 0);
			this.lblSigma.Name = "lblSigma";
			this.lblSigma.Size = new System.Drawing.Size(52, 16);
			this.lblSigma.TabIndex = 2;
			this.lblSigma.Tag = "V&ariation%s:";
			this.lblSigma.Text = "V&ariation:";
			// 
			// tbSigma
			// 
			this.errorProvider.SetIconPadding(this.tbSigma, -16);
			this.tbSigma.Location = new System.Drawing.Point(352, 16);
			this.tbSigma.Name = "tbSigma";
			this.tbSigma.Size = new System.Drawing.Size(112, 20);
			this.tbSigma.TabIndex = 3;
			this.tbSigma.Text = "";
			this.tbSigma.Leave += new System.EventHandler(this.tbSigma_Leave);
			// 
			// btnInitialize
			// 
			this.btnInitialize.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnInitialize.Location = new System.Drawing.Point(352, 40);
			this.btnInitialize.Name = "btnInitialize";
			this.btnInitialize.Size = new System.Drawing.Size(112, 23);
			this.btnInitialize.TabIndex = 4;
			this.btnInitialize.Text = "Initiali&ze Theta Grid...";
			this.btnInitialize.Click += new System.EventHandler(this.btnInitialize_Click);
			// 
			// lblVariables
			// 
			this.lblVariables.AutoSize = true;
			this.lblVariables.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblVariables.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblVariables.Location = new System.Drawing.Point(0, 69);
			this.lblVariables.Name = "lblVariables";
			this.lblVariables.Size = new System.Drawing.Size(55, 16);
			this.lblVariables.TabIndex = 1;
			this.lblVariables.Text = "&Variables:";
			// 
			// panelCenterTop
			// 
			this.panelCenterTop.Controls.Add(this.lvVariables);
			this.panelCenterTop.Controls.Add(this.lblVariables);
			this.panelCenterTop.Controls.Add(this.panelCenterTopTop);
			this.panelCenterTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelCenterTop.Location = new System.Drawing.Point(204, 0);
			this.panelCenterTop.Name = "panelCenterTop";
			this.panelCenterTop.Size = new System.Drawing.Size(532, 224);
			this.panelCenterTop.TabIndex = 1;
			// 
			// GridPoliciesForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(736, 472);
			this.ControlBox = false;
			this.Controls.Add(this.gridTheta);
			this.Controls.Add(this.lblThetaGrid);
			this.Controls.Add(this.splitterCenterTopCenter);
			this.Controls.Add(this.panelCenterTop);
			this.Controls.Add(this.splitterLeftCenter);
			this.Controls.Add(this.panelLeft);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GridPoliciesForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.panelLeft.ResumeLayout(false);
			this.panelCenterTopTop.ResumeLayout(false);
			this.gbLimits.ResumeLayout(false);
			this.gbGridPoints.ResumeLayout(false);
			this.panelCenterTop.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion Component Designer generated code

		/// <summary>
		/// Adapts a policy to ThetaGridSource. Grid indexes map one-to-one onto the policy's flat
		/// theta indexes, and because ReadOnly is false, grid writes reach the policy directly.
		/// </summary>
		public class GridSource : ThetaGridSource
		{
			private Optimize.ISopsGridPolicy m_Policy;

			public GridSource(Optimize.ISopsGridPolicy policy)
			{
				m_Policy = policy;
			}

			public override bool ReadOnly { get { return false; } }

			public override Optimize.ISopsGridPolicyVariables Variables { get { return m_Policy.Variables; } }

			public override double this[uint index]
			{
				get { return m_Policy.GetThetaValue((int)index); }
				set { m_Policy.SetThetaValue((int)index, value); }
			}
		}
	}
}
