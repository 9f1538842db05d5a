/*
 * Builds projects from the model files under the test assembly's folder, finds candidates by their
 * dotted names, and runs a project until its last search completes. The assembly attribute makes
 * xUnit run the tests one at a time.
 */
using System;
using System.IO;
using System.Threading;
using Optimize;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Helpers
{
	public static string ModelPath(string name)
	{
		return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "models", name);
	}

	public static string WriteModel(string text)
	{
		string path = Path.GetTempFileName();
		File.WriteAllText(path, text);
		return path;
	}

	public static CSopsOptimizationClass New(string model)
	{
		CSopsOptimizationClass o = new CSopsOptimizationClass();
		o.InitNew(ModelPath(model));
		return o;
	}

	public static CCandidate Candidate(ISopsCandidate folder, string name)
	{
		// Returns the first child with the given name, or null when no child matches.
		for (int i = 0; i < folder.ChildCount; i++)
			if (folder.get_Child(i).Name == name)
				return (CCandidate)folder.get_Child(i);
		return null;
	}

	public static CCandidate Criteria(CSopsOptimizationClass o, string path)
	{
		// The first segment is matched against the top-level criteria candidates, with the last
		// match kept. The rest are walked child by child, so "Sales.Rate" finds Sales and then its
		// child Rate.
		string[] parts = path.Split('.');
		ISopsCandidate c = null;
		for (int i = 0; i < o.Optimizee.CriteriaCandidateCount; i++)
			if (o.Optimizee.GetCriteriaCandidate(i).Name == parts[0])
				c = o.Optimizee.GetCriteriaCandidate(i);
		for (int i = 1; i < parts.Length; i++)
			c = Candidate(c, parts[i]);
		return (CCandidate)c;
	}

	/// <summary>Starts the run and waits until all searches completed or the time is up.</summary>
	public static void RunToEnd(CSopsOptimizationClass o)
	{
		ManualResetEvent done = new ManualResetEvent(false);
		// The wait ends when the completed event reports SearchCount − 1, for example 1 when two
		// searches run.
		SopsCompletedEventHandler handler = (s, c) => { if (s == o.SearchCount - 1) done.Set(); };
		o.OnCompleted += handler;
		// Without a context the events come in order on the run's thread, not on the thread pool
		SynchronizationContext previous = SynchronizationContext.Current;
		SynchronizationContext.SetSynchronizationContext(null);
		o.Start();
		// The caller's context is restored right after Start, so only the start of the run sees
		// none.
		SynchronizationContext.SetSynchronizationContext(previous);
		// The wait gives up after 60 seconds without failing, and the handler is detached either
		// way.
		done.WaitOne(60000);
		o.OnCompleted -= handler;
	}
}
