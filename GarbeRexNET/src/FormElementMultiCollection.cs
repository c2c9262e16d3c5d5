/*
 * Keeps one FormElementCollection per form field, keyed by the lowercased field name. Add builds a
 * new single-element collection and rejects a key that is already present. The string indexer
 * finds a collection by a case-insensitive linear scan. Both indexers fall back to one shared,
 * empty placeholder collection instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GarbeRex.NET
{
	//////////////////////////////////////////////////////////////////
	//
	// FormElementMultiCollection Class
	//
	// This class represents a collection of related FormElementCollection
	// objects The key is the name of the element.
	//
	//////////////////////////////////////////////////////////////////

	[GuidAttribute("45BC5EA9-E28F-4cef-8685-74674F086AB9")]
	[ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
	public class FormElementMultiCollection : CollectionBase
	{
		internal FormElementMultiCollection()
		{
			m_dummyElementCollection = new FormElementCollection();
		}

		internal void Add(FileUpload fileUploadObject, bool isFileElement, string name,
			string value, string mimeType, string filePath, string fileName,
			int fileLength, string imageFormat, int imageWidth, int imageHeight, string tempFilePath, string key)
		{
			// Lowercasing before the duplicate check makes "Photo" and "photo" collide, so the
			// second Add throws.
			key = key.ToLower();
			
			foreach (FormElementCollection myList in this.List)
			{
				if (myList.Key == key)
				{
					throw new ArgumentException("The key value '" + key + "' is already existed in this collection");
				}
			}

			FormElementCollection col = new FormElementCollection();
			col.Add(fileUploadObject, isFileElement, name, value, mimeType, filePath, fileName,
				fileLength, imageFormat, imageWidth, imageHeight, tempFilePath, key);
			this.List.Add(col);
		}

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
		public FormElementCollection this[int index]
		{
			get
			{
				// A bad position such as -1 or Count returns the placeholder, whose properties
				// give "" and -1.
				try
				{
					return (FormElementCollection)(this.List[index]);
				}
				catch (Exception)
				{
					return m_dummyElementCollection;
				}
			}
		}

		public FormElementCollection this[string key]
		{
			get
			{
				key = key.ToLower();
				
				foreach (FormElementCollection myList in this.List)
				{
					if (myList.Key == key)
					{
						return myList;
					}
				}
				// Every miss returns the same placeholder instance, so callers can read properties
				// without a null check.
				return m_dummyElementCollection;
			}
		}

		////////////////////////////////////////////
		// Private Member Variables
		////////////////////////////////////////////
		private FormElementCollection m_dummyElementCollection;
	}
}
