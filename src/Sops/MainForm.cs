/*
 * Main window holding at most one Project and six pages, each a PropertyForm embedded in a tab.
 * The pages start disabled and are enabled once a project is set. New builds a project from a
 * model file and Open loads a project file; both go through SetProject, which swaps projects only
 * after loading succeeds, stops the old project's optimization, subscribes to OnChanged and has
 * every page refresh. The title shows the file name, with a star while changes are unsaved.
 * SaveChangesIfWanted guards New, Open and closing the window.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Sops
{
	/// <summary>
	/// The main window: the File menu and the six pages of the project, one tab each.
	/// </summary>
	public class MainForm : Form
	{
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem miFile;
		private System.Windows.Forms.MenuItem miNew;
		private System.Windows.Forms.MenuItem miOpen;
		private System.Windows.Forms.MenuItem miSave;
		private System.Windows.Forms.MenuItem miSaveAs;
		private System.Windows.Forms.MenuItem miSeparator;
		private System.Windows.Forms.MenuItem miExit;
		private System.Windows.Forms.TabControl tabPages;
		private System.Windows.Forms.ImageList ilCandidates;

		/// <summary>
		/// New reads a model file, while Open and Save use project files.
		/// </summary>
		const string ModelFilter = "Model files (*.mdl)|*.mdl|All files (*.*)|*.*";
		const string ProjectFilter = "SOPS projects (*.sops)|*.sops|All files (*.*)|*.*";

		/// <summary>
		/// Null until the first project loads; the pages stay disabled until then.
		/// </summary>
		Project m_Project;
		PropertyForm[] m_Pages;

		public MainForm()
		{
			InitializeComponent();

			// Blank placeholders in CandidateTypeImageIdx order
			for (int i = 0; i < 5; i++)
				ilCandidates.Images.Add(new Bitmap(16, 16));

			// The pages are made once
			m_Pages = new PropertyForm[] { new GeneralForm(this), new CriteriaForm(this),
				new AssumptionsForm(this), new GridPoliciesForm(this), new CustomPoliciesForm(this),
				new OptimizationForm(this) };
			// Titles follow m_Pages index by index.
			string[] titles = { "General", "Criteria", "Assumptions", "Grid policies", "Custom policies", "Optimization" };
			for (int i = 0; i < m_Pages.Length; i++)
			{
				TabPage tab = new TabPage(titles[i]);
				// A Form can sit inside a tab only when it is not top-level; Show is still needed
				// below to make it visible.
				m_Pages[i].TopLevel = false;
				m_Pages[i].FormBorderStyle = FormBorderStyle.None;
				m_Pages[i].Dock = DockStyle.Fill;
				m_Pages[i].Enabled = false;
				tab.Controls.Add(m_Pages[i]);
				tabPages.TabPages.Add(tab);
				m_Pages[i].Show();
			}
			UpdateTitle();
		}

		/// <summary>
		/// When the file fails to load, an error box is shown and the window stays without a
		/// project.
		/// </summary>
		public MainForm(string projectPath) : this()
		{
			OpenProject(projectPath);
		}

		public Project Project
		{
			get { return m_Project; }
		}

		public ImageList CandidateImages
		{
			get { return ilCandidates; }
		}

		internal void NewProject(string modelPath)
		{
			SetProject(modelPath, true);
		}

		internal void OpenProject(string projectPath)
		{
			SetProject(projectPath, false);
		}

		void SetProject(string fileName, bool initNew)
		{
			Project project;
			try
			{
				// The new project is loaded before anything is replaced, so a failure keeps the
				// current one.
				project = new Project(fileName, initNew);
			}
			catch (Exception e)
			{
				MessageBox.Show(this, Resource.GetString("ErrOpenFile", fileName) + "\n" + e.Message,
					Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// The old project's run is stopped before it is replaced; Stop waits for its worker.
			if (m_Project != null)
				m_Project.Optimization.Stop();
			m_Project = project;
			m_Project.OnChanged += new Project.OnChangedEventHandler(Project_OnChanged);
			foreach (PropertyForm page in m_Pages)
			{
				page.Enabled = true;
				// Each page now shows the new project.
				page.OnProjectChanged();
			}
			UpdateTitle();
		}

		void UpdateTitle()
		{
			string title = Application.ProductName;
			if (m_Project != null)
			{
				// A project not yet saved has an empty Path and shows as untitled.
				title += " - " + (m_Project.Path != "" ? Path.GetFileName(m_Project.Path) : Resource.GetString("Untitled"));
				if (m_Project.HasChanged)
					title += " *";
			}
			Text = title;
		}

		/// <summary>
		/// Asks whether to save unsaved changes; false when the user cancels.
		/// </summary>
		bool SaveChangesIfWanted()
		{
			// Moving the focus makes the page take the value still being typed
			tabPages.Focus();
			if (m_Project == null || !m_Project.HasChanged)
				return true;
			switch (MessageBox.Show(this, Resource.GetString("MsgSaveChanges"), Application.ProductName,
				MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
			{
				case DialogResult.Yes:
					// A cancelled or failed save also cancels the action that asked.
					return Save(false);
				case DialogResult.No:
					return true;
				default:
					return false;
			}
		}

		bool Save(bool askPath)
		{
			// Same focus move as in SaveChangesIfWanted, so a value still being typed is saved.
			tabPages.Focus();
			string path = m_Project.Path;
			// Save As always asks, and so does a project that has no path yet.
			if (askPath || path == "")
			{
				path = AskFileName(new SaveFileDialog(), ProjectFilter);
				if (path == null)
					return false;
			}
			try
			{
				m_Project.Save(path);
			}
			catch (Exception e)
			{
				MessageBox.Show(this, Resource.GetString("ErrSaveFile", path) + "\n" + e.Message,
					Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			// The title now shows the new file name.
			UpdateTitle();
			return true;
		}

		private void Project_OnChanged(object sender, EventArgs e)
		{
			UpdateTitle();
		}

		/// <summary>
		/// The file that the user picks in dialog, or null.
		/// </summary>
		string AskFileName(FileDialog dialog, string filter)
		{
			// The dialog is disposed here, so each call needs a new one.
			using (dialog)
			{
				dialog.Filter = filter;
				return dialog.ShowDialog(this) == DialogResult.OK ? dialog.FileName : null;
			}
		}

		private void miNew_Click(object sender, EventArgs e)
		{
			// Cancel in the save question skips the file dialog.
			string path = SaveChangesIfWanted() ? AskFileName(new OpenFileDialog(), ModelFilter) : null;
			if (path != null)
				NewProject(path);
		}

		private void miOpen_Click(object sender, EventArgs e)
		{
			string path = SaveChangesIfWanted() ? AskFileName(new OpenFileDialog(), ProjectFilter) : null;
			if (path != null)
				OpenProject(path);
		}

		private void miSave_Click(object sender, EventArgs e)
		{
			Save(false);
		}

		private void miSaveAs_Click(object sender, EventArgs e)
		{
			Save(true);
		}

		private void miExit_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void miFile_Popup(object sender, EventArgs e)
		{
			// Save and Save As work on m_Project, so they are turned off without one.
			miSave.Enabled = m_Project != null;
			miSaveAs.Enabled = m_Project != null;
		}

		private void MainForm_Closing(object sender, CancelEventArgs e)
		{
			// Cancel keeps the window open; otherwise a running optimization is stopped and
			// awaited before closing.
			if (!SaveChangesIfWanted())
				e.Cancel = true;
			else if (m_Project != null)
				m_Project.Optimization.Stop();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.miFile = new System.Windows.Forms.MenuItem();
			this.miNew = new System.Windows.Forms.MenuItem();
			this.miOpen = new System.Windows.Forms.MenuItem();
			this.miSave = new System.Windows.Forms.MenuItem();
			this.miSaveAs = new System.Windows.Forms.MenuItem();
			this.miSeparator = new System.Windows.Forms.MenuItem();
			this.miExit = new System.Windows.Forms.MenuItem();
			this.tabPages = new System.Windows.Forms.TabControl();
			this.ilCandidates = new System.Windows.Forms.ImageList();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.miFile});
			// 
			// miFile
			// 
			this.miFile.Index = 0;
			this.miFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				   this.miNew,
																				   this.miOpen,
																				   this.miSave,
																				   this.miSaveAs,
																				   this.miSeparator,
																				   this.miExit});
			this.miFile.Text = "&File";
			this.miFile.Popup += new System.EventHandler(this.miFile_Popup);
			// 
			// miNew
			// 
			this.miNew.Index = 0;
			this.miNew.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
			this.miNew.Text = "&New...";
			this.miNew.Click += new System.EventHandler(this.miNew_Click);
			// 
			// miOpen
			// 
			this.miOpen.Index = 1;
			this.miOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
			this.miOpen.Text = "&Open...";
			this.miOpen.Click += new System.EventHandler(this.miOpen_Click);
			// 
			// miSave
			// 
			this.miSave.Index = 2;
			this.miSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
			this.miSave.Text = "&Save";
			this.miSave.Click += new System.EventHandler(this.miSave_Click);
			// 
			// miSaveAs
			// 
			this.miSaveAs.Index = 3;
			this.miSaveAs.Text = "Save &As...";
			this.miSaveAs.Click += new System.EventHandler(this.miSaveAs_Click);
			// 
			// miSeparator
			// 
			this.miSeparator.Index = 4;
			this.miSeparator.Text = "-";
			// 
			// miExit
			// 
			this.miExit.Index = 5;
			this.miExit.Text = "E&xit";
			this.miExit.Click += new System.EventHandler(this.miExit_Click);
			// 
			// tabPages
			// 
			this.tabPages.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabPages.Location = new System.Drawing.Point(0, 0);
			this.tabPages.Name = "tabPages";
			this.tabPages.SelectedIndex = 0;
			this.tabPages.Size = new System.Drawing.Size(900, 560);
			this.tabPages.TabIndex = 0;
			// 
			// ilCandidates
			// 
			this.ilCandidates.ImageSize = new System.Drawing.Size(16, 16);
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(900, 560);
			this.Controls.Add(this.tabPages);
			this.Menu = this.mainMenu;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
