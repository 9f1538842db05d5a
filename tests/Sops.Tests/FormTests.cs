/*
 * Drives the Windows Forms front end on the test thread. A project is saved and opened in
 * MainForm, and private controls and handlers are reached by name through reflection. Input is
 * typed into a control and its Leave handler is called directly, and errors are read from the
 * page's ErrorProvider. Modal dialogs and message boxes pump their own message loop, so a WinForms
 * Timer on the same thread finds and closes them while the blocking call is running.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Optimize;
using Sops;
using Xunit;

static class FormHelpers
{
	/// <summary>
	/// Looks up a non-public instance field on the object's runtime type; GetField gives null for
	/// an unknown name, so a misspelt name fails with a NullReferenceException.
	/// </summary>
	public static T Field<T>(object form, string name)
	{
		return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
	}

	/// <summary>
	/// The args become the invoked method's parameter list; an exception inside the handler arrives
	/// wrapped in a TargetInvocationException.
	/// </summary>
	public static object Call(object form, string name, params object[] args)
	{
		return form.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
	}

	/// <summary>The page of type T, on its shown tab.</summary>
	public static T Page<T>(MainForm main) where T : PropertyForm
	{
		// Finds the one page of type T among the main form's pages, then selects its tab so that
		// the page is shown.
		T page = Field<PropertyForm[]>(main, "m_Pages").OfType<T>().Single();
		TabPage tab = (TabPage)page.Parent;
		((TabControl)tab.Parent).SelectedTab = tab;
		// Pumping messages lets the tab change and the page's handlers run before the test reads
		// controls.
		Application.DoEvents();
		return page;
	}

	public static string Error(PropertyForm page, Control control)
	{
		return Field<ErrorProvider>(page, "errorProvider").GetError(control);
	}

	/// <summary>
	/// MainForm opens a path, so the project is first saved to a temporary file; Show followed by
	/// DoEvents lets the load fill the pages.
	/// </summary>
	public static MainForm Open(CSopsOptimizationClass o)
	{
		string path = Path.GetTempFileName();
		o.Save(path);
		MainForm main = new MainForm(path);
		main.Show();
		Application.DoEvents();
		return main;
	}

	/// <summary>Runs open, which shows a dialog of type T; a timer on this thread closes it with its button.</summary>
	public static T CloseDialog<T>(Action open, string button) where T : Form
	{
		// The timer ticks every 100 ms, and only while open() is pumping messages in the dialog's
		// loop.
		T dialog = null;
		Timer timer = new Timer();
		timer.Interval = 100;
		timer.Tick += delegate
		{
			// The dialog found on an earlier tick is kept, because it leaves Application.OpenForms
			// once closed and is still returned afterwards. If no dialog ever appears, the method
			// returns null.
			dialog = Application.OpenForms.OfType<T>().FirstOrDefault() ?? dialog;
			if (dialog != null && dialog.Visible)
				Field<Button>(dialog, button).PerformClick();
		};
		timer.Start();
		open();
		timer.Stop();
		return dialog;
	}
}

public class MainFormTests
{
	[Fact]
	public void TwoArgumentsAreRefusedWithExitCodeOne()
	{
		// The message box runs its own loop: a timer on this thread closes it
		Timer timer = new Timer();
		bool shown = false;
		timer.Interval = 200;
		timer.Tick += delegate
		{
			// ToArray copies the matching forms first, since closing a form changes
			// Application.OpenForms during the loop.
			foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.GetType().DeclaringType == typeof(MessageBox)).ToArray())
			{
				shown = true;
				form.Close();
			}
		};
		timer.Start();
		MethodInfo main = typeof(ApplicationEntry).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
		// The string array is wrapped in an object array so that it reaches Main as its single
		// argument, and two file names must give exit code 1.
		Assert.Equal(1, main.Invoke(null, new object[] { new string[] { "a.sops", "b.sops" } }));
		timer.Stop();
		Assert.True(shown);
	}

	[Fact]
	public void OpenedProjectFillsEveryPageAndTheTitleFollowsChanges()
	{
		CSopsOptimizationClass o = Helpers.New("stock.mdl");
		o.SearchSeed = 42;
		MainForm main = FormHelpers.Open(o);
		// The title is "Sops - " followed by the file name of the opened project.
		Assert.Equal("Sops - " + Path.GetFileName(o.Path), main.Text);
		GeneralForm general = FormHelpers.Page<GeneralForm>(main);
		Assert.True(general.Enabled);
		Assert.Equal("20", FormHelpers.Field<TextBox>(general, "tbTimeHorizon").Text);
		// The label takes the model's time unit, week, and the '&' marks the access key.
		Assert.Equal("Time hori&zon (week):", FormHelpers.Field<Label>(general, "lblTimeHorizon").Text);
		Assert.Equal(42, FormHelpers.Field<NumericUpDown>(general, "nudSearchSeed").Value);
		// Save takes the value still being typed
		TextBox horizon = FormHelpers.Field<TextBox>(general, "tbTimeHorizon");
		horizon.Focus();
		horizon.Text = "25";
		// The save handler is called while the horizon box still has focus, and reading the file
		// through a new Project shows the typed 25 was written.
		FormHelpers.Call(main, "miSave_Click", null, EventArgs.Empty);
		Assert.Equal(25, new Project(o.Path, false).Optimization.Optimizee.TimeHorizon);
		// stock.mdl gives five top-level criteria candidates and one grid policy.
		Assert.Equal(5, FormHelpers.Field<TreeView>(FormHelpers.Page<CriteriaForm>(main), "tvCandidates").Nodes.Count);
		Assert.Equal(1, FormHelpers.Field<TreeView>(FormHelpers.Page<GridPoliciesForm>(main), "tvPolicies").Nodes.Count);

		// Changing a setting on the open project appends " *" to the title. NewProject then resets
		// the title to Untitled and refills the General page with profit.mdl's horizon of 10.
		main.Project.Optimization.SearchCount = 4;
		Assert.EndsWith(" *", main.Text);
		main.NewProject(Helpers.ModelPath("profit.mdl"));
		Assert.Equal("Sops - Untitled", main.Text);
		Assert.Equal("10", FormHelpers.Field<TextBox>(general, "tbTimeHorizon").Text);
	}
}

public class GeneralFormTests
{
	[Fact]
	public void FieldsKeepValidInputAndRefuseTheRest()
	{
		MainForm main = FormHelpers.Open(Helpers.New("profit.mdl"));
		GeneralForm general = FormHelpers.Page<GeneralForm>(main);
		ISopsOptimizee z = main.Project.Optimization.Optimizee;

		TextBox horizon = FormHelpers.Field<TextBox>(general, "tbTimeHorizon");
		// Text that is not a number sets an error on the box and leaves the horizon at 10; a valid
		// 12.5 clears the error and is stored.
		horizon.Text = "abc";
		FormHelpers.Call(general, "tbTimeHorizon_Leave", horizon, EventArgs.Empty);
		Assert.NotEqual("", FormHelpers.Error(general, horizon));
		Assert.Equal(10, z.TimeHorizon);
		horizon.Text = "12.5";
		FormHelpers.Call(general, "tbTimeHorizon_Leave", horizon, EventArgs.Empty);
		Assert.Equal("", FormHelpers.Error(general, horizon));
		Assert.Equal(12.5, z.TimeHorizon);

		NumericUpDown count = FormHelpers.Field<NumericUpDown>(general, "nudSearchCount");
		// 500 is refused for the search count, and the count stays at 1.
		count.Text = "500";
		FormHelpers.Call(general, "nudSearchCount_Leave", count, EventArgs.Empty);
		Assert.NotEqual("", FormHelpers.Error(general, count));
		Assert.Equal(1u, main.Project.Optimization.SearchCount);

		// The radio button and the combo box write through at once, without a Leave call; index 1
		// selects the eclectic optimizer.
		FormHelpers.Field<RadioButton>(general, "rbLatinHypercube").Checked = true;
		Assert.Equal(SopsRandomNumberGeneratorType.LHC, z.RandomType);
		FormHelpers.Field<ComboBox>(general, "cbOptimizerType").SelectedIndex = 1;
		Assert.Equal(SopsOptimizerType.Eclectic, main.Project.Optimization.OptimizerType);
		// The settings dialog is released when it closes
		Assert.True(FormHelpers.CloseDialog<EclicticSettingsForm>(() => FormHelpers.Call(general, "pbOptimizerSettings_Click", null, EventArgs.Empty), "btnCancel").IsDisposed);
	}

	[Fact]
	public void EclecticDialogRefusesSharesOverAHundredPercent()
	{
		// The dialog shows shares as whole percents: 60 stores 0.6.
		EclicticOptimizerSettings settings = new EclicticOptimizerSettings();
		EclicticSettingsForm form = new EclicticSettingsForm(settings);
		NumericUpDown same = FormHelpers.Field<NumericUpDown>(form, "nudSame");
		// Crossovers take what the shares leave: 30 leaves 10, so the other default shares add up
		// to 60. With 60 the total reaches 120, the label shows 0 with an error, and validation
		// fails.
		same.Text = "60";
		FormHelpers.Call(form, "nudSame_Leave", same, EventArgs.Empty);
		Assert.Equal(0.6, settings.SamePart);
		Assert.Equal("0", FormHelpers.Field<Label>(form, "lblCrossovers").Text);
		Assert.NotEqual("", FormHelpers.Error(form, FormHelpers.Field<Label>(form, "lblCrossovers")));
		Assert.False((bool)FormHelpers.Call(form, "ValidateSettings"));

		same.Text = "30";
		FormHelpers.Call(form, "nudSame_Leave", same, EventArgs.Empty);
		Assert.Equal("10", FormHelpers.Field<Label>(form, "lblCrossovers").Text);
		Assert.True((bool)FormHelpers.Call(form, "ValidateSettings"));
	}

	[Fact]
	public void EclecticDialogKeepsWholePercents()
	{
		EclicticOptimizerSettings settings = new EclicticOptimizerSettings();
		// 0.29 must show as 29, although 0.29 × 100 in double is 28.999999999999996 and would
		// truncate to 28.
		settings.SamePart = 0.29;
		Assert.Equal(29, FormHelpers.Field<NumericUpDown>(new EclicticSettingsForm(settings), "nudSame").Value);

		// Crossovers read 0 here as well, yet ValidateSettings accepts these shares, so a count of
		// 0 alone is not what the check refuses.
		settings.ExtPart = 0.3;
		settings.BestvPart = 0.4;
		EclicticSettingsForm form = new EclicticSettingsForm(settings);
		NumericUpDown same = FormHelpers.Field<NumericUpDown>(form, "nudSame");
		same.Text = "10";
		FormHelpers.Call(form, "nudSame_Leave", same, EventArgs.Empty);
		Assert.Equal("0", FormHelpers.Field<Label>(form, "lblCrossovers").Text);
		Assert.True((bool)FormHelpers.Call(form, "ValidateSettings"));
	}
}
