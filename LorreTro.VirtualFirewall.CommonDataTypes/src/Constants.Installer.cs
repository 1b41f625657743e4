/*
 * Install-time locations: a product folder under the machine-wide application data path, its
 * license subfolder, and two product codes.
 */
using System;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    public class ProductInfo
    {
        public static string ProgramDataPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "galtavex", AssemblyProperties.AssemblyProduct);
        public static string LifenseDirPath = System.IO.Path.Combine(ProgramDataPath, "Licenses");

        public static Int32[] ProductCode = { 6001, 6002 };

        public const string LicenseFolderName = "Licenses";
    }
}
