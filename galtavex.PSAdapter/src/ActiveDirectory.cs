/*
 * Reads and extends the msDS-AllowedToDelegateTo attribute of Active Directory computer objects by
 * running AD cmdlets through one PowerShell runspace opened with CredSSP. EnableMigration drives
 * the flow: it reads the current delegation list with GetDelegateInfo, works out which cifs and
 * migration-service entries for a target host are missing, and writes only those through
 * SetAdObject. GetComputerDistinguishedName supplies the identity the other methods take. Each
 * method builds and disposes its own pipeline on the shared connector, which lives until Dispose.
 */
using System;
using System.Collections;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Threading.Tasks;
using LorreTro.WMI;

namespace LorreTro.PSAdapter
{
    public class ActiveDirectory : IDisposable
    {
        private readonly PowerShellConnector _connector;
        private bool _disposed;
        /// <summary>
        /// Service class prefixes that are joined to a target host name to form delegation entries;
        /// each prefix yields one short-name entry and one FQDN entry.
        /// </summary>
        private readonly string[] _services= new[] { "cifs", "Microsoft Virtual System Migration Service" };

        public ActiveDirectory(string computerName, String username, SecureString password)
        {
            _connector = new PowerShellConnector(
                computerName, username, password,
                AuthenticationMechanism.Credssp
                );
        }

        /// <summary>
        /// The distinguished name of the computer's Active Directory object.
        /// </summary>
        public async Task<string> GetComputerDistinguishedName(string computerName)
        {
            using (var pipeline = _connector.Runspace.CreatePipeline())
            {
                var command = new Command("Get-ADComputer");
                command.Parameters.Add("Identity", computerName);
                pipeline.Commands.Add(command);

                var resultPipeline = await pipeline.InvokeTaskAsync().ConfigureAwait(false);
                PowerShellConnector.ThrowExceptionIfError(resultPipeline, String.Format("Failed to find computer {0}", computerName));

                // Only the first output object is read; its DistinguishedName member is returned,
                // or null when that value is not a string.
                return resultPipeline.Output.Read().Members["DistinguishedName"].Value as string;
            }
        }

        public async Task<string[]> GetDelegateInfo(string distinguishedName)
        {
            using (var pipeline = _connector.Runspace.CreatePipeline())
            {
                var command = new Command("Get-ADObject");
                command.Parameters.Add("Identity", distinguishedName);
                command.Parameters.Add("Properties", "msDS-AllowedToDelegateTo");
                pipeline.Commands.Add(command);

                var resultPipeline = await pipeline.InvokeTaskAsync().ConfigureAwait(false);
                PowerShellConnector.ThrowExceptionIfError(resultPipeline, String.Format("Failed to get delegate info for {0}", distinguishedName));

                var invokeResult = resultPipeline.Output.Read();
                object resultObj;

                // When the returned object has no msDS-AllowedToDelegateTo member the lookup
                // yields null and reading Value throws, which is treated as an empty delegation
                // list.
                try
                {
                    resultObj = invokeResult.Members["msDS-AllowedToDelegateTo"].Value;
                }

                catch (NullReferenceException)
                {
                    return new string[0];
                }

                var psObj = new PSObject(resultObj);
                // The attribute arrives in a different shape depending on where the runspace runs:
                // locally its Value member already holds the string array, remotely the base
                // object is an ArrayList copied into a string array.
                return (string[])(_connector.RunspaceIsLocal
                    ? psObj.Members["Value"].Value
                    : ((ArrayList)psObj.BaseObject).ToArray(typeof(string)));
            }
        }

        public async Task SetAdObject(string distinguishedName, string[] hostsAndServices)
        {
            using (var pipeline = _connector.Runspace.CreatePipeline())
            {
                var command = new Command("Set-ADObject");
                command.Parameters.Add("Identity", distinguishedName);
                // The Add hashtable appends values to the multi-valued attribute instead of
                // replacing the existing list.
                command.Parameters.Add("Add", new Hashtable { { "msDS-AllowedToDelegateTo", hostsAndServices } });
                pipeline.Commands.Add(command);

                var resultPipeline = await pipeline.InvokeTaskAsync().ConfigureAwait(false);
                PowerShellConnector.ThrowExceptionIfError(resultPipeline, String.Format("Failed to set delegate properties for {0}", distinguishedName));
            }
        }

        public async Task EnableMigration(string distinguishedName, string targetFqdn)
        {
            // Example: "hv2.corp.local" gives "hv2", so the desired entries are cifs/hv2,
            // Microsoft Virtual System Migration Service/hv2, cifs/hv2.corp.local and Microsoft
            // Virtual System Migration Service/hv2.corp.local.
            var targetShort = targetFqdn.Substring(0, targetFqdn.IndexOf('.'));
            var delegateInfo = await GetDelegateInfo(distinguishedName).ConfigureAwait(false);
            var desired = _services.Select(p => p + "/" + targetShort).Concat(_services.Select(p => p + "/" + targetFqdn));
            // Except ignores case and drops duplicates, so entries already present in any casing
            // are not added again, and a fully configured object causes no write.
            string[] toAdd = desired.Except(delegateInfo, StringComparer.OrdinalIgnoreCase).ToArray();

            if (toAdd.Length > 0)
                await SetAdObject(distinguishedName, toAdd).ConfigureAwait(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (_disposed) return;
            // The finalizer passes false and skips the connector, so only the flag is set.
            if (disposing) _connector.Dispose();
            _disposed = true;
        }

        ~ActiveDirectory()
        {
            Dispose(false);
        }
    }
}
