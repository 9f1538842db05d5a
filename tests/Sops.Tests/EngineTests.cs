/*
 * Exercises the optimization engine through CSopsOptimizationClass: defaults and candidates read
 * from a model file, simulated criterion totals, saving and reloading a project file, refusal of
 * broken files, assumption distributions and their inverse CDFs, and policies interpolated from a
 * theta grid. Each test builds its project through Helpers. A test that needs a result runs the
 * project with Helpers.RunToEnd before it reads GetCriteriaResult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Optimize;
using Xunit;

public class ModelTests
{
	[Fact]
	public void NewProjectTakesDefaultsAndCandidatesFromTheModel()
	{
		CSopsOptimizationClass o = Helpers.New("profit.mdl");
		Assert.Equal("yr", o.Optimizee.TimeUnit);
		Assert.Equal(10, o.Optimizee.TimeHorizon);
		Assert.Equal(0.25, o.Optimizee.TimeStep);
		Assert.Equal(0.25, o.Optimizee.SampleResolution);
		// A freshly initialised project counts as unchanged; setting the criterion further down is
		// what flips HasChanged to true.
		Assert.False(o.HasChanged);

		// Helpers.Criteria walks the dotted path: first the top-level candidate Sales, then its
		// child Rate. A folder such as Sales has VariableType None.
		CCandidate rate = Helpers.Criteria(o, "Sales.Rate");
		Assert.Equal("Rate", rate.Name);
		Assert.Equal("Sales.Rate", rate.FullName);
		Assert.Equal("USD/yr", rate.Unit);
		Assert.Equal(SopsCandidateType.Auxiliary, rate.VariableType);
		Assert.Equal(SopsCandidateType.Level, Helpers.Criteria(o, "Profit").VariableType);
		Assert.Equal(SopsCandidateType.None, Helpers.Criteria(o, "Sales").VariableType);
		Assert.Equal(SopsCandidateType.Constant, ((CCandidate)o.Optimizee.GetAssumptionCandidate(0).get_Child(0)).VariableType);

		o.Optimizee.Criteria = Helpers.Criteria(o, "Profit");
		Assert.True(o.HasChanged);
		// CriteriaUnit follows the chosen criterion, so the Profit level reports USD while the
		// rate is in USD/yr.
		Assert.Equal("USD", o.CriteriaUnit);
	}

	[Fact]
	public void EulerRunSumsTheRateOverTheHorizon()
	{
		// Rate = p x Price - p^2 / 2 = 3.5 a year, over 10 years
		CSopsOptimizationClass o = Helpers.New("profit.mdl");
		o.Optimizee.Criteria = Helpers.Criteria(o, "Profit");
		o.MaxIterationCount = 0;
		Helpers.RunToEnd(o);
		// The rate of 3.5 a year over the 10-year horizon gives 3.5 × 10 = 35, checked to 6
		// decimal places.
		Assert.Equal(35, o.GetCriteriaResult(0), 6);

		// A second run on the same object uses the changed horizon: 3.5 × 4 = 14.
		o.Optimizee.TimeHorizon = 4;
		Helpers.RunToEnd(o);
		Assert.Equal(14, o.GetCriteriaResult(0), 6);
	}
}

public class ProjectFileTests
{
	[Fact]
	public void SavedProjectReopensWithEverySetting()
	{
		// Sets every kind of project setting away from its default, runs the project so that
		// results exist, saves it, and compares a freshly loaded copy field by field.
		CSopsOptimizationClass o = Helpers.New("stock.mdl");
		o.SearchCount = 2;
		o.SearchSeed = 17;
		o.OptimizerType = SopsOptimizerType.Eclectic;
		o.MaxIterationCount = 3;
		o.Accuracy = 0.5;
		// The settings object is cast to the eclectic settings class only after OptimizerType is
		// switched to Eclectic.
		EclicticOptimizerSettings e = (EclicticOptimizerSettings)o.GetOptimizerSettings();
		e.AutomaticParentCount = false;
		e.ParentCount = 12;
		e.PCross = 0.3;
		ISopsOptimizee z = o.Optimizee;
		z.SimulationCount = 3;
		z.RandomSeed = 5;
		z.RandomType = SopsRandomNumberGeneratorType.LHC;
		z.SampleResolution = 2;
		z.TimeHorizon = 6;
		z.TimeStep = 0.5;
		z.Criteria = Helpers.Criteria(o, "Profit");
		// The assumption is added for the child Base of the first assumption folder, and after
		// reloading its name reads Demand.Base. Parameter 2 is the triangular maximum. Parameter 0
		// is not set here, so the 10 expected after reloading is the value the type change gave
		// it.
		ISopsAssumption a = z.Assumptions.Add(Helpers.Candidate(z.GetAssumptionCandidate(0), "Base"));
		a.DistributionType = SopsDistributionType.sdtTriangular;
		a.SamplingType = SopsSamplingType.sstSeries;
		a.SetParameterValue(2, 14);
		a.Active = false;
		// Single throws unless stock.mdl yields exactly one grid policy.
		ISopsGridPolicy p = z.GridPolicies.Cast<ISopsGridPolicy>().Single();
		p.Sigma = 2;
		p.Max = 30;
		p.Variables[1].GridPointCount = 3;
		p.Variables[0].StepValue = 25;
		// Theta index 8 exists only because the grid grew: the policy starts with 3 × 2 = 6
		// values, and 3 points on variable 1 make 3 × 3 = 9, indices 0 to 8.
		p.SetThetaValue(8, 7.5);
		Helpers.RunToEnd(o);
		Assert.True(o.HasChanged);

		// Save clears HasChanged and adopts the new path.
		string path = Path.GetTempFileName();
		o.Save(path);
		Assert.False(o.HasChanged);
		Assert.Equal(path, o.Path);

		CSopsOptimizationClass r = new CSopsOptimizationClass();
		r.Load(path);
		Assert.False(r.HasChanged);
		Assert.Equal(o.SimulationPath, r.SimulationPath);
		// The expected values are boxed as uint and double (2u, 0.5) because object arrays are
		// compared with Equals, and a boxed int 2 does not equal a boxed uint 2.
		Assert.Equal(new object[] { 2u, 17u, SopsOptimizerType.Eclectic, 3u, 0.5 },
			new object[] { r.SearchCount, r.SearchSeed, r.OptimizerType, r.MaxIterationCount, r.Accuracy });
		EclicticOptimizerSettings re = (EclicticOptimizerSettings)r.GetOptimizerSettings();
		Assert.Equal(new object[] { false, 12u, 0.3 }, new object[] { re.AutomaticParentCount, re.ParentCount, re.PCross });
		ISopsOptimizee rz = r.Optimizee;
		Assert.Equal(new object[] { 3u, 5u, SopsRandomNumberGeneratorType.LHC, 2.0, 6.0, 0.5, "Profit" },
			new object[] { rz.SimulationCount, rz.RandomSeed, rz.RandomType, rz.SampleResolution, rz.TimeHorizon, rz.TimeStep, rz.Criteria.FullName });
		ISopsAssumption ra = rz.Assumptions.Cast<ISopsAssumption>().Single();
		Assert.Equal(new object[] { "Demand.Base", false, SopsSamplingType.sstSeries, SopsDistributionType.sdtTriangular, 10.0, 14.0 },
			new object[] { ra.Name, ra.Active, ra.SamplingType, ra.DistributionType, ra.GetParameterValue(0), ra.GetParameterValue(2) });
		ISopsGridPolicy rp = rz.GridPolicies.Cast<ISopsGridPolicy>().Single();
		Assert.Equal(new object[] { 2.0, 30.0, 3u, 25.0, 7.5 },
			new object[] { rp.Sigma, rp.Max, rp.Variables[1].GridPointCount, rp.Variables[0].StepValue, rp.GetThetaValue(8) });

		// Results are part of the file: the completed search count, search 1's criterion and
		// result theta 8 of search 1 all match the saved object.
		Assert.Equal(2u, r.CompletedSearchCount);
		Assert.Equal(o.GetCriteriaResult(1), r.GetCriteriaResult(1));
		CResultGridPolicy og = o.ResultGridPolicies.Cast<CResultGridPolicy>().Single();
		CResultGridPolicy rg = r.ResultGridPolicies.Cast<CResultGridPolicy>().Single();
		Assert.Equal(3u, rg.Variables[1].GridPointCount);
		Assert.Equal(og.GetResultThetaValue(1, 8), rg.GetResultThetaValue(1, 8));
	}

	[Theory]
	[InlineData("", "is no SOPS project file")]
	[InlineData("search\t1\n", "line 3: Index was outside")]
	[InlineData("colour\tred\n", "line 3: unknown entry 'colour'")]
	[InlineData("criterion\tNothing\n", "line 3: the model has no criterion 'Nothing'")]
	[InlineData("gridpolicy\tOrders\t1\t0\t40\t0\ntheta\t1\t2\n", "line 4: 6 values expected")]
	public void BrokenProjectFilesAreRefusedWithTheirLine(string body, string message)
	{
		string path = Path.GetTempFileName();
		File.WriteAllText(path, body == "" ? "hello\n" : "SOPS project 1\nmodel\t" + Helpers.ModelPath("stock.mdl") + "\n" + body);
		// Every broken file must fail as a FormatException whose message carries the line number
		// and the cause.
		FormatException e = Assert.Throws<FormatException>(() => new CSopsOptimizationClass().Load(path));
		Assert.Contains(message, e.Message);
	}
}

public class AssumptionTests
{
	/// <summary>
	/// The expected parameter names are joined by '|' and split in the test body.
	/// </summary>
	[Theory]
	[InlineData(SopsDistributionType.sdtFixed, "Value")]
	[InlineData(SopsDistributionType.sdtExponential, "Mean")]
	[InlineData(SopsDistributionType.sdtNormal, "Mean|Standard deviation")]
	[InlineData(SopsDistributionType.sdtUniform, "Minimum|Maximum")]
	[InlineData(SopsDistributionType.sdtTriangular, "Minimum|Mode|Maximum")]
	[InlineData(SopsDistributionType.sdtTruncatedNormal, "Mean|Standard deviation|Minimum|Maximum")]
	public void EachDistributionBringsItsParameters(SopsDistributionType type, string names)
	{
		CSopsOptimizationClass o = Helpers.New("profit.mdl");
		CCandidate price = Helpers.Candidate(o.Optimizee.GetAssumptionCandidate(0), "Price");
		ISopsAssumption a = o.Optimizee.Assumptions.Add(price);
		// The assumption is named folder.candidate and starts as a normal distribution.
		Assert.Equal("Market.Price", a.Name);
		Assert.Equal(SopsDistributionType.sdtNormal, a.DistributionType);
		a.DistributionType = type;
		string[] expected = names.Split('|');
		Assert.Equal((uint)expected.Length, a.ParameterCount);
		for (uint i = 0; i < a.ParameterCount; i++)
		{
			Assert.Equal(expected[i], a.GetParameterName(i));
			// Every parameter takes the candidate's unit, and Price is in USD.
			Assert.Equal("USD", a.GetParameterUnit(i));
			// A new type takes the model value for central parameters, 0 for spreads
			Assert.Equal(expected[i] == "Standard deviation" ? 0 : 4, a.GetParameterValue(i));
		}
		// Parameter 0 is set to 9, and the type is then switched to a different one (fixed to
		// uniform, any other to fixed). The new type restores the model value 4, so a value set
		// before the switch is not carried over.
		a.SetParameterValue(0, 9);
		a.DistributionType = type == SopsDistributionType.sdtFixed ? SopsDistributionType.sdtUniform : SopsDistributionType.sdtFixed;
		Assert.Equal(4, a.GetParameterValue(0));
		// Remove takes the assumption out of the optimizee's collection, leaving it empty.
		a.Remove();
		Assert.Empty(o.Optimizee.Assumptions.Cast<object>());
	}

	/// <summary>
	/// The expected draws are the textbook inverses: exponential mean 2 at 0.5 gives −2·ln 0.5 =
	/// 1.386. Normal (1, 2) at 0.975 gives 1 + 2 × 1.95996 = 4.91993. Uniform 2 to 6 at 0.25 gives
	/// 2 + 0.25 × 4 = 3. Triangular (0, 1, 4) has CDF 0.25 at its mode, so 0.125 gives √(0.125·4·1)
	/// = 0.7071 and 0.75 gives 4 − √(0.25·4·3) = 2.2679.
	/// </summary>
	[Theory]
	[InlineData(SopsDistributionType.sdtExponential, new double[] { 2 }, 0.5, 1.3862943611)]
	[InlineData(SopsDistributionType.sdtNormal, new double[] { 1, 2 }, 0.975, 4.9199279690)]
	[InlineData(SopsDistributionType.sdtUniform, new double[] { 2, 6 }, 0.25, 3)]
	[InlineData(SopsDistributionType.sdtTriangular, new double[] { 0, 1, 4 }, 0.125, 0.7071067812)]
	[InlineData(SopsDistributionType.sdtTriangular, new double[] { 0, 1, 4 }, 0.75, 2.2679491924)]
	[InlineData(SopsDistributionType.sdtTruncatedNormal, new double[] { 0, 1, 0, 10 }, 0.5, 0.6744897502)]
	[InlineData(SopsDistributionType.sdtNormal, new double[] { 3, 0 }, 0.9, 3)]
	public void DrawsFollowTheInverseDistribution(SopsDistributionType type, double[] parameters, double u, double expected)
	{
		CSopsOptimizationClass o = Helpers.New("profit.mdl");
		// InverseCdf is reached through the CAssumption class, so the added assumption is cast to
		// it.
		CAssumption a = (CAssumption)o.Optimizee.Assumptions.Add(Helpers.Candidate(o.Optimizee.GetAssumptionCandidate(0), "Price"));
		a.DistributionType = type;
		for (uint i = 0; i < parameters.Length; i++)
			a.SetParameterValue(i, parameters[i]);
		// A normal truncated to 0 to 10 with mean 0 has its median at Φ⁻¹(0.75) = 0.6745. A normal
		// with deviation 0 returns its mean, 3, whatever u is.
		Assert.Equal(expected, a.InverseCdf(u), 6);
	}
}

public class GridPolicyTests
{
	[Fact]
	public void ThetaGridKeepsItsValuesWhenAGridPointCountChanges()
	{
		CSopsOptimizationClass o = Helpers.New("stock.mdl");
		ISopsGridPolicy p = o.Optimizee.GridPolicies.Cast<ISopsGridPolicy>().Single();
		// The single policy of stock.mdl is Orders, limited to 0 to 40 with sigma 0.
		Assert.Equal(new object[] { "Orders", "unit/week", true, 0.0, 40.0, 0.0 },
			new object[] { p.Name, p.Unit, p.IsLimited, p.Min, p.Max, p.Sigma });
		for (int i = 0; i < 6; i++)
			p.SetThetaValue(i, i + 1);  // Stock 3 x Demand.Rate 2

		// Theta values are laid out with the second variable varying fastest. Growing Demand.Rate
		// to 3 points keeps each value at its grid coordinate and appends a 0 to each Stock row: 1
		// 2 0, 3 4 0, 5 6 0.
		p.Variables[1].GridPointCount = 3;
		Assert.Equal(new double[] { 1, 2, 0, 3, 4, 0, 5, 6, 0 }, Enumerable.Range(0, 9).Select(p.GetThetaValue));

		// A count of 0 still leaves one Stock row, 3 values in all, so index 3 is out of range.
		p.Variables[0].GridPointCount = 0;
		Assert.Equal(new double[] { 1, 2, 0 }, Enumerable.Range(0, 3).Select(p.GetThetaValue));
		Assert.Throws<IndexOutOfRangeException>(() => p.GetThetaValue(3));

		// Growing Stock back to 2 gives a new zero row; the values dropped at the previous step
		// are not restored.
		p.Variables[0].GridPointCount = 2;
		Assert.Equal(new double[] { 1, 2, 0, 0, 0, 0 }, Enumerable.Range(0, 6).Select(p.GetThetaValue));
	}

	/// <summary>
	/// A one-step model whose policy P, limited to 0 to 100, depends on the constants X and Y, and
	/// whose auxiliary Out reads P so it can be the criterion.
	/// </summary>
	const string GridModel = "time 0 1 1\nconstant X = 0.25\nconstant Y = 0.5\n"
		+ "policy P (0 100) : X 2 0 1, Y 2 0 1\nauxiliary Out = P\n";

	/// <summary>
	/// With theta 0, 10, 20, 30 on the corners (X,Y) = (0,0), (0,1), (1,0), (1,1), X 0.25 and Y 0.5
	/// give 0.25 × 20 + 0.5 × 10 = 10. A max of 5 holds that 10 down to 5. X 3 and Y −1 fall back
	/// to the corner (1,0), which is 20.
	/// </summary>
	[Theory]
	[InlineData(0.25, 0.5, 100, 10)]   // bilinear between the four theta values
	[InlineData(0.25, 0.5, 5, 5)]      // held to the limit
	[InlineData(3, -1, 100, 20)]       // clamped to the grid
	public void PolicyIsInterpolatedFromItsThetaGrid(double x, double y, double max, double expected)
	{
		CSopsOptimizationClass o = new CSopsOptimizationClass();
		// The constants are substituted into the model text, and a fresh project is built from the
		// rewritten file.
		o.InitNew(Helpers.WriteModel(GridModel.Replace("X = 0.25", "X = " + x).Replace("Y = 0.5", "Y = " + y)));
		o.Optimizee.Criteria = Helpers.Criteria(o, "Out");
		ISopsGridPolicy p = o.Optimizee.GridPolicies.Cast<ISopsGridPolicy>().Single();
		p.Max = max;
		p.Active = false;
		for (int i = 0; i < 4; i++)
			p.SetThetaValue(i, 10 * i);
		o.MaxIterationCount = 0;
		Helpers.RunToEnd(o);
		Assert.Equal(expected, o.GetCriteriaResult(0), 9);
	}
}
