/*
 * Turns GDI+ image property items into readable strings and gathers all of an image's tags into a
 * Metadata object. GetTagValue picks a decoder by the item's Type code. Each numeric decoder reads
 * the Value bytes with BitConverter in fixed steps of 2, 4 or 8 bytes, in the platform's byte
 * order, then joins the numbers with commas using invariant formatting. Rational values become
 * numerator/denominator pairs held in a private BigInteger struct. GetMetadataFromImage walks
 * every property ID of an image and passes each item to Metadata.AddTag.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Text;

namespace GarbeRex.NET
{
    /// <summary>
    /// MetaData represent the image file metadata information.
    /// </summary>
    internal static class ImageMetaData
    {
        #region Methods

        /// <summary>
        /// Gets a user-readable from the value object of the PropertyItem.
        /// </summary>
        /// <param name="propItem">
        /// PropertyItem.
        /// </param>
        /// <returns>
        /// The value object of the PropertyItem
        /// </returns>
        public static string GetTagValue(PropertyItem propItem)
        {
            // http://www.exif.org/Exif2-2.PDF

            string value = null;

            // The raw Type code is cast to the tag type enum. A code that no case matches leaves
            // value null, and the return below turns that into an empty string instead of null.
            switch ((ImageMetaDataPropertyTagType)propItem.Type)
            {
                case ImageMetaDataPropertyTagType.SHORT:
                    value = ToUShortString(propItem);
                    break;
                case ImageMetaDataPropertyTagType.SSHORT:
                    value = ToShortString(propItem);
                    break;
                case ImageMetaDataPropertyTagType.LONG:
                    value = ToULongString(propItem);
                    break;
                case ImageMetaDataPropertyTagType.SLONG:
                    value = ToLongString(propItem);
                    break;
                case ImageMetaDataPropertyTagType.RATIONAL:
                    value = ToURationalString(propItem);
                    break;
                case ImageMetaDataPropertyTagType.SRATIONAL:
                    value = ToRationalString(propItem);
                    break;
                // BYTE and UNDEFINED items are decoded as ASCII text, like ASCII items, not as
                // lists of numbers.
                case ImageMetaDataPropertyTagType.BYTE:
                case ImageMetaDataPropertyTagType.ASCII:
                case ImageMetaDataPropertyTagType.UNDEFINED:
                    value = ToAsciiString(propItem);
                    break;
            }

            return value ?? String.Empty;
        }

        public static string ToUShortString(PropertyItem propItem)
        {
            // The array holds one entry per two bytes. For example, Len 6 reads unsigned 16-bit
            // values at offsets 0, 2 and 4 and gives three comma-separated numbers such as
            // "1,2,3".
            ushort[] values = new ushort[propItem.Len / 2];
            for (int i = 0; i < propItem.Len; i += 2)
            {
                values[i / 2] = BitConverter.ToUInt16(propItem.Value, i);
            }

            return string.Join(",", (from x in values
                                     select x.ToString(NumberFormatInfo.InvariantInfo)).ToArray());
        }

        public static string ToShortString(PropertyItem propItem)
        {
            // This is the signed twin of ToUShortString, so the bytes FF FF give "-1" here but
            // "65535" there.
            short[] values = new short[propItem.Len / 2];
            for (int i = 0; i < propItem.Len; i += 2)
            {
                values[i / 2] = BitConverter.ToInt16(propItem.Value, i);
            }

            return string.Join(",", (from x in values
                                     select x.ToString(NumberFormatInfo.InvariantInfo)).ToArray());
        }

        public static string ToULongString(PropertyItem propItem)
        {
            // Each value takes four bytes. For example, Len 8 gives two unsigned 32-bit numbers
            // read at offsets 0 and 4.
            uint[] values = new uint[propItem.Len / 4];
            for (int i = 0; i < propItem.Len; i += 4)
            {
                values[i / 4] = BitConverter.ToUInt32(propItem.Value, i);
            }

            return string.Join(",", (from x in values
                                     select x.ToString(NumberFormatInfo.InvariantInfo)).ToArray());
        }

        public static string ToLongString(PropertyItem propItem)
        {
            // This is the signed 32-bit twin of ToULongString, so a value with the high bit set
            // prints as a negative number.
            int[] values = new int[propItem.Len / 4];
            for (int i = 0; i < propItem.Len; i += 4)
            {
                values[i / 4] = BitConverter.ToInt32(propItem.Value, i);
            }

            return string.Join(",", (from x in values
                                     select x.ToString(NumberFormatInfo.InvariantInfo)).ToArray());
        }

        public static string ToAsciiString(PropertyItem propItem)
        {
            // The last byte is dropped, treating it as the string terminator; an empty value gives "".
            return (new ASCIIEncoding()).GetString(propItem.Value, 0, Math.Max(propItem.Len - 1, 0)) ?? String.Empty;
        }

        public static string ToRationalString(PropertyItem propItem)
        {
            // Each rational takes eight bytes, with the numerator at i and the denominator at i +
            // 4. For example, Len 16 gives two pairs such as "72/1,72/1".
            MinimalRationalNumber[] values = new MinimalRationalNumber[propItem.Len / 8];
            for (int i = 0; i < propItem.Len; i += 8)
            {
                values[i / 8] = new MinimalRationalNumber(
                    BitConverter.ToInt32(propItem.Value, i),
                    BitConverter.ToInt32(propItem.Value, i + 4));
            }

            return string.Join(",", (from x in values
                                     select x.ToString(NumberFormatInfo.InvariantInfo)).ToArray());
        }

        public static string ToURationalString(PropertyItem propItem)
        {
            MinimalRationalNumber[] values = new MinimalRationalNumber[propItem.Len / 8];
            for (int i = 0; i < propItem.Len; i += 8)
            {
                // The uint reads select the uint constructor, so a numerator above int.MaxValue
                // stays positive in the BigInteger.
                values[i / 8] = new MinimalRationalNumber(
                    BitConverter.ToUInt32(propItem.Value, i),
                    BitConverter.ToUInt32(propItem.Value, i + 4));
            }

            return string.Join(",", (from x in values
                                     select x.ToString(NumberFormatInfo.InvariantInfo)).ToArray());
        }

        /// <summary>
        /// BigInteger fields can hold both signed and unsigned 32-bit parts without overflow. The
        /// int and uint constructors choose which conversion applies.
        /// </summary>
        private struct MinimalRationalNumber
        {
            public BigInteger Numerator;
            public BigInteger Denominator;

            public MinimalRationalNumber(BigInteger numerator, BigInteger denominator)
            {
                this.Numerator = numerator;
                this.Denominator = denominator;
            }

            public MinimalRationalNumber(int numerator, int denominator)
            {
                this.Numerator   = new BigInteger(numerator);
                this.Denominator = new BigInteger(denominator);
            }

            public MinimalRationalNumber(uint numerator, uint denominator)
            {
                this.Numerator = new BigInteger(numerator);
                this.Denominator = new BigInteger(denominator);
            }

            public override string ToString()
            {
                return string.Format("{0}/{1}", this.Numerator, this.Denominator);
            }

            /// <summary>
            /// The decoders call this overload, so the digits do not depend on the current culture.
            /// The parameterless ToString uses the current culture.
            /// </summary>
            public string ToString(IFormatProvider provider)
            {
                return this.Numerator.ToString(provider) + "/" + this.Denominator.ToString(provider);
            }

            /// <summary>
            /// A zero denominator returns zero formatted with the given format, so no division
            /// happens. For example, 1/4 with the format "0.00" gives "0.25".
            /// </summary>
            public string ToDoubleString(string format)
            {
                if (this.Denominator == 0L)
                {
                    return 0d.ToString(format);
                }
                return (((double)this.Numerator) / ((double)this.Denominator)).ToString(format) ?? "";
            }
        }

        public static Metadata GetMetadataFromImage(Image source)
        {
            try {
                Metadata md = new Metadata();
                // PropertyIdList holds the tag IDs present in the image. Each ID is fetched with
                // GetPropertyItem and cast to the tag ID enum before it is added.
                foreach (int PropId in source.PropertyIdList)
                {
                    PropertyItem prop = source.GetPropertyItem(PropId);
                    md.AddTag((ImageMetaDataPropertyTagIds)PropId, prop);
                }
                return md;
            }
            catch (Exception ex)
            {
                // Any failure while reading tags is wrapped, so callers only need to catch
                // GarbeRexException. The inner exception keeps the cause.
                throw new GarbeRexException(
                    "MIRETEC.ImageMetaData.GetMetadataFromImage]", ex);
            }
        }
        #endregion Methods
    }
}
