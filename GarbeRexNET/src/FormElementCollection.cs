/*
 * Groups the FormElement objects that share one form field, such as several selected options, and
 * presents them as one field. Every single-valued property and every save method reads from, or
 * delegates to, the first element only. Value instead joins the values of all elements with
 * commas. An empty collection answers with "", -1, false or null instead of throwing, and the
 * integer indexer returns a placeholder element for a bad index. FormElementMultiCollection
 * creates these objects and finds them through the lowercased Key that Add stores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Runtime.InteropServices;

namespace GarbeRex.NET
{
	//////////////////////////////////////////////////////////////////
	//
	// FormElementCollection Class
	//
	// This class represents a collection of related FormElement
	// objects that make up a whole logical field with a name, value,
	// and other related attributes.  Typically, this object will
	// contain just one FormElement.  However, in the case of HTML
	// like <option value="a"></option><option value="b"></option>,
	// the collection will contain multiple FormElement objects with
	// the same name but different values.
	//
	//////////////////////////////////////////////////////////////////
	[GuidAttribute("DF344CF2-74B4-4164-AA67-BF5DBEA40661")]
	[ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
	public class FormElementCollection : CollectionBase
	{
		/// <summary>
		/// The placeholder element has no upload object, empty strings and -1 for every numeric
		/// field. Code that reads it through a bad index therefore gets the same "" and -1 defaults
		/// that the empty-collection properties return.
		/// </summary>
		internal FormElementCollection()
		{
			m_dummyElement = new FormElement(null, false, "", "", "", "", "",
				-1, "", -1, -1, "");
			m_key = "";
		}

		internal void Add(FileUpload fileUploadObject, bool isFileElement, string name,
			string value, string mimeType, string filePath, string fileName,
			int fileLength, string imageFormat, int imageWidth, int imageHeight, string tempFilePath, string key)
		{
			FormElement e = new FormElement(fileUploadObject, isFileElement, name, value, mimeType, filePath, fileName,
				fileLength, imageFormat, imageWidth, imageHeight, tempFilePath);

			// Each call replaces the stored key without checking it, so lookups see the key of the
			// most recent Add. Lowercasing lets FormElementMultiCollection match names without
			// regard to case; for example, "Photo" is stored as "photo".
			m_key = key.ToLower();
			this.List.Add(e);
		}

		/// <summary>
		/// Declared with new and internal so that, through this type, only code in this assembly
		/// can clear or remove elements. A caller holding a CollectionBase reference still reaches
		/// the public base methods.
		/// </summary>
		internal new void Clear()
		{
			base.Clear();
		}

		internal new void RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		////////////////////////////////////////////
		// Properties
		////////////////////////////////////////////

		public FormElement this[int index]
		{
			get
			{
				// Any failure, such as index 5 in a two-element list or a negative index, yields
				// the shared placeholder element instead of an exception.
				try
				{
					return (FormElement)(this.List[index]);
				}
				catch (Exception)
				{
					return m_dummyElement;
				}
			}
		}

		internal string Key
		{
			get
			{
				return m_key;
			}
		}

		public bool IsFileElement
		{
			get
			{
				if (this.List.Count < 1)
				{
					return false;
				}
				// Only the first element is consulted, and all the other single-valued properties
				// below follow the same pattern.
				return ((FormElement)(this.List[0])).IsFileElement;
			}
		}

		public string Name
		{
			get
			{
				if (this.List.Count < 1)
				{
					return "";
				}
				return ((FormElement)(this.List[0])).Name;
			}
		}

		public string Value
		{
			get
			{
				if (this.List.Count < 1)  
				{
					return "";
				}

				// Concatenate the values from all the FormElements
				string value = ((FormElement)(this.List[0])).Value;

				// Example: elements with values "a", "b" and "c" build "a", then "a,b", then
				// "a,b,c". A single element yields its value unchanged.
				for (int i=1; i<this.List.Count; i++)
				{
					value += "," + ((FormElement)(this.List[i])).Value;
				}
				return value;
			}
		}

		public string MimeType
		{
			get
			{
				if (this.List.Count < 1)
				{
					return "";
				}
				return ((FormElement)(this.List[0])).MimeType;
			}
		}

		public string FilePath
		{
			get
			{
				if (this.List.Count < 1)
				{
					return "";
				}
				return ((FormElement)(this.List[0])).FilePath;
			}
		}

		public string FileName
		{
			get
			{
				if (this.List.Count < 1)
				{
					return "";
				}
				return ((FormElement)(this.List[0])).FileName;
			}
		}

		public string TempFilePath
		{
			get
			{
				if (this.List.Count < 1)
				{
					return "";
				}
				return ((FormElement)(this.List[0])).TempFilePath;
			}
		}
		public string FileExtension
		{
			get
			{
				if (this.List.Count < 1)
				{
					return "";
				}
				return ((FormElement)(this.List[0])).FileExtension;
			}
		}

		public int FileLength
		{
			get
			{
				if (this.List.Count < 1)
				{
					// -1 is the empty-collection answer for numeric properties, matching the
					// placeholder element's numeric fields.
					return -1;
				}
				return ((FormElement)(this.List[0])).FileLength;
			}
		}

		public string ImageFormat
		{
			get
			{
				if (this.List.Count < 1)
				{
					return "";
				}
				return ((FormElement)(this.List[0])).ImageFormat;
			}
		}

		public int ImageWidth
		{
			get
			{
				if (this.List.Count < 1)
				{
					return -1;
				}
				return ((FormElement)(this.List[0])).ImageWidth;
			}
		}

		public int ImageHeight
		{
			get
			{
				if (this.List.Count < 1)
				{
					return -1;
				}
				return ((FormElement)(this.List[0])).ImageHeight;
			}
		}

		public string LastSavedFilePath
		{
			get
			{
				if (this.List.Count < 1)
				{
					return "";
				}
				return ((FormElement)(this.List[0])).LastSavedFilePath;
			}
		}

		public string LastSavedFileName
		{
			get
			{
				if (this.List.Count < 1)
				{
					return "";
				}
				return ((FormElement)(this.List[0])).LastSavedFileName;
			}
		}

		////////////////////////////////////////////
		// Save-related methods
		////////////////////////////////////////////
		public string SaveAs(string newFilePath, bool overwrite)
		{
			// Each save method follows one pattern. An empty collection returns "" (SaveAsBlob
			// returns null) without touching the file system; otherwise only the first element is
			// saved and its returned path is passed back.
			try
			{
				if (this.List.Count < 1)
				{
					return "";
				}
				return ((FormElement)(this.List[0])).SaveAs(newFilePath, overwrite);
			}
			catch (Exception e)
			{
				// Exceptions from the element reach the caller with their type and message
				// unchanged.
				throw e;
			}
		}

		public string SaveAs(string newFilePath)
			{
			try
			{
				if (this.List.Count < 1)
				{
					return "";
				}
				return ((FormElement)(this.List[0])).SaveAs(newFilePath);
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public string SaveAsVirtual(string newVirtualFilePath, bool overwrite)
		{
			try
			{
				if (this.List.Count < 1)
				{
					return "";
				}
				return ((FormElement)(this.List[0])).SaveAsVirtual(newVirtualFilePath, overwrite);
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public string SaveAsVirtual(string newVirtualFilePath)
			{
			try
			{
				if (this.List.Count < 1)
				{
					return "";
				}
				return ((FormElement)(this.List[0])).SaveAsVirtual(newVirtualFilePath);
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public string Save(string directoryPath, bool overwrite)
		{
			try
			{
				if (this.List.Count < 1)
				{
					return "";
				}
				return ((FormElement)(this.List[0])).Save(directoryPath, overwrite);
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public string Save(string directoryPath)
			{
			try
			{
				if (this.List.Count < 1)
				{
					return "";
				}
				return ((FormElement)(this.List[0])).Save(directoryPath);
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public string Save(bool overwrite)
		{
			try
			{
				if (this.List.Count < 1)
				{
					return "";
				}
				return ((FormElement)(this.List[0])).Save(overwrite);
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public string Save()
		{
			try
			{
				if (this.List.Count < 1)
				{
					return "";
				}
				return ((FormElement)(this.List[0])).Save();
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public string SaveVirtual(string virtualDirectoryPath, bool overwrite)
		{
			try
			{
				if (this.List.Count < 1)
				{
					return "";
				}
				return ((FormElement)(this.List[0])).SaveVirtual(virtualDirectoryPath, overwrite);
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public string SaveVirtual(string virtualDirectoryPath)
			{
			try
			{
				if (this.List.Count < 1)
				{
					return "";
				}
				return ((FormElement)(this.List[0])).SaveVirtual(virtualDirectoryPath);
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public byte[] SaveAsBlob()
		{
			try
			{
				if (this.List.Count > 0)
				{
					return ((FormElement)(this.List[0])).SaveAsBlob();
				}
				return null;
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		////////////////////////////////////////////
		// Private Member Variables
		////////////////////////////////////////////
		private FormElement m_dummyElement;
		/// <summary>
		/// Read by FormElementMultiCollection to find this collection; it stays empty until the
		/// first Add.
		/// </summary>
		private string m_key;
	}
}
