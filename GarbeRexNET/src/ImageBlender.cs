/*
 * Composites a layer onto a copy of a base image and returns the new bitmap to the caller; the
 * inputs are only read. The layer is either another image, placed once or tiled, or a string,
 * drawn once or tiled. Each method draws the base at the origin of a canvas from
 * ImageObject.CreateBlankBitmapFromSource, then draws the layer over it, with opacity applied
 * through a color matrix or a brush alpha.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace GarbeRex.NET
{
	/// <summary>
	/// 주어진 옵션에 맞게 이미지 블렌딩 작업을 수행합니다.
	/// </summary>
	static class ImageBlender
	{
		public static Image BlendLayer(Image source1, Image source2, Point position, float opacity)
		{
			Bitmap bitmapImage = null;
			Graphics graphics = null;
			ImageAttributes imageAttribute = null;
			ColorMap[] remapColorMatrix = new ColorMap[1];
			ColorMatrix transColorMatrix = null;
			remapColorMatrix[0] = new ColorMap();
			// Exact opaque green (255, 0, 255, 0) in the overlay becomes fully transparent, so
			// such pixels act as a cut-out key.
			remapColorMatrix[0].OldColor = Color.FromArgb(255, 0, 255, 0);
			remapColorMatrix[0].NewColor = Color.FromArgb(0, 0, 0, 0);

			bitmapImage = ImageObject.CreateBlankBitmapFromSource(source1);

			using (graphics = Graphics.FromImage(bitmapImage))
			{
				// 이미지1 그리기
				graphics.DrawImage(source1, new Point(0, 0));

				// 이미지2 그리기
				using (imageAttribute = new ImageAttributes())
				{
					// 옵션으로 리맵 테이블을 설정합니다.
					imageAttribute.SetRemapTable(remapColorMatrix, ColorAdjustType.Bitmap);
					// 옵션으로 컬러 매트릭스를 설정합니다.
					transColorMatrix = new ColorMatrix(
						new float[][] {
							new float[] {1.0F,			0.0F,			0.0F,			0.0F,			0.0F},	// R
							new float[] {0.0F,			1.0F,			0.0F,			0.0F,			0.0F},	// G
							new float[] {0.0F,			0.0F,			1.0F,			0.0F,			0.0F},	// B
							new float[] {0.0F,			0.0F,			0.0F,			opacity,	0.0F},	// A
							new float[] {0.0F,			0.0F,			0.0F,			0.0F,			1.0F}	// translation
						});
					// Only the alpha term is scaled, so opacity 0.5 halves each overlay pixel's
					// alpha and leaves its color unchanged.
					imageAttribute.SetColorMatrix(transColorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

					// A negative coordinate counts from the far edge: a base 800 wide, an overlay
					// 200 wide and X = -10 give left = 800 - 200 - 10 = 590, leaving 10 pixels to
					// the right.
					int left = position.X < 0 ? source1.Width - source2.Width + position.X : position.X;
					int top = position.Y < 0 ? source1.Height - source2.Height + position.Y : position.Y;

					graphics.DrawImage(source2,
						new Rectangle(left, top, source2.Width, source2.Height),
						0, 0, source2.Width, source2.Height,
						GraphicsUnit.Pixel, imageAttribute);
				}
			}
			return bitmapImage;
		}

		public static Image BlendLayer(Image source, string text, Font font, Color color, Point position, float opacity)
		{
			Bitmap bitmapImage = null;
			Graphics graphics = null;

			bitmapImage = ImageObject.CreateBlankBitmapFromSource(source);

			using (graphics = Graphics.FromImage(bitmapImage))
			{
				// 이미지1 그리기
				graphics.DrawImage(source, new Point(0, 0));

				// 이미지2 그리기
				using (SolidBrush transSolidBrush = new SolidBrush(Color.FromArgb(
					Convert.ToInt32(Math.Round(opacity * 255d, 0)), color)))
				{
					// Brush alpha is opacity times 255, rounded to even, so 0.5 gives 128; opacity
					// outside 0 to 1 yields an alpha that Color.FromArgb rejects. Negative
					// positions are not mirrored here.
					graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
					graphics.DrawString(text, font, transSolidBrush, new PointF((float)position.X, (float)position.Y));
					graphics.TextRenderingHint = TextRenderingHint.SystemDefault;
				}
			}
			return bitmapImage;
		}

		public static Image BlendPattern(Image source1, Image source2, float threshold, float opacity)
		{
			Bitmap bitmapImage = null;
			Graphics graphics = null;
			ImageAttributes imageAttribute = null;
			ColorMap[] remapColorMatrix = new ColorMap[1];
			ColorMatrix transColorMatrix = null;

			remapColorMatrix[0] = new ColorMap();
			remapColorMatrix[0].OldColor = Color.FromArgb(255, 0, 255, 0);
			remapColorMatrix[0].NewColor = Color.FromArgb(0, 0, 0, 0);

			bitmapImage = ImageObject.CreateBlankBitmapFromSource(source1);

			using (graphics = Graphics.FromImage(bitmapImage))
			{
				// 이미지1 그리기
				graphics.DrawImage(source1, new Point(0, 0));

				// 이미지2 그리기
				using (imageAttribute = new ImageAttributes())
				{
					// 옵션으로 리맵 테이블을 설정합니다.
					imageAttribute.SetRemapTable(remapColorMatrix, ColorAdjustType.Bitmap);
					// 옵션으로 컬러 매트릭스를 설정합니다.
					transColorMatrix = new ColorMatrix(
						new float[][] {
							new float[] {1.0F,			0.0F,			0.0F,			0.0F,			0.0F},	// R
							new float[] {0.0F,			1.0F,			0.0F,			0.0F,			0.0F},	// G
							new float[] {0.0F,			0.0F,			1.0F,			0.0F,			0.0F},	// B
							new float[] {0.0F,			0.0F,			0.0F,			opacity,	0.0F},	// A
							new float[] {0.0F,			0.0F,			0.0F,			0.0F,			1.0F}	// translation
						});
					imageAttribute.SetColorMatrix(transColorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

					using (TextureBrush brush = new TextureBrush(source2,
						new Rectangle(0, 0, source2.Width, source2.Height), imageAttribute))
					{
						// threshold scales each tile, so 0.5 repeats the overlay at half size,
						// tiled from the base's origin across its full area.
						brush.ScaleTransform(threshold, threshold);
						brush.WrapMode = WrapMode.Tile;
						graphics.FillRectangle(brush, 0, 0, source1.Width, source1.Height);
					}
				}
			}
			return bitmapImage;
		}

		public static Image BlendPattern(Image source, string text, Font font, Color color, float threshold, float opacity)
		{

			Bitmap bitmapImage = null;
			Graphics graphics = null;

			bitmapImage = ImageObject.CreateBlankBitmapFromSource(source);

			using (graphics = Graphics.FromImage(bitmapImage))
			{
				// 이미지1 그리기
				graphics.DrawImage(source, new Point(0, 0));

				// 이미지2(텍스트) 중간 그림 그리기
				SizeF textSize = graphics.MeasureString(text, font);
				// The tile is the text height times threshold tall, and the text width plus the
				// height difference wide: text 100x20 gives a 120x40 tile at threshold 2 and a
				// 110x10 tile at 0.5. A threshold that truncates a side to zero makes Bitmap
				// throw.
				int tile1Height = (int)((float)textSize.Height * threshold);
				int tile1Width = (int)(Math.Abs(tile1Height - textSize.Height) + textSize.Width);

				using (Bitmap tile1 = new Bitmap(tile1Width, tile1Height))
				{
					using (Graphics graphics1 = Graphics.FromImage(tile1))
					{
						// 텍스트 그리기
						using (SolidBrush transSolidBrush = new SolidBrush(Color.FromArgb(
							Convert.ToInt32(Math.Round(opacity * 255d, 0)), color)))
						{
							using (StringFormat strFormat = new StringFormat())
							{
								strFormat.Alignment = StringAlignment.Center;
								strFormat.LineAlignment = StringAlignment.Center;

								graphics1.TextRenderingHint = TextRenderingHint.AntiAlias;
								// The centre point uses integer division before the cast, so a
								// 121-wide tile centres at 60; text larger than the tile is
								// clipped.
								graphics1.DrawString(text, font, transSolidBrush,
									new PointF((float)(tile1Width / 2), (float)(tile1Height / 2)), strFormat);
								graphics1.TextRenderingHint = TextRenderingHint.SystemDefault;
							}
						}
					}

					// No image attributes here: opacity comes only from the brush alpha, and the
					// tile's untouched transparent background lets the base show between repeats.
					using (TextureBrush brush = new TextureBrush(tile1,
						new Rectangle(0, 0, tile1Width, tile1Height)))
					{
						brush.WrapMode = WrapMode.Tile;
						graphics.FillRectangle(brush, 0, 0, source.Width, source.Height);
					}
				}

			}
			return bitmapImage;
		}
	}
}
