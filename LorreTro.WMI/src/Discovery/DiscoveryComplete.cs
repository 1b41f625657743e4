namespace LorreTro.WMI.Discovery
{
	/// <summary>
	/// Invoked when a discovery is completed.
	/// </summary>
	/// <param name="invoker">The invoked DiscoveryBase object.</param>
	public delegate void DiscoveryCompleteDelegate(DiscoveryBase invoker);
}
