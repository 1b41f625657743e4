/*
 * Keeps an antivirus-check scheduling state for one virtual machine and moves it through the
 * RulesManagement.VMSchedulingState values as callers start, pause, resume or stop it. The object
 * starts Disabled and holds the VMInformationEx it was built with. Each public method sets State
 * and returns true.
 */
using System.Threading;
using System.Management;
using LorreTro.VirtualFirewall.Diagnostic.Logging;
using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;

namespace LorreTro.VirtualFirewall.Helpers
{
    internal class Antivirus
    {
        private VMInformationEx VMInfo;
        private Thread WorkingThread;
        public RulesManagement.VMSchedulingState State;
        
        public Antivirus(VMInformationEx vmInfo)
        {
            State = RulesManagement.VMSchedulingState.Disabled;
            VMInfo = vmInfo;
        }

        public bool StartAVCheck()
        {
            bool result = true;

            State = RulesManagement.VMSchedulingState.Starting;

            return result;

        }

        public bool Pause()
        {
            bool result = true;
            State = RulesManagement.VMSchedulingState.Pausing;

            // Every call creates and starts a new thread on WorkingThreadMethod and replaces the
            // reference held in WorkingThread.
            WorkingThread = new Thread(WorkingThreadMethod);
            WorkingThread.Start();

            return result;
        }

        public bool Resume()
        {
            bool result = true;

            State = RulesManagement.VMSchedulingState.Starting;

            return result;

        }

        public bool Stop()
        {
            bool result = true;
            State = RulesManagement.VMSchedulingState.Disabling;

            return result;

        }

        private void WorkingThreadMethod()
        {
        }
    }
}
