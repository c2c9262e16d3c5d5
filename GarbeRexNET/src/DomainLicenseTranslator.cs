using System;
using System.Globalization;
using System.Linq;

namespace GarbeRex.NET
{
	/// <summary>
	/// Translate a string to DomainLicense Class.
	/// </summary>
	internal class DomainLicenseTranslator : ILicenseTranslator
	{
		/// <summary>
		/// Translate a string to DomainLicense Class.
		/// </summary>
		/// <param name="source">A license key string.</param>
		/// <returns>DomainLicense instance.</returns>
		public License Translate(String source)
		{
			DomainLicense license	= new DomainLicense();
			String[] tmps			= source.Split(new char[]{'|'}, StringSplitOptions.RemoveEmptyEntries);
			
			foreach( String tmp in tmps )
			{
				if (tmp.StartsWith("pid=", StringComparison.InvariantCultureIgnoreCase))
				{
					license.PID = tmp.Substring("pid=".Length).Trim();
				}
				else if (tmp.StartsWith("sn=", StringComparison.InvariantCultureIgnoreCase))
				{
					license.SN = tmp.Substring("sn=".Length).Trim();
				}
				else if (tmp.StartsWith("ml=", StringComparison.InvariantCultureIgnoreCase))
				{
					license.MainLicense = Convert.ToInt32(tmp.Substring("ml=".Length).Trim());
				}
				else if (tmp.StartsWith("sl=", StringComparison.InvariantCultureIgnoreCase))
				{
					license.ServiceCount = Convert.ToInt32(tmp.Substring("sl=".Length).Trim());
				}
                else if (tmp.StartsWith("services=", StringComparison.InvariantCultureIgnoreCase))
                {
                    license.Services = tmp.Substring("services=".Length).Trim().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
				else if (tmp.StartsWith("expired=", StringComparison.InvariantCultureIgnoreCase))
				{
					license.Expired = DateTime.ParseExact(tmp.Substring("expired=".Length).Trim(), "yyyyMMdd", DateTimeFormatInfo.InvariantInfo);
				}
			}

			return license;
		}
	}
}
