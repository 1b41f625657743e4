/*
 * Runs a given action repeatedly on a background worker. After a random initial delay it calls the
 * action, then waits LaunchPeriod on StopEvent and repeats until stop is signalled. A null action
 * is skipped, and exceptions from the action are logged so the cycle continues.
 */
using System;

namespace LorreTro.VirtualFirewall.CommonHelper.Watchers
{
    public class CycleLauncher : BackgroundWorkerBase
    {
        protected Action _MethodToLaunch;
        /// <summary>
        /// Defaults to one hour, but the constructor always overwrites it.
        /// </summary>
        protected TimeSpan LaunchPeriod { get; set; } = new TimeSpan(1, 0, 0);

        public CycleLauncher(TimeSpan launchPeriod, Action methodToLaunch) : base()
        {
            LaunchPeriod = launchPeriod;
            _MethodToLaunch = methodToLaunch;
        }

        protected override void WorkingMethod(object workerParameter)
        {
            var rand = new Random();
            var sleepForRand = rand.Next(LaunchPeriod.Milliseconds);

            if (StopEvent.WaitOne(sleepForRand))
                return;

            do
            {
                try
                {
                    if (_MethodToLaunch != null)
                        _MethodToLaunch();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            } while (!StopEvent.WaitOne(LaunchPeriod));
        }
    }
}
