using System.Xml.Serialization;

namespace LorreTro.SysPrepUtils.ConfigHelpers
{
    // The items of a captured description (Root): a Data is one named value, an Element one
    // group of them, an ElementList a list of groups, and an E a group (Head) with its list of
    // groups (Leaves), as a partition with its volumes.

    public class Data
    {
        [XmlAttribute]
        public string Item { get; set; }

        /// <summary>
        /// The text of the element; "#XXXX"-encoded when the description names an encoding.
        /// </summary>
        [XmlText]
        public string Value { get; set; }
    }

    public class Element
    {
        [XmlElement("Data")]
        public Data[] Data { get; set; }
    }

    public class ElementList
    {
        [XmlElement("Element")]
        public Element[] Element { get; set; }
    }

    public class EList
    {
        [XmlElement("E")]
        public E[] E { get; set; }
    }

    public class E
    {
        [XmlArrayItem("Data", typeof(Data))]
        public Data[] Head { get; set; }

        public ElementList Leaves { get; set; }
    }
}
