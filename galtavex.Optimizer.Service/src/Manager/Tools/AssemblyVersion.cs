namespace LorreTro.Manager.Tools {
	class AssemblyVersion {
		public const string CompanyName = "galtavex Software, Inc.";
		public const string Company = "galtavex";
		public const string Manager = "Manager";
		
		/// <summary>
		/// AssemblyTitle is used for the directory with application files 
		/// </summary>
		public const string ManagerConsoleAssemblyTitle = "galtavex." + Manager;
		/// <summary>
		/// Postfix for product name
		/// </summary>
		private const string ProductSuffix = " for Hyper-V";

		public const string ManagerPlusProductName = "galtavex Manager with Antivirus";
		public const string ManagerPlusProductFolderName = "galtavex Manager for Hyper-V PLUS";
		
		public const string ManagerProductName = "galtavex Manager";
		/// <summary>
		/// Concatenated at compile time, so this equals ManagerProductName followed by
		/// ProductSuffix.
		/// </summary>
		public const string ManagerProductFolderName = ManagerProductName + ProductSuffix;
		
		public const string AntivirusName = "galtavex Antivirus Agent";
		public const string UpdatingName = "galtavex Update Service";

		/// <summary>
		/// These are const, so referencing assemblies embed the values and must be rebuilt to see a
		/// change here.
		/// </summary>
		public const string ProductName = ManagerProductName;
		public const string ProductFolderName = ManagerProductFolderName;

		public const string Copyright = "Copyright © " + CompanyName + ", " + "2018"/* Copyright year */+ ". All rights reserved.";
	}
}
