using System;
using System.Collections.Generic;

namespace GarbeRex.NET
{
	/// <summary>
	/// <c>DomainLicense</c> is a license bound to domains (IPs).
	/// </summary>
	public class DomainLicense : License
	{
		/// <summary>
		/// 1: single domain, 2: wildcard; an evaluation license carries none.
		/// </summary>
		public int MainLicense			{ get; set; }
		public int ServiceCount			{ get; set; }
		public List<string> Services	{ get; set; }
		public DateTime? Expired		{ get; set; }
		public override bool IsEvaluation	{ get { return this.MainLicense == 0; } }

		public DomainLicense()
		{
			this.Services		= new List<string>();
		}
	}
}
