// LicenseTool stands in for the maker's license key codec. The keys are the maker's encrypted
// data and are not decoded here: every TryToDecrypt4* answers false, and LoadCloudLicense,
// Encrypt4Server and Decrypt4Server refuse, so the license check refuses every key.
using System;

namespace GarbeRex.NET
{
	internal static class LicenseTool
	{
		private const string REFUSAL = "[DEXTNET.LicenseTool] License keys can not be decoded by this build.";

		public static bool TryToDecrypt4Server(string authkey, out string decrypted)
		{
			decrypted = null;
			return false;
		}

		public static bool TryToDecrypt4Domain(string authkey, out string decrypted)
		{
			decrypted = null;
			return false;
		}

		public static bool TryToDecrypt4Combination(string authkey, out string decrypted)
		{
			decrypted = null;
			return false;
		}

		public static CloudLicense LoadCloudLicense(byte[] source, int offset, int count)
		{
			throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, REFUSAL);
		}

		public static string Encrypt4Server(string source)
		{
			throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, REFUSAL);
		}

		public static string Decrypt4Server(string source)
		{
			throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, REFUSAL);
		}
	}
}
