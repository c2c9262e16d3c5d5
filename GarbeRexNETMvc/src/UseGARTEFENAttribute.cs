/*
 * Guards the decorated action. The request is let through only when the query string has
 * use=gartefen, the method after override is POST, the content type is multipart and the request
 * Items hold an entry under GCs.GARTEFEN_COL_KEY; otherwise the filter ends the request with 400
 * Bad Request. After the action runs, it deletes the temp files of non-empty file elements unless
 * WillRemoveWhenExecuted is false.
 */
using System;
using System.Linq;

using System.Net;
using System.Web;
using System.Web.Mvc;

namespace GarbeRex.NET.Mvc
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public class UseGARTEFENAttribute : FilterAttribute, IActionFilter
	{
		public UseGARTEFENAttribute()
		{
			this.WillRemoveWhenExecuted = true;
		}

		/// <summary>
		/// Set to true by the constructor; set it to false to keep the temp files after the action.
		/// </summary>
		public bool WillRemoveWhenExecuted { get; set; }

		public void OnActionExecuted(ActionExecutedContext filterContext)
		{
			MultipartCollection multipartCollection =
				filterContext.HttpContext.Items[GCs.GARTEFEN_COL_KEY] as MultipartCollection;
			// Requests without a MultipartCollection have no temp files here to delete.
			if(multipartCollection != null && this.WillRemoveWhenExecuted)
			{
				foreach(FileElement element in multipartCollection.FileElements)
				{
					if(!element.IsEmpty)
					{
						element.DeleteTempFile();
					}
				}
			}
		}

		public void OnActionExecuting(ActionExecutingContext filterContext)
		{
			// A missing use parameter becomes the empty string, so the check fails with 400 rather
			// than throwing.
			string queryString = filterContext.HttpContext.Request.QueryString["use"] ?? string.Empty;
			if(!queryString.Equals("gartefen", StringComparison.InvariantCultureIgnoreCase))
			{
				filterContext.Result =
					new HttpStatusCodeResult(HttpStatusCode.BadRequest,
											 "Can't upload files to the server by GarbeRex.NET Professional. Please check the query string of the request URL if used 'use=gartefen'.");
				// Setting Result makes MVC skip the action, and each check returns at once, so
				// only the first failed check is reported.
				return;
			}
			if(!filterContext.HttpContext.Request.GetHttpMethodOverride().Equals("POST", StringComparison.InvariantCultureIgnoreCase))
			{
				filterContext.Result =
					new HttpStatusCodeResult(HttpStatusCode.BadRequest,
											 "Can't upload files to the server by GarbeRex.NET Professional. Please check the http method if 'post'.");
				return;
			}
			if(!GARTEFENUtil.IsMultipart(filterContext.HttpContext.Request.ContentType))
			{
				filterContext.Result =
					new HttpStatusCodeResult(HttpStatusCode.BadRequest,
											 "Can't upload files to the server by GarbeRex.NET Professional. Please check the content-type of the request if used 'multipart/form-data'.");
				return;
			}
			// Only the key's presence is checked; if its value is not a MultipartCollection,
			// FileUploadValueProvider falls back to Request.Files.
			if(!filterContext.HttpContext.Items.Contains(GCs.GARTEFEN_COL_KEY))
			{
				filterContext.Result =
					new HttpStatusCodeResult(HttpStatusCode.BadRequest,
											 "Can't upload files to the server by GarbeRex.NET Professional. The current request is not passing through the MultipartProcessor instance of the GarbeRex.NET.FileUploadMonitorModule. Please make sure the httpModule section exist correctly in web.config.");
				return;
			}
		}
	}
}
