// Stands in for Windows PowerShell 5 (System.Management.Automation): the parser. It reads script
// text straight into the syntax tree, in PowerShell's two modes: command (argument) mode for
// commands and their arguments, expression mode for the rest.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace System.Management.Automation.Engine
{
	internal sealed class Parser
	{
		private static readonly HashSet<string> BinaryOperators = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"eq", "ne", "gt", "ge", "lt", "le", "like", "notlike", "match", "notmatch", "contains", "notcontains",
			"in", "notin", "split", "join", "replace", "is", "isnot", "as", "and", "or", "xor", "f",
			"ieq", "ine", "igt", "ige", "ilt", "ile", "ilike", "inotlike", "imatch", "inotmatch", "icontains", "inotcontains",
			"ceq", "cne", "clike", "cnotlike", "cmatch", "cnotmatch", "ccontains", "cnotcontains"
		};

		private static readonly HashSet<string> Comparisons = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"eq", "ne", "gt", "ge", "lt", "le", "like", "notlike", "match", "notmatch", "contains", "notcontains",
			"in", "notin", "split", "join", "replace", "is", "isnot", "as",
			"ieq", "ine", "igt", "ige", "ilt", "ile", "ilike", "inotlike", "imatch", "inotmatch", "icontains", "inotcontains",
			"ceq", "cne", "clike", "cnotlike", "cmatch", "cnotmatch", "ccontains", "cnotcontains"
		};

		private readonly string s;
		private int p;

		private Parser(string text)
		{
			s = text ?? "";
		}

		public static ScriptBlockAst ParseScript(string text)
		{
			var parser = new Parser(text);
			var block = parser.ParseBlock('\0');
			parser.SkipSpace(true);
			if (!parser.AtEnd) throw parser.Error($"Unexpected token '{parser.Rest()}' in expression or statement.");
			block.Text = text;
			return block;
		}

		private bool AtEnd => p >= s.Length;

		private char C => p < s.Length ? s[p] : '\0';

		private char At(int offset) => p + offset < s.Length ? s[p + offset] : '\0';

		private ParseException Error(string message) => new ParseException(message);

		private string Rest()
		{
			int end = p;
			while (end < s.Length && !char.IsWhiteSpace(s[end])) end++;
			return s.Substring(p, end - p);
		}

		private static bool IsDash(char c) => c == '-' || c == '\u2013' || c == '\u2014' || c == '\u2015';

		private static bool IsSingleQuote(char c) => c == '\'' || c == '\u2018' || c == '\u2019' || c == '\u201A' || c == '\u201B';

		private static bool IsDoubleQuote(char c) => c == '"' || c == '\u201C' || c == '\u201D' || c == '\u201E';

		private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_';

		/// <summary>Skips blanks, comments and line continuations; newlines and ';' too when asked.</summary>
		private void SkipSpace(bool newlines)
		{
			while (!AtEnd)
			{
				char c = C;
				if (c == ' ' || c == '\t' || c == '\f' || c == '\u00A0') p++;
				else if (c == '`' && (At(1) == '\n' || At(1) == '\r'))
				{
					p += 2;
					if (C == '\n' && s[p - 1] == '\r') p++;
				}
				else if (c == '#')
				{
					while (!AtEnd && C != '\n') p++;
				}
				else if (c == '<' && At(1) == '#')
				{
					int end = s.IndexOf("#>", p + 2, StringComparison.Ordinal);
					p = end < 0 ? s.Length : end + 2;
				}
				else if (newlines && (c == '\n' || c == '\r')) p++;
				else break;
			}
		}

		private bool AtTerminator() => AtEnd || C == '\n' || C == '\r' || C == ';' || C == ')' || C == '}' || C == '|' || (C == '&' && At(1) == '&');

		private void Expect(char c, string message)
		{
			SkipSpace(true);
			if (C != c) throw Error(message);
			p++;
		}

		/// <summary>A word at the cursor if it is the keyword (not followed by a word character).</summary>
		private bool TryKeyword(string keyword)
		{
			if (string.Compare(s, p, keyword, 0, keyword.Length, StringComparison.OrdinalIgnoreCase) != 0) return false;
			char after = At(keyword.Length);
			if (IsWordChar(after) || IsDash(after) || after == '.' || after == ':' || after == '\\') return false;
			p += keyword.Length;
			return true;
		}

		#region Statements

		private ScriptBlockAst ParseBlock(char close)
		{
			var block = new ScriptBlockAst();
			int start = p;
			while (true)
			{
				SkipSpace(true);
				while (C == ';')
				{
					p++;
					SkipSpace(true);
				}
				if (AtEnd || (close != '\0' && C == close)) break;
				if (block.Statements.Count == 0 && block.Params == null && TryKeyword("param"))
				{
					block.Params = ParseParamList();
					continue;
				}
				block.Statements.Add(ParseStatement());
			}
			if (close != '\0')
			{
				if (C != close) throw Error(close == ')' ? "Missing closing ')' in subexpression." : "Missing closing '}' in statement block or type definition.");
				block.Text = s.Substring(start, p - start);
				p++;
			}
			return block;
		}

		private List<ParamDecl> ParseParamList()
		{
			Expect('(', "Missing '(' after 'param'.");
			var list = new List<ParamDecl>();
			while (true)
			{
				SkipSpace(true);
				if (C == ')')
				{
					p++;
					return list;
				}
				var decl = new ParamDecl();
				while (C == '[')
				{
					var t = ParseTypeName();
					if (t != null) decl.Type = t.Type ?? typeof(object);
					SkipSpace(true);
				}
				if (C != '$') throw Error("Missing variable name in the parameter list.");
				p++;
				decl.Name = ReadVariableName();
				SkipSpace(true);
				if (C == '=')
				{
					p++;
					SkipSpace(true);
					decl.Default = ParseExpression();
					SkipSpace(true);
				}
				list.Add(decl);
				if (C == ',') p++;
				else if (C != ')') throw Error("Missing ')' in function parameter list.");
			}
		}

		private Stmt ParseStatement()
		{
			SkipSpace(false);
			if (TryKeyword("function") || TryKeyword("filter")) return ParseFunction();
			if (TryKeyword("if")) return ParseIf();
			if (TryKeyword("foreach")) return ParseForEach();
			if (TryKeyword("throw"))
			{
				SkipSpace(false);
				return new ThrowStmt { Value = AtTerminator() ? null : ParsePipeline() };
			}
			if (TryKeyword("return"))
			{
				SkipSpace(false);
				return new ReturnStmt { Value = AtTerminator() ? null : ParsePipeline() };
			}
			return ParsePipelineOrAssignment();
		}

		private Stmt ParseFunction()
		{
			SkipSpace(false);
			int start = p;
			while (!AtEnd && !char.IsWhiteSpace(C) && C != '(' && C != '{') p++;
			string name = s.Substring(start, p - start);
			if (name.Length == 0) throw Error("Missing name after function keyword.");
			SkipSpace(true);
			List<ParamDecl> parameters = null;
			if (C == '(')
			{
				parameters = ParseParamList();
				SkipSpace(true);
			}
			Expect('{', "Missing function body in function declaration.");
			var body = ParseBlock('}');
			if (parameters != null) body.Params = parameters;
			return new FunctionStmt { Name = name, Body = body };
		}

		private ScriptBlockAst ParseBraceBlock()
		{
			Expect('{', "Missing statement block.");
			return ParseBlock('}');
		}

		private PipelineStmt ParseCondition(string keyword)
		{
			Expect('(', $"Missing '(' after '{keyword}'.");
			SkipSpace(true);
			var cond = ParsePipeline();
			Expect(')', $"Missing closing ')' after expression in '{keyword}' statement.");
			return cond;
		}

		private Stmt ParseIf()
		{
			var stmt = new IfStmt();
			var cond = ParseCondition("if");
			stmt.Clauses.Add(new KeyValuePair<PipelineStmt, ScriptBlockAst>(cond, ParseBraceBlock()));
			while (true)
			{
				int save = p;
				SkipSpace(true);
				if (TryKeyword("elseif"))
				{
					var c = ParseCondition("elseif");
					stmt.Clauses.Add(new KeyValuePair<PipelineStmt, ScriptBlockAst>(c, ParseBraceBlock()));
				}
				else if (TryKeyword("else"))
				{
					stmt.Else = ParseBraceBlock();
					return stmt;
				}
				else
				{
					p = save;
					return stmt;
				}
			}
		}

		private Stmt ParseForEach()
		{
			Expect('(', "Missing opening '(' after keyword 'foreach'.");
			SkipSpace(true);
			if (C != '$') throw Error("Missing variable name after foreach.");
			p++;
			string name = ReadVariableName();
			SkipSpace(true);
			if (!TryKeyword("in")) throw Error("Missing 'in' after variable in foreach loop.");
			SkipSpace(true);
			var source = ParsePipeline();
			Expect(')', "Missing closing ')' after expression in 'foreach' statement.");
			return new ForEachStmt { Variable = name, Source = source, Body = ParseBraceBlock() };
		}

		private static bool IsAssignable(Expr e) => e is VariableExpr || e is MemberExpr m && m.Arguments == null || e is IndexExpr;

		private Stmt ParsePipelineOrAssignment()
		{
			int start = p;
			if (StartsExpression())
			{
				var first = ParseExpression();
				SkipSpace(false);
				string op = C == '=' && At(1) != '=' ? "=" : (C == '+' || C == '-') && At(1) == '=' ? C + "=" : null;
				if (op != null && IsAssignable(first))
				{
					p += op.Length;
					SkipSpace(true);
					var value = ParseStatement();
					return new AssignStmt { Target = first, Op = op, Value = value };
				}
				p = start;
			}
			return ParsePipeline();
		}

		private bool StartsExpression()
		{
			char c = C;
			if (c == '$' || IsSingleQuote(c) || IsDoubleQuote(c) || c == '(' || c == '@' || c == '[' || c == '!' || char.IsDigit(c)) return true;
			if (IsDash(c) && (char.IsDigit(At(1)) || StartsWithWord("-not"))) return true;
			return false;
		}

		private bool StartsWithWord(string word) => string.Compare(s, p, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) == 0 && !IsWordChar(At(word.Length));

		private PipelineStmt ParsePipeline()
		{
			var pipe = new PipelineStmt();
			SkipSpace(false);
			if (StartsExpression()) pipe.Elements.Add(ParseExpression());
			else pipe.Elements.Add(ParseCommand());
			while (true)
			{
				SkipSpace(false);
				if (C != '|' || At(1) == '|') break;
				p++;
				SkipSpace(true);
				pipe.Elements.Add(ParseCommand());
			}
			return pipe;
		}

		#endregion

		#region Commands (argument mode)

		private CommandAst ParseCommand()
		{
			SkipSpace(false);
			var cmd = new CommandAst();
			if (C == '&' && (At(1) == ' ' || At(1) == '$' || At(1) == '{' || IsSingleQuote(At(1)) || IsDoubleQuote(At(1))))
			{
				p++;
				SkipSpace(false);
				cmd.Name = ParseArgumentPrimary();
			}
			else if (IsSingleQuote(C) || IsDoubleQuote(C)) cmd.Name = ParseStringLiteral();
			else
			{
				int start = p;
				while (!AtEnd && !char.IsWhiteSpace(C) && "|;(){},".IndexOf(C) < 0) p++;
				if (p == start) throw Error($"Unexpected token '{Rest()}' in expression or statement.");
				cmd.Name = new ConstExpr { Value = s.Substring(start, p - start) };
			}
			while (true)
			{
				SkipSpace(false);
				if (AtTerminator()) break;
				if (IsDash(C) && (char.IsLetter(At(1)) || At(1) == '_'))
				{
					p++;
					int start = p;
					while (!AtEnd && (IsWordChar(C) || C == '-' || C == '?')) p++;
					var arg = new CommandArg { ParameterName = s.Substring(start, p - start) };
					if (C == ':' && At(1) != ':')
					{
						p++;
						arg.Colon = true;
						SkipSpace(false);
						arg.Value = ParseArgumentValue();
					}
					cmd.Args.Add(arg);
				}
				else cmd.Args.Add(new CommandArg { Value = ParseArgumentValue() });
			}
			return cmd;
		}

		/// <summary>A value in argument mode; values joined by commas make an array.</summary>
		private Expr ParseArgumentValue()
		{
			var first = ParseArgumentPrimary();
			SkipSpace(false);
			if (C != ',') return first;
			var array = new ArrayLiteralExpr();
			array.Items.Add(first);
			while (C == ',')
			{
				p++;
				SkipSpace(true);
				array.Items.Add(ParseArgumentPrimary());
				SkipSpace(false);
			}
			return array;
		}

		private Expr ParseArgumentPrimary()
		{
			char c = C;
			if (IsSingleQuote(c) || IsDoubleQuote(c) || c == '$' || c == '(' || c == '@' || c == '{')
				return ParsePostfix(ParsePrimary());
			int start = p;
			while (!AtEnd && !char.IsWhiteSpace(C) && "|;(){},".IndexOf(C) < 0)
			{
				if (C == '`' && p + 1 < s.Length) p++;
				p++;
			}
			if (p == start) throw Error($"Unexpected token '{Rest()}' in expression or statement.");
			string word = s.Substring(start, p - start).Replace("`", "");
			object number = ParseNumber(word);
			return new ConstExpr { Value = number ?? word };
		}

		private static object ParseNumber(string word)
		{
			var inv = CultureInfo.InvariantCulture;
			long multiplier = 1;
			string w = word;
			foreach (var suffix in new[] { ("kb", 1L << 10), ("mb", 1L << 20), ("gb", 1L << 30), ("tb", 1L << 40) })
				if (w.EndsWith(suffix.Item1, StringComparison.OrdinalIgnoreCase))
				{
					multiplier = suffix.Item2;
					w = w.Substring(0, w.Length - 2);
					break;
				}
			if (w.Length == 0 || !(char.IsDigit(w[0]) || (w[0] == '-' && w.Length > 1 && char.IsDigit(w[1])))) return null;
			if (int.TryParse(w, NumberStyles.AllowLeadingSign, inv, out int i) && multiplier == 1) return i;
			if (long.TryParse(w, NumberStyles.AllowLeadingSign, inv, out long l)) return l * multiplier;
			if (double.TryParse(w, NumberStyles.Float, inv, out double d)) return d * multiplier;
			return null;
		}

		#endregion

		#region Expressions

		private Expr ParseExpression() => ParseLogical();

		private string PeekOperator(HashSet<string> set)
		{
			if (!IsDash(C)) return null;
			int end = p + 1;
			while (end < s.Length && char.IsLetter(s[end])) end++;
			string word = s.Substring(p + 1, end - p - 1);
			return word.Length > 0 && set.Contains(word) && (end >= s.Length || !IsWordChar(s[end])) ? word : null;
		}

		private Expr ParseLogical()
		{
			var left = ParseComparison();
			while (true)
			{
				SkipSpace(false);
				string op = PeekOperator(new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "and", "or", "xor" });
				if (op == null) return left;
				p += op.Length + 1;
				SkipSpace(true);
				left = new BinaryExpr { Op = op.ToLowerInvariant(), Left = left, Right = ParseComparison() };
			}
		}

		private Expr ParseComparison()
		{
			var left = ParseAdditive();
			while (true)
			{
				SkipSpace(false);
				string op = PeekOperator(Comparisons);
				if (op == null) return left;
				p += op.Length + 1;
				SkipSpace(true);
				string norm = op.ToLowerInvariant();
				if (norm.Length > 2 && (norm[0] == 'i' || norm[0] == 'c') && BinaryOperators.Contains(norm.Substring(1)) && norm != "in" && norm != "is" && norm != "isnot")
					norm = norm.Substring(1);
				left = new BinaryExpr { Op = norm, Left = left, Right = ParseAdditive() };
			}
		}

		private Expr ParseAdditive()
		{
			var left = ParseMultiplicative();
			while (true)
			{
				SkipSpace(false);
				if ((C == '+' || IsDash(C)) && At(1) != '=' && !(IsDash(C) && char.IsLetter(At(1))))
				{
					string op = C == '+' ? "+" : "-";
					p++;
					SkipSpace(true);
					left = new BinaryExpr { Op = op, Left = left, Right = ParseMultiplicative() };
				}
				else return left;
			}
		}

		private Expr ParseMultiplicative()
		{
			var left = ParseFormat();
			while (true)
			{
				SkipSpace(false);
				if ((C == '*' || C == '/' || C == '%') && At(1) != '=')
				{
					string op = C.ToString();
					p++;
					SkipSpace(true);
					left = new BinaryExpr { Op = op, Left = left, Right = ParseFormat() };
				}
				else return left;
			}
		}

		private Expr ParseFormat()
		{
			var left = ParseComma();
			SkipSpace(false);
			while (PeekOperator(new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "f" }) != null)
			{
				p += 2;
				SkipSpace(true);
				left = new BinaryExpr { Op = "f", Left = left, Right = ParseComma() };
				SkipSpace(false);
			}
			return left;
		}

		private Expr ParseComma()
		{
			var first = ParseUnary();
			SkipSpace(false);
			if (C != ',') return first;
			var array = new ArrayLiteralExpr();
			array.Items.Add(first);
			while (C == ',')
			{
				p++;
				SkipSpace(true);
				array.Items.Add(ParseUnary());
				SkipSpace(false);
			}
			return array;
		}

		private Expr ParseUnary()
		{
			SkipSpace(false);
			if (C == '!')
			{
				p++;
				SkipSpace(true);
				return new UnaryExpr { Op = "not", Operand = ParseUnary() };
			}
			if (IsDash(C))
			{
				string op = PeekOperator(new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "not", "split", "join" });
				if (op != null)
				{
					p += op.Length + 1;
					SkipSpace(true);
					return new UnaryExpr { Op = op.ToLowerInvariant(), Operand = ParseUnary() };
				}
				if (!char.IsDigit(At(1)))
				{
					p++;
					SkipSpace(true);
					return new UnaryExpr { Op = "-", Operand = ParseUnary() };
				}
			}
			if (C == ',')
			{
				p++;
				SkipSpace(true);
				var one = new ArrayLiteralExpr();
				one.Items.Add(ParseUnary());
				return one;
			}
			if (C == '[')
			{
				int save = p;
				var type = ParseTypeName();
				if (type == null)
				{
					p = save;
					return ParsePostfix(ParsePrimary());
				}
				if (C == ':' && At(1) == ':') return ParsePostfix(type);
				SkipSpace(false);
				if (AtTerminator() || C == ',' || C == ']' || IsDash(C) && PeekOperator(BinaryOperators) != null || C == '=')
					return ParsePostfix(type);
				return new ConvertExpr { Type = type, Operand = ParseUnary() };
			}
			return ParsePostfix(ParsePrimary());
		}

		/// <summary>[TypeName] or [TypeName[]]; null for an attribute such as [Parameter(...)], which is skipped.</summary>
		private TypeExpr ParseTypeName()
		{
			p++;
			int start = p;
			int depth = 1;
			bool attribute = false;
			while (!AtEnd && depth > 0)
			{
				if (C == '[') depth++;
				else if (C == ']') depth--;
				else if (C == '(') attribute = true;
				if (depth > 0) p++;
			}
			if (AtEnd) throw Error("Missing ] at end of type token.");
			string name = s.Substring(start, p - start).Trim();
			p++;
			if (attribute) return null;
			return new TypeExpr { Name = name, Type = Values.ResolveType(name) };
		}

		private Expr ParsePostfix(Expr target)
		{
			while (true)
			{
				if (C == '.' && (char.IsLetter(At(1)) || At(1) == '_'))
				{
					p++;
					target = ParseMemberAccess(target, false);
				}
				else if (C == ':' && At(1) == ':')
				{
					p += 2;
					target = ParseMemberAccess(target, true);
				}
				else if (C == '[')
				{
					p++;
					SkipSpace(true);
					var index = ParseExpression();
					Expect(']', "Array index expression is missing or not valid.");
					target = new IndexExpr { Target = target, Index = index };
				}
				else return target;
			}
		}

		private Expr ParseMemberAccess(Expr target, bool isStatic)
		{
			int start = p;
			while (!AtEnd && IsWordChar(C)) p++;
			var member = new MemberExpr { Target = target, Name = s.Substring(start, p - start), Static = isStatic };
			if (C == '(')
			{
				p++;
				member.Arguments = new List<Expr>();
				SkipSpace(true);
				if (C != ')')
				{
					while (true)
					{
						SkipSpace(true);
						member.Arguments.Add(ParseUnaryChainNoComma());
						SkipSpace(true);
						if (C == ',')
						{
							p++;
							continue;
						}
						break;
					}
				}
				Expect(')', "Missing closing ')' in method call.");
			}
			return member;
		}

		/// <summary>A method argument: an expression in which a comma separates arguments.</summary>
		private Expr ParseUnaryChainNoComma()
		{
			var left = ParseUnary();
			while (true)
			{
				SkipSpace(false);
				string op = PeekOperator(BinaryOperators);
				if (op != null)
				{
					p += op.Length + 1;
					SkipSpace(true);
					left = new BinaryExpr { Op = op.ToLowerInvariant(), Left = left, Right = ParseUnary() };
				}
				else if (C == '+' || (IsDash(C) && !char.IsLetter(At(1))))
				{
					string o = C == '+' ? "+" : "-";
					p++;
					SkipSpace(true);
					left = new BinaryExpr { Op = o, Left = left, Right = ParseUnary() };
				}
				else return left;
			}
		}

		private Expr ParsePrimary()
		{
			SkipSpace(false);
			char c = C;
			if (c == '$')
			{
				if (At(1) == '(')
				{
					p += 2;
					return new SubExpr { Statements = ParseStatementsUntil(')') };
				}
				p++;
				return new VariableExpr { Name = ReadVariableName() };
			}
			if (c == '@')
			{
				if (At(1) == '(')
				{
					p += 2;
					return new SubExpr { Statements = ParseStatementsUntil(')'), ArrayForm = true };
				}
				if (At(1) == '{')
				{
					p += 2;
					return ParseHashtable();
				}
				throw Error($"Unrecognized token in source text: '{Rest()}'.");
			}
			if (c == '(')
			{
				p++;
				SkipSpace(true);
				if (C == ')')
				{
					p++;
					return new SubExpr { Statements = new List<Stmt>(), Paren = true };
				}
				var stmt = ParsePipelineOrAssignment();
				Expect(')', "Missing closing ')' in expression.");
				return new SubExpr { Statements = new List<Stmt> { stmt }, Paren = true };
			}
			if (c == '{')
			{
				p++;
				return new ScriptBlockExpr { Block = ParseBlock('}') };
			}
			if (IsSingleQuote(c) || IsDoubleQuote(c)) return ParseStringLiteral();
			if (char.IsDigit(c) || IsDash(c) && char.IsDigit(At(1)))
			{
				int start = p;
				p++;
				while (!AtEnd && (char.IsLetterOrDigit(C) || C == '.' && char.IsDigit(At(1)))) p++;
				string word = s.Substring(start, p - start);
				return new ConstExpr { Value = ParseNumber(word) ?? throw Error($"The numeric constant {word} is not valid.") };
			}
			if (char.IsLetter(c))
			{
				// A bare word in expression mode (an argument of a method call, a hashtable key, ...).
				int start = p;
				while (!AtEnd && (IsWordChar(C) || C == '-')) p++;
				return new ConstExpr { Value = s.Substring(start, p - start) };
			}
			throw Error($"Unexpected token '{Rest()}' in expression or statement.");
		}

		private List<Stmt> ParseStatementsUntil(char close)
		{
			return ParseBlock(close).Statements;
		}

		private string ReadVariableName()
		{
			if (C == '{')
			{
				int end = s.IndexOf('}', p);
				if (end < 0) throw Error("Missing '}' in variable name.");
				string braced = s.Substring(p + 1, end - p - 1);
				p = end + 1;
				return braced;
			}
			int start = p;
			if (C == '_' && !IsWordChar(At(1)))
			{
				p++;
				return "_";
			}
			while (!AtEnd && (IsWordChar(C) || C == ':' && IsWordChar(At(1)) && s.Substring(start, p - start).Equals("env", StringComparison.OrdinalIgnoreCase))) p++;
			if (p == start) throw Error("Invalid variable reference. '$' was not followed by a valid variable name character.");
			return s.Substring(start, p - start);
		}

		private Expr ParseHashtable()
		{
			var table = new HashtableExpr();
			while (true)
			{
				SkipSpace(true);
				while (C == ';')
				{
					p++;
					SkipSpace(true);
				}
				if (C == '}')
				{
					p++;
					return table;
				}
				Expr key;
				if (IsSingleQuote(C) || IsDoubleQuote(C)) key = ParseStringLiteral();
				else
				{
					int start = p;
					while (!AtEnd && (IsWordChar(C) || C == '-' || C == '.')) p++;
					if (p == start) throw Error("Missing key before '=' in hash literal.");
					key = new ConstExpr { Value = s.Substring(start, p - start) };
				}
				SkipSpace(false);
				if (C != '=') throw Error("Missing '=' operator after key in hash literal.");
				p++;
				SkipSpace(true);
				table.Entries.Add(new KeyValuePair<Expr, Stmt>(key, ParseStatement()));
			}
		}

		private Expr ParseStringLiteral()
		{
			if (C == '@' && (IsSingleQuote(At(1)) || IsDoubleQuote(At(1)))) throw Error("Here-strings are not supported.");
			if (IsSingleQuote(C))
			{
				p++;
				var sb = new StringBuilder();
				while (true)
				{
					if (AtEnd) throw Error("The string is missing the terminator: '.");
					if (IsSingleQuote(C))
					{
						if (IsSingleQuote(At(1)))
						{
							sb.Append(At(1));
							p += 2;
							continue;
						}
						p++;
						break;
					}
					sb.Append(C);
					p++;
				}
				return new ConstExpr { Value = sb.ToString() };
			}
			p++;
			var expandable = new ExpandableStringExpr();
			var text = new StringBuilder();
			while (true)
			{
				if (AtEnd) throw Error("The string is missing the terminator: \".");
				char c = C;
				if (IsDoubleQuote(c))
				{
					if (IsDoubleQuote(At(1)))
					{
						text.Append('"');
						p += 2;
						continue;
					}
					p++;
					break;
				}
				if (c == '`' && p + 1 < s.Length)
				{
					text.Append(Escape(At(1)));
					p += 2;
					continue;
				}
				if (c == '$' && (At(1) == '(' || At(1) == '{' || IsWordChar(At(1))))
				{
					if (text.Length > 0) expandable.Parts.Add(text.ToString());
					text.Clear();
					if (At(1) == '(')
					{
						p += 2;
						expandable.Parts.Add(new SubExpr { Statements = ParseStatementsUntil(')') });
					}
					else
					{
						p++;
						expandable.Parts.Add(new VariableExpr { Name = ReadVariableName() });
					}
					continue;
				}
				text.Append(c);
				p++;
			}
			if (text.Length > 0) expandable.Parts.Add(text.ToString());
			if (expandable.Parts.All(x => x is string)) return new ConstExpr { Value = string.Concat(expandable.Parts) };
			return expandable;
		}

		private static char Escape(char c)
		{
			switch (c)
			{
				case 'n': return '\n';
				case 'r': return '\r';
				case 't': return '\t';
				case '0': return '\0';
				case 'a': return '\a';
				case 'b': return '\b';
				default: return c;
			}
		}

		#endregion
	}
}
