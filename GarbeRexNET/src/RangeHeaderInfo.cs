/*
 * Parses an HTTP Range header holding one byte range into a nullable start and end, and turns it
 * back into header text. ParseRange rejects anything that is not a single "bytes" range, and the
 * constructor rejects a start past the end.
 */
using System;
using System.Text.RegularExpressions;

namespace GarbeRex.NET
{
    internal class RangeHeaderInfo
    {
        private const string BYTES_UNIT = "bytes";
        private const string UNIT_REGEX = "([^=\\s]+)";
        private const string VALID_RANGE_HEADER_REGEX = "\\s*=\\s*(\\d*)\\s*-\\s*(\\d*)";
        private const string INVALID_RANGE_HEADER_REGEX = "((?:\\s*,\\s*(?:\\d*)-(?:\\d*))*)";

        /// <summary>
        /// Group 1 is the unit, groups 2 and 3 are the start and end digits (either may be empty),
        /// and group 4 captures any further comma-separated ranges.
        /// </summary>
        private static readonly Regex RANGE_HEADER_PATTERN = new Regex("^\\s*([^=\\s]+)\\s*=\\s*(\\d*)\\s*-\\s*(\\d*)((?:\\s*,\\s*(?:\\d*)-(?:\\d*))*)\\s*$");

        public static RangeHeaderInfo ParseRange(string range)
        {
            long? startLong = null;
            long? endLong = null;

            Match rangeHeaderPatternMatcher = RANGE_HEADER_PATTERN.Match(range);
            if (rangeHeaderPatternMatcher == null || !rangeHeaderPatternMatcher.Success)
            {
                throw new GarbeRexException("[DEXTNET.RangeHeaderInfo.ParseRange] Invalid range format: " + range);
            }

            // A list such as "bytes=0-9, 20-29" fills group 4 and is refused, so only one range is
            // ever served.
            if (rangeHeaderPatternMatcher.Groups[4].Length > 0)
            {
                throw new GarbeRexException("[DEXTNET.RangeHeaderInfo.ParseRange] Unsupported range format: " + range);
            }

            // The unit must be exactly lowercase "bytes".
            if (!rangeHeaderPatternMatcher.Groups[1].Value.Equals(BYTES_UNIT))
            {
                throw new GarbeRexException("[DEXTNET.RangeHeaderInfo.ParseRange] Unsupported unit: " + rangeHeaderPatternMatcher.Groups[1].Value);
            }

            GARTEFENUtil.TryParseNullable<long>(rangeHeaderPatternMatcher.Groups[2].Value, out startLong, Int64.TryParse, false);
            GARTEFENUtil.TryParseNullable<long>(rangeHeaderPatternMatcher.Groups[3].Value, out endLong, Int64.TryParse, false);

            // A suffix range such as "bytes=-500" has only an end. It becomes Start -500 with no
            // End, meaning the last 500 bytes.
            if (!startLong.HasValue && endLong.HasValue)
            {
                startLong = 0 - endLong;
                endLong = null;
            }

            return new RangeHeaderInfo(startLong, endLong);
        }

        public long? Start
        {
            get;
            set;
        }

        public long? End
        {
            get;
            set;
        }

        public RangeHeaderInfo(long? start) : this(start, null)
        {
        }

        public RangeHeaderInfo(long? start, long? end)
        {
            this.Start = start;
            this.End = end;

            // Checked only when End is set: "bytes=100-50" throws here, while an open range such
            // as "bytes=100-" passes.
            if (this.End.HasValue && start > end)
            {
                throw new GarbeRexException(String.Format("[DEXTNET.RangeHeaderInfo#Constructor] Range header can not have a larger start({0}) than the end({1}).", this.Start, this.End));
            }
        }

        /// <summary>
        /// Examples: Start 0 with End 99 gives "bytes=0-99", Start -500 gives "bytes=-500", and
        /// Start 100 with no End gives "bytes=100-".
        /// </summary>
        public override string ToString()
        {
            if (this.Start.HasValue && this.End.HasValue)
            {
                return String.Format("{0}={1}-{2}", BYTES_UNIT, this.Start, this.End);
            }
            else if (this.Start < 0)
            {
                return String.Format("{0}={1}", BYTES_UNIT, this.Start);
            }
            return String.Format("{0}={1}-", BYTES_UNIT, this.Start);
        }
    }
}
