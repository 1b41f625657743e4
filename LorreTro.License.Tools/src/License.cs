using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Threading;
using LorreTro.License.Tools.ActivationServiceReference;
using log4net;

namespace LorreTro.License.Tools
{
  /// <summary>
  ///   Represents License
  /// </summary>
  public class License
  {
    private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private bool _bValid;
    private byte[] _licData; //array of licence data except signature
    /// <summary>
    /// Read cursor into _licData, advanced by each Decode method.
    /// </summary>
    private int _n;

    /// <summary>
    ///   License program type.
    /// </summary>
    public enum ProgramTypes
    {
      /// <summary>
      ///   Default program type
      /// </summary>
      Default = 0,
      /// <summary>
      ///   Beta program type
      /// </summary>
      Beta,
      /// <summary>
      ///   Trial program type
      /// </summary>
      Trial,
      /// <summary>
      ///   Free program
      /// </summary>
      Free
    }

    /// <summary>
    ///   Product SKU
    /// </summary>
    public enum ProductSKUs
    {
      /// <summary>
      ///   Full product version
      /// </summary>
      Full = 0
    }

    /// <summary>
    /// This matches the 1024-bit RSA key used for verification: 1024 / 8 = 128 bytes.
    /// </summary>
    private const int SignatureLength = 128;
    public const string needActivation =
        "Activation period for the license you are using is over. You must activate license to continue using the product.\r\nMake sure you have an internet access, otherwise you can send activation.dat file from the program directory to support E-mail.";

    /// <summary>
    /// Status of license activation
    /// <see cref="IsActivated"/>
    /// </summary>
    public enum ActivationStatus
    {
      /// <summary>
      /// License was activated already
      /// </summary>
      Activated = 0,
      /// <summary>
      /// License is not activated and activation period has not been exceeded
      /// </summary>
      NotActivated = 1,
      /// <summary>
      /// License is not activated and activation period has ran out -we are prompting for activation
      /// </summary>
      ActivationRequired = 3,
      /// <summary>
      /// License target machine was tampered
      /// </summary>
      LicenseTampered = 2
    }

    /// <summary>
    /// Gets Grace period in days. If lic is expired and expired date+gracePeriod comes - lic is expired
    /// </summary>
    public int GracePeriod { get; private set; }

    /// <summary>
    ///   Creates new License object
    /// </summary>
    /// <param name="gracePeriod">License grace period</param>
    public License(int gracePeriod = 0)
    {
      GracePeriod = gracePeriod;
      DateTimeInstalled = DateTime.Now;
    }

    public string LicensePath { get; private set; }

    /// <summary>
    ///   Gets license version
    /// </summary>
    public byte Version { get; private set; }

    /// <summary>
    ///   Gets customer ID
    /// </summary>
    public Guid CustomerId { get; private set; }

    /// <summary>
    /// Gets license application product code (who created license)
    /// </summary>
    public int ProductCode { get; private set; }

    /// <summary>
    ///   Gets license instances (up to 9,999)
    /// </summary>
    public int LicenceInstances { get; private set; }

    /// <summary>
    /// Gets a mac address of machine for which the license was generated
    /// </summary>
    public long MACAddress { get; private set; }

    /// <summary>
    /// Gets License unique ID
    /// </summary>
    public Guid LicenseId { get; private set; }

    /// <summary>
    ///   Gets license expiration date
    /// </summary>
    public DateTime ExpiredDate { get; private set; }

    /// <summary>
    /// Gets License program type
    /// </summary>
    public ProgramTypes ProgramType { get; private set; }

    /// <summary>
    /// Gets License Product SKU
    /// </summary>
    public int ProductSKU { get; private set; }

    /// <summary>
    ///   Gets license functionality level
    /// </summary>
    /// <remarks>Not used now, but can be used later to disable functionality</remarks>
    public int FunctionalityLevel { get; private set; }

    /// <summary>
    /// Gets License signature (for VerifyLicense methods)
    /// </summary>
    private byte[] Signature { get; set; }

    /// <summary>
    /// Gets or sets installation date time
    /// </summary>
    public DateTime DateTimeInstalled { get; set; }

    /// <summary>
    ///   Url of License Activation web service
    /// </summary>
    public string activationUri
    {
      get { return "http://licensing.example/Activate/ActivationService.svc"; }
    }

    /// <summary>
    /// Reads at _n in machine byte order and advances _n by the width read. Reading past the end
    /// throws, and the caller reports it as a corrupted file.
    /// </summary>
    private short DecodeShort()
    {
      short t = BitConverter.ToInt16(_licData, _n);
      _n += 2;
      return t;
    }

    private int DecodeInt()
    {
      int t = BitConverter.ToInt32(_licData, _n);
      _n += 4;
      return t;
    }

    private Guid DecodeGuid()
    {
      // A GUID byte array is 16 bytes, so this reads 16 bytes.
      int l = Guid.NewGuid().ToByteArray().Length;
      byte[] b = new byte[l];
      Array.Copy(_licData, _n, b, 0, l);
      _n += l;
      return new Guid(b);
    }

    private long DecodeLong()
    {
      long t = BitConverter.ToInt64(_licData, _n);
      _n += 8;
      return t;
    }

    /// <summary>
    /// Version 1 layout, as byte offsets into the signed data: 0 version, 1 customer GUID (16), 17
    /// product code (4), 21 DateTime binary (8), 29 program type (2), 31 SKU (4), 35 functionality
    /// level (4), ending at 39. The 128-byte signature follows.
    /// </summary>
    private void FromByteArrayVer1(byte[] b)
    {
      try
      {
        // With 128 bytes or fewer, Signature and _licData are not assigned. On a fresh object the
        // first decode then throws on null data, which is reported as "File corrupted".
        if (b.Length > SignatureLength)
        {
          Signature = new byte[SignatureLength];
          Buffer.BlockCopy(b, b.Length - SignatureLength, Signature, 0, SignatureLength);
          _licData = new byte[b.Length - SignatureLength];
          Buffer.BlockCopy(b, 0, _licData, 0, b.Length - SignatureLength);
        }
        // The version byte stays inside _licData, so it is covered by the signature.
        _n = 1; //skip version
        CustomerId = DecodeGuid();
        ProductCode = DecodeInt();
        ExpiredDate = DateTime.FromBinary(DecodeLong());
        ProgramType = (ProgramTypes) DecodeShort();
        ProductSKU = DecodeInt();
        FunctionalityLevel = DecodeInt();
      }
      catch (Exception ex)
      {
        throw new Exception("File corrupted", ex);
      }
    }

    /// <summary>
    /// Version 2 is version 1 plus a reserved int at 39 and the instance count at 43, ending at 47.
    /// </summary>
    private void FromByteArrayVer2(byte[] b)
    {
      try
      {
        if (b.Length > SignatureLength)
        {
          Signature = new byte[SignatureLength];
          Buffer.BlockCopy(b, b.Length - SignatureLength, Signature, 0, SignatureLength);
          _licData = new byte[b.Length - SignatureLength];
          Buffer.BlockCopy(b, 0, _licData, 0, b.Length - SignatureLength);
        }
        _n = 1; //skip version
        CustomerId = DecodeGuid();
        ProductCode = DecodeInt();
        ExpiredDate = DateTime.FromBinary(DecodeLong());
        ProgramType = (ProgramTypes)DecodeShort();
        ProductSKU = DecodeInt();
        FunctionalityLevel = DecodeInt();
        int reserved = DecodeInt(); // Reserved
        LicenceInstances = DecodeInt();
        // A zero count is read as one, so every version 2 license grants at least one instance.
        if (LicenceInstances == 0)
          LicenceInstances = 1;
      }
      catch (Exception ex)
      {
        throw new Exception("File corrupted", ex);
      }
    }

    /// <summary>
    /// Version 3 is version 2 plus the activated MAC (8 bytes) at 47 and the license GUID (16
    /// bytes) at 55, ending at 71. Unlike version 2, a zero instance count is kept as zero.
    /// </summary>
    private void FromByteArrayVer3(byte[] b, ITamperedLicensesStorage tamperedLicensesStorage = null)
    {
      try
      {
        if (b.Length > SignatureLength)
        {
          Signature = new byte[SignatureLength];
          Buffer.BlockCopy(b, b.Length - SignatureLength, Signature, 0, SignatureLength);
          _licData = new byte[b.Length - SignatureLength];
          Buffer.BlockCopy(b, 0, _licData, 0, b.Length - SignatureLength);
        }
        _n = 1; //skip version
        CustomerId = DecodeGuid();
        ProductCode = DecodeInt();
        ExpiredDate = DateTime.FromBinary(DecodeLong());
        ProgramType = (ProgramTypes)DecodeShort();
        ProductSKU = DecodeInt();
        FunctionalityLevel = DecodeInt();
        int reserved = DecodeInt();
        LicenceInstances = DecodeInt();
        MACAddress = DecodeLong();
        LicenseId = DecodeGuid();
        // A license recorded as tampered gets its expiry replaced by the recorded time plus 30
        // days, whatever the signed date says. The signature still covers the original bytes, so
        // verification is unaffected. The 30 here is a separate literal from
        // LicenseManager.TamperedLicensesTimeout, so changing one does not change the other.
        var tamperedLicenses = tamperedLicensesStorage != null ? tamperedLicensesStorage.GetTamperedLicensesInfo() : null;
        if ((tamperedLicenses != null) && tamperedLicenses.ContainsKey(LicenseId))
        {
          ExpiredDate = tamperedLicenses[LicenseId] + TimeSpan.FromDays(30);
        }
      }
      catch (Exception ex)
      {
        throw new Exception("File corrupted", ex);
      }
    }

    /// <summary>
    ///   Loading license and decodes string into license fields
    /// </summary>
    /// <param name="license">License data</param>
    /// <exception cref="System.Exception">If license invalid</exception>
    public void Load(string license, ITamperedLicensesStorage tamperedLicensesStorage = null)
    {
      // Bad base64, an empty string (no byte 0) and an unknown version all surface as "Read and
      // Decode File problem". The cause is kept as the inner exception.
      try
      {
        byte[] buf = Convert.FromBase64String(license);
        Version = buf[0];
        if (Version == 1)
          FromByteArrayVer1(buf);
        else if (Version == 2)
          FromByteArrayVer2(buf);
        else if (Version == 3)
          FromByteArrayVer3(buf, tamperedLicensesStorage);
        else
          throw new Exception("Invalid or corrupted license");
      }
      catch (Exception ex)
      {
        throw new Exception("Read and Decode File problem", ex);
      }
    }

    /// <summary>
    ///   Loads license from file
    /// </summary>
    /// <param name="licenseFilePath">File path</param>
    public void LoadFile(string licenseFilePath, ITamperedLicensesStorage tamperedLicensesStorage = null)
    {
      try
      {
        // LicensePath and DateTimeInstalled are set only after a successful Load. The file
        // creation time becomes the start of the 15-day activation window.
        Load(File.ReadAllText(licenseFilePath).Trim(), tamperedLicensesStorage);
        LicensePath = licenseFilePath;
        DateTimeInstalled = File.GetCreationTime(licenseFilePath);
      }
      catch (Exception ex)
      {
        throw new Exception("Read and Decode File problem", ex);
      }
    }


    /// <summary>
    /// Checks if license is expired
    /// </summary>
    /// <returns>True if expiration date plus grace period has passed</returns>
    public bool IsExpired()
    {
      // Uses local time. With GracePeriod 7, the license is expired from exactly 7 days after
      // ExpiredDate.
      return ExpiredDate.AddDays(GracePeriod) <= DateTime.Now;
    }

    /// <summary>
    ///   Verifies license signature(!) (returns normally if ok, or throws Exception/returns false).
    /// </summary>
    /// <returns>If license signature is valid</returns>
    public bool VerifyLicenseFromAssembly()
    {
      try
      {
        // The key comes from the executing assembly's strong-name public key, minus its 12-byte
        // header. An unsigned assembly falls back to the embedded key.
        byte[] data = Assembly.GetExecutingAssembly().GetName().GetPublicKey();
        RSACryptoServiceProvider csp = new RSACryptoServiceProvider(1024);
        // see http://mono-project.com/Strong_Names
        // and http://stackoverflow.com/questions/2659142/why-does-net-publickeytoken-take-the-last-8-bytes
        if (data != null && data.Length > 12) // header is 12 bytes long
        {
          // ignore 12 bytes header and make CSP from blob
          int count = data.Length - 12;
          byte[] key = new byte[count];
          Buffer.BlockCopy(data, 12, key, 0, count);
          csp.ImportCspBlob(key);
        }
        else
        {
          csp.FromXmlString(
              "<RSAKeyValue><Modulus>rchpLYFsKOL25UFajN4qU2BfBfFf2lyPj9xn8E7sxTteI2wI/K9Ies73788BLE6dxBTLlgCDsAwu0fnEGXHmTZHY5IxUTALrCzMfPxE9rC9nejAyKtXMyDKkniocN4VkWj1yV869GR7J5lfY+49+X5QlAP78MaizCe3xWfjFqoM=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
        }
        // The SHA1 hash covers _licData, which is the version byte plus fields, without the
        // signature. If nothing was loaded, the result is false instead of an exception.
        _bValid = (_licData != null && csp.VerifyData(_licData, new SHA1CryptoServiceProvider(), Signature));

        return _bValid;
      }
      catch (Exception ex)
      {
        throw new InvalidLicenseException("Verify license problem", ex);
      }
    }

    /// <summary>
    /// Checks if license is activated
    /// </summary>
    /// <returns></returns>
    public ActivationStatus IsActivated()
    {
      if (IsFree()) return ActivationStatus.Activated;
      // Licenses before version 3 carry no activation data and always count as activated.
      if (Version >= 3) // activation info presented
      {
        // A non-zero MAC means the license was activated for a machine, and any local adapter may
        // match it. Zero means not yet activated. Then a 15-day window from DateTimeInstalled
        // applies, and Math.Abs makes a clock set back count too. Installed 16 days ago gives
        // ActivationRequired.
        if (MACAddress != 0)
        {
          // check if license is activated
          if (!LicenseManager.GetMACAddress().Contains(MACAddress))
            return ActivationStatus.LicenseTampered; // Mac address for not corresponds current machine - wrong license or activation data
        }
        else
        {
          // check if license activation period has expired
          return (Math.Abs((DateTime.Now - DateTimeInstalled).TotalDays) > 15) ? ActivationStatus.ActivationRequired : ActivationStatus.NotActivated;
        }
      }
      return ActivationStatus.Activated;
    }

    /// <summary>
    /// Returns if license is trial
    /// </summary>
    /// <returns></returns>
    public bool IsTrial()
    {
      return ProgramType == ProgramTypes.Trial;
    }

    /// <summary>
    /// Verifies if license is FREE
    /// </summary>
    /// <returns></returns>
    public bool IsFree()
    {
      // Functionality level 1 counts as free whatever the program type.
      return FunctionalityLevel == 1 || ProgramType == ProgramTypes.Free;
    }

    /// <summary>
    /// Returns if license is full
    /// </summary>
    /// <returns></returns>
    public bool IsFullVersion()
    {
      return ProgramType == ProgramTypes.Default;
    }

    private static readonly TimeSpan TimeoutWaitActivationDataMutex = TimeSpan.FromSeconds(30);
    /// <summary>
    /// The same name is taken by ActivateAsync and Activate, so activation.dat writers and
    /// activations across processes and sessions are serialized.
    /// </summary>
    private const string GlobalActivationDataSharedMutexName = @"Global\galtavex_ActivationData";

    /// <summary>
    /// Activates license online
    /// </summary>
    public void Activate()
    {
      if (IsFree()) return;
      if (string.IsNullOrEmpty(LicensePath)) throw new Exception("Could not start activation process: LicensePath not set");
      // Turns off the HTTP 100-Continue handshake for requests from this process.
      ServicePointManager.Expect100Continue = false;
      TimeSpan timeout = new TimeSpan(0, 0, 30);
      ActivationServiceClient serviceClient = new ActivationServiceClient(new WSHttpBinding
      {
        Security = new WSHttpSecurity { Mode = SecurityMode.None },
        OpenTimeout = timeout,
        SendTimeout = timeout,
        ReceiveTimeout = timeout,
        CloseTimeout = timeout,
        UseDefaultWebProxy = true
      }, new EndpointAddress(activationUri));


      // Open is outside the try, so if opening fails, neither activation.dat nor Close is reached.
      serviceClient.Open();
      try
      {
        // Only the first local MAC is sent. An empty MAC list throws here, and the same call below
        // fails again, so no activation.dat is written.
        string newLicense = serviceClient.Activate(LicenseId, LicenseManager.GetMACAddress().First());
        // The service reports failure in-band with an "Error" prefix. CheckLicense shows such
        // messages verbatim.
        if (newLicense.StartsWith("Error", StringComparison.OrdinalIgnoreCase))
          throw new Exception(newLicense);
        // The license file is overwritten, but this object's fields keep the old values until the
        // file is reloaded.
        File.WriteAllText(LicensePath, newLicense);
      }
      catch (Exception ex) // storing activation data in away it could be loaded offline and sending them manually
      {
        _log.Error(ex);
        try
        {
          long macAddress = LicenseManager.GetMACAddress().First();
          using (GlobalMutexHelper gc = new GlobalMutexHelper(GlobalActivationDataSharedMutexName, TimeoutWaitActivationDataMutex))
          {
            string actDataPath = Path.Combine(Path.GetDirectoryName(LicensePath), "activation.dat");
            using (FileStream fs = File.Create(actDataPath))
            {
              using (GZipStream gz = new GZipStream(fs, CompressionMode.Compress))
              {
                // activation.dat is gzip over 24 bytes: the MAC as 8 little-endian bytes, then
                // LicenseId.ToByteArray() (16 bytes).
                byte[] buf = new byte[8];
                for (byte i = 0; i < 8; i++) // little endian
                  buf[i] = (byte)((macAddress >> (i * 8)) & 0xFFL);
                gz.Write(buf, 0, 8);
                byte[] buf2 = LicenseId.ToByteArray();
                gz.Write(buf2, 0, buf2.Length);
              }
            }
          }
        }
        catch (Exception ex2)
        {
          _log.Error(ex2);
        }
        // The original exception is always rethrown, whether or not activation.dat was written.
        throw;
      }
      finally
      {
        serviceClient.Close();
      }
    }

    /// <summary>
    /// Activates license online asynchronously
    /// </summary>
    public void ActivateAsync()
    {
      // The path check runs on the caller's thread, so it throws synchronously. Everything after
      // it only reaches the log, and the caller gets no result.
      if (string.IsNullOrEmpty(LicensePath)) throw new Exception("Could not start activation process: LicensePath not set");
      ThreadPool.QueueUserWorkItem(delegate(object a) {
        try
        {
          using (GlobalMutexHelper gc = new GlobalMutexHelper(GlobalActivationDataSharedMutexName, TimeoutWaitActivationDataMutex))
          {
            // only one exemplar of license, regardless how many instances there is
            Activate();
          }
        }
        catch (Exception ex)
        {
          _log.Error(ex);
        }
      });
    }
  }
}
