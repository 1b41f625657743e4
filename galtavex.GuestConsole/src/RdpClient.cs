using System.Windows.Forms;

namespace LorreTro.VmConsole
{
    using System;
    using AxMSTSCLib;
    using Helpers;

    public delegate void Connected(object sender, EventArgs e);

    public delegate void Connecting(object sender, EventArgs e);

    public delegate void Disconnected(
        object sender,
        MSTSCLib.ExtendedDisconnectReasonCode reasonCode,
        string errorDescription);

    public delegate void LoginComplete(object sender, EventArgs e);

    /// <summary>
    ///     This class inherits the axNotSafeForScripting [MSTSCLib] control and is
    ///     used to cleanly handle the out of proc nature of this client.
    /// </summary>
    public class RdpClient : AxMsRdpClient7NotSafeForScripting
    {
        #region Overrides

        /// <summary>
        ///     Overrode so we can force focus for the client and handle the Win2012 black screen bug
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                // WM_MOUSEACTIVATE: focus is forced only when IsAtLeastWin2012 returns false for
                // the running OS version, so newer systems keep the control's default activation.
                case Win32Api.WmMouseactivate:
                    var operatingSystemVersion = Environment.OSVersion.Version;
                    if (!operatingSystemVersion.IsAtLeastWin2012())
                    {
                        Focus();
                    }

                    break;
            }

            // Always runs after the switch, so the control still receives every message, including
            // the handled mouse activation.
            base.WndProc(ref m);
        }

        #endregion
    }
}
