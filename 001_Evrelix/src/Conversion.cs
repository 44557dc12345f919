/*
 * Converts values between representations: colors to hex text, decimals to percent text, enum
 * names to enum values, temperatures among Celsius, Fahrenheit, Kelvin and Rankine, and byte
 * arrays to and from hexadecimal text. Every method is static and keeps no state, so calls need no
 * order. The enum lookup finds a name's position and uses it to index the enum's value array.
 */
using System;
using System.Text;
using System.Drawing;

namespace Evrelix
{
	public class Conversion
	{
		public static string ColorToString(Color color)
		{
			// Masking with 0x00FFFFFF drops the alpha byte, so opaque red (ARGB FFFF0000) prints
			// as "#FF0000".
			return String.Format("#{0:X6}", color.ToArgb() & 0x00FFFFFF);
		}

		public static string DecimalToPercent(decimal value, int precision)
		{
			// Format "P" multiplies by 100 and uses the current culture, so 0.125 with precision 1
			// gives 12.5 with a culture-dependent percent sign.
			return value.ToString("P" + precision);
		}

		/// <summary>
		/// A name that matches nothing returns defaultEnum, but a null value, or one that is blank
		/// after trimming, throws instead.
		/// </summary>
		public static object TryParseEnumeration(Type enumType, string value, bool ignoreCase, object defaultEnum)
		{
			if (enumType == null)
				throw new ArgumentNullException("enumType");

			if (value == null)
				throw new ArgumentNullException("value");

			if (!enumType.IsEnum)
				throw new ArgumentException("enumType");

			value = value.Trim();

			if (value.Length == 0)
				throw new ArgumentException("value");

			string[] names = Enum.GetNames(enumType);

			if (names.Length == 0)
				return defaultEnum;

			int idx = -1;

			// Both sides are lowercased with the invariant culture, so the match ignores case
			// without depending on locale.
			if (ignoreCase)
				value = value.ToLowerInvariant();
			for (int i = 0; i < names.Length; i++)
			{
				string item = names[i];

				if (ignoreCase)
					item = item.ToLowerInvariant();

				if (item == value)
				{
					idx = i;
					break;
				}
			}

			names = null;
			
			if (idx == -1)
				return defaultEnum;
			
			// GetNames and GetValues list members in the same order, so idx picks the value
			// belonging to the matched name.
			Array values = Enum.GetValues(enumType);
			
			return Enum.ToObject(enumType, values.GetValue(idx));
		}

		public class Temperature
		{
			
			public static double CelsiusToFahrenheit(double temperature)
			{
				return (temperature * 9.0/5.0) + 32.0;
			}
			
			public static double CelsiusToKelvin(double temperature)
			{
				return temperature + 273.15;
			}
			
			public static double CelsiusToRankine(double temperature)
			{
				// Example: 0 °C gives 273.15 × 1.8 = 491.67 °R.
				return (temperature + 273.15) * 9.0/5.0;
			}

			public static double FahrenheitToCelsius(double temperature)
			{
				return (temperature - 32.0) * 5.0/9.0;
			}
			
			public static double FahrenheitToKelvin(double temperature)
			{
				return (temperature + 459.67) * 5.0/9.0;
			}
			
			public static double FahrenheitToRankine(double temperature)
			{
				return temperature + 459.67;
			}
			
			public static double KelvinToCelsius(double temperature)
			{
				return temperature - 273.15;
			}
			
			public static double KelvinToFahrenheit(double temperature)
			{
				// Example: 300 K gives 540 − 459.67 = 80.33 °F.
				return (temperature) * 9.0/5.0 - 459.67;
			}
			
			public static double KelvinToRankine(double temperature)
			{
				return temperature * 9.0/5.0;
			}
			
			public static double RankineToCelsius(double temperature)
			{
				return (temperature - 491.67) * 5.0/9.0;
			}
			
			public static double RankineToFahrenheit(double temperature)
			{
				return temperature - 459.67;
			}
			
			public static double RankineToKelvin(double temperature)
			{
				return temperature * 5.0/9.0;
			}
			
		} // class Conversion.Temperature
		
		public class Base16
		{
			public static string BytesToString(byte[] bytes)
			{
				if (bytes == null || bytes.Length == 0)
					return string.Empty;
				
				StringBuilder sb = new StringBuilder();
				
				for (int i = 0; i < bytes.Length; i++)
				{
					byte @byte = bytes[i];
					
					// "x2" pads each byte to two digits, so 10 becomes "0a", and the final
					// uppercasing makes it "0A".
					sb.Append(@byte.ToString("x2"));
				}
				
				return sb.ToString().ToUpperInvariant();
			}
			
			public static byte[] StringToBytes(string hexString)
			{
				// Null or empty input gives null, not an empty array.
				if (String.IsNullOrEmpty(hexString))
					return null;
				
				if ((hexString.Length & 1) != 0)
					throw new ArgumentException("hexString length must be a mulitple of two.");
				
				byte[] result = new byte[hexString.Length >> 1];
				
				for (int i = 0; i < result.Length; i++)
				{
					// Byte i is read from characters 2i and 2i+1; any non-hex pair makes
					// Convert.ToByte throw a FormatException.
					string hexDigits = hexString.Substring(i << 1, 2);
					
					result[i] = Convert.ToByte(hexDigits, 16);
				}
				
				return result;
			}
		}
	}
}
