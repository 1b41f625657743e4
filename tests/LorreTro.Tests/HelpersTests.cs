using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Helpers;
using LorreTro.Helpers.Storage;
using Xunit;

namespace LorreTro.Tests
{
    // ApplicationData is one static store per process, so all its tests live in this one class.
    public class HelpersApplicationDataTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "p006-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        [Fact]
        public void RoamingSettingSurvivesReloadOfItsFile()
        {
            ApplicationData.Init(_folder);
            var settings = ApplicationData.Current.RoamingSettings;
            settings.Values["Confirmation.TurnOffDontAsk"] = true;
            settings.Values["MonitorHistoryRangeIndex"] = 3;
            settings.Values["SmtpServerAddress"] = "mail.local";
            settings.Save();

            ApplicationData.Init(_folder);
            var reloaded = ApplicationData.Current.RoamingSettings;

            Assert.NotSame(settings, reloaded);
            Assert.True(File.Exists(Path.Combine(ApplicationData.RoamingFolderPath, "settings.xml")));
            Assert.True(reloaded.GetValueOrDefault("Confirmation.TurnOffDontAsk", false));
            Assert.Equal(3, reloaded.GetValueOrDefault("MonitorHistoryRangeIndex", -1));
            Assert.Equal("mail.local", reloaded.GetValueOrDefault("SmtpServerAddress", string.Empty));
            Assert.Equal(25, reloaded.GetValueOrDefault("SmtpServerPort", 25));
        }

        [Fact]
        public void UnsavedChangeIsLostOnReload()
        {
            ApplicationData.Init(_folder);
            ApplicationData.Current.RoamingSettings.Values["MonitorHistoryRangeIndex"] = 2;

            ApplicationData.Init(_folder);

            Assert.Equal(1, ApplicationData.Current.RoamingSettings.GetValueOrDefault("MonitorHistoryRangeIndex", 1));
        }

        [Fact]
        public void StoredValueOfAnotherTypeIsConvertedOrDefaulted()
        {
            ApplicationData.Init(_folder);
            var settings = ApplicationData.Current.RoamingSettings;
            settings.Values["AlarmFrequency"] = 60m;
            settings.Values["GenerateTrendAlarms"] = "not a bool";

            Assert.Equal(60, settings.GetValueOrDefault("AlarmFrequency", 300));
            Assert.True(settings.GetValueOrDefault("GenerateTrendAlarms", true));
        }

        [Fact]
        public void UnreadableSettingsFileGivesDefaults()
        {
            Directory.CreateDirectory(_folder);
            File.WriteAllText(Path.Combine(_folder, "settings.xml"), "<settings><value key=");

            ApplicationData.Init(_folder);

            Assert.Equal(1, ApplicationData.Current.RoamingSettings.GetValueOrDefault("MonitorHistoryRangeIndex", 1));
        }
    }

    public class HelpersTaskTests
    {
        [Fact]
        public void ComSecurityInitDoesNotEndTheProgram()
        {
            CoInit.InitializeSecurity();
        }

        [Fact]
        public async Task WithTimeoutThrowsWithReadableTimeoutWhenTaskIsLate()
        {
            var never = new TaskCompletionSource<int>().Task;

            var ex = await Assert.ThrowsAsync<TimeoutException>(() => never.WithTimeout(TimeSpan.FromMilliseconds(50)));

            Assert.Equal("Timeout exceeded during wait for task. Timeout: 50 milliseconds", ex.Message);
        }

        [Fact]
        public async Task WithTimeoutPassesResultAndOwnException()
        {
            Assert.Equal(7, await Task.FromResult(7).WithTimeout(TimeSpan.FromSeconds(5)));

            var failing = Task.Run(new Func<int>(() => throw new InvalidOperationException("host down")));
            var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => failing.WithTimeout(TimeSpan.FromSeconds(5)));
            Assert.Equal("host down", ex.Message);
        }

        [Fact]
        public async Task WithCancellationStopsWaitingWhenCancelled()
        {
            var never = new TaskCompletionSource<int>().Task;
            using (var cts = new CancellationTokenSource(50))
                await Assert.ThrowsAsync<OperationCanceledException>(() => never.WithCancellation(cts.Token));
        }

        [Fact]
        public void WaitFinishedAndGetResultRethrowTheInnerException()
        {
            var failing = Task.Run(new Func<int>(() => throw new IOException("disk gone")));

            Assert.Equal("disk gone", Assert.Throws<IOException>(() => failing.GetResult()).Message);
            Assert.Equal("disk gone", Assert.Throws<IOException>(() => ((Task)failing).WaitFinished()).Message);
        }

        [Fact]
        public async Task ForEachAsyncRunsEveryItemWithAtMostDopAtOnce()
        {
            var running = 0;
            var maxRunning = 0;
            var done = new ConcurrentBag<int>();

            await Enumerable.Range(0, 12).ForEachAsync(async i =>
            {
                var now = Interlocked.Increment(ref running);
                InterlockedMax(ref maxRunning, now);
                await Task.Delay(10);
                Interlocked.Decrement(ref running);
                done.Add(i);
            }, 3);

            Assert.Equal(Enumerable.Range(0, 12), done.OrderBy(i => i));
            Assert.InRange(maxRunning, 1, 3);
        }

        [Fact]
        public async Task CompletedTaskIsCompleted()
        {
            var task = Extensions.CompletedTask;

            Assert.True(task.IsCompleted);
            Assert.False(task.IsFaulted || task.IsCanceled);
            await task;
        }

        private static void InterlockedMax(ref int target, int value)
        {
            int current;
            while ((current = Volatile.Read(ref target)) < value &&
                   Interlocked.CompareExchange(ref target, value, current) != current)
            {
            }
        }
    }

    public class HelpersErrorTextTests
    {
        [Theory]
        [InlineData(null, "Unknown error")]
        [InlineData("  Add host failed: ", "Add host failed: Unknown error")]
        public void ErrorMessageWithoutException(string prefix, string expected)
        {
            Assert.Equal(expected, ErrorHelper.GetErrorMessage(null, prefix));
        }

        [Fact]
        public void DetailedMessageAppendsNewInnerMessagesAsSentences()
        {
            var ex = new Exception("Connect failed",
                new Exception("RPC server is unavailable",
                    new Exception("Connect failed")));

            Assert.Equal("Error: Connect failed. RPC server is unavailable",
                ex.GetDetailedErrorMessage("Error:"));
        }

        [Theory]
        [InlineData(5u, unchecked((int)0x80070005))]
        [InlineData(1722u, unchecked((int)0x800706BA))]
        [InlineData(0x80004005u, unchecked((int)0x80004005))]
        [InlineData(0u, 0)]
        public void Win32ErrorBecomesHResult(uint error, int hresult)
        {
            Assert.Equal(hresult, Win32Errors.GetHRFromWin32Error(error));
        }

        [Fact]
        public void CopyRejectsFlagsOutsideGeneralAll()
        {
            var file = new FileInfo(Path.Combine(Path.GetTempPath(), "p006-none"));

            Assert.Throws<ArgumentOutOfRangeException>(() =>
                FileUtilities.CopyFile(file, file, CopyFileFlags.OpenSourceForWrite));
        }

        [Theory]
        [InlineData(@"CORP\alice", "CORP", "alice")]
        [InlineData(@"\alice", ".", "alice")]
        [InlineData("alice@corp", null, "alice@corp")]
        [InlineData("alice", ".", "alice")]
        public void LoginSplitsIntoDomainAndUser(string login, string domain, string user)
        {
            var result = LogonHelper.GetDomainAndUserName(login, ".");

            Assert.Equal(domain, result.Item1);
            Assert.Equal(user, result.Item2);
        }

        [Fact]
        public void FixedSecretRoundTrips()
        {
            var encrypted = Secrets.Encrypt("p@ss word", true);

            Assert.NotEqual("p@ss word", encrypted);
            Assert.Equal("p@ss word", Secrets.Decrypt(encrypted, true));
        }
    }
}
