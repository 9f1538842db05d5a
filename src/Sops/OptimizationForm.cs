/*
 * Runs an optimization through the project's Optimization object and shows its progress and
 * results. One button moves the run through the states Stopped, Running and Paused, and the
 * OnProgress and OnCompleted handlers update the progress bar and labels. When a search completes,
 * it is added to the search combo in descending criteria order, and average and standard deviation
 * entries follow whenever at least two searches are listed. The chosen search and policy are then
 * shown either in the theta grid or in the parameter list view. An optional selection criteria
 * threshold keeps lower-scoring searches out of the combo and therefore out of the aggregates.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Optimize;
using SourceGrid;

namespace Sops
{
	/// <summary>
	/// OptimizationForm.
	/// </summary>
	public class OptimizationForm : PropertyForm
	{
		#region Helper classes

		/// <summary>
		/// Decides what btnStartPause does next (start, pause or resume) and whether cancelling has
		/// any effect.
		/// </summary>
		public enum OptimizationStatus
		{
			Stopped = 0,
			Running = 1,
			Paused = 2
		}

		/// <summary>
		/// When Ctrl+C is pressed, copies the selected rows as tab-separated "name, value" lines,
		/// or every row if none are selected; nothing is copied when the list is empty.
		/// </summary>
		private class CopyableListView : ListView
		{
			protected override void OnKeyDown(KeyEventArgs e)
			{
				base.OnKeyDown (e);

				if (e.KeyCode == Keys.C && e.Control)
				{
					string res = "";

					if (SelectedItems.Count != 0)
						foreach (ListViewItem it in SelectedItems)
							res += ItemText(it);
					else if (Items.Count != 0)
						foreach (ListViewItem it in Items)
							res += ItemText(it);

					if (res.Length != 0)
						Clipboard.SetDataObject(res);
				}
			}

		/// <summary>
		/// Requires a second sub-item. DisplayPolicyResults adds one to every row. A value such as
		/// "0.5 kg" splits into two or more pieces and only "0.5" is kept, so "Alpha" gives
		/// "Alpha\t0.5\r\n". A value with no space is copied whole.
		/// </summary>
		string ItemText(ListViewItem item)
			{
				string res = item.Text;

				res += '\t';

				string str = item.SubItems[1].Text;
				string[]	arr = str.Split(' ');
				if (arr.Length >= 2)
					res += arr[0];
				else
					res += str;

				res += "\r\n";

				return res;
			}
		}

		#region CriteriaAggregationSource
		/// <summary>
		/// Passes each search index to the optimization's criteria result, so the aggregation works
		/// over the criteria of the listed searches.
		/// </summary>
		public class CriteriaAggregationSource : Aggregation.AggregationSource
		{
			private ISopsOptimization	m_Optimization;

			public CriteriaAggregationSource(ISopsOptimization optimization)
			{
				m_Optimization = optimization;
			}

			public override double this[uint index]
			{
				get	{	return m_Optimization.GetCriteriaResult(index);	}
			}
		}
		#endregion

		#region CustomPolicyAggregationSource
		/// <summary>
		/// Returns this parameter's result for the search index it is given.
		/// </summary>
		public class CustomPolicyAggregationSource : Aggregation.AggregationSource
		{
			private CResultCustomPolicyParameter	m_Parameter;

			public CustomPolicyAggregationSource(CResultCustomPolicyParameter par)
			{
				m_Parameter = par;
			}

			public override double this[uint index]
			{
				get	{	return m_Parameter.GetResultValue(index);	}
			}
		}
		#endregion

		#region GridPolicyAggregationSource
		/// <summary>
		/// Fixes one theta element and varies the search index, so aggregating over searches gives
		/// one value for that element. The argument order matches GridSource: search first, element
		/// second.
		/// </summary>
		public class GridPolicyAggregationSource : Aggregation.AggregationSource
		{
			private CResultGridPolicy	m_Policy;
			private uint		m_ElmIdx;

			public GridPolicyAggregationSource(CResultGridPolicy policy, uint elmIdx)
				:base()
			{
				m_Policy = policy;
				m_ElmIdx = elmIdx;
			}

			public override double this[uint index]
			{
				get	{	return m_Policy.GetResultThetaValue(index, m_ElmIdx);	}
			}
		}
		#endregion

		/// <summary>
		/// Holds either a grid policy or a custom policy, so one combo can list both kinds.
		/// ToString supplies the combo text.
		/// </summary>
		private class PolicyListItem
		{
			private object	m_Policy;

			public PolicyListItem(CResultGridPolicy policy)
			{
				m_Policy = policy;
			}

			public PolicyListItem(CResultCustomPolicy policy)
			{
				m_Policy = policy;
			}

			public object Policy
			{
				get	{	return m_Policy;	}
			}

			public override string ToString()
			{
				if (m_Policy is CResultCustomPolicy)
					return (m_Policy as CResultCustomPolicy).Name;
				else
					return (m_Policy as CResultGridPolicy).Name;
			}
		}
		#endregion

		/// <summary>
		/// Read-only grid view of one search's theta values. Writes through the indexer are
		/// ignored.
		/// </summary>
		public class GridSource : ThetaGridSource
		{
			private CResultGridPolicy		m_Policy;
			private uint					m_SearchIdx;

			public GridSource(CResultGridPolicy policy, uint searchIdx)
			{
				m_Policy = policy;
				m_SearchIdx = searchIdx;
			}

			public override bool ReadOnly
			{
				get	{	return true;	}
			}

			public override ISopsGridPolicyVariables Variables
			{
				get	{	return m_Policy.Variables;	}
			}

			public override double this[uint index]
			{
				get	{	return m_Policy.GetResultThetaValue(m_SearchIdx, index);	}
				set {}
			}
		}

		/// <summary>
		/// Read-only grid view in which each element's value is aggregated over the search list. It
		/// keeps a reference to that list, not a copy, so each read uses the list's current
		/// contents.
		/// </summary>
		public class AggregatedGridSource : ThetaGridSource
		{
			private CResultGridPolicy		m_Policy;
			private Aggregation.AggregationType m_AggregationType;
			private IList	m_SearchList;

			public AggregatedGridSource(CResultGridPolicy policy, IList searchList, Aggregation.AggregationType AggType)
			{
				m_Policy = policy;
				m_SearchList = searchList;
				m_AggregationType = AggType;
			}

			public override bool ReadOnly
			{
				get	{	return true;	}
			}

			public override ISopsGridPolicyVariables Variables
			{
				get	{	return m_Policy.Variables;	}
			}

			public override double this[uint index]
			{
				get	{	return Aggregation.AggregatedValue(m_SearchList,
								           new GridPolicyAggregationSource(m_Policy, index),
								           m_AggregationType);	}
				set {}
			}
		}
	
		/// <summary>
		/// Initializes a new instance of the <see cref="OptimizationForm"></see> class.
		/// </summary>
		public OptimizationForm(MainForm mainForm) : base(mainForm)
		{
			//
			// Required designer variables.
			//
			InitializeComponent();
	
			// NaN means no threshold, so every completed search is listed and the selected-count
			// label stays empty.
			m_SelectionCriteria = double.NaN;
			m_SelectedSearches = 0;

			// Widens the text box so it ends where the Accept button ends. With the designer
			// values, the width is 48 + (288 − 256) = 80 pixels.
			Size s = new Size(btnAccept.Size.Width + (btnAccept.Location.X - tbSelectionCriteria.Location.X), tbSelectionCriteria.Size.Height);
			tbSelectionCriteria.Size = s;

			UpdateUi();
		}
	
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
	
		/// <summary>
		/// Clears the result views, restores the threshold text, rebuilds both combos from the
		/// project, then subscribes to the run's progress and completion events.
		/// </summary>
		protected override void UpdateUi()
		{
			cbSearch.Items.Clear();
			cbPolicy.Items.Clear();
			lvCustomPolicy.Items.Clear();
			gridTheta.Source = null;

			if (double.IsNaN(m_SelectionCriteria))
				tbSelectionCriteria.Text = "";
			else
				tbSelectionCriteria.Text = m_SelectionCriteria.ToString();

			UpdateSearchList();
			UpdatePolicyList();

			if (Project != null)
			{
				Project.Optimization.OnProgress += new SopsProgressEventHandler(OnProgress);
				Project.Optimization.OnCompleted += new SopsCompletedEventHandler(OnCompleted);
			}

			// The results group is shown only when at least one search made it into the combo.
			if (cbSearch.Items.Count > 0)
			{
				gbResults.Text = Resource.GetString("Results");
				gbResults.Show();
			}
		}

		#region Search methods

		/// <summary>
		/// The progress value counts iterations across all searches. With 100 maximum iterations,
		/// search 2 at iteration 30 gives 2·100 + 30 = 230. The bar value only moves forward, and
		/// updates stop once the bar is full.
		/// </summary>
		private void OnProgress(uint searchIdx, uint iterationIdx, uint CalcCnt, double criteria)
		{
			// Caps the index at SearchCount, so the computed value cannot run past the bar maximum
			// set in StartOptimization.
			if (searchIdx >= Project.Optimization.SearchCount)
				searchIdx = Project.Optimization.SearchCount;

			if (progressBar.Value != progressBar.Maximum)
                {
				int val = (int) (searchIdx * m_MaxIterations + iterationIdx);

				if (val > progressBar.Value)
					progressBar.Value = val;

				lblSearchIdx.Text = searchIdx.ToString() + "/" + Project.Optimization.SearchCount.ToString();
				lblIterationIdx.Text = (iterationIdx+1).ToString();
				lblCriteria.Text = criteria.ToString() + " " + Project.Optimization.CriteriaUnit;
				// The number of calculations times the Monte Carlo count cached at start; for
				// example, 12 × 500 shows 6000.
				lblSimulationCount.Text = "" + CalcCnt*m_MCSimulations;
                }
        }

		/// <summary>
		/// Aggregate entries always sit at the end of the combo. Removing them first lets
		/// AddSearchItem sort the new search among real searches only, and lets the aggregates be
		/// rebuilt over the enlarged set.
		/// </summary>
		private void OnCompleted(uint searchIdx, uint CalcCnt)
		{
			ComboBox.ObjectCollection cbItems = cbSearch.Items;

			// Remove old aggregated searches
			for (int i = cbItems.Count - 1; i >= 0 && (cbItems[i] as SearchListItem).Index < 0; i--)
  				cbItems.RemoveAt(i);

            AddSearchItem(searchIdx);
			AddAggregatedSearchItems();
			UpdateSelectedSearchesLabel();
			DisplayPolicyResults();

			if (searchIdx == 0)
				gbResults.Show();

			// After the last search completes, the form returns to the Stopped state and clears
			// the progress labels.
			if (searchIdx == Project.Optimization.SearchCount-1)
			{
				m_OptimizationStatus = OptimizationStatus.Stopped;

				progressBar.Value = progressBar.Maximum;

				btnCancel.Enabled = false;
				btnStartPause.Text = "&" + Resource.GetString("Optimize");

				lblSearchIdx.Text = "";
				lblIterationIdx.Text = "";
				lblCriteria.Text = "";

				gbResults.Text = Resource.GetString("Results");
			}
		}
		#endregion

		/// <summary>
		/// The one button's action depends on the current state: Stopped starts a run, Running
		/// pauses it, and Paused resumes it.
		/// </summary>
		private void btnStartPause_Click(object sender, System.EventArgs e)
		{
			if (m_OptimizationStatus == OptimizationStatus.Stopped)
				StartOptimization();
			else if (m_OptimizationStatus == OptimizationStatus.Running)
				PauseOptimization();
			else
				ResumeOptimization();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// Does nothing when no run is active.
			if (m_OptimizationStatus != OptimizationStatus.Stopped)
            {
				Project.Optimization.Stop();

				m_OptimizationStatus = OptimizationStatus.Stopped;

				btnCancel.Enabled = false;
				btnStartPause.Text = "&" + Resource.GetString("Optimize");
            }
		}

		private void cbSearch_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			DisplayPolicyResults();
		}

		private void cbPolicy_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			DisplayPolicyResults();
		}

		/// <summary>
		/// Empty text clears the threshold. Other text is taken only when DoubleFromControl reports
		/// success. The search list is rebuilt only if the threshold actually changed; for example,
		/// going from NaN to 3 counts as a change because NaN never equals a number.
		/// </summary>
		private void OnSelectionCriteriaTextBoxUpdated()
		{
			bool UpdateUI = false;

			if (tbSelectionCriteria.Text == "")
			{
				UpdateUI = !double.IsNaN(m_SelectionCriteria);
				m_SelectionCriteria = double.NaN;
			}
			else
			{
				double newVal;

				if (DoubleFromControl(tbSelectionCriteria, double.MinValue, double.MaxValue, out newVal))
				{
					UpdateUI = (m_SelectionCriteria != newVal);
					m_SelectionCriteria = newVal;
				}
			}

			if (UpdateUI)
				UpdateSearchList();
		}

		private void tbSelectionCriteria_Leave(object sender, System.EventArgs e)
		{
			OnSelectionCriteriaTextBoxUpdated();
		}

		#region UpdateList methods
		/// <summary>
		/// Rebuilds the combo from every completed search. m_SelectedSearches is reset first so
		/// AddSearchItem can count again from zero.
		/// </summary>
		private void UpdateSearchList()
		{
			ComboBox.ObjectCollection cbItems = cbSearch.Items;
			cbSearch.SelectedIndex = -1;
			cbItems.Clear();
			m_SelectedSearches = 0;


			if (Project != null)
			{
				for (uint idx = 0; idx < Project.Optimization.CompletedSearchCount; idx++)
					AddSearchItem(idx);

				AddAggregatedSearchItems();
			}

			UpdateSelectedSearchesLabel();
			DisplayPolicyResults();
		}

		/// <summary>
		/// Grid policies are listed before custom ones. Selecting the first entry raises
		/// SelectedIndexChanged, which redraws the results.
		/// </summary>
		private void UpdatePolicyList()
		{
			cbPolicy.SelectedIndex = -1;
			cbPolicy.Items.Clear();

			if (Project != null)
			{
				foreach (CResultGridPolicy p in Project.Optimization.ResultGridPolicies)
					cbPolicy.Items.Add(new PolicyListItem(p));

				foreach (CResultCustomPolicy p in Project.Optimization.ResultCustomPolicies)
					cbPolicy.Items.Add(new PolicyListItem(p));

				if (cbPolicy.Items.Count > 0)
					cbPolicy.SelectedIndex = 0;
			}
		}
		#endregion

		/// <summary>
		/// Adds a search only if no threshold is set or its criteria value reaches the threshold. A
		/// NaN value fails any threshold, because NaN &gt;= x is false.
		/// </summary>
		private void AddSearchItem(uint searchIdx)
		{
			ComboBox.ObjectCollection cbItems = cbSearch.Items;

			double value = Project.Optimization.GetCriteriaResult(searchIdx);

			if (double.IsNaN(m_SelectionCriteria) || value >= m_SelectionCriteria)
			{
				// Keeps the combo sorted by descending value, with NaN entries last. From [9, 5,
				// NaN], adding 7 steps back past NaN and 5, stops at 9, and inserts at position 1,
				// giving [9, 7, 5, NaN]. Equal values go after existing ones. A NaN value is
				// appended at the end. Callers remove the aggregate entries beforehand.
				int insertIdx = cbItems.Count-1;

				if (!double.IsNaN(value))
					while ( insertIdx >= 0 && 
						(double.IsNaN((cbItems[insertIdx] as SearchListItem).Value) ||
						(cbItems[insertIdx] as SearchListItem).Value < value))
						insertIdx--;

				cbItems.Insert(insertIdx+1, new SearchListItem((int) searchIdx, value, Project.Optimization.CriteriaUnit));

				// Always selects the first, best-scoring entry.
				cbSearch.SelectedIndex = 0;

				m_SelectedSearches++;

			}
		}

		/// <summary>
		/// Averages only the searches currently in the combo, so the threshold also filters the
		/// aggregates. Nothing is added for fewer than two searches.
		/// </summary>
		private void AddAggregatedSearchItems()
		{
			ComboBox.ObjectCollection cbItems = cbSearch.Items;

			if (cbItems.Count > 1)
			{
				CriteriaAggregationSource avgSrc = new CriteriaAggregationSource(Project.Optimization);

				double avg = Aggregation.Average(cbItems, avgSrc);
				double stddev = Aggregation.StandardDeviation(cbItems, avgSrc, avg);

				// The aggregation type, cast to int, becomes the item's index. The code treats any
				// negative index as an aggregate rather than a search.
				cbItems.Add(new SearchListItem(
					(int)Aggregation.AggregationType.Average,
					avg,
					Project.Optimization.CriteriaUnit));

				// A standard deviation is reported in the criteria's difference unit, not in its
				// absolute unit.
				cbItems.Add(new SearchListItem(
					(int)Aggregation.AggregationType.StandardDeviation,
					stddev,
					Project.Optimization.CriteriaDifferenceUnit));
			}
		}

		private void UpdateSelectedSearchesLabel()
		{
			if (double.IsNaN(m_SelectionCriteria))
				lblSelectedSearches.Text = "";
			else
				lblSelectedSearches.Text = (lblSelectedSearches.Tag as string).Replace("%1", m_SelectedSearches.ToString());
		}

		/// <summary>
		/// Shows nothing unless both a search and a policy are selected. A negative search index is
		/// cast back to its aggregation type, and a non-negative one reads that search directly.
		/// </summary>
		private void DisplayPolicyResults()
		{
			lvCustomPolicy.Items.Clear();
			gridTheta.Source = null;

			if (cbPolicy.SelectedItem != null && cbSearch.SelectedItem != null)
			{
				int searchIdx = (cbSearch.SelectedItem as SearchListItem).Index;
				object policy = (cbPolicy.SelectedItem as PolicyListItem).Policy;

				if (policy is CResultGridPolicy)
				{
					if (searchIdx < 0)
						gridTheta.Source = new AggregatedGridSource(policy as CResultGridPolicy, cbSearch.Items, (Aggregation.AggregationType) searchIdx);
					else
						gridTheta.Source = new GridSource(policy as CResultGridPolicy, (uint)searchIdx);

					// The grid and the list view share one panel, so exactly one of them is
					// visible.
					lvCustomPolicy.Hide();
					gridTheta.Show();
				}
				else
				{
					// Inactive parameters are left out of the list.
					foreach (CResultCustomPolicyParameter p in (policy as CResultCustomPolicy).Parameters)
						if (p.Active)
						{
							double val;

							if (searchIdx < 0)
								val = Aggregation.AggregatedValue(cbSearch.Items, new CustomPolicyAggregationSource(p), (Aggregation.AggregationType) searchIdx);
							else
								val = p.GetResultValue((uint) searchIdx);

							ListViewItem lvItem = new ListViewItem(p.Name);
							// Standard deviation rows use the parameter's difference unit. Every
							// other row uses its plain unit.
							lvItem.SubItems.Add(val.ToString() + " " + (searchIdx == (int)Aggregation.AggregationType.StandardDeviation ? p.DifferenceUnit : p.Unit));

							lvCustomPolicy.Items.Add(lvItem);
						}

					gridTheta.Hide();
					lvCustomPolicy.Show();
				}
			}
		}

		/// <summary>
		/// Returns the name of the first active grid policy whose sigma is zero or negative, or ""
		/// if there is none.
		/// </summary>
		private string FirstInvalidGridPolicy()
		{
			foreach (ISopsGridPolicy p in Project.Optimization.Optimizee.GridPolicies)
				if (p.Sigma <= 0 && p.Active)
					return p.Name;

			return "";
		}

		/// <summary>
		/// Returns the name of the custom policy (not the parameter) owning the first active
		/// parameter with sigma ≤ 0, or "" if there is none.
		/// </summary>
		private string FirstInvalidCustomPolicy()
		{
			foreach (ISopsCustomPolicy p in Project.Optimization.Optimizee.CustomPolicies)
				foreach (ISopsCustomPolicyParameter par in p.Parameters)
					if (par.Active &&  par.Sigma <= 0)
						return p.Name;

			return "";
		}

		private bool StartOptimization()
		{
			bool StartSucceeded = false;

            // Cached before validation, because OnProgress reads these values to scale the bar and
            // the simulation count.
            m_MCSimulations = Project.Optimization.Optimizee.SimulationCount;
            m_MaxIterations = Project.Optimization.MaxIterationCount;

			// Checks run in order, and only the first failure is reported. Each validator is
			// called a second time to build the message.
			if (Project.Optimization.Optimizee.Criteria == null)
				MessageBox.Show(this, Resource.GetString("ErrNoCriteriaSelected"), Application.ProductName, MessageBoxButtons.OK);
			else if(FirstInvalidGridPolicy() != "")
				MessageBox.Show(this, Resource.GetString("ErrInvalidGridPolicy", FirstInvalidGridPolicy()), Application.ProductName, MessageBoxButtons.OK);
			else if(FirstInvalidCustomPolicy() != "")
				MessageBox.Show(this, Resource.GetString("ErrInvalidCustomPolicy", FirstInvalidCustomPolicy()), Application.ProductName, MessageBoxButtons.OK);
			else
			{
				// If Start throws, the message is shown and the form stays Stopped with the UI
				// unchanged.
				try
				{
					Project.Optimization.Start();
					StartSucceeded = true;
				}
				catch(Exception optimizationException)
				{
					MessageBox.Show(this, optimizationException.Message);
				}

				if (StartSucceeded)
				{
                    progressBar.Value = 0;
                    // The bar spans every iteration of every search: for example, 5 searches × 200
                    // iterations gives a maximum of 1000.
                    progressBar.Maximum = (int) (Project.Optimization.SearchCount * m_MaxIterations);

					// Earlier results are cleared and hidden. OnCompleted shows the group again
					// after the first search.
					gbResults.Hide();
					cbSearch.Items.Clear();
					lvCustomPolicy.Items.Clear();
					gridTheta.Source = null;
					UpdatePolicyList();

					btnCancel.Enabled = true;
					btnStartPause.Text = "&" + Resource.GetString("Pause");
					gbResults.Text = Resource.GetString("TemporaryResults");

					m_OptimizationStatus = OptimizationStatus.Running;

					m_SelectedSearches = 0;
					UpdateSelectedSearchesLabel();
				}
			}

			return StartSucceeded;
		}

		/// <summary>
		/// The state and button text change only if Pause does not throw.
		/// </summary>
		private bool PauseOptimization()
		{
			bool PauseSucceeded = false;

			try
			{
				Project.Optimization.Pause();

				PauseSucceeded = true;
			}
			catch(Exception optimizationException)
			{
				MessageBox.Show(this, optimizationException.Message);
			}

			if (PauseSucceeded)
			{
				m_OptimizationStatus = OptimizationStatus.Paused;

				btnStartPause.Text = "&" + Resource.GetString("Resume");
			}

			return PauseSucceeded;
		}

		/// <summary>
		/// The state and button text change only if Resume does not throw.
		/// </summary>
		private bool ResumeOptimization()
		{
			bool ResumeSucceeded = false;

			try
			{
				Project.Optimization.Resume();

				ResumeSucceeded = true;
			}
			catch(Exception optimizationException)
			{
				MessageBox.Show(this, optimizationException.Message);
			}

			if (ResumeSucceeded)
			{
				m_OptimizationStatus = OptimizationStatus.Running;

				btnStartPause.Text = "&" + Resource.GetString("Pause");
			}

			return ResumeSucceeded;
		}

		#region Variables
		/// <summary>
		/// NaN when no threshold is set. Otherwise it is the minimum criteria value a search needs
		/// to be listed.
		/// </summary>
		private double			m_SelectionCriteria;
		/// <summary>
		/// The number of searches that passed the threshold, shown by UpdateSelectedSearchesLabel.
		/// </summary>
		private uint			m_SelectedSearches;
    	private uint            m_MCSimulations;
    	private uint            m_MaxIterations;
		#endregion

		#region Designer generated items

		private System.Windows.Forms.Panel panelTop;
		private System.Windows.Forms.GroupBox gbRunControl;
		private System.Windows.Forms.Button btnStartPause;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Panel panelTopCenter;
		private System.Windows.Forms.GroupBox gbProgress;
		private System.Windows.Forms.Panel panelProgressTop;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.GroupBox gbResults;
		private System.Windows.Forms.Panel panelResultsTop;
		private System.Windows.Forms.Label lblSearch;
		private System.Windows.Forms.ComboBox cbSearch;
		private System.Windows.Forms.GroupBox gbPolicy;
		private System.Windows.Forms.Panel panelPolicyTop;
		private System.Windows.Forms.ComboBox cbPolicy;
		private System.Windows.Forms.Panel panelPolicyCenter;
		private CopyableListView lvCustomPolicy;
		private ThetaGrid gridTheta;

		/// <summary>
		/// Every run begins Stopped, and btnCancel is disabled to match.
		/// </summary>
		private OptimizationStatus m_OptimizationStatus = OptimizationStatus.Stopped;

	
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container			components = null;

		#region Designer generated non user items
		private System.Windows.Forms.ColumnHeader chName;
		private System.Windows.Forms.ColumnHeader chValue;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tbSelectionCriteria;
		private System.Windows.Forms.Label lblSelectedSearches;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label lblSearchIdx;
		private System.Windows.Forms.Label lblIterationIdx;
		private System.Windows.Forms.Label lblCriteria;
		private System.Windows.Forms.Button btnAccept;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label lblSimulationCount;
		#endregion

		#endregion
	
		/// <summary>
		/// Required method for designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.gbProgress = new System.Windows.Forms.GroupBox();
			this.lblSimulationCount = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.panelProgressTop = new System.Windows.Forms.Panel();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.label10 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.label12 = new System.Windows.Forms.Label();
			this.lblSearchIdx = new System.Windows.Forms.Label();
			this.lblIterationIdx = new System.Windows.Forms.Label();
			this.lblCriteria = new System.Windows.Forms.Label();
			this.gbRunControl = new System.Windows.Forms.GroupBox();
			this.btnStartPause = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.panelTop = new System.Windows.Forms.Panel();
			this.panelTopCenter = new System.Windows.Forms.Panel();
			this.gbResults = new System.Windows.Forms.GroupBox();
			this.gbPolicy = new System.Windows.Forms.GroupBox();
			this.panelPolicyCenter = new System.Windows.Forms.Panel();
			this.gridTheta = new Sops.ThetaGrid();
			this.lvCustomPolicy = new Sops.OptimizationForm.CopyableListView();
			this.chName = new System.Windows.Forms.ColumnHeader();
			this.chValue = new System.Windows.Forms.ColumnHeader();
			this.panelPolicyTop = new System.Windows.Forms.Panel();
			this.cbPolicy = new System.Windows.Forms.ComboBox();
			this.panelResultsTop = new System.Windows.Forms.Panel();
			this.lblSelectedSearches = new System.Windows.Forms.Label();
			this.tbSelectionCriteria = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.cbSearch = new System.Windows.Forms.ComboBox();
			this.lblSearch = new System.Windows.Forms.Label();
			this.btnAccept = new System.Windows.Forms.Button();
			this.gbProgress.SuspendLayout();
			this.panelProgressTop.SuspendLayout();
			this.gbRunControl.SuspendLayout();
			this.panelTop.SuspendLayout();
			this.panelTopCenter.SuspendLayout();
			this.gbResults.SuspendLayout();
			this.gbPolicy.SuspendLayout();
			this.panelPolicyCenter.SuspendLayout();
			this.panelPolicyTop.SuspendLayout();
			this.panelResultsTop.SuspendLayout();
			this.SuspendLayout();
			// 
			// gbProgress
			// 
			this.gbProgress.Controls.Add(this.lblSimulationCount);
			this.gbProgress.Controls.Add(this.label2);
			this.gbProgress.Controls.Add(this.panelProgressTop);
			this.gbProgress.Controls.Add(this.label10);
			this.gbProgress.Controls.Add(this.label11);
			this.gbProgress.Controls.Add(this.label12);
			this.gbProgress.Controls.Add(this.lblSearchIdx);
			this.gbProgress.Controls.Add(this.lblIterationIdx);
			this.gbProgress.Controls.Add(this.lblCriteria);
			this.gbProgress.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gbProgress.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.gbProgress.Location = new System.Drawing.Point(8, 0);
			this.gbProgress.Name = "gbProgress";
			this.gbProgress.Size = new System.Drawing.Size(408, 88);
			this.gbProgress.TabIndex = 1;
			this.gbProgress.TabStop = false;
			this.gbProgress.Text = "Progress";
			// 
			// lblSimulationCount
			// 
			this.lblSimulationCount.AutoSize = true;
			this.lblSimulationCount.Location = new System.Drawing.Point(200, 48);
			this.lblSimulationCount.Name = "lblSimulationCount";
			this.lblSimulationCount.Size = new System.Drawing.Size(10, 16);
			this.lblSimulationCount.TabIndex = 4;
			this.lblSimulationCount.Text = "0";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(128, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(66, 16);
			this.label2.TabIndex = 3;
			this.label2.Text = "Simulations:";
			// 
			// panelProgressTop
			// 
			this.panelProgressTop.Controls.Add(this.progressBar);
			this.panelProgressTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelProgressTop.DockPadding.Left = 4;
			this.panelProgressTop.DockPadding.Right = 4;
			this.panelProgressTop.Location = new System.Drawing.Point(3, 16);
			this.panelProgressTop.Name = "panelProgressTop";
			this.panelProgressTop.Size = new System.Drawing.Size(402, 24);
			this.panelProgressTop.TabIndex = 2;
			// 
			// progressBar
			// 
			this.progressBar.Dock = System.Windows.Forms.DockStyle.Top;
			this.progressBar.Location = new System.Drawing.Point(4, 0);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(394, 23);
			this.progressBar.TabIndex = 0;
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(8, 48);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(43, 16);
			this.label10.TabIndex = 1;
			this.label10.Text = "Search:";
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new System.Drawing.Point(8, 64);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(48, 16);
			this.label11.TabIndex = 1;
			this.label11.Text = "Iteration:";
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Location = new System.Drawing.Point(128, 64);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(44, 16);
			this.label12.TabIndex = 1;
			this.label12.Text = "Criteria:";
			// 
			// lblSearchIdx
			// 
			this.lblSearchIdx.AutoSize = true;
			this.lblSearchIdx.Location = new System.Drawing.Point(64, 48);
			this.lblSearchIdx.Name = "lblSearchIdx";
			this.lblSearchIdx.Size = new System.Drawing.Size(20, 16);
			this.lblSearchIdx.TabIndex = 1;
			this.lblSearchIdx.Text = "0/0";
			// 
			// lblIterationIdx
			// 
			this.lblIterationIdx.AutoSize = true;
			this.lblIterationIdx.Location = new System.Drawing.Point(64, 64);
			this.lblIterationIdx.Name = "lblIterationIdx";
			this.lblIterationIdx.Size = new System.Drawing.Size(23, 16);
			this.lblIterationIdx.TabIndex = 1;
			this.lblIterationIdx.Text = "300";
			// 
			// lblCriteria
			// 
			this.lblCriteria.AutoSize = true;
			this.lblCriteria.Location = new System.Drawing.Point(200, 64);
			this.lblCriteria.Name = "lblCriteria";
			this.lblCriteria.Size = new System.Drawing.Size(10, 16);
			this.lblCriteria.TabIndex = 1;
			this.lblCriteria.Text = "0";
			// 
			// gbRunControl
			// 
			this.gbRunControl.Controls.Add(this.btnStartPause);
			this.gbRunControl.Controls.Add(this.btnCancel);
			this.gbRunControl.Dock = System.Windows.Forms.DockStyle.Left;
			this.gbRunControl.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.gbRunControl.Location = new System.Drawing.Point(0, 0);
			this.gbRunControl.Name = "gbRunControl";
			this.gbRunControl.Size = new System.Drawing.Size(120, 88);
			this.gbRunControl.TabIndex = 0;
			this.gbRunControl.TabStop = false;
			this.gbRunControl.Text = "Run control";
			// 
			// btnStartPause
			// 
			this.btnStartPause.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnStartPause.Location = new System.Drawing.Point(8, 16);
			this.btnStartPause.Name = "btnStartPause";
			this.btnStartPause.Size = new System.Drawing.Size(104, 27);
			this.btnStartPause.TabIndex = 0;
			this.btnStartPause.Text = "&Optimize";
			this.btnStartPause.Click += new System.EventHandler(this.btnStartPause_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Enabled = false;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(8, 52);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(104, 28);
			this.btnCancel.TabIndex = 0;
			this.btnCancel.Text = "&Cancel Optimization";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// panelTop
			// 
			this.panelTop.Controls.Add(this.panelTopCenter);
			this.panelTop.Controls.Add(this.gbRunControl);
			this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelTop.Location = new System.Drawing.Point(0, 0);
			this.panelTop.Name = "panelTop";
			this.panelTop.Size = new System.Drawing.Size(536, 88);
			this.panelTop.TabIndex = 2;
			// 
			// panelTopCenter
			// 
			this.panelTopCenter.Controls.Add(this.gbProgress);
			this.panelTopCenter.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelTopCenter.DockPadding.Left = 8;
			this.panelTopCenter.Location = new System.Drawing.Point(120, 0);
			this.panelTopCenter.Name = "panelTopCenter";
			this.panelTopCenter.Size = new System.Drawing.Size(416, 88);
			this.panelTopCenter.TabIndex = 1;
			// 
			// gbResults
			// 
			this.gbResults.Controls.Add(this.gbPolicy);
			this.gbResults.Controls.Add(this.panelResultsTop);
			this.gbResults.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gbResults.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.gbResults.Location = new System.Drawing.Point(0, 88);
			this.gbResults.Name = "gbResults";
			this.gbResults.Size = new System.Drawing.Size(536, 328);
			this.gbResults.TabIndex = 3;
			this.gbResults.TabStop = false;
			this.gbResults.Text = "Results";
			// 
			// gbPolicy
			// 
			this.gbPolicy.Controls.Add(this.panelPolicyCenter);
			this.gbPolicy.Controls.Add(this.panelPolicyTop);
			this.gbPolicy.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gbPolicy.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.gbPolicy.Location = new System.Drawing.Point(3, 56);
			this.gbPolicy.Name = "gbPolicy";
			this.gbPolicy.Size = new System.Drawing.Size(530, 269);
			this.gbPolicy.TabIndex = 1;
			this.gbPolicy.TabStop = false;
			this.gbPolicy.Text = "Po&licy";
			// 
			// panelPolicyCenter
			// 
			this.panelPolicyCenter.Controls.Add(this.gridTheta);
			this.panelPolicyCenter.Controls.Add(this.lvCustomPolicy);
			this.panelPolicyCenter.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelPolicyCenter.DockPadding.Bottom = 8;
			this.panelPolicyCenter.DockPadding.Left = 8;
			this.panelPolicyCenter.DockPadding.Right = 8;
			this.panelPolicyCenter.DockPadding.Top = 4;
			this.panelPolicyCenter.Location = new System.Drawing.Point(3, 40);
			this.panelPolicyCenter.Name = "panelPolicyCenter";
			this.panelPolicyCenter.Size = new System.Drawing.Size(524, 226);
			this.panelPolicyCenter.TabIndex = 1;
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
			this.gridTheta.GridContextMenu = ((SourceGrid.GridContextMenu)31);
			this.gridTheta.GridScrollPosition = new System.Drawing.Point(0, 0);
			this.gridTheta.Location = new System.Drawing.Point(8, 4);
			this.gridTheta.Name = "gridTheta";
			this.gridTheta.Redraw = true;
			this.gridTheta.Rows = 0;
			this.gridTheta.Size = new System.Drawing.Size(508, 214);
			this.gridTheta.TabIndex = 0;
			this.gridTheta.ToolTipActive = true;
			// 
			// lvCustomPolicy
			// 
			this.lvCustomPolicy.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							 this.chName,
																							 this.chValue});
			this.lvCustomPolicy.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvCustomPolicy.FullRowSelect = true;
			this.lvCustomPolicy.GridLines = true;
			this.lvCustomPolicy.Location = new System.Drawing.Point(8, 4);
			this.lvCustomPolicy.Name = "lvCustomPolicy";
			this.lvCustomPolicy.Size = new System.Drawing.Size(508, 222);
			this.lvCustomPolicy.TabIndex = 0;
			this.lvCustomPolicy.View = System.Windows.Forms.View.Details;
			// 
			// chName
			// 
			this.chName.Text = "Name";
			this.chName.Width = 114;
			// 
			// chValue
			// 
			this.chValue.Text = "Value";
			this.chValue.Width = 299;
			// 
			// panelPolicyTop
			// 
			this.panelPolicyTop.Controls.Add(this.cbPolicy);
			this.panelPolicyTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelPolicyTop.DockPadding.Left = 8;
			this.panelPolicyTop.DockPadding.Right = 8;
			this.panelPolicyTop.Location = new System.Drawing.Point(3, 16);
			this.panelPolicyTop.Name = "panelPolicyTop";
			this.panelPolicyTop.Size = new System.Drawing.Size(524, 24);
			this.panelPolicyTop.TabIndex = 0;
			// 
			// cbPolicy
			// 
			this.cbPolicy.Dock = System.Windows.Forms.DockStyle.Top;
			this.cbPolicy.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbPolicy.Location = new System.Drawing.Point(8, 0);
			this.cbPolicy.Name = "cbPolicy";
			this.cbPolicy.Size = new System.Drawing.Size(508, 21);
			this.cbPolicy.TabIndex = 0;
			this.cbPolicy.SelectedIndexChanged += new System.EventHandler(this.cbPolicy_SelectedIndexChanged);
			// 
			// panelResultsTop
			// 
			this.panelResultsTop.Controls.Add(this.lblSelectedSearches);
			this.panelResultsTop.Controls.Add(this.tbSelectionCriteria);
			this.panelResultsTop.Controls.Add(this.label1);
			this.panelResultsTop.Controls.Add(this.cbSearch);
			this.panelResultsTop.Controls.Add(this.lblSearch);
			this.panelResultsTop.Controls.Add(this.btnAccept);
			this.panelResultsTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelResultsTop.Location = new System.Drawing.Point(3, 16);
			this.panelResultsTop.Name = "panelResultsTop";
			this.panelResultsTop.Size = new System.Drawing.Size(530, 40);
			this.panelResultsTop.TabIndex = 0;
			// 
			// lblSelectedSearches
			// 
			this.lblSelectedSearches.AutoSize = true;
			this.lblSelectedSearches.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblSelectedSearches.Location = new System.Drawing.Point(344, 19);
			this.lblSelectedSearches.Name = "lblSelectedSearches";
			this.lblSelectedSearches.Size = new System.Drawing.Size(108, 16);
			this.lblSelectedSearches.TabIndex = 4;
			this.lblSelectedSearches.Tag = "%1 selected searches";
			this.lblSelectedSearches.Text = " 0 selected searches";
			// 
			// tbSelectionCriteria
			// 
			this.errorProvider.SetIconPadding(this.tbSelectionCriteria, -16);
			this.tbSelectionCriteria.Location = new System.Drawing.Point(256, 16);
			this.tbSelectionCriteria.Name = "tbSelectionCriteria";
			this.tbSelectionCriteria.Size = new System.Drawing.Size(32, 20);
			this.tbSelectionCriteria.TabIndex = 3;
			this.tbSelectionCriteria.Text = "";
			this.tbSelectionCriteria.Leave += new System.EventHandler(this.tbSelectionCriteria_Leave);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Location = new System.Drawing.Point(256, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(91, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = "Selectio&n criteria:";
			// 
			// cbSearch
			// 
			this.cbSearch.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbSearch.Location = new System.Drawing.Point(8, 16);
			this.cbSearch.Name = "cbSearch";
			this.cbSearch.Size = new System.Drawing.Size(240, 21);
			this.cbSearch.TabIndex = 1;
			this.cbSearch.SelectedIndexChanged += new System.EventHandler(this.cbSearch_SelectedIndexChanged);
			// 
			// lblSearch
			// 
			this.lblSearch.AutoSize = true;
			this.lblSearch.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblSearch.Location = new System.Drawing.Point(8, 0);
			this.lblSearch.Name = "lblSearch";
			this.lblSearch.Size = new System.Drawing.Size(43, 16);
			this.lblSearch.TabIndex = 0;
			this.lblSearch.Text = "S&earch:";
			// 
			// btnAccept
			// 
			this.btnAccept.Location = new System.Drawing.Point(288, 17);
			this.btnAccept.Name = "btnAccept";
			this.btnAccept.Size = new System.Drawing.Size(48, 18);
			this.btnAccept.TabIndex = 5;
			this.btnAccept.TabStop = false;
			this.btnAccept.Text = "Accept";
			this.btnAccept.Click += new System.EventHandler(this.btnAccept_Click);
			// 
			// OptimizationForm
			// 
			this.AcceptButton = this.btnAccept;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(536, 416);
			this.ControlBox = false;
			this.Controls.Add(this.gbResults);
			this.Controls.Add(this.panelTop);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OptimizationForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.gbProgress.ResumeLayout(false);
			this.panelProgressTop.ResumeLayout(false);
			this.gbRunControl.ResumeLayout(false);
			this.panelTop.ResumeLayout(false);
			this.panelTopCenter.ResumeLayout(false);
			this.gbResults.ResumeLayout(false);
			this.gbPolicy.ResumeLayout(false);
			this.panelPolicyCenter.ResumeLayout(false);
			this.panelPolicyTop.ResumeLayout(false);
			this.panelResultsTop.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// btnAccept is the form's AcceptButton, so pressing Enter applies the threshold without
		/// leaving the text box.
		/// </summary>
		private void btnAccept_Click(object sender, System.EventArgs e)
		{
			OnSelectionCriteriaTextBoxUpdated();		
		}
	}
}
