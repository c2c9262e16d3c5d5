using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using GarbeRex.NET;
using Xunit;

namespace GarbeRexNET.Tests
{
    public class ImageTests
    {
        /// <summary>
        /// A width x height image, blue with a red left half.
        /// </summary>
        static Bitmap Draw(int width = 200, int height = 100)
        {
            var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.Blue);
                g.FillRectangle(Brushes.Red, 0, 0, width / 2, height);
            }
            return bitmap;
        }

        static byte[] Png(int width = 200, int height = 100)
        {
            using (Bitmap bitmap = Draw(width, height))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// A JPEG file of Draw() whose EXIF block holds the given tags, each (id, type, value).
        /// </summary>
        static string JpegWithTags(params Tuple<ImageMetaDataPropertyTagIds, ImageMetaDataPropertyTagType, byte[]>[] tags)
        {
            var tiff = new MemoryStream();
            var w = new BinaryWriter(tiff);
            w.Write(Encoding.ASCII.GetBytes("II*\0"));
            w.Write(8);
            w.Write((short)tags.Length);
            int data = 8 + 2 + tags.Length * 12 + 4;
            foreach (var tag in tags)
            {
                w.Write((short)tag.Item1);
                w.Write((short)tag.Item2);
                w.Write(tag.Item2 == ImageMetaDataPropertyTagType.SHORT ? tag.Item3.Length / 2 : tag.Item3.Length);
                if (tag.Item3.Length <= 4)
                    w.Write(tag.Item3.Concat(new byte[4 - tag.Item3.Length]).ToArray());
                else
                {
                    w.Write(data);
                    data += tag.Item3.Length;
                }
            }
            w.Write(0);
            foreach (var tag in tags.Where(t => t.Item3.Length > 4))
                w.Write(tag.Item3);
            byte[] exif = Encoding.ASCII.GetBytes("Exif\0\0").Concat(tiff.ToArray()).ToArray();
            byte[] jpeg;
            using (Bitmap bitmap = Draw())
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Jpeg);
                jpeg = stream.ToArray();
            }
            byte[] app1 = new byte[] { 0xFF, 0xE1, (byte)((exif.Length + 2) >> 8), (byte)(exif.Length + 2) }.Concat(exif).ToArray();
            // After SOI and the 18-byte JFIF segment.
            string path = Path.Combine(Path.GetTempPath(), UniqueName() + ".jpg");
            File.WriteAllBytes(path, jpeg.Take(20).Concat(app1).Concat(jpeg.Skip(20)).ToArray());
            return path;
        }

        static void AssertImage(string path, ImageFormat format, int width, int height)
        {
            using (Image image = Image.FromStream(new MemoryStream(File.ReadAllBytes(path))))
            {
                Assert.Equal(format.Guid, image.RawFormat.Guid);
                Assert.Equal(new Size(width, height), image.Size);
            }
        }

        static string Value(Reply reply, string label)
        {
            Assert.True(reply.Status == 200, reply.Text);
            return WebUtility.HtmlDecode(Regex.Match(reply.Text, Regex.Escape(label) + " ?:(.*?)<br>").Groups[1].Value);
        }

        /// <summary>
        /// Posts an image named with an ampersand, which the page must show as text.
        /// </summary>
        static Reply PostNamed(string page, string name, byte[] content)
        {
            Reply reply = SiteHost.Start().Post(page, Part.File("file1", name, content, "image/png"));
            Assert.Equal(name, Value(reply, "Original Path (Client)"));
            Assert.DoesNotContain(name, reply.Text);
            return reply;
        }

        static string UniqueName()
        {
            return "pic&" + Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void ConvertImageFormatWritesAJpeg()
        {
            string name = UniqueName();
            Reply reply = PostNamed("ConvertImageFormat/ConvertImageFormat_Process.aspx?use=gartefen", name + ".png", Png());
            AssertImage(Value(reply, "Uploaded Path (Server)"), ImageFormat.Jpeg, 200, 100);
            Assert.EndsWith("Saved File Name :" + WebUtility.HtmlEncode(name) + ".jpg", reply.Text);
        }

        [Fact]
        public void ThumbnailWritesATenthOfTheImage()
        {
            Reply reply = PostNamed("Thumbnail/Thumbnail_Process.aspx?use=gartefen", UniqueName() + ".png", Png());
            AssertImage(Value(reply, "Uploaded Path (Server)"), ImageFormat.Jpeg, 20, 10);
        }

        [Fact]
        public void WaterMarkWritesTheImageAndTheTextMarkedCopies()
        {
            Reply reply = PostNamed("WaterMark/WaterMark_Process.aspx?use=gartefen", UniqueName() + ".png", Png());
            AssertImage(Value(reply, "Image WaterMark Uploaded Path (Server)"), ImageFormat.Jpeg, 200, 100);
            AssertImage(Value(reply, "Text WaterMark Uploaded Path (Server)"), ImageFormat.Jpeg, 200, 100);
        }

        [Fact]
        public void ImageFileInfoShowsTheImageAndSavesIt()
        {
            byte[] png = Png();
            Reply reply = PostNamed("ImageProc/ImageFileInfo/ImageFileInfo_Process.aspx?use=gartefen", UniqueName() + ".png", png);
            Assert.Equal("200", Value(reply, "ImageWidth"));
            Assert.Equal("100", Value(reply, "ImageHeight"));
            Assert.Equal(png, File.ReadAllBytes(Value(reply, "Uploaded Path (Server)")));

            Reply notImage = SiteHost.Start().Post("ImageProc/ImageFileInfo/ImageFileInfo_Process.aspx?use=gartefen", Part.File("file1", "f&ke.png", new byte[] { 1, 2, 3 }));
            Assert.Contains("f&amp;ke.png: Image File Type is mismatch", notImage.Text);
        }

        [Fact]
        public void ResizeKeepsOrIgnoresTheAspectRatioAndTakesPercent()
        {
            using (Bitmap source = Draw())
            {
                Assert.Equal(new Size(50, 50), ImageProc.Resize(source, new ResizingOption(50, 50, ImageResizeUnit.Pixel, true, true)).Size);
                Assert.Equal(new Size(50, 25), ImageProc.Resize(source, new ResizingOption(50, 0, ImageResizeUnit.Pixel, true, true)).Size);
                Assert.Equal(new Size(50, 100), ImageProc.Resize(source, new ResizingOption(50, 0, ImageResizeUnit.Pixel, false, true)).Size);
                Assert.Equal(new Size(100, 50), ImageProc.Resize(source, new ResizingOption(50, 0, ImageResizeUnit.Percentage, true, true)).Size);
            }
        }

        [Fact]
        public void FitPlacesTheImageByItsAlignment()
        {
            using (Bitmap source = Draw())
            {
                var option = new FittingOption(100, 100, ImageFitOption.UniformToFit, ImageHorizontalAlignment.Center, ImageVerticalAlignment.Bottom, Color.Lime, false);
                var fitted = (Bitmap)ImageProc.Fit(source, option);
                Assert.Equal(new Size(100, 100), fitted.Size);
                Assert.Equal(Color.Lime.ToArgb(), fitted.GetPixel(50, 10).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), fitted.GetPixel(10, 90).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), fitted.GetPixel(90, 90).ToArgb());
            }
        }

        [Fact]
        public void RotateFollowsTheOrientationTag()
        {
            using (Bitmap plain = Draw())
                Assert.Equal(new Size(200, 100), ImageProc.Rotate(plain, RotationMethod.Auto).Size);
            string source = JpegWithTags(Tuple.Create(ImageMetaDataPropertyTagIds.Orientation, ImageMetaDataPropertyTagType.SHORT, BitConverter.GetBytes((ushort)6)));
            var rotated = (Bitmap)ImageProc.Rotate(source, RotationMethod.Auto);
            Assert.Equal(new Size(100, 200), rotated.Size);
            Assert.True(rotated.GetPixel(50, 10).R > 200);
        }

        [Fact]
        public void MetadataTagsAreReadBack()
        {
            Metadata metadata = ImageProc.GetMetadata(JpegWithTags(Tuple.Create(ImageMetaDataPropertyTagIds.Artist, ImageMetaDataPropertyTagType.ASCII, Encoding.ASCII.GetBytes("Jane Doe\0"))));
            Assert.Equal("Jane Doe", metadata.GetTagString(ImageMetaDataPropertyTagIds.Artist));
            Assert.Equal(string.Empty, metadata.GetTagString(ImageMetaDataPropertyTagIds.EquipMake));
        }

        [Fact]
        public void CropKeepsToTheImageBounds()
        {
            using (Bitmap source = Draw())
            {
                var cropped = (Bitmap)ImageProc.Crop(source, 90, 0, 20, 10);
                Assert.Equal(new Size(20, 10), cropped.Size);
                Assert.Equal(Color.Red.ToArgb(), cropped.GetPixel(5, 5).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), cropped.GetPixel(15, 5).ToArgb());
                var past = (Bitmap)ImageProc.Crop(source, 150, 0, 100, 10);
                Assert.Equal(Color.Blue.ToArgb(), past.GetPixel(25, 5).ToArgb());
                Assert.NotEqual(Color.Blue.ToArgb(), past.GetPixel(75, 5).ToArgb());
                Assert.Throws<GarbeRexImageException>(() => ImageProc.Crop(source, 0, 0, -1, 10));
            }
        }

        [Fact]
        public void OverlayCountsNegativeOffsetsFromTheRightAndBottom()
        {
            using (Bitmap source = Draw())
            using (var mark = new Bitmap(10, 10))
            {
                using (Graphics g = Graphics.FromImage(mark))
                    g.Clear(Color.White);
                var marked = (Bitmap)ImageProc.Overlay(source, mark, new OverlayOption(-5, -5, 1f));
                Assert.Equal(Color.White.ToArgb(), marked.GetPixel(190, 90).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), marked.GetPixel(180, 90).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), marked.GetPixel(196, 96).ToArgb());
            }
        }

        [Fact]
        public void AnimationFramesOfAGifAreCountedAndExtracted()
        {
            // A looping (NETSCAPE2.0) GIF of two 1x1 frames: black, then white.
            byte[] gif = new byte[] { 0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 1, 0, 1, 0, 0x80, 0, 0, 0, 0, 0, 0xFF, 0xFF, 0xFF,
                0x21, 0xFF, 0x0B, 0x4E, 0x45, 0x54, 0x53, 0x43, 0x41, 0x50, 0x45, 0x32, 0x2E, 0x30, 3, 1, 0, 0, 0 }
                .Concat(Frame(0)).Concat(Frame(1)).Concat(new byte[] { 0x3B }).ToArray();
            string path = Path.Combine(Path.GetTempPath(), UniqueName() + ".gif");
            File.WriteAllBytes(path, gif);

            Assert.True(ImageProc.HasAnimationFrame(path));
            Assert.Equal(2, ImageProc.GetAnimationFrameCount(path));
            var second = (Bitmap)ImageProc.GetAnimationFrame(path, 1);
            Assert.Equal(Color.White.ToArgb(), second.GetPixel(0, 0).ToArgb());
            string target = Path.Combine(Path.GetTempPath(), UniqueName() + ".png");
            Assert.True(File.Exists(ImageProc.ExtractAnimationFrame(path, 0, target, false)));
        }

        static byte[] Frame(byte colorIndex)
        {
            // Graphic control extension, image descriptor, LZW data of one pixel of colorIndex.
            return new byte[] { 0x21, 0xF9, 4, 0, 10, 0, 0, 0, 0x2C, 0, 0, 0, 0, 1, 0, 1, 0, 0, 2, 2, (byte)(colorIndex == 0 ? 0x44 : 0x4C), 1, 0 };
        }

        [Fact]
        public void AFileThatIsNoImageFailsWithTheImageError()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "not an image");
            var error = Assert.Throws<GarbeRexImageException>(() => ImageProc.GetImage(path));
            Assert.Contains("[DEXTNET.ImageProc.GetImage]", error.Message);
        }
    }
}
