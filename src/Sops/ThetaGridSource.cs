/*
 * Abstract source of grid values indexed by uint, with a read-only flag and its policy variables.
 */
using Optimize;

namespace Sops
{
	/// <summary>
	/// Summary description for ThetaGridSource.
	/// </summary>
	public abstract class ThetaGridSource
	{
		public abstract double this[uint index] {get; set;}
		public abstract bool ReadOnly {get;}
		public abstract ISopsGridPolicyVariables Variables {get;}
		protected ThetaGridSource()
		{
		}
	}
}
