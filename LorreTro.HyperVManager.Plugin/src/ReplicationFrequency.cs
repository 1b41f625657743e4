using LorreTro.Virtualization.Replication;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// An item of the replication frequency combo: the interval and its text.
    /// </summary>
    public class ReplicationFrequency
    {
        public ReplicationFrequency(ReplicationInterval interval, string text)
        {
            Interval = interval;
            Text = text;
        }

        public ReplicationInterval Interval { get; }

        public string Text { get; }

        /// <summary>
        /// The frequencies a Windows Server 2012 R2 host offers, in the order the combo shows them.
        /// </summary>
        public static ReplicationFrequency[] GetComboFrequency()
        {
            return new[]
            {
                new ReplicationFrequency(ReplicationInterval.ThirtySeconds, "30 seconds"),
                new ReplicationFrequency(ReplicationInterval.FiveMinutes, "5 minutes"),
                new ReplicationFrequency(ReplicationInterval.FifteenMinutes, "15 minutes")
            };
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
