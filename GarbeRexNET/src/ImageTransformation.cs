/*
 * Builds a new bitmap from a source image by resizing in pixels or percent, fitting into a frame
 * with alignment, rotating by any angle onto a canvas that holds the rotated corners, flipping
 * with a RotateFlipType, or cropping. The methods are static and share no state. Flip copies the
 * source with the Bitmap constructor, while the others draw it onto a canvas from
 * ImageObject.CreateBlankBitmapFromSource through a rectangle mapping or a Graphics transform.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace GarbeRex.NET
{
	/// <summary>
	/// 이미지 변형 처리를 수행합니다.
	/// </summary>
	class ImageTransformation
	{
		public static Image Resize(Image source, Size outputSize, ImageResizeUnit rsunit,
			bool isPreserveAspectRatio, bool useAntialiasing)
		{
			double dstWidth = outputSize.Width;
			double dstHeight = outputSize.Height;

			// Percent sides scale the source, and a zero side is derived from the other: 50x0 on a
			// 400x300 source gives 200x150 when preserving aspect ratio, else 200x300. Zero on
			// both sides keeps the source size.
			if (rsunit == ImageResizeUnit.Percentage)
			{
				if (outputSize.Width > 0 && outputSize.Height > 0)
				{
					dstWidth = source.Width * (double)outputSize.Width / 100.0;
					dstHeight = source.Height * (double)outputSize.Height / 100.0;
				}
				else if (outputSize.Width > 0 && outputSize.Height == 0)
				{
					dstWidth = source.Width * (double)outputSize.Width / 100.0;
					dstHeight = isPreserveAspectRatio ?
						dstWidth * source.Height / source.Width : source.Height;
				}
				else if(outputSize.Height > 0 && outputSize.Width == 0)
				{
					dstHeight = source.Height * (double)outputSize.Height / 100.0;
					dstWidth = isPreserveAspectRatio ?
						dstHeight * source.Width / source.Height : source.Width;
				}
				else if (outputSize.Width == 0 && outputSize.Height == 0)
				{
					dstWidth = source.Width;
					dstHeight = source.Height;
				}
			}
			else
			{
				// In pixels a zero side is derived the same way, so 200x0 on 400x300 gives
				// 200x150; two given sides are used as they are, whatever isPreserveAspectRatio
				// says.
				if (outputSize.Width > 0 && outputSize.Height == 0)
				{
					dstHeight = isPreserveAspectRatio ?
						outputSize.Width / (double)source.Width * source.Height : source.Height;
				}
				else if (outputSize.Height > 0 && outputSize.Width == 0)
				{
					dstWidth = isPreserveAspectRatio ?
						outputSize.Height / (double)source.Height * source.Width : source.Width;
				}
				else if (outputSize.Width == 0 && outputSize.Height == 0)
				{
					dstWidth = source.Width;
					dstHeight = source.Height;
				}
			}

			// Sizes are truncated, and a side that truncates to zero becomes 1, so 0.6 by 40.9
			// gives a 1x40 bitmap.
			int cx = (int)dstWidth == 0 ? 1 : (int)dstWidth;
			int cy = (int)dstHeight == 0 ? 1 : (int)dstHeight;

			Bitmap dstBitmap = ImageObject.CreateBlankBitmapFromSource(cx, cy,
				PixelFormat.Format32bppArgb, source.HorizontalResolution, source.VerticalResolution);

			using (Graphics g = Graphics.FromImage(dstBitmap))
			{
				if (useAntialiasing)
				{
					g.SmoothingMode = SmoothingMode.AntiAlias;
					g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				}
				g.DrawImage(source, 0, 0, dstBitmap.Width, dstBitmap.Height);
				g.SmoothingMode = SmoothingMode.Default;
			}

			return dstBitmap;
		}

		public static Image Fit(Image source, Size frameSize, ImageFitOption fit,
			ImageHorizontalAlignment halign, ImageVerticalAlignment valign,
			Color backgroundColor, bool useAntialiasing)
		{
			int cx = frameSize.Width;
			int cy = frameSize.Height;
			double widthRatio = 0.0;
			double heightRatio = 0.0;
			double dominantRatio = 0.0;
			Rectangle sourceRec = Rectangle.Empty;
			Rectangle destineRec = Rectangle.Empty;

			if (0 >= frameSize.Width || 0 >= frameSize.Height)
			{
				throw new GarbeRexException("[DEXTNET.ImageResizer.Fit] Thumbnail scaling value(width, height) " +
					"should be positive number.");
			}

			// Ratios are source over frame: 800x600 in a 200x200 frame gives 4 and 3. Dividing by
			// the larger ratio fits the image inside the frame; dividing by the smaller covers it.
			widthRatio = (double)source.Width / frameSize.Width;
			heightRatio = (double)source.Height / frameSize.Height;

			switch (fit)
			{
				// Uniform never enlarges: a source that already fits is drawn 1:1. In both
				// branches the output shrinks to the drawn size, so 800x600 yields 200x150 with no
				// padding or alignment.
				case ImageFitOption.Uniform:
					if (source.Width <= frameSize.Width && source.Height <= frameSize.Height)
					{
						sourceRec = new Rectangle(0, 0, source.Width, source.Height);
						destineRec = sourceRec;
						frameSize.Width = source.Width;
						frameSize.Height = source.Height;
					}
					else
					{
						dominantRatio = widthRatio >= heightRatio ? widthRatio : heightRatio;
						cx = dominantRatio == 0 ? frameSize.Width : (int)(source.Width / dominantRatio);
						cy = dominantRatio == 0 ? frameSize.Height : (int)(source.Height / dominantRatio);
						cx = cx == 0 ? 1 : cx;
						cy = cy == 0 ? 1 : cy;
						// A side one pixel off the frame is snapped to it, so a truncated result
						// such as 199 for 200 leaves no gap.
						cx = Math.Abs(cx - frameSize.Width) == 1 ? frameSize.Width : cx;
						cy = Math.Abs(cy - frameSize.Height) == 1 ? frameSize.Height : cy;
						sourceRec = new Rectangle(0, 0, source.Width, source.Height);
						destineRec = new Rectangle(0, 0, cx, cy);
						frameSize.Width = cx;
						frameSize.Height = cy;
					}
					break;
				// UniformToFit keeps the whole frame: 800x600 becomes 200x150, and Middle offsets
				// it by -((150 - 200) / 2) = 25, leaving 25-pixel bands of background above and
				// below.
				case ImageFitOption.UniformToFit:
					dominantRatio = widthRatio >= heightRatio ? widthRatio : heightRatio;
					cx = dominantRatio == 0 ? frameSize.Width : (int)(source.Width / dominantRatio);
					cy = dominantRatio == 0 ? frameSize.Height : (int)(source.Height / dominantRatio);
					cx = cx == 0 ? 1 : cx;
					cy = cy == 0 ? 1 : cy;
					cx = Math.Abs(cx - frameSize.Width) == 1 ? frameSize.Width : cx;
					cy = Math.Abs(cy - frameSize.Height) == 1 ? frameSize.Height : cy;
					sourceRec = new Rectangle(0, 0, source.Width, source.Height);
					destineRec = new Rectangle(0, 0, cx, cy);

					switch (halign)
					{
						case ImageHorizontalAlignment.Left:
							destineRec.Offset(0, 0);
							break;
						case ImageHorizontalAlignment.Center:
							destineRec.Offset(-((cx - frameSize.Width) / 2), 0);
							break;
						case ImageHorizontalAlignment.Right:
							destineRec.Offset(-(cx - frameSize.Width), 0);
							break;
					}

					switch (valign)
					{
						case ImageVerticalAlignment.Top:
							destineRec.Offset(0, 0);
							break;
						case ImageVerticalAlignment.Middle:
							destineRec.Offset(0, -((cy - frameSize.Height) / 2));
							break;
						case ImageVerticalAlignment.Bottom:
							destineRec.Offset(0, -(cy - frameSize.Height));
							break;
					}
					break;
				case ImageFitOption.UniformToFill:
					// UniformToFill divides by the smaller ratio so the frame is covered: 800x600
					// becomes 266x200, and Center shifts it by -((266 - 200) / 2) = -33, clipping
					// 33 pixels on the left and 33 on the right.
					dominantRatio = widthRatio >= heightRatio ? heightRatio : widthRatio;
					cx = dominantRatio == 0 ? frameSize.Width : (int)(source.Width / dominantRatio);
					cy = dominantRatio == 0 ? frameSize.Height : (int)(source.Height / dominantRatio);
					cx = cx == 0 ? 1 : cx;
					cy = cy == 0 ? 1 : cy;
					cx = Math.Abs(cx - frameSize.Width) == 1 ? frameSize.Width : cx;
					cy = Math.Abs(cy - frameSize.Height) == 1 ? frameSize.Height : cy;
					sourceRec = new Rectangle(0, 0, source.Width, source.Height);
					destineRec = new Rectangle(0, 0, cx, cy);

					switch (halign)
					{
						case ImageHorizontalAlignment.Left:
							destineRec.Offset(0, 0);
							break;
						case ImageHorizontalAlignment.Center:
							destineRec.Offset(-((cx - frameSize.Width) / 2), 0);
							break;
						case ImageHorizontalAlignment.Right:
							destineRec.Offset(-(cx - frameSize.Width), 0);
							break;
					}

					switch (valign)
					{
						case ImageVerticalAlignment.Top:
							destineRec.Offset(0, 0);
							break;
						case ImageVerticalAlignment.Middle:
							destineRec.Offset(0, -((cy - frameSize.Height) / 2));
							break;
						case ImageVerticalAlignment.Bottom:
							destineRec.Offset(0, -(cy - frameSize.Height));
							break;
					}
					break;
			}

			Bitmap bitmapImage = ImageObject.CreateBlankBitmapFromSource(frameSize.Width, frameSize.Height,
				PixelFormat.Format32bppArgb, source.HorizontalResolution, source.VerticalResolution);

			using (Graphics graphics = Graphics.FromImage(bitmapImage))
			{
				// Only UniformToFit paints backgroundColor; the other two modes draw over the
				// whole canvas.
				if (fit == ImageFitOption.UniformToFit)
				{
					using (Brush brush = new SolidBrush(backgroundColor))
					{
						graphics.FillRectangle(brush, 0, 0, frameSize.Width, frameSize.Height);
					}
				}

				if (useAntialiasing)
				{
					graphics.SmoothingMode = SmoothingMode.AntiAlias;
					graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
				}

				graphics.DrawImage(source, destineRec, sourceRec, GraphicsUnit.Pixel);
				graphics.SmoothingMode = SmoothingMode.Default;
			}

			return bitmapImage;
		}

		public static Image Rotate(Image source, double degree, Color backgroundColor)
		{
			int srcWidth = source.Width,
				srcHeight = source.Height;
			int destWidth = 0,
				destHeight = 0;
			double left = 0.0,
				right = 0.0,
				top = 0.0,
				bottom = 0.0;

			Point[] vPoints = new Point[] {
				new Point(0, 0), new Point(srcWidth, 0),
				new Point(srcWidth, srcHeight), new Point(0, srcHeight) };
			double radians = degree * Math.PI / 180.0;
			double x1 = 0.0,
				y1 = 0.0;

			// Each corner is rotated about the origin and rounded, and the bounding box is tracked
			// from 0, which is where corner (0,0) maps. For example, 100x50 at 90 degrees spans x
			// from -50 to 0 and y from 0 to 100, giving a 50x100 canvas.
			for (int i = 0; i < vPoints.Length; i++)
			{
				x1 = Math.Round(vPoints[i].X * Math.Cos(radians) -
					vPoints[i].Y * Math.Sin(radians));
				y1 = Math.Round(vPoints[i].X * Math.Sin(radians) +
					vPoints[i].Y * Math.Cos(radians));
				if (x1 < left)
				{
					left = x1;
				}
				if (x1 > right)
				{
					right = x1;
				}
				if (y1 < top)
				{
					top = y1;
				}
				if (y1 > bottom)
				{
					bottom = y1;
				}
			}

			destWidth = (int)(right - left);
			destHeight = (int)(bottom - top);

			Bitmap bitmapImage = ImageObject.CreateBlankBitmapFromSource(source, destWidth, destHeight);

			using (Graphics graphics = Graphics.FromImage(bitmapImage))
			{
				graphics.Clear(backgroundColor);
				// The translation is appended after the rotation, moving the rotated image by
				// (-left, -top), here (50, 0), so its bounding box starts at the canvas origin;
				// prepending it would shift the image before rotating.
				graphics.RotateTransform((float)degree);
				graphics.TranslateTransform(-(float)left, -(float)top, MatrixOrder.Append);
				graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
				graphics.DrawImage(source, 0.0f, 0.0f);
			}

			return bitmapImage;
		}

		public static Image Flip(Image source, RotateFlipType method)
		{
			// The copy gets the source's resolution and is flipped in place, so the source itself
			// is not changed.
			Bitmap bitmapImage = new Bitmap(source, source.Width, source.Height);
			bitmapImage.SetResolution(source.HorizontalResolution, source.VerticalResolution);
			bitmapImage.RotateFlip(method);

			return bitmapImage;
		}

		public static Image Crop(Image source, Rectangle bound)
		{
			// The canvas is the size of bound, and the bound area of the source is drawn at its
			// origin 1:1; parts of bound lying outside the source add nothing.
			Bitmap bitmapImage = ImageObject.CreateBlankBitmapFromSource(source, bound.Width, bound.Height);

			using (Graphics g = Graphics.FromImage(bitmapImage))
			{
				g.DrawImage(source, new Rectangle(0, 0, bound.Width, bound.Height),
					bound, GraphicsUnit.Pixel);
			}
			return bitmapImage;
		}
	}
}
