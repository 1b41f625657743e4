internal class AssemblyVersion
    {
        public const string CompanyName = "galtavex Software, Inc.";

        public const string Company = "galtavex";
        public const string Manager = "Manager";
        public const string ManagerConsoleAssemblyTitle = "galtavex.Manager";

        /// <summary>
        /// Private, so it only feeds the two folder names below and is never exposed by itself.
        /// </summary>
        private const string ProductSuffix = " for Hyper-V";

        public const string ManagerPlusProductName = "galtavex " + Manager + " with Antivirus";
        public const string ManagerPlusProductFolderName = "galtavex " + Manager + ProductSuffix + " PLUS";
        public const string ManagerProductName = "galtavex " + Manager;
        public const string ManagerProductFolderName = "galtavex " + Manager + ProductSuffix;
        public const string AntivirusName = "galtavex Antivirus Agent";

        public const string UpdatingName = "galtavex Update Service";
        /// <summary>
        /// ProductName and ProductFolderName point at the plain manager variants, not the PLUS
        /// ones.
        /// </summary>
        public const string ProductName = ManagerProductName;
        public const string ProductFolderName = ManagerProductFolderName;

        public const string Copyright = "Copyright © " + CompanyName + ", 2018. All rights reserved.";


    }
