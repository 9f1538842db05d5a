/*
 * Represents policies whose value comes from a table of theta values over a grid of other model
 * variables, and keeps that table consistent as grid sizes change. CGridPolicy owns the theta
 * array, CGridPolicyVariables holds one axis per model axis, and ElementCount gives the array's
 * length. Changing an axis's grid point count calls back into Resize, which moves the surviving
 * values into a new array and marks the project changed. Snapshot makes detached copies of the
 * axes; these resolve the model themselves and no longer resize any policy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Simulator;

namespace Optimize
{
	/// <summary>
	/// A policy variable whose value is read from a grid of theta values over other model
	/// variables; the first variable varies slowest.
	/// </summary>
	public class CGridPolicy : ISopsGridPolicy
	{
		/// <summary>
		/// Value returned by MaxGridPointCount.
		/// </summary>
		internal const uint MaxGridPoints = 1000;

		internal COptimizee m_Optimizee;
		internal Policy m_Policy;
		bool m_Active = true;
		double m_Min, m_Max, m_Sigma;
		CGridPolicyVariables m_Variables;
		internal double[] m_Theta;

		internal CGridPolicy(COptimizee optimizee, Policy policy)
		{
			m_Optimizee = optimizee;
			m_Policy = policy;
			m_Min = policy.Min;
			m_Max = policy.Max;
			m_Variables = new CGridPolicyVariables(this, policy.Axes);
			// One theta per grid point, all zero to start; a grid whose counts are all zero gives
			// an empty array.
			m_Theta = new double[m_Variables.ElementCount()];
		}

		public string Name
		{
			get { return m_Optimizee.m_Model.Variables[m_Policy.Variable].Name; }
		}

		public string Unit
		{
			get { return m_Optimizee.m_Model.Variables[m_Policy.Variable].Unit; }
		}

		public string DifferenceUnit
		{
			get { return Unit; }
		}

		public bool Active
		{
			get { return m_Active; }
			set { m_Optimizee.m_Owner.Set(ref m_Active, value); }
		}

		public bool IsLimited
		{
			get { return m_Policy.IsLimited; }
		}

		public double Min
		{
			get { return m_Min; }
			set { m_Optimizee.m_Owner.Set(ref m_Min, value); }
		}

		public double Max
		{
			get { return m_Max; }
			set { m_Optimizee.m_Owner.Set(ref m_Max, value); }
		}

		public double Sigma
		{
			get { return m_Sigma; }
			set { m_Optimizee.m_Owner.Set(ref m_Sigma, value); }
		}

		public uint MaxGridPointCount
		{
			get { return MaxGridPoints; }
		}

		public ISopsGridPolicyVariables Variables
		{
			get { return m_Variables; }
		}

		internal CGridPolicyVariables GridVariables
		{
			get { return m_Variables; }
		}

		public double GetThetaValue(int index)
		{
			return m_Theta[index];
		}

		public void SetThetaValue(int index, double value)
		{
			m_Optimizee.m_Owner.Set(ref m_Theta[index], value);
		}

		/// <summary>
		/// Keeps a value inside the limits where the policy has them.
		/// </summary>
		internal double Limit(double value)
		{
			return IsLimited ? Math.Min(Math.Max(value, m_Min), m_Max) : value;
		}

		/// <summary>
		/// Re-forms the theta values after the grid point count of one variable changed from
		/// oldCount; the values at the grid points that stay are kept.
		/// </summary>
		internal void Resize(CGridPolicyVariable changed, uint oldCount)
		{
			List<uint> counts = new List<uint>();
			List<uint> oldCounts = new List<uint>();
			foreach (CGridPolicyVariable v in m_Variables)
			{
				// The changed axis is taken with its count before the change; every other axis
				// kept its count.
				uint old = v == changed ? oldCount : v.GridPointCount;
				// Axes with no points before or after take no part in the layout, matching
				// ElementCount.
				if (v.GridPointCount > 0 || old > 0)
				{
					counts.Add(v.GridPointCount);
					oldCounts.Add(old);
				}
			}
			double[] theta = new double[m_Variables.ElementCount()];
			for (int newIdx = 0; newIdx < theta.Length; newIdx++)
			{
				// Multi-index of the new element, then its place in the old grid
				int rest = newIdx, oldIdx = 0, oldStride = 1;
				bool kept = true;
				// Walks from the last axis, which varies fastest. Example: counts change from 2×3
				// to 2×4. New index 5 is (1,1), found at old index 1 + 1·3 = 4. New index 7 is
				// (1,3) and stays zero, because 3 is not below the old count 3.
				for (int d = counts.Count - 1; d >= 0; d--)
				{
					int i = counts[d] > 0 ? rest % (int)counts[d] : 0;
					if (counts[d] > 0)
						rest /= (int)counts[d];
					// An axis that had no points before keeps only the slice at its first point;
					// the other slices start at zero.
					if (oldCounts[d] == 0)
					{
						kept = kept && i == 0;
						continue;
					}
					kept = kept && i < oldCounts[d];
					oldIdx += i * oldStride;
					oldStride *= (int)oldCounts[d];
				}
				// Elements that are not kept remain zero.
				if (kept && oldIdx < m_Theta.Length)
					theta[newIdx] = m_Theta[oldIdx];
			}
			m_Theta = theta;
			m_Optimizee.m_Owner.SetChanged();
		}
	}

	public class CGridPolicyVariables : ISopsGridPolicyVariables
	{
		List<CGridPolicyVariable> m_List = new List<CGridPolicyVariable>();

		internal CGridPolicyVariables(CGridPolicy policy, List<PolicyAxis> axes)
		{
			foreach (PolicyAxis axis in axes)
				m_List.Add(new CGridPolicyVariable(policy, axis));
		}

		/// <summary>
		/// A copy that no longer follows the policy, kept with the results of a run.
		/// </summary>
		internal CGridPolicyVariables Snapshot()
		{
			// MemberwiseClone alone would share the list, so the list is replaced by one of
			// detached copies.
			CGridPolicyVariables copy = (CGridPolicyVariables)MemberwiseClone();
			copy.m_List = m_List.ConvertAll(v => v.Snapshot());
			return copy;
		}

		public int Count
		{
			get { return m_List.Count; }
		}

		public ISopsGridPolicyVariable this[int index]
		{
			get { return m_List[index]; }
		}

		public IEnumerator GetEnumerator()
		{
			return m_List.GetEnumerator();
		}

		/// <summary>
		/// Number of theta values: the product of the non-zero grid point counts.
		/// </summary>
		internal int ElementCount()
		{
			// Example: counts 3, 0 and 4 give 12; if all counts are zero the result is 0.
			int count = 0;
			foreach (CGridPolicyVariable v in m_List)
				if (v.GridPointCount > 0)
					count = count == 0 ? (int)v.GridPointCount : count * (int)v.GridPointCount;
			return count;
		}
	}

	public class CGridPolicyVariable : ISopsGridPolicyVariable
	{
		CGridPolicy m_Policy;
		internal int m_Variable;
		internal uint m_GridPointCount;
		internal double m_FirstPointValue, m_StepValue;

		internal CGridPolicyVariable(CGridPolicy policy, PolicyAxis axis)
		{
			m_Policy = policy;
			m_Variable = axis.Variable;
			m_GridPointCount = axis.Count;
			m_FirstPointValue = axis.First;
			m_StepValue = axis.Step;
		}

		internal CGridPolicyVariable Snapshot()
		{
			CGridPolicyVariable copy = (CGridPolicyVariable)MemberwiseClone();
			// The model is stored directly so Name and units still resolve once the policy is
			// dropped; without a policy, later count changes resize nothing.
			copy.m_Model = Model;
			copy.m_Policy = null;
			return copy;
		}

		public string Name
		{
			get { return Model.Variables[m_Variable].Name; }
		}

		public uint GridPointCount
		{
			get { return m_GridPointCount; }
			set
			{
				// The count is not set through Set. Resize raises the change instead, and only
				// when the count really differs and a policy is attached.
				uint old = m_GridPointCount;
				m_GridPointCount = value;
				if (old != value && m_Policy != null)
					m_Policy.Resize(this, old);
			}
		}

		public double FirstPointValue
		{
			get { return m_FirstPointValue; }
			set { m_Policy.m_Optimizee.m_Owner.Set(ref m_FirstPointValue, value); }
		}

		public double StepValue
		{
			get { return m_StepValue; }
			set { m_Policy.m_Optimizee.m_Owner.Set(ref m_StepValue, value); }
		}

		public string FirstPointUnit
		{
			get { return Model.Variables[m_Variable].Unit; }
		}

		public string StepUnit
		{
			get { return FirstPointUnit; }
		}

		public bool CanChangeGridPointCount
		{
			get { return true; }
		}

		Model Model
		{
			// Live axes read the model through their policy; snapshots use their own stored model.
			get { return m_Policy != null ? m_Policy.m_Optimizee.m_Model : m_Model; }
		}

		Model m_Model;
	}
}
