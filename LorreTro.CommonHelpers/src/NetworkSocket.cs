/*
 * Network checks with timeouts: CheckConnect tries a TCP connection and throws if it fails or
 * takes too long, and Resolve does a reverse DNS lookup of an address and gives up after a
 * timeout.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;

namespace LorreTro.CommonHelpers {
	public static class TimeOutSocket {
		public static void CheckConnect(string server, int port, int timeoutMSec) {
			using(TcpClient client = new TcpClient()) {
	IAsyncResult result = client.BeginConnect(server, port, null, null);
                    
	try {
        // EndConnect rethrows any connection error, e.g. a refused port, so returning normally
        // means the connection succeeded.
        if(result.AsyncWaitHandle.WaitOne(timeoutMSec, false)) {
                client.EndConnect(result);
	} else { 
		throw new TimeoutException("TimeOut Exception"); 
	}
	} finally {
		result.AsyncWaitHandle.Close();
	}
                
	}
		}
	}
	
    public static class TimeOutDNS {
		private static void GetHostEntryCallback(IAsyncResult ar) {
			ResolveState state = (ResolveState)ar.AsyncState;
			try {
				state.HostEntry = Dns.EndGetHostEntry(ar);
				// A HostName equal to the address string means no name was found, so that case
				// returns null just like a failure.
				if(state.HostEntry.HostName == state.Address) {
					state.HostEntry = null;
				}
				state.Finished.Set();
				state.Success = true;
			} catch {
				state.Finished.Set();
				state.Success = false;
			}
		}

		public static System.Net.IPHostEntry Resolve(IPAddress Address, int timeOut) {
			System.Net.IPHostEntry hst = null;
			ResolveState state = new ResolveState(Address.ToString());
			Dns.BeginGetHostEntry(Address, new AsyncCallback(GetHostEntryCallback), state);
			// Null is returned on timeout, on a lookup error, or when no name was found.
			if(state.Finished.WaitOne(timeOut, false) && state.Success) {
				hst = state.HostEntry;
			}
			return hst;
		}

		private class ResolveState {
			public bool Success;
			public ManualResetEvent Finished = new ManualResetEvent(false);
			public ResolveState(string Address) { this.Address = Address; }
			public IPHostEntry HostEntry { get; set; }
			public string Address { get; set; }
		}
	}
}
