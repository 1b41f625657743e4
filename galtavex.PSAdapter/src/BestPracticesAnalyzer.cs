/*
 * Wraps the Best Practices Analyzer cmdlets Get-BPAModel, Invoke-BPAModel and Get-BPAResult. They
 * run through a PowerShell connector built from the credentials of a WMI management scope, and
 * their output is flattened into string dictionaries. Each async method creates a pipeline via
 * CreateBpaPipeline on a worker task and reports progress through the caller's status delegate. It
 * then checks the pipeline for errors and converts the output with GetInvokeResults, keeping only
 * a fixed set of field names per cmdlet. Optionally the model list is narrowed to roles installed
 * on the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.WMI;
using LorreTro.WMI.ServerManager;

namespace LorreTro.PSAdapter
{
	public class BestPracticesAnalyzer: IDisposable
	{
		/// <summary>
		/// Field names kept from each Get-BPAModel output object; matching against member names
		/// ignores case.
		/// </summary>
		private readonly string[] _bpaModelFields = new[] { "Id", "Company", "Name", "Version", "LastScanTime", "LastScanTimeUtcOffset", "SubModels", "Parameters", "ModelType", "SupportedConfiguration" };
		private readonly PowerShellConnector _psConnector;
		private readonly string[] _scanResultFields = new[] { "ResultNumber", "ResultId", "ModelId", "SubModelId", "RuleId", "ComputerName", "Context", "Source", "Severity", "Category", "Title", "Problem", "Impact", "Resolution", "Compliance", "Help", "Excluded" };
		private readonly string[] _performScanResultFields = new[] {"Success"};
		/// <summary>
		/// When true, a full model listing is filtered to models whose role is installed; it has no
		/// effect when a single model id is requested.
		/// </summary>
		private readonly bool _retrieveModelsOnlyForExistingRoles;
		private readonly ManagementScope _scope;
		private readonly WmiCredentials _wmiCredentials;
		private bool _disposed;
		/// <summary>
		/// Rebuilt on each unfiltered model listing and left null when the target is not a server,
		/// which turns the filter off.
		/// </summary>
		private WindowsFeature _features;

		public BestPracticesAnalyzer(ManagementScope scope, bool retrieveModelsOnlyForExistingRoles = false)
		{
			_scope = scope;
			_wmiCredentials = new WmiCredentials(scope);
			_psConnector = new PowerShellConnector(scope.GetServer(), _wmiCredentials.Username, _wmiCredentials.Password, new[] { "ServerManager", "BestPractices" });
			_retrieveModelsOnlyForExistingRoles = retrieveModelsOnlyForExistingRoles;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (_disposed)
				return;
			if (disposing)
			{
				_psConnector.Dispose();
				_wmiCredentials.Dispose();
			}
			_disposed = true;
		}

		~BestPracticesAnalyzer()
		{
			Dispose(false);
		}

		private Pipeline CreateBpaPipeline(string commandName, string modelId)
		{
			var pipeline = _psConnector.Runspace.CreatePipeline();
			var command = new Command(commandName);
			// The model id is added as a positional argument with no parameter name; with null the
			// cmdlet runs without one. The caller owns and disposes the returned pipeline.
			if (modelId != null)
				command.Parameters.Add(null, modelId);
			pipeline.Commands.Add(command);
			return pipeline;
		}

		public async Task<IList<Dictionary<string, string>>> GetBpaModelsAsync(Action<string> statusDelegate, string modelId = null, CancellationToken ct = default(CancellationToken))
		{
			statusDelegate("Creating PowerShell pipeline...");

			// The token given to Task.Run only keeps creation from starting; cancellation is
			// otherwise checked between steps and passed to the invocation.
			using (var pipeline = await Task.Run(() => CreateBpaPipeline("Get-BPAModel", modelId), ct).ConfigureAwait(false))
			{
				ct.ThrowIfCancellationRequested();

				if (modelId == null && _retrieveModelsOnlyForExistingRoles)
				{
					var cimScope = _scope.GetScope(WmiConnectionType.CimV2);
					_features = null;
					if (cimScope.IsServer())
					{
						statusDelegate("Getting Windows Server features...");
						_features = new WindowsFeature(_scope);
					}
					ct.ThrowIfCancellationRequested();
				}

				statusDelegate("Getting Best Practices Analyzer models...");
				var resultPipeline = await pipeline.InvokeTaskAsync(ct).ConfigureAwait(false);
				PowerShellConnector.ThrowExceptionIfError(resultPipeline, "Failed to get BPA models");
				var bpaModels = GetInvokeResults(resultPipeline, _bpaModelFields);

				// Example: a model id ending in /File-Services maps to ServerRoleId.FileServices
				// and is kept only if IsInstalled reports that role.
				return modelId == null && _retrieveModelsOnlyForExistingRoles && _features != null
					       ? bpaModels.Where(bpaModel => _features.IsInstalled(GetRoleForModelId(bpaModel["Id"]))).ToArray()
					       : bpaModels;
			}
		}

		private static ServerRoleId GetRoleForModelId(string modelId)
		{
			// Keeps the last path segment and removes hyphens before the case-insensitive enum
			// parse; "a/b/File-Services" becomes "FileServices". Names with no match map to None.
			var ind = modelId.LastIndexOf('/');
			modelId = ind >= 0 ? modelId.Substring(ind + 1) : modelId;
			modelId = modelId.Replace("-", String.Empty);

			ServerRoleId value;
			try
			{
				value = (ServerRoleId)Enum.Parse(typeof(ServerRoleId), modelId, true);
			}
			catch (ArgumentException)
			{
				value = ServerRoleId.None;
			}

			return value;			
		}

		public async Task PerformScanAsync(Action<string> statusDelegate, string modelId, CancellationToken ct = default(CancellationToken))
		{
			statusDelegate("Creating PowerShell pipeline...");

			using (var pipeline = await Task.Run(() => CreateBpaPipeline("Invoke-BPAModel", modelId), ct).ConfigureAwait(false))
			{
				ct.ThrowIfCancellationRequested();

				statusDelegate(String.Format("Scanning the model {0}...", modelId));
				var resultPipeline = await pipeline.InvokeTaskAsync(ct).ConfigureAwait(false);

				var errorMessage = String.Format("Failed to scan the model '{0}' on {1}", modelId, _psConnector.GetComputerName());
				PowerShellConnector.ThrowExceptionIfError(resultPipeline, errorMessage);

				var results = GetInvokeResults(resultPipeline, _performScanResultFields);
				// Only the first output object decides the outcome: a Success value of True,
				// ignoring case, returns and anything else throws; empty output returns without
				// error.
				foreach (var result in results)
				{
					if (result["Success"].Equals("True", StringComparison.CurrentCultureIgnoreCase)) return;

					throw new PowerShellException(errorMessage);
				}
			}
		}

		public async Task<IList<Dictionary<string, string>>> GetScanResultAsync(Action<string> statusDelegate, string modelId, CancellationToken ct = default(CancellationToken))
		{
			statusDelegate("Creating PowerShell pipeline...");

			using (var pipeline = await Task.Run(() => CreateBpaPipeline("Get-BPAResult", modelId), ct).ConfigureAwait(false))
			{
				ct.ThrowIfCancellationRequested();

				statusDelegate(String.Format("Getting scan results for the model {0}...", modelId));
				var resultPipeline = await pipeline.InvokeTaskAsync(ct).ConfigureAwait(false);
				PowerShellConnector.ThrowExceptionIfError(resultPipeline, "Failed to get scan results for the model " + modelId);

				return GetInvokeResults(resultPipeline, _scanResultFields);
			}
		}

		private static IList<Dictionary<string, string>> GetInvokeResults(Pipeline resultPipeline, IEnumerable<string> fieldNames)
		{
			var invokeResults = new List<PSObject>();
			// Drains the whole output stream before converting, so every object the cmdlet wrote
			// becomes one dictionary.
			while (!resultPipeline.Output.EndOfPipeline)
				invokeResults.Add(resultPipeline.Output.Read());

			return invokeResults.Select(invokeResult => GetInvokeResult(invokeResult, fieldNames)).ToList();
		}

		private static Dictionary<string, string> GetInvokeResult(PSObject invokeResult, IEnumerable<string> fieldNames)
		{
			// Objects exposing a GetEnumerator method, such as collections, are replaced by their
			// first element, converted recursively; an empty collection gives an empty dictionary
			// and later elements are ignored.
			var enumerateMethod = invokeResult.Members.FirstOrDefault(m => m.MemberType == PSMemberTypes.Method && m.Name == "GetEnumerator");
			if (enumerateMethod != null)
			{
				var myEnumerator = (IEnumerator)((dynamic)enumerateMethod.Value).Invoke();
				while (myEnumerator.MoveNext()) return GetInvokeResult(new PSObject(myEnumerator.Current), fieldNames);
				return new Dictionary<string, string>();
			}

			// Keys keep the member's own casing; null values become empty strings and other values
			// use ToString.
			return invokeResult.Members.Where(
				member => fieldNames.Any(p => p.Equals(member.Name, StringComparison.CurrentCultureIgnoreCase)))
				.ToDictionary(
					member => member.Name,
					member => member.Value == null ? String.Empty : member.Value.ToString());
		}

		public void PerformScan(string modelId)
		{
			// Synchronous variant that runs Invoke-BPAModel and returns when the pipeline
			// finishes, without reading its output.
			using (var pipeline = CreateBpaPipeline("Invoke-BPAModel", modelId))
			{
				pipeline.Invoke();
			}
		}
	}
}
