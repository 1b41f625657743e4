/*
 * Runs a custom action that calls DcomConfig.AllowRemoteAccessForEveryone.
 */
using System;
using LorreTro.WMI;
using Microsoft.Deployment.WindowsInstaller;

namespace Installators
{
    public class CustomActionRemoteCallbacks
    {
        [CustomAction]
        public static ActionResult RemoteCallbacksAllow(Session session)
        {
            // Any exception is only logged, and Success is returned, so a failure here never stops
            // the install.
            try
            {
                new DcomConfig(null).AllowRemoteAccessForEveryone();
            }
            catch(Exception ex)
            {
                session.Log("Error: {0}. Stack trace: {1}", ex.Message, ex.StackTrace);
            }

            return ActionResult.Success;
        }
    }
}
