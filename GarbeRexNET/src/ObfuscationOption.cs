using System.Web;

namespace GarbeRex.NET
{
	/// <summary>
	/// <c>ObfuscationOption</c> hold options for renaming temporary file name.
	/// </summary>
	public class ObfuscationOption
	{
		/// <summary>
		/// <c>IsObfuscation</c> whether rename temporary file or not.
		/// </summary>
		public bool IsObfuscation					{ get; set; }
		/// <summary>
		/// <c>KeepExtensionName</c> whether keep extension name of file or will be set to .tmp
		/// </summary>
		public bool KeepExtensionName				{ get; set; }
		/// <summary>
		/// <c>PrefixName</c> prefix to previx renaming temporary file name.
		/// </summary>
		public string PrefixName					{ get; set; }
		/// <summary>
		/// <c>ObfuscationOption</c> create default obfuscation instance.
		/// </summary>
		public ObfuscationOption() : this(false, false, null)
		{
		}
		/// <summary>
		/// <c>ObfuscationOption</c> create default obfuscation instance. Using isObfuscation parameter at inital time.
		/// </summary>
		public ObfuscationOption(bool isObfuscation) : this(isObfuscation, false, null)
		{
		}
		/// <summary>
		/// <c>ObfuscationOption</c> create default obfuscation instance. Using isObfuscation, keepExtensionName parameter at inital time.
		/// </summary>
		public ObfuscationOption(bool isObfuscation, bool keepExtensionName) : this(isObfuscation, keepExtensionName, null)
		{
		}
		/// <summary>
		/// <c>ObfuscationOption</c> create default obfuscation instance.
		/// </summary>
		public ObfuscationOption(bool isObfuscation, bool keepExtensionName, string prefixName)
		{
			IsObfuscation		= isObfuscation;
			KeepExtensionName	= keepExtensionName;
			PrefixName			= prefixName;
		}
	}
}
