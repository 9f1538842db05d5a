/*
 * Starts the Windows Forms application: no argument opens an empty MainForm, one argument is
 * passed to MainForm, and more than one shows an error and returns exit code 1.
 */
using System;
using System.Windows.Forms;

namespace Sops
{
	/// <summary>
	/// Summary description for Entry.
	/// </summary>
	public class ApplicationEntry
	{
		[STAThread]
		static int Main( string[] args )
		{
			Application.EnableVisualStyles();
			Application.DoEvents();
			if (args.Length > 1)
			{
				MessageBox.Show(null, Resource.GetString("ErrInvalidCommandLine"), Application.ProductName,
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				return 1;
			}
			if (args.Length == 1)
			{
				Application.Run(new MainForm(args[0]));
			}
			else
			{
				Application.Run(new MainForm());
			}
			return 0;
		}
	}
}
