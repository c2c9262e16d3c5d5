using System;
using System.Globalization;

namespace GarbeRex.NET
{
	/// <summary>
	/// Translate a string to ServerLicense Class.
	/// </summary>
	internal class ServerLicenseTranslator : ILicenseTranslator
	{
		/// <summary>
		/// Translate a string to ServerLicense Class.
		/// </summary>
		/// <param name="soruce">A license key string.</param>
		/// <returns>ServerLicense instance.</returns>
		public License Translate(String soruce)
		{
			ServerLicense license	= new ServerLicense();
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

				if( tmp.StartsWith("ml=") )
				{
					license.MainLicense	= Convert.ToInt32(tmp.Substring("ml=".Length).Trim());
				}

				if( tmp.StartsWith("sl=") )
				{
					license.SubLicense	= Convert.ToInt32(tmp.Substring("sl=".Length).Trim());
				}

				if( tmp.StartsWith("cname=") )
				{
					license.HostName	= tmp.Substring("cname=".Length).Trim();
				}

				if( tmp.StartsWith("ver=") )
				{
					license.Version		= tmp.Substring("ver=".Length).Trim();
				}

				if( tmp.StartsWith("expired=") )
				{
					license.Expired		= DateTime.ParseExact(tmp.Substring("expired=".Length).Trim(), "yyyyMMdd", DateTimeFormatInfo.InvariantInfo);
				}
			}

			return license;
		}
	}
}
