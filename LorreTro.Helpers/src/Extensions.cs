/*
 * Static extension helpers grouped by area: byte sizes as text, depth-first enumeration,
 * IOException HRESULT checks, blocking and timed waits on tasks, Windows version number tests, IP
 * subnet math, Guid byte tricks, SecureString comparison and turning a wait handle into a task.
 * The task helpers build on each other: GetResult and WaitFinished unwrap an AggregateException
 * with GetFirstNonAggregateInnerException and rethrow it through
 * CreatePreserveStackTraceException, while WithTimeout and WithCancellation race the task against
 * a delay or a token and mark the losing side with IgnoreUnobservedExceptions. Its only static
 * fields are the lazily built CompletedTask and a shared cancellation callback.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace LorreTro.Helpers
{
    public static class Extensions {
    #region Number converters
        /// <summary>
        /// The int and long overloads widen to ulong and always round, since they pass no round
        /// argument.
        /// </summary>
        public static string ToPrettySize(this int value, int decimalPlaces = 0) {
            return ToPrettySize((long)value, decimalPlaces);
        }

        public static string ToPrettySize(this long value, int decimalPlaces = 0) {
            return ToPrettySize((ulong)value, decimalPlaces);
        }

        /// <summary>
        /// Divides value by divider and keeps decimalPlaces digits, either by Math.Round or by
        /// truncation: for 1536/1024 with one place, p is 10 and Math.Floor(15.0)/10 gives 1.5.
        /// </summary>
        private static double PrepareValue(ulong value, long divider, int decimalPlaces, bool round) {
            if (round)
                return Math.Round((double) value/divider, decimalPlaces);

            var p = Math.Pow(10, decimalPlaces);

            return Math.Floor((double) value/divider*p)/p;
        }

        /// <summary>
        /// Computes all four scaled values, then picks the largest unit whose value is strictly
        /// above 1, so exactly 1024 bytes prints "1024 B". Rounding happens before that test: 1536
        /// with zero places rounds to 2 and prints "2 KB", while round false floors it to 1 and
        /// prints "1536 B".
        /// </summary>
        public static string ToPrettySize(this ulong value, int decimalPlaces = 0, bool round = true) {
            double tb = PrepareValue(value, 1024L*1024*1024*1024, decimalPlaces, round);
            double gb = PrepareValue(value, 1024L*1024*1024, decimalPlaces, round);
            double mb = PrepareValue(value, 1024L*1024, decimalPlaces, round);
            double kb = PrepareValue(value, 1024, decimalPlaces, round);

            return tb > 1 ? $"{tb} TB" : gb > 1 ? $"{gb} GB" : mb > 1 ? $"{mb} MB" : kb > 1 ? $"{kb} KB" : $"{Math.Round((double)value, decimalPlaces)} B";
        }
    #endregion

    #region Enumerable
        /// <summary>
        /// Yields depth-first in pre-order: each item comes before its descendants, and a null from
        /// childrenSelector counts as no children. Every level of depth wraps one more nested
        /// iterator around the items it passes up.
        /// </summary>
        public static IEnumerable<T> Traverse<T>(this IEnumerable<T> collection, Func<T, IEnumerable<T>> childrenSelector) {
            foreach (var item in collection) {
                yield return item;

                var children = childrenSelector(item);
                if (null == children)
                    continue;

                foreach (var child in children.Traverse(childrenSelector)) yield return child;
            }
        }
        #endregion

    #region Exceptions
        /// <summary>
        /// Creates no new exception: it serializes ex with a cross-AppDomain context, runs
        /// Exception's non-public serialization constructor over the same instance with that data,
        /// and returns ex itself so callers can throw it again.
        /// </summary>
        public static Exception CreatePreserveStackTraceException(this Exception ex) {
            var context = new StreamingContext(StreamingContextStates.CrossAppDomain);
            var info = new SerializationInfo(typeof(Exception), new FormatterConverter());
            var constructor = typeof (Exception).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] {typeof (SerializationInfo), typeof (StreamingContext)}, null);
            ex.GetObjectData(info, context);
            constructor.Invoke(ex, new object[] {info, context});
            return ex;
        }
        public static string GetEnglishMessage(this Exception ex) {
            return ex.Message;
        }

        /// <summary>
        /// True when either IsSharingViolation or IsLockViolation matches.
        /// </summary>
        public static bool IsInUseViolation(this IOException ex) {
            return ex.IsSharingViolation() || ex.IsLockViolation();
        }

        /// <summary>
        /// Each of these checks compares the exception's HRESULT from Marshal.GetHRForException
        /// with the HRESULT that Win32Errors derives from one Win32 error code.
        /// </summary>
        public static bool IsLockViolation(this IOException ex) {
            // ERROR_LOCK_VIOLATION 33 0x21 The process cannot access the file because another process has locked a portion of the file.
            return Win32Errors.GetHRFromWin32Error(Win32Errors.ERROR_LOCK_VIOLATION) == Marshal.GetHRForException(ex);
        }

        public static bool IsSharingViolation(this IOException ex) {
            // ERROR_SHARING_VIOLATION 32 0x20 The process cannot access the file because it is being used by another process.
            return Win32Errors.GetHRFromWin32Error(Win32Errors.ERROR_SHARING_VIOLATION) == Marshal.GetHRForException(ex);
        }
        /// <summary>
        /// Matches either of two disk-full codes, reading the exception's HRESULT once.
        /// </summary>
        public static bool IsDiskFull(this IOException ex) {
            var code = Marshal.GetHRForException(ex);
            return Win32Errors.GetHRFromWin32Error(Win32Errors.ERROR_HANDLE_DISK_FULL) == code || Win32Errors.GetHRFromWin32Error(Win32Errors.ERROR_DISK_FULL) == code;
        }

        public static bool IsFileNotFound(this IOException ex) {
            // ERROR_FILE_NOT_FOUND            2
            // The system cannot find the file specified.
            return Win32Errors.GetHRFromWin32Error(Win32Errors.ERROR_FILE_NOT_FOUND) == Marshal.GetHRForException(ex);
        }

        public static bool IsFileExists(this IOException ex) {
            // ERROR_FILE_EXISTS              80 0x50
            // The file exists.
            return Win32Errors.GetHRFromWin32Error(Win32Errors.ERROR_FILE_EXISTS) == Marshal.GetHRForException(ex);
        }

        /// <summary>
        /// Flattens nested aggregates and takes the first inner exception, recursing if that is
        /// still an AggregateException; an aggregate with no inner exception is returned as it is.
        /// </summary>
        public static Exception GetFirstNonAggregateInnerException(this AggregateException ex) {
            var exInner = ex.Flatten().InnerException;
            if (exInner == null)
                return ex;
            var exAggregateInner = exInner as AggregateException;
            return exAggregateInner != null ? exAggregateInner.GetFirstNonAggregateInnerException() : exInner;

         }

        /// <summary>
        /// A WCF channel failure; EndpointNotFoundException derives from CommunicationException.
        /// </summary>
        public static bool IsCommunicationProblem(this Exception ex) {
            return ex is EndpointNotFoundException || ex is CommunicationException;
        }
        #endregion

    #region TimeSpan
        /// <summary>
        /// Whole days, hours, minutes and seconds, e.g. "1 minute 30 seconds"; milliseconds only
        /// below one second, e.g. "250 milliseconds".
        /// </summary>
        public static string ToReadableString(this TimeSpan span) {
            var parts = new List<string>();
            AddTimePart(parts, span.Days, "day");
            AddTimePart(parts, span.Hours, "hour");
            AddTimePart(parts, span.Minutes, "minute");
            AddTimePart(parts, span.Seconds, "second");
            // Milliseconds are used only when days through seconds are all zero, so 1.5 seconds
            // reads "1 second".
            if (parts.Count == 0)
                AddTimePart(parts, span.Milliseconds, "millisecond");
            return parts.Count == 0 ? "0 seconds" : string.Join(" ", parts);
        }

        /// <summary>
        /// Adds nothing for zero and uses the singular only for 1 or -1, so a span of -90 seconds
        /// reads "-1 minute -30 seconds".
        /// </summary>
        private static void AddTimePart(List<string> parts, int value, string unit) {
            if (value != 0)
                parts.Add($"{value} {unit}{(Math.Abs(value) == 1 ? string.Empty : "s")}");
        }
        #endregion

        #region Tasks
        public static void Forget(this Task task) { }
        /// <summary>
        /// Blocks on Result; on failure it rethrows the first non-aggregate inner exception, the
        /// same object, instead of the AggregateException.
        /// </summary>
        public static T GetResult<T>(this Task<T> asyncMethod) {
            try {
                return asyncMethod.Result;
            }
            catch (AggregateException e) {
                throw e.GetFirstNonAggregateInnerException().CreatePreserveStackTraceException();
            }
        }

        /// <summary>
        /// Same unwrapping as GetResult, for a task without a value.
        /// </summary>
        public static void WaitFinished(this Task asyncMethod) {
            try {
                asyncMethod.Wait();
            }
            catch (AggregateException e) {
                throw e.GetFirstNonAggregateInnerException().CreatePreserveStackTraceException();
            }
        }

        /// <summary>
        /// Built once on first use through Task's non-public constructor and shared by every caller
        /// of CompletedTask.
        /// </summary>
        private static readonly Lazy<Task> _completedTask = new Lazy<Task>(() => {
            var ctor = typeof(Task).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] {typeof(bool), typeof(TaskCreationOptions), typeof(CancellationToken)}, null);
            return (Task) ctor.Invoke(new object[] {false, 16384, new CancellationToken()});
        });

        public static Task CompletedTask {
            get { return _completedTask.Value; }
        }

        /// <summary>
        /// Reading Exception marks a fault as observed, so it is not reported as unobserved later.
        /// A finished task is checked directly; an unfinished one gets a synchronous continuation
        /// that runs only on fault. The same task is returned for chaining.
        /// </summary>
        public static Task IgnoreUnobservedExceptions(this Task task) {
            if (task.IsCompleted) {
                // there is race in continutation. that does not accept cancelled tasks
                if (task.IsFaulted) {
                    var ex = task.Exception;
                }
            } else
                task.ContinueWith(t => {
                    var ex = t.Exception;
                }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
            return task;
        }

        /// <summary>
        /// Races the task against a delay; if the delay finishes first a TimeoutException is thrown
        /// while the task keeps running with its later fault already marked observed. Cancelling ct
        /// ends the delay early and leads to the same TimeoutException. When the task wins,
        /// awaiting it again passes on its result or exception.
        /// </summary>
        public static async Task WithTimeout(this Task task, TimeSpan timeout, CancellationToken ct = default(CancellationToken)) {
            var taskIgnoreUnobserved = task.IgnoreUnobservedExceptions();
            if (taskIgnoreUnobserved != await Task.WhenAny(taskIgnoreUnobserved, Task.Delay(timeout, ct).IgnoreUnobservedExceptions()).ConfigureAwait(false))
                throw new TimeoutException($"Timeout exceeded during wait for task. Timeout: {timeout.ToReadableString()}");
            await task.ConfigureAwait(false);
        }
        /// <summary>
        /// Waits through the non-generic overload, then awaits the already finished task for its
        /// value.
        /// </summary>
        public static async Task<T> WithTimeout<T>(this Task<T> task, TimeSpan timeout, CancellationToken ct = default(CancellationToken)) {
            await ((Task)task).WithTimeout(timeout, ct).ConfigureAwait(false);
            return await task.ConfigureAwait(false);
        }

        /// <summary>
        /// A static callback that takes the TaskCompletionSource as state, so no closure is created
        /// per registration.
        /// </summary>
        static readonly Action<object> CancellationRegistration = s => ((TaskCompletionSource<bool>)s).TrySetResult(true);
        /// <summary>
        /// Registering on a token that is already cancelled runs the callback at once, so the race
        /// ends with OperationCanceledException. The registration is disposed when the race ends;
        /// the original task is not stopped, only no longer waited for.
        /// </summary>
        public static async Task WithCancellation(this Task task, CancellationToken cancellationToken) {
            var tcs = new TaskCompletionSource<bool>();
            using (cancellationToken.Register(CancellationRegistration, tcs)) {
                if (task != await Task.WhenAny(task, tcs.Task.IgnoreUnobservedExceptions()).ConfigureAwait(false))
                    throw new OperationCanceledException(cancellationToken);
            }
            await task.ConfigureAwait(false);
        }
        /// <summary>
        /// Same race as the non-generic overload, returning the task's value when the task wins.
        /// </summary>
        public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken) {
            var tcs = new TaskCompletionSource<bool>();
            using (cancellationToken.Register(CancellationRegistration, tcs)) {
                if (task != await Task.WhenAny(task, tcs.Task.IgnoreUnobservedExceptions()).ConfigureAwait(false))
                    throw new OperationCanceledException(cancellationToken);
            }
            return await task.ConfigureAwait(false);
        }

        /// <summary>
        /// Starts one Task.Run per item at once with no limit on concurrency and completes when all
        /// have; a fault in any item surfaces through Task.WhenAll.
        /// </summary>
        public static Task ForEachAsync<T>(this IEnumerable<T> source, Action<T> body) {
            return Task.WhenAll(from item in source select Task.Run(() => body(item)));
        }
        /// <summary>
        /// Task.Run unwraps the task each body returns, so an item counts as done only when its own
        /// task finishes.
        /// </summary>
        public static Task ForEachAsync<T>(this IEnumerable<T> source, Func<T, Task> body) {
            return Task.WhenAll(from item in source select Task.Run(() => body(item)));
        }

        /// <summary>
        /// Limits concurrency to dop: Partitioner splits source into dop enumerators pulling from
        /// the same input, and each runs its items one after another, awaiting each body. A dop
        /// below 1 makes GetPartitions throw.
        /// </summary>
        public static Task ForEachAsync<T>(this IEnumerable<T> source, Func<T, Task> body, int dop) {
            return Task.WhenAll(from partition in Partitioner.Create(source).GetPartitions(dop)
                                select Task.Run(async delegate {
                                    // Disposing the partition releases its share of the source
                                    // enumerator.
                                    using (partition)
                                        while (partition.MoveNext())
                                            await body(partition.Current).ConfigureAwait(false);
                                }));
        }
        #endregion

    #region Windows version

        public static bool IsWinXP(this Version ver) {
            return ver.Major == 5 && ver.Minor == 1;
        }

        /// <summary>
        /// IsAtLeast checks compare Major first, then Minor within the same Major: 6.0 passes
        /// IsAtLeastWinXP and IsAtLeastWin2003 but not IsAtLeastWin2008R2.
        /// </summary>
        public static bool IsAtLeastWinXP(this Version ver) {
            return ver.Major > 5 || (ver.Major == 5 && ver.Minor >= 1);
        }

        public static bool IsWin2003(this Version ver) {
            return ver.Major == 5 && ver.Minor == 2;
        }

        public static bool IsAtLeastWin2003(this Version ver) {
            return ver.Major > 5 || (ver.Major == 5 && ver.Minor >= 2);
        }

        public static bool IsWin2008(this Version ver) {
            return ver.Major == 6 && ver.Minor == 0;
        }

        public static bool IsAtLeastWin2008(this Version ver) {
            return ver.Major >= 6;
        }

        public static bool IsWin2008R2(this Version ver) {
            return ver.Major == 6 && ver.Minor == 1;
        }

        public static bool IsAtLeastWin2008R2(this Version ver) {
            return ver.Major > 6 || (ver.Major == 6 && ver.Minor >= 1);
        }

        /// <summary>
        /// Shares the 6.1 pair with IsWin2008R2, so it cannot tell the client from the server
        /// release; the same holds for IsWindows8, IsWindows8_1 and IsWindows10.
        /// </summary>
        public static bool IsWindows7(this Version ver) {
            return ver.IsWin2008R2();
        }

        public static bool IsWin2012(this Version ver) {
            return ver.Major == 6 && ver.Minor == 2;
        }

        public static bool IsAtLeastWin2012(this Version ver) {
            return ver.Major > 6 || ver.Major == 6 && ver.Minor >= 2;
        }

        public static bool IsWindows8(this Version ver) {
            return ver.IsWin2012();
        }

        public static bool IsWin2012R2(this Version ver) {
            return ver.Major == 6 && ver.Minor == 3;
        }

        public static bool IsAtLeastWin2012R2(this Version ver) {
            return ver.Major > 6 || ver.Major == 6 && ver.Minor >= 3;
        }

        public static bool IsWindows8_1(this Version ver) {
            return ver.IsWin2012R2();
        }

        public static bool IsWin2016(this Version ver) {
            return ver.Major == 10 && ver.Minor == 0;
        }

        public static bool IsAtLeastWin2016(this Version ver) {
            return ver.Major > 10 || ver.Major == 10 && ver.Minor >= 0;
        }

        public static bool IsWindows10(this Version ver) {
            return ver.IsWin2016();
        }
     #endregion

    #region IP
        public static IPAddress GetBroadcastAddress(this IPAddress address, IPAddress subnetMask) {
            var ipAdressBytes = address.GetAddressBytes();
            var subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");

            var broadcastAddress = new byte[ipAdressBytes.Length];
            for (var i = 0; i < broadcastAddress.Length; i++)
                broadcastAddress[i] = (byte) (ipAdressBytes[i] | (subnetMaskBytes[i] ^ 255));
            return new IPAddress(broadcastAddress);
        }

        public static IPAddress GetNetworkAddress(this IPAddress address, IPAddress subnetMask) {
            var ipAdressBytes = address.GetAddressBytes();
            var subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");

            var broadcastAddress = new byte[ipAdressBytes.Length];
            for (var i = 0; i < broadcastAddress.Length; i++)
                broadcastAddress[i] = (byte) (ipAdressBytes[i] & subnetMaskBytes[i]);
            return new IPAddress(broadcastAddress);
        }

        /// <summary>
        /// Two addresses share a subnet when their network addresses under the same mask are equal;
        /// a mask of another length throws from GetNetworkAddress.
        /// </summary>
        public static bool IsInSameSubnet(this IPAddress address, IPAddress address2, IPAddress subnetMask) {
            var network1 = address.GetNetworkAddress(subnetMask);
            var network2 = address2.GetNetworkAddress(subnetMask);
            return network1.Equals(network2);
        }

        public static bool IsEmpty(this IPAddress address) {
            return address.Equals(new IPAddress(0));
        }

        private static bool IpIsInRange(IPAddress address, IPAddress lower, IPAddress upper) {
            AddressFamily family = lower.AddressFamily;
            if (address.AddressFamily != family)
                return false;

            var lowerOctets = lower.GetAddressBytes();
            var upperOctets = upper.GetAddressBytes();
            var referenceOctets = address.GetAddressBytes();

            var lowerBoundary = true;
            var upperBoundary = true;

            for ( var i = 0; i < lowerOctets.Length && (lowerBoundary || upperBoundary); i++) {
                if ( (lowerBoundary && referenceOctets[i] < lowerOctets[i]) ||
                    (upperBoundary && referenceOctets[i] > upperOctets[i]) ) {
                    return false;
                }

                lowerBoundary &= referenceOctets[i] == lowerOctets[i];
                upperBoundary &= referenceOctets[i] == upperOctets[i];
            }

            return true;
        }

        public static bool IsPrivate(this IPAddress ip) {
            return IPAddress.Equals(ip, IPAddress.Parse("127.0.0.1")) ||
                   IpIsInRange(ip, IPAddress.Parse("10.0.0.0"), IPAddress.Parse("10.255.255.255")) ||
                   IpIsInRange(ip, IPAddress.Parse("172.16.0.0"), IPAddress.Parse("172.31.255.255")) ||
                   IpIsInRange(ip, IPAddress.Parse("192.168.0.0"), IPAddress.Parse("192.168.255.255"));
        }

        public static IPAddress GetDefaultSubnetMask(this IPAddress address) {
            return SubnetMask.GetDefaultSubnetMask(address);
        }
        #endregion

    #region XmlReader
        /// <summary>
        /// Reads the current element's content converted to T with no namespace resolver and casts
        /// the result.
        /// </summary>
        public static T ReadElementContent<T>(this XmlReader reader) {
            return (T) reader.ReadElementContentAs(typeof (T), null);
        }
        #endregion

    #region GUID
        /// <summary>
        /// The hyphenated 32-digit form in upper case.
        /// </summary>
        public static string ToUpperString(this Guid guid) {
            return guid.ToString("D").ToUpper();
        }

        /// <summary>
        /// XORs the two ids byte by byte, so the result is symmetric, a Guid mutated with itself
        /// gives Guid.Empty, and mutating the result with secondId again restores firstId.
        /// </summary>
        public static Guid Mutate(this Guid firstId, Guid secondId) {
            var firstData = firstId.ToByteArray();
            var secondData = secondId.ToByteArray();
            var data = new byte[firstData.Length];
            for (var i = 0; i < firstData.Length; i++)
                data[i] = (byte) (firstData[i] ^ secondData[i]);
            return new Guid(data);
        }

        /// <summary>
        /// Works on the 32 hex digits of the N form: the first three groups of 8, 4 and 4 digits
        /// are each reversed whole, and each of the last eight bytes has its two digits swapped. A
        /// first group "0123abcd" becomes "dcba3210", and a byte "4f" becomes "f4".
        /// </summary>
        public static string PacketGuid(this Guid guid) {
            var src = guid.ToString("N");
            return
                $"{ReverseString(src.Substring(0, 8))}{ReverseString(src.Substring(8, 4))}{ReverseString(src.Substring(12, 4))}{ReverseString(src.Substring(16, 2))}{ReverseString(src.Substring(18, 2))}{ReverseString(src.Substring(20, 2))}{ReverseString(src.Substring(22, 2))}{ReverseString(src.Substring(24, 2))}{ReverseString(src.Substring(26, 2))}{ReverseString(src.Substring(28, 2))}{ReverseString(src.Substring(30,2))}";
        }

        private static string ReverseString(string s) {
            var charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }
        #endregion

    #region Collections
        /// <summary>
        /// Goes through the explicit IDictionary implementation so a key can be removed without an
        /// out value; returns whether it was present.
        /// </summary>
        public static bool Remove<TKey, TValue>(this System.Collections.Concurrent.ConcurrentDictionary<TKey, TValue> self, TKey key) {
            return ((IDictionary<TKey, TValue>)self).Remove(key);
        }

        /// <summary>
        /// Adds in 64-bit arithmetic; in a 32-bit process a result outside the 32-bit range makes
        /// the IntPtr constructor throw OverflowException.
        /// </summary>
        public static IntPtr OffsetWith(this IntPtr pointer, long offset) {
            return new IntPtr(pointer.ToInt64() + offset);
        }

        /// <summary>
        /// Disposes a copied list of the members in order; a member whose Dispose throws stops the
        /// rest from being disposed.
        /// </summary>
        public static void DisposeMembers<T>(this IList<T> list)
            where T : IDisposable {
            list.ToList().ForEach(m => m.Dispose());
        }

        public static void DisposeMembers<T>(this T[] array)
            where T : IDisposable {
            array.ToList().ForEach(m => m.Dispose());
        }

        /// <summary>
        /// Does nothing for null, so a field that was never set can be released the same way.
        /// </summary>
        public static void SafeDispose(this IDisposable obj) {
            obj?.Dispose();
        }
        #endregion

    #region SecureString

        /// <summary>
        /// Converts both strings to BSTRs and compares the 4-byte length prefix stored before each,
        /// then every byte of the character data, returning at the first difference. Both unmanaged
        /// copies are zeroed and freed in finally on every path, including a throw from the second
        /// conversion.
        /// </summary>
        public static bool IsEqualTo(this SecureString ss1, SecureString ss2) {
            IntPtr bstr1 = IntPtr.Zero;
            IntPtr bstr2 = IntPtr.Zero;
            try {
                bstr1 = Marshal.SecureStringToBSTR(ss1);
                bstr2 = Marshal.SecureStringToBSTR(ss2);
                int length1 = Marshal.ReadInt32(bstr1, -4);
                int length2 = Marshal.ReadInt32(bstr2, -4);
                if (length1 == length2) {
                    for (int x = 0; x < length1; ++x) {
                        byte b1 = Marshal.ReadByte(bstr1, x);
                        byte b2 = Marshal.ReadByte(bstr2, x);
                        if (b1 != b2) return false;
                    }
                }
                else return false;
                return true;
            }
            finally {
                if (bstr2 != IntPtr.Zero) Marshal.ZeroFreeBSTR(bstr2);
                if (bstr1 != IntPtr.Zero) Marshal.ZeroFreeBSTR(bstr1);
            }
        }
        #endregion

    #region WaitHandle
        /// <summary>
        /// Waits with no timeout, so the task completes only when the handle is signalled.
        /// </summary>
        public static Task AsTask(this WaitHandle handle) {
            return AsTask(handle, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Registers a single thread-pool wait: a signal completes the task and a timeout cancels
        /// it. The continuation unregisters the wait once the task has finished either way, getting
        /// the registration as state.
        /// </summary>
        public static Task AsTask(this WaitHandle handle, TimeSpan timeout) {
            var tcs = new TaskCompletionSource<object>();
            var registration = ThreadPool.RegisterWaitForSingleObject(handle, (state, timedOut) => {
                var localTcs = (TaskCompletionSource<object>)state;
                if (timedOut) localTcs.TrySetCanceled();
                else localTcs.TrySetResult(null);
            }, tcs, timeout, executeOnlyOnce: true);
            tcs.Task.ContinueWith((_, state) => ((RegisteredWaitHandle)state).Unregister(null), registration, TaskScheduler.Default);
            return tcs.Task;
        }
        #endregion
    }
}
