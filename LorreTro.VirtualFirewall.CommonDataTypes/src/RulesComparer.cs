/*
 * Orders rules by Action alone: equal actions compare as 0, and x goes after y when x is Allow or
 * y is Block, so Block rules sort before Allow rules.
 */
using System;
using System.Collections.Generic;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
	public class RulesComparer : IComparer<Rule>
	{
		#region IComparer<Rule> Members

		public int Compare(Rule x, Rule y)
		{
			int nCompare = 0;
			if (x.Action == y.Action)
			{
				nCompare = 0;
			}
			else if (x.Action == RuleAction.Allow || y.Action == RuleAction.Block)
			{
				nCompare = 1;
			}
			else
			{
				nCompare = -1;
			}
			return nCompare;
		}

		#endregion
	}
}
