/*
 * Hands MVC a new FileUploadValueProvider for each controller context and rejects a null context.
 */
using System;

namespace GarbeRex.NET.Mvc
{
	public class FileUploadValueProviderFactory : System.Web.Mvc.ValueProviderFactory
	{
		public override System.Web.Mvc.IValueProvider GetValueProvider(System.Web.Mvc.ControllerContext controllerContext)
		{
			if(controllerContext == null)
			{
				throw new ArgumentNullException("controllerContext");
			}
			return new FileUploadValueProvider(controllerContext);
		}
	}
}
