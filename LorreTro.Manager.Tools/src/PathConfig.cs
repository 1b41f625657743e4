namespace LorreTro.Manager.Tools
{
	/// <summary>
	/// The per-host default folders kept in the settings; PathConfigExtension.GetConfigString makes
	/// the key of each ("VmPath;&lt;host uuid&gt;", "VhdPath;&lt;host uuid&gt;").
	/// </summary>
	public enum PathConfig
	{
		Vm,
		Vhd
	}
}
