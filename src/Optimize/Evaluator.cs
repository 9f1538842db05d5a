/*
 * Turns the optimizer's vector of policy values into a criterion value by running the model. The
 * constructor copies what it needs from the optimizee: it lays out the vector, records bounds and
 * sigmas, writes custom suggested values into the starting state, and draws all assumption values
 * up front. Evaluate runs the model once per simulation, feeds grid policy values through
 * PolicyValue and assumption draws through SetAssumptions, and averages the results. Start and
 * Clamp give searches their start points and keep each coordinate inside its bounds.
 */
using System;
using System.Collections.Generic;
using MathNet.Numerics.Distributions;
using Simulator;

namespace Optimize
{
	/// <summary>
	/// The criterion of a policy vector: the mean over the simulations of the criterion
	/// variable at the end of the time horizon. The vector holds the theta values of the active
	/// grid policies, then the suggested values of the active custom parameters. The active
	/// assumptions are drawn once, so every evaluation sees the same draws.
	/// </summary>
	class Evaluator
	{
		class GridInfo
		{
			/// <summary>
			/// -1 marks an inactive policy, whose values come from Theta instead of the vector.
			/// </summary>
			public int Offset = -1;
			public double[] Theta;
			public bool IsLimited;
			public double Min, Max;
			public int[] Variables;
			public int[] Counts;
			public double[] First, Step;
		}

		CSopsOptimizationClass m_Owner;
		Model m_Model;
		double m_Horizon, m_Step, m_Resolution;
		int m_Criterion;
		uint m_SimulationCount;
		double[] m_Base;
		Dictionary<int, GridInfo> m_Grids = new Dictionary<int, GridInfo>();
		List<int> m_CustomVariables = new List<int>();
		int m_CustomOffset;
		List<double> m_Suggested = new List<double>();
		List<double> m_Sigma = new List<double>();
		List<double> m_Lower = new List<double>();
		List<double> m_Upper = new List<double>();
		List<int> m_AssumptionVariables = new List<int>();
		List<double[][]> m_Draws = new List<double[][]>();

		public Evaluator(CSopsOptimizationClass owner, COptimizee optimizee)
		{
			m_Owner = owner;
			m_Model = optimizee.m_Model;
			m_Horizon = optimizee.TimeHorizon;
			m_Step = optimizee.TimeStep;
			// A resolution of zero or less falls back to the time step.
			m_Resolution = optimizee.SampleResolution > 0 ? optimizee.SampleResolution : m_Step;
			m_Criterion = m_Model.IndexOf(optimizee.Criteria.FullName);
			// Zero simulations are treated as one, which also keeps the average in Evaluate from
			// dividing by zero.
			m_SimulationCount = Math.Max(optimizee.SimulationCount, 1);
			m_Base = m_Model.InitialValues();

			foreach (CGridPolicy p in optimizee.m_GridPolicies)
			{
				GridInfo g = new GridInfo();
				g.Theta = (double[])p.m_Theta.Clone();
				g.IsLimited = p.IsLimited;
				g.Min = p.Min;
				g.Max = p.Max;
				List<CGridPolicyVariable> used = new List<CGridPolicyVariable>();
				foreach (CGridPolicyVariable v in p.GridVariables)
					if (v.GridPointCount > 0)
						used.Add(v);
				// Axes with no grid points are dropped, matching the theta layout of CGridPolicy.
				g.Variables = used.ConvertAll(v => v.m_Variable).ToArray();
				g.Counts = used.ConvertAll(v => (int)v.GridPointCount).ToArray();
				g.First = used.ConvertAll(v => v.FirstPointValue).ToArray();
				g.Step = used.ConvertAll(v => v.StepValue).ToArray();
				if (p.Active)
				{
					// Example: an active policy with 6 thetas followed by two active custom
					// parameters gives Length 8 and a custom offset of 6.
					g.Offset = m_Suggested.Count;
					foreach (double theta in g.Theta)
						Add(theta, p.Sigma, g.IsLimited ? g.Min : double.MinValue, g.IsLimited ? g.Max : double.MaxValue);
				}
				m_Grids[p.m_Policy.Variable] = g;
			}
			m_CustomOffset = m_Suggested.Count;
			foreach (CCustomPolicy p in optimizee.m_CustomPolicies)
				foreach (CCustomPolicyParameter par in p.m_Parameters)
				{
					// Every custom parameter's suggested value goes into the starting state; for
					// active parameters, Evaluate overwrites it from the vector.
					m_Base[par.m_Variable] = par.SuggestedValue;
					if (par.Active)
					{
						m_CustomVariables.Add(par.m_Variable);
						Add(par.SuggestedValue, par.Sigma, double.MinValue, double.MaxValue);
					}
				}
			DrawAssumptions(optimizee);
		}

		public int Length
		{
			get { return m_Suggested.Count; }
		}

		/// <summary>
		/// The start of a search: the suggested values moved by a normal draw scaled by Sigma.
		/// </summary>
		public double[] Start(Random random)
		{
			double[] x = new double[Length];
			for (int i = 0; i < x.Length; i++)
				x[i] = Clamp(i, m_Suggested[i] + m_Sigma[i] * Normal.Sample(random, 0, 1));
			return x;
		}

		public double Sigma(int i)
		{
			return m_Sigma[i];
		}

		public double Clamp(int i, double value)
		{
			return Math.Min(Math.Max(value, m_Lower[i]), m_Upper[i]);
		}

		public double Evaluate(double[] x)
		{
			double sum = 0;
			for (int s = 0; s < m_SimulationCount; s++)
			{
				m_Owner.CheckRun();
				// Each simulation starts from its own copy of the base state.
				double[] values = (double[])m_Base.Clone();
				for (int i = 0; i < m_CustomVariables.Count; i++)
					values[m_CustomVariables[i]] = x[m_CustomOffset + i];
				// Copied so the lambda holds this simulation's index.
				int sim = s;
				sum += m_Model.Run(values, m_Horizon, m_Step, m_Criterion,
					(v, vals) => PolicyValue(m_Grids[v], vals, x),
					(t, vals) => SetAssumptions(sim, t, vals));
			}
			return sum / m_SimulationCount;
		}

		void Add(double suggested, double sigma, double lower, double upper)
		{
			m_Suggested.Add(suggested);
			m_Sigma.Add(sigma);
			m_Lower.Add(lower);
			m_Upper.Add(upper);
		}

		/// <summary>
		/// Draws each active assumption for each simulation: once (sstInitial) or once every
		/// sample resolution (sstSeries); Latin hypercube puts each simulation into its own
		/// stratum of the probability.
		/// </summary>
		void DrawAssumptions(COptimizee optimizee)
		{
			// Seeded from RandomSeed, so the same seed gives the same draws.
			Random random = new Random((int)optimizee.RandomSeed);
			int n = (int)m_SimulationCount;
			foreach (CAssumption a in optimizee.m_Assumptions)
			{
				if (!a.Active)
					continue;
				int periods = a.SamplingType == SopsSamplingType.sstSeries
					? (int)Math.Floor(m_Horizon / m_Resolution + 1e-9) + 1 : 1;
				double[][] draws = new double[n][];
				for (int s = 0; s < n; s++)
					draws[s] = new double[periods];
				for (int p = 0; p < periods; p++)
				{
					int[] strata = new int[n];
					for (int s = 0; s < n; s++)
						strata[s] = s;
					// Fisher–Yates shuffle, which hands the strata to simulations in random order;
					// it draws from the generator whichever generator type is chosen.
					for (int s = n - 1; s > 0; s--)
					{
						int j = random.Next(s + 1);
						int tmp = strata[s];
						strata[s] = strata[j];
						strata[j] = tmp;
					}
					for (int s = 0; s < n; s++)
					{
						double u = optimizee.RandomType == SopsRandomNumberGeneratorType.LHC
							? (strata[s] + random.NextDouble()) / n : random.NextDouble();
						// The clamp keeps u away from 0 and 1, where the inverse distribution
						// functions become infinite.
						draws[s][p] = a.InverseCdf(Math.Min(Math.Max(u, 1e-12), 1 - 1e-12));
					}
				}
				m_AssumptionVariables.Add(m_Model.IndexOf(a.Name));
				m_Draws.Add(draws);
			}
		}

		void SetAssumptions(int sim, double time, double[] values)
		{
			// Example: start 0, resolution 2 and time 5 give period 2. Past the last period, the
			// last draw is used; initial sampling has one period, so it always uses that draw.
			int period = (int)Math.Floor((time - m_Model.StartTime) / m_Resolution + 1e-9);
			for (int a = 0; a < m_Draws.Count; a++)
			{
				double[] draws = m_Draws[a][sim];
				values[m_AssumptionVariables[a]] = draws[Math.Min(period, draws.Length - 1)];
			}
		}

		/// <summary>
		/// Multilinear interpolation of the theta grid at the current values of its variables,
		/// clamped to the grid, then to the policy's limits.
		/// </summary>
		static double PolicyValue(GridInfo g, double[] values, double[] x)
		{
			int dims = g.Counts.Length;
			if (dims == 0)
				return 0;
			// Active policies read thetas from the vector at their offset; inactive ones read from
			// their own copy at offset 0.
			double[] theta = g.Offset >= 0 ? x : g.Theta;
			int offset = Math.Max(g.Offset, 0);
			int[] low = new int[dims];
			double[] frac = new double[dims];
			for (int d = 0; d < dims; d++)
			{
				double pos = g.Step[d] != 0 ? (values[g.Variables[d]] - g.First[d]) / g.Step[d] : 0;
				// Values outside the grid are held at its edge points.
				pos = Math.Min(Math.Max(pos, 0), g.Counts[d] - 1);
				// low is at most count − 2, so low + 1 is still a grid point. Example: first 0,
				// step 10, count 3 and value 25 give pos 2.5, clamped to 2, so low is 1 and frac
				// 1, and all weight falls on the last point.
				low[d] = Math.Min((int)Math.Floor(pos), Math.Max(g.Counts[d] - 2, 0));
				frac[d] = pos - low[d];
			}
			double result = 0;
			for (int corner = 0; corner < (1 << dims); corner++)
			{
				double weight = 1;
				int idx = 0;
				for (int d = 0; d < dims; d++)
				{
					int bit = (corner >> d) & 1;
					weight *= bit == 1 ? frac[d] : 1 - frac[d];
					// Row-major index with the first axis slowest, as in CGridPolicy.
					idx = idx * g.Counts[d] + low[d] + bit;
				}
				// Corners of zero weight are skipped. For an axis with one point frac is 0, so its
				// upper corner, which lies outside the grid, is never read.
				if (weight != 0)
					result += weight * theta[offset + idx];
			}
			return g.IsLimited ? Math.Min(Math.Max(result, g.Min), g.Max) : result;
		}
	}
}
