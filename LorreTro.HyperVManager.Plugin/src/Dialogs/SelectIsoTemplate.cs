using System.IO;
using System.Linq;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// Picks an ISO image of the template library (the ISO templates folder of the options).
    /// </summary>
    public class SelectIsoTemplate : SelectItemForm
    {
        public SelectIsoTemplate()
            : base("Select ISO Template", "ISO images of the template library:", GetTemplates())
        {
        }

        public IsoTemplateImageSettings SelectedTemplate => ((TemplateItem)SelectedItem)?.Template;

        private static TemplateItem[] GetTemplates()
        {
            var dir = ProductInfo.CheckGetIsoTemplatesDir();
            if (!Directory.Exists(dir))
                return new TemplateItem[0];
            return Directory.GetFiles(dir, "*.iso")
                .OrderBy(p => p)
                .Select(p => new TemplateItem(new IsoTemplateImageSettings(p)))
                .ToArray();
        }

        private class TemplateItem
        {
            public TemplateItem(IsoTemplateImageSettings template)
            {
                Template = template;
            }

            public IsoTemplateImageSettings Template { get; }

            public override string ToString()
            {
                return string.Format("{0} ({1})", Template.Name, Template.SizeText);
            }
        }
    }
}
