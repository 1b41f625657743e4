using System.Collections.Generic;

namespace LorreTro.Manager.Interfaces.Optimizer
{
    /// <summary>
    /// What a Dynamic Optimization move did: what was attempted, the error that stopped it (null
    /// when none) and the moves that succeeded.
    /// </summary>
    public class OptimizerNotification : INotificationBase
    {
        public NotificationType Type => NotificationType.OptimizerMigration;

        public string GeneralMessage { get; set; }

        public string ErrorMessage { get; set; }

        public List<string> SuccessfulMigrations { get; set; } = new List<string>();
    }
}
