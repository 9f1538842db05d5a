/*
 * Reads strings from the "Sops.Res.Strings" resources of this assembly and creates the
 * ResourceManager on first use.
 */
using System;
using System.Resources;
using System.Reflection;

namespace Sops
{
	/// <summary>
	/// Summary description for Resource.
	/// </summary>
	public class Resource
	{
		static ResourceManager s_Strings;

		public static string GetString(string name)
		{
			if (s_Strings == null)
				s_Strings = new ResourceManager("Sops.Res.Strings",
					Assembly.GetExecutingAssembly());
			return s_Strings.GetString(name);
		}

		public static string GetString(string name, string param)
		{
			string s = GetString(name);
			// Every "%1" in the looked-up text is replaced by param.
			s = s.Replace("%1", param);
			return s;
		}
	}
}
