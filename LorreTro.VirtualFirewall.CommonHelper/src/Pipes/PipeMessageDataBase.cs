using System.Xml.Serialization;
using LorreTro.VirtualFirewall.CommonDataTypes.Updater;

namespace LorreTro.VirtualFirewall.CommonHelper.Pipes
{
    /// <summary>
    /// A request sent over a pipe to an updates watcher: which kind of data to update. Serialised
    /// with XmlSerializer, so derived messages keep a parameterless constructor.
    /// </summary>
    public class PipeMessageDataBase
    {
        public PipeMessageDataBase()
        {
        }

        public PipeMessageDataBase(UpdateType dataType)
        {
            DataType = dataType;
        }

        [XmlAttribute]
        public UpdateType DataType;
    }
}
