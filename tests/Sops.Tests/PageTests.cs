/*
 * Tests three pages of the main form, each opened on a new project built from a model file.
 * FormHelpers reaches private controls, fields and handlers by name, so each test can drive a page
 * and then check the page and the project objects behind it. The assumptions test follows one
 * assumption from the candidate tree through a distribution change, a parameter edit, deactivation
 * and deletion. The policy tests resize and fill a theta grid and edit a custom parameter. The
 * optimization test installs a queueing synchronization context and drains it from its own polling
 * loop until the run reports Stopped, then checks the search list.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Optimize;
using Sops;
using SourceGrid;
using System.Drawing;
using Xunit;

public class AssumptionsPageTests
{
	[Fact]
	public void AssumptionIsAddedGivenATypeWithIndentedParametersEditedAndDeleted()
	{
		MainForm main = FormHelpers.Open(Helpers.New("stock.mdl"));
		AssumptionsForm page = FormHelpers.Page<AssumptionsForm>(main);
		TreeView tree = FormHelpers.Field<TreeView>(page, "tvCandidates");
		AssumptionsForm.AssumptionsListView list = FormHelpers.Field<AssumptionsForm.AssumptionsListView>(page, "lvAssumptions");
		Assert.Same(FormHelpers.Field<ContextMenu>(page, "cmAssumption"), list.ContextMenu);

		// Candidates form a tree: the "Demand" node holds a "Base" child, and the child's Tag is
		// the CCandidate that the assumption is built from.
		TreeNode node = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "Demand").Nodes.Cast<TreeNode>().Single(n => n.Text == "Base");
		ISopsOptimizee z = main.Project.Optimization.Optimizee;
		// The assumption is first added to the optimizee's collection, then given its list row;
		// once the node is in use it turns to gray text.
		ISopsAssumption a = z.Assumptions.Add((CCandidate)node.Tag);
		ListViewItem item = list.InsertAssumption(a, node);
		Assert.Equal(SystemColors.GrayText, node.ForeColor);
		Assert.Equal(3, list.Items.Count);   // Normal: mean and standard deviation below it

		// SetDistributionTypeOnSelectedItems works only on selected rows, so the assumption row is
		// selected first.
		item.Selected = true;
		list.SetDistributionTypeOnSelectedItems(SopsDistributionType.sdtTriangular);
		// Triangular swaps the two normal parameter rows for three indented ones, giving 4 rows:
		// the assumption at indent 0 and its parameters at indent 1.
		Assert.Equal(new[] { "Demand.Base", "Minimum", "Mode", "Maximum" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
		Assert.Equal(new[] { 0, 1, 1, 1 }, list.Items.Cast<ListViewItem>().Select(i => i.IndentCount));
		Assert.Equal("Triangular", item.SubItems[3].Text);

		// Row 3 is "Maximum", the third parameter row, so editing column 1 sets parameter index 2
		// (rows 1 to 3 map to indices 0 to 2).
		EditableListView.SubItemEditEventArgs edit = new EditableListView.SubItemEditEventArgs("14", list.Items[3], 1);
		FormHelpers.Call(list, "OnAfterSubItemEdit", edit);
		Assert.Equal(14, a.GetParameterValue(2));
		// The handler rewrites the edited text with the unit, so "14" is shown as "14 unit/week".
		Assert.Equal("14 unit/week", edit.Text);

		// Unchecking the row clears Active on the assumption without removing it.
		item.Checked = false;
		Assert.False(a.Active);
		// The row is still selected, so deleting removes it with its parameter rows, empties the
		// optimizee's collection and restores the node's normal color.
		list.DeleteSelectedItems();
		Assert.Empty(list.Items);
		Assert.Empty(z.Assumptions.Cast<object>());
		Assert.Equal(SystemColors.WindowText, node.ForeColor);
	}
}

public class PolicyPageTests
{
	[Fact]
	public void GridPointCountReformsTheGridAndInitializeFillsIt()
	{
		// Each grid edits its own policy, not that of a grid made before it
		MainForm other = FormHelpers.Open(Helpers.New("stock.mdl"));
		MainForm main = FormHelpers.Open(Helpers.New("stock.mdl"));
		GridPoliciesForm page = FormHelpers.Page<GridPoliciesForm>(main);
		EditableListView variables = FormHelpers.Field<EditableListView>(page, "lvVariables");
		ThetaGrid grid = FormHelpers.Field<ThetaGrid>(page, "gridTheta");
		ISopsGridPolicy policy = main.Project.Optimization.Optimizee.GridPolicies.Cast<ISopsGridPolicy>().Single();
		Assert.Equal(new object[] { 5, 3 }, new object[] { grid.Rows, grid.Cols });   // 2 header rows + 3 stock, 1 header col + 2 demand

		// Setting row 1 (the demand variable) to 3 points gives 1 header column plus 3, so Cols
		// goes from 3 to 4, and the label shows 3 × 3 = 9 used points.
		FormHelpers.Call(page, "lvVariables_AfterSubItemEdit", variables, new EditableListView.SubItemEditEventArgs("3", variables.Items[1], 1));
		Assert.Equal(new object[] { 5, 4, "9" }, new object[] { grid.Rows, grid.Cols, FormHelpers.Field<Label>(page, "lblUsedGridPoints").Text });

		// Typing into a theta cell sets that theta value: row Stock 50, column Demand.Rate 15
		Cell cell = grid[3, 2];
		// Commit returns true when the text is accepted as the cell's value.
		Assert.True(((SourceGrid.Models.EditorTextBox)cell.Model).Commit(cell, "7.5"));
		// Theta values are indexed stock-major: row Stock 50 is stock index 1 and Demand.Rate 15
		// is demand index 1, so 1 × 3 + 1 = 4.
		Assert.Equal(7.5, policy.GetThetaValue(4));
		Assert.Equal(0, other.Project.Optimization.Optimizee.GridPolicies.Cast<ISopsGridPolicy>().Single().GetThetaValue(4));

		ArrayList init = new ArrayList();
		// Fills init with one element per policy variable, in the policy's order; with only one
		// nonzero theta here, both deltas come out as 0.
		FormHelpers.Call(page, "CalculateDeltaAlphas", policy, 0, 1u, init);
		Assert.Equal(new[] { "Stock", "Demand.Rate" }, init.Cast<InitializeThetaGridForm.InitializationElement>().Select(e => e.Variable.Name));
		Assert.Equal(new[] { 0.0, 0.0 }, init.Cast<InitializeThetaGridForm.InitializationElement>().Select(e => e.DeltaAlpha));
		init[0] = new InitializeThetaGridForm.InitializationElement(policy.Variables[0], 10);
		init[1] = new InitializeThetaGridForm.InitializationElement(policy.Variables[1], 1);
		// With base 5 and deltas 10 for Stock and 1 for Demand.Rate, theta[stock × 3 + demand] = 5
		// + 10·stock + demand, so index 5 (stock 1, demand 2) gives 17.
		FormHelpers.Call(page, "InitializeThetaGrid", 0, init, 0, 5.0);
		Assert.Equal(new double[] { 5, 6, 7, 15, 16, 17, 25, 26, 27 }, Enumerable.Range(0, 9).Select(policy.GetThetaValue));

		init.Clear();
		// Recomputing from the filled grid returns the deltas that built it, 10 and 1.
		FormHelpers.Call(page, "CalculateDeltaAlphas", policy, 0, 1u, init);
		Assert.Equal(new[] { 10.0, 1.0 }, init.Cast<InitializeThetaGridForm.InitializationElement>().Select(e => e.DeltaAlpha));

		// The Initialize button's dialog starts from the grid as it is, and is released when it closes
		Assert.True(FormHelpers.CloseDialog<InitializeThetaGridForm>(() => FormHelpers.Call(page, "btnInitialize_Click", null, EventArgs.Empty), "btnOK").IsDisposed);
		// Pressing OK with the deltas the dialog started from rebuilds the same nine values.
		Assert.Equal(new double[] { 5, 6, 7, 15, 16, 17, 25, 26, 27 }, Enumerable.Range(0, 9).Select(policy.GetThetaValue));
	}

	[Fact]
	public void CustomParametersAreCheckedAndEdited()
	{
		MainForm main = FormHelpers.Open(Helpers.New("profit.mdl"));
		CustomPoliciesForm page = FormHelpers.Page<CustomPoliciesForm>(main);
		EditableListView list = FormHelpers.Field<EditableListView>(page, "lvParameters");
		// profit.mdl has exactly one custom policy with one parameter; Single fails the test
		// otherwise.
		ISopsCustomPolicyParameter p = main.Project.Optimization.Optimizee.CustomPolicies.Cast<ISopsCustomPolicy>().Single()
			.Parameters.Cast<ISopsCustomPolicyParameter>().Single();
		// Column 2 is the one that sets Sigma (see the edit below), so it shows 0 USD before the
		// edit.
		Assert.Equal(new[] { "Sales.p", "1 USD", "0 USD" }, list.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));

		list.Items[0].Checked = false;
		Assert.False(p.Active);
		EditableListView.SubItemEditEventArgs e = new EditableListView.SubItemEditEventArgs("1.5", list.Items[0], 2);
		FormHelpers.Call(page, "lvParameters_AfterSubItemEdit", list, e);
		Assert.Equal(1.5, p.Sigma);
		Assert.Equal("1.5 USD", e.Text);
	}
}

public class OptimizationPageTests
{
	/// <summary>
	/// Stands in for a UI message loop: Post only queues the callback, and RunPosted runs the queue
	/// on whichever thread calls it. The queue is synchronized because posts can come from the
	/// run's own thread while the test drains it.
	/// </summary>
	internal class QueueContext : SynchronizationContext
	{
		Queue m_Posted = Queue.Synchronized(new Queue());

		public override void Post(SendOrPostCallback d, object state)
		{
			// Wraps the callback and its state in one closure, so the queue holds parameterless
			// actions.
			m_Posted.Enqueue((Action)(() => d(state)));
		}

		public void RunPosted()
		{
			// Count is checked on every pass, so callbacks posted while draining also run before
			// this returns.
			while (m_Posted.Count > 0)
				((Action)m_Posted.Dequeue())();
		}
	}

	[Fact]
	public void RunFillsTheResultsBestFirstWithAverageAndSelection()
	{
		CSopsOptimizationClass o = Helpers.New("profit.mdl");
		o.Optimizee.Criteria = Helpers.Criteria(o, "Profit");
		o.SearchCount = 3;
		o.SearchSeed = 3;
		o.Optimizee.CustomPolicies.Cast<ISopsCustomPolicy>().Single().Parameters.Cast<ISopsCustomPolicyParameter>().Single().Sigma = 1;
		MainForm main = FormHelpers.Open(o);
		OptimizationForm page = FormHelpers.Page<OptimizationForm>(main);
		// The events come through this thread's context, as under Application.Run
		SynchronizationContext previous = SynchronizationContext.Current;
		QueueContext context = new QueueContext();
		SynchronizationContext.SetSynchronizationContext(context);
		Assert.True((bool)FormHelpers.Call(page, "StartOptimization"));
		// The 30-second deadline ends the loop if the run never reaches Stopped, instead of
		// leaving the test hanging.
		DateTime end = DateTime.Now.AddSeconds(30);
		while (FormHelpers.Field<OptimizationForm.OptimizationStatus>(page, "m_OptimizationStatus") != OptimizationForm.OptimizationStatus.Stopped
			&& DateTime.Now < end)
		{
			// Posted events run only here, on the test thread, so the page's status cannot become
			// Stopped without this drain.
			context.RunPosted();
			Thread.Sleep(10);
		}
		// Restores the earlier context so later code on this thread does not post into this queue.
		SynchronizationContext.SetSynchronizationContext(previous);
		ComboBox searches = FormHelpers.Field<ComboBox>(page, "cbSearch");
		SearchListItem[] items = searches.Items.Cast<SearchListItem>().ToArray();
		// The three search entries are followed by two extra entries with indices -1 and -2; the
		// first of these is the average.
		Assert.Equal(new[] { -1, -2 }, items.Skip(3).Select(i => i.Index));
		// The first three entries must already be in descending order of value, best first.
		Assert.Equal(items.Take(3).Select(i => i.Value).OrderByDescending(v => v), items.Take(3).Select(i => i.Value));
		Assert.StartsWith("Average: 79.99", items[3].ToString());
		Assert.Equal("&Optimize", FormHelpers.Field<Button>(page, "btnStartPause").Text);
		ListView values = FormHelpers.Field<ListView>(page, "lvCustomPolicy");
		CResultCustomPolicyParameter result = main.Project.Optimization.ResultCustomPolicies.Cast<CResultCustomPolicy>().Single()
			.Parameters.Cast<CResultCustomPolicyParameter>().Single();
		Assert.Same(items[0], searches.SelectedItem);
		// After the run the best search is selected, and the list shows its parameter result
		// followed by the unit.
		Assert.Equal(result.GetResultValue((uint)items[0].Index) + " " + result.Unit, values.Items[0].SubItems[1].Text);

		searches.SelectedIndex = 3;
		Assert.Equal("Sales.p", values.Items[0].Text);
		// Selecting the average entry shows the averaged parameter value.
		Assert.StartsWith("3.99", values.Items[0].SubItems[1].Text);

		TextBox selection = FormHelpers.Field<TextBox>(page, "tbSelectionCriteria");
		// The "R" format round-trips the double, so the criterion equals the second-best value
		// exactly; the two best searches are then selected.
		selection.Text = items[1].Value.ToString("R");
		FormHelpers.Call(page, "btnAccept_Click", null, EventArgs.Empty);
		Assert.Equal("2 selected searches", FormHelpers.Field<Label>(page, "lblSelectedSearches").Text);
		// Accepting a selection leaves 4 entries in the list instead of 5.
		Assert.Equal(4, searches.Items.Count);
	}
}
