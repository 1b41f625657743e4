/*
 * Abstract base whose subclasses compute a double value for any given DateTime.
 */
using System;

namespace LorreTro.RulesManagement
{
	public abstract class ITrend
	{
		public DateTime start;
		public abstract double GetValue(DateTime argument);
	}
}
