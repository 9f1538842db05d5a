/*
 * Exposes the model's custom policies, each a named set of constants, as parameters whose Active
 * flag, suggested value and sigma can be edited. Each parameter refers to its model variable by
 * index and reads its name and unit from the model on every call. Edits go through the
 * optimization's Set, so real changes mark the project changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Simulator;

namespace Optimize
{
	/// <summary>
	/// A set of model constants that the optimizer tunes.
	/// </summary>
	public class CCustomPolicy : ISopsCustomPolicy
	{
		string m_Name;
		internal List<CCustomPolicyParameter> m_Parameters = new List<CCustomPolicyParameter>();

		internal CCustomPolicy(COptimizee optimizee, CustomPolicy policy)
		{
			m_Name = policy.Name;
			foreach (int idx in policy.Constants)
				m_Parameters.Add(new CCustomPolicyParameter(optimizee, idx));
		}

		public string Name
		{
			get { return m_Name; }
		}

		public IEnumerable Parameters
		{
			get { return m_Parameters; }
		}
	}

	public class CCustomPolicyParameter : ISopsCustomPolicyParameter
	{
		COptimizee m_Optimizee;
		internal int m_Variable;
		bool m_Active = true;
		double m_SuggestedValue, m_Sigma;

		internal CCustomPolicyParameter(COptimizee optimizee, int variable)
		{
			m_Optimizee = optimizee;
			m_Variable = variable;
			// The suggested value starts at the constant's value in the model; sigma starts at
			// zero.
			m_SuggestedValue = optimizee.m_Model.Variables[variable].Value;
		}

		public string Name
		{
			get { return m_Optimizee.m_Model.Variables[m_Variable].Name; }
		}

		public string Unit
		{
			get { return m_Optimizee.m_Model.Variables[m_Variable].Unit; }
		}

		public string DifferenceUnit
		{
			// Differences are expressed in the variable's own unit.
			get { return Unit; }
		}

		public bool Active
		{
			get { return m_Active; }
			set { m_Optimizee.m_Owner.Set(ref m_Active, value); }
		}

		public double SuggestedValue
		{
			get { return m_SuggestedValue; }
			set { m_Optimizee.m_Owner.Set(ref m_SuggestedValue, value); }
		}

		public double Sigma
		{
			get { return m_Sigma; }
			set { m_Optimizee.m_Owner.Set(ref m_Sigma, value); }
		}
	}
}
