// Stands in for Windows PowerShell 5 (System.Management.Automation): the wildcard patterns that
// names are matched with (* any run, ? any one character, [..] one of a set), whose escape
// character is the backtick.
using System.Text.RegularExpressions;

namespace System.Management.Automation
{
	public static class WildcardPattern
	{
		/// <summary>The pattern that matches the text itself: each wildcard character and backtick behind a backtick.</summary>
		public static string Escape(string pattern) => Regex.Replace(pattern, @"[*?\[\]`]", "`$0");
	}
}
