using System.Collections.Generic;

namespace LorreTro.VirtualFirewall.CommonUIItems.Wizard
{
    /// <summary>
    ///     Pages a page links to, in the order given
    /// </summary>
    public class PageInformationCollection : List<PageInformation>
    {
    }
}
