using System;
using LorreTro.VirtualFirewall.CommonUIItems.Wizard.Pages;

namespace LorreTro.VirtualFirewall.CommonUIItems.Wizard.Exceptions
{
    /// <summary>
    ///     A page that cannot be added to the wizard's pages
    /// </summary>
    public class PageInsertException : Exception
    {
        public PageInsertException(BasePage page, PageCollection pages, string message)
            : base(message)
        {
            Page = page;
            Pages = pages;
        }

        public BasePage Page { get; private set; }

        public PageCollection Pages { get; private set; }
    }
}
