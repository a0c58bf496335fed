/*
 * Converts primitive values and IPv4 endpoints to and from strings with the invariant culture, so
 * text written on one machine parses the same way on any other. The numeric parsers throw on bad
 * input. Bool never throws, and IPEndPoint logs and returns null when the text cannot be split and
 * parsed. The ToStringInvariant extensions write the formats the parsers read: booleans as 1 or 0,
 * and endpoints as four address bytes and a port separated by colons.
 */
using System.Globalization;
using System;

namespace TE
{
	public static class ValueTypeStringConverter
	{
        private static readonly CultureInfo culture = CultureInfo.InvariantCulture;

        private static readonly char addressSeparatorChar = ':';
        private static readonly string trueValueString = "1";
        private static readonly string falseValueString = "0";

		public static bool Bool(string toParse)
		{
            // Only the exact string "1" is true; "0", "true", an empty string and null all give
            // false.
            if (!string.Equals(toParse, trueValueString, StringComparison.InvariantCulture))
            {
                return false;
            }
            return true;
		}
		
		public static byte Byte(string toParse)
		{
			return byte.Parse(toParse, culture);
		}
		
		public static int Int(string toParse)
		{
            return int.Parse(toParse, culture);
		}
		
		public static float Float(string toParse)
		{
            // The invariant culture uses a dot as decimal separator: "1.5" parses as 1.5 even
            // where the local culture uses a comma.
            return float.Parse(toParse, culture);
		}
		
		public static double Double(string toParse)
		{
            return double.Parse(toParse, culture);
		}

        public static long Long(string toParse)
        {
            return long.Parse(toParse, culture);
        }

        public static System.Net.IPEndPoint IPEndPoint(string toParse)
        {
            byte[] ipbytes = new byte[4];
            int port = 0;

            try
            {
                // Expects five colon-separated fields: four address bytes, then the port. Too few
                // fields, a part above 255 or non-numeric text throws inside the try and yields
                // null. Fields after the fifth are ignored.
                string[] splitted = toParse.Split(addressSeparatorChar);

                int address = 0;
                ipbytes[address] = Byte(splitted[address++]);
                ipbytes[address] = Byte(splitted[address++]);
                ipbytes[address] = Byte(splitted[address++]);
                ipbytes[address] = Byte(splitted[address++]);
                port = Int(splitted[address++]);
            }
            catch (Exception)
            {
                Log.Write("Could not parse IPEndPoint: " + toParse, DebugLevel.Warning);
                return null;
            }

            System.Net.IPAddress ip = new System.Net.IPAddress(ipbytes);
            System.Net.IPEndPoint endpoint = new System.Net.IPEndPoint(ip, port);
            return endpoint;
        }
			
		#region to string methods
		
		public static string ToStringInvariant(this bool value)
		{
            if (!value)
            {
                return falseValueString;
            }
            
            return trueValueString;
		}
		
		public static string ToStringInvariant(this byte value)
		{
			return value.ToString(culture);
		}
		
		public static string ToStringInvariant(this int value)
		{
			return value.ToString(culture);
		}		
		
		public static string ToStringInvariant(this float value)
		{
			return value.ToString(culture);
		}
		
		public static string ToStringInvariant(this double value)
		{
			return value.ToString(culture);
		}

        public static string ToStringInvariant(this long value)
        {
            return value.ToString(culture);
        }

        public static string ToStringInvariant(this System.Net.IPEndPoint value)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            // Only the first four address bytes are written, matching the four the parser reads.
            byte[] addressbytes = value.Address.GetAddressBytes();
            builder.Append(addressbytes[0].ToStringInvariant());
            builder.Append(addressSeparatorChar);
            builder.Append(addressbytes[1].ToStringInvariant());
            builder.Append(addressSeparatorChar);
            builder.Append(addressbytes[2].ToStringInvariant());
            builder.Append(addressSeparatorChar);
            builder.Append(addressbytes[3].ToStringInvariant());
            builder.Append(addressSeparatorChar);
            builder.Append(value.Port.ToStringInvariant());
            return builder.ToString();
        }
		#endregion

	}
}
