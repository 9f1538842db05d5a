// Stand-in for the simulation engine: the expressions of the text model (numbers, names, TIME,
// + - * / ^, parentheses, MIN, MAX, EXP, LN), compiled to functions of the variables and time.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Simulator
{
	class Expression
	{
		Model m_Model;
		string m_Text;
		int m_Pos;
		List<int> m_Uses;

		public Expression(Model model, string text, List<int> uses)
		{
			m_Model = model;
			m_Text = text;
			m_Uses = uses;
		}

		public Func<double[], double, double> Compile()
		{
			Func<double[], double, double> f = Sum();
			Skip();
			if (m_Pos < m_Text.Length)
				throw new FormatException("unexpected '" + m_Text.Substring(m_Pos) + "'");
			return f;
		}

		Func<double[], double, double> Sum()
		{
			Func<double[], double, double> left = Product();
			while (Next("+") || Next("-"))
			{
				Func<double[], double, double> a = left;
				bool plus = m_Text[m_Pos - 1] == '+';
				Func<double[], double, double> b = Product();
				left = plus ? (Func<double[], double, double>)((v, t) => a(v, t) + b(v, t)) : (v, t) => a(v, t) - b(v, t);
			}
			return left;
		}

		Func<double[], double, double> Product()
		{
			Func<double[], double, double> left = Power();
			while (Next("*") || Next("/"))
			{
				Func<double[], double, double> a = left;
				bool times = m_Text[m_Pos - 1] == '*';
				Func<double[], double, double> b = Power();
				left = times ? (Func<double[], double, double>)((v, t) => a(v, t) * b(v, t)) : (v, t) => a(v, t) / b(v, t);
			}
			return left;
		}

		Func<double[], double, double> Power()
		{
			Func<double[], double, double> a = Unary();
			if (!Next("^"))
				return a;
			Func<double[], double, double> b = Power();
			return (v, t) => Math.Pow(a(v, t), b(v, t));
		}

		Func<double[], double, double> Unary()
		{
			if (Next("-"))
			{
				Func<double[], double, double> a = Unary();
				return (v, t) => -a(v, t);
			}
			if (Next("("))
			{
				Func<double[], double, double> inner = Sum();
				Expect(")");
				return inner;
			}
			Skip();
			int start = m_Pos;
			if (m_Pos < m_Text.Length && (char.IsDigit(m_Text[m_Pos]) || m_Text[m_Pos] == '.'))
			{
				while (m_Pos < m_Text.Length && (char.IsLetterOrDigit(m_Text[m_Pos]) || m_Text[m_Pos] == '.'
					|| ((m_Text[m_Pos] == '-' || m_Text[m_Pos] == '+') && char.ToUpper(m_Text[m_Pos - 1]) == 'E')))
					m_Pos++;
				double value = Model.Number(m_Text.Substring(start, m_Pos - start));
				return (v, t) => value;
			}
			while (m_Pos < m_Text.Length && (char.IsLetterOrDigit(m_Text[m_Pos]) || m_Text[m_Pos] == '_' || m_Text[m_Pos] == '.'))
				m_Pos++;
			string name = m_Text.Substring(start, m_Pos - start);
			if (name == "")
				throw new FormatException("a value is missing at '" + m_Text.Substring(start) + "'");
			switch (name.ToUpper(CultureInfo.InvariantCulture))
			{
				case "TIME":
					return (v, t) => t;
				case "MIN":
				case "MAX":
				{
					Expect("(");
					Func<double[], double, double> a = Sum();
					Expect(",");
					Func<double[], double, double> b = Sum();
					Expect(")");
					if (name.ToUpper(CultureInfo.InvariantCulture) == "MIN")
						return (v, t) => Math.Min(a(v, t), b(v, t));
					return (v, t) => Math.Max(a(v, t), b(v, t));
				}
				case "EXP":
				case "LN":
				{
					Expect("(");
					Func<double[], double, double> a = Sum();
					Expect(")");
					if (name.ToUpper(CultureInfo.InvariantCulture) == "EXP")
						return (v, t) => Math.Exp(a(v, t));
					return (v, t) => Math.Log(a(v, t));
				}
			}
			int idx = m_Model.IndexOf(name);
			if (idx < 0)
				throw new FormatException("unknown name '" + name + "'");
			if (m_Uses != null && m_Model.Variables[idx].Kind == VariableKind.Auxiliary)
				m_Uses.Add(idx);
			return (v, t) => v[idx];
		}

		void Skip()
		{
			while (m_Pos < m_Text.Length && char.IsWhiteSpace(m_Text[m_Pos]))
				m_Pos++;
		}

		bool Next(string token)
		{
			Skip();
			if (m_Pos < m_Text.Length && m_Text[m_Pos] == token[0])
			{
				m_Pos++;
				return true;
			}
			return false;
		}

		void Expect(string token)
		{
			if (!Next(token))
				throw new FormatException("'" + token + "' expected");
		}
	}
}
