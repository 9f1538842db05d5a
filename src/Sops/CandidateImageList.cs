/*
 * Picks an image index from a candidate's VariableType. A null candidate or a type the switch does
 * not handle yields Unknown, so the result is always 0 to 4.
 */
using System.Windows.Forms;

using Optimize;


namespace Sops
{
	/// <summary>
	/// Summary description for CandidateImageList.
	/// </summary>
	public class CandidateImageList
	{
		static public int ImageIdx(ISopsCandidate candidate)
		{
			CandidateTypeImageIdx idx = CandidateTypeImageIdx.Unknown;
			if (candidate != null)
			{
				switch (candidate.VariableType)
				{
					case SopsCandidateType.Constant:
					{
						idx = CandidateTypeImageIdx.Constant; break;
					}
					case SopsCandidateType.Auxiliary:
					{
						idx = CandidateTypeImageIdx.Auxiliary; break;
					}
					
					case SopsCandidateType.Level:
					{
						idx = CandidateTypeImageIdx.Level; break;
					}
					
					case SopsCandidateType.Folder:
					{
						idx = CandidateTypeImageIdx.Folder; break;
					}
				}
			}
			return (int)idx;
		}

		#region CandidateTypeImageIdx enum

		/// <summary>
		/// Member order fixes the returned numbers: Unknown 0, Constant 1, Auxiliary 2, Level 3,
		/// Folder 4.
		/// </summary>
		public enum CandidateTypeImageIdx 
		{
			Unknown = 0,
			Constant,
			Auxiliary,
			Level,
			Folder
		}

		#endregion
	}
}
