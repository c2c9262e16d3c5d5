using System.Collections.Generic;
using System.Drawing.Imaging;

namespace GarbeRex.NET
{
	/// <summary>
	/// Metadata class is a wrapper to access PropertyItem class through id keys.
	/// </summary>
	public class Metadata
	{
		private Dictionary<ImageMetaDataPropertyTagIds, PropertyItem> _items;
		private List<ImageMetaDataPropertyTagIds> _keys;

		/// <summary>
		/// <c>Metadata</c> is a default constructor.
		/// </summary>
		public Metadata()
		{
			this._items		= new Dictionary<ImageMetaDataPropertyTagIds, PropertyItem>();
			this._keys		= new List<ImageMetaDataPropertyTagIds>();
		}
		/// <summary>
		/// <c>Metadata</c> is a constructor.
		/// </summary>
		/// <param name="count">An initial capacity.</param>
		public Metadata(int count)
		{
			this._items		= new Dictionary<ImageMetaDataPropertyTagIds, PropertyItem>(count);
			this._keys		= new List<ImageMetaDataPropertyTagIds>(count);
		}

		/// <summary>
		/// <c>TagIds</c> is a list of ImageMetaDataPropertyTagIds which is exists.
		/// </summary>
		public List<ImageMetaDataPropertyTagIds> TagIds { get { return this._keys; } }

		/// <summary>
		/// <c>AddTag</c> is a function to add a PropertyItem with id.
		/// </summary>
		/// <param name="id">A key which is used to hash PropertyItem.</param>
		/// <param name="value">A PropertyItem instance.</param>
		internal void AddTag(ImageMetaDataPropertyTagIds id, PropertyItem value)
		{
			if( this._items.ContainsKey(id) )
			{
				this._items[id]		= value;
			}
			else
			{
				this._items.Add(id, value);
				this._keys.Add(id);
			}
		}

		/// <summary>
		/// <c>GetTagValue</c> is a function to query a meta data with id and returns byte data.
		/// </summary>
		/// <param name="id">A key which is assigned to the data.</param>
		/// <returns>byte[]</returns>
		public byte[] GetTagValue(ImageMetaDataPropertyTagIds id)
		{
			if( !this._items.ContainsKey(id) )
			{
				return null;
			}

			return this._items[id].Value;
		}

		/// <summary>
		/// <c>GetTagString</c> is a function to query a meta data with id and returns string data.
		/// </summary>
		/// <param name="id">A key which is assigned to the data.</param>
		/// <returns>string</returns>
		public string GetTagString(ImageMetaDataPropertyTagIds id)
		{
			if( this._items.ContainsKey(id) )
			{
				return ImageMetaData.GetTagValue(this._items[id]);
			}

			return string.Empty;
		}
		/// <summary>
		/// <c>Clear</c> is a function to remove all meta datas.
		/// </summary>
		public void Clear()
		{
			this._items.Clear();
			this._keys.Clear();
		}
	}
}
