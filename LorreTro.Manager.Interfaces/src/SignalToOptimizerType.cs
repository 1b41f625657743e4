using System.Linq;
using System.Reflection;

namespace LorreTro.Manager.Interfaces
{
    /// <summary>
    /// Every member has an explicit number; a new signal should take the next unused one so
    /// existing members keep their values.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    public enum SignalToOptimizerType
    {
        ///<summary>
        ///Tell the optimizer to reload settings from the SQL database and apply them to its host states.
        /// </summary>
        SettingsChanged = 0,

        ///<summary>
        ///Tell the optimizer troubleshooter to open the Setting | Notifications tab
        /// </summary>
        OpenNotificationOptions = 1,

        ///<summary>
        ///Tell the optimizer troubleshooter commit monitor changes in monitor object 
        ///that was serialized and sent to the optimizer
        ///Commit can be requested by WebService as reaction to hosts change 
        ///while stopped optimizer couldn't do it after start
        /// </summary>
        CommitMonitorChanges = 2,
    }
}
