/*
 * Holds the uncertain constants chosen for the optimization and turns a uniform probability into a
 * value of each one's distribution. CAssumptions keeps the list and creates entries from
 * candidates by full name. Each CAssumption keeps its distribution parameters in m_Values, whose
 * length and meaning follow the row of s_ParameterNames for the current distribution type. Setters
 * go through the owning optimization's Set, so a real change marks the project changed. Changing
 * the distribution type rebuilds the parameters from the model variable's current value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MathNet.Numerics.Distributions;

namespace Optimize
{
	public class CAssumptions : ISopsAssumptions
	{
		internal COptimizee m_Optimizee;
		internal List<CAssumption> m_List = new List<CAssumption>();

		internal CAssumptions(COptimizee optimizee)
		{
			m_Optimizee = optimizee;
		}

		public ISopsAssumption Add(CCandidate candidate)
		{
			// The assumption is keyed by the candidate's full name; the constructor looks that
			// name up in the model, and COptimizee.Variable throws FormatException if the model
			// has no such variable.
			CAssumption assumption = new CAssumption(this, candidate.FullName);
			m_List.Add(assumption);
			m_Optimizee.m_Owner.SetChanged();
			return assumption;
		}

		public IEnumerator GetEnumerator()
		{
			return m_List.GetEnumerator();
		}
	}

	/// <summary>
	/// An uncertain constant of the model with its probability distribution.
	/// </summary>
	public class CAssumption : ISopsAssumption
	{
		/// <summary>
		/// Parameters with this name start at zero in ResetParameters; all other parameters start
		/// at the variable's value.
		/// </summary>
		const string StandardDeviation = "Standard deviation";

		// Parameter names in the order of SopsDistributionType
		static readonly string[][] s_ParameterNames = new string[][]
		{
			new string[] { "Mean" },
			new string[] { "Value" },
			new string[] { "Mean", StandardDeviation },
			new string[] { "Minimum", "Mode", "Maximum" },
			new string[] { "Mean", StandardDeviation, "Minimum", "Maximum" },
			new string[] { "Minimum", "Maximum" },
		};

		CAssumptions m_Assumptions;
		string m_Name;
		bool m_Active = true;
		SopsSamplingType m_SamplingType = SopsSamplingType.sstInitial;
		SopsDistributionType m_DistributionType = SopsDistributionType.sdtNormal;
		internal double[] m_Values;

		internal CAssumption(CAssumptions assumptions, string name)
		{
			m_Assumptions = assumptions;
			m_Name = name;
			ResetParameters();
		}

		public string Name
		{
			get { return m_Name; }
		}

		public bool Active
		{
			get { return m_Active; }
			set { Owner.Set(ref m_Active, value); }
		}

		public SopsSamplingType SamplingType
		{
			get { return m_SamplingType; }
			set { Owner.Set(ref m_SamplingType, value); }
		}

		public SopsDistributionType DistributionType
		{
			get { return m_DistributionType; }
			set
			{
				// The reset runs only on a real change, so assigning the same type keeps any
				// edited parameter values.
				if (m_DistributionType != value)
				{
					Owner.Set(ref m_DistributionType, value);
					ResetParameters();
				}
			}
		}

		public uint ParameterCount
		{
			get { return (uint)m_Values.Length; }
		}

		public string GetParameterName(uint index)
		{
			return s_ParameterNames[(int)m_DistributionType][index];
		}

		public string GetParameterUnit(uint index)
		{
			// Every parameter shares the unit of the model variable, so index is not used.
			return m_Assumptions.m_Optimizee.Variable(m_Name).Unit;
		}

		public double GetParameterValue(uint index)
		{
			return m_Values[index];
		}

		public void SetParameterValue(uint index, double value)
		{
			Owner.Set(ref m_Values[index], value);
		}

		public void Remove()
		{
			m_Assumptions.m_List.Remove(this);
			Owner.SetChanged();
		}

		CSopsOptimizationClass Owner
		{
			get { return m_Assumptions.m_Optimizee.m_Owner; }
		}

		void ResetParameters()
		{
			// Example: for a variable of value 5 and the row Mean, Standard deviation, the
			// parameters become 5 and 0.
			double value = m_Assumptions.m_Optimizee.Variable(m_Name).Value;
			string[] names = s_ParameterNames[(int)m_DistributionType];
			m_Values = new double[names.Length];
			for (int i = 0; i < names.Length; i++)
				m_Values[i] = names[i] == StandardDeviation ? 0 : value;
		}

		/// <summary>
		/// The value of the distribution at the cumulative probability u (0 &lt; u &lt; 1).
		/// </summary>
		internal double InverseCdf(double u)
		{
			double[] p = m_Values;
			switch (m_DistributionType)
			{
				case SopsDistributionType.sdtExponential:
					// Exponential with mean p[0]: for mean 2 and u = 0.5 this gives 2·ln 2 ≈
					// 1.386.
					return -p[0] * Math.Log(1 - u);
				case SopsDistributionType.sdtNormal:
					// A standard deviation of zero or less gives the mean itself instead of
					// calling InvCDF.
					return p[1] > 0 ? Normal.InvCDF(p[0], p[1], u) : p[0];
				case SopsDistributionType.sdtUniform:
					return p[0] + u * (p[1] - p[0]);
				case SopsDistributionType.sdtTriangular:
				{
					double width = p[2] - p[0];
					// A triangle whose maximum is not above its minimum has no spread, so the mode
					// is returned.
					if (width <= 0)
						return p[1];
					// left is the probability below the mode. For minimum 0, mode 1 and maximum 4
					// it is 0.25, and u = 0.25 gives 0 + sqrt(0.25·4·1) = 1, the mode.
					double left = (p[1] - p[0]) / width;
					if (u < left)
						return p[0] + Math.Sqrt(u * width * (p[1] - p[0]));
					return p[2] - Math.Sqrt((1 - u) * width * (p[2] - p[1]));
				}
				case SopsDistributionType.sdtTruncatedNormal:
				{
					// Without spread or a proper range, the mean is clamped into [minimum,
					// maximum].
					if (p[1] <= 0 || p[3] <= p[2])
						return Math.Min(Math.Max(p[0], p[2]), p[3]);
					double low = Normal.CDF(p[0], p[1], p[2]);
					double high = Normal.CDF(p[0], p[1], p[3]);
					// u is mapped into the band of normal probabilities between the bounds, so the
					// result lies inside them; the final clamp keeps rounding from leaving the
					// range.
					double x = Normal.InvCDF(p[0], p[1], low + u * (high - low));
					return Math.Min(Math.Max(x, p[2]), p[3]);
				}
				default:
					// Any other type returns its first parameter unchanged.
					return p[0];
			}
		}
	}
}
