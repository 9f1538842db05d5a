/*
 * Runs optimizations without the UI, on projects built from model files or from model text written
 * on the fly. It checks searches against a known optimum, the rules for Start, Pause, Resume and
 * Stop across the run's worker thread, grid theta limits, and how assumption sampling draws
 * values. Helpers.RunToEnd runs a project to completion. Draws builds the internal Evaluator by
 * reflection and reads its drawn samples without running a simulation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Optimize;
using Xunit;

public class RunTests
{
	/// <summary>
	/// Shared setup: three searches maximize Profit over the one custom parameter, whose sigma is
	/// set to 1.
	/// </summary>
	static CSopsOptimizationClass ProfitProject(SopsOptimizerType type)
	{
		CSopsOptimizationClass o = Helpers.New("profit.mdl");
		o.Optimizee.Criteria = Helpers.Criteria(o, "Profit");
		o.OptimizerType = type;
		o.SearchCount = 3;
		o.MaxIterationCount = 60;
		o.Accuracy = 0;
		o.Optimizee.CustomPolicies.Cast<ISopsCustomPolicy>().Single().Parameters.Cast<ISopsCustomPolicyParameter>().Single().Sigma = 1;
		return o;
	}

	[Theory]
	[InlineData(SopsOptimizerType.GradientMethod)]
	[InlineData(SopsOptimizerType.Eclectic)]
	public void SearchesEndNearTheKnownOptimum(SopsOptimizerType type)
	{
		// Profit rate p x Price - p^2/2 is best at p = Price = 4: 8 a year, 80 over 10 years
		CSopsOptimizationClass o = ProfitProject(type);
		List<uint> progress = new List<uint>();
		// Records the search index from every progress event; Distinct keeps first occurrences, so
		// the assertion below also checks that searches first report in order 0, 1, 2.
		o.OnProgress += (s, i, c, v) => progress.Add(s);
		Helpers.RunToEnd(o);
		Assert.Equal(3u, o.CompletedSearchCount);
		Assert.Equal(new uint[] { 0, 1, 2 }, progress.Distinct());
		CResultCustomPolicyParameter p = o.ResultCustomPolicies.Cast<CResultCustomPolicy>().Single()
			.Parameters.Cast<CResultCustomPolicyParameter>().Single();
		for (uint s = 0; s < 3; s++)
		{
			// The precision arguments round to 1 and 2 decimals, so p must round to 4.0 and the
			// criterion to 80.00.
			Assert.Equal(4, p.GetResultValue(s), 1);
			Assert.Equal(80, o.GetCriteriaResult(s), 2);
		}
		// Different criterion results show that the searches are not identical copies of one run.
		Assert.NotEqual(o.GetCriteriaResult(0), o.GetCriteriaResult(1));
	}

	[Fact]
	public void RunIsBusyUntilItsLastResultIsStored()
	{
		CSopsOptimizationClass o = ProfitProject(SopsOptimizerType.GradientMethod);
		o.SearchCount = 1;
		OptimizationPageTests.QueueContext context = new OptimizationPageTests.QueueContext();
		SynchronizationContext previous = SynchronizationContext.Current;
		SynchronizationContext.SetSynchronizationContext(context);
		o.Start();
		SynchronizationContext.SetSynchronizationContext(previous);
		// The worker thread has ended, but its final result is still a callback waiting in the
		// queue.
		FormHelpers.Field<Thread>(o, "m_Thread").Join();
		// The last result still waits in the context: a new run would clear the lists before it is stored
		Assert.Throws<InvalidOperationException>(() => o.Start());
		// Draining runs that callback, which stores the result and leaves the run ready to start
		// again.
		context.RunPosted();
		Assert.Equal(1u, o.CompletedSearchCount);
		Helpers.RunToEnd(o);
		// A second run replaces the results instead of adding to them, so the count stays at 1.
		Assert.Equal(1u, o.CompletedSearchCount);
	}

	[Fact]
	public void GridPolicyIsOptimizedWithinItsLimits()
	{
		// Selling more than demand only costs: the best order rate follows demand, under the limit
		CSopsOptimizationClass o = Helpers.New("stock.mdl");
		o.Optimizee.Criteria = Helpers.Criteria(o, "Profit");
		ISopsGridPolicy p = o.Optimizee.GridPolicies.Cast<ISopsGridPolicy>().Single();
		p.Sigma = 5;
		p.Max = 12;
		o.Accuracy = 0;
		// Zero iterations yields the criterion for the unchanged starting policy, which serves as
		// the baseline.
		o.MaxIterationCount = 0;
		Helpers.RunToEnd(o);
		double before = o.GetCriteriaResult(0);
		o.MaxIterationCount = 30;
		Helpers.RunToEnd(o);
		CResultGridPolicy r = o.ResultGridPolicies.Cast<CResultGridPolicy>().Single();
		for (uint e = 0; e < 6; e++)
			Assert.InRange(r.GetResultThetaValue(0, e), 0, 12);
		Assert.True(o.GetCriteriaResult(0) > before);
	}

	static CSopsOptimizationClass SamplingProject(SopsSamplingType sampling, SopsRandomNumberGeneratorType random, uint simulations)
	{
		CSopsOptimizationClass o = new CSopsOptimizationClass();
		// S sums A over ten unit steps from 0 to 10, so a constant A gives S = 10 × A; the uniform
		// [0, 1] assumption replaces A's value with draws.
		o.InitNew(Helpers.WriteModel("time 0 10 1\nconstant A = 0.5\nlevel S = 0 : A\n"));
		o.Optimizee.Criteria = Helpers.Criteria(o, "S");
		o.Optimizee.SampleResolution = 1;
		o.Optimizee.SimulationCount = simulations;
		o.Optimizee.RandomType = random;
		ISopsAssumption a = o.Optimizee.Assumptions.Add((CCandidate)o.Optimizee.GetAssumptionCandidate(0));
		a.DistributionType = SopsDistributionType.sdtUniform;
		a.SetParameterValue(0, 0);
		a.SetParameterValue(1, 1);
		a.SamplingType = sampling;
		o.MaxIterationCount = 0;
		return o;
	}

	static double[][] Draws(CSopsOptimizationClass o)
	{
		Type evaluator = typeof(CSopsOptimizationClass).Assembly.GetType("Optimize.Evaluator");
		object e = Activator.CreateInstance(evaluator, BindingFlags.Public | BindingFlags.Instance, null, new object[] { o, o.Optimizee }, null);
		// The first element of m_Draws holds one array per simulation, and the tests index it by
		// simulation.
		return ((List<double[][]>)evaluator.GetField("m_Draws", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(e))[0];
	}

	[Fact]
	public void InitialSamplingDrawsOnceSeriesSamplingEveryResolution()
	{
		CSopsOptimizationClass o = SamplingProject(SopsSamplingType.sstInitial, SopsRandomNumberGeneratorType.MC, 1);
		double[] draws = Draws(o)[0];
		Assert.Single(draws);
		Helpers.RunToEnd(o);
		// With one draw d held for the whole run, S = 10 × d.
		Assert.Equal(10 * draws[0], o.GetCriteriaResult(0), 9);

		o.Optimizee.Assumptions.Cast<ISopsAssumption>().Single().SamplingType = SopsSamplingType.sstSeries;
		draws = Draws(o)[0];
		// Series sampling draws at every time from 0 to 10, which gives 11 values, but only the
		// first 10 enter the level's sum.
		Assert.Equal(11, draws.Length);
		Helpers.RunToEnd(o);
		Assert.Equal(draws.Take(10).Sum(), o.GetCriteriaResult(0), 9);
	}

	[Fact]
	public void LatinHypercubePutsEachSimulationInItsOwnStratum()
	{
		double[][] draws = Draws(SamplingProject(SopsSamplingType.sstInitial, SopsRandomNumberGeneratorType.LHC, 8));
		// floor(d × 8) gives d's stratum of [0, 1), for example 0.3 lies in stratum 2; sorting to
		// exactly 0..7 means that each stratum holds one simulation.
		Assert.Equal(Enumerable.Range(0, 8), draws.Select(d => (int)Math.Floor(d[0] * 8)).OrderBy(i => i));
		double[][] mc = Draws(SamplingProject(SopsSamplingType.sstInitial, SopsRandomNumberGeneratorType.MC, 8));
		Assert.NotEqual(Enumerable.Range(0, 8), mc.Select(d => (int)Math.Floor(d[0] * 8)).OrderBy(i => i));
	}

	[Fact]
	public void PauseHoldsTheRunResumeGoesOnStopKeepsFinishedSearches()
	{
		CSopsOptimizationClass o = ProfitProject(SopsOptimizerType.Eclectic);
		// A hundred searches keep the run going long enough to be paused partway through.
		o.SearchCount = 100;
		o.MaxIterationCount = 10;
		o.Optimizee.SimulationCount = 20;
		int progress = 0;
		o.OnProgress += (s, i, c, v) => Interlocked.Increment(ref progress);
		o.Start();
		Assert.Throws<InvalidOperationException>(() => o.Start());
		while (o.CompletedSearchCount < 1)
			Thread.Sleep(10);
		o.Pause();
		// The first wait lets events already under way finish before the count is sampled; the
		// count must then stay unchanged while paused.
		Thread.Sleep(200);
		int paused = progress;
		Thread.Sleep(300);
		Assert.Equal(paused, progress);
		o.Resume();
		Thread.Sleep(300);
		Assert.True(progress > paused);
		o.Stop();
		uint completed = o.CompletedSearchCount;
		Assert.InRange(completed, 1u, 99u);
		Thread.Sleep(200);
		// After Stop, no further search completes, and each completed search holds exactly one
		// stored parameter value.
		Assert.Equal(completed, o.CompletedSearchCount);
		Assert.Equal((int)completed, o.ResultCustomPolicies.Cast<CResultCustomPolicy>().Single().m_Parameters[0].m_Values.Count);
	}
}
