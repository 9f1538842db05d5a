/*
 * Holds one list row: a criterion index, its value and unit, with ToString building the displayed
 * text.
 */
using System;

namespace Sops
{
	public class SearchListItem
	{
		private int m_Index;
		private double m_Value;
		private string m_Unit;

		public SearchListItem(int index, double val, string unit)
		{
			m_Index = index;
			m_Unit = unit;
			m_Value = val;
		}

		public int Index
		{
			get { return m_Index; }
		}

		public double Value
		{
			get { return m_Value; }
		}

		public string Unit
		{
			get { return m_Unit; }
		}

		/// <summary>
		/// Index -2 and -1 (the AggregationType values) label deviation and average rows. Any other
		/// index is shown one-based, so index 0 reads "1 - " followed by the Criteria text.
		/// </summary>
		public override string ToString()
		{
			if (Index == (int)Aggregation.AggregationType.StandardDeviation)
				return Resource.GetString("StandardDeviation") + ": " + 
					   m_Value.ToString() + " " + Unit;
			if (Index == (int)Aggregation.AggregationType.Average)
				return Resource.GetString("Average") + ": " + 
					   m_Value.ToString() + " " + Unit;
			return (Index+1).ToString() + " - " +
				   Resource.GetString("Criteria") + ": " + 
				   m_Value.ToString() + " " + Unit;
		}
	}
}
