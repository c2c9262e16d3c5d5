using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;

namespace GarbeRex.NET
{
    /// <summary>
    /// Image format converter.
    /// Output to destiny path finally saving of file.
    /// </summary>
    internal static class ImageFormatConverter
    {
        private static ImageCodecInfo JPEG_CODEC;

        static ImageFormatConverter()
        {
            // The JPEG codec is looked up once and cached, because JPEG is the format SaveAsFormat
            // reuses. The cache can be null if no codec matches.
            JPEG_CODEC = GetImageCodec(ImageFormat.Jpeg);
        }

        /// <summary>
        /// Gets allowed image file format converting from a HTTP request MIME type.
        /// </summary>
        /// <param name="mime">
        /// HTTP MIME type string.
        /// </param>
        /// <returns>
        /// ImageFormat value
        /// </returns>
        /// <exception cref="GarbeRex.NET.GarbeRexException">
        /// Not supported the image format to convert.
        /// </exception>
        public static ImageFormat GetAllowedFormatToConvert(string mime)
        {
            // Every allowed MIME value assigns this variable and anything else throws, so this
            // initial value is never the result.
            ImageFormat imgf = ImageFormat.Jpeg;

            // Matching ignores case. For example, "IMAGE/PNG" gives Png.
            switch (mime.ToLowerInvariant())
            {
                case "image/bmp":
                    imgf = ImageFormat.Bmp;
                    break;

                case "image/gif":
                    imgf = ImageFormat.Gif;
                    break;

                case "image/tiff":
                    imgf = ImageFormat.Tiff;
                    break;

                case "image/png":
                // The legacy aliases "image/x-png" and "image/pjpeg" map to the same formats as
                // their standard names.
                case "image/x-png":
                    imgf = ImageFormat.Png;
                    break;

                case "image/jpg":
                case "image/jpeg":
                case "image/pjpeg":
                    imgf = ImageFormat.Jpeg;
                    break;

                default:
                    throw new GarbeRexException(
                        "[MIRETEC.ImageFormatConverter.GetAllowedFormatToConvert] Not supported mime (image) format");
            }
            return imgf;
        }
        /// <summary>
        /// Saves the image file as the given ImageFormat.
        /// </summary>
        /// <param name="source">
        /// Image object to be saved.
        /// </param>
        /// <param name="destiny">
        /// Destiny path to save.
        /// </param>
        /// <param name="quality">
        /// Number must be bigger than -1 and less than 101.
        /// </param>
        /// <returns>
        /// The fullpath that the file saved.
        /// </returns>
        public static string SaveAsFormat(Image source, FileInfo destiny, ImageFormat format, uint quality = 100, bool overwrite = false)
        {
            if (quality < 0 || quality > 100)
            {
                throw new GarbeRexException(
                    string.Format("[MIRETEC.ImageFormatConverter.SaveAsFormat] the quality({0}) of the image to save is bigger than 0 and less than 100.", quality));
            }
            // The cached codec is used when it exists. Otherwise the list of codecs is searched
            // for every call.
            ImageCodecInfo imgc = (format == ImageFormat.Jpeg && JPEG_CODEC != null) ? JPEG_CODEC : GetImageCodec(format);
            using (EncoderParameters ep = new EncoderParameters(1))
            {
                ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                // The destination is resolved before Save, so the returned FullName reflects any
                // renaming done to avoid an existing file.
                destiny =  PrepareDestiny(destiny, overwrite);
                source.Save(destiny.FullName, imgc, ep);
            }
            return destiny.FullName;
        }

        /// <summary>
        /// prepares the destiny file information to save.
        /// </summary>
        /// <param name="destiny">
        /// FileInfo destiny
        /// </param>
        /// <param name="overwrite">
        /// If this is true and the destiny is duplicated,
        /// the file will be replaced with the new file.
        /// </param>
        /// <returns>
        /// FileInfo.
        /// </returns>
        private static FileInfo PrepareDestiny(FileInfo destiny, bool overwrite = false)
        {
            if (destiny.Exists)
            {
                if (overwrite)
                {
                    destiny.Delete();
                }
                else
                {
                    var s = destiny.DirectoryName;
                    var d = Path.GetFileNameWithoutExtension(destiny.Name);
                    var e = destiny.Extension;
                    // The doubled braces survive the first Format as a "{0}" slot. For example,
                    // "photo.jpg" becomes the pattern "photo({0}).jpg".
                    var form = string.Format(
                        CultureInfo.InvariantCulture, "{0}({{0}}){1}", d, e);
                    string newfile = null;
                    int i = 0;
                    // This tries "photo(0).jpg", then "photo(1).jpg" and so on, and takes the
                    // first name that does not exist yet.
                    while (true)
                    {
                        newfile = Path.Combine(s, string.Format(form, i));
                        if (!File.Exists(newfile))
                        {
                            destiny = new FileInfo(newfile);
                            break;
                        }
                        else
                        {
                            i++;
                        }
                    }
                }
            }
            else
            {
                // The directory is created only when the target file does not exist. In the other
                // branches the directory must already exist because the file is in it.
                var p = destiny.DirectoryName;
                if (!Directory.Exists(p))
                {
                    Directory.CreateDirectory(p);
                }
            }
            return destiny;
        }

        /// <summary>
        /// Gets the Codec match with the image format in the computer.
        /// </summary>
        /// <param name="format">
        /// ImageFormat object.
        /// </param>
        /// <returns>
        /// image codec info.
        /// </returns>
        private static ImageCodecInfo GetImageCodec(ImageFormat format)
        {
            ImageCodecInfo imgc = null;
            // This returns the first codec whose FormatID matches the format's Guid, or null if
            // there is none.
            foreach (ImageCodecInfo x in ImageCodecInfo.GetImageDecoders())
            {
                if (x.FormatID == format.Guid)
                {
                    imgc = x;
                    break;
                }
            }
            return imgc;
        }
    }
}
