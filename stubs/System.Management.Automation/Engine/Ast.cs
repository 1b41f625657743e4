// Stands in for Windows PowerShell 5 (System.Management.Automation): the syntax tree of the
// PowerShell the stand-in runs (what the suite's scripts use: statements, pipelines, commands
// with parameters, functions, param blocks, if/foreach/throw/return, and the expressions below).
using System.Collections.Generic;

namespace System.Management.Automation.Engine
{
	internal abstract class Ast
	{
	}

	internal sealed class ParamDecl
	{
		public string Name;
		public Type Type;
		public Expr Default;
	}

	internal sealed class ScriptBlockAst : Ast
	{
		public List<ParamDecl> Params;
		public List<Stmt> Statements = new List<Stmt>();
		public string Text;
	}

	internal abstract class Stmt : Ast
	{
	}

	internal sealed class PipelineStmt : Stmt
	{
		/// <summary>The first element may be an expression (Expr); the others are commands.</summary>
		public List<Ast> Elements = new List<Ast>();
	}

	internal sealed class AssignStmt : Stmt
	{
		public Expr Target;
		public string Op;
		public Stmt Value;
	}

	internal sealed class IfStmt : Stmt
	{
		public List<KeyValuePair<PipelineStmt, ScriptBlockAst>> Clauses = new List<KeyValuePair<PipelineStmt, ScriptBlockAst>>();
		public ScriptBlockAst Else;
	}

	internal sealed class ForEachStmt : Stmt
	{
		public string Variable;
		public PipelineStmt Source;
		public ScriptBlockAst Body;
	}

	internal sealed class FunctionStmt : Stmt
	{
		public string Name;
		public ScriptBlockAst Body;
	}

	internal sealed class ThrowStmt : Stmt
	{
		public PipelineStmt Value;
	}

	internal sealed class ReturnStmt : Stmt
	{
		public PipelineStmt Value;
	}

	internal sealed class CommandAst : Ast
	{
		public Expr Name;
		public List<CommandArg> Args = new List<CommandArg>();
	}

	/// <summary>-Name, -Name:value, or a value.</summary>
	internal sealed class CommandArg
	{
		public string ParameterName;
		public Expr Value;
		public bool Colon;
	}

	internal abstract class Expr : Ast
	{
	}

	internal sealed class ConstExpr : Expr
	{
		public object Value;
	}

	internal sealed class ExpandableStringExpr : Expr
	{
		/// <summary>string parts and Expr parts in order.</summary>
		public List<object> Parts = new List<object>();
	}

	internal sealed class VariableExpr : Expr
	{
		public string Name;
	}

	internal sealed class MemberExpr : Expr
	{
		public Expr Target;
		public string Name;
		public bool Static;
		/// <summary>Null for a property; the arguments for a method call.</summary>
		public List<Expr> Arguments;
	}

	internal sealed class IndexExpr : Expr
	{
		public Expr Target;
		public Expr Index;
	}

	internal sealed class UnaryExpr : Expr
	{
		public string Op;
		public Expr Operand;
	}

	internal sealed class BinaryExpr : Expr
	{
		public string Op;
		public Expr Left, Right;
	}

	internal sealed class ArrayLiteralExpr : Expr
	{
		public List<Expr> Items = new List<Expr>();
	}

	/// <summary>(pipeline), $(statements) or @(statements).</summary>
	internal sealed class SubExpr : Expr
	{
		public List<Stmt> Statements;
		public bool ArrayForm;
		public bool Paren;
	}

	internal sealed class HashtableExpr : Expr
	{
		public List<KeyValuePair<Expr, Stmt>> Entries = new List<KeyValuePair<Expr, Stmt>>();
	}

	internal sealed class ScriptBlockExpr : Expr
	{
		public ScriptBlockAst Block;
	}

	internal sealed class TypeExpr : Expr
	{
		public Type Type;
		public string Name;
	}

	internal sealed class ConvertExpr : Expr
	{
		public TypeExpr Type;
		public Expr Operand;
	}
}
