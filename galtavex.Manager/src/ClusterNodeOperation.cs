namespace LorreTro.Manager
{
    /// <summary>
    ///     Cluster Node operation types
    ///     Pause: Node is temporarily unavailable. Existing virtual machines continue to run and can be restarted.
    ///         New virtual machines cannot be assigned to the node
    ///         DrainRoles: execution of existing virtual machines will be interrupted.
    ///         DoNotDrainRoles: execution of existing virtual machines will not be interrupted.
    ///     Resume: Node is available to new virtual machines.
    ///         FailRolesBack: makes node eligible to resume virtual machines that were running when the node became isolated.
    ///         DoNotFailRolesBack: makes node does not eligible to resume virtual machines that were running 
    ///                             when the node became isolated.
    /// </summary>
    internal enum ClusterNodeOperation
    {
        /// <summary>
        /// No explicit values, so members number 0 to 3 in declaration order; reordering or
        /// inserting members changes the numeric value of any stored or cast operation.
        /// </summary>
        PauseDrainRoles,
        PauseDoNotDrainRoles,
        /// <summary>
        /// Each member pairs an action with its role option; Pause members never fail back and
        /// Resume members never drain.
        /// </summary>
        ResumeFailbackRoles,
        ResumeDoNotFailbackRoles
    }
}
