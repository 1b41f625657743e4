namespace LorreTro.Virtualization
{
    /// <summary>
    /// One copy to make when a VM is cloned (IHyperVManager.CloneVmAsync); the Hyper-V manager
    /// fills and reads it.
    /// </summary>
    public class CloneDetails
    {
    }
}
