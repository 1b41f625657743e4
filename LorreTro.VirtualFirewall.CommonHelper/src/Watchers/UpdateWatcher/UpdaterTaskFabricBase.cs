/*
 * Turns a pipe message into an updater task for the update watcher. The simple variant builds a
 * new UpdaterTaskBase from the message's DataType on every call and never returns null.
 */
using LorreTro.VirtualFirewall.CommonHelper.Pipes;
using LorreTro.VirtualFirewall.CommonDataTypes.Updater;

namespace LorreTro.VirtualFirewall.CommonHelper.Watchers.UpdateWatcher
{
    public abstract class UpdaterTaskFabricBase
    {
        public abstract UpdaterTaskBase GetUpdaterTask(PipeMessageDataBase messageData);
    }

    public class SimpleUpdaterTaskFabric : UpdaterTaskFabricBase
    {
        public override UpdaterTaskBase GetUpdaterTask(PipeMessageDataBase messageData)
        {
            var taskBase = new UpdaterTaskBase(messageData.DataType);
            return taskBase;
        }
    }
}
