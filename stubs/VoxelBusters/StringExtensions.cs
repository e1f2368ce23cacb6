// Stand-in for VoxelBusters.Utility.StringExtensions (Base64 of a string's UTF-8 bytes).
using System;
using System.Text;

namespace VoxelBusters.Utility
{
	public static class StringExtensions
	{
		public static string ToBase64(this string text)
		{
			return text == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
		}

		/// <summary>The decoded text; null when the input is not Base64.</summary>
		public static string FromBase64(this string base64)
		{
			if (base64 == null) return null;
			try
			{
				return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
			}
			catch (FormatException)
			{
				return null;
			}
		}
	}
}
