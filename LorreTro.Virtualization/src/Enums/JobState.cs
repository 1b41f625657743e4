namespace LorreTro.Virtualization.Enums
{
    /// <summary>
    /// JobState of CIM_ConcreteJob (Msvm_ConcreteJob, Msvm_MigrationJob); Completed and the
    /// values after it mean the job has ended.
    /// </summary>
    public enum JobState : ushort
    {
        New = 2,
        Starting = 3,
        Running = 4,
        Suspended = 5,
        ShuttingDown = 6,
        Completed = 7,
        Terminated = 8,
        Killed = 9,
        Exception = 10,
        Service = 11,
        QueryPending = 12
    }
}
