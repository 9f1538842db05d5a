/*
 * Holds the results of finished searches for grid and custom policies. Code in this assembly fills
 * the internal value lists, one entry per search. Public getters read an entry by search index, so
 * the lists must be filled in search order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Optimize
{
	/// <summary>
	/// The best theta values of one grid policy, one set a search.
	/// </summary>
	public class CResultGridPolicy
	{
		string m_Name;
		CGridPolicyVariables m_Variables;
		/// <summary>
		/// One array per search, in search order, holding that search's theta values by element
		/// index.
		/// </summary>
		internal List<double[]> m_Values = new List<double[]>();

		internal CResultGridPolicy(string name, CGridPolicyVariables variables)
		{
			m_Name = name;
			m_Variables = variables;
		}

		public string Name
		{
			get { return m_Name; }
		}

		public ISopsGridPolicyVariables Variables
		{
			get { return m_Variables; }
		}

		/// <summary>
		/// Reads search first, then element. For searchIdx 1 and elementIdx 2 it returns
		/// m_Values[1][2]. An index out of range throws from the list or array indexer.
		/// </summary>
		public double GetResultThetaValue(uint searchIdx, uint elementIdx)
		{
			return m_Values[(int)searchIdx][elementIdx];
		}
	}

	public class CResultCustomPolicy
	{
		string m_Name;
		/// <summary>
		/// Exposed through Parameters as a non-generic IEnumerable, so readers cast each item to
		/// CResultCustomPolicyParameter.
		/// </summary>
		internal List<CResultCustomPolicyParameter> m_Parameters = new List<CResultCustomPolicyParameter>();

		internal CResultCustomPolicy(string name)
		{
			m_Name = name;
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

	/// <summary>
	/// The best value of one custom policy parameter, one a search.
	/// </summary>
	public class CResultCustomPolicyParameter
	{
		string m_Name, m_Unit;
		bool m_Active;
		/// <summary>
		/// One best value per search, indexed by search number.
		/// </summary>
		internal List<double> m_Values = new List<double>();

		internal CResultCustomPolicyParameter(string name, string unit, bool active)
		{
			m_Name = name;
			m_Unit = unit;
			m_Active = active;
		}

		public string Name
		{
			get { return m_Name; }
		}

		public string Unit
		{
			get { return m_Unit; }
		}

		/// <summary>
		/// Returns the same unit as Unit.
		/// </summary>
		public string DifferenceUnit
		{
			get { return m_Unit; }
		}

		public bool Active
		{
			get { return m_Active; }
		}

		public double GetResultValue(uint searchIdx)
		{
			return m_Values[(int)searchIdx];
		}
	}
}
