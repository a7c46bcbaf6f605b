/*
 * Where the debug flag files live: fsDir, beside the program unless the host sets another folder,
 * and flagLicense, the shared flag that turns debug on for every driver.
 */
using System;

namespace SOLNOTEC.License
{
	public static class SOLNOTECDebugUI
	{
		public static string fsDir = AppContext.BaseDirectory;
		public const string flagLicense = "SOLNOTECLicense";
	}
}
