using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace App.Messaging
{
	/// <summary>
	/// Shared string helpers: emptiness tests, byte size, rate and number text, path shortening
	/// for labels, hex conversion and parsing, and CSV field quoting.
	/// </summary>
	internal static class SizeFormatter
	{
		static readonly string[] SizeUnits = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB" };
		static readonly string[] RatePrefixes = { "", "K", "M", "G", "T" };

		// ---- String tests. Every one is true for a string that is neither null nor empty.

		public static bool IsNotEmpty(string s) { return !string.IsNullOrEmpty(s); }
		public static bool HasText(string s) { return !string.IsNullOrEmpty(s); }
		public static bool HasValue(string s) { return !string.IsNullOrEmpty(s); }
		public static bool IsSet(string s) { return !string.IsNullOrEmpty(s); }
		public static bool IsString(string s) { return !string.IsNullOrEmpty(s); }
		public static bool Valid(string s) { return !string.IsNullOrEmpty(s); }
		public static bool IsNonEmptyString(string s) { return !string.IsNullOrEmpty(s); }

		/// <summary>
		/// True when the texts differ, compared case-sensitively; null counts as empty. Callers
		/// use it to skip assigning control text that is already current.
		/// </summary>
		public static bool Differs(string s1, string s2)
		{
			return string.CompareOrdinal(s1 ?? string.Empty, s2 ?? string.Empty) != 0;
		}

		/// <summary>
		/// True when pValue is a non-empty part of pContainer, ignoring case.
		/// </summary>
		public static bool DoesContainValue(string pContainer, string pValue)
		{
			if (string.IsNullOrEmpty(pContainer) || string.IsNullOrEmpty(pValue))
				return false;
			return pContainer.IndexOf(pValue, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		// ---- Sizes. Steps of 1024: below 1 KB the count is shown as "N bytes", above it the
		// value in the largest unit reached, with one decimal (1536 gives "1.5 KB").

		public static string FormatSize(long size) { return FormatByteStatusString(size, 1, null); }
		public static string FormatSize(ulong size) { return FormatUnits(size, 1, null); }
		public static string FormatBytes(long size) { return FormatByteStatusString(size, 1, null); }
		public static string ConvFileSizeToStr(long size) { return FormatByteStatusString(size, 1, null); }

		/// <summary>
		/// Size text with the given number of decimals for KB and above; a null provider uses the
		/// current culture.
		/// </summary>
		public static string FormatByteStatusString(long size, int decimals, IFormatProvider provider)
		{
			return FormatUnits(size, decimals, provider);
		}

		/// <summary>
		/// Size in megabytes (1048576 bytes) with one decimal, as "12.5 MB".
		/// </summary>
		public static string ByteToMegaByte(long size)
		{
			return string.Format("{0} MB", (size / 1048576.0).ToString("N1"));
		}

		static string FormatUnits(double size, int decimals, IFormatProvider provider)
		{
			int unit = 0;
			double value = size;
			while (Math.Abs(value) >= 1024.0 && unit < SizeUnits.Length - 1)
			{
				value /= 1024.0;
				unit++;
			}
			if (unit == 0)
				return value.ToString("N0", provider) + " " + SizeUnits[0];
			return value.ToString("N" + decimals.ToString(), provider) + " " + SizeUnits[unit];
		}

		// ---- Numbers and rates.

		/// <summary>
		/// Decimal places that show numSig significant digits of value: 3 digits give 0 places
		/// for 123.4, 1 for 12.34 and 4 for 0.01234. Kept within 0..15, the range of Math.Round.
		/// </summary>
		public static int SignificantDecimals(double value, int numSig)
		{
			int digits = 1;
			if (value != 0.0 && !double.IsNaN(value) && !double.IsInfinity(value))
				digits = (int)Math.Floor(Math.Log10(Math.Abs(value))) + 1;
			return Math.Max(0, Math.Min(15, numSig - digits));
		}

		/// <summary>
		/// A count or rate with three significant digits and group separators; the caller adds
		/// the unit.
		/// </summary>
		public static string FormatNumber(double value)
		{
			return value.ToString("N" + SignificantDecimals(value, 3).ToString());
		}

		/// <summary>
		/// A rate per second in steps of 1000 with a K, M, G or T prefix on the unit, as
		/// "12.3 KBps".
		/// </summary>
		public static string FormatRate(double rate, string unitName)
		{
			int prefix = 0;
			while (Math.Abs(rate) >= 1000.0 && prefix < RatePrefixes.Length - 1)
			{
				rate /= 1000.0;
				prefix++;
			}
			return string.Format("{0} {1}{2}", FormatNumber(rate), RatePrefixes[prefix], unitName);
		}

		/// <summary>
		/// Reads count serialized strings one after another from the buffer with
		/// Module.DeserializeMany, as the other decrypted login payloads are read.
		/// </summary>
		public static string[] DeserializeStrings(byte[] buffer, int count)
		{
			object[] objects = Module.DeserializeMany(buffer, count);
			string[] values = new string[count];
			for (int i = 0; i < count; i++)
				values[i] = (string)objects[i];
			return values;
		}

		// ---- Paths and display text.

		/// <summary>
		/// Fits a path into maxChars characters by replacing the end of its folder part with
		/// "...", keeping the file name; a file name that alone is too long is cut and ends in
		/// "...". The flags are unused and passed as 0.
		/// </summary>
		public static string CompactPath(string pPath, int maxChars, int flags)
		{
			if (pPath == null || pPath.Length <= maxChars)
				return pPath;
			if (maxChars <= 3)
				return pPath.Substring(0, Math.Max(0, maxChars));

			int sep = pPath.LastIndexOfAny(new char[] { '\\', '/' });
			string tail = sep >= 0 ? pPath.Substring(sep) : pPath;
			if (tail.Length + 3 > maxChars)
			{
				string name = sep >= 0 ? tail.Substring(1) : tail;
				return name.Substring(0, maxChars - 3) + "...";
			}
			return pPath.Substring(0, maxChars - 3 - tail.Length) + "..." + tail;
		}

		/// <summary>
		/// Shortens text to maxLen characters as head + "..." + the last tailLen characters, so
		/// the end of a path stays readable; text that fits is returned as it is.
		/// </summary>
		public static string ShortenDisplayString(string pText, int maxLen, int tailLen)
		{
			if (pText == null || pText.Length <= maxLen)
				return pText;
			if (maxLen <= 3)
				return pText.Substring(0, Math.Max(0, maxLen));

			int tail = Math.Min(tailLen, maxLen - 3);
			return pText.Substring(0, maxLen - 3 - tail) + "..." + pText.Substring(pText.Length - tail);
		}

		public static bool IsDirectory(string pPath)
		{
			return Directory.Exists(pPath);
		}

		public static bool DirExists(string pPath)
		{
			return Directory.Exists(pPath);
		}

		/// <summary>
		/// True for a drive path such as "C:\x" or a UNC path such as "\\server\share", and on Unix
		/// for an absolute path such as "/x".
		/// </summary>
		public static bool IsFullyQualifiedName(string pPath)
		{
			if (string.IsNullOrEmpty(pPath))
				return false;
			if (pPath.Length >= 3 && char.IsLetter(pPath[0]) && pPath[1] == ':' && (pPath[2] == '\\' || pPath[2] == '/'))
				return true;
			return pPath.StartsWith("\\\\") || (pPath[0] == '/' && Path.DirectorySeparatorChar == '/');
		}

		// ---- Hex. Bytes become two upper-case digits each with no separators, so 16 GUID bytes
		// give the 32 characters GetClientLogin expects of a machine GUID.

		public static string ToHexStr(byte[] bytes)
		{
			StringBuilder sb = new StringBuilder(bytes.Length * 2);
			foreach (byte b in bytes)
				sb.Append(b.ToString("X2"));
			return sb.ToString();
		}

		public static string ToHexString(byte[] bytes) { return ToHexStr(bytes); }
		public static string BytesToString(byte[] bytes) { return ToHexStr(bytes); }
		public static string GuidBytesToString(byte[] bytes) { return ToHexStr(bytes); }

		/// <summary>
		/// Hex text without prefix, as the settings getters write it; text that does not parse
		/// gives 0.
		/// </summary>
		public static uint ParseHex(string s)
		{
			uint value;
			uint.TryParse((s ?? string.Empty).Trim(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
			return value;
		}

		public static ulong ParseHexQword(string s)
		{
			ulong value;
			ulong.TryParse((s ?? string.Empty).Trim(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
			return value;
		}

		public static int SafeConvertJavaStringToInt(string s)
		{
			return (int)ParseHex(s);
		}

		// ---- CSV.

		/// <summary>
		/// One CSV field: text holding a comma, a quote or a line break is put in quotes with
		/// each quote doubled; other text is returned as it is, and null gives an empty field.
		/// </summary>
		public static string CsvField(string field)
		{
			if (field == null)
				return string.Empty;
			if (field.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) < 0)
				return field;
			return "\"" + field.Replace("\"", "\"\"") + "\"";
		}
	}
}
