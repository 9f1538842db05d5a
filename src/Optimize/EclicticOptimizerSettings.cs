using System;

namespace Optimize
{
	/// <summary>
	/// Settings of the eclectic (evolutionary) optimizer: population size and the shares of
	/// the next population; the rest of it are crossovers.
	/// </summary>
	public class EclicticOptimizerSettings
	{
		public uint ParentCount = 20;
		public bool AutomaticParentCount = true;
		public double SamePart = 0.1;
		public double ExtPart = 0.2;
		public double CombPart = 0.2;
		public double BestvPart = 0.2;
		public double PCross = 0.1;

		public EclicticOptimizerSettings Clone()
		{
			return (EclicticOptimizerSettings)MemberwiseClone();
		}

		public void CopyFrom(EclicticOptimizerSettings settings)
		{
			ParentCount = settings.ParentCount;
			AutomaticParentCount = settings.AutomaticParentCount;
			SamePart = settings.SamePart;
			ExtPart = settings.ExtPart;
			CombPart = settings.CombPart;
			BestvPart = settings.BestvPart;
			PCross = settings.PCross;
			if (Changed != null)
				Changed();
		}

		internal SopsChangedEventHandler Changed;
	}
}
