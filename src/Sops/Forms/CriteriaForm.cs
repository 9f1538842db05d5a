/*
 * Lets the user pick the optimization criterion from a tree of candidates and edit the iteration
 * accuracy of the current project. UpdateUi rebuilds the tree through the nested tree view's
 * Populate, shows the chosen criterion's full name and the accuracy, and relabels the accuracy
 * field with the criterion's unit. A double-click on a selectable node writes the criterion
 * straight into the optimizee, and leaving the accuracy box writes the parsed value back. The
 * constructor runs InitializeComponent before assigning the image list and calling UpdateUi, since
 * both use the controls it creates.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Optimize;

namespace Sops
{
	public class CriteriaForm : PropertyForm
	{
		private System.Windows.Forms.Panel panelLeft;
		private System.Windows.Forms.Label lblCandidates;
		private Sops.CriteriaForm.CriteriaCandidateTreeView tvCandidates;
		private System.Windows.Forms.Splitter splitterLeftCenter;
		private System.Windows.Forms.Panel panelCenter;
		private System.Windows.Forms.Label lblCriteria;
		private System.Windows.Forms.TextBox tbCriteria;
		private System.Windows.Forms.TextBox tbIterationAccuracy;
		private System.Windows.Forms.Label lblIterationAccuracy;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CriteriaForm(MainForm mainForm)
			: base(mainForm)
		{
			InitializeComponent();

			// Assign image list
			tvCandidates.ImageList = mainForm.CandidateImages;

			UpdateUi();
		}

		/// <summary>
		/// Clean up any resources being used.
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

		protected override void UpdateUi()
		{
			// Without a project the text boxes keep their current text and only the unit label
			// below is refreshed, with CriteriaUnitString then giving an empty unit.
			if (Project != null)
			{
				CSopsOptimization opti = Project.Optimization;

				// Fill tree view with candidates
				tvCandidates.Populate(opti.Optimizee);

				// Display selected criteria
				if (opti.Optimizee.Criteria != null)
					tbCriteria.Text = opti.Optimizee.Criteria.FullName;
				else
					tbCriteria.Text = Resource.GetString("NoCriteriaSelected");


				// Display iteration accuracy
				tbIterationAccuracy.Text = opti.Accuracy.ToString();
			}

			// Update dependent labels
			UpdateControlLabelWithUnit(lblIterationAccuracy, CriteriaUnitString());
		}

		private void tvCandidates_DoubleClick(object sender, System.EventArgs e)
		{

			// DoubleClick carries no coordinates, so the screen mouse position is converted to
			// tree coordinates to find the node under the cursor. Requiring that node to be
			// selected ignores double-clicks on blank space. Nodes whose candidate has
			// VariableType None exist only to group children and cannot become the criterion.
			TreeNode node = tvCandidates.GetNodeAt(tvCandidates.PointToClient(Control.MousePosition));
			if (node != null && node.IsSelected && (node.Tag as ISopsCandidate).VariableType != SopsCandidateType.None)
			{
				Project.Optimization.Optimizee.Criteria = node.Tag as CCandidate;

				tbCriteria.Text = Project.Optimization.Optimizee.Criteria.FullName;

				// Update dependent labels
				UpdateControlLabelWithUnit(lblIterationAccuracy, CriteriaUnitString());
			}
		}

		private void tbIterationAccuracy_Leave(object sender, System.EventArgs e)
		{
			double accuracy;
			// The accuracy is stored only when DoubleFromControl accepts the text within 0 to
			// Double.MaxValue; otherwise the project keeps its old value.
			if (DoubleFromControl(tbIterationAccuracy, 0, Double.MaxValue, out accuracy))
			{
				Project.Optimization.Accuracy = accuracy;
			}

		}

		/// <summary>
		/// Returns an empty string when there is no project or no criterion, so the accuracy label
		/// is shown without a unit.
		/// </summary>
		string CriteriaUnitString()
		{
			if (Project != null && Project.Optimization.Optimizee.Criteria != null)
				return Project.Optimization.Optimizee.Criteria.Unit;
			else
				return "";
		}

		#region Designer Code
		/// <summary>
		/// Besides layout, this wires the tree's DoubleClick and the accuracy box's Leave handlers;
		/// the criterion box is read-only, so the criterion changes only through a double-click.
		/// </summary>
		private void InitializeComponent()
		{
			this.panelCenter = new System.Windows.Forms.Panel();
			this.tbCriteria = new System.Windows.Forms.TextBox();
			this.lblCriteria = new System.Windows.Forms.Label();
			this.tbIterationAccuracy = new System.Windows.Forms.TextBox();
			this.lblIterationAccuracy = new System.Windows.Forms.Label();
			this.splitterLeftCenter = new System.Windows.Forms.Splitter();
			this.panelLeft = new System.Windows.Forms.Panel();
			this.tvCandidates = new Sops.CriteriaForm.CriteriaCandidateTreeView();
			this.lblCandidates = new System.Windows.Forms.Label();
			this.panelCenter.SuspendLayout();
			this.panelLeft.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelCenter
			// 
			this.panelCenter.Controls.Add(this.tbCriteria);
			this.panelCenter.Controls.Add(this.lblCriteria);
			this.panelCenter.Controls.Add(this.tbIterationAccuracy);
			this.panelCenter.Controls.Add(this.lblIterationAccuracy);
			this.panelCenter.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelCenter.Location = new System.Drawing.Point(204, 0);
			this.panelCenter.Name = "panelCenter";
			this.panelCenter.Size = new System.Drawing.Size(332, 416);
			this.panelCenter.TabIndex = 5;
			// 
			// tbCriteria
			// 
			this.tbCriteria.Dock = System.Windows.Forms.DockStyle.Top;
			errorProvider.SetIconPadding(this.tbCriteria, -16);
			this.tbCriteria.Location = new System.Drawing.Point(0, 16);
			this.tbCriteria.Name = "tbCriteria";
			this.tbCriteria.ReadOnly = true;
			this.tbCriteria.Size = new System.Drawing.Size(332, 20);
			this.tbCriteria.TabIndex = 1;
			this.tbCriteria.Text = "";
			// 
			// lblCriteria
			// 
			this.lblCriteria.AutoSize = true;
			this.lblCriteria.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblCriteria.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblCriteria.Location = new System.Drawing.Point(0, 0);
			this.lblCriteria.Name = "lblCriteria";
			this.lblCriteria.Size = new System.Drawing.Size(90, 16);
			this.lblCriteria.TabIndex = 0;
			this.lblCriteria.Text = "Chosen criterion:";
			// 
			// tbIterationAccuracy
			// 
			errorProvider.SetIconPadding(this.tbIterationAccuracy, -16);
			this.tbIterationAccuracy.Location = new System.Drawing.Point(0, 56);
			this.tbIterationAccuracy.Name = "tbIterationAccuracy";
			this.tbIterationAccuracy.Size = new System.Drawing.Size(136, 20);
			this.tbIterationAccuracy.TabIndex = 3;
			this.tbIterationAccuracy.Text = "";
			this.tbIterationAccuracy.Leave += new System.EventHandler(this.tbIterationAccuracy_Leave);
			// 
			// lblIterationAccuracy
			// 
			this.lblIterationAccuracy.AutoSize = true;
			this.lblIterationAccuracy.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblIterationAccuracy.Location = new System.Drawing.Point(0, 40);
			this.lblIterationAccuracy.Name = "lblIterationAccuracy";
			this.lblIterationAccuracy.Size = new System.Drawing.Size(131, 16);
			this.lblIterationAccuracy.TabIndex = 2;
			this.lblIterationAccuracy.Tag = "&Iteration accuracy%s:";
			this.lblIterationAccuracy.Text = "&Iteration accuracy (USD):";
			// 
			// splitterLeftCenter
			// 
			this.splitterLeftCenter.Location = new System.Drawing.Point(200, 0);
			this.splitterLeftCenter.Name = "splitterLeftCenter";
			this.splitterLeftCenter.Size = new System.Drawing.Size(4, 416);
			this.splitterLeftCenter.TabIndex = 4;
			this.splitterLeftCenter.TabStop = false;
			// 
			// panelLeft
			// 
			this.panelLeft.Controls.Add(this.tvCandidates);
			this.panelLeft.Controls.Add(this.lblCandidates);
			this.panelLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.panelLeft.Location = new System.Drawing.Point(0, 0);
			this.panelLeft.Name = "panelLeft";
			this.panelLeft.Size = new System.Drawing.Size(200, 416);
			this.panelLeft.TabIndex = 3;
			// 
			// tvCandidates
			// 
			this.tvCandidates.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvCandidates.ImageIndex = -1;
			this.tvCandidates.Location = new System.Drawing.Point(0, 16);
			this.tvCandidates.Name = "tvCandidates";
			this.tvCandidates.PathSeparator = ".";
			this.tvCandidates.SelectedImageIndex = -1;
			this.tvCandidates.Size = new System.Drawing.Size(200, 400);
			this.tvCandidates.Sorted = true;
			this.tvCandidates.TabIndex = 1;
			this.tvCandidates.DoubleClick += new System.EventHandler(this.tvCandidates_DoubleClick);
			// 
			// lblCandidates
			// 
			this.lblCandidates.AutoSize = true;
			this.lblCandidates.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblCandidates.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblCandidates.Location = new System.Drawing.Point(0, 0);
			this.lblCandidates.Name = "lblCandidates";
			this.lblCandidates.Size = new System.Drawing.Size(65, 16);
			this.lblCandidates.TabIndex = 0;
			this.lblCandidates.Text = "&Candidates:";
			// 
			// CriteriaForm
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
			this.Name = "CriteriaForm";
			this.ShowInTaskbar = false;
			this.panelCenter.ResumeLayout(false);
			this.panelLeft.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Displays candidates in a treeview and assigns icons to them.
		/// </summary>
		public class CriteriaCandidateTreeView : System.Windows.Forms.TreeView
		{
			/// <summary>
			/// Removes all nodes from the tree and fills the tree with all criteria candidates from the optimizee
			/// </summary>
			public void Populate(ISopsOptimizee optimizee)
			{
				// Remove all nodes
				Nodes.Clear();

				// Add rootnodes
				uint count = optimizee.CriteriaCandidateCount;
				for (int i = 0; i < count; ++i)
				{
					ISopsCandidate candidate = optimizee.GetCriteriaCandidate(i);


					// Create node
					int imgIdx = CandidateImageList.ImageIdx(candidate);
					TreeNode node = new TreeNode(candidate.Name, imgIdx, imgIdx);

					// Give node a pointer to the candidate
					node.Tag = candidate;

					// Process children if there are any
					AddCandidates(node, candidate);

					// A candidate is kept if it has a variable type itself or if at least one
					// descendant survived AddCandidates, so a branch made only of None-typed
					// candidates is dropped entirely.
					if (candidate.VariableType != SopsCandidateType.None || node.Nodes.Count > 0)
					{
						// Add it to the tree
						Nodes.Add(node);
					}
				}
			}

			public void SetEnabledLook(TreeNode node, bool enabled)
			{
				node.ForeColor = Color.FromKnownColor(enabled ? KnownColor.WindowText : KnownColor.GrayText);
			}

			/// <summary>
			/// Adds the children of parent below node, depth first, using the same pruning rule as
			/// Populate, so each child's subtree is built before deciding whether to keep that
			/// child.
			/// </summary>
			void AddCandidates(TreeNode node, ISopsCandidate parent)
			{
				// Add each child
				uint count = parent.ChildCount;
				for (int i = 0; i < count; ++i)
				{
					ISopsCandidate candidate = parent.get_Child(i);

					// Create node
					int imgIdx = CandidateImageList.ImageIdx(candidate);
					TreeNode childNode = new TreeNode(candidate.Name, imgIdx, imgIdx);

					// Give node a pointer to the candidate
					childNode.Tag = candidate;

					// Process children if there are any
					AddCandidates(childNode, candidate);

					if (candidate.VariableType != SopsCandidateType.None || childNode.Nodes.Count > 0)
					{
						// Add it to the parent node
						node.Nodes.Add(childNode);
					}
				}
			}
		}

	}
}
