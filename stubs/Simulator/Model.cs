// Stand-in for the simulation engine that SOPS drives: a plain Euler simulator of a text model
// (format in README.md). It reads the model, evaluates its expressions and runs it step by step.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Simulator
{
	public enum VariableKind
	{
		Constant,
		Auxiliary,
		Level,
	}

	public class Variable
	{
		public string Name;
		public string Unit = "";
		public VariableKind Kind;
		public bool IsPolicy;
		/// <summary>Value of a constant.</summary>
		public double Value;
		internal string m_Text, m_InitialText;
		internal Func<double[], double, double> m_Expression, m_Initial;
		internal List<int> m_Uses = new List<int>();
	}

	public class PolicyAxis
	{
		public int Variable;
		public uint Count;
		public double First, Step;
	}

	public class Policy
	{
		public int Variable;
		public bool IsLimited;
		public double Min, Max;
		public List<PolicyAxis> Axes = new List<PolicyAxis>();
	}

	public class CustomPolicy
	{
		public string Name;
		public List<int> Constants = new List<int>();
	}

	/// <summary>
	/// A model read from a text file: variables, the time line, grid and custom policies.
	/// </summary>
	public class Model
	{
		public double StartTime, StopTime, TimeStep = 1;
		public string TimeUnit = "";
		public List<Variable> Variables = new List<Variable>();
		public List<Policy> Policies = new List<Policy>();
		public List<CustomPolicy> CustomPolicies = new List<CustomPolicy>();
		List<int> m_Order = new List<int>();

		public static Model Load(string path)
		{
			using (StreamReader reader = new StreamReader(path))
				return Parse(reader);
		}

		public static Model Parse(TextReader reader)
		{
			Model model = new Model();
			List<string[]> later = new List<string[]>();
			string line;
			int lineNo = 0;
			bool hasTime = false;
			while ((line = reader.ReadLine()) != null)
			{
				lineNo++;
				int hash = line.IndexOf('#');
				if (hash >= 0)
					line = line.Substring(0, hash);
				line = line.Trim();
				if (line == "")
					continue;
				try
				{
					string[] word = line.Split(new char[] { ' ', '\t' }, 2);
					string rest = word.Length > 1 ? word[1].Trim() : "";
					switch (word[0])
					{
						case "time":
							string[] t = Words(rest);
							if (t.Length < 3)
								throw new FormatException("time needs START STOP STEP [UNIT]");
							model.StartTime = Number(t[0]);
							model.StopTime = Number(t[1]);
							model.TimeStep = Number(t[2]);
							model.TimeUnit = t.Length > 3 ? t[3] : "";
							if (model.TimeStep <= 0 || model.StopTime <= model.StartTime)
								throw new FormatException("time needs START < STOP and STEP > 0");
							hasTime = true;
							break;
						case "constant":
						case "auxiliary":
						case "level":
							model.Declare(word[0], rest);
							break;
						case "policy":
						case "custom":
							model.Declare(word[0], rest.Split(':')[0]);
							later.Add(new string[] { word[0], rest, lineNo.ToString() });
							break;
						default:
							throw new FormatException("unknown declaration '" + word[0] + "'");
					}
				}
				catch (FormatException e)
				{
					throw new FormatException("Line " + lineNo + ": " + e.Message);
				}
			}
			if (!hasTime)
				throw new FormatException("The model has no time line.");
			foreach (string[] decl in later)
			{
				try
				{
					model.DeclarePolicy(decl[0], decl[1]);
				}
				catch (FormatException e)
				{
					throw new FormatException("Line " + decl[2] + ": " + e.Message);
				}
			}
			model.Compile();
			return model;
		}

		public int IndexOf(string name)
		{
			for (int i = 0; i < Variables.Count; i++)
				if (Variables[i].Name == name)
					return i;
			return -1;
		}

		/// <summary>
		/// The values of all variables before a run: constants set, the rest 0.
		/// </summary>
		public double[] InitialValues()
		{
			double[] values = new double[Variables.Count];
			for (int i = 0; i < values.Length; i++)
				values[i] = Variables[i].Kind == VariableKind.Constant ? Variables[i].Value : 0;
			return values;
		}

		/// <summary>
		/// Runs the model from its start time over horizon with step, starting from values
		/// (constants as the caller set them). policy gives the value of policy variable i,
		/// onTime is called at each time before the auxiliaries are computed. Returns the
		/// value of the variable criterion at the end.
		/// </summary>
		public double Run(double[] values, double horizon, double step, int criterion,
			Func<int, double[], double> policy, Action<double, double[]> onTime)
		{
			double time = StartTime;
			int stepCount = (int)Math.Round(horizon / step);
			for (int i = 0; i < Variables.Count; i++)
				if (Variables[i].Kind == VariableKind.Level)
					values[i] = Variables[i].m_Initial(values, time);
			double[] rates = new double[Variables.Count];
			for (int n = 0; ; n++)
			{
				onTime(time, values);
				foreach (int i in m_Order)
					values[i] = Variables[i].IsPolicy ? policy(i, values) : Variables[i].m_Expression(values, time);
				if (n >= stepCount)
					break;
				for (int i = 0; i < Variables.Count; i++)
					if (Variables[i].Kind == VariableKind.Level)
						rates[i] = Variables[i].m_Expression(values, time);
				for (int i = 0; i < Variables.Count; i++)
					if (Variables[i].Kind == VariableKind.Level)
						values[i] += step * rates[i];
				time = StartTime + (n + 1) * step;
			}
			return values[criterion];
		}

		void Declare(string kind, string text)
		{
			Variable v = new Variable();
			string head = text;
			int eq = text.IndexOf('=');
			if (kind != "policy" && kind != "custom")
			{
				if (eq < 0)
					throw new FormatException(kind + " needs '='");
				head = text.Substring(0, eq);
				string body = text.Substring(eq + 1).Trim();
				if (kind == "level")
				{
					int colon = body.IndexOf(':');
					if (colon < 0)
						throw new FormatException("level needs INITIAL : RATE");
					v.m_InitialText = body.Substring(0, colon);
					body = body.Substring(colon + 1);
				}
				v.m_Text = body;
			}
			if (kind == "policy")
			{
				int paren = head.IndexOf('(');
				if (paren >= 0)
					head = head.Substring(0, paren);
			}
			int bracket = head.IndexOf('[');
			if (bracket >= 0)
			{
				int close = head.IndexOf(']', bracket);
				if (close < 0)
					throw new FormatException("unit needs ']'");
				v.Unit = head.Substring(bracket + 1, close - bracket - 1).Trim();
				head = head.Substring(0, bracket);
			}
			v.Name = head.Trim();
			if (v.Name == "" || Words(v.Name).Length != 1)
				throw new FormatException("bad name '" + v.Name + "'");
			if (kind == "custom")
			{
				CustomPolicy custom = new CustomPolicy();
				custom.Name = v.Name;
				CustomPolicies.Add(custom);
				return;
			}
			if (IndexOf(v.Name) >= 0)
				throw new FormatException("'" + v.Name + "' is declared twice");
			v.Kind = kind == "constant" ? VariableKind.Constant
				: kind == "level" ? VariableKind.Level : VariableKind.Auxiliary;
			v.IsPolicy = kind == "policy";
			if (v.Kind == VariableKind.Constant)
				v.Value = Number(v.m_Text);
			Variables.Add(v);
		}

		void DeclarePolicy(string kind, string text)
		{
			int colon = text.IndexOf(':');
			if (colon < 0)
				throw new FormatException(kind + " needs ':'");
			string[] items = text.Substring(colon + 1).Split(',');
			if (kind == "custom")
			{
				CustomPolicy custom = CustomPolicies.Find(c => c.Name == Words(text.Substring(0, colon))[0]);
				foreach (string item in items)
				{
					int idx = IndexOf(item.Trim());
					if (idx < 0 || Variables[idx].Kind != VariableKind.Constant)
						throw new FormatException("'" + item.Trim() + "' is no constant");
					custom.Constants.Add(idx);
				}
				return;
			}
			string head = text.Substring(0, colon);
			Policy policy = new Policy();
			policy.Variable = IndexOf(Words(head.Split('[', '(')[0])[0]);
			int paren = head.IndexOf('(');
			if (paren >= 0)
			{
				string[] limits = Words(head.Substring(paren + 1).TrimEnd().TrimEnd(')'));
				if (limits.Length != 2)
					throw new FormatException("limits need (MIN MAX)");
				policy.IsLimited = true;
				policy.Min = Number(limits[0]);
				policy.Max = Number(limits[1]);
			}
			foreach (string item in items)
			{
				string[] w = Words(item);
				if (w.Length != 4)
					throw new FormatException("a policy variable needs VARIABLE COUNT FIRST STEP");
				PolicyAxis axis = new PolicyAxis();
				axis.Variable = IndexOf(w[0]);
				if (axis.Variable < 0)
					throw new FormatException("unknown variable '" + w[0] + "'");
				axis.Count = uint.Parse(w[1], CultureInfo.InvariantCulture);
				axis.First = Number(w[2]);
				axis.Step = Number(w[3]);
				policy.Axes.Add(axis);
				Variables[policy.Variable].m_Uses.Add(axis.Variable);
			}
			Policies.Add(policy);
		}

		void Compile()
		{
			for (int i = 0; i < Variables.Count; i++)
			{
				Variable v = Variables[i];
				try
				{
					if (v.m_Text != null && v.Kind != VariableKind.Constant)
						v.m_Expression = new Expression(this, v.m_Text, v.Kind == VariableKind.Auxiliary ? v.m_Uses : null).Compile();
					if (v.m_InitialText != null)
						v.m_Initial = new Expression(this, v.m_InitialText, null).Compile();
				}
				catch (FormatException e)
				{
					throw new FormatException(v.Name + ": " + e.Message);
				}
			}
			// Auxiliaries in the order of their dependencies
			int[] state = new int[Variables.Count];
			for (int i = 0; i < Variables.Count; i++)
				Order(i, state);
		}

		void Order(int i, int[] state)
		{
			if (Variables[i].Kind != VariableKind.Auxiliary || state[i] == 2)
				return;
			if (state[i] == 1)
				throw new FormatException("'" + Variables[i].Name + "' depends on itself");
			state[i] = 1;
			foreach (int used in Variables[i].m_Uses)
				Order(used, state);
			state[i] = 2;
			m_Order.Add(i);
		}

		internal static string[] Words(string text)
		{
			return text.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		}

		internal static double Number(string text)
		{
			double value;
			if (!double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				throw new FormatException("'" + text.Trim() + "' is no number");
			return value;
		}
	}
}
