using System;
using System.Globalization;

namespace GarbeRex.NET
{
	/// <summary>
	/// Translate a string to CloudLicense Class.
	/// </summary>
	internal class CloudLicenseTranslator : ILicenseTranslator
	{
		/// <summary>
		/// Translate a string to CloudLicense Class.
		/// </summary>
		/// <param name="soruce">A license key string.</param>
		/// <returns>CloudLicense instance.</returns>
		public License Translate(String soruce)
		{
			CloudLicense license	= new CloudLicense();
			String[] tmps			= soruce.Split(new char[]{'|'}, StringSplitOptions.RemoveEmptyEntries);

			foreach( String tmp in tmps )
			{
				if( tmp.StartsWith("pid=") )
				{
					license.PID			= tmp.Substring("pid=".Length).Trim();
				}

				if( tmp.StartsWith("sn=") )
				{
					license.SN			= tmp.Substring("sn=".Length).Trim();
				}

				if( tmp.StartsWith("cmp=") )
				{
					license.Company		= tmp.Substring("cmp=".Length).Trim();
				}

				if( tmp.StartsWith("cdate=") )
				{
					license.CreatedDate		= DateTime.ParseExact(tmp.Substring("cdate=".Length).Trim(), "yyyyMMdd", DateTimeFormatInfo.InvariantInfo);
				}

				if( tmp.StartsWith("exdate=") )
				{
					license.ExpiredDate		= DateTime.ParseExact(tmp.Substring("exdate=".Length).Trim(), "yyyyMMdd", DateTimeFormatInfo.InvariantInfo);
				}
			}

			return license;
		}
	}
}
