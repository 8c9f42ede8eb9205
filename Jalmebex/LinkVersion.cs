/*
 * Version numbers, build stamp and product names as compile-time string constants; the combined
 * strings are built from the parts, so changing one part updates them.
 */
namespace Jalmebex
{
	public class LinkVersion
	{
		public const string VersionMajor	= "1";
		public const string VersionMinor	= "88";
		public const string VersionRevision	= "0";
		public const string VersionTestNum	= "0";
		public const string BuildMonth		= "12";
		public const string BuildYear		= "2016";
		/// <summary>
		/// Joins major and minor only, giving "1.88".
		/// </summary>
		public const string VersionFull 	= VersionMajor + "." + VersionMinor;
		public const string VersionAssemblyFull = VersionFull + "." + VersionRevision + "." + VersionTestNum;
        public const string Manufactured = "MANUFACTURED " + BuildMonth + "/" + BuildYear;
		public LinkVersion()
		{ }
	}

	public class LinkNames
	{
        public const string GuiExecName = "JalmebexGui.exe";
        public const string TA01_SetupModeName = "TA01_SetupMode";
		public const string Manufacturer			= "Jalmebex";
		public const string ProductName			= "Jalmebex LINK";
	}
}
