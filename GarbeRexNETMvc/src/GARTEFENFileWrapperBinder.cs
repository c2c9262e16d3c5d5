/*
 * Makes empty uploads bind as null. One overload filters standard posted files, the other wraps
 * non-empty FileElement objects in GARTEFENPostedFile, and BindModel applies the first to the
 * Request.Files entry named by the model name.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace GarbeRex.NET.Mvc
{
	public class GARTEFENFileWrapperBinder : IModelBinder
	{
		public static HttpPostedFileBase ChooseFileOrNull(HttpPostedFileBase raw)
		{
			if(raw == null)
			{
				return null;
			}
			// Only zero length together with a null or empty file name counts as empty, so a named
			// zero-byte file is still returned.
			if(raw.ContentLength == 0 && string.IsNullOrEmpty(raw.FileName))
			{
				return null;
			}
			return raw;
		}

		public static HttpPostedFileBase ChooseFileOrNull(FileElement element)
		{
			if(element == null)
			{
				return null;
			}
			if(element.IsEmpty)
			{
				return null;
			}
			return new GARTEFENPostedFile(element);
		}

		public object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
		{
			if(controllerContext == null)
			{
				throw new ArgumentNullException("controllerContext");
			}
			if(bindingContext == null)
			{
				throw new ArgumentNullException("bindingContext");
			}

			return
				ChooseFileOrNull(controllerContext.HttpContext.Request.Files[bindingContext.ModelName]);
		}
	}
}
