/*
 * Lets the user manage an optimizee's assumptions in two panes: a tree of candidates on the left
 * and an editable list of assumptions on the right. UpdateUi fills the tree first and then the
 * list, which finds each assumption's tree node by full path so the two can be linked.
 * Double-clicking a variable candidate adds an assumption, inserts its row and grays the node;
 * deleting the row undoes both. In the list, each assumption row is followed directly by its
 * parameter rows, and counting, indexing and deleting parameter rows all depend on that order.
 * Context-menu commands and in-place edits write to the assumption object and then refresh the
 * affected rows.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Optimize;

namespace Sops
{
	public class AssumptionsForm : PropertyForm
	{
		private System.Windows.Forms.Panel panelLeft;
		private System.Windows.Forms.Label lblCandidates;
		/// <summary>
		/// Tree of candidates whose nodes carry their ISopsCandidate in Tag; a node is kept only if
		/// its candidate is a variable or it still has kept children.
		/// </summary>
		public class AssumptionsCandidateTreeView : TreeView
		{
			/// <summary>
			/// Rebuilds the tree from scratch on every call; for example, a group of type None
			/// whose children are all None is dropped entirely.
			/// </summary>
			public void Populate(ISopsOptimizee optimizee)
			{
				this.Nodes.Clear();
				uint count = optimizee.AssumptionCandidateCount;
				for(int i=0;i<count;i++)
				{
					ISopsCandidate child = optimizee.GetAssumptionCandidate(i);
					int imageIdx = CandidateImageList.ImageIdx(child);
					TreeNode node = new TreeNode(child.Name,imageIdx,imageIdx);
					node.Tag = child;
					// Children are attached before the test below because the keep-or-drop
					// decision reads node.Nodes.Count.
					AddCandidates(node,child);
					if(child.VariableType != SopsCandidateType.None || node.Nodes.Count>0)
						Nodes.Add(node);
				}
			}
			/// <summary>
			/// Gray text marks a candidate that already has an assumption; a null node is ignored
			/// so callers can pass the result of a failed FindNode.
			/// </summary>
			public void SetEnabledLook(TreeNode node, bool enabled)
			{
				if(node!=null)
					node.ForeColor = Color.FromKnownColor(enabled?KnownColor.WindowText:KnownColor.GrayText);
			}
			/// <summary>
			/// Matches the assumption name against FullPath, which joins node texts with the "."
			/// PathSeparator, so the name "A.B" matches child B under A; returns null if no node
			/// matches.
			/// </summary>
			public TreeNode FindNode(ISopsAssumption assumption)
			{
				return FindNode(Nodes,assumption);
			}
			private void AddCandidates(TreeNode node, ISopsCandidate parent)
			{
				uint count = parent.ChildCount;
				for(int i=0;i<count;i++)
				{
					ISopsCandidate child = parent.get_Child(i);
					int imageIdx = CandidateImageList.ImageIdx(child);
					TreeNode childNode = new TreeNode(child.Name,imageIdx,imageIdx);
					childNode.Tag = child;
					AddCandidates(childNode,child);
					if(child.VariableType != SopsCandidateType.None || childNode.Nodes.Count>0)
						node.Nodes.Add(childNode);
				}
			}
			/// <summary>
			/// Depth-first search: a node's own path is tested before its subtree is searched, and
			/// the first match ends the search at every level.
			/// </summary>
			private static TreeNode FindNode(TreeNodeCollection nodes,ISopsAssumption assumption)
			{
				TreeNode found = null;
				foreach(TreeNode node in nodes)
				{
					if(node.FullPath == assumption.Name)
					{
						found = node;
						break;
					}
					else
					{
						found = FindNode(node.Nodes,assumption);
						if(found!=null)
							break;
					}
				}
				return found;
			}
		}
		private AssumptionsForm.AssumptionsCandidateTreeView tvCandidates;
		private System.Windows.Forms.Splitter splitterLeftCenter;
		private System.Windows.Forms.Panel panelCenter;
		private System.Windows.Forms.Label lblAssumptions;
		private System.Windows.Forms.ContextMenu cmAssumption;
		private System.Windows.Forms.MenuItem miSampling;
		private System.Windows.Forms.MenuItem miSamplingInitial;
		private System.Windows.Forms.MenuItem miSamplingSeries;
		private System.Windows.Forms.MenuItem miType;
		private System.Windows.Forms.MenuItem miTypeNormal;
		private System.Windows.Forms.MenuItem miSeparator;
		private System.Windows.Forms.MenuItem miDelete;
		private System.Windows.Forms.MenuItem miTypeFixed;
		private System.ComponentModel.Container components = null;

		public AssumptionsForm(MainForm mainForm)
			: base(mainForm)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Both controls share the main form's image list, so indices from
			// CandidateImageList.ImageIdx mean the same image in each.
			tvCandidates.ImageList = mainForm.CandidateImages;
			lvAssumptions.SmallImageList = mainForm.CandidateImages;

			this.UpdateUi();
		}

		/// <summary>
		/// Clean up any resources being used.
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

		/// <summary>
		/// The tree must be filled first, because the list's Populate calls tvCandidates.FindNode
		/// to link and gray nodes; without a Project nothing is filled.
		/// </summary>
		protected override void UpdateUi()
		{
			if(this.Project != null)
			{
				tvCandidates.Populate(Project.Optimization.Optimizee);
				lvAssumptions.Populate(Project.Optimization.Optimizee.Assumptions,tvCandidates);
			}
		}

		#region Windows Form Designer generated code
		private AssumptionsForm.AssumptionsListView lvAssumptions;
		private System.Windows.Forms.ColumnHeader chName;
		private System.Windows.Forms.ColumnHeader chValue;
		private System.Windows.Forms.ColumnHeader chSampling;
		private System.Windows.Forms.ColumnHeader chType;
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.panelLeft = new System.Windows.Forms.Panel();
			this.tvCandidates = new AssumptionsCandidateTreeView();
			this.lblCandidates = new System.Windows.Forms.Label();
			this.splitterLeftCenter = new System.Windows.Forms.Splitter();
			this.panelCenter = new System.Windows.Forms.Panel();
			this.lvAssumptions = new AssumptionsForm.AssumptionsListView();
			this.chName = new System.Windows.Forms.ColumnHeader();
			this.chValue = new System.Windows.Forms.ColumnHeader();
			this.chSampling = new System.Windows.Forms.ColumnHeader();
			this.chType = new System.Windows.Forms.ColumnHeader();
			this.lblAssumptions = new System.Windows.Forms.Label();
			this.cmAssumption = new System.Windows.Forms.ContextMenu();
			this.miSampling = new System.Windows.Forms.MenuItem();
			this.miSamplingInitial = new System.Windows.Forms.MenuItem();
			this.miSamplingSeries = new System.Windows.Forms.MenuItem();
			this.miType = new System.Windows.Forms.MenuItem();
			this.miTypeNormal = new System.Windows.Forms.MenuItem();
			this.miTypeFixed = new System.Windows.Forms.MenuItem();
			this.miSeparator = new System.Windows.Forms.MenuItem();
			this.miDelete = new System.Windows.Forms.MenuItem();
			this.panelLeft.SuspendLayout();
			this.panelCenter.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelLeft
			// 
			this.panelLeft.Controls.Add(this.tvCandidates);
			this.panelLeft.Controls.Add(this.lblCandidates);
			this.panelLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.panelLeft.Location = new System.Drawing.Point(0, 0);
			this.panelLeft.Name = "panelLeft";
			this.panelLeft.Size = new System.Drawing.Size(200, 416);
			this.panelLeft.TabIndex = 0;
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
			this.panelCenter.Controls.Add(this.lvAssumptions);
			this.panelCenter.Controls.Add(this.lblAssumptions);
			this.panelCenter.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelCenter.Location = new System.Drawing.Point(204, 0);
			this.panelCenter.Name = "panelCenter";
			this.panelCenter.Size = new System.Drawing.Size(332, 416);
			this.panelCenter.TabIndex = 2;
			// 
			// lvAssumptions
			// 
			this.lvAssumptions.CheckBoxes = true;
			this.lvAssumptions.ContextMenu = this.cmAssumption;
			this.lvAssumptions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							 this.chName,
																							 this.chValue,
																							 this.chSampling,
																							 this.chType});
			this.lvAssumptions.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvAssumptions.FullRowSelect = true;
			this.lvAssumptions.GridLines = true;
			this.lvAssumptions.Location = new System.Drawing.Point(0, 16);
			this.lvAssumptions.MultiSelect = false;
			this.lvAssumptions.Name = "lvAssumptions";
			this.lvAssumptions.Size = new System.Drawing.Size(332, 400);
			this.lvAssumptions.TabIndex = 1;
			this.lvAssumptions.View = System.Windows.Forms.View.Details;
			// 
			// chName
			// 
			this.chName.Text = "Name";
			this.chName.Width = 153;
			// 
			// chValue
			// 
			this.chValue.Text = "Value";
			this.chValue.Width = 70;
			// 
			// chSampling
			// 
			this.chSampling.Text = "Sampling";
			this.chSampling.Width = 74;
			// 
			// chType
			// 
			this.chType.Text = "Type";
			this.chType.Width = 71;
			// 
			// lblAssumptions
			// 
			this.lblAssumptions.AutoSize = true;
			this.lblAssumptions.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblAssumptions.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblAssumptions.Location = new System.Drawing.Point(0, 0);
			this.lblAssumptions.Name = "lblAssumptions";
			this.lblAssumptions.Size = new System.Drawing.Size(72, 16);
			this.lblAssumptions.TabIndex = 0;
			this.lblAssumptions.Text = "&Assumptions:";
			// 
			// cmAssumption
			// 
			this.cmAssumption.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.miSampling,
																						 this.miType,
																						 this.miSeparator,
																						 this.miDelete});
			this.cmAssumption.Popup += new System.EventHandler(this.cmAssumption_Popup);
			// 
			// miSampling
			// 
			this.miSampling.Index = 0;
			this.miSampling.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.miSamplingInitial,
																					   this.miSamplingSeries});
			this.miSampling.Text = "Sampling";
			// 
			// miSamplingInitial
			// 
			this.miSamplingInitial.Index = 0;
			this.miSamplingInitial.RadioCheck = true;
			this.miSamplingInitial.Text = "&Initial";
			this.miSamplingInitial.Click += new System.EventHandler(this.miSamplingInitial_Click);
			// 
			// miSamplingSeries
			// 
			this.miSamplingSeries.Index = 1;
			this.miSamplingSeries.RadioCheck = true;
			this.miSamplingSeries.Text = "&Series";
			this.miSamplingSeries.Click += new System.EventHandler(this.miSamplingSeries_Click);
			// 
			// miType
			// 
			this.miType.Index = 1;
			this.miType.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				   this.miTypeNormal,
																				   this.miTypeFixed});
			this.miType.Text = "&Type";
			// 
			// miTypeNormal
			// 
			this.miTypeNormal.Index = 0;
			this.miTypeNormal.RadioCheck = true;
			this.miTypeNormal.Text = "&Normal";
			this.miTypeNormal.Click += new System.EventHandler(this.miTypeNormal_Click);
			// 
			// miTypeFixed
			// 
			this.miTypeFixed.Index = 1;
			this.miTypeFixed.RadioCheck = true;
			this.miTypeFixed.Text = "&Fixed Value";
			this.miTypeFixed.Click += new System.EventHandler(this.miTypeFixed_Click);
			// 
			// miSeparator
			// 
			this.miSeparator.Index = 2;
			this.miSeparator.Text = "-";
			// 
			// miDelete
			// 
			this.miDelete.Index = 3;
			this.miDelete.Text = "&Delete";
			this.miDelete.Click += new System.EventHandler(this.miDelete_Click);
			// 
			// AssumptionsForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(536, 416);
			this.ControlBox = false;
			this.Controls.Add(this.panelCenter);
			this.Controls.Add(this.splitterLeftCenter);
			this.Controls.Add(this.panelLeft);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AssumptionsForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.panelLeft.ResumeLayout(false);
			this.panelCenter.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Hit-tests the mouse position, and acts only when that node is also the selected one and
		/// is a variable candidate.
		/// </summary>
		private void tvCandidates_DoubleClick(object sender, System.EventArgs e)
		{
			TreeNode node = this.tvCandidates.GetNodeAt(tvCandidates.PointToClient(System.Windows.Forms.Control.MousePosition));
			if(node!=null && node.IsSelected && ((ISopsCandidate)node.Tag).VariableType!=SopsCandidateType.None)
			{
				bool bFound=false;
				// Scans every row so that a candidate already linked to an assumption row is not
				// added twice.
				foreach(ListViewItem item in this.lvAssumptions.Items)
				{
					AssumptionsListView.AssumptionItem aitem = item as AssumptionsListView.AssumptionItem;
					if(aitem!=null && aitem.CandidateNode == node)
						bFound = true;
				}
				if(!bFound)
				{
					ISopsAssumption assumption = Project.Optimization.Optimizee.Assumptions.Add(node.Tag as CCandidate);
					this.lvAssumptions.InsertAssumption(assumption,node);
				}
			}
		}

		private void cmAssumption_Popup(object sender, System.EventArgs e)
		{
			// The menu is enabled only when at least one row is selected and every selected row is
			// an assumption row; one selected parameter row disables all items.
			bool bSelItems = lvAssumptions.SelectedItems.Count>0;
			foreach(ListViewItem item in lvAssumptions.SelectedItems)
			{
				bSelItems = bSelItems && (item as AssumptionsListView.AssumptionItem)!=null;
			}
			ContextMenu menu = sender as ContextMenu;
			foreach(MenuItem mi in menu.MenuItems)
			{
				mi.Enabled = bSelItems;
			}
			
			if(bSelItems)
			{
				SopsDistributionType distType=SopsDistributionType.sdtNormal;
				// Each counter is tri-state: 0 means no value seen yet, 1 means every value so far
				// is equal, and -1 means mixed. For example, selecting one Normal and one Fixed
				// assumption gives -1, so neither radio item is checked.
				int nHitsDistType=0;
				SopsSamplingType samplType=SopsSamplingType.sstInitial;
				int nHitsSamplType=0;
				foreach(ListViewItem item in lvAssumptions.SelectedItems)
				{
					ISopsAssumption assumption = ((AssumptionsListView.AssumptionItem)item).Assumption;
					if(nHitsDistType==0)
					{
						distType = assumption.DistributionType;
						nHitsDistType=1;
					}
					else if( nHitsDistType == 1 && distType != assumption.DistributionType )
						nHitsDistType=-1;

					if(nHitsSamplType==0)
					{
						samplType = assumption.SamplingType;
						nHitsSamplType=1;
					}
					else if( nHitsSamplType == 1 && samplType != assumption.SamplingType )
						nHitsSamplType=-1;
				}

				// The menu offers only Initial/Series and Normal/Fixed, so other distribution
				// types leave both Type items unchecked.
				miSamplingInitial.Checked = (nHitsSamplType==1 && samplType == SopsSamplingType.sstInitial);
				miSamplingSeries.Checked = (nHitsSamplType==1 && samplType == SopsSamplingType.sstSeries);
				miTypeFixed.Checked = (nHitsDistType==1 && distType == SopsDistributionType.sdtFixed );
				miTypeNormal.Checked = (nHitsDistType==1 && distType == SopsDistributionType.sdtNormal );
			}
		}

		private void miSamplingInitial_Click(object sender, System.EventArgs e)
		{
			lvAssumptions.SetSamplingTypeOnSelectedItems(SopsSamplingType.sstInitial);
		}

		private void miSamplingSeries_Click(object sender, System.EventArgs e)
		{
			lvAssumptions.SetSamplingTypeOnSelectedItems(SopsSamplingType.sstSeries);
		}

		private void miTypeNormal_Click(object sender, System.EventArgs e)
		{
			lvAssumptions.SetDistributionTypeOnSelectedItems(SopsDistributionType.sdtNormal);
		}

		private void miTypeFixed_Click(object sender, System.EventArgs e)
		{
			lvAssumptions.SetDistributionTypeOnSelectedItems(SopsDistributionType.sdtFixed);
		}

		private void miDelete_Click(object sender, System.EventArgs e)
		{
			lvAssumptions.DeleteSelectedItems();
		}

		/// <summary>
		/// Column 0 holds the name, 1 the value, 2 the sampling type and 3 the distribution type.
		/// Parameter rows exist only for assumptions with more than one parameter.
		/// </summary>
		public class AssumptionsListView : EditableListView
		{
			public AssumptionsListView()
			{
			}

			protected override void OnKeyDown(KeyEventArgs e)
			{
				base.OnKeyDown (e);

				// Deletes only when every selected row is an assumption row; if a parameter row is
				// selected, the key is marked unhandled instead.
				if(e.KeyCode == Keys.Delete)
				{
					bool delAssumptionsOnly = true;
					foreach(ListViewItem item in this.SelectedItems)
					{
						delAssumptionsOnly = delAssumptionsOnly && (item as AssumptionsListView.AssumptionItem)!=null;
					}
					if(delAssumptionsOnly)
						DeleteSelectedItems();
					else
						e.Handled=false;
				}
				else
					e.Handled=false;
			}

			/// <summary>
			/// The checkbox mirrors Assumption.Active; parameter rows have no checkbox (see
			/// HasCheckBox), so they are skipped.
			/// </summary>
			protected override void OnItemCheck(ItemCheckEventArgs e)
			{
				base.OnItemCheck (e);
				AssumptionItem assumptionItem = Items[e.Index] as AssumptionItem;
				if(assumptionItem!=null)
				{
					assumptionItem.Assumption.Active = e.NewValue == CheckState.Checked;
				}
			}

			/// <summary>
			/// Column 1 can be edited on a parameter row, or on an assumption row with no parameter
			/// rows, whose single value is shown on the row itself. An assumption with parameter
			/// rows shows a read-only blank. The sampling combo is not offered for Auxiliary
			/// candidates.
			/// </summary>
			protected override void OnGetSubItemEditorType(EditableListView.GetSubItemEditorTypeEventArgs e)
			{
				if( e.Column == 1 )
				{
					if( e.Item is ParameterItem || ParameterItemCount(e.Item)==0 )
					{
						e.EditorType = EditableListView.EditorType.EditBox;
					}
					else
						e.EditorType = EditableListView.EditorType.ReadOnlyEditBox;
				}
				else if(e.Column == 2 && 
					(e.Item as AssumptionItem)!=null && 
					((e.Item as AssumptionItem).Candidate.VariableType != SopsCandidateType.Auxiliary) )
				{
					e.EditorType = EditableListView.EditorType.ComboBox;
				}
				else if( e.Column == 3 )
				{
					e.EditorType = EditableListView.EditorType.ComboBox;
				}
				else
					e.EditorType = EditableListView.EditorType.ReadOnlyEditBox;
			}

			/// <summary>
			/// Loads the bare number into the editor, because the cell's display text may carry a
			/// unit suffix that would not parse.
			/// </summary>
			protected override void OnBeforeSubItemEdit(EditableListView.SubItemEditEventArgs e)
			{
				if( e.Column == 1 )
				{
					if( e.Item is ParameterItem )
					{
						ParameterItem item = e.Item as ParameterItem;
						e.Text = item.Parent.Assumption.GetParameterValue(item.ParameterIndex).ToString();
					}
					else if( ParameterItemCount(e.Item) == 0 )
					{
						AssumptionItem item = e.Item as AssumptionItem;
						e.Text = item.Assumption.GetParameterValue(0).ToString();
					}
				}
			}

			/// <summary>
			/// Column 1 must parse as a double in the current culture; on failure the parser's
			/// message is shown and the edit is cancelled.
			/// </summary>
			protected override void OnSubItemValidate(EditableListView.SubItemValidateEventArgs e)
			{
				if( e.Column == 1 )
				{
					try
					{
						double.Parse(e.Text);
					}
					catch ( Exception ex )
					{
						System.Windows.Forms.MessageBox.Show(this,ex.Message, System.Windows.Forms.Application.ProductName);
						e.Cancel = true;
					}
				}
			}

			/// <summary>
			/// Parsing again cannot fail here because validation already ran. The cell is then
			/// redrawn from the assumption's stored value plus its unit, not from the typed text.
			/// </summary>
			protected override void OnAfterSubItemEdit(EditableListView.SubItemEditEventArgs e)
			{
				if( e.Column == 1 )
				{
					double val = double.Parse(e.Text);
					if( e.Item is ParameterItem )
					{
						ParameterItem item = e.Item as ParameterItem;
						item.Parent.Assumption.SetParameterValue(item.ParameterIndex, val);
						e.Text = ParameterValueString(item.Parent.Assumption,item.ParameterIndex);
					}
					else
					{
						AssumptionItem item = e.Item as AssumptionItem;
						item.Assumption.SetParameterValue(0, val);
						e.Text = ParameterValueString(item.Assumption,0);
					}
				}
			}

			/// <summary>
			/// Column 2 offers sampling types and any other column offers distribution types; enum
			/// values are used as ids so the selection can be cast back.
			/// </summary>
			protected override void OnSubItemListRequired(EditableListView.SubItemListRequiredEventArgs e)
			{
				if( e.Column == 2 )
				{
					e.List.AddItem((int)SopsSamplingType.sstInitial,SamplingTypeText(SopsSamplingType.sstInitial));
					e.List.AddItem((int)SopsSamplingType.sstSeries,SamplingTypeText(SopsSamplingType.sstSeries));
				}
				else
				{
					e.List.AddItem((int)SopsDistributionType.sdtExponential,DistributionTypeText(SopsDistributionType.sdtExponential));
					e.List.AddItem((int)SopsDistributionType.sdtFixed,DistributionTypeText(SopsDistributionType.sdtFixed));
					e.List.AddItem((int)SopsDistributionType.sdtNormal,DistributionTypeText(SopsDistributionType.sdtNormal));
					e.List.AddItem((int)SopsDistributionType.sdtTriangular,DistributionTypeText(SopsDistributionType.sdtTriangular));
					e.List.AddItem((int)SopsDistributionType.sdtTruncatedNormal,DistributionTypeText(SopsDistributionType.sdtTruncatedNormal));
					e.List.AddItem((int)SopsDistributionType.sdtUniform,DistributionTypeText(SopsDistributionType.sdtUniform));
				}
			}

			/// <summary>
			/// Preselects the assumption's current value in the combo.
			/// </summary>
			protected override void OnBeforeSubItemSelectFromList(SubItemSelectFromListEventArgs e)
			{
				AssumptionItem item = e.Item as AssumptionItem;
				if(item!=null)
				{
					if( e.Column == 2 )
					{
						e.Id = (int)item.Assumption.SamplingType;
					}
					else
					{
						e.Id = (int)item.Assumption.DistributionType;
					}
				}
			}

			protected override void OnAfterSubItemSelectFromList(SubItemSelectFromListEventArgs e)
			{
				AssumptionItem item = e.Item as AssumptionItem;
				if(item!=null)
				{
					if( e.Column == 2 )
					{
						item.Assumption.SamplingType = (SopsSamplingType)e.Id;
					}
					else
					{
						item.Assumption.DistributionType = (SopsDistributionType)e.Id;
					}
					// Parameter rows are rebuilt because a change of distribution can change the
					// parameter count.
					UpdateAssumption(item,true);
				}
			}

			protected override bool HasCheckBox(ListViewItem item)
			{
				return item as AssumptionItem != null;
			}

			/// <summary>
			/// Rebuilds all rows with painting suspended; an assumption whose name matches no tree
			/// path gets a null node and no graying.
			/// </summary>
			public void Populate(ISopsAssumptions assumptions, AssumptionsCandidateTreeView treeView)
			{
				this.BeginUpdate();
				this.Items.Clear();
				TreeNode node;
				foreach(ISopsAssumption assumption in assumptions)
				{
					node = treeView.FindNode(assumption);
					InsertAssumption(assumption,node);
				}
				this.EndUpdate();
			}

			public void DeleteSelectedItems()
			{
				this.BeginUpdate();
				AssumptionItem item;
				foreach(ListViewItem lvItem in this.SelectedItems)
				{
					item = lvItem as AssumptionItem;
					if(item!=null)
					{
						item.Assumption.Remove();
						if(item.CandidateNode!=null)
							((AssumptionsCandidateTreeView)item.CandidateNode.TreeView).SetEnabledLook(item.CandidateNode,true);
						// The index is taken before removal: afterwards the first parameter row
						// slides into nIdx, so removing repeatedly at nIdx clears the whole
						// parameter block.
						int nIdx = lvItem.Index;
						Items.Remove(lvItem);
						while( nIdx < Items.Count &&  Items[nIdx] as ParameterItem != null)
						Items.Remove(Items[nIdx]);
					}
				}
				this.EndUpdate();
			}

			/// <summary>
			/// Sampling type does not affect parameters, so parameter rows are left as they are.
			/// </summary>
			public void SetSamplingTypeOnSelectedItems(SopsSamplingType samplType)
			{
				this.BeginUpdate();
				AssumptionItem item;
				foreach(ListViewItem lvItem in this.SelectedItems)
				{
					item = lvItem as AssumptionItem;
					if(item!=null)
					{
						item.Assumption.SamplingType = samplType;
						UpdateAssumption(item,false);
					}
				}
				this.EndUpdate();
			}

			/// <summary>
			/// A distribution change may add or remove parameters, so parameter rows are resynced.
			/// </summary>
			public void SetDistributionTypeOnSelectedItems(SopsDistributionType distType)
			{
				this.BeginUpdate();
				AssumptionItem item;
				foreach(ListViewItem lvItem in this.SelectedItems)
				{
					item = lvItem as AssumptionItem;
					if(item!=null)
					{
						item.Assumption.DistributionType = distType;
						UpdateAssumption(item,true);
					}
				}
				this.EndUpdate();
			}

			/// <summary>
			/// Row for one assumption, linked to its candidate's tree node, which may be null.
			/// </summary>
			public class AssumptionItem : ListViewItem
			{
				private TreeNode m_CandidateNode = null;
				private ISopsAssumption m_Assumption;
				public AssumptionItem(string name, ISopsAssumption assumption, TreeNode candidateNode) : base(name)
				{
					m_Assumption = assumption;
					m_CandidateNode = candidateNode;
				}
				public ISopsAssumption Assumption
				{
					get{return m_Assumption;}
				}
				public TreeNode CandidateNode
				{
					get{return m_CandidateNode;}
				}
				public ISopsCandidate Candidate
				{
					// Null when the row has no linked tree node.
					get{return CandidateNode==null?null:CandidateNode.Tag as ISopsCandidate;}
				}
			}

			public class ParameterItem : ListViewItem
			{
				private AssumptionItem m_Parent = null;
				public ParameterItem(string name, AssumptionItem parent) : base(name)
				{
					m_Parent = parent;
				}
				public AssumptionItem Parent
				{
					get{return m_Parent;}
				}
				/// <summary>
				/// Derived from position: a parent at index 4 and this row at index 6 give
				/// parameter 1. This holds only while parameter rows directly follow their parent.
				/// </summary>
				public uint ParameterIndex
				{
					get{return (uint)(Index-m_Parent.Index-1);}
				}
			}

			/// <summary>
			/// Refreshes the row's cells. The value cell is blank when there are two or more
			/// parameters, because they appear in child rows; otherwise it shows parameter 0. With
			/// updateParameters, it adds or removes rows right after the item until their count
			/// matches, then fills in their names and values.
			/// </summary>
			public void UpdateAssumption(AssumptionItem item, bool updateParameters)
			{
				ISopsAssumption assumption = item.Assumption;

				//update name
				item.Text = assumption.Name;
				item.SubItems[2].Text = SamplingTypeText(assumption.SamplingType);
				item.SubItems[3].Text = DistributionTypeText(assumption.DistributionType);
				item.Checked = assumption.Active;
				if(assumption.ParameterCount>1)
					item.SubItems[1].Text = "";
				else
					item.SubItems[1].Text = ParameterValueString(assumption,0);

				if(updateParameters)
				{
					int idx = item.Index;
					uint paramItems = ParameterItemCount(item);
					// A single parameter is shown on the assumption row itself, so it counts as
					// zero parameter rows. For example, switching from two parameters to one gives
					// paramItems 2 and paramCount 0, and both rows at idx+1 are removed.
					uint paramCount = assumption.ParameterCount>1?assumption.ParameterCount:0;
					if(paramItems != paramCount)
					{
						if(paramItems>paramCount)
						{
							for(uint i=0;i<(paramItems-paramCount);i++)
								this.Items.Remove(this.Items[idx+1]);
						}
						else
						{
							for(uint i=0;i<(paramCount-paramItems);i++)
							{
								ListViewItem pitem = new ParameterItem("",item);
								// Adds a value cell next to the name cell, so SubItems[1] exists
								// when parameter values are written.
								pitem.SubItems.Add("");
								Items.Insert(idx+1,pitem);
								SetIndentation(pitem,1);
							}
						}
					}
					if(assumption.ParameterCount>1)
					{
						for(uint i=0;i<assumption.ParameterCount;i++)
						{
							ListViewItem param = Items[idx+1+(int)i];
							param.SubItems[0].Text = assumption.GetParameterName(i);
							param.SubItems[1].Text = ParameterValueString(assumption,i);
						}
					}
				}
			}

			/// <summary>
			/// Counts the consecutive ParameterItem rows after the item, stopping at the next
			/// assumption row or the end of the list.
			/// </summary>
			public uint ParameterItemCount(ListViewItem item)
			{
				uint count = 0;
				for(int i=(item.Index+1); i<Items.Count && Items[i] as ParameterItem != null ; i++)
					count++;
				return count;
			}

			/// <summary>
			/// Adds the unit after a space only when it is non-empty, so 5 with "kg" becomes "5
			/// kg".
			/// </summary>
			private string ParameterValueString(ISopsAssumption assumption, uint index)
			{
				string val = assumption.GetParameterValue(index).ToString();
				string unit = assumption.GetParameterUnit(index);
				if(unit!="")
					val += " " + unit;
				return val;
			}

			/// <summary>
			/// Types without a case here map to an empty string.
			/// </summary>
			private string SamplingTypeText(SopsSamplingType samplingType)
			{
				string text="";
				switch( samplingType )
				{
					case SopsSamplingType.sstInitial:
						text = Sops.Resource.GetString("SamplingInitial");
						break;
					case SopsSamplingType.sstSeries:
						text = Sops.Resource.GetString("SamplingSeries");
						break;
				}
				return text;
			}

			private string DistributionTypeText(SopsDistributionType distributionType)
			{
				string text="";
				switch( distributionType )
				{
					case SopsDistributionType.sdtExponential:
						text = Sops.Resource.GetString("DistributionExponential");
						break;
					case SopsDistributionType.sdtFixed:
						text = Sops.Resource.GetString("DistributionFixedValue");
						break;
					case SopsDistributionType.sdtNormal:
						text = Sops.Resource.GetString("DistributionNormal");
						break;
					case SopsDistributionType.sdtTriangular:
						text = Sops.Resource.GetString("DistributionTriangular");
						break;
					case SopsDistributionType.sdtTruncatedNormal:
						text = Sops.Resource.GetString("DistributionTruncatedNormal");
						break;
					case SopsDistributionType.sdtUniform:
						text = Sops.Resource.GetString("DistributionUniform");
						break;
				}
				return text;
			}

			/// <summary>
			/// Keeps assumption rows sorted by name without splitting parameter blocks. Parameter
			/// rows and names that compare lower are skipped. For example, with rows A, its
			/// parameter row, then C, inserting B stops at index 2, before C.
			/// </summary>
			public ListViewItem InsertAssumption(ISopsAssumption assumption, TreeNode candidateNode)
			{
				int idx=0;
				while(idx<Items.Count && (Items[idx] as ParameterItem!=null || Items[idx].Text.CompareTo(assumption.Name)<0 ))
					idx++;

				AssumptionItem lvItem = new AssumptionItem(assumption.Name,assumption,candidateNode);
				// Creates the cells for columns 1 to 3 so UpdateAssumption can index SubItems up
				// to 3.
				lvItem.SubItems.AddRange(new string[]{ "","","" });
				lvItem.Checked = assumption.Active;
				Items.Insert(idx,lvItem);
				if(lvItem.CandidateNode!=null)
					((AssumptionsCandidateTreeView)lvItem.CandidateNode.TreeView).SetEnabledLook(lvItem.CandidateNode,false);
				lvItem.ImageIndex = CandidateImageList.ImageIdx(lvItem.Candidate);
				// Runs after Items.Insert, because it needs the row's index to place parameter
				// rows beneath it.
				UpdateAssumption(lvItem,true);
				return lvItem;
			}
		}
	}
}
