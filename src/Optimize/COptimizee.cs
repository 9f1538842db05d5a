/*
 * Builds the optimizer's view of a loaded simulation model and holds the run settings. The
 * constructor takes default times from the model and sorts every variable into a candidate tree:
 * constants go to the assumption tree, levels and all other kinds (as auxiliaries) to the criteria
 * tree. It also wraps each grid and custom policy. Setters pass through the owning optimization's
 * Set, while the project loader writes the internal fields directly. Variable resolves names to
 * model variables for the other classes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Simulator;

namespace Optimize
{
	/// <summary>
	/// The simulation model as the optimizer sees it: run settings, candidates, assumptions
	/// and policies.
	/// </summary>
	public class COptimizee : ISopsOptimizee
	{
		internal CSopsOptimizationClass m_Owner;
		internal Model m_Model;
		/// <summary>
		/// Evaluator treats a count of zero as one.
		/// </summary>
		internal uint m_SimulationCount = 1;
		internal uint m_RandomSeed;
		internal SopsRandomNumberGeneratorType m_RandomType = SopsRandomNumberGeneratorType.MC;
		internal double m_SampleResolution;
		internal double m_TimeHorizon;
		internal double m_TimeStep;
		internal CCandidate m_Criteria;
		internal List<CCandidate> m_CriteriaCandidates = new List<CCandidate>();
		internal List<CCandidate> m_AssumptionCandidates = new List<CCandidate>();
		internal CAssumptions m_Assumptions;
		internal List<CGridPolicy> m_GridPolicies = new List<CGridPolicy>();
		internal List<CCustomPolicy> m_CustomPolicies = new List<CCustomPolicy>();

		internal COptimizee(CSopsOptimizationClass owner, Model model)
		{
			m_Owner = owner;
			m_Model = model;
			m_Assumptions = new CAssumptions(this);
			// The horizon is a duration, not an end time: a model running from 2 to 12 gives 10.
			m_TimeHorizon = model.StopTime - model.StartTime;
			m_TimeStep = model.TimeStep;
			// Assumption sampling defaults to once every time step.
			m_SampleResolution = model.TimeStep;
			for (int i = 0; i < model.Variables.Count; i++)
			{
				Variable v = model.Variables[i];
				if (v.Kind == VariableKind.Constant)
					CCandidate.Add(m_AssumptionCandidates, v.Name, v.Unit, SopsCandidateType.Constant);
				else
					CCandidate.Add(m_CriteriaCandidates, v.Name, v.Unit,
						v.Kind == VariableKind.Level ? SopsCandidateType.Level : SopsCandidateType.Auxiliary);
			}
			foreach (Policy p in model.Policies)
				m_GridPolicies.Add(new CGridPolicy(this, p));
			foreach (CustomPolicy p in model.CustomPolicies)
				m_CustomPolicies.Add(new CCustomPolicy(this, p));
		}

		public uint SimulationCount
		{
			get { return m_SimulationCount; }
			set { m_Owner.Set(ref m_SimulationCount, value); }
		}

		public uint RandomSeed
		{
			get { return m_RandomSeed; }
			set { m_Owner.Set(ref m_RandomSeed, value); }
		}

		public SopsRandomNumberGeneratorType RandomType
		{
			get { return m_RandomType; }
			set { m_Owner.Set(ref m_RandomType, value); }
		}

		public double SampleResolution
		{
			get { return m_SampleResolution; }
			set { m_Owner.Set(ref m_SampleResolution, value); }
		}

		public double TimeHorizon
		{
			get { return m_TimeHorizon; }
			set { m_Owner.Set(ref m_TimeHorizon, value); }
		}

		public double TimeStep
		{
			get { return m_TimeStep; }
			set { m_Owner.Set(ref m_TimeStep, value); }
		}

		public string TimeUnit
		{
			get { return m_Model.TimeUnit; }
		}

		public CCandidate Criteria
		{
			get { return m_Criteria; }
			// Compared with the default equality comparer, which for CCandidate compares
			// references.
			set { m_Owner.Set(ref m_Criteria, value); }
		}

		public uint CriteriaCandidateCount
		{
			get { return (uint)m_CriteriaCandidates.Count; }
		}

		public ISopsCandidate GetCriteriaCandidate(int index)
		{
			return m_CriteriaCandidates[index];
		}

		public uint AssumptionCandidateCount
		{
			get { return (uint)m_AssumptionCandidates.Count; }
		}

		public ISopsCandidate GetAssumptionCandidate(int index)
		{
			return m_AssumptionCandidates[index];
		}

		public ISopsAssumptions Assumptions
		{
			get { return m_Assumptions; }
		}

		public IEnumerable GridPolicies
		{
			get { return m_GridPolicies; }
		}

		public IEnumerable CustomPolicies
		{
			get { return m_CustomPolicies; }
		}

		internal Variable Variable(string name)
		{
			int idx = m_Model.IndexOf(name);
			// The project loader turns this FormatException into an error naming the file and
			// line.
			if (idx < 0)
				throw new FormatException("The model has no variable '" + name + "'.");
			return m_Model.Variables[idx];
		}
	}
}
