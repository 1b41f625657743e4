/*
 * Builds a key string from the config type, "Path;" and the host GUID.
 */
using System;

namespace LorreTro.Manager.Tools
{
	public static class PathConfigExtension
	{
		public static string GetConfigString(this PathConfig configType, Guid hostUuid)
		{
			return configType + "Path;" + hostUuid;
		}
	}
}
