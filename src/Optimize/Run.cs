/*
 * Runs the optimization on a background worker. Start checks the state, clears the old results and
 * makes one result entry per active grid policy and per custom policy. Run then performs
 * m_SearchCount searches, each starting from evaluator.Start and improved by Gradient or Eclectic;
 * both methods maximize the criterion and keep a point only when its value is higher. Pause,
 * Resume and Stop act through m_Running and m_Stop, which the worker reads in CheckRun. Results
 * and progress are posted to the SynchronizationContext caught in Start, so StoreResult and the
 * OnProgress and OnCompleted handlers run there when there is one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MathNet.Numerics.Distributions;

namespace Optimize
{
	/// <summary>
	/// The run: SearchCount searches on a worker thread, each with the gradient method or the
	/// eclectic (evolutionary) method; events come on the thread that called Start.
	/// </summary>
	public partial class CSopsOptimizationClass
	{
		/// <summary>
		/// Thrown by CheckRun to leave any search at once; caught only in Run, so results already
		/// posted are kept and the interrupted search stores nothing.
		/// </summary>
		class StopException : Exception
		{
		}

		Thread m_Thread;
		/// <summary>
		/// Set while running, reset while paused; CheckRun blocks on it.
		/// </summary>
		ManualResetEvent m_Running = new ManualResetEvent(true);
		/// <summary>
		/// Both flags are shared with the worker thread; m_Busy stays true from Start until the
		/// last search's result is handled or a stop ends the worker.
		/// </summary>
		volatile bool m_Stop;
		volatile bool m_Busy;
		/// <summary>
		/// Null when Start was called on a thread without a context; events are then raised on the
		/// worker thread.
		/// </summary>
		SynchronizationContext m_Context;
		/// <summary>
		/// Evaluations of the current search, counted by Evaluate and reset at the start of each
		/// search.
		/// </summary>
		uint m_CalcCount;

		public void Start()
		{
			if (m_Busy)
				throw new InvalidOperationException("The optimization is running.");
			// The previous worker may still be ending after m_Busy was cleared; joining it first
			// keeps two workers from sharing these fields.
			if (m_Thread != null)
				m_Thread.Join();
			if (m_Optimizee.Criteria == null)
				throw new InvalidOperationException("No criterion is chosen.");
			Evaluator evaluator = new Evaluator(this, m_Optimizee);
			m_CriteriaResults.Clear();
			m_ResultGridPolicies.Clear();
			m_ResultCustomPolicies.Clear();
			// Only active grid policies get a result, and StoreResult reads their slices of x in
			// this order.
			foreach (CGridPolicy p in m_Optimizee.m_GridPolicies)
				if (p.Active)
					m_ResultGridPolicies.Add(new CResultGridPolicy(p.Name, p.GridVariables.Snapshot()));
			// Every custom policy and every parameter gets a result, inactive ones included, since
			// StoreResult records a value for each.
			foreach (CCustomPolicy p in m_Optimizee.m_CustomPolicies)
			{
				CResultCustomPolicy result = new CResultCustomPolicy(p.Name);
				foreach (CCustomPolicyParameter par in p.m_Parameters)
					result.m_Parameters.Add(new CResultCustomPolicyParameter(par.Name, par.Unit, par.Active));
				m_ResultCustomPolicies.Add(result);
			}
			SetChanged();

			m_Context = SynchronizationContext.Current;
			m_Stop = false;
			m_Busy = true;
			// Clears a pause left from before, so the new worker does not start blocked.
			m_Running.Set();
			m_Thread = new Thread(new ParameterizedThreadStart(Run));
			m_Thread.IsBackground = true;
			m_Thread.Start(evaluator);
		}

		public void Pause()
		{
			m_Running.Reset();
		}

		public void Resume()
		{
			m_Running.Set();
		}

		/// <summary>
		/// Ends the run after the current simulation; the finished searches are kept.
		/// </summary>
		public void Stop()
		{
			m_Stop = true;
			// Wakes a paused worker so it sees m_Stop in CheckRun; Join then blocks the caller
			// until the worker has left.
			m_Running.Set();
			if (m_Thread != null)
				m_Thread.Join();
		}

		internal void CheckRun()
		{
			m_Running.WaitOne();
			if (m_Stop)
				throw new StopException();
		}

		void Raise(SendOrPostCallback action)
		{
			// Post is asynchronous: the worker goes on while the action waits for the context's
			// thread.
			if (m_Context != null)
				m_Context.Post(action, null);
			else
				action(null);
		}

		void Run(object state)
		{
			Evaluator evaluator = (Evaluator)state;
			try
			{
				for (uint k = 0; k < m_SearchCount; k++)
				{
					// The for variable k is one variable for all passes, so the delegate below
					// needs its own copy.
					uint searchIdx = k;
					// Each search gets its own seed for a given m_SearchSeed, wrapping on
					// overflow; seed 1 and search 2 give 1 * 7919 + 2 = 7921.
					Random random = new Random(unchecked((int)(m_SearchSeed * 7919u + k)));
					m_CalcCount = 0;
					double[] x = evaluator.Start(random);
					// The start point counts as the first evaluation.
					double fx = Evaluate(evaluator, x);
					if (m_OptimizerType == SopsOptimizerType.Eclectic)
						Eclectic(evaluator, random, searchIdx, ref x, ref fx);
					else
						Gradient(evaluator, searchIdx, ref x, ref fx);

					double[] best = x;
					double criterion = fx;
					// Copied for the posted delegate, which may run after m_CalcCount has been
					// reset for the next search.
					uint calcCount = m_CalcCount;
					bool last = k + 1 == m_SearchCount;
					Raise(delegate
					{
						StoreResult(best, criterion);
						// Cleared only with the last result, so m_Busy does not turn false before
						// all results are stored.
						if (last)
							m_Busy = false;
						if (OnCompleted != null)
							OnCompleted(searchIdx, calcCount);
					});
				}
			}
			catch (StopException)
			{
				// A stop clears m_Busy on the worker itself, and no completion event is raised.
				m_Busy = false;
			}
		}

		/// <summary>
		/// x holds the elements of each active grid policy in order, then one value per active
		/// custom parameter; inactive parameters take the optimizee's SuggestedValue. Grid policies
		/// of 3 and 2 elements and parameters active, inactive, active give 7 entries: 0-2 and 3-4
		/// for the grids, 5 and 6 for the first and third parameters. Custom results match
		/// m_Optimizee.m_CustomPolicies by index, as Start built them.
		/// </summary>
		void StoreResult(double[] x, double criterion)
		{
			m_CriteriaResults.Add(criterion);
			int offset = 0;
			foreach (CResultGridPolicy p in m_ResultGridPolicies)
			{
				double[] theta = new double[((CGridPolicyVariables)p.Variables).ElementCount()];
				Array.Copy(x, offset, theta, 0, theta.Length);
				offset += theta.Length;
				p.m_Values.Add(theta);
			}
			for (int i = 0; i < m_ResultCustomPolicies.Count; i++)
				for (int j = 0; j < m_ResultCustomPolicies[i].m_Parameters.Count; j++)
				{
					CResultCustomPolicyParameter par = m_ResultCustomPolicies[i].m_Parameters[j];
					par.m_Values.Add(par.Active ? x[offset++] : m_Optimizee.m_CustomPolicies[i].m_Parameters[j].SuggestedValue);
				}
			SetChanged();
		}

		double Evaluate(Evaluator evaluator, double[] x)
		{
			// Every evaluation in this file goes through here, so m_CalcCount counts it.
			m_CalcCount++;
			return evaluator.Evaluate(x);
		}

		void Progress(uint searchIdx, uint iterationIdx, double criterion)
		{
			// Read now, because the posted delegate runs later, when the count has moved on.
			uint calcCount = m_CalcCount;
			Raise(delegate
			{
				if (OnProgress != null)
					OnProgress(searchIdx, iterationIdx, calcCount, criterion);
			});
		}

		/// <summary>
		/// Gradient method: a finite-difference gradient scaled by Sigma, then a line search
		/// along it that doubles or halves the step.
		/// </summary>
		void Gradient(Evaluator evaluator, uint searchIdx, ref double[] x, ref double fx)
		{
			int n = x.Length;
			for (uint it = 0; it < m_MaxIterationCount; it++)
			{
				double before = fx;
				double[] direction = new double[n];
				double norm = 0;
				for (int i = 0; i < n; i++)
				{
					// The probe is 1% of Sigma; a coordinate whose Sigma is 0 is skipped and keeps
					// direction 0.
					double h = 0.01 * evaluator.Sigma(i);
					if (h == 0)
						continue;
					double[] y = (double[])x.Clone();
					y[i] = evaluator.Clamp(i, x[i] + h);
					// Clamp left the value unchanged, as at an upper bound, so the probe goes the
					// other way.
					if (y[i] == x[i])
					{
						h = -h;
						y[i] = evaluator.Clamp(i, x[i] + h);
					}
					// Derivative times Sigma, so after the second scaling below direction i = g_i
					// * Sigma_i^2 / norm. With Sigma (1, 2) and g (3, 1) this gives (3, 2) here,
					// norm √13 ≈ 3.606, and then (0.832, 1.109).
					direction[i] = (Evaluate(evaluator, y) - fx) / h * evaluator.Sigma(i);
					norm += direction[i] * direction[i];
				}
				if (norm > 0)
				{
					norm = Math.Sqrt(norm);
					for (int i = 0; i < n; i++)
						direction[i] *= evaluator.Sigma(i) / norm;
					double step = 1;
					double[] y = Move(evaluator, x, direction, step);
					double fy = Evaluate(evaluator, y);
					// Halve the step, at most 30 times, until a point beats fx.
					for (int tries = 0; fy <= fx && tries < 30; tries++)
					{
						step /= 2;
						y = Move(evaluator, x, direction, step);
						fy = Evaluate(evaluator, y);
					}
					// Then double it while the doubled step gives a strictly better value, at most
					// 30 times.
					for (int tries = 0; fy > fx && tries < 30; tries++)
					{
						double[] z = Move(evaluator, x, direction, step * 2);
						double fz = Evaluate(evaluator, z);
						if (fz <= fy)
							break;
						step *= 2;
						y = z;
						fy = fz;
					}
					// Only an improvement is accepted, so fx never falls.
					if (fy > fx)
					{
						x = y;
						fx = fy;
					}
				}
				Progress(searchIdx, it, fx);
				// An iteration without a better point gains 0, which ends the search whenever
				// m_Accuracy is positive.
				if (fx - before < m_Accuracy)
					break;
			}
		}

		/// <summary>
		/// Each coordinate is clamped on its own, so a clamped move can leave the line of
		/// direction.
		/// </summary>
		static double[] Move(Evaluator evaluator, double[] x, double[] direction, double step)
		{
			double[] y = new double[x.Length];
			for (int i = 0; i < x.Length; i++)
				y[i] = evaluator.Clamp(i, x[i] + step * direction[i]);
			return y;
		}

		/// <summary>
		/// Eclectic method: each iteration makes copies of the best, extrapolations, combined
		/// extrapolations, random variations of the best and crossovers with the best; the best
		/// ParentCount of parents and children survive.
		/// </summary>
		void Eclectic(Evaluator evaluator, Random random, uint searchIdx, ref double[] x, ref double fx)
		{
			EclicticOptimizerSettings s = m_Eclectic;
			int n = x.Length;
			// The automatic size grows with the dimension up to 1000 (n = 5 gives 30). A set count
			// is at least 2, because partners are drawn from indexes 1 to count - 1.
			int count = s.AutomaticParentCount ? Math.Min(10 + 4 * n, 1000) : Math.Max((int)s.ParentCount, 2);
			List<KeyValuePair<double, double[]>> population = new List<KeyValuePair<double, double[]>>();
			// The population starts as the start point plus count - 1 normal scatterings around
			// it, each counted as an evaluation.
			population.Add(new KeyValuePair<double, double[]>(fx, x));
			while (population.Count < count)
			{
				double[] y = new double[n];
				for (int i = 0; i < n; i++)
					y[i] = evaluator.Clamp(i, x[i] + evaluator.Sigma(i) * Normal.Sample(random, 0, 1));
				population.Add(new KeyValuePair<double, double[]>(Evaluate(evaluator, y), y));
			}
			// Sorted in descending order, so population[0] is the best.
			population.Sort((a, b) => b.Key.CompareTo(a.Key));

			// Child counts per kind. With the defaults and count 30 there are 3 copies, 6
			// extrapolations, 6 combined, 6 variations, and the other 9 are crossovers; shares
			// that add up to count or more leave no crossovers.
			int same = (int)Math.Round(s.SamePart * count);
			int ext = (int)Math.Round(s.ExtPart * count);
			int comb = (int)Math.Round(s.CombPart * count);
			int bestv = (int)Math.Round(s.BestvPart * count);
			for (uint it = 0; it < m_MaxIterationCount; it++)
			{
				double before = population[0].Key;
				double[] best = population[0].Value;
				// Parents stay in next, so the best never gets worse and survival is among count
				// parents and count children.
				List<KeyValuePair<double, double[]>> next = new List<KeyValuePair<double, double[]>>(population);
				for (int c = 0; c < count; c++)
				{
					if (c < same)
					{
						// Copies reuse the best entry without a new evaluation.
						next.Add(population[0]);
						continue;
					}
					// Partners come from the non-best parents and may be the same one.
					double[] p = population[1 + random.Next(count - 1)].Value;
					double[] q = population[1 + random.Next(count - 1)].Value;
					double r1 = random.NextDouble(), r2 = random.NextDouble();
					double[] y = new double[n];
					for (int i = 0; i < n; i++)
					{
						// Extrapolation goes from p through best and beyond by the random share
						// r1.
						if (c < same + ext)
							y[i] = best[i] + r1 * (best[i] - p[i]);
						else if (c < same + ext + comb)
							y[i] = best[i] + r1 * (best[i] - p[i]) + r2 * (best[i] - q[i]);
						else if (c < same + ext + comb + bestv)
							y[i] = best[i] + evaluator.Sigma(i) * Normal.Sample(random, 0, 1);
						else
						{
							// Crossover takes each coordinate from best or p with even odds, then
							// adds noise with probability PCross.
							y[i] = random.NextDouble() < 0.5 ? best[i] : p[i];
							if (random.NextDouble() < s.PCross)
								y[i] += evaluator.Sigma(i) * Normal.Sample(random, 0, 1);
						}
						y[i] = evaluator.Clamp(i, y[i]);
					}
					next.Add(new KeyValuePair<double, double[]>(Evaluate(evaluator, y), y));
				}
				next.Sort((a, b) => b.Key.CompareTo(a.Key));
				// Keeps the best count of the 2 * count entries.
				population = next.GetRange(0, count);
				Progress(searchIdx, it, population[0].Key);
				// The best survives, so the gain is never negative; a gain below m_Accuracy ends
				// the search.
				if (population[0].Key - before < m_Accuracy)
					break;
			}
			x = population[0].Value;
			fx = population[0].Key;
		}
	}
}
