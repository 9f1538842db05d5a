/*
 * Edits an EclicticOptimizerSettings object through a fixed dialog. The constructor loads the
 * settings into the controls, turning fractions into whole percentages. Each field's Leave handler
 * checks the entry and writes it straight back into the shared settings object, so there is no
 * separate apply step. The crossover label shows whatever share the four distribution parts leave
 * unassigned. Closing with OK is blocked while those parts add up to more than 100%.
 */
#region Using directives

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

using Optimize;

#endregion


namespace Sops
{
	public class EclicticSettingsForm : PropertyForm
	{
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.NumericUpDown nudParentCount;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.NumericUpDown nudSame;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.NumericUpDown nudExtrapolations;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.NumericUpDown nudCombinations;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.NumericUpDown nudBestv;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.NumericUpDown nudPCross;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.GroupBox groupIndividualDistribution;
		private System.Windows.Forms.CheckBox chkAutoParentCount;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label lblCrossovers;
		/// <summary>
		/// Shared with the caller: handlers change this object directly instead of keeping a copy.
		/// </summary>
		private EclicticOptimizerSettings m_Settings;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// InitializeComponent must run first, because the controls are null until it does.
		/// Fractions become whole percents, so a SamePart of 0.25 shows as 25.
		/// </summary>
		public EclicticSettingsForm (EclicticOptimizerSettings Settings)
		{
			InitializeComponent();
			m_Settings = Settings;
			nudParentCount.Value = m_Settings.ParentCount;
			chkAutoParentCount.Checked = m_Settings.AutomaticParentCount;
			nudParentCount.Enabled = ! m_Settings.AutomaticParentCount;
			nudSame.Value = (int) Math.Round (m_Settings.SamePart * 100);
			nudExtrapolations.Value = (int) Math.Round (m_Settings.ExtPart * 100);
			nudCombinations.Value = (int) Math.Round (m_Settings.CombPart * 100);
			nudBestv.Value = (int) Math.Round (m_Settings.BestvPart * 100);
			nudPCross.Value = (int) Math.Round (m_Settings.PCross * 100);
			// Runs after all four distribution boxes are filled, so the label matches the loaded
			// values.
			UpdateCrossovers ();
		}

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

	#region Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.nudParentCount = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.nudSame = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.nudExtrapolations = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			this.nudCombinations = new System.Windows.Forms.NumericUpDown();
			this.label4 = new System.Windows.Forms.Label();
			this.nudBestv = new System.Windows.Forms.NumericUpDown();
			this.label5 = new System.Windows.Forms.Label();
			this.nudPCross = new System.Windows.Forms.NumericUpDown();
			this.label6 = new System.Windows.Forms.Label();
			this.groupIndividualDistribution = new System.Windows.Forms.GroupBox();
			this.chkAutoParentCount = new System.Windows.Forms.CheckBox();
			this.label7 = new System.Windows.Forms.Label();
			this.lblCrossovers = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.nudParentCount)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudSame)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudExtrapolations)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudCombinations)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudBestv)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudPCross)).BeginInit();
			this.groupIndividualDistribution.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOK.Location = new System.Drawing.Point(16, 240);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(72, 23);
			this.btnOK.TabIndex = 12;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(96, 240);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(72, 23);
			this.btnCancel.TabIndex = 13;
			this.btnCancel.Text = "Cancel";
			// 
			// nudParentCount
			// 
			this.errorProvider.SetIconPadding(this.nudParentCount, -32);
			this.nudParentCount.Location = new System.Drawing.Point(16, 24);
			this.nudParentCount.Maximum = new System.Decimal(new int[] {
																		   10000000,
																		   0,
																		   0,
																		   0});
			this.nudParentCount.Minimum = new System.Decimal(new int[] {
																		   1,
																		   0,
																		   0,
																		   0});
			this.nudParentCount.Name = "nudParentCount";
			this.nudParentCount.Size = new System.Drawing.Size(80, 20);
			this.nudParentCount.TabIndex = 1;
			this.nudParentCount.Value = new decimal(new int[] {
																  1,
																  0,
																  0,
																  0});
			this.nudParentCount.Leave += new System.EventHandler (this.nudParentCount_Leave);
			// 
			// label1
			// 
			this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label1.Location = new System.Drawing.Point(8, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(240, 20);
			this.label1.TabIndex = 2;
			this.label1.Text = "&Previous best (%):";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// nudSame
			// 
			this.errorProvider.SetIconPadding(this.nudSame, -32);
			this.nudSame.Location = new System.Drawing.Point(248, 24);
			this.nudSame.Name = "nudSame";
			this.nudSame.Size = new System.Drawing.Size(48, 20);
			this.nudSame.TabIndex = 3;
			this.nudSame.Value = new decimal(new int[] {
														   2,
														   0,
														   0,
														   0});
			this.nudSame.Leave += new System.EventHandler (this.nudSame_Leave);
			// 
			// label2
			// 
			this.label2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label2.Location = new System.Drawing.Point(8, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(240, 20);
			this.label2.TabIndex = 4;
			this.label2.Text = "E&xtrapolations (%):";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// nudExtrapolations
			// 
			this.errorProvider.SetIconPadding(this.nudExtrapolations, -32);
			this.nudExtrapolations.Location = new System.Drawing.Point(248, 48);
			this.nudExtrapolations.Name = "nudExtrapolations";
			this.nudExtrapolations.Size = new System.Drawing.Size(48, 20);
			this.nudExtrapolations.TabIndex = 5;
			this.nudExtrapolations.Leave += new System.EventHandler (this.nudExtrapolations_Leave);
			// 
			// label3
			// 
			this.label3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label3.Location = new System.Drawing.Point(8, 72);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(240, 20);
			this.label3.TabIndex = 6;
			this.label3.Text = "Co&mbined exstrapolations (%):";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// nudCombinations
			// 
			this.errorProvider.SetIconPadding(this.nudCombinations, -32);
			this.nudCombinations.Location = new System.Drawing.Point(248, 72);
			this.nudCombinations.Name = "nudCombinations";
			this.nudCombinations.Size = new System.Drawing.Size(48, 20);
			this.nudCombinations.TabIndex = 7;
			this.nudCombinations.Leave += new System.EventHandler (this.nudCombinations_Leave);
			// 
			// label4
			// 
			this.label4.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label4.Location = new System.Drawing.Point(8, 96);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(240, 20);
			this.label4.TabIndex = 8;
			this.label4.Text = "&Random variations of previous best (%):";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// nudBestv
			// 
			this.errorProvider.SetIconPadding(this.nudBestv, -32);
			this.nudBestv.Location = new System.Drawing.Point(248, 96);
			this.nudBestv.Name = "nudBestv";
			this.nudBestv.Size = new System.Drawing.Size(48, 20);
			this.nudBestv.TabIndex = 9;
			this.nudBestv.Leave += new System.EventHandler (this.nudBestv_Leave);
			// 
			// label5
			// 
			this.label5.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label5.Location = new System.Drawing.Point(16, 208);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(240, 20);
			this.label5.TabIndex = 10;
			this.label5.Text = "&Probability of randomness and crossover (%):";
			// 
			// nudPCross
			// 
			this.errorProvider.SetIconPadding(this.nudPCross, -32);
			this.nudPCross.Location = new System.Drawing.Point(256, 208);
			this.nudPCross.Name = "nudPCross";
			this.nudPCross.Size = new System.Drawing.Size(48, 20);
			this.nudPCross.TabIndex = 11;
			this.nudPCross.Leave += new System.EventHandler (this.nudPCross_Leave);
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(16, 8);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(100, 16);
			this.label6.TabIndex = 0;
			this.label6.Text = "&Population size:";
			// 
			// groupIndividualDistribution
			// 
			this.groupIndividualDistribution.Controls.Add(this.lblCrossovers);
			this.groupIndividualDistribution.Controls.Add(this.label7);
			this.groupIndividualDistribution.Controls.Add(this.label1);
			this.groupIndividualDistribution.Controls.Add(this.nudSame);
			this.groupIndividualDistribution.Controls.Add(this.label2);
			this.groupIndividualDistribution.Controls.Add(this.nudExtrapolations);
			this.groupIndividualDistribution.Controls.Add(this.label3);
			this.groupIndividualDistribution.Controls.Add(this.nudCombinations);
			this.groupIndividualDistribution.Controls.Add(this.label4);
			this.groupIndividualDistribution.Controls.Add(this.nudBestv);
			this.errorProvider.SetIconPadding(this.groupIndividualDistribution, -16);
			this.groupIndividualDistribution.Location = new System.Drawing.Point(8, 48);
			this.groupIndividualDistribution.Name = "groupIndividualDistribution";
			this.groupIndividualDistribution.Size = new System.Drawing.Size(304, 152);
			this.groupIndividualDistribution.TabIndex = 14;
			this.groupIndividualDistribution.TabStop = false;
			this.groupIndividualDistribution.Text = "Distribution of next parent population";
			// 
			// chkAutoParentCount
			// 
			this.chkAutoParentCount.Location = new System.Drawing.Point(104, 24);
			this.chkAutoParentCount.Name = "chkAutoParentCount";
			this.chkAutoParentCount.TabIndex = 15;
			this.chkAutoParentCount.Text = "Automatic";
			this.chkAutoParentCount.CheckedChanged += new System.EventHandler (this.chkAutoParentCount_CheckedChanged);
			// 
			// label7
			// 
			this.label7.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label7.Location = new System.Drawing.Point(8, 120);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(240, 20);
			this.label7.TabIndex = 10;
			this.label7.Text = "Crossovers of previous best (%):";
			this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblCrossovers
			// 
			this.lblCrossovers.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.errorProvider.SetIconPadding(this.lblCrossovers, -16);
			this.lblCrossovers.Location = new System.Drawing.Point(248, 120);
			this.lblCrossovers.Name = "lblCrossovers";
			this.lblCrossovers.Size = new System.Drawing.Size(48, 20);
			this.lblCrossovers.TabIndex = 11;
			this.lblCrossovers.Text = "0";
			this.lblCrossovers.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// EclicticSettingsForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(322, 272);
			this.Controls.Add(this.chkAutoParentCount);
			this.Controls.Add(this.groupIndividualDistribution);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.nudPCross);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.nudParentCount);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "EclicticSettingsForm";
			this.Text = "Eclectic Optimizer Settings";
			this.Closing += new CancelEventHandler(EclicticSettingsForm_Closing);
			((System.ComponentModel.ISupportInitialize)(this.nudParentCount)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudSame)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudExtrapolations)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudCombinations)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudBestv)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudPCross)).EndInit();
			this.groupIndividualDistribution.ResumeLayout(false);
			this.ResumeLayout(false);

		}
	#endregion

		#region Event handlers
		/// <summary>
		/// Only when UintFromControl accepts the entry, with bounds 10 and 1000, is the result put
		/// back into the control and stored as ParentCount.
		/// </summary>
		private void nudParentCount_Leave(object sender, System.EventArgs e)
		{
			uint Value;
			if (UintFromControl (nudParentCount, 10, 1000, out Value))
			{
				nudParentCount.Value = Value;
				m_Settings.ParentCount = (uint) nudParentCount.Value;
			}
		}

		/// <summary>
		/// The four distribution handlers follow the same pattern with bounds 0 and 100, storing
		/// percent / 100 (40 becomes 0.4), then refresh the crossover remainder.
		/// </summary>
		private void nudSame_Leave(object sender, System.EventArgs e)
		{
			uint Value;
			if (UintFromControl (nudSame, 0, 100, out Value))
			{
				nudSame.Value = Value;
				m_Settings.SamePart = (double) nudSame.Value / 100;
				UpdateCrossovers ();
			}
		}

		private void nudExtrapolations_Leave(object sender, System.EventArgs e)
		{
			uint Value;
			if (UintFromControl (nudExtrapolations, 0, 100, out Value))
			{
				nudExtrapolations.Value = Value;
				m_Settings.ExtPart = (double) nudExtrapolations.Value / 100;
				UpdateCrossovers ();
			}
		}

		private void nudCombinations_Leave(object sender, System.EventArgs e)
		{
			uint Value;
			if (UintFromControl (nudCombinations, 0, 100, out Value))
			{
				nudCombinations.Value = Value;
				m_Settings.CombPart = (double) nudCombinations.Value / 100;
				UpdateCrossovers ();
			}
		}

		private void nudBestv_Leave(object sender, System.EventArgs e)
		{
			uint Value;
			if (UintFromControl (nudBestv, 0, 100, out Value))
			{
				nudBestv.Value = Value;
				m_Settings.BestvPart = (double) nudBestv.Value / 100;
				UpdateCrossovers ();
			}
		}

		/// <summary>
		/// PCross is not one of the distribution parts, so the crossover label is not refreshed
		/// here.
		/// </summary>
		private void nudPCross_Leave(object sender, System.EventArgs e)
		{
			uint Value;
			if (UintFromControl (nudPCross, 0, 100, out Value))
			{
				nudPCross.Value = Value;
				m_Settings.PCross = (double) nudPCross.Value / 100;
			}
		}

		/// <summary>
		/// Only an OK close is checked, so Cancel always closes the dialog.
		/// </summary>
		private void EclicticSettingsForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (this.DialogResult == DialogResult.OK)
				if (! ValidateSettings ())
					e.Cancel = true;
		}
		#endregion

		/// <summary>
		/// Clears any earlier error first. Rounding the summed fractions to whole percents stops
		/// floating-point drift from failing a total that is exactly 100: 0.1 + 0.2 + 0.3 + 0.4
		/// passes.
		/// </summary>
		private bool ValidateSettings ()
		{
			errorProvider.SetError (groupIndividualDistribution, "");
			if (100 >= Math.Round ((m_Settings.CombPart + m_Settings.BestvPart + m_Settings.ExtPart + m_Settings.SamePart) * 100))
				return true;
			errorProvider.SetError (groupIndividualDistribution, Resource.GetString ("PercentagesTooBig"));
			return false;
		}

		/// <summary>
		/// Reads the controls, not the settings. For 20 + 30 + 10 + 25, the label shows 15. For 60
		/// + 50 the remainder is -10, so the label shows 0 and an error is set.
		/// </summary>
		private void UpdateCrossovers ()
		{
			decimal percent = nudSame.Value + nudExtrapolations.Value + nudCombinations.Value + nudBestv.Value;
			int crossovers = 100 - (int) percent;
			lblCrossovers.Text = "" + ((crossovers >= 0) ? crossovers : 0);
			if (crossovers < 0)
				errorProvider.SetError (lblCrossovers, Resource.GetString ("PercentagesTooBig"));
			else
				errorProvider.SetError (lblCrossovers, "");
		}

		/// <summary>
		/// Reloading the stored ParentCount throws away any text typed into the box but not yet
		/// accepted.
		/// </summary>
		private void chkAutoParentCount_CheckedChanged(object sender, System.EventArgs e)
		{
			m_Settings.AutomaticParentCount = chkAutoParentCount.Checked;
			nudParentCount.Enabled = ! m_Settings.AutomaticParentCount;
			nudParentCount.Value = m_Settings.ParentCount;
		}
	}
}
