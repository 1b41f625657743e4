/*
 * Collects host and VM performance figures by running a PowerShell script through a
 * PowerShellConnector with the stored credential, then unpacking the first returned hashtable.
 * Keys starting with "Host" fill a five-slot float array. Every other key is parsed as a VM GUID
 * whose nested hashtable becomes a VmMonitorData entry. Parse failures and cmdlet invocation
 * errors are logged instead of thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Virtualization.Performance;
using LorreTro.WMI;
using log4net;

namespace LorreTro.PSAdapter
{
  public class PerformanceHelper
  {
    private readonly Credential _credential;

    public PerformanceHelper(Credential credential)
    {
      _credential = credential;
    }

    public async Task<MonitorPerfContainer> GetPerformanceData(CancellationToken ct = default(CancellationToken))
    {
      // Slot order: 0 CPU, 1 memory, 2 disk, 3 network, 4 guest CPU.
      float[] results = new float[5];
      List<VmMonitorData> vmData = new List<VmMonitorData>();

      try
      {
        using (PowerShellConnector psCon = new PowerShellConnector())
        {
          var res = await psCon.InvokeTextScriptBlockAsync(_credential, Resources.HostAndVmPerformance, ct, AuthenticationMechanism.Default).ConfigureAwait(false);

          if (res.Count > 0)
          {
            var perfData = (Hashtable)res[0].BaseObject;

            try
            {
              // Each value is unboxed as double before narrowing, so a missing key or a value of
              // another type throws and falls to the catch.
              results[0] = (float)(double)perfData["HostCPU"];
              results[4] = (float)(double)perfData["HostCPUGuest"];
              results[1] = (float)(double)perfData["HostMemory"];
              results[2] = (float)(double)perfData["HostDisk"];
              results[3] = (float)(double)perfData["HostNet"];
            }
            catch
            {
              Log.Debug($"Host performance failed for '{_credential.AccessObject ?? "localhost"}'");

              // Null marks host data as unavailable while VM parsing still continues.
              results = null;
            }

            foreach (var vmIdKey in perfData.Keys.Cast<string>().Where(k => !k.StartsWith("Host")))
            {
              var psObj = perfData[vmIdKey] as PSObject;
              if (psObj?.BaseObject is Hashtable vmPerfData)
              {
                var vmId = Guid.Parse(vmIdKey);
                // Slot 4 is never written and stays 0.
                var vmPerf = new double[5];

                try
                {
                  // Unboxing needs the exact boxed types ushort and ulong before widening to
                  // double.
                  vmPerf[0] = (ushort)vmPerfData["ProcessorLoad"];
                  vmPerf[1] = (ulong)vmPerfData["MemoryUsage"];
                  // Read and write are summed and divided by 1024, e.g. 2048 + 1024 gives 3.0.
                  vmPerf[2] = ((double)vmPerfData["DiskRead"]
                               + (double)vmPerfData["DiskWrite"]) / 1024.0;
                  vmPerf[3] = (double)vmPerfData["Net"];

                  vmData.Add(new VmMonitorData(vmId, vmPerf));
                }
                catch
                {
                  Log.Debug($"VM performance failed for VM with Id: '{vmId}'");
                }
              }
            }
          }
        }
      }
      catch (CmdletInvocationException e)
      {
        var msgHeader = nameof(GetPerformanceData);

        // If the invocation itself fails, results keeps its zeros and vmData stays empty.
        if (e.ErrorRecord.Exception is OperationCanceledException)
          Log.Debug($"{msgHeader}: {e.Message}");
        else
          Log.Error($"{msgHeader} error: {e.Message}");
      }

      return new MonitorPerfContainer { HostData = results, VmData = vmData };
    }

    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
  }
}
