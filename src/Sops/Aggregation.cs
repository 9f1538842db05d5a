/*
 * Computes the mean or sample standard deviation of values that an AggregationSource subclass
 * supplies by index. Only SearchListItem entries whose Index is zero or more are visited.
 * AggregatedValue always computes the mean first and, for a deviation, passes it to
 * StandardDeviation.
 */
using System;
using System.Collections;

namespace Sops
{
	/// <summary>
	/// Aggregation offers aggregation functions for arrays of doubles, which
	/// the caller has to implement by sub-classing the AggregationSource class.
	/// </summary>
	public class Aggregation
	{
		/// <summary>
		/// The negative values match the Index that SearchListItem gives summary rows, and the
		/// Index &gt;= 0 checks below skip exactly those rows.
		/// </summary>
		public enum AggregationType
		{
			Average = -1,
			StandardDeviation = -2,
		}

		public abstract class AggregationSource
		{
			public abstract double this[uint index]
			{ get; }
		}

		public static double AggregatedValue(IList SearchList,
											 AggregationSource source,
											 AggregationType aggType)
		{
			double average = Average(SearchList, source);
			if (aggType == Aggregation.AggregationType.StandardDeviation)
				average = StandardDeviation(SearchList, source, average);
			return average;
		}

		public static double Average(IList SearchList,
									 AggregationSource source)
		{
			uint count = 0;
			double sum = 0;
			// Each entry must be a SearchListItem, or the foreach cast throws.
			foreach (SearchListItem item in SearchList)
			{
				if (item.Index >= 0)
				{
					count++;
					sum += source[(uint)item.Index];
				}
			}
			if (count <= 0) return 0;
			return sum/count;
		}

		public static double StandardDeviation(IList SearchList,
											   AggregationSource source,
											   double average)
		{
			uint count = 0;
			double sum = 0;
			foreach (SearchListItem item in SearchList)
			{
				if (item.Index >= 0)
				{
					count++;
					sum += Math.Pow(source[(uint)item.Index] - average, 2);
				}
			}
			// Divides by count-1: values 2, 4 and 6 with average 4 give (4+0+4)/2 = 4, so the
			// result is 2. With one value or none, the result is 0.
			if (count <= 1) return 0;
			return Math.Sqrt(sum/(count-1));
		}

	}
}
