using System;

namespace GarbeRex.NET
{
	/// <summary>
	/// <c>License</c> class is a base class about the each license class.
	/// </summary>
	public class License
	{
		/// <summary>
		/// License ID Constant Value 
		/// </summary>
		public String PID		{ get; set; }
		/// <summary>
		/// License Serial Number
		/// </summary>
		public string SN		{ get; set; }
		/// <summary>
		/// License Type : Is it evaluation or not.
		/// </summary>
		public virtual bool IsEvaluation
		{
			get;
		}
		/// <summary>
		/// <c>License</c> is a constructor.
		/// </summary>
		public License()
		{
			this.PID				= null;
			this.SN					= null;
			this.IsEvaluation		= false;
		}
	}
}
