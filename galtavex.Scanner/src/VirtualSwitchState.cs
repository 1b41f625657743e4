namespace LorreTro.Scanner
{
    /// <summary>A virtual switch (its name and id) and whether the vendor's filtering extension is enabled on it.</summary>
    public class VirtualSwitchState
    {
        public string VirtualSwitchName { get; set; }

        public string VirtualSwitchGuid { get; set; }

        public bool ExtensionEnabled { get; set; }
    }
}
