/*
 * Pairs a Fibre Channel world wide port name with its node name, both as editable strings.
 */
namespace LorreTro.Virtualization
{
    public class WorldWideName
    {
        public string PortName { get; set; }
        public string NodeName { get; set; }

        public WorldWideName(string portName, string nodeName)
        {
            PortName = portName;
            NodeName = nodeName;
        }
    }
}
