// Stands in for the Windows WMI service with a Hyper-V host behind it: WQL as the suite writes
// it. SELECT * | p1, p2 FROM Class [WITHIN n] [WHERE ...] with =, <>, !=, <, >, <=, >=, LIKE,
// IS [NOT] NULL, ISA, NOT, AND, OR and parentheses; ASSOCIATORS OF {path} WHERE AssocClass =
// ResultClass = Role = ResultRole = ClassDefsOnly; REFERENCES OF {path} WHERE ResultClass = Role =.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
	internal abstract class WqlQuery
	{
		public static WqlQuery Parse(string text)
		{
			var t = new WqlTokens(text ?? "");
			if (t.TryKeyword("SELECT")) return WqlSelect.ParseRest(t);
			if (t.TryKeyword("ASSOCIATORS") || t.TryKeyword("REFERENCES"))
				return WqlRelated.ParseRest(t, t.Previous.Equals("ASSOCIATORS", StringComparison.OrdinalIgnoreCase));
			throw ManagementException.For(ManagementStatus.InvalidQuery);
		}
	}

	internal sealed class WqlSelect : WqlQuery
	{
		public List<string> Properties;	// null for *
		public string ClassName;
		public TimeSpan? Within;
		public WqlExpr Where;

		public static WqlSelect ParseRest(WqlTokens t)
		{
			var q = new WqlSelect();
			if (!t.TrySymbol("*"))
			{
				q.Properties = new List<string>();
				do q.Properties.Add(t.Identifier()); while (t.TrySymbol(","));
			}
			t.Keyword("FROM");
			q.ClassName = t.Identifier();
			if (t.TryKeyword("WITHIN"))
				q.Within = TimeSpan.FromSeconds(double.Parse(t.Number(), CultureInfo.InvariantCulture));
			if (t.TryKeyword("WHERE")) q.Where = WqlExpr.Parse(t);
			if (q.Within == null && t.TryKeyword("WITHIN"))
				q.Within = TimeSpan.FromSeconds(double.Parse(t.Number(), CultureInfo.InvariantCulture));
			t.End();
			return q;
		}
	}

	internal sealed class WqlRelated : WqlQuery
	{
		public bool Associators;
		public string SourcePath;
		public string AssocClass, ResultClass, Role, ResultRole;
		public bool ClassDefsOnly, KeysOnly;

		public static WqlRelated ParseRest(WqlTokens t, bool associators)
		{
			var q = new WqlRelated { Associators = associators };
			t.Keyword("OF");
			q.SourcePath = t.Braced();
			if (t.TryKeyword("WHERE"))
				while (!t.AtEnd)
				{
					string word = t.Identifier();
					switch (word.ToUpperInvariant())
					{
						case "CLASSDEFSONLY": q.ClassDefsOnly = true; break;
						case "KEYSONLY": q.KeysOnly = true; break;
						case "SCHEMAONLY": q.ClassDefsOnly = true; break;
						default:
							t.Symbol("=");
							string value = t.Identifier();
							switch (word.ToUpperInvariant())
							{
								case "ASSOCCLASS": q.AssocClass = value; break;
								case "RESULTCLASS": q.ResultClass = value; break;
								case "ROLE": q.Role = value; break;
								case "RESULTROLE": q.ResultRole = value; break;
								case "REQUIREDQUALIFIER":
								case "REQUIREDASSOCQUALIFIER": break;
								default: throw ManagementException.For(ManagementStatus.InvalidQuery);
							}
							break;
					}
				}
			t.End();
			return q;
		}
	}

	/// <summary>A WHERE condition, evaluated against one object.</summary>
	internal abstract class WqlExpr
	{
		public abstract bool Eval(CimData obj);

		public static WqlExpr Parse(WqlTokens t)
		{
			var e = ParseOr(t);
			return e;
		}

		private static WqlExpr ParseOr(WqlTokens t)
		{
			var left = ParseAnd(t);
			while (t.TryKeyword("OR")) left = new Logical { Or = true, Left = left, Right = ParseAnd(t) };
			return left;
		}

		private static WqlExpr ParseAnd(WqlTokens t)
		{
			var left = ParseNot(t);
			while (t.TryKeyword("AND")) left = new Logical { Or = false, Left = left, Right = ParseNot(t) };
			return left;
		}

		private static WqlExpr ParseNot(WqlTokens t)
		{
			if (t.TryKeyword("NOT")) return new Not { Inner = ParseNot(t) };
			if (t.TrySymbol("("))
			{
				var inner = ParseOr(t);
				t.Symbol(")");
				return inner;
			}
			object left = t.Operand(out bool leftIsName);
			if (t.TryKeyword("ISA"))
				return new Isa { Name = (string)left, ClassName = (string)t.Operand(out _) };
			if (t.TryKeyword("IS"))
			{
				bool not = t.TryKeyword("NOT");
				t.Keyword("NULL");
				return new IsNull { Name = (string)left, Not = not };
			}
			bool notLike = t.TryKeyword("NOT");
			if (t.TryKeyword("LIKE"))
			{
				var like = new Compare { Left = left, LeftIsName = leftIsName, Op = "LIKE", Right = t.Operand(out bool rn), RightIsName = rn };
				return notLike ? (WqlExpr)new Not { Inner = like } : like;
			}
			if (notLike) throw ManagementException.For(ManagementStatus.InvalidQuery);
			string op = t.Operator();
			return new Compare { Left = left, LeftIsName = leftIsName, Op = op, Right = t.Operand(out bool rightIsName), RightIsName = rightIsName };
		}

		private sealed class Logical : WqlExpr
		{
			public bool Or;
			public WqlExpr Left, Right;
			public override bool Eval(CimData o) => Or ? Left.Eval(o) || Right.Eval(o) : Left.Eval(o) && Right.Eval(o);
		}

		private sealed class Not : WqlExpr
		{
			public WqlExpr Inner;
			public override bool Eval(CimData o) => !Inner.Eval(o);
		}

		private sealed class Isa : WqlExpr
		{
			public string Name, ClassName;
			public override bool Eval(CimData o)
			{
				return o.TryResolve(Name, out object v) && v is CimData d && d.Class.IsA(ClassName);
			}
		}

		private sealed class IsNull : WqlExpr
		{
			public string Name;
			public bool Not;
			public override bool Eval(CimData o)
			{
				bool isNull = !o.TryResolve(Name, out object v) || v == null;
				return Not ? !isNull : isNull;
			}
		}

		private sealed class Compare : WqlExpr
		{
			public object Left, Right;
			public bool LeftIsName, RightIsName;
			public string Op;

			public override bool Eval(CimData o)
			{
				object a = Value(o, Left, LeftIsName), b = Value(o, Right, RightIsName);
				if (Op == "LIKE") return a != null && b != null && Like(CimValue.FormatText(a), CimValue.FormatText(b));
				if (a == null || b == null)
				{
					if (Op == "=") return a == null && b == null;
					if (Op == "<>") return (a == null) != (b == null);
					return false;
				}
				if (a is Array || b is Array) return false;
				int c = CompareValues(a, b);
				switch (Op)
				{
					case "=": return c == 0;
					case "<>": return c != 0;
					case "<": return c < 0;
					case ">": return c > 0;
					case "<=": return c <= 0;
					case ">=": return c >= 0;
					default: return false;
				}
			}

			private static object Value(CimData o, object operand, bool isName)
			{
				if (!isName) return operand;
				if (!o.TryResolve((string)operand, out object v))
					throw ManagementException.For(ManagementStatus.InvalidQuery);
				return v;
			}
		}

		private static int CompareValues(object a, object b)
		{
			if (CimValue.IsNumber(a) || CimValue.IsNumber(b))
			{
				if (TryNumber(a, out decimal x) && TryNumber(b, out decimal y)) return x.CompareTo(y);
			}
			if (a is bool || b is bool)
			{
				if (TryBool(a, out bool x) && TryBool(b, out bool y)) return x.CompareTo(y);
			}
			return string.Compare(CimValue.FormatText(a), CimValue.FormatText(b), StringComparison.OrdinalIgnoreCase);
		}

		private static bool TryNumber(object v, out decimal d)
		{
			if (CimValue.IsNumber(v))
			{
				d = Convert.ToDecimal(v, CultureInfo.InvariantCulture);
				return true;
			}
			if (v is bool b)
			{
				d = b ? 1 : 0;
				return true;
			}
			return decimal.TryParse(v as string, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
		}

		private static bool TryBool(object v, out bool b)
		{
			switch (v)
			{
				case bool x: b = x; return true;
				case string s when s.Equals("TRUE", StringComparison.OrdinalIgnoreCase): b = true; return true;
				case string s when s.Equals("FALSE", StringComparison.OrdinalIgnoreCase): b = false; return true;
				default:
					if (CimValue.IsNumber(v)) { b = Convert.ToDecimal(v, CultureInfo.InvariantCulture) != 0; return true; }
					b = false;
					return false;
			}
		}

		/// <summary>WQL LIKE: % any run, _ one character, [abc] / [a-z] / [^a] a set; no case.</summary>
		public static bool Like(string value, string pattern)
		{
			var sb = new StringBuilder("^");
			for (int i = 0; i < pattern.Length; i++)
			{
				char c = pattern[i];
				if (c == '%') sb.Append(".*");
				else if (c == '_') sb.Append('.');
				else if (c == '[')
				{
					int end = pattern.IndexOf(']', i + 1);
					if (end < 0) { sb.Append(@"\["); continue; }
					string set = pattern.Substring(i + 1, end - i - 1);
					sb.Append('[').Append(set.StartsWith("^") ? "^" + Regex.Escape(set.Substring(1)).Replace(@"\-", "-") : Regex.Escape(set).Replace(@"\-", "-")).Append(']');
					i = end;
				}
				else sb.Append(Regex.Escape(c.ToString()));
			}
			sb.Append('$');
			return Regex.IsMatch(value, sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
		}
	}

	/// <summary>The tokens of a WQL text.</summary>
	internal sealed class WqlTokens
	{
		private readonly string s;
		private int pos;

		public WqlTokens(string text)
		{
			s = text;
		}

		public string Previous { get; private set; }

		public bool AtEnd
		{
			get
			{
				SkipSpace();
				return pos >= s.Length;
			}
		}

		private void SkipSpace()
		{
			while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
		}

		private static ManagementException Invalid() => ManagementException.For(ManagementStatus.InvalidQuery);

		public void End()
		{
			if (!AtEnd) throw Invalid();
		}

		private string PeekWord()
		{
			SkipSpace();
			int p = pos;
			while (p < s.Length && (char.IsLetterOrDigit(s[p]) || s[p] == '_')) p++;
			return s.Substring(pos, p - pos);
		}

		public bool TryKeyword(string word)
		{
			string w = PeekWord();
			if (!w.Equals(word, StringComparison.OrdinalIgnoreCase)) return false;
			pos += w.Length;
			Previous = w;
			return true;
		}

		public void Keyword(string word)
		{
			if (!TryKeyword(word)) throw Invalid();
		}

		public bool TrySymbol(string sym)
		{
			SkipSpace();
			if (string.CompareOrdinal(s, pos, sym, 0, sym.Length) != 0) return false;
			pos += sym.Length;
			return true;
		}

		public void Symbol(string sym)
		{
			if (!TrySymbol(sym)) throw Invalid();
		}

		/// <summary>A name: letters, digits, _ and dots (TargetInstance.Name), or a quoted string.</summary>
		public string Identifier()
		{
			SkipSpace();
			if (pos < s.Length && (s[pos] == '\'' || s[pos] == '"')) return QuotedString();
			int p = pos;
			while (p < s.Length && (char.IsLetterOrDigit(s[p]) || s[p] == '_' || s[p] == '.')) p++;
			if (p == pos) throw Invalid();
			string w = s.Substring(pos, p - pos);
			pos = p;
			return w;
		}

		public string Number()
		{
			SkipSpace();
			int p = pos;
			while (p < s.Length && (char.IsDigit(s[p]) || s[p] == '.' || s[p] == '-' || s[p] == '+')) p++;
			if (p == pos) throw Invalid();
			string n = s.Substring(pos, p - pos);
			pos = p;
			return n;
		}

		public string Braced()
		{
			SkipSpace();
			if (pos >= s.Length || s[pos] != '{') throw Invalid();
			int depth = 0, start = pos + 1;
			bool inQuotes = false;
			for (int p = pos; p < s.Length; p++)
			{
				char c = s[p];
				if (inQuotes)
				{
					if (c == '\\') p++;
					else if (c == '"') inQuotes = false;
				}
				else if (c == '"') inQuotes = true;
				else if (c == '{') depth++;
				else if (c == '}' && --depth == 0)
				{
					pos = p + 1;
					return s.Substring(start, p - start).Trim();
				}
			}
			throw Invalid();
		}

		private string QuotedString()
		{
			char q = s[pos++];
			var sb = new StringBuilder();
			while (pos < s.Length && s[pos] != q)
			{
				if (s[pos] == '\\' && pos + 1 < s.Length) pos++;
				sb.Append(s[pos++]);
			}
			if (pos >= s.Length) throw Invalid();
			pos++;
			return sb.ToString();
		}

		public string Operator()
		{
			SkipSpace();
			foreach (var op in new[] { "<>", "!=", "<=", ">=", "=", "<", ">" })
				if (TrySymbol(op)) return op == "!=" ? "<>" : op;
			throw Invalid();
		}

		/// <summary>A literal (string, number, TRUE/FALSE, NULL) or a property name.</summary>
		public object Operand(out bool isName)
		{
			SkipSpace();
			isName = false;
			if (pos >= s.Length) throw Invalid();
			char c = s[pos];
			if (c == '\'' || c == '"') return QuotedString();
			if (char.IsDigit(c) || c == '-' || c == '+')
			{
				string n = Number();
				if (long.TryParse(n, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)) return l;
				if (ulong.TryParse(n, NumberStyles.Integer, CultureInfo.InvariantCulture, out ulong u)) return u;
				return double.Parse(n, CultureInfo.InvariantCulture);
			}
			string w = Identifier();
			if (w.Equals("TRUE", StringComparison.OrdinalIgnoreCase)) return true;
			if (w.Equals("FALSE", StringComparison.OrdinalIgnoreCase)) return false;
			if (w.Equals("NULL", StringComparison.OrdinalIgnoreCase)) return null;
			isName = true;
			return w;
		}
	}
}
