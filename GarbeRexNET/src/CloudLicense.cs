using System;

namespace GarbeRex.NET
{
	/// <summary>
	/// <c>CloudLicense</c> is a license read from a license file.
	/// </summary>
	public class CloudLicense : License
	{
		public string Company			{ get; set; }
		public DateTime? CreatedDate	{ get; set; }
		public DateTime? ExpiredDate	{ get; set; }
		public string SaltPrefix		{ get; set; }
		public string SaltSuffix		{ get; set; }
	}
}
