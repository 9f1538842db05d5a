/*
 * Builds and searches the trees of model variables offered for selection, grouping variables by
 * the dot-separated parts of their names. Add creates any missing folder nodes (type None) for
 * each prefix and puts the variable as a leaf under the last one. Find walks the tree depth first
 * and returns only non-folder nodes.
 */
using System;
using System.Collections.Generic;

namespace Optimize
{
	/// <summary>
	/// A model variable offered as criterion or assumption, or a folder of them (type None)
	/// for the parts of a dotted name.
	/// </summary>
	public class CCandidate : ISopsCandidate
	{
		string m_Name;
		string m_FullName;
		string m_Unit;
		SopsCandidateType m_Type;
		List<CCandidate> m_Children = new List<CCandidate>();

		CCandidate(string name, string fullName, string unit, SopsCandidateType type)
		{
			m_Name = name;
			m_FullName = fullName;
			m_Unit = unit;
			m_Type = type;
		}

		public string Name
		{
			get { return m_Name; }
		}

		public string FullName
		{
			get { return m_FullName; }
		}

		public string Unit
		{
			get { return m_Unit; }
		}

		public SopsCandidateType VariableType
		{
			get { return m_Type; }
		}

		public uint ChildCount
		{
			get { return (uint)m_Children.Count; }
		}

		public ISopsCandidate get_Child(int index)
		{
			return m_Children[index];
		}

		/// <summary>
		/// Adds a variable under the folders of its dotted name.
		/// </summary>
		internal static void Add(List<CCandidate> roots, string fullName, string unit, SopsCandidateType type)
		{
			// Example: "a.b.c" reuses or creates folders "a" and "a.b", then adds leaf "c" with
			// full name "a.b.c"; a name without dots goes straight into roots.
			string[] parts = fullName.Split('.');
			List<CCandidate> list = roots;
			for (int i = 0; i < parts.Length - 1; i++)
			{
				string folderName = string.Join(".", parts, 0, i + 1);
				// Only folders match here, so a variable and a folder with the same full name can
				// both exist.
				CCandidate folder = list.Find(c => c.m_FullName == folderName && c.m_Type == SopsCandidateType.None);
				if (folder == null)
				{
					folder = new CCandidate(parts[i], folderName, "", SopsCandidateType.None);
					list.Add(folder);
				}
				list = folder.m_Children;
			}
			list.Add(new CCandidate(parts[parts.Length - 1], fullName, unit, type));
		}

		internal static CCandidate Find(List<CCandidate> list, string fullName)
		{
			foreach (CCandidate c in list)
			{
				// A node whose name matches but is a folder is passed over, and its children are
				// still searched.
				if (c.m_FullName == fullName && c.m_Type != SopsCandidateType.None)
					return c;
				CCandidate found = Find(c.m_Children, fullName);
				if (found != null)
					return found;
			}
			return null;
		}
	}
}
