using System;
using System.Text;

namespace GarbeRex.NET
{
	/// <summary>
	/// <c>FileSignatureSegment</c> is a data structure used to store signature data and infos.
	/// </summary>
	internal class FileSignatureSegment
	{

		/// <summary>
		/// <c>FileSignatureSegment</c> is a default constructor.
		/// </summary>
		public FileSignatureSegment()
		{
		}

		/// <summary>
		/// <c>FileSignatureSegment</c> is a constructor with merge a file extension and segment parameters.
		/// </summary>
		/// <param name="extension">A file extension.</param>
		/// <param name="isChecked">Whether the signature data should be compared or not.</param>
		/// <param name="method">Which mode comparing method uses. ${FileSignatureMethod}</param>
		/// <param name="offset">An offset for a comparing target data.</param>
		/// <param name="length">A size of comparing data. It must be equal tion hexes and masks fields.</param>
		/// <param name="hexes">A comparing target data.</param>
		/// <param name="masks">A mask applied when using method 2(MASK).</param>
		public FileSignatureSegment (String extension, bool isChecked, Int32 method, Int64 offset, Int32 length, byte[] hexes, byte[] masks = null)
		{
			this.Extension		= extension;
			this.IsChecked		= isChecked;
			this.Method			= method;
			this.Offset			= offset;
			this.Hexes			= hexes;
			this.Length			= length;
			this.Masks			= masks;
		}

		/// <summary>
		/// <c>Extension</c> referes the file extension.
		/// </summary>
		public String Extension				{ get; set; }
		/// <summary>
		/// <c>IsChecked</c> referes whether the signature data should be compared or not. If it's true then the data will be compared.
		/// </summary>
		public bool IsChecked				{ get; set; }
		/// <summary>
		/// <c>Method</c> refers which mode comparing methods uses. [1 - Straight Comparing, 2 - Straight Comparing with Mask data, 3 - Reverse Comparing.
		/// The hexs data will be compared with file's CAU(current access offset).
		/// </summary>
		public Int32 Method					{ get; set; }
		/// <summary>
		/// <c>Offset</c> refers an offset for a comparing target data when using method 1 and 2 (Mask or Straghit comparing).
		/// </summary>
		public Int64 Offset					{ get; set; }
		/// <summary>
		/// <c>Length</c> refers a size of hexes and masks data.
		/// </summary>
		public Int32 Length					{ get; set; }
		/// <summary>
		/// <c>Hexes</c> refers a comparing target data.
		/// </summary>
		public byte[] Hexes					{ get; set; }
		/// <summary>
		/// <c>Masks</c> refers a mask applied when using method 2(MASK). It must be equal of hexes array size.
		/// </summary>
		public byte[] Masks					{ get; set; }
		/// <summary>
		/// <c>AutoMasking</c> ensures that the masks is not empty when someone set mask as null expecting that
		/// all signature data is matched(e.g. Comparing hexes(CAFEBABE) with mask(FFFFFFFF) that's same CAFEBABE).
		/// </summary>
		public void AutoMasking()
		{
			if( this.Masks == null && this.Hexes != null )
			{
				this.Masks		= new byte[this.Hexes.Length];
				for( int step = 0 ; step < this.Masks.Length ; step ++ )
				{
					this.Masks[step]		= 0xFF;
				}
			}
		}
		/// <summary>
		/// <c>ToString</c> override the default function to show the informations easily.
		/// </summary>
		/// <returns>string</returns>
		public override String ToString()
		{
			StringBuilder hexes			= new StringBuilder();
			StringBuilder masks			= new StringBuilder();

			for( int step = 0 ; step < this.Length ; step ++ )
			{
				hexes.AppendFormat("{0} ", this.Hexes[step].ToString("X"));
				if( this.Masks != null )
				{
					masks.AppendFormat("{0} ", this.Masks[step].ToString("X"));
				}
			}

			return String.Format("{0}|\t{1}|\t{2}|\t{3}|\t{4}|\t{5}|\t{6}", this.Extension, this.IsChecked, this.Method, this.Offset.ToString("X"), this.Length, hexes.ToString(), masks.ToString());
		}
	}
}
