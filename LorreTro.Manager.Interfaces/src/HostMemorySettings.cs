using System;

namespace LorreTro.Manager.Interfaces
{
	public class HostMemorySettings
	{
		public ulong DefaultMb;
		public ulong MinMb;
		public ulong MaxMb;
		public ulong LimitMb;
		public ulong MinWeight;
		public ulong MaxWeight;
		public ulong DefaultWeight;
		public ulong MinBuffer;
		public ulong MaxBuffer;
		public ulong DefaultBuffer;
	}
}
