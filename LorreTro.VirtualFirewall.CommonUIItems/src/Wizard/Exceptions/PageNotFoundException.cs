using System;

namespace LorreTro.VirtualFirewall.CommonUIItems.Wizard.Exceptions
{
    /// <summary>
    ///     A page is linked to that was never added to the wizard's pages
    /// </summary>
    public class PageNotFoundException : Exception
    {
        public PageNotFoundException(PageInformation page, PageCollection pages, string message)
            : base(message)
        {
            Page = page;
            Pages = pages;
        }

        public PageInformation Page { get; private set; }

        public PageCollection Pages { get; private set; }
    }
}
