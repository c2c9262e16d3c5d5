using System;

namespace GarbeRex.NET
{
	/// <summary>
	/// <c>ServerLicense</c> is a license bound to a host.
	/// </summary>
	public class ServerLicense : License
	{
		public int MainLicense			{ get; set; }
		public int SubLicense			{ get; set; }
		public string HostName			{ get; set; }
		public string Version			{ get; set; }
		public DateTime? Expired		{ get; set; }
		/// <summary>
		/// An evaluation license carries no main license flag.
		/// </summary>
		public override bool IsEvaluation	{ get { return this.MainLicense == 0; } }
	}
}
