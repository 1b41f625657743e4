using System;
using System.IO;
using LorreTro.Helpers.Storage;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;

namespace LorreTro.Tests
{
    /// <summary>
    /// The engine as the guest console (LorreTro.VmConsole.Plugin) and the Manager create it: a
    /// HyperVManager over the inventory file (one datacenter holding the stand-in host HVHOST01,
    /// added as hvhost01 or as the name given, such as localhost) with the free edition's licence
    /// helper, on a private copy of the stand-in's hosts and its own data folders.
    /// </summary>
    internal sealed class ManagerOnStandIn : IDisposable
    {
        private readonly PrivateWmiHosts _hosts = new PrivateWmiHosts();
        private readonly string _root = Path.Combine(Path.GetTempPath(), "p007-" + Guid.NewGuid().ToString("N"));
        private readonly string _previousDataPath = ProductInfo.ProgramDataPath;

        public ManagerOnStandIn(string hostName = "hvhost01")
        {
            Directory.CreateDirectory(_root);
            ProductInfo.ProgramDataPath = _root;
            ProductInfo.ClearLicenseSocketsInfo();
            ApplicationData.Init(Path.Combine(_root, "roaming"));

            Info = DCInfoHelper.Create();
            var dc = new Datacenter { Id = Guid.NewGuid(), Name = "Lab" };
            Info.AddDatacenter(dc);
            Host = new Host(hostName, hostName) { DatacenterId = dc.Id };
            Info.AddHost(Host);

            Manager = new HyperVManager.HyperVManager(Info,
                new ProductInfo.LicenseStatusHelper(ProductInfo.GetProductName(), ProductInfo.GetManagerPlusProductName(), ProductInfo.GetProductConstants()));
            Manager.Initialize();
        }

        public IDCInfo Info { get; }

        public Host Host { get; }

        public HyperVManager.HyperVManager Manager { get; }

        public string HostsFolder => _hosts.Folder;

        public void Dispose()
        {
            Manager.Dispose();
            ProductInfo.ClearLicenseSocketsInfo();
            ProductInfo.ProgramDataPath = _previousDataPath;
            _hosts.Dispose();
            Directory.Delete(_root, true);
        }
    }
}
