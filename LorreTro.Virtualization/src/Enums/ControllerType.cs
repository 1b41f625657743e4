/*
 * Controller kinds stored as int codes, where an unset value reads as Unknown.
 */
namespace LorreTro.Virtualization.Enums
{
    public enum ControllerType : int
    {
        Unknown = 0,
        IDE = 1,
        SCSI = 2,
        USB = 3
    }
}
