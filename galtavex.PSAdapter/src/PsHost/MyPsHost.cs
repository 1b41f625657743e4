using System;
using System.Globalization;
using System.Management.Automation;
using System.Management.Automation.Host;

namespace LorreTro.PSAdapter.PsHost
{
    /// <summary>
    /// A PowerShell host whose UI hands everything written to the host (Write-Host and the like)
    /// to MyHostUserInterface.WriteHandler. privateData is given to scripts as $Host.PrivateData.
    /// </summary>
    public class MyPsHost : PSHost
    {
        private readonly PSObject _privateData;
        private readonly MyHostUserInterface _ui = new MyHostUserInterface();

        public MyPsHost(object privateData)
        {
            _privateData = privateData == null ? null : PSObject.AsPSObject(privateData);
        }

        public override string Name => "galtavex";
        public override Version Version { get; } = new Version(1, 0);
        public override Guid InstanceId { get; } = Guid.NewGuid();
        public override PSHostUserInterface UI => _ui;
        public override CultureInfo CurrentCulture => CultureInfo.CurrentCulture;
        public override CultureInfo CurrentUICulture => CultureInfo.CurrentUICulture;
        public override PSObject PrivateData => _privateData;

        public override void SetShouldExit(int exitCode)
        {
        }

        public override void EnterNestedPrompt()
        {
            throw new NotSupportedException("Nested prompts are not supported.");
        }

        public override void ExitNestedPrompt()
        {
            throw new NotSupportedException("Nested prompts are not supported.");
        }

        public override void NotifyBeginApplication()
        {
        }

        public override void NotifyEndApplication()
        {
        }
    }
}
