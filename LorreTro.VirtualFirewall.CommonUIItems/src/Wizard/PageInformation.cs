using System;

namespace LorreTro.VirtualFirewall.CommonUIItems.Wizard
{
    /// <summary>
    ///     Identity of a wizard page: the links between pages and the page lists refer to pages by
    ///     their Id
    /// </summary>
    public class PageInformation
    {
        public PageInformation(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; private set; }

        public string Name { get; private set; }

        public override string ToString()
        {
            return string.Format("{0} ({1})", Name, Id);
        }
    }
}
