using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using LorreTro.Helpers;
using LorreTro.Manager.Tools;

namespace LorreTro.Manager.Interfaces
{
    [DataContract]
    public class IsoTemplateImageSettings : TemplateImageSettingsBase
    {
        public IsoTemplateImageSettings()
        {
        }

        public IsoTemplateImageSettings(string isoPath)
            : this()
        {
            FromFile(isoPath);
        }

        public string Name
        {
            get { return Path.GetFileNameWithoutExtension(IsoPath); }
        }

        public Image Image
        {
            get { return Images.GetSettingsImage(Images.IconSettings.IsoTemplate); }
        }

        public string IsoPath { get; private set; }

        public long Size { get; private set; }

        public string SizeText
        {
            get { return Size.ToPrettySize(); }
        }

        public override void Rename(String newTemplateName, String newNotes)
        {
            throw new NotImplementedException();
        }

        public override void Delete()
        {
            File.Delete(IsoPath);
        }

        public sealed override void FromFile(string isoPath)
        {
            IsoPath = isoPath;
            Size = new FileInfo(isoPath).Length;
        }

        public static string[] FileSystemFilter
        {
            get { return GetFileSystemFilter(typeof (IsoTemplateImageSettings)); }
        }
    }
}
