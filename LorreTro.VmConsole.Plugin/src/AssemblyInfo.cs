using LorreTro.VmConsole.DotNetHelper;
using LorreTro.VmConsole.Plugin;

// The plug-in type the COM helper (GuestConsole.DotNetHelper, HyperVHelper.GetHyperV) creates
// from this assembly.
[assembly: HyperVPlugin(typeof(HyperVPlugin))]
