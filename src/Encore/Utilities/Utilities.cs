using System;
using System.Configuration;

namespace Encore.Utilities
{
	/// <summary>
	/// Reads the application's settings.
	/// </summary>
	public static class Config
	{
		/// <summary>
		/// The appSettings value of the key, else the default.
		/// </summary>
		public static int GetInt(string key, int defaultValue)
		{
			int value;
			return int.TryParse(ConfigurationManager.AppSettings[key], out value) ? value : defaultValue;
		}
	}

	/// <summary>
	/// General helpers.
	/// </summary>
	public static class Utility
	{
		/// <summary>
		/// True when both arrays have the same length and bytes, or both are null.
		/// </summary>
		public static bool CompareBytes(byte[] a, byte[] b)
		{
			if (a == null || b == null)
				return a == b;
			if (a.Length != b.Length)
				return false;
			for (int i = 0; i < a.Length; i++)
			{
				if (a[i] != b[i])
					return false;
			}
			return true;
		}

		/// <summary>
		/// The member of the enum T with the given name.
		/// </summary>
		public static T EnumTypeTo<T>(this string value) where T : struct
		{
			return (T)Enum.Parse(typeof(T), value);
		}
	}

	/// <summary>
	/// Argument checks.
	/// </summary>
	public static class ArgumentValidation
	{
		/// <summary>
		/// Throws an ArgumentException naming the argument when the value is null or empty.
		/// </summary>
		public static void CheckForEmptyString(string value, string argumentName)
		{
			if (string.IsNullOrEmpty(value))
				throw new ArgumentException(argumentName + " cannot be null or empty.", argumentName);
		}
	}
}
