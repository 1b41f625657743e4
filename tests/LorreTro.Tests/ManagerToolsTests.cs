using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using LorreTro.Helpers.Storage;
using LorreTro.License.Tools;
using LorreTro.Manager.Tools;
using Xunit;
using Lic = LorreTro.License.Tools.License;

namespace LorreTro.Tests
{
    // ProductInfo's folder, the counted sockets and ApplicationData are static per process, so
    // these tests run alone.
    [CollectionDefinition("ManagerTools", DisableParallelization = true)]
    public class ManagerToolsCollection
    {
    }

    [Collection("ManagerTools")]
    public class ManagerToolsTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "p014-" + Guid.NewGuid().ToString("N"));

        public ManagerToolsTests()
        {
            Directory.CreateDirectory(_root);
            ProductInfo.ProgramDataPath = _root;
            ProductInfo.ClearLicenseSocketsInfo();
        }

        public void Dispose()
        {
            ProductInfo.ClearLicenseSocketsInfo();
            Directory.Delete(_root, true);
        }

        // The message a blocked feature shows is a modal form; the tests record it instead.
        private class RecordingHelper : ProductInfo.LicenseStatusHelper
        {
            public readonly List<Feature?> Messages = new List<Feature?>();

            public RecordingHelper() : base("Tests", ProductInfo.GetProductName(), ProductInfo.GetProductConstants())
            {
            }

            public override void BlockInFreeVersionMessage(Feature? feature = null) => Messages.Add(feature);
        }

        // A licence in the licence format whose signature is random bytes: it can never pass the
        // RSA check.
        private static string UnsignedLicense(int productCode, Lic.ProgramTypes type = Lic.ProgramTypes.Default, int instances = 1)
        {
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                w.Write((byte)2);
                w.Write(Guid.NewGuid().ToByteArray());
                w.Write(productCode);
                w.Write(DateTime.Now.AddYears(1).ToBinary());
                w.Write((short)type);
                w.Write(0);
                w.Write(0);
                w.Write(0);
                w.Write(instances);
                w.Write(new byte[128]);
                w.Flush();
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        private void InstallFile(string text)
        {
            var dir = ProductInfo.GetLicenseDir(true);
            File.WriteAllText(Path.Combine(dir, "license_1.txt"), text);
        }

        [Fact]
        public void NoLicense_FreeEditionBlocksFeatures()
        {
            var helper = new RecordingHelper();

            Assert.True(helper.IsFreeVersion);
            Assert.False(helper.IsValidLicense);
            Assert.Null(helper.License);
            Assert.Equal(int.MinValue, helper.ExpireDays);
            Assert.Equal(1, ProductInfo.LicenseStatusHelper.TotalHostAllowed);
            Assert.Equal(string.Empty, ProductInfo.LicenseStatusHelper.GetSilentLicenseStatus());

            Assert.True(helper.BlockInFreeVersion(Feature.ClusterManagement));
            Assert.Equal(new Feature?[] { Feature.ClusterManagement }, helper.Messages);
        }

        [Theory]
        [InlineData(false, "Free version")] // not a licence at all: skipped
        [InlineData(true, "Invalid")]       // a licence of this product that fails the signature check
        public void InvalidLicenseFile_IsNotTakenAsValid(bool wellFormed, string status)
        {
            InstallFile(wellFormed ? UnsignedLicense(ProductInfo.GetProductConstants()[0]) : "not a licence");

            var helper = new RecordingHelper();

            Assert.False(helper.IsValidLicense);
            Assert.True(helper.IsFreeVersion);
            Assert.Equal(status, helper.Status);
            Assert.True(helper.BlockInFreeVersion(Feature.Replication));
            if (wellFormed)
            {
                Assert.Throws<InvalidOperationException>(() => ProductInfo.GetProductLicenseHelper());
                Assert.Equal("Invalid", ProductInfo.LicenseStatusHelper.GetSilentLicenseStatus());
            }
        }

        [Fact]
        public void UpdateLicenseHelpers_RaisesLicenseChangedWhenTheLicencesChange()
        {
            var helper = new RecordingHelper();
            var changes = 0;
            helper.LicenseChanged += (s, e) => changes++;

            ProductInfo.UpdateLicenseHelpers();
            Assert.Equal(0, changes);

            InstallFile(UnsignedLicense(ProductInfo.GetProductConstants()[0]));
            ProductInfo.UpdateLicenseHelpers();

            Assert.Equal(1, changes);
            Assert.Equal("Invalid", helper.Status);
        }

        [Fact]
        public void TrialValidation_RefusesMoreHostsThanTheTrialCovers()
        {
            var trial = new Lic();
            trial.Load(UnsignedLicense(ProductInfo.GetProductConstants()[0], Lic.ProgramTypes.Trial, instances: 1));

            // The free edition counts sockets without a limit.
            Assert.Null(ProductInfo.ValidateSocketLicense(Guid.NewGuid(), Guid.NewGuid(), 2));
            ProductInfo.SilentTrialValidation(trial);

            Assert.Null(ProductInfo.ValidateSocketLicense(Guid.NewGuid(), Guid.NewGuid(), 1));
            Assert.Throws<TrialLicenseExcepionViolation>(() => ProductInfo.TrialValidation(trial));

            ProductInfo.ClearLicenseSocketsInfo();
            ProductInfo.SilentTrialValidation(trial);
        }

        // Every name the tree, the plug-ins and the guest console use has an image.
        [Fact]
        public void Images_EveryIconNameHasAnImage()
        {
            Assert.All(Enum.GetValues(typeof(Images.IconImage)).Cast<Images.IconImage>(),
                key => Assert.NotNull(Images.GetSharedImage(key)));
            Assert.All(Enum.GetValues(typeof(Images.IconToolbar)).Cast<Images.IconToolbar>().Where(k => k != Images.IconToolbar.None),
                key => Assert.NotNull(Images.GetToolbarImage(key)));
            Assert.All(Enum.GetValues(typeof(Images.IconStatus)).Cast<Images.IconStatus>(),
                key => Assert.NotNull(Images.GetStatusImage(key)));
            Assert.All(Enum.GetValues(typeof(Images.IconSettings)).Cast<Images.IconSettings>(),
                key => Assert.NotNull(Images.GetSettingsImage(key)));
            Assert.All(Enum.GetValues(typeof(Images.IconTrends)).Cast<Images.IconTrends>(),
                key => Assert.NotNull(Images.GetTrendsImage(key)));
            Assert.Equal("Free", Images.GetEditionText());
        }

        [Fact]
        public void SplashScreen_StoresTheProgressOfARunForTheNext()
        {
            ApplicationData.Init(_root);
            var stored = Path.Combine(ApplicationData.RoamingFolderPath, SplashScreen.StoredFileName);

            SplashScreen.ShowSplashScreen("splash test");
            SplashScreen.SetStatus("first");
            Thread.Sleep(200);
            SplashScreen.SetStatus("second");
            Thread.Sleep(200);
            SplashScreen.CloseForm();
            Assert.True(SplashScreen.IsClosed());

            // The window stores the progress once it has faded out.
            var document = new XmlDocument();
            for (var i = 0; i < 100 && document.DocumentElement?["Percents"] == null; i++)
            {
                Thread.Sleep(50);
                try
                {
                    document.Load(stored);
                }
                catch (Exception ex) when (ex is IOException || ex is XmlException)
                {
                }
            }
            var percents = document.DocumentElement["Percents"].InnerText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => double.Parse(p, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            Assert.Equal(2, percents.Length);
            Assert.InRange(percents[0], 0, 0.05);
            Assert.InRange(percents[1], 0.1, 1);
        }
    }
}
