using System.Web;

namespace GarbeRex.NET
{
	/// <summary>
	/// <c>BaseComponent</c> is the base of the components that serve a request; it checks the license first.
	/// </summary>
	public class BaseComponent
	{
		/// <summary>
		/// <c>BaseComponent</c> runs the license authentication for the context.
		/// </summary>
		/// <param name="context">The current HTTP context.</param>
		public BaseComponent(HttpContext context)
		{
			LicenseAuthentication.Authenticate(context);
		}
	}
}
