/*
 * Holds the WMI class names used to call Server Manager deployment tasks and to build request GUID
 * objects.
 */
using LorreTro.Helpers;

namespace LorreTro.WMI.ServerManager
{
    public class ServerManagerClassName
    {
        public const string ServerManagerDeploymentTasks = "MSFT_ServerManagerDeploymentTasks";
        public const string ServerManagerRequestGuid = "MSFT_ServerManagerRequestGuid";
    }
}
