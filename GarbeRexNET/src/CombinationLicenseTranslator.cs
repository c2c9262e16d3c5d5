using System;

namespace GarbeRex.NET
{
	/// <summary>
	/// Translate a string to CombinationLicense Class. The key holds the same fields as a domain key.
	/// </summary>
	internal class CombinationLicenseTranslator : ILicenseTranslator
	{
		/// <summary>
		/// Translate a string to CombinationLicense Class.
		/// </summary>
		/// <param name="source">A license key string.</param>
		/// <returns>CombinationLicense instance.</returns>
		public License Translate(String source)
		{
			DomainLicense domain	= (DomainLicense)new DomainLicenseTranslator().Translate(source);
			return new CombinationLicense()
			{
				PID				= domain.PID,
				SN				= domain.SN,
				MainLicense		= domain.MainLicense,
				ServiceCount	= domain.ServiceCount,
				Services		= domain.Services,
				Expired			= domain.Expired
			};
		}
	}
}
