namespace GarbeRex.NET
{
	/// <summary>
	/// <c>LicenseState</c> keeps the outcome of the license check for the application.
	/// </summary>
	internal static class LicenseState
	{
		public static LicenseResultType Result		{ get; set; }
		public static LicenseTargetType Target		{ get; set; }
		public static LicenseKind Kind				{ get; set; }
		public static License License				{ get; set; }
		public static string LastErrorMessage		{ get; set; }
	}
}
