/*
 * Declares the contract between an optimization engine and the code that drives it.
 * ISopsOptimization covers run settings, project files, run control and per-search results, and
 * CSopsOptimization adds change, progress and completion events. ISopsOptimizee holds the
 * simulation settings, the criteria and assumption candidates, the assumptions and the grid and
 * custom policies. The enums give the values those settings and candidates can take. Everything
 * here is interfaces, enums and delegates, with no behaviour of its own.
 */
using System;
using System.Collections;

namespace Optimize
{
	public enum SopsCandidateType
	{
		None,
		Constant,
		Auxiliary,
		Level,
		Folder,
	}

	/// <summary>
	/// The explicit numbers fix each member's integer value, so casts to and from int keep their
	/// meaning even if members are reordered.
	/// </summary>
	public enum SopsOptimizerType
	{
		GradientMethod = 0,
		Eclectic = 1,
	}

	public enum SopsRandomNumberGeneratorType
	{
		MC,
		LHC,
	}

	public enum SopsSamplingType
	{
		sstInitial,
		sstSeries,
	}

	public enum SopsDistributionType
	{
		sdtExponential,
		sdtFixed,
		sdtNormal,
		sdtTriangular,
		sdtTruncatedNormal,
		sdtUniform,
	}

	public delegate void SopsChangedEventHandler();
	/// <summary>
	/// Progress carries both the search and the iteration index, so one handler can follow several
	/// searches; calcCnt and criteria are reported as they stand at that point.
	/// </summary>
	public delegate void SopsProgressEventHandler(uint searchIdx, uint iterationIdx, uint calcCnt, double criteria);
	public delegate void SopsCompletedEventHandler(uint searchIdx, uint calcCnt);

	public interface ISopsOptimization
	{
		ISopsOptimizee Optimizee { get; }
		uint SearchCount { get; set; }
		uint SearchSeed { get; set; }
		SopsOptimizerType OptimizerType { get; set; }
		uint MaxIterationCount { get; set; }
		double Accuracy { get; set; }
		/// <summary>
		/// The settings come back as plain object, so callers must cast to the concrete settings
		/// type.
		/// </summary>
		object GetOptimizerSettings();

		string Path { get; }
		string SimulationPath { get; }
		bool HasChanged { get; }
		void InitNew(string modelPath);
		void Load(string projectPath);
		void Save(string projectPath);

		void Start();
		void Pause();
		void Resume();
		void Stop();

		uint CompletedSearchCount { get; }
		/// <summary>
		/// Results are looked up by the same uint search index that the progress and completed
		/// events report.
		/// </summary>
		double GetCriteriaResult(uint searchIdx);
		IEnumerable ResultGridPolicies { get; }
		IEnumerable ResultCustomPolicies { get; }
		string CriteriaUnit { get; }
		string CriteriaDifferenceUnit { get; }
	}

	/// <summary>
	/// Extends ISopsOptimization with events only, so code that needs notifications must hold this
	/// type rather than the base interface.
	/// </summary>
	public interface CSopsOptimization : ISopsOptimization
	{
		event SopsChangedEventHandler OnChanged;
		event SopsProgressEventHandler OnProgress;
		event SopsCompletedEventHandler OnCompleted;
	}

	public interface ISopsOptimizee
	{
		uint SimulationCount { get; set; }
		uint RandomSeed { get; set; }
		SopsRandomNumberGeneratorType RandomType { get; set; }
		double SampleResolution { get; set; }
		double TimeHorizon { get; set; }
		double TimeStep { get; set; }
		string TimeUnit { get; }

		CCandidate Criteria { get; set; }
		uint CriteriaCandidateCount { get; }
		/// <summary>
		/// The candidate getters take int, while the counts are uint, so callers convert the index.
		/// </summary>
		ISopsCandidate GetCriteriaCandidate(int index);
		uint AssumptionCandidateCount { get; }
		ISopsCandidate GetAssumptionCandidate(int index);

		ISopsAssumptions Assumptions { get; }
		IEnumerable GridPolicies { get; }
		IEnumerable CustomPolicies { get; }
	}

	public interface ISopsCandidate
	{
		string Name { get; }
		SopsCandidateType VariableType { get; }
		uint ChildCount { get; }
		/// <summary>
		/// Candidates form a tree: ChildCount and get_Child walk a candidate's children, again with
		/// a uint count and an int index.
		/// </summary>
		ISopsCandidate get_Child(int index);
	}

	/// <summary>
	/// Assumptions are enumerated without a generic type; Add builds a new assumption from a
	/// candidate and returns it.
	/// </summary>
	public interface ISopsAssumptions : IEnumerable
	{
		ISopsAssumption Add(CCandidate candidate);
	}

	public interface ISopsAssumption
	{
		string Name { get; }
		bool Active { get; set; }
		SopsSamplingType SamplingType { get; set; }
		SopsDistributionType DistributionType { get; set; }
		uint ParameterCount { get; }
		/// <summary>
		/// Each parameter is reached by a uint index paired with ParameterCount; name, unit and
		/// value are separate calls with the same index.
		/// </summary>
		string GetParameterName(uint index);
		string GetParameterUnit(uint index);
		double GetParameterValue(uint index);
		void SetParameterValue(uint index, double value);
		/// <summary>
		/// An assumption removes itself from its collection rather than through ISopsAssumptions.
		/// </summary>
		void Remove();
	}

	public interface ISopsGridPolicy
	{
		string Name { get; }
		string Unit { get; }
		string DifferenceUnit { get; }
		bool Active { get; set; }
		bool IsLimited { get; }
		double Min { get; set; }
		double Max { get; set; }
		double Sigma { get; set; }
		uint MaxGridPointCount { get; }
		ISopsGridPolicyVariables Variables { get; }
		/// <summary>
		/// Theta values are read and written by int index, separately from the Variables
		/// collection.
		/// </summary>
		double GetThetaValue(int index);
		void SetThetaValue(int index, double value);
	}

	public interface ISopsGridPolicyVariables : IEnumerable
	{
		int Count { get; }
		ISopsGridPolicyVariable this[int index] { get; }
	}

	public interface ISopsGridPolicyVariable
	{
		string Name { get; }
		uint GridPointCount { get; set; }
		double FirstPointValue { get; set; }
		double StepValue { get; set; }
		string FirstPointUnit { get; }
		string StepUnit { get; }
		bool CanChangeGridPointCount { get; }
	}

	public interface ISopsCustomPolicy
	{
		string Name { get; }
		IEnumerable Parameters { get; }
	}

	public interface ISopsCustomPolicyParameter
	{
		string Name { get; }
		string Unit { get; }
		string DifferenceUnit { get; }
		bool Active { get; set; }
		double SuggestedValue { get; set; }
		double Sigma { get; set; }
	}
}
