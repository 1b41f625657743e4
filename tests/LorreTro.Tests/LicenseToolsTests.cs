using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using LorreTro.License.Tools;
using Xunit;
using Lic = LorreTro.License.Tools.License;

namespace LorreTro.Tests
{
  // Licences here are built in the licence format with a signature of random bytes: none of them
  // can pass the RSA check, so every path past that check stays out of reach on purpose.
  public class LicenseToolsTests : IDisposable
  {
    private const int Product = 5001;
    private readonly string _root = Path.Combine(Path.GetTempPath(), "lictools_" + Guid.NewGuid().ToString("N"));
    private string LicensesDir => Path.Combine(_root, "Licenses");

    public LicenseToolsTests() => Directory.CreateDirectory(_root);

    public void Dispose() => Directory.Delete(_root, true);

    private static string MakeLicense(byte version, int productCode, DateTime expires,
      Lic.ProgramTypes type = Lic.ProgramTypes.Default, int instances = 1, long mac = 0, Guid? id = null)
    {
      using (var ms = new MemoryStream())
      using (var w = new BinaryWriter(ms))
      {
        w.Write(version);
        w.Write(Guid.NewGuid().ToByteArray()); // customer
        w.Write(productCode);
        w.Write(expires.ToBinary());
        w.Write((short)type);
        w.Write(0); // SKU
        w.Write(0); // functionality level
        if (version >= 2) { w.Write(0); w.Write(instances); }
        if (version >= 3) { w.Write(mac); w.Write((id ?? Guid.NewGuid()).ToByteArray()); }
        var signature = new byte[128];
        new Random(version).NextBytes(signature);
        w.Write(signature);
        w.Flush();
        return Convert.ToBase64String(ms.ToArray());
      }
    }

    private string WriteFile(string name, string text)
    {
      Directory.CreateDirectory(LicensesDir);
      var path = Path.Combine(LicensesDir, name);
      File.WriteAllText(path, text);
      return path;
    }

    // The product code is checked only after the signature, so a licence of another product
    // built here is refused at the signature step as well.
    [Theory]
    [InlineData(Product)]
    [InlineData(4242)]
    public void InstallLicenseFile_RefusesUnverifiedOrOtherProductLicense(int productCode)
    {
      var source = Path.Combine(_root, "install.lic");
      File.WriteAllText(source, MakeLicense(3, productCode, DateTime.Now.AddYears(1)));
      var manager = new LicenseManager(_root, new[] { Product });

      var ex = Assert.ThrowsAny<LicenseException>(() => manager.InstallLicenseFile(source));

      Assert.Equal(LicenseExceptionReason.Invalid, ex.Reason);
      Assert.Empty(Directory.GetFiles(LicensesDir, "license*.txt"));
    }

    [Fact]
    public void InstallLicense_RefusesSecondLicenseWithSameId()
    {
      var id = Guid.NewGuid();
      WriteFile("license_1.txt", MakeLicense(3, Product, DateTime.Now.AddYears(1), id: id));

      var ex = Assert.Throws<LicenseAlreadyInstalledException>(() =>
        new LicenseManager(_root, new[] { Product }).InstallLicense(MakeLicense(3, Product, DateTime.Now.AddYears(2), id: id)));
      Assert.Equal(LicenseExceptionReason.AlreadyInstalled, ex.Reason);
    }

    [Fact]
    public void UnverifiedLicenseFiles_CountNoInstances()
    {
      WriteFile("license_1.txt", MakeLicense(3, Product, DateTime.Now.AddYears(1), instances: 5));
      var manager = new LicenseManager(_root, new[] { Product }, 1.2);

      Assert.Throws<InvalidLicenseException>(() => manager.CheckLicense(manager.GetLicenses()[0]));
      Assert.Equal(0, manager.GetInstanceLicensesCount());
      Assert.False(manager.RegisterInstance(Guid.NewGuid()));
      var active = new List<Guid> { Guid.NewGuid() };
      Assert.Equal(active, manager.SynchronizeRegisteredInstances(active, active));
    }

    [Fact]
    public void CorruptLicenseFile_IsSkippedBySafeListOnly()
    {
      WriteFile("license_1.txt", MakeLicense(2, Product, DateTime.Now.AddYears(1)));
      WriteFile("license_2.txt", "not a licence");
      WriteFile("license_3.txt", Convert.ToBase64String(new byte[200])); // version 0
      var manager = new LicenseManager(_root, new[] { Product });

      Assert.Single(manager.GetLicensesSafe());
      Assert.ThrowsAny<Exception>(() => manager.GetLicenses());
    }

    [Fact]
    public void RegisteredInstances_RoundTripThroughContainer()
    {
      var manager = new LicenseManager(_root, new[] { Product });
      Assert.Empty(manager.GetRegisteredInstances()); // empty container.dat
      Guid a = Guid.NewGuid(), b = Guid.NewGuid();
      manager.SaveRegisteredInstances(new List<Guid> { a, b });

      Assert.True(manager.UnregisterInstance(a));
      Assert.False(manager.UnregisterInstance(a));
      Assert.Equal(new[] { b }, new LicenseManager(_root, new[] { Product }).GetRegisteredInstances());
    }

    [Fact]
    public void Load_DecodesVersion3AndMovesExpiryOfTamperedLicense()
    {
      var id = Guid.NewGuid();
      var expires = new DateTime(2040, 1, 2, 3, 4, 5);
      var license = new Lic();
      license.Load(MakeLicense(3, Product, expires, Lic.ProgramTypes.Trial, 7, 0x1234, id));

      Assert.Equal((byte)3, license.Version);
      Assert.Equal(Product, license.ProductCode);
      Assert.Equal(expires, license.ExpiredDate);
      Assert.True(license.IsTrial());
      Assert.Equal(7, license.LicenceInstances);
      Assert.Equal(0x1234L, license.MACAddress);
      Assert.Equal(id, license.LicenseId);

      var tamperedAt = new DateTime(2030, 5, 1);
      license.Load(MakeLicense(3, Product, expires, id: id), new TamperedStorage { [id] = tamperedAt });
      Assert.Equal(tamperedAt.AddDays(30), license.ExpiredDate);
    }

    [Theory]
    [InlineData(1, 0, 0)] // v1 has no instance field
    [InlineData(2, 0, 1)] // v2 counts a missing number as one
    [InlineData(2, 4, 4)]
    public void Load_ReadsInstancesPerVersion(byte version, int written, int expected)
    {
      var license = new Lic();
      license.Load(MakeLicense(version, Product, DateTime.Now, instances: written));
      Assert.Equal(expected, license.LicenceInstances);
    }

    [Theory]
    [InlineData(Lic.ProgramTypes.Free, 0L, 100, Lic.ActivationStatus.Activated)]
    [InlineData(Lic.ProgramTypes.Default, 0L, 14, Lic.ActivationStatus.NotActivated)]
    [InlineData(Lic.ProgramTypes.Default, 0L, 16, Lic.ActivationStatus.ActivationRequired)]
    // bound to a MAC this machine lacks (on Mono WMI gives no MAC list at all)
    [InlineData(Lic.ProgramTypes.Default, 0x0A0B0C0D0E0FL, 1, Lic.ActivationStatus.LicenseTampered)]
    public void IsActivated_FollowsActivationWindowAndMachine(Lic.ProgramTypes type, long mac, int daysInstalled, Lic.ActivationStatus expected)
    {
      var license = new Lic();
      license.Load(MakeLicense(3, Product, DateTime.Now.AddYears(1), type, mac: mac));
      license.DateTimeInstalled = DateTime.Now.AddDays(-daysInstalled);
      Assert.Equal(expected, license.IsActivated());
    }

    [Theory]
    [InlineData(0, true)]
    [InlineData(2, false)]
    public void IsExpired_CountsGracePeriod(int gracePeriod, bool expected)
    {
      var license = new Lic(gracePeriod);
      license.Load(MakeLicense(2, Product, DateTime.Now.AddDays(-1)));
      Assert.Equal(expected, license.IsExpired());
    }

    [Theory]
    [InlineData(false, "Free version")]
    [InlineData(true, "Invalid")]
    public void GetLicenseStatus_WithoutValidLicense(bool installUnverified, string expected)
    {
      if (installUnverified)
        WriteFile("license_1.txt", MakeLicense(3, Product, DateTime.Now.AddYears(1)));

      string status;
      var inForce = PerHostLicensingHelper.GetLicenseStatus(_root, new[] { Product }, out status,
        "Free version", "Full version", "Free version", "Invalid", "Need to activate", "Expired",
        "Expires in {0} days", "not activated", true, null);

      Assert.Null(inForce);
      Assert.Equal(expected, status);
    }

    private class TamperedStorage : Dictionary<Guid, DateTime>, ITamperedLicensesStorage
    {
      public IDictionary<Guid, DateTime> GetTamperedLicensesInfo() => this;
      public void AddTamperedLicense(Guid licenseId) => this[licenseId] = DateTime.Now;
    }
  }

  [Collection("WMI host")]
  public class LicenseMacAddressTests
  {
    // The licence is bound to the MAC address of one of the machine's physical adapters.
    [Fact]
    public void MacAddressesAreThePhysicalAdaptersOfTheMachine()
    {
      var log = new log4net.Appender.MemoryAppender { Threshold = log4net.Core.Level.Warn };
      var repository = (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository();
      repository.Root.AddAppender(log);
      repository.Configured = true;
      try
      {
        typeof(LicenseManager).GetField("_macAddresses", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        // A0:36:9F:12:34:50 and :51, read byte by byte from the lowest.
        Assert.Equal(new[] { 0x5034129F36A0L, 0x5134129F36A0L }, LicenseManager.GetMACAddress());
        Assert.DoesNotContain(log.GetEvents(), e => e.LoggerName == typeof(LicenseManager).FullName);
      }
      finally
      {
        repository.Root.RemoveAppender(log);
      }
    }
  }
}
