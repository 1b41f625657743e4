// Mono 6.8 crashes now and then when test collections load assemblies side by side, and several
// tests share process-wide settings (LORRETRO_WMI_HOSTS, ProductInfo): run them one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
