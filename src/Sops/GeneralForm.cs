/*
 * Shows and edits a project's optimization settings: search count and seed, optimizer type and
 * iteration limit, simulation count, seed and sampling method, and time horizon, step and sample
 * resolution. UpdateUi copies values from Project.Optimization and its Optimizee into the controls
 * and adds the project's time unit to the time labels. Numeric and text fields write back to the
 * project only when focus leaves them and the base-class parse helper accepts the value. The radio
 * buttons and combo box write on every change. The Settings button edits a clone of the optimizer
 * settings and copies it back only on OK.
 */
#region Using directives

using System;
using System.Windows.Forms;
using System.Diagnostics;
using Optimize;

#endregion

namespace Sops
{
    public class GeneralForm : PropertyForm
    {
        private GroupBox gbSearches;
        private Label lblSearchCount;
        private NumericUpDown nudSearchCount;
        private Label lblSearchSeed;
        private NumericUpDown nudSearchSeed;
        private GroupBox gbOptimizer;
        private Label lblMaxIterationCount;
        private NumericUpDown nudMaxIterationCount;
        private GroupBox gbMCLH;
        private Label lblSimulationCount;
        private NumericUpDown nudSimulationCount;
        private Label lblSimulationSeed;
        private NumericUpDown nudSimulationSeed;
        private RadioButton rbMonteCarlo;
        private RadioButton rbLatinHypercube;
        private TextBox tbSampleResolution;
        private Label lblSampleResolution;
        private GroupBox gbSimulation;
        private Label lblTimeHorizon;
        private TextBox tbTimeHorizon;
        private Label lblTimeStep;
        private TextBox tbTimeStep;
        private Label label1;
        private ComboBox cbOptimizerType;
        private Button pbOptimizerSettings;

        private System.ComponentModel.Container components = null;

        /// <summary>
        /// UpdateUi must run after InitializeComponent, because it writes into the controls that
        /// method creates.
        /// </summary>
        public GeneralForm(MainForm mainForm) : base(mainForm)
        {
            Debug.Assert(mainForm != null);

            InitializeComponent();
            UpdateUi();
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Setting the controls here raises their change handlers, which write the same values
        /// straight back to the project.
        /// </summary>
        protected override void UpdateUi()
        {
            // Update regular controls
            if (Project != null)
            {
                var optimization = Project.Optimization;
                var optimizee = optimization.Optimizee;

                // Search
                nudSearchCount.Value = optimization.SearchCount;
                nudSearchSeed.Value = optimization.SearchSeed;
                // The combo box index is used as the enum's integer value, so the items must stay
                // in the same order as SopsOptimizerType. A change of index also runs
                // cbOptimizerType_SelectedIndexChanged, which sets whether the Settings button is
                // enabled.
                cbOptimizerType.SelectedIndex = (int)optimization.OptimizerType;
                nudMaxIterationCount.Value = optimization.MaxIterationCount;

                // Simulation
                nudSimulationCount.Value = optimizee.SimulationCount;
                nudSimulationSeed.Value = optimizee.RandomSeed;
                // Each radio button is set from its own comparison, so a RandomType that is
                // neither value leaves both unchecked.
                rbLatinHypercube.Checked = (optimizee.RandomType == SopsRandomNumberGeneratorType.LHC);
                rbMonteCarlo.Checked = (optimizee.RandomType == SopsRandomNumberGeneratorType.MC);

                tbSampleResolution.Text = optimizee.SampleResolution.ToString();
                tbTimeHorizon.Text = optimizee.TimeHorizon.ToString();
                tbTimeStep.Text = optimizee.TimeStep.ToString();
            }

            // Update control labels depending on units
            var timeUnit = TimeUnitString();
            UpdateControlLabelWithUnit( lblSampleResolution, timeUnit );
            UpdateControlLabelWithUnit( lblTimeHorizon, timeUnit );
            UpdateControlLabelWithUnit( lblTimeStep, timeUnit );
        }

        private void nudSearchCount_Leave(object sender, EventArgs e)
        {
            // Only 1 to 100 is accepted here, although the control itself allows up to 10000000. A
            // rejected entry leaves the project's value unchanged.
            if (UintFromControl(nudSearchCount, 1, 100, out var value))
            {
                // Needed since users may write in value manually
                nudSearchCount.Value = value;
                // Reads back from the control, which now holds the value just parsed.
                Project.Optimization.SearchCount = (uint)nudSearchCount.Value;
            }
        }

        private void nudSearchSeed_Leave(object sender, EventArgs e)
        {
            if (UintFromControl(nudSearchSeed, 0, 9999, out var value))
            {
                // Needed since users may write in value manually
                nudSearchSeed.Value = value;
                Project.Optimization.SearchSeed = (uint) nudSearchSeed.Value;
            }
        }

        private void nudMaxIterationCount_Leave(object sender, EventArgs e)
        {
            // Zero is accepted as an iteration limit.
            if (UintFromControl(nudMaxIterationCount, 0, 10000, out var value))
            {
                // Needed since users may write in value manually
                nudMaxIterationCount.Value = value;
                Project.Optimization.MaxIterationCount = (uint)nudMaxIterationCount.Value;
            }
        }

        private void nudSimulationCount_Leave(object sender, EventArgs e)
        {
            if (UintFromControl(nudSimulationCount, 1, 10000, out var value))
            {
                // Needed since users may write in value manually
                nudSimulationCount.Value = value;
                Project.Optimization.Optimizee.SimulationCount = (uint)nudSimulationCount.Value;
            }
        }

        private void nudSimulationSeed_Leave(object sender, EventArgs e)
        {
            if (UintFromControl(nudSimulationSeed, 0, 9999, out var value))
            {
                // Needed since users may write in value manually
                nudSimulationSeed.Value = value;
                Project.Optimization.Optimizee.RandomSeed = (uint)nudSimulationSeed.Value;
            }
        }

        private void tbTimeHorizon_Leave(object sender, EventArgs e)
        {
            // The bounds 0 and double.MaxValue go to the base-class helper; a value it rejects is
            // not stored.
            if (DoubleFromControl(tbTimeHorizon, 0, double.MaxValue, out var value))
            {
                Project.Optimization.Optimizee.TimeHorizon = value;
            }
        }

        private void tbTimeStep_Leave(object sender, EventArgs e)
        {
            if (DoubleFromControl(tbTimeStep, 0, double.MaxValue, out var value))
            {
                Project.Optimization.Optimizee.TimeStep = value;
            }
        }

        private void tbSampleResolution_Leave(object sender, EventArgs e)
        {
            if (DoubleFromControl(tbSampleResolution, 0, double.MaxValue, out var value))
            {
                Project.Optimization.Optimizee.SampleResolution = value;
            }
        }

        /// <summary>
        /// CheckedChanged fires on both buttons when the choice moves; only the one now checked
        /// writes, so the button being cleared never overwrites the new type.
        /// </summary>
        private void rbLatinHypercube_CheckedChanged(object sender, EventArgs e)
        {
            if (rbLatinHypercube.Checked)
            {
                Project.Optimization.Optimizee.RandomType = SopsRandomNumberGeneratorType.LHC;
            }
        }

        private void rbMonteCarlo_CheckedChanged(object sender, EventArgs e)
        {
            if (rbMonteCarlo.Checked)
            {
                Project.Optimization.Optimizee.RandomType = SopsRandomNumberGeneratorType.MC;
            }
        }

        private string TimeUnitString()
        {
            // The empty string stands in for a missing project, so the labels get no unit.
            return Project != null ? Project.Optimization.Optimizee.TimeUnit : "";
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.gbSearches = new System.Windows.Forms.GroupBox();
            this.nudSearchSeed = new System.Windows.Forms.NumericUpDown();
            this.lblSearchSeed = new System.Windows.Forms.Label();
            this.lblSearchCount = new System.Windows.Forms.Label();
            this.nudSearchCount = new System.Windows.Forms.NumericUpDown();
            this.nudSimulationCount = new System.Windows.Forms.NumericUpDown();
            this.nudSimulationSeed = new System.Windows.Forms.NumericUpDown();
            this.tbSampleResolution = new System.Windows.Forms.TextBox();
            this.tbTimeHorizon = new System.Windows.Forms.TextBox();
            this.tbTimeStep = new System.Windows.Forms.TextBox();
            this.gbMCLH = new System.Windows.Forms.GroupBox();
            this.rbMonteCarlo = new System.Windows.Forms.RadioButton();
            this.lblSimulationCount = new System.Windows.Forms.Label();
            this.lblSimulationSeed = new System.Windows.Forms.Label();
            this.lblSampleResolution = new System.Windows.Forms.Label();
            this.rbLatinHypercube = new System.Windows.Forms.RadioButton();
            this.gbSimulation = new System.Windows.Forms.GroupBox();
            this.lblTimeHorizon = new System.Windows.Forms.Label();
            this.lblTimeStep = new System.Windows.Forms.Label();
            this.gbOptimizer = new System.Windows.Forms.GroupBox();
            this.pbOptimizerSettings = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.cbOptimizerType = new System.Windows.Forms.ComboBox();
            this.nudMaxIterationCount = new System.Windows.Forms.NumericUpDown();
            this.lblMaxIterationCount = new System.Windows.Forms.Label();
            this.gbSearches.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudSearchSeed)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudSearchCount)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudSimulationCount)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudSimulationSeed)).BeginInit();
            this.gbMCLH.SuspendLayout();
            this.gbSimulation.SuspendLayout();
            this.gbOptimizer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudMaxIterationCount)).BeginInit();
            this.SuspendLayout();
            // 
            // gbSearches
            // 
            this.gbSearches.Controls.Add(this.nudSearchSeed);
            this.gbSearches.Controls.Add(this.lblSearchSeed);
            this.gbSearches.Controls.Add(this.lblSearchCount);
            this.gbSearches.Controls.Add(this.nudSearchCount);
            this.gbSearches.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.gbSearches.Location = new System.Drawing.Point(0, 0);
            this.gbSearches.Name = "gbSearches";
            this.gbSearches.Size = new System.Drawing.Size(272, 64);
            this.gbSearches.TabIndex = 0;
            this.gbSearches.TabStop = false;
            this.gbSearches.Text = "Searches";
            // 
            // nudSearchSeed
            // 
            this.errorProvider.SetIconPadding(this.nudSearchSeed, -32);
            this.nudSearchSeed.Location = new System.Drawing.Point(144, 32);
            this.nudSearchSeed.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.nudSearchSeed.Name = "nudSearchSeed";
            this.nudSearchSeed.TabIndex = 3;
            this.nudSearchSeed.Leave += new System.EventHandler(this.nudSearchSeed_Leave);
            // 
            // lblSearchSeed
            // 
            this.lblSearchSeed.AutoSize = true;
            this.lblSearchSeed.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblSearchSeed.Location = new System.Drawing.Point(144, 16);
            this.lblSearchSeed.Name = "lblSearchSeed";
            this.lblSearchSeed.Size = new System.Drawing.Size(86, 16);
            this.lblSearchSeed.TabIndex = 2;
            this.lblSearchSeed.Text = "S&eed (0 - 9999):";
            // 
            // lblSearchCount
            // 
            this.lblSearchCount.AutoSize = true;
            this.lblSearchCount.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblSearchCount.Location = new System.Drawing.Point(8, 16);
            this.lblSearchCount.Name = "lblSearchCount";
            this.lblSearchCount.Size = new System.Drawing.Size(38, 16);
            this.lblSearchCount.TabIndex = 0;
            this.lblSearchCount.Text = "&Count:";
            // 
            // nudSearchCount
            // 
            this.errorProvider.SetIconPadding(this.nudSearchCount, -32);
            this.nudSearchCount.Location = new System.Drawing.Point(8, 32);
            this.nudSearchCount.Maximum = new decimal(new int[] {
            10000000,
            0,
            0,
            0});
            this.nudSearchCount.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudSearchCount.Name = "nudSearchCount";
            this.nudSearchCount.TabIndex = 1;
            this.nudSearchCount.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudSearchCount.Leave += new System.EventHandler(this.nudSearchCount_Leave);
            // 
            // nudSimulationCount
            // 
            this.errorProvider.SetIconPadding(this.nudSimulationCount, -32);
            this.nudSimulationCount.Location = new System.Drawing.Point(8, 32);
            this.nudSimulationCount.Maximum = new decimal(new int[] {
            10000000,
            0,
            0,
            0});
            this.nudSimulationCount.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudSimulationCount.Name = "nudSimulationCount";
            this.nudSimulationCount.TabIndex = 1;
            this.nudSimulationCount.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudSimulationCount.Leave += new System.EventHandler(this.nudSimulationCount_Leave);
            // 
            // nudSimulationSeed
            // 
            this.errorProvider.SetIconPadding(this.nudSimulationSeed, -32);
            this.nudSimulationSeed.Location = new System.Drawing.Point(144, 32);
            this.nudSimulationSeed.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.nudSimulationSeed.Name = "nudSimulationSeed";
            this.nudSimulationSeed.TabIndex = 3;
            this.nudSimulationSeed.Leave += new System.EventHandler(this.nudSimulationSeed_Leave);
            // 
            // tbSampleResolution
            // 
            this.errorProvider.SetIconPadding(this.tbSampleResolution, -16);
            this.tbSampleResolution.Location = new System.Drawing.Point(144, 72);
            this.tbSampleResolution.Name = "tbSampleResolution";
            this.tbSampleResolution.Size = new System.Drawing.Size(120, 20);
            this.tbSampleResolution.TabIndex = 7;
            this.tbSampleResolution.Text = "";
            this.tbSampleResolution.Leave += new System.EventHandler(this.tbSampleResolution_Leave);
            // 
            // tbTimeHorizon
            // 
            this.errorProvider.SetIconPadding(this.tbTimeHorizon, -16);
            this.tbTimeHorizon.Location = new System.Drawing.Point(8, 32);
            this.tbTimeHorizon.Name = "tbTimeHorizon";
            this.tbTimeHorizon.Size = new System.Drawing.Size(120, 20);
            this.tbTimeHorizon.TabIndex = 1;
            this.tbTimeHorizon.Text = "";
            this.tbTimeHorizon.Leave += new System.EventHandler(this.tbTimeHorizon_Leave);
            // 
            // tbTimeStep
            // 
            this.errorProvider.SetIconPadding(this.tbTimeStep, -16);
            this.tbTimeStep.Location = new System.Drawing.Point(144, 32);
            this.tbTimeStep.Name = "tbTimeStep";
            this.tbTimeStep.Size = new System.Drawing.Size(120, 20);
            this.tbTimeStep.TabIndex = 3;
            this.tbTimeStep.Text = "";
            this.tbTimeStep.Leave += new System.EventHandler(this.tbTimeStep_Leave);
            // 
            // gbMCLH
            // 
            this.gbMCLH.Controls.Add(this.rbMonteCarlo);
            this.gbMCLH.Controls.Add(this.lblSimulationCount);
            this.gbMCLH.Controls.Add(this.nudSimulationCount);
            this.gbMCLH.Controls.Add(this.lblSimulationSeed);
            this.gbMCLH.Controls.Add(this.nudSimulationSeed);
            this.gbMCLH.Controls.Add(this.lblSampleResolution);
            this.gbMCLH.Controls.Add(this.tbSampleResolution);
            this.gbMCLH.Controls.Add(this.rbLatinHypercube);
            this.gbMCLH.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.gbMCLH.Location = new System.Drawing.Point(0, 160);
            this.gbMCLH.Name = "gbMCLH";
            this.gbMCLH.Size = new System.Drawing.Size(272, 100);
            this.gbMCLH.TabIndex = 2;
            this.gbMCLH.TabStop = false;
            this.gbMCLH.Text = "Monte Carlo/Latin hypercube runs";
            // 
            // rbMonteCarlo
            // 
            this.rbMonteCarlo.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.rbMonteCarlo.Location = new System.Drawing.Point(8, 59);
            this.rbMonteCarlo.Name = "rbMonteCarlo";
            this.rbMonteCarlo.Size = new System.Drawing.Size(128, 16);
            this.rbMonteCarlo.TabIndex = 4;
            this.rbMonteCarlo.Text = "M&onte Carlo";
            this.rbMonteCarlo.CheckedChanged += new System.EventHandler(this.rbMonteCarlo_CheckedChanged);
            // 
            // lblSimulationCount
            // 
            this.lblSimulationCount.AutoSize = true;
            this.lblSimulationCount.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblSimulationCount.Location = new System.Drawing.Point(8, 16);
            this.lblSimulationCount.Name = "lblSimulationCount";
            this.lblSimulationCount.Size = new System.Drawing.Size(91, 16);
            this.lblSimulationCount.TabIndex = 0;
            this.lblSimulationCount.Text = "Si&mulation count:";
            // 
            // lblSimulationSeed
            // 
            this.lblSimulationSeed.AutoSize = true;
            this.lblSimulationSeed.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblSimulationSeed.Location = new System.Drawing.Point(144, 16);
            this.lblSimulationSeed.Name = "lblSimulationSeed";
            this.lblSimulationSeed.Size = new System.Drawing.Size(86, 16);
            this.lblSimulationSeed.TabIndex = 2;
            this.lblSimulationSeed.Text = "See&d (0 - 9999):";
            // 
            // lblSampleResolution
            // 
            this.lblSampleResolution.AutoSize = true;
            this.lblSampleResolution.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblSampleResolution.Location = new System.Drawing.Point(144, 56);
            this.lblSampleResolution.Name = "lblSampleResolution";
            this.lblSampleResolution.Size = new System.Drawing.Size(118, 16);
            this.lblSampleResolution.TabIndex = 6;
            this.lblSampleResolution.Tag = "Sample &resolution%s:";
            this.lblSampleResolution.Text = "Sample &resolution (yr):";
            // 
            // rbLatinHypercube
            // 
            this.rbLatinHypercube.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.rbLatinHypercube.Location = new System.Drawing.Point(8, 78);
            this.rbLatinHypercube.Name = "rbLatinHypercube";
            this.rbLatinHypercube.Size = new System.Drawing.Size(120, 16);
            this.rbLatinHypercube.TabIndex = 5;
            this.rbLatinHypercube.Text = "&Latin hypercube";
            this.rbLatinHypercube.CheckedChanged += new System.EventHandler(this.rbLatinHypercube_CheckedChanged);
            // 
            // gbSimulation
            // 
            this.gbSimulation.Controls.Add(this.lblTimeHorizon);
            this.gbSimulation.Controls.Add(this.tbTimeHorizon);
            this.gbSimulation.Controls.Add(this.tbTimeStep);
            this.gbSimulation.Controls.Add(this.lblTimeStep);
            this.gbSimulation.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.gbSimulation.Location = new System.Drawing.Point(0, 264);
            this.gbSimulation.Name = "gbSimulation";
            this.gbSimulation.Size = new System.Drawing.Size(272, 64);
            this.gbSimulation.TabIndex = 3;
            this.gbSimulation.TabStop = false;
            this.gbSimulation.Text = "Simulation";
            // 
            // lblTimeHorizon
            // 
            this.lblTimeHorizon.AutoSize = true;
            this.lblTimeHorizon.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblTimeHorizon.Location = new System.Drawing.Point(8, 16);
            this.lblTimeHorizon.Name = "lblTimeHorizon";
            this.lblTimeHorizon.Size = new System.Drawing.Size(93, 16);
            this.lblTimeHorizon.TabIndex = 0;
            this.lblTimeHorizon.Tag = "Time hori&zon%s:";
            this.lblTimeHorizon.Text = "Time hori&zon (yr):";
            // 
            // lblTimeStep
            // 
            this.lblTimeStep.AutoSize = true;
            this.lblTimeStep.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblTimeStep.Location = new System.Drawing.Point(144, 16);
            this.lblTimeStep.Name = "lblTimeStep";
            this.lblTimeStep.Size = new System.Drawing.Size(77, 16);
            this.lblTimeStep.TabIndex = 2;
            this.lblTimeStep.Tag = "Time &step%s:";
            this.lblTimeStep.Text = "Time &step (yr):";
            // 
            // gbOptimizer
            // 
            this.gbOptimizer.Controls.Add(this.pbOptimizerSettings);
            this.gbOptimizer.Controls.Add(this.label1);
            this.gbOptimizer.Controls.Add(this.cbOptimizerType);
            this.gbOptimizer.Controls.Add(this.nudMaxIterationCount);
            this.gbOptimizer.Controls.Add(this.lblMaxIterationCount);
            this.gbOptimizer.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.gbOptimizer.Location = new System.Drawing.Point(0, 64);
            this.gbOptimizer.Name = "gbOptimizer";
            this.gbOptimizer.Size = new System.Drawing.Size(272, 88);
            this.gbOptimizer.TabIndex = 1;
            this.gbOptimizer.TabStop = false;
            this.gbOptimizer.Text = "Optimizer";
            // 
            // pbOptimizerSettings
            // 
            this.pbOptimizerSettings.Location = new System.Drawing.Point(8, 60);
            this.pbOptimizerSettings.Name = "pbOptimizerSettings";
            this.pbOptimizerSettings.Size = new System.Drawing.Size(120, 23);
            this.pbOptimizerSettings.TabIndex = 4;
            this.pbOptimizerSettings.Text = "Settings...";
            this.pbOptimizerSettings.Click += new System.EventHandler(this.pbOptimizerSettings_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "Type:";
            // 
            // cbOptimizerType
            // 
            this.cbOptimizerType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbOptimizerType.ItemHeight = 13;
            this.cbOptimizerType.Items.AddRange(new object[] {
            "Gradient method",
            "Eclectic"});
            this.cbOptimizerType.Location = new System.Drawing.Point(8, 32);
            this.cbOptimizerType.Name = "cbOptimizerType";
            this.cbOptimizerType.Size = new System.Drawing.Size(120, 21);
            this.cbOptimizerType.TabIndex = 1;
            this.cbOptimizerType.SelectedIndexChanged += new System.EventHandler(this.cbOptimizerType_SelectedIndexChanged);
            // 
            // nudMaxIterationCount
            // 
            this.errorProvider.SetIconPadding(this.nudMaxIterationCount, -32);
            this.nudMaxIterationCount.Location = new System.Drawing.Point(144, 32);
            this.nudMaxIterationCount.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudMaxIterationCount.Name = "nudMaxIterationCount";
            this.nudMaxIterationCount.TabIndex = 3;
            this.nudMaxIterationCount.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudMaxIterationCount.Leave += new System.EventHandler(this.nudMaxIterationCount_Leave);
            // 
            // lblMaxIterationCount
            // 
            this.lblMaxIterationCount.AutoSize = true;
            this.lblMaxIterationCount.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblMaxIterationCount.Location = new System.Drawing.Point(144, 16);
            this.lblMaxIterationCount.Name = "lblMaxIterationCount";
            this.lblMaxIterationCount.Size = new System.Drawing.Size(103, 16);
            this.lblMaxIterationCount.TabIndex = 2;
            this.lblMaxIterationCount.Text = "Ma&x iteration count:";
            // 
            // GeneralForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(536, 416);
            this.ControlBox = false;
            this.Controls.Add(this.gbOptimizer);
            this.Controls.Add(this.gbMCLH);
            this.Controls.Add(this.gbSearches);
            this.Controls.Add(this.gbSimulation);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GeneralForm";
            this.ShowInTaskbar = false;
            this.gbSearches.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.nudSearchSeed)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudSearchCount)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudSimulationCount)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudSimulationSeed)).EndInit();
            this.gbMCLH.ResumeLayout(false);
            this.gbSimulation.ResumeLayout(false);
            this.gbOptimizer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.nudMaxIterationCount)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private void pbOptimizerSettings_Click(object sender, EventArgs e)
        {
            // The cast assumes non-gradient optimizers return EclicticOptimizerSettings; the
            // button is disabled for the gradient method.
            var defaultSetting = (EclicticOptimizerSettings)Project.Optimization.GetOptimizerSettings();
            // The dialog edits a clone, so Cancel leaves the project's settings untouched.
            var setting = defaultSetting.Clone();

            var eclicticSettingsForm = new EclicticSettingsForm(setting);
            if (eclicticSettingsForm.ShowDialog(this) == DialogResult.OK)
            {
                // CopyFrom updates the existing settings object in place rather than replacing it.
                defaultSetting.CopyFrom(setting);
            }
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
            eclicticSettingsForm.Dispose();
        }

        private void cbOptimizerType_SelectedIndexChanged(object sender, EventArgs e)
        {
            var type = (SopsOptimizerType)cbOptimizerType.SelectedIndex;
            Project.Optimization.OptimizerType = type;
            // The gradient method has no settings dialog, so the button is enabled only for other
            // types.
            pbOptimizerSettings.Enabled = (type != SopsOptimizerType.GradientMethod);
        }
    }
}
