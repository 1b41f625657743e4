/*
 * Abstract factory pair: a fabric subclass picks an updater for an UpdateType and argument, and
 * the caller runs it through DoWork.
 */
namespace LorreTro.VirtualFirewall.CommonDataTypes.Updater
{
    public abstract class UpdaterFabricBase<T>
    {
        public abstract UpdaterImplementationBase GetUpdater(UpdateType task, T arg);
    }

    public abstract class UpdaterImplementationBase
    {
        public abstract bool DoWork();
    }

}
