using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using LorreTro.Helpers;
using LorreTro.Manager.Tools;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;

namespace LorreTro.Manager.Interfaces
{
    [DataContract]
    public class VhdTemplateImageSettings : TemplateImageSettingsBase
    {
        public VhdTemplateImageSettings()
        {
        }

        public VhdTemplateImageSettings(string diskPath, VirtualHardDiskInfo diskInfo)
            : this()
        {
            FromFile(diskPath);
            DiskType = diskInfo.DiskType;
        }

        public string Name
        {
            get { return Path.GetFileNameWithoutExtension(DiskPath); }
        }

        public Image Image
        {
            get { return Images.GetSettingsImage(Images.IconSettings.VhdTemplate); }
        }

        public VirtualHardDiskFormat VhdType { get; private set; }

        public string VhdTypeText
        {
            get { return VhdType.ToString().ToUpper(); }
        }

        public string DiskPath { get; private set; }

        public VirtualHardDiskType DiskType { get; }

        public string DiskTypeText
        {
            get { return DiskType.AsString(); }
        }

        public long Size { get; private set; }

        public string SizeText
        {
            get { return Size.ToPrettySize(); }
        }

        public override void Delete()
        {
            File.Delete(DiskPath);
        }

        public override void Rename(String newTemplateName, String newNotes)
        {
            throw new NotImplementedException();
        }

        public sealed override void FromFile(string diskPath)
        {
            DiskPath = diskPath;
            if (diskPath.EndsWith(".vhd", StringComparison.InvariantCultureIgnoreCase) ||
                diskPath.EndsWith(".avhd", StringComparison.InvariantCultureIgnoreCase))
                VhdType = VirtualHardDiskFormat.Vhd;
            else if (diskPath.EndsWith(".vhdx", StringComparison.InvariantCultureIgnoreCase) ||
                diskPath.EndsWith(".avhdx", StringComparison.InvariantCultureIgnoreCase))
                VhdType = VirtualHardDiskFormat.Vhdx;
            Size = new FileInfo(diskPath).Length;
        }

        public static string[] FileSystemFilter
        {
            get { return GetFileSystemFilter(typeof (VhdTemplateImageSettings)); }
        }

        public static string GetTemplatesDir()
        {
            return GetTemplateDirByType(typeof(VhdTemplateImageSettings),null,false);
        }
    }
}
