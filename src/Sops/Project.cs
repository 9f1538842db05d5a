/*
 * Wraps an optimization object and exposes its path, change flag and save. The object comes from a
 * native Optimize.dll export, or from CSopsOptimizationClass if that call fails. The constructor
 * creates the object, then either initialises it or loads it, and re-raises its change
 * notification as OnChanged with the Project as sender.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Optimize;

namespace Sops
{
	/// <summary>
	/// The project class reuses partially the official document class hierarchy.
	/// </summary>
	public class Project
	{
		/// <summary>
		/// PreserveSig=false turns a failing result from the export into an exception, which
		/// CreateSopsOptimization catches to choose the fallback.
		/// </summary>
		[DllImport("Optimize.dll", EntryPoint="_CreateSopsOptimization@8",
				   ExactSpelling=true, SetLastError=true,
				   CallingConvention=CallingConvention.StdCall,
				   PreserveSig=false)]
		public static extern CSopsOptimization
			CreateSopsOptimizationAPI(string fileName);

		public delegate void OnChangedEventHandler(object sender, 
												   EventArgs e);

		public event OnChangedEventHandler OnChanged;

		CSopsOptimization	m_Optimization;

		public Project(string fileName, bool initNew)
		{
			m_Optimization = CreateSopsOptimization(fileName, initNew);
			m_Optimization.OnChanged += new SopsChangedEventHandler(Optimization_OnChanged);
		}

		/// <summary>
		/// Saves the project.
		/// </summary>
		/// <param name="filePath">File path of the project.</param>
		public void Save(string filePath)
		{
			m_Optimization.Save(filePath);
		}

		public CSopsOptimization Optimization
		{
			get { return m_Optimization; }
		}
		private void Optimization_OnChanged()
		{
			if(OnChanged != null) 
				OnChanged(this, new EventArgs());
		}

		#region Document Members

		public string Path 
		{
			get { return m_Optimization.Path; }
		}

		public string SimulationPath
		{
			get { return m_Optimization.SimulationPath; }
		}

		public bool HasChanged
		{
			get { return m_Optimization.HasChanged; }
		}
		#endregion

		public static CSopsOptimization CreateSopsOptimization(string fileName, 
															   bool initNew) 
		{
			CSopsOptimization optim = null;
			
			try 
			{
				// Any exception here, including a missing DLL or entry point, selects the fallback
				// class. fileName is not used here; the file is handled only by InitNew or Load
				// below.
				optim = CreateSopsOptimizationAPI("");
			} 
			catch(Exception) 
			{
			    optim = new CSopsOptimizationClass();
			} 

			// initNew chooses between starting a new project at fileName and loading an existing
			// one.
			if(initNew) 
			{
				optim.InitNew(fileName);
			}
			else 
			{
				optim.Load(fileName);
			}
			return optim;
		}
	}
}
