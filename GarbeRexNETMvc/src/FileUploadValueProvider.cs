/*
 * Builds a value provider that exposes uploaded files to MVC model binding as arrays keyed by form
 * field name. If the request's Items hold a MultipartCollection under GCs.GARTEFEN_COL_KEY, its
 * file elements are used; otherwise the standard Request.Files collection is read. Both paths turn
 * each entry into a name/file pair, with empty uploads turned into null by ChooseFileOrNull, and
 * ListToMap then groups the pairs so that repeated field names yield one array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace GarbeRex.NET.Mvc
{
	public class FileUploadValueProvider : System.Web.Mvc.DictionaryValueProvider<HttpPostedFileBase[]>
	{
		/// <summary>
		/// One instance is shared by every provider that finds no files, so it has to stay empty.
		/// </summary>
		private static readonly Dictionary<string, HttpPostedFileBase[]> _emptyDictionary =
			new Dictionary<string, HttpPostedFileBase[]>();

		public FileUploadValueProvider(System.Web.Mvc.ControllerContext controllerContext) :
			base(GetFileDictionary(controllerContext), System.Globalization.CultureInfo.InvariantCulture)
		{
		}

		private static Dictionary<string, HttpPostedFileBase[]> GetFileDictionary(System.Web.Mvc.ControllerContext controllerContext)
		{
			MultipartCollection multipartCollection =
				controllerContext.HttpContext.Items[GCs.GARTEFEN_COL_KEY] as MultipartCollection;
			if(multipartCollection == null)
			{
				return GetHttpPostedFileDictionary(controllerContext);
			}
			else
			{
				return GetGARTEFENFileDictionary(multipartCollection);
			}
		}

		private static Dictionary<string, HttpPostedFileBase[]> ListToMap(
			List<KeyValuePair<string, HttpPostedFileBase>> list)
		{
			// Keys compare without case, and the key kept is the first one seen: pairs ("Doc", a)
			// and ("doc", b) become one entry "Doc" holding [a, b], and null files stay in the
			// array.
			return list.GroupBy(el => el.Key, el => el.Value, StringComparer.OrdinalIgnoreCase)
				.ToDictionary(g => g.Key, g => g.ToArray(), StringComparer.OrdinalIgnoreCase);
		}

		private static Dictionary<string, HttpPostedFileBase[]> GetGARTEFENFileDictionary(MultipartCollection mc)
		{
			if(mc.FileElements.Count == 0)
			{
				return _emptyDictionary;
			}
			List<KeyValuePair<string, HttpPostedFileBase>> mapping =
				new List<KeyValuePair<string, HttpPostedFileBase>>();
			mc.FileElements.ForEach(el =>
				{
					mapping.Add(new KeyValuePair<string, HttpPostedFileBase>(el.Name, GARTEFENFileWrapperBinder.ChooseFileOrNull(el)));
				});
			return ListToMap(mapping);
		}

		private static Dictionary<string, HttpPostedFileBase[]> GetHttpPostedFileDictionary(System.Web.Mvc.ControllerContext controllerContext)
		{
			var raw = controllerContext.HttpContext.Request.Files;
			if(raw.Count == 0)
			{
				return _emptyDictionary;
			}

			List<KeyValuePair<string, HttpPostedFileBase>> mapping = 
				new List<KeyValuePair<string, HttpPostedFileBase>>();
			// AllKeys is indexed in parallel with raw[i], so keys[i] is the field name of the i-th
			// file.
			string[] keys = raw.AllKeys;
			string key = null;
			HttpPostedFileBase posted = null;
			for(int i = 0; i < raw.Count; i++)
			{
				key = keys[i];
				// Files posted without a field name are skipped.
				if(key != null)
				{
					posted = GARTEFENFileWrapperBinder.ChooseFileOrNull(raw[i]);
					mapping.Add(new KeyValuePair<string, HttpPostedFileBase>(key, posted));
				}
			}
			return ListToMap(mapping);
		}
	}
}
