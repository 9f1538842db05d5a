using System;
using System.Globalization;
using System.Windows.Forms;

namespace Sops
{
	/// <summary>
	/// Base of the pages of the main window and of the settings dialogs: the project, the
	/// error icon and the checked reading of numbers from controls.
	/// </summary>
	public class PropertyForm : Form
	{
		MainForm m_MainForm;
		protected ErrorProvider errorProvider;

		public PropertyForm()
		{
			errorProvider = new ErrorProvider();
			errorProvider.ContainerControl = this;
		}

		public PropertyForm(MainForm mainForm) : this()
		{
			m_MainForm = mainForm;
		}

		protected Project Project
		{
			get { return m_MainForm != null ? m_MainForm.Project : null; }
		}

		protected virtual void UpdateUi()
		{
		}

		/// <summary>
		/// Shows the project that the main window now holds.
		/// </summary>
		internal void OnProjectChanged()
		{
			UpdateUi();
		}

		protected bool UintFromControl(Control control, uint min, uint max, out uint value)
		{
			if (!uint.TryParse(control.Text.Trim(), NumberStyles.Integer, CultureInfo.CurrentCulture, out value))
				return SetError(control, Resource.GetString("ErrNotANumber"));
			if (value < min || value > max)
				return SetError(control, Resource.GetString("ErrValueOutOfRange", min + " - " + max));
			return SetError(control, "");
		}

		protected bool DoubleFromControl(Control control, double min, double max, out double value)
		{
			if (!double.TryParse(control.Text.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out value))
				return SetError(control, Resource.GetString("ErrNotANumber"));
			if (value < min || value > max)
				return SetError(control, Resource.GetString("ErrValueOutOfRange", min + " - " + max));
			return SetError(control, "");
		}

		bool SetError(Control control, string message)
		{
			errorProvider.SetError(control, message);
			return message == "";
		}

		protected void UpdateControlLabelWithUnit(Control control, string unit)
		{
			string text = control.Tag as string;
			if (text != null)
				control.Text = text.Replace("%s", unit != "" ? " (" + unit + ")" : "");
		}
	}
}
