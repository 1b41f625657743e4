/*
 * Lists the four states a background task can be in, each marked for data-contract serialization.
 */
using System.Runtime.Serialization;
namespace LorreTro.Manager.Interfaces
{
    public enum BackgroundTaskStatus
    {
        [EnumMember]
        Running,
        [EnumMember]
        Completed,
        [EnumMember]
        Faulted,
        [EnumMember]
        Cancelled
    };
}
