/*
 * Holds the whole optimization: search and optimizer settings, the optimizee built from the model,
 * the results of searches, and their storage in a tab-separated project file. Property setters and
 * child objects report edits through Set and SetChanged, which raise HasChanged and OnChanged.
 * InitNew loads a model and resets everything. Load calls InitNew, then replays the project file
 * line by line, so each keyword fills or extends state set up by earlier lines. Save writes those
 * lines in the same order, and both Load and Save clear HasChanged at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Simulator;

namespace Optimize
{
	/// <summary>
	/// The optimization: its settings, the model (optimizee), the run and its results, and
	/// the project file that holds them.
	/// </summary>
	public partial class CSopsOptimizationClass : CSopsOptimization
	{
		/// <summary>
		/// Must be the first line of a project file; Load rejects files without it.
		/// </summary>
		const string FileHeader = "SOPS project 1";
		/// <summary>
		/// Numbers are written and read with the invariant culture, so files parse the same under
		/// any locale.
		/// </summary>
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		string m_Path = "";
		string m_SimulationPath = "";
		bool m_HasChanged;
		COptimizee m_Optimizee;
		uint m_SearchCount = 1;
		uint m_SearchSeed;
		SopsOptimizerType m_OptimizerType = SopsOptimizerType.GradientMethod;
		uint m_MaxIterationCount = 100;
		double m_Accuracy = 0.0001;
		EclicticOptimizerSettings m_Eclectic = new EclicticOptimizerSettings();
		List<double> m_CriteriaResults = new List<double>();
		List<CResultGridPolicy> m_ResultGridPolicies = new List<CResultGridPolicy>();
		List<CResultCustomPolicy> m_ResultCustomPolicies = new List<CResultCustomPolicy>();

		public event SopsChangedEventHandler OnChanged;
		public event SopsProgressEventHandler OnProgress;
		public event SopsCompletedEventHandler OnCompleted;

		public CSopsOptimizationClass()
		{
			// Editing the optimizer settings through CopyFrom therefore marks the project changed.
			m_Eclectic.Changed = new SopsChangedEventHandler(SetChanged);
		}

		#region Settings
		public ISopsOptimizee Optimizee
		{
			get { return m_Optimizee; }
		}

		public uint SearchCount
		{
			get { return m_SearchCount; }
			set { Set(ref m_SearchCount, value); }
		}

		public uint SearchSeed
		{
			get { return m_SearchSeed; }
			set { Set(ref m_SearchSeed, value); }
		}

		public SopsOptimizerType OptimizerType
		{
			get { return m_OptimizerType; }
			set { Set(ref m_OptimizerType, value); }
		}

		public uint MaxIterationCount
		{
			get { return m_MaxIterationCount; }
			set { Set(ref m_MaxIterationCount, value); }
		}

		public double Accuracy
		{
			get { return m_Accuracy; }
			set { Set(ref m_Accuracy, value); }
		}

		public object GetOptimizerSettings()
		{
			return m_Eclectic;
		}

		public string Path
		{
			get { return m_Path; }
		}

		public string SimulationPath
		{
			get { return m_SimulationPath; }
		}

		public bool HasChanged
		{
			get { return m_HasChanged; }
		}

		internal void Set<T>(ref T field, T value)
		{
			// Example: setting SearchCount from 1 to 1 raises nothing; setting it from 1 to 3
			// stores 3 and raises OnChanged.
			if (!EqualityComparer<T>.Default.Equals(field, value))
			{
				field = value;
				SetChanged();
			}
		}

		internal void SetChanged()
		{
			m_HasChanged = true;
			// Marks the project changed unconditionally, for callers that changed lists rather
			// than a single field.
			if (OnChanged != null)
				OnChanged();
		}
		#endregion

		#region Results
		public uint CompletedSearchCount
		{
			// Each completed search adds one criterion result, so their count is the number of
			// searches done.
			get { return (uint)m_CriteriaResults.Count; }
		}

		public double GetCriteriaResult(uint searchIdx)
		{
			return m_CriteriaResults[(int)searchIdx];
		}

		public IEnumerable ResultGridPolicies
		{
			get { return m_ResultGridPolicies; }
		}

		public IEnumerable ResultCustomPolicies
		{
			get { return m_ResultCustomPolicies; }
		}

		public string CriteriaUnit
		{
			// Empty when no model is loaded or no criterion is chosen.
			get { return m_Optimizee != null && m_Optimizee.Criteria != null ? m_Optimizee.Criteria.Unit : ""; }
		}

		public string CriteriaDifferenceUnit
		{
			get { return CriteriaUnit; }
		}
		#endregion

		#region Project file
		/// <summary>
		/// Starts a new optimization of the model file modelPath with default settings.
		/// </summary>
		public void InitNew(string modelPath)
		{
			// The model is loaded before any field is replaced, so a failing load leaves the
			// previous optimization in place.
			Model model = Model.Load(modelPath);
			m_Optimizee = new COptimizee(this, model);
			// Stored as a full path, which Save writes as it is.
			m_SimulationPath = System.IO.Path.GetFullPath(modelPath);
			m_Path = "";
			m_CriteriaResults.Clear();
			m_ResultGridPolicies.Clear();
			m_ResultCustomPolicies.Clear();
			// A fresh optimization counts as unchanged until it is edited.
			m_HasChanged = false;
		}

		public void Save(string projectPath)
		{
			using (StreamWriter w = new StreamWriter(projectPath))
			{
				w.WriteLine(FileHeader);
				// The model line must come second, as Load checks.
				Line(w, "model", m_SimulationPath);
				Line(w, "search", m_SearchCount, m_SearchSeed, m_OptimizerType, m_MaxIterationCount, m_Accuracy);
				EclicticOptimizerSettings e = m_Eclectic;
				Line(w, "eclectic", e.ParentCount, e.AutomaticParentCount, e.SamePart, e.ExtPart, e.CombPart, e.BestvPart, e.PCross);
				COptimizee o = m_Optimizee;
				Line(w, "simulation", o.m_SimulationCount, o.m_RandomSeed, o.m_RandomType, o.m_SampleResolution, o.m_TimeHorizon, o.m_TimeStep);
				// The criterion is written by its full name and resolved again on load.
				if (o.Criteria != null)
					Line(w, "criterion", o.Criteria.FullName);
				foreach (CAssumption a in o.m_Assumptions)
					Line(w, "assumption", a.Name, a.Active, a.SamplingType, a.DistributionType, a.m_Values);
				foreach (CGridPolicy p in o.m_GridPolicies)
				{
					Line(w, "gridpolicy", p.Name, p.Active, p.Min, p.Max, p.Sigma);
					// Variable lines follow their policy's line, and Load assigns them to its axes
					// in order. The theta line must come after them so its length matches the
					// resized array.
					WriteVariables(w, p.GridVariables);
					Line(w, "theta", p.m_Theta);
				}
				foreach (CCustomPolicy p in o.m_CustomPolicies)
					foreach (CCustomPolicyParameter par in p.m_Parameters)
						Line(w, "customparameter", p.Name, par.Name, par.Active, par.SuggestedValue, par.Sigma);
				foreach (double criterion in m_CriteriaResults)
					Line(w, "result", criterion);
				foreach (CResultGridPolicy p in m_ResultGridPolicies)
				{
					Line(w, "resultgrid", p.Name);
					// Result grids carry their own snapshot axes, written the same way and read
					// back into the snapshot.
					WriteVariables(w, (CGridPolicyVariables)p.Variables);
					foreach (double[] theta in p.m_Values)
						Line(w, "resulttheta", theta);
				}
				foreach (CResultCustomPolicy p in m_ResultCustomPolicies)
				{
					Line(w, "resultcustom", p.Name);
					foreach (CResultCustomPolicyParameter par in p.m_Parameters)
						Line(w, "resultparameter", par.Name, par.Active, par.m_Values.ToArray());
				}
			}
			m_Path = System.IO.Path.GetFullPath(projectPath);
			m_HasChanged = false;
		}

		public void Load(string projectPath)
		{
			string[] lines = File.ReadAllLines(projectPath);
			if (lines.Length < 2 || lines[0] != FileHeader || !lines[1].StartsWith("model\t"))
				throw new FormatException("'" + projectPath + "' is no SOPS project file.");
			// Skips "model" and its tab, six characters.
			string modelPath = lines[1].Substring(6);
			// A relative model path is taken from the project's folder; Path.Combine returns an
			// absolute path unchanged. InitNew also clears the old results, so loading never
			// appends to them.
			InitNew(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(projectPath)), modelPath));
			COptimizee o = m_Optimizee;
			CGridPolicy grid = null;
			CGridPolicyVariables variables = null;
			int variableIdx = 0;
			CResultGridPolicy resultGrid = null;
			CResultCustomPolicy resultCustom = null;
			for (int n = 2; n < lines.Length; n++)
			{
				string[] f = lines[n].Split('\t');
				try
				{
					switch (f[0])
					{
						case "search":
							m_SearchCount = Uint(f[1]);
							m_SearchSeed = Uint(f[2]);
							m_OptimizerType = (SopsOptimizerType)Uint(f[3]);
							m_MaxIterationCount = Uint(f[4]);
							m_Accuracy = Double(f[5]);
							break;
						case "eclectic":
							m_Eclectic.ParentCount = Uint(f[1]);
							// Booleans are stored as 1 and 0; any other text reads as false.
							m_Eclectic.AutomaticParentCount = f[2] == "1";
							m_Eclectic.SamePart = Double(f[3]);
							m_Eclectic.ExtPart = Double(f[4]);
							m_Eclectic.CombPart = Double(f[5]);
							m_Eclectic.BestvPart = Double(f[6]);
							m_Eclectic.PCross = Double(f[7]);
							break;
						case "simulation":
							o.m_SimulationCount = Uint(f[1]);
							o.m_RandomSeed = Uint(f[2]);
							o.m_RandomType = (SopsRandomNumberGeneratorType)Uint(f[3]);
							o.m_SampleResolution = Double(f[4]);
							o.m_TimeHorizon = Double(f[5]);
							o.m_TimeStep = Double(f[6]);
							break;
						case "criterion":
							// Only non-folder candidates match, by full name.
							o.m_Criteria = CCandidate.Find(o.m_CriteriaCandidates, f[1]);
							if (o.m_Criteria == null)
								throw new FormatException("the model has no criterion '" + f[1] + "'");
							break;
						case "assumption":
							// The name is checked against the model first, so a missing variable
							// becomes a line error.
							CAssumption a = new CAssumption(o.m_Assumptions, o.Variable(f[1]).Name);
							a.Active = f[2] == "1";
							a.SamplingType = (SopsSamplingType)Uint(f[3]);
							// The distribution type is set before the values, because setting it
							// rebuilds m_Values with the parameter count that the values on this
							// line must match.
							a.DistributionType = (SopsDistributionType)Uint(f[4]);
							a.m_Values = Doubles(f, 5, (int)a.ParameterCount);
							// Added straight to the list rather than through CAssumptions.Add,
							// which needs a candidate and marks the project changed.
							o.m_Assumptions.m_List.Add(a);
							break;
						case "gridpolicy":
							grid = o.m_GridPolicies.Find(p => p.Name == f[1]);
							if (grid == null)
								throw new FormatException("the model has no grid policy '" + f[1] + "'");
							grid.Active = f[2] == "1";
							grid.Min = Double(f[3]);
							grid.Max = Double(f[4]);
							grid.Sigma = Double(f[5]);
							// The variable lines that follow fill this policy's axes in order.
							variables = grid.GridVariables;
							variableIdx = 0;
							break;
						case "variable":
							// Setting the count resizes the theta array of a live policy. The
							// first point and step go to the fields because the same case fills
							// result snapshots, whose policy is null.
							CGridPolicyVariable v = (CGridPolicyVariable)variables[variableIdx++];
							v.GridPointCount = Uint(f[1]);
							v.m_FirstPointValue = Double(f[2]);
							v.m_StepValue = Double(f[3]);
							break;
						case "theta":
							// Requires exactly as many values as the resized grid has points.
							grid.m_Theta = Doubles(f, 1, grid.m_Theta.Length);
							break;
						case "customparameter":
							CCustomPolicyParameter par = o.m_CustomPolicies.Find(p => p.Name == f[1]).m_Parameters.Find(p => p.Name == f[2]);
							par.Active = f[3] == "1";
							par.SuggestedValue = Double(f[4]);
							par.Sigma = Double(f[5]);
							break;
						case "result":
							m_CriteriaResults.Add(Double(f[1]));
							break;
						case "resultgrid":
							// The snapshot starts from the model's current axes and is then
							// overwritten by the variable lines that follow.
							resultGrid = new CResultGridPolicy(f[1], o.m_GridPolicies.Find(p => p.Name == f[1]).GridVariables.Snapshot());
							m_ResultGridPolicies.Add(resultGrid);
							variables = (CGridPolicyVariables)resultGrid.Variables;
							variableIdx = 0;
							break;
						case "resulttheta":
							// Any number of values is accepted here.
							resultGrid.m_Values.Add(Doubles(f, 1, f.Length - 1));
							break;
						case "resultcustom":
							resultCustom = new CResultCustomPolicy(f[1]);
							m_ResultCustomPolicies.Add(resultCustom);
							break;
						case "resultparameter":
							// The unit comes from the model, not from the file.
							CResultCustomPolicyParameter rp = new CResultCustomPolicyParameter(f[1], o.Variable(f[1]).Unit, f[2] == "1");
							rp.m_Values.AddRange(Doubles(f, 3, f.Length - 3));
							resultCustom.m_Parameters.Add(rp);
							break;
						default:
							throw new FormatException("unknown entry '" + f[0] + "'");
					}
				}
				catch (Exception e)
				{
					// Only parse and lookup failures are wrapped; other exceptions pass through
					// unchanged.
					if (!(e is FormatException || e is NullReferenceException || e is IndexOutOfRangeException
						|| e is ArgumentOutOfRangeException || e is OverflowException))
						throw;
					// n is zero based, so n + 1 is the line number in the file.
					throw new FormatException(projectPath + ", line " + (n + 1) + ": " + e.Message, e);
				}
			}
			// The setters used while loading raised changes, so the flag is cleared afterwards.
			m_Path = System.IO.Path.GetFullPath(projectPath);
			m_HasChanged = false;
		}

		static void WriteVariables(TextWriter w, CGridPolicyVariables variables)
		{
			foreach (CGridPolicyVariable v in variables)
				Line(w, "variable", v.GridPointCount, v.FirstPointValue, v.StepValue);
		}

		static void Line(TextWriter w, params object[] fields)
		{
			List<string> text = new List<string>();
			foreach (object field in fields)
			{
				// Example: the fields "assumption", "x", true, an enum of value 2, 1.5 and {0.5,
				// 2} become the tab-separated line assumption, x, 1, 2, 1.5, 0.5, 2.
				if (field is double[])
					foreach (double d in (double[])field)
						text.Add(d.ToString("R", Inv));
				else if (field is double)
					text.Add(((double)field).ToString("R", Inv));
				else if (field is bool)
					text.Add((bool)field ? "1" : "0");
				else if (field is Enum)
					text.Add(Convert.ToInt32(field).ToString(Inv));
				else
					text.Add(Convert.ToString(field, Inv));
			}
			w.WriteLine(string.Join("\t", text.ToArray()));
		}

		static uint Uint(string text)
		{
			return uint.Parse(text, Inv);
		}

		static double Double(string text)
		{
			return double.Parse(text, NumberStyles.Float, Inv);
		}

		static double[] Doubles(string[] fields, int first, int count)
		{
			// Example: a theta line for 6 points must have exactly 7 fields, with the values
			// starting at index first = 1.
			if (fields.Length != first + count)
				throw new FormatException(count + " values expected");
			double[] values = new double[count];
			for (int i = 0; i < count; i++)
				values[i] = Double(fields[first + i]);
			return values;
		}
		#endregion
	}
}
