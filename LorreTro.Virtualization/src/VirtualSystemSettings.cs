using System;
using LorreTro.Virtualization.Enums;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// What a new VM is defined with: its name, generation, configuration folder and
    /// configuration version (null: the host's default).
    /// </summary>
    public class VirtualSystemSettings
    {
        public VirtualSystemSettings(string displayName, string path, VirtualSystemSubType generation = VirtualSystemSubType.Generation1, Version version = null)
        {
            DisplayName = displayName;
            Path = path;
            Generation = generation;
            Version = version;
        }

        public string DisplayName { get; set; }

        public string Path { get; set; }

        public VirtualSystemSubType Generation { get; set; }

        public Version Version { get; set; }
    }
}
