/*
 * Reads what the license files need to know of a driver's assembly.
 */
using System.Reflection;

namespace SOLNOTEC.License
{
	public static class SOLNOTECLicenseFiles
	{
		/// <summary>The assembly's version, "" where it has none.</summary>
		public static string driverVersion(Assembly assembly)
		{
			return assembly.GetName().Version?.ToString() ?? string.Empty;
		}
	}
}
