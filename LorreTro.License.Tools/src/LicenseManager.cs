/*
 * Keeps license files in a Licenses folder, validates them and turns them into a count of
 * instances that may run. Install and read paths decode license text through License, and
 * CheckLicense applies the signature, product, expiry, activation and tamper rules, using an
 * optional storage of tampered license IDs. GetInstanceLicensesCount sums the instances of
 * licenses that pass, and the Register, Unregister and Synchronize methods keep a list of instance
 * GUIDs in container.dat within that limit. Access to container.dat goes through a named global
 * mutex and a static lock, so every read or write takes both. The host's MAC addresses are read
 * once through WMI and cached for the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using log4net;

namespace LorreTro.License.Tools
{
  public class LicenseManager
  {
    private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Static cache shared by every LicenseManager, filled on the first GetMACAddress call and
    /// never refreshed, so adapters added later are not seen.
    /// </summary>
    private static List<long> _macAddresses;
    /// <summary>
    /// Optional callback run by CheckLicense after the signature, product and expiry checks; any
    /// exception it throws fails the check.
    /// </summary>
    private readonly Action<License> _checkAction;
    /// <summary>
    /// Number of whole days a license stays accepted after its ID was first recorded as tampered.
    /// </summary>
    public const int TamperedLicensesTimeout = 30;
    /// <summary>
    /// May be null; in that case a tampered license always fails CheckLicense, and GetLicenses
    /// loads files without the expiry override taken from this storage.
    /// </summary>
    private readonly ITamperedLicensesStorage TamperedLicensesStorage;

    /// <summary>
    /// Used only for the License objects built by GetLicenses; CheckLicense(string) and
    /// GetLicensesSafe create licenses with no grace period.
    /// </summary>
    private int _gracePeriod=0;

    /// <summary>
    /// productCode lists every product code a license may carry; exceedRatio scales the summed
    /// instance count, so 1.0 keeps it unchanged.
    /// </summary>
    public LicenseManager(ITamperedLicensesStorage tamperedLicensesStorage, string rootFolder, int[] productCode, double exceedRatio = 1.0, Action<License> trialValidationHandler = null, int gracePeriod = 0)
    {
      RootFolder = rootFolder;
      ApplicationProductCode = productCode;
      ExceedRatio = exceedRatio;
      _checkAction = trialValidationHandler;
      TamperedLicensesStorage = tamperedLicensesStorage;
      _gracePeriod = gracePeriod;
    }
    /// <summary>
    /// Chains with no tampered-license storage.
    /// </summary>
    public LicenseManager(string rootFolder, int[] productCode, double exceedRatio = 1.0, Action<License> trialValidationHandler = null, int gracePeriod = 0)
      : this((ITamperedLicensesStorage)null, rootFolder, productCode, exceedRatio, trialValidationHandler, gracePeriod)
    {
    }
    /// <summary>
    /// Chains with no root folder, so GetLicensesPath falls back to the folder of the executing
    /// assembly.
    /// </summary>
    public LicenseManager(int[] productCode, double exceedRatio = 1.0, Action<License> trialValidationHandler = null, int gracePeriod = 0)
      : this((string)null, productCode, exceedRatio, trialValidationHandler, gracePeriod)
    {
    }

    /// <summary>
    /// The Global prefix makes the mutex visible to processes in every session, so separate
    /// processes serialize their access to container.dat.
    /// </summary>
    private const string GlobalContainerDataSharedMutexName = @"Global\galtavex_ContainerData";
    private static readonly object _syncMac = new object();
    /// <summary>
    /// Serializes container access between threads of this process, on top of the cross-process
    /// mutex.
    /// </summary>
    private static readonly object syncContainer = new object();
    private static readonly TimeSpan TimeoutWaitContainerDataMutex = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Returns Products with which Current license manager is able to work
    /// </summary>
    public int[] ApplicationProductCode { get; private set; }
    /// <summary>
    /// Gets allowed exceed number of license instances
    /// </summary>
    public double ExceedRatio { get; private set; }
    /// <summary>
    /// Gets root folder, where licenses folder resides. If not passed, current assembly root folder is used
    /// </summary>
    public string RootFolder { get; private set; }

    /// <summary>
    /// Double-checked locking: the outer test skips the lock once the cache is filled, and the
    /// inner test stops a second thread from querying again. PCI adapters are tried first; if that
    /// query finds none or fails, physical adapters are tried. The result is never null.
    /// </summary>
    public static List<long> GetMACAddress()
    {
      if (_macAddresses == null)
      {
        lock (_syncMac)
        {
          if (_macAddresses == null)
          {
            InitMACAddress(
              "Select MACAddress FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID like 'PCI\\\\\\\\%'");
            if (_macAddresses == null || _macAddresses.Count==0)
              InitMACAddress(
                "Select MACAddress FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PhysicalAdapter = 'True'");

            // Both queries failed, so an empty list is cached and WMI is not queried again;
            // License.IsActivated then finds no match for any bound MAC address.
            if (_macAddresses == null)
              _macAddresses = new List<long>();
          }
        }
      }
      
      return _macAddresses;
    }

    /// <summary>
    /// Errors are only logged. _macAddresses is assigned only when the whole query succeeds, and
    /// then it replaces any earlier list, including an empty one.
    /// </summary>
    private static void InitMACAddress(string select)
    {
      try
      {
        using (ManagementObjectSearcher mos = new ManagementObjectSearcher(select))
        {
          using (ManagementObjectCollection nics = mos.Get())
          {
            List<long> macAddresses = new List<long>();
            foreach (ManagementObject nic in nics.Cast<ManagementObject>())
            {
              using (nic)
              {
                // The first text byte goes into the lowest byte: "00:1A:2B:3C:4D:5E" gives
                // 0x5E4D3C2B1A00. Writing that long low byte first, as License.Activate does for
                // activation.dat, gives back the bytes in textual order.
                string mac = nic["MACAddress"].ToString();
                long mul = 1, result = 0;
                foreach (string bstr in mac.Split(':'))
                {
                  byte b = byte.Parse(bstr, System.Globalization.NumberStyles.HexNumber);
                  result += mul*b; 
                  mul*=256;
                }
                // All-zero addresses are skipped and never cached.
                if (result == 0)
                  continue;
                macAddresses.Add(result);
              }
            }
            _macAddresses = macAddresses;
          }
        }
      }
      catch (Exception ex)
      {
        _log.Error(ex);
      }
    }

    /// <summary>
    /// Returns a list with GUIDs of all available virtual machines
    /// </summary>
    /// <returns></returns>
    public List<string> ListAllLocalVm()
    {
      // Lists the Name of every Msvm_ComputerSystem in the local virtualization namespace that has
      // an OnTimeInMilliseconds value. A failure to connect to that namespace is thrown to the
      // caller.
      List<string> list = new List<string>();

      ObjectQuery query = new ObjectQuery("SELECT Name FROM Msvm_ComputerSystem WHERE OnTimeInMilliseconds != NULL");
      using (
        ManagementObjectSearcher searcher = new ManagementObjectSearcher(WmiHelper.GetLocalVirtualizationScope(), query))
      {
        using (ManagementObjectCollection result = searcher.Get())
        {
          foreach (ManagementObject item in result.Cast<ManagementObject>())
          {
            using (item)
            {
              string name = item["Name"] as string;
              if (!string.IsNullOrEmpty(name)) list.Add(name);
            }
          }
        }
      }
      return list;
    }

    /// <summary>
    /// Gets folder path, where licenses are placed
    /// </summary>
    /// <returns></returns>
    public string GetLicensesPath()
    {
      // The folder is created when missing, so read-only callers such as GetLicenses also create
      // it.
      string path = string.IsNullOrEmpty(RootFolder) ? Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) : RootFolder;

      path = Path.Combine(path, "Licenses");
      if (!Directory.Exists(path))
        Directory.CreateDirectory(path);
      return path;
    }

    /// <summary>
    /// Installs specified license. New license file will be generated in Licenses folder
    /// </summary>
    /// <param name="license"></param>
    public void InstallLicense(string license)
    {
      // Spaces and line breaks are stripped before decoding, so the file written below holds the
      // license as one line.
      license = license.Replace(" ", "").Replace("\n", "").Replace("\r", ""); // normalize
      string licensesPath = GetLicensesPath(), targetFilePath;
      string[] files = Directory.GetFiles(licensesPath, "license*.txt");
      
      License loadedLicense = new License();
      // Throws on text that cannot be decoded, before any file is read or written.
      loadedLicense.Load(license);

      // Duplicates are found only for version 3 licenses, by LicenseId. Existing files are loaded
      // without the tampered storage, and one that cannot be decoded makes the whole install
      // throw.
      foreach (string file in files)
      {
        string lic = File.ReadAllText(file).Replace(" ", "").Replace("\n", "").Replace("\r", ""); // normalize
        License existedLicense = new License();
        existedLicense.Load(lic);
        if (loadedLicense.Version == 3 && loadedLicense.LicenseId == existedLicense.LicenseId)
        {
          throw new LicenseAlreadyInstalledException();
        }
      }

      // The new License has DateTimeInstalled set to now and no LicensePath. An unactivated
      // version 3 license therefore reports NotActivated, not ActivationRequired, and the
      // ActivateAsync call that follows throws and is logged.
      CheckLicense(license);
      // When license_1 through license_99 all exist, the returned name already exists and the next
      // line rejects the install.
      targetFilePath = GetNextLicenseFileName();
      if (File.Exists(targetFilePath)) throw new Exception("License file already exists");

      File.WriteAllText(targetFilePath, license);
    }

    /// <summary>
    /// Installs license from file. New license file will be generated in Licenses folder. Original license file could be deleted
    /// </summary>
    /// <param name="licenseFile">license file to read license content from</param>
    /// <param name="deleteFile">true if license file should be deleted after install</param>
    public void InstallLicenseFile(string licenseFile, bool deleteFile = false)
    {
      string license;
      using (StreamReader reader = File.OpenText(licenseFile))
      {
        license = reader.ReadToEnd().Trim();
      }

      // The source is deleted before InstallLicense validates the text, so a rejected license
      // leaves no source file.
      if (deleteFile)
      {
        FileAttributes attr = File.GetAttributes(licenseFile);
        // Any attribute set other than exactly Normal is replaced by Normal, which also clears
        // ReadOnly before the delete.
        if (attr != FileAttributes.Normal) File.SetAttributes(licenseFile, FileAttributes.Normal);
        File.Delete(licenseFile);
      }
      InstallLicense(license);
    }

    private string GetNextLicenseFileName()
    {
      string licensesPath = GetLicensesPath();
      string licenseFilePath = string.Empty;
      // Returns the first free name from license_1.txt to license_99.txt; if all exist, the loop
      // ends on license_99.txt.
      for (int i = 1; i < 100; i++)
      {
        licenseFilePath = string.Format("license_{0}.txt", i);
        licenseFilePath = Path.Combine(licensesPath, licenseFilePath);
        if (!File.Exists(licenseFilePath))
        {
          break;
        }
      }

      return licenseFilePath;
    }

    /// <summary>
    /// Returns a list of actually available licenses
    /// </summary>
    /// <returns></returns>
    public List<License> GetLicenses()
    {
      // Loads every license*.txt with the manager's grace period and tampered storage; one file
      // that fails to load makes the whole call throw. Signatures are not checked here.
      string licensesPath = GetLicensesPath();

      List<License> res = new List<License>();
      string[] files = Directory.GetFiles(licensesPath, "license*.txt");
      foreach (string file in files)
      {
        License l = new License(_gracePeriod);
        l.LoadFile(file, TamperedLicensesStorage);
        res.Add(l);
      }

      return res;
    }

    /// <summary>
    /// Returns a list of actually available licenses and ignoring the checking exceptions
    /// Recomended to use for licenses gnerating utilities
    /// </summary>
    /// <returns></returns>
    public List<License> GetLicensesSafe()
    {
      // Files that fail to load are logged and skipped. No grace period or tampered storage is
      // applied.
      string licensesPath = GetLicensesPath();

      List<License> res = new List<License>();
      string[] files = Directory.GetFiles(licensesPath, "license*.txt");
      foreach (string file in files)
      {
        try
        {
          License l = new License();
          l.LoadFile(file);
          res.Add(l);
        }
        catch (Exception ex)
        {
          _log.Error(ex);
          // ignoring it
        }
      }

      return res;
    }

    /// <summary>
    /// Clears ReadOnly first so either mode can open the file. Writing truncates the file and locks
    /// out other readers; reading creates an empty file when none exists.
    /// </summary>
    private Stream OpenContainerStream(bool write)
    {
      string path = GetLicensesPath();
      path = Path.Combine(path, "container.dat");

      if (File.Exists(path))
      {
        FileAttributes attr = File.GetAttributes(path);
        if ((attr & FileAttributes.ReadOnly) != 0)
          File.SetAttributes(path, attr & (~FileAttributes.ReadOnly));
      }

      if (write)
        return File.Open(path, FileMode.Create, FileAccess.Write, FileShare.None);
      return File.Open(path, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read);
    }

    /// <summary>
    /// Gert a list with guids of registered VM`s
    /// </summary>
    /// <returns></returns>
    public List<Guid> GetRegisteredInstances()
    {
      // The mutex is taken before the lock, in the same order as SaveRegisteredInstances. A
      // SerializationException gives an empty list, but other errors, such as a stored string that
      // is not a GUID, reach the caller.
      using (var gc = new GlobalMutexHelper(GlobalContainerDataSharedMutexName, TimeoutWaitContainerDataMutex))
      {
        List<Guid> list = new List<Guid>();
        lock (syncContainer)
        {
          using (Stream s = OpenContainerStream(false))
          {
            try
            {
              list.AddRange(((List<string>) BinarySerializer.Deserialize(s)).Select(Guid.Parse));
            } catch (System.Runtime.Serialization.SerializationException) {}
          }
        }
        return list;
      }
    }

    /// <summary>
    /// Saves the registered instances list
    /// </summary>
    /// <param name="list">List</param>
    public void SaveRegisteredInstances(List<Guid> list)
    {
      // GUIDs are stored as strings, and FileMode.Create replaces the whole previous list.
      using (var gc = new GlobalMutexHelper(GlobalContainerDataSharedMutexName, TimeoutWaitContainerDataMutex))
      {
        lock (syncContainer)
        {
          using (Stream s = OpenContainerStream(true))
          {
            BinarySerializer.Serialize(s, list.Select(p => p.ToString()).ToList());
          }
        }
      }
    }

    /// <summary>
    /// Checks license. If ok returns normally, otherwise Exception is thrown
    /// </summary>
    /// <param name="license"></param>
    public void CheckLicense(string license)
    {
      // Checks a license that has no path; see the note in InstallLicense on how activation then
      // behaves.
      License l = new License();
      l.Load(license);
      CheckLicense(l);
    }

    /// <summary>
    /// Checks specified lic.
    /// </summary>
    /// <param name="lic"></param>
    /// <param name="noUI">If false, any error will be shown with MessageBox</param>
    public void CheckLicense(License lic, bool noUI = true)
    {
      // The order is signature, product code, expiry, activation status, callback, and then the
      // activation handling, so a callback failure wins over any activation outcome.
      if (lic.VerifyLicenseFromAssembly())
      {
        if (!ApplicationProductCode.Contains(lic.ProductCode))
        {
          throw new WrongProductLicenseException();
        }
        // Expiry includes the grace period of the given License, not _gracePeriod.
        if (lic.IsExpired()) throw
          new ExpiredException();
        License.ActivationStatus activationStatus = lic.IsActivated();
        try
        {
          if (_checkAction != null) _checkAction(lic);
        }
        catch (Exception ex)
        {
          // Only with noUI false is the callback's error shown before it is rethrown.
          if (!noUI) System.Windows.Forms.MessageBox.Show(ex.Message, "License Validation", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
          throw;
        }

        switch (activationStatus)
        {
            // Activation starts in the background; its failures are only logged and the check
            // still passes.
            case License.ActivationStatus.NotActivated:
            try
            {
              lic.ActivateAsync();
            }
            catch (Exception ex)
            {
              _log.Error(ex);
            }
            break;
          case License.ActivationStatus.ActivationRequired:
            // Without UI the check fails at once, with no prompt.
            if (noUI) throw new ActivationException(string.Format("License {0}: {1}", lic.LicensePath, License.needActivation));
            try
            {
              // Yes runs a synchronous activation that rewrites the license file; this License
              // object keeps its old fields, and the check then passes. No fails the check.
              if (System.Windows.Forms.MessageBox.Show("Activation period for the license you are using is over. You must activate license to continue using the product.\r\nMake sure you have an internet access, otherwise you can send activation.dat file from the program directory to support E-mail.\r\n\r\nDo you want to activate license now?",
                  "License Activation", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) ==
                  System.Windows.Forms.DialogResult.Yes)
              {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                lic.Activate();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                System.Windows.Forms.MessageBox.Show("License was successfully activated", "License Activation",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
              }
              else
              {
                throw new ActivationException(string.Format("License {0}: {1}", lic.LicensePath, "License must be activated"));
              }
            }
            catch (ActivationException aex)
            {
              _log.Error(aex);
              System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
              System.Windows.Forms.MessageBox.Show(aex.Message, "License Activation",
                  System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
              throw; // rethrowing, as it's already ActivationException
            }
            catch (Exception ex)
            {
              _log.Error(ex);
              System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
              System.Windows.Forms.MessageBox.Show(ex.Message.StartsWith("Error", StringComparison.OrdinalIgnoreCase) ? ex.Message : "Error occurred during activation process. Check your Internet connectivity. See exceptions log for details.", "License Activation",
                  System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
              throw new ActivationException(string.Format("License activation {0}: see inner exception", lic.LicensePath), ex);
            }
            finally
            {
              System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            break;
            // With no storage, the check fails. If the storage returns null, the ID is recorded
            // and the check still fails. An unknown ID is recorded and accepted. A known ID is
            // accepted while fewer than 30 whole days have passed since it was recorded, for
            // example 29 days, but not at 30.
            case License.ActivationStatus.LicenseTampered:
              bool toThrowException = true;
              if (TamperedLicensesStorage != null)
              {
                var tamperedLicenses = TamperedLicensesStorage.GetTamperedLicensesInfo();
                if (tamperedLicenses != null)
                {
                  if (tamperedLicenses.ContainsKey(lic.LicenseId))
                  {
                    // if the license is in the list, check the time, after tamperedLicensesTimeout expires - throw exception
                    if ((DateTime.Now - tamperedLicenses[lic.LicenseId]).Days < TamperedLicensesTimeout)
                    {
                      toThrowException = false;
                    }
                  }
                  else
                  {
                    TamperedLicensesStorage.AddTamperedLicense(lic.LicenseId);
                    toThrowException = false;
                  }
                }
                else
                {
                  TamperedLicensesStorage.AddTamperedLicense(lic.LicenseId);
                }
              }
              if (toThrowException)
                throw new TamperedLicenseException(string.Format("License {0}: {1}", lic.LicensePath, "Invalid license. License is either tampered or activated for another machine."));
            break;
        }
      }
      else throw new InvalidLicenseException(string.Format("License {0}: {1}", lic.LicensePath, "License is either invalid or corrupted."));
    }

    /// <summary>
    /// Synchronizes registered instnaces list with specified list of active instances and available instances
    /// </summary>
    /// <param name="activeInstances">List of guids of active instances</param>
    /// <param name="availableInstances">List of guids of every actually available instances (static VMs + active + suspended)</param>
    /// <returns>List of instances that should be shut down</returns>
    public List<Guid> SynchronizeRegisteredInstances(List<Guid> activeInstances, List<Guid> availableInstances)
    {
      // Steps: load the list, drop IDs that are no longer available, admit active IDs while room
      // is left, trim the oldest extras from the front, then save. Example with a limit of 2, list
      // [A,B,C] and active [D]: D has no room and A is trimmed, so [D,A] is returned and [B,C] is
      // saved. On any error, the IDs collected so far are returned.
      List<Guid> shutDownList = new List<Guid>();

      try
      {
        List<Guid> registeredInstanceIDs = GetRegisteredInstances();
        foreach (Guid registeredInstance in registeredInstanceIDs.ToArray())
        {
          if (!availableInstances.Contains(registeredInstance)) registeredInstanceIDs.Remove(registeredInstance);
        }

        List<License> availableLicenses = GetLicenses(); // only valid licenses here
        // Calls GetLicenses again and checks every license, so activation prompts or background
        // activation can happen here.
        int maxAvailable = GetInstanceLicensesCount();

        foreach (Guid activeInstance in activeInstances)
        {
          if (!registeredInstanceIDs.Contains(activeInstance))
          {
            if (registeredInstanceIDs.Count < maxAvailable) registeredInstanceIDs.Add(activeInstance);
            else shutDownList.Add(activeInstance);
          }
        }

        // removing extra ids, if we still have too much
        int extra = registeredInstanceIDs.Count - maxAvailable;
        if (extra > 0)
        {
          shutDownList.AddRange(registeredInstanceIDs.GetRange(0, extra));
          registeredInstanceIDs.RemoveRange(0, extra);
        }

        // saving changes
        SaveRegisteredInstances(registeredInstanceIDs);
      }catch(Exception ex)
      {
        // ignore all exceptions here, they are only logged
        _log.Error(ex);
      }

      return shutDownList;
    }


    /// <summary>
    /// Returns total number of instance licenses based on valid licenses
    /// </summary>
    /// <param name="originalNumber"></param>
    /// <returns></returns>
    public int GetInstanceLicensesCount(bool originalNumber = false)
    {
      // Licenses that fail CheckLicense are logged and left out; with noUI true,
      // ActivationRequired licenses fail. Version 1 licenses never set LicenceInstances, so they
      // add 0. Example: 3 and 2 instances with ratio 1.5 give 7.5, truncated to 7, or 5 with
      // originalNumber.
      List<License> licenses = GetLicenses();
      double number = 0;
      foreach (License license in licenses)
      {
        try
        {
          CheckLicense(license);
          number += license.LicenceInstances;
        }
        catch (Exception ex)
        {
          _log.Error(ex);
        }
      }

      if (!originalNumber) number *= ExceedRatio;

      return (int)number;
    }

    /// <summary>
    /// Registers the instance for using it
    /// </summary>
    /// <param name="instanceId"></param>
    /// <returns></returns>
    public bool RegisterInstance(long instanceId)
    {
      // The long fills the last 8 GUID bytes in BitConverter order with the other fields at zero;
      // on a little-endian machine, 1 gives 00000000-0000-0000-0100-000000000000.
      return RegisterInstance(new Guid(0, 0, 0, BitConverter.GetBytes(instanceId)));
    }


    /// <summary>
    /// Unregisters the instance
    /// </summary>
    /// <param name="instanceId"></param>
    /// <returns></returns>
    public bool UnregisterInstance(long instanceId)
    {
      // Uses the same mapping as RegisterInstance(long), so the same number finds the same entry.
      return UnregisterInstance(new Guid(0, 0, 0, BitConverter.GetBytes(instanceId)));
    } 

    /// <summary>
    /// Registers the instance for using it
    /// </summary>
    /// <param name="instanceId"></param>
    /// <returns></returns>
    public bool RegisterInstance(Guid instanceId)
    {
      List<Guid> registeredInstances = GetRegisteredInstances();
      // An instance already in the list succeeds without checking the limit; otherwise the list
      // must be below the licensed count.
      if (registeredInstances.Contains(instanceId)) return true;

      if (registeredInstances.Count >= GetInstanceLicensesCount()) return false;

      registeredInstances.Add(instanceId);
      SaveRegisteredInstances(registeredInstances);
      return true;
    }


    /// <summary>
    /// Unregisters the instance
    /// </summary>
    /// <param name="instanceId"></param>
    public bool UnregisterInstance(Guid instanceId)
    {
      // Monitor locks are reentrant, so the nested locks in GetRegisteredInstances and
      // SaveRegisteredInstances do not deadlock. The list is saved even when the ID was not
      // present.
      lock (syncContainer)
      {
        List<Guid> list = GetRegisteredInstances();
        bool result = list.Remove(instanceId);
        SaveRegisteredInstances(list);
        return result;
      }
    }
  }
}
