/*
 * Holds a static table that maps file extension keys, without the dot, to a short description. It
 * is filled once in the static constructor and exposed as a public field. DefaultConfigExtension
 * reads only the keys, in enumeration order, to build its comma-separated default list.
 */
using System.Collections.Generic;

namespace LorreTro.CommonHelpers
{
    public static class ExtensionDefault
    {
        /// <summary>
        /// Readonly fixes only the reference; any caller can still add, remove or change entries,
        /// and those changes are seen by every later reader, including DefaultConfigExtension.
        /// </summary>
        public static readonly Dictionary<string, string> defaultExtensionDict;
        /// <summary>
        /// The runtime runs this once, before the first access to the class, so every reader sees
        /// the full table.
        /// </summary>
        static ExtensionDefault()
        {
           // The default string comparer is case-sensitive, so lookups must match the stored case:
           // "EXE" is found but "exe" is not. Every key is upper case except "7z".
           defaultExtensionDict = new Dictionary<string, string>();

                    // Add throws on a duplicate key. A repeated key anywhere below would make the
                    // static constructor fail, and any use of the class would then throw a
                    // TypeInitializationException.
                    defaultExtensionDict.Add("7z", "7z File");
                    defaultExtensionDict.Add("386", "Virtual device driver");
                    defaultExtensionDict.Add("3GR", "3GR File");
                    defaultExtensionDict.Add("ADD", "ADD File");
                    defaultExtensionDict.Add("ANI", "Animated cursor");
                    defaultExtensionDict.Add("ASP", "ASP File");
                    defaultExtensionDict.Add("ASPX", "ASPX File");
                    defaultExtensionDict.Add("ASX", "Windows Media Audio/Video playlist");
                    defaultExtensionDict.Add("BAT", "Windows Batch File");
                    defaultExtensionDict.Add("CAB", "Cabinet File");
                    defaultExtensionDict.Add("CHM", "Compiled HTML Help File");
                    defaultExtensionDict.Add("CLASS", "CLASS File");
                    defaultExtensionDict.Add("CMD", "Windows Command Script");
                    defaultExtensionDict.Add("COM", "MS-DOS Application");
                    defaultExtensionDict.Add("CPL", "Command Panel Item");
                    defaultExtensionDict.Add("DBX", "DBX File");
                    defaultExtensionDict.Add("DEX", "DEX File");
                    defaultExtensionDict.Add("DLL", "Application Extension");
                    defaultExtensionDict.Add("DMD", "DMD File");
                    defaultExtensionDict.Add("DOC", "DOC File");
                    defaultExtensionDict.Add("DOCM", "DOCM File");
                    defaultExtensionDict.Add("DOCX", "Office Open XML Document");
                    defaultExtensionDict.Add("DOT", "DOT File");
                    defaultExtensionDict.Add("DRV", "Device Driver");
                    defaultExtensionDict.Add("EML", "Microsoft E-mail Message");
                    defaultExtensionDict.Add("EXE", "Application");
                    defaultExtensionDict.Add("FLT", "FLT File");
                    defaultExtensionDict.Add("FON", "Font File");
                    defaultExtensionDict.Add("HLP", "Help file");
                    // The '?' is a literal character in the key. The dictionary does no pattern
                    // matching, so "HTM" is not found here, and any wildcard meaning is left to
                    // whoever reads the keys.
                    defaultExtensionDict.Add("HT?", "HT? file");
                    defaultExtensionDict.Add("HTA", "HTML Application");
                    defaultExtensionDict.Add("I13", "I13 File");
                    defaultExtensionDict.Add("IFS", "IFS File");
                    defaultExtensionDict.Add("INF", "Setup Information");
                    defaultExtensionDict.Add("INI", "Configuration Settings");
                    defaultExtensionDict.Add("JAR", "JAR File");
                    // JPEG and JPG are separate keys, so both appear in the joined list.
                    defaultExtensionDict.Add("JPEG", "JPEG File");
                    defaultExtensionDict.Add("JPG", "JPG File");
                    defaultExtensionDict.Add("JPZ", "JPZ File");
                    defaultExtensionDict.Add("JS", "JavaScript File");
                    defaultExtensionDict.Add("LNK", "Shortcut");
                    defaultExtensionDict.Add("MOD", "MOD File");
                    defaultExtensionDict.Add("MPD", "MPD File");
                    defaultExtensionDict.Add("MPP", "MPP File");
                    defaultExtensionDict.Add("MPT", "MPT File");
                    defaultExtensionDict.Add("MSO", "MSO File");
                    defaultExtensionDict.Add("MUI", "MUI File");
                    defaultExtensionDict.Add("NWS", "NWS File");
                    defaultExtensionDict.Add("OCX", "ActiveX Control");
                    // Another key with a literal '?', kept as is in the list.
                    defaultExtensionDict.Add("OV?", "OV? File");
                    defaultExtensionDict.Add("PDF", "PDF File");
                    defaultExtensionDict.Add("PDR", "PDR File");
                    defaultExtensionDict.Add("PHP", "PHP File");
                    defaultExtensionDict.Add("PIF", "Shortcut to MS-DOS Proram");
                    defaultExtensionDict.Add("PL", "PL File");
                    defaultExtensionDict.Add("POT", "POT File");
                    defaultExtensionDict.Add("PPS", "PPS File");
                    defaultExtensionDict.Add("PPT", "PPT File");
                    defaultExtensionDict.Add("PPTM", "PPTM File");
                    defaultExtensionDict.Add("PPTX", "PPTX File");
                    defaultExtensionDict.Add("PRC", "PRC File");
                    defaultExtensionDict.Add("RTF", "Rich Text Docuemnt");
                    defaultExtensionDict.Add("SCR", "Screen Saver");
                    // SH, SHB and SHS are distinct keys; no key covers another.
                    defaultExtensionDict.Add("SH", "SH File");
                    defaultExtensionDict.Add("SHB", "SHB File");
                    defaultExtensionDict.Add("SHS", "SHS File");
                    defaultExtensionDict.Add("SRC", "SRC File");
                    defaultExtensionDict.Add("SWF", "Shockwave Flash Objects");
                    defaultExtensionDict.Add("SYS", "System File");
                    // Literal '?' key, like HT? and OV?.
                    defaultExtensionDict.Add("VB?", "VB? File");
                    defaultExtensionDict.Add("VXD", "Virtual Device Driver");
                    defaultExtensionDict.Add("WBK", "WBK File");
                    defaultExtensionDict.Add("WMA", "WMA File");
                    defaultExtensionDict.Add("WMF", "WMF File");
                    defaultExtensionDict.Add("WSF", "Windows Script File");
                    // XL? sits beside the explicit XLSM and XLSX keys, so the list carries all
                    // three.
                    defaultExtensionDict.Add("XL?", "XL? File");
                    defaultExtensionDict.Add("XLSM", "XLSM File");
                    defaultExtensionDict.Add("XLSX", "XLSX File");
                    defaultExtensionDict.Add("XSN", "XSN File");
                    defaultExtensionDict.Add("ZIP", "Compressed (zipped) Folder");
                    // Last entry added, so it comes last when the dictionary is enumerated in
                    // insertion order.
                    defaultExtensionDict.Add("ZIPX", "ZIPX File");

        }
    }
}
