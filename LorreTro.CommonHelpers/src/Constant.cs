/*
 * Holds shared identifiers and labels. AllMachinesId is parsed from AllMachinesIdString when the
 * type initializes, so the string and the Guid always name the same value.
 */
using System;

namespace LorreTro.CommonHelpers
{
	public class Constant
	{
		public const string AllMachinesIdString = "FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF";
		public const string AllMachines = "All";
		public const string GlobalNode = "Global";
		public static Guid VMSettingsWMIClassId = new Guid("E26889C5-00DA-4221-824C-DF31CC504BB9");
		public static Guid AllMachinesId = new Guid(AllMachinesIdString);
		public const int ProductCode = 5001;
		public const string BuyUrl = "https://www.shop.example/payment.aspx?pid=16";
		public const string MSIFileName = "galtavexSecurityFree.msi";
	}

}
