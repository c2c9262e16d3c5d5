using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace GarbeRex.NET
{
	/// <summary>
	/// The <c>ImageObject</c> is a class which is provide some image manupulation apis.
	/// </summary>
	internal static class ImageObject
	{
		private const PixelFormat Format32bppCmyk	= (PixelFormat)0x200F;

		private static PixelFormat RefinePixelFormat(PixelFormat pixelFormat)
		{
			if( !Enum.IsDefined(typeof(PixelFormat), pixelFormat) && pixelFormat == Format32bppCmyk )
			{
				pixelFormat		= PixelFormat.Format32bppArgb;
			}
			
			return pixelFormat;
		}


		/// <summary>
		/// Create a new Bitmap instance. It will has same with source image's properties.
		/// </summary>
		/// <param name="width">A width.</param>
		/// <param name="height">A height.</param>
		/// <param name="pixelFormat">A pixel format. It should be named to PixelFormat class's constant value.</param>
		/// <param name="resolX">Horizontal Resolution.</param>
		/// <param name="resolY">Vertical Resolution.</param>
		/// <returns>A new empty Bitmap instance.</returns>
		public static Bitmap CreateBlankBitmapFromSource(int width, int height, PixelFormat pixelFormat, float resolX, float resolY)
		{
			Bitmap			retVal			= new Bitmap(width, height, RefinePixelFormat(pixelFormat));

			if( resolX > 0 && resolY > 0 )
			{
				retVal.SetResolution(resolX, resolY);
			}

			return retVal;
		}

		/// <summary>
		/// Create a new Bitmap instance. It will has same with source image's properties.
		/// </summary>
		/// <param name="source">A source image instance.</param>
		/// <returns>A new empty Bitmap instance.</returns>
		public static Bitmap CreateBlankBitmapFromSource(Image source)
		{
			return CreateBlankBitmapFromSource(source.Width, source.Height, source.PixelFormat,  source.HorizontalResolution, source.VerticalResolution);
		}

		/// <summary>
		/// Create a new Bitmap instance. It will has same with source image's properties.
		/// </summary>
		/// <param name="source">A source image instance.</param>
		/// <param name="width">A width.</param>
		/// <param name="height">A height.</param>
		/// <returns>A new empty Bitmap instance.</returns>
		public static Bitmap CreateBlankBitmapFromSource(Image source, int width, int height)
		{
			return CreateBlankBitmapFromSource(width, height, source.PixelFormat,  source.HorizontalResolution, source.VerticalResolution);
		}

		/// <summary>
		/// Create a new Bitmap instance. It will has same with source image's properties.
		/// </summary>
		/// <param name="width">A width.</param>
		/// <param name="height">A height.</param>
		/// <param name="pixelFormat">A pixel format. It should be named to PixelFormat class's constant value.</param>
		/// <returns>A new empty Bitmap instance.</returns>
		public static Bitmap CreateBlankBitmapFromSource(int width, int height, PixelFormat pixelFormat)
		{
			return CreateBlankBitmapFromSource(width, height, pixelFormat, 0, 0);
		}
	}
}
