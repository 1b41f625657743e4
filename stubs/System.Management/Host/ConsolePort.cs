// Stands in for the Windows WMI service with a Hyper-V host behind it: the VM console service of
// the host on this machine (Msvm_TerminalService), listening on the ListenerPort of its
// Msvm_TerminalServiceSettingData for the remote desktop stand-in (stubs/MSTSCLib). Lines of ASCII
// text: the client first names its machine by the pre-connection blob (the VM id, then anything
// after a ';'), then sends each batch of keys pressed in the session as scan codes in hex (set 1,
// a release with 0x80 added), which the machine's keyboard receives while the machine runs
// (Msvm_Keyboard.TypedScancodes, the stand-in's own record). The service refuses a machine that
// does not run and ends the connection when its machine stops running or is deleted: it sends the
// reason as the remote desktop control reports it (its extended disconnect reason) and closes.
// When another process already listens on the port, that process serves the host.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace System.Management
{
	internal static class ConsolePort
	{
		// Extended disconnect reasons: the server denied the connection; the session was ended
		// through the server by the user (the machine was stopped).
		private const int ServerDeniedConnection = 7, RpcInitiatedDisconnectByUser = 11;

		private const string Virtualization = @"root\virtualization\v2";

		/// <summary>Starts listening for the host's console connections, when its service is set up and the port is free.</summary>
		public static void Serve(CimRepository repo)
		{
			var ns = repo.FindNamespace(Virtualization);
			var settings = ns == null ? null : repo.InstancesOf(ns, "Msvm_TerminalServiceSettingData").FirstOrDefault();
			if (settings?.Get("ListenerPort") == null)
				return;
			var listener = TcpListener.Create(Convert.ToInt32(settings.Get("ListenerPort")));
			try
			{
				listener.Start();
			}
			catch (SocketException)
			{
				return;
			}
			// A test's application domain gives the port back when it is unloaded.
			AppDomain.CurrentDomain.DomainUnload += (s, e) => listener.Stop();
			Task.Run(async () =>
			{
				while (true)
				{
					TcpClient client;
					try
					{
						client = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
					}
					catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
					{
						return;
					}
					Session(repo, ns, client).ContinueWith(t => client.Close());
				}
			});
		}

		private static async Task Session(CimRepository repo, CimNamespace ns, TcpClient client)
		{
			var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
			var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true };
			var vmId = (await reader.ReadLineAsync().ConfigureAwait(false))?.Split(';')[0];
			var ended = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			Action<CimChange> watch = change =>
			{
				if (change.Target.Class.IsA("Msvm_ComputerSystem") && string.Equals(change.Target.Get("Name") as string, vmId, StringComparison.OrdinalIgnoreCase)
					&& (change.Kind == "__InstanceDeletionEvent" || !HyperVModel.IsActive(change.Target)))
					ended.TrySetResult(true);
			};
			repo.Subscribe(watch);
			try
			{
				var vm = repo.InstancesOf(ns, "Msvm_ComputerSystem").FirstOrDefault(s => string.Equals(s.Get("Name") as string, vmId, StringComparison.OrdinalIgnoreCase));
				if (vm == null || !HyperVModel.IsActive(vm))
				{
					await writer.WriteLineAsync(ServerDeniedConnection.ToString()).ConfigureAwait(false);
					return;
				}
				var keys = ReceiveKeys(reader, repo, ns, vm);
				if (await Task.WhenAny(keys, ended.Task).ConfigureAwait(false) == ended.Task)
					await writer.WriteLineAsync(RpcInitiatedDisconnectByUser.ToString()).ConfigureAwait(false);
			}
			finally
			{
				repo.Unsubscribe(watch);
			}
		}

		/// <summary>Until the client closes: the scan codes of each line go to the machine's keyboard while it runs.</summary>
		private static async Task ReceiveKeys(StreamReader reader, CimRepository repo, CimNamespace ns, CimData vm)
		{
			for (string line; (line = await reader.ReadLineAsync().ConfigureAwait(false)) != null;)
			{
				var codes = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(c => Convert.ToByte(c, 16));
				var keyboard = repo.Associators(ns, vm, "Msvm_SystemDevice", "Msvm_Keyboard", "GroupComponent", "PartComponent").FirstOrDefault();
				if (keyboard != null && HyperVModel.State(vm) == HyperVModel.Running && !HyperVModel.IsTransitioning(vm))
					repo.Set(keyboard, new Dictionary<string, object> { ["TypedScancodes"] = ((keyboard.Get("TypedScancodes") as byte[]) ?? new byte[0]).Concat(codes).ToArray() });
			}
		}
	}
}
