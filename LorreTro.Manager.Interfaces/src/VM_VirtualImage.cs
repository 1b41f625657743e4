/*
 * VmTemplateImageSettings describes a VM template kept as a DataContract XML file. The constructor
 * builds NewVmSettings from the given adapters, disks and DVD drives. FromFile loads a saved
 * instance and records the file's folder as TemplateDirectory, which Delete and Rename need, so
 * these only work after a load such as CreateFromTemplate. GetSummaryInformation turns the loaded
 * settings into readable text. VmTemplateSettings is a plain serializable set of template and VM
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using LorreTro.Manager.Tools;
using LorreTro.Virtualization;

namespace LorreTro.Manager.Interfaces
{
    [DataContract, KnownType(typeof(DiskResourceDescriptor))]
    public class VmTemplateImageSettings : TemplateImageSettingsBase
    {
        public VmTemplateImageSettings()
        {
        }

        /// <summary>
        /// Each disk passed in is changed in place: IsCreateNewVhd and VerifyFileName are set to
        /// false before it is added, so the caller's objects carry these values afterwards.
        /// </summary>
        public VmTemplateImageSettings(string templateName, string notes, string vmPath, VmBootOrder bootOrder, VMSettings vmSettings,
            IEnumerable<AddDiskSettings> disks, 
            IEnumerable<DvdDriveInfo> dvdDrives,
            IEnumerable<Tuple<NetworkAdapterId, NetworkAdapterSetting, string>> networkAdapters, 
            bool isClustered) 
            : this()
        {
            // Templates built here get schema 2; loaded templates keep whatever value their file
            // holds.
            this.SchemaVersion = 2;
            this.TemplateName = templateName;
            this.Notes = notes;
            this.NewVmSettings = new NewVmSettings(this.TemplateName, vmPath, vmSettings, bootOrder, notes, isClustered);
            foreach (var networkAdapterInfo in networkAdapters)
	        {
		         this.NewVmSettings.AddSwitch(networkAdapterInfo.Item1.SwitchId, networkAdapterInfo.Item2);
	        }
            foreach (var disk in disks)
            {
                disk.IsCreateNewVhd = false;
                disk.VerifyFileName = false;
                this.NewVmSettings.AddDisk(disk);
            }
            foreach (var dvdDrive in dvdDrives)
            {
                this.NewVmSettings.AddDvd(dvdDrive);
            }
        }

        [DataMember]
        public int SchemaVersion { get; private set; }

        // User fields
        [DataMember]
        public string TemplateName { get; private set; }
        [DataMember]
        public string OsVersion { get; set; }

        /// <summary>
        /// Name and Image have no DataMember, so they are not written to the template file.
        /// </summary>
        public string Name
        {
            get { return this.TemplateName; }
        }

        public Image Image
        {
            get { return Images.GetSharedImage(Images.IconImage.Template); }
        }

        [DataMember]
        public string Notes { get; private set; }

        // Internal fields
        [DataMember]
        public NewVmSettings NewVmSettings { get; set; }

        /// <summary>
        /// Not serialized and only set by FromFile, so it is null on objects built by either
        /// constructor until a file is loaded.
        /// </summary>
        public string TemplateDirectory { get; private set; }

        /// <summary>
        /// Needs NewVmSettings and its Settings to be set. For example, 2048 MB with dynamic memory
        /// yields the line "Memory: 2048 MB (Dynamic Memory enabled)".
        /// </summary>
        public string GetSummaryInformation()
        {
            var summary = new StringBuilder();
            summary.Append(string.Format("Name: {0}{1}", this.NewVmSettings.DisplayName, System.Environment.NewLine));
            summary.Append(string.Format("Generation: {0}{1}", (int)this.NewVmSettings.Generation, System.Environment.NewLine));
            summary.Append(string.Format("Processors: {0}{1}", (int)this.NewVmSettings.Settings.ProcessorSettings.NumberOfProccesors, System.Environment.NewLine));
            summary.Append(
                string.Format("Memory: {0} MB{1}{2}",
                    this.NewVmSettings.Settings.MemorySettings.MemoryAvailable,
                    this.NewVmSettings.Settings.MemorySettings.UseDynamicMemory ? " (Dynamic Memory enabled)" : string.Empty,
                    System.Environment.NewLine));

            foreach (var x in this.NewVmSettings.Disks)
                summary.Append(string.Format("Hard Disk: {0}{1}", x.DiskInfo.DiskFullPath, System.Environment.NewLine));

            foreach (var network in this.NewVmSettings.Switches)
                summary.Append(string.Format("Network: {0}{1}", network.ElementName, System.Environment.NewLine));

            foreach (var dvd in this.NewVmSettings.Dvds)
                summary.Append(string.Format("DVD: {0}{1}", !string.IsNullOrEmpty(dvd.Connection) ? dvd.Connection : "Not connected", System.Environment.NewLine));

            return summary.ToString();
        }

        public static VmTemplateImageSettings CreateFromTemplate(string templateFile)
        {
            var templateImageSettings = new VmTemplateImageSettings();
            templateImageSettings.FromFile(templateFile);
            return templateImageSettings;
        }

        public override void Delete()
        {
            // Directory.Exists returns false for a null path, so an unloaded template deletes
            // nothing; otherwise the whole folder and its contents are removed.
            if (System.IO.Directory.Exists(TemplateDirectory))
                System.IO.Directory.Delete(TemplateDirectory, true);
        }

        public override void Rename(string newTemplateName, string newNotes)
        {
            TemplateName = newTemplateName;
            Notes = newNotes;
            // The fields change first so the rewritten file carries the new name and notes.
            CreateXmlFile(TemplateName, TemplateDirectory);
        }

        public override void FromFile(string templateFile)
        {
            try
            {
                // ReadObject creates a separate instance, so its fields are copied onto this one
                // below.
                var dataContractSerializer = new DataContractSerializer(this.GetType());

                using (var fileStream = File.Open(templateFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var settings = (VmTemplateImageSettings)dataContractSerializer.ReadObject(fileStream);

                    if (settings == null)
                        throw new System.InvalidOperationException(string.Format("Can't deserialize VM template from file: '{0}'", templateFile));

                    this.SchemaVersion = settings.SchemaVersion;
                    this.TemplateName = settings.TemplateName;
                    this.Notes = settings.Notes;
                    this.OsVersion = settings.OsVersion;
                    this.NewVmSettings = settings.NewVmSettings;
                    this.TemplateDirectory = Path.GetDirectoryName(templateFile);
                }
            }
            catch (System.Runtime.Serialization.SerializationException e)
            {
                // Only SerializationException is translated; I/O errors such as a missing file
                // propagate unchanged.
                throw new System.InvalidOperationException(string.Format("VM template file '{0}' format unrecognized", templateFile), e);
            }
        }

        public static string[] FileSystemFilter
        {
            get
            {
                return TemplateImageSettingsBase.GetFileSystemFilter(typeof(VmTemplateImageSettings));
            }
        }

        public static string GetTemplateDir(string templateName)
        {
            return TemplateImageSettingsBase.GetTemplateDirByType(typeof(VmTemplateImageSettings), templateName, false);
        }

        public static string LocateTemplateDiskPath(string diskFullPath, Guid diskId, string templateDir)
        {
            // The braced disk id prefix keeps disks with the same file name apart, e.g.
            // "D:\VMs\disk.vhdx" in templateDir "T:\tpl" becomes "T:\tpl\{<guid>}_disk.vhdx".
            return Path.Combine(templateDir, string.Format("{0:B}_{1}", diskId, Path.GetFileName(diskFullPath)));
        }
    }

    /// <summary>
    /// Carries no validation; ToString returns TemplateName, which may be null.
    /// </summary>
    [Serializable]
    public class VmTemplateSettings
    {
        // User fields
        public string TemplateName { get; set; }
        public string Notes { get; set; }

        // Internal fields
        public bool NetworkInstall { get; set; }
        public string DvdPath { get; set; }

        public string VmLocation { get; set; }
        public string SwitchName { get; set; }
        public int ProcessorNumber { get; set; }
        public int StartupMemory { get; set; }
        public bool UseDynamicMemory { get; set; }
        public LorreTro.Virtualization.Enums.VirtualSystemSubType Generation { get; set; }
        public string VmName { get; set; }
        public bool CreateClusteredVm { get; set; }

        public string DiskAttach { get; set; }
        public int DiskSize { get; set; }
        public LorreTro.Virtualization.Enums.VirtualHardDiskType DiskType { get; set; }
        public bool IopsSpecified { get; set; }
        public ulong IopsLimit { get; set; }
        public ulong IopsReservation { get; set; }
        public bool IopsPrSupported { get; set; }

        public override string ToString()
        {
            return this.TemplateName;
        }
    }
}
