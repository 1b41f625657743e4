using System;
using System.Collections.Generic;
using System.Linq;
using LorreTro.VirtualFirewall.CommonUIItems.Wizard.Pages;

namespace LorreTro.VirtualFirewall.CommonUIItems.Wizard
{
    /// <summary>
    ///     Pages of a wizard, also found by the Id of their PageInformation
    /// </summary>
    public class PageCollection : List<BasePage>
    {
        /// <summary>
        ///     The page with this id; null when there is none
        /// </summary>
        public BasePage this[Guid key]
        {
            get { return this.FirstOrDefault(o => o.Information.Id == key); }
        }

        public bool Contains(Guid key)
        {
            return this.Any(o => o.Information.Id == key);
        }

        public bool Remove(Guid key)
        {
            BasePage page = this[key];
            return page != null && Remove(page);
        }
    }
}
